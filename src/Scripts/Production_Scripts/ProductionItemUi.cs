/*
 * Row for one product in a production list, with a quantity field that the Increase and Reduce
 * buttons step by one. Delete removes the row from AddProduct's shared list.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ProductionItemUi : MonoBehaviour
{
    public TMP_Text productNameShow;
    public string productNumber;
    public TMP_InputField QuantityInput;
    public TMP_Text QuantityTypeShow;

    private void Update()
    {
        float stockValue = 0;
        // Text that does not parse is reset to "1" only while the field is unfocused, so partial
        // typing is left alone.
        if (!float.TryParse(QuantityInput.text, out stockValue) && !QuantityInput.isFocused)
        {
            QuantityInput.text = "1";
        }
    }

    public void Increase()
    {
        float stockValue = 0;

        // Text that does not parse counts as 0, so Increase then gives 1.
        float.TryParse(QuantityInput.text, out stockValue);

        stockValue = stockValue + 1;

        QuantityInput.text = stockValue.ToString();

    }

    public void Reduce()
    {
        float stockValue = 0;

        float.TryParse(QuantityInput.text, out stockValue);

        stockValue = stockValue - 1;

        // Clamped so the quantity never goes below 0: Reduce on "0.5" gives 0.
        stockValue = Mathf.Clamp(stockValue, 0, float.MaxValue);

        QuantityInput.text = stockValue.ToString();

    }

    public void Delete()
    {
        AddProduct.instance.productionItems.Remove(this);
        Destroy(gameObject);

    }
}
