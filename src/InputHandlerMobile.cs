using TMPro;
using UnityEngine;

public class InputHandlerMobile : MonoBehaviour
{
    public TMP_InputField[] inputFields; // Assign TMP_InputFields in Inspector
    private TouchScreenKeyboard[] keyboards; // Store keyboards

    void Start()
    {
        // Initialize an array to hold keyboards
        keyboards = new TouchScreenKeyboard[inputFields.Length];
    }

    void Update()
    {
        for (int i = 0; i < inputFields.Length; i++)
        {
            if (inputFields[i].isFocused && keyboards[i] != null && keyboards[i].active)
            {
                inputFields[i].text = keyboards[i].text;
            }
        }
    }
}
