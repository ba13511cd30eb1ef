using TMPro;
using UnityEngine;

public class DateShowElement : MonoBehaviour
{
			public TMP_Text Date;

			public TMP_Dropdown Attendence;


    // Update is called once per frame
    private void Update()
    {
        
    }
}
