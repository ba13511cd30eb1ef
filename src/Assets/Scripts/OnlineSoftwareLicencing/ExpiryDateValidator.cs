/*
 * When editing ends, tries to parse the field's text as a date; if parsing throws, the field on
 * this object is cleared and an error is logged.
 */
using TMPro;
using UnityEngine;

public class ExpiryDateValidator : MonoBehaviour
{
    public TMP_InputField ExpiryDateInput;

    private void Start()
    {
        // Replaces any Inspector value with the field on this same object.
        ExpiryDateInput = GetComponent<TMP_InputField>();
        ExpiryDateInput.onEndEdit.AddListener(delegate (string input)
        {
            OnEndEdit("n");
        });
    }
    public void OnEndEdit(string input)
    {
        try
        {
            ApplicationManager.instance.parseDate(ExpiryDateInput.text);
        }
        catch
        {
            ExpiryDateInput.text = "";
            ErrorHandler.LogError("Please enter valid expiry date eg. 12/10/2025");
        }
    }
}
