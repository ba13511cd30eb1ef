/*
 * Fills one product row on the stock group page once, in Start, from the product assigned before
 * it runs, so later changes to that product are not shown.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;
using Newtonsoft.Json;
using TMPro;

public class ProductElementStockGroupPage : MonoBehaviour
{
    public TMP_Text itemName;
    public TMP_Text ExpiryDate;
    public TMP_Text RetailPrice;
    public TMP_Text Quantity;
    public TMP_Text TotalValue;
    public Product product;

    void Start()
    {
        itemName.text = product.Name;
        // An empty expiry date shows as a dash.
        ExpiryDate.text = product.ExpiryDate == string.Empty ? "-" : product.ExpiryDate;
        RetailPrice.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.RetailSellPrice);
        Quantity.text = ApplicationManager.instance.FormatCurrencyWithCommas(product.currentQuantity) + AddProduct.instance.quantityTypeList[product.quantitytype].shortForm;
        // Total is price times current quantity, e.g. 12.5 and 4 show 50 after the currency
        // prefix.
        TotalValue.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.RetailSellPrice * product.currentQuantity);
    }
}
