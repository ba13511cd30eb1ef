/*
 * Splits an input field's text on commas every physics step, and asks the shared AddStockGroup
 * instance to rebuild attribute options on request or after destroying this object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VariationAttribute : MonoBehaviour
{
    public TMP_InputField VariationName, VariationOptions;

    public string[] options;

    private void FixedUpdate()
    {
        // Empty text gives an empty array, because splitting an empty string would give one empty
        // option.
        if (VariationOptions.text != null && VariationOptions.text.Length > 0)
        {
            options = VariationOptions.text.Split(",");
        }
        else
        {
            options = new string[0];
        }
    }
    public void UpdateOptions()
    {
        AddStockGroup.instance.UpdateAttributesOptions();
    }
    public void Delete()
    {
        Destroy(this.gameObject);
        AddStockGroup.instance.UpdateAttributesOptions();
    }
}
