using UnityEngine;

public class SelfDestructPanel : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Removes this panel once its parent holds at least one other child.
        if (transform.parent.childCount >= 2)
        {

            Destroy(this.gameObject);
        }
       
    }
}
