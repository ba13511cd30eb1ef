using UnityEngine;

public class ForceShowStatusBar : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }


}
