/*
 * Edits a product through input fields and a GST dropdown, then saves it via DatabaseManager.
 * Start fills the dropdown from AddProduct.instance.gstDetails, so a dropdown index is also an
 * index into that array. OpenEditPage copies a product into the fields, and EditProduct copies
 * them back into the product field and writes it. Update redraws the expiry date with slashes
 * every frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EditProductPage : MonoBehaviour
{
    public Product product;
    public int productNumber;
    public TMP_InputField productName;
    public TMP_InputField BrandName, ProductDescription, ExpiryDate, barcode, purchasePrice, retailPrice, WholesalePrice, HSNCode;
    public TMP_Dropdown GSTRate;

    public TMP_Text ExpiryDateShow;

    void Start()
    {
        GSTRate.options.Clear();
        for(int i = 0; i < AddProduct.instance.gstDetails.Length; i++)
        {
            TMP_Dropdown.OptionData Option = new TMP_Dropdown.OptionData();
            Option.text = AddProduct.instance.gstDetails[i].DropDownString;
            GSTRate.options.Add(Option);
        }
    }
    /// <summary>
    /// Fills fields only; EditProduct writes to the product field, not to this parameter.
    /// </summary>
    public void OpenEditPage(Product product)
    {
        productName.text = product.Name;
        BrandName.text = product.BrandName;
        ProductDescription.text = product.Description;
        ExpiryDate.text = product.ExpiryDate;
        barcode.text = product.Barcode;
        purchasePrice.text = product.PurchasePrice.ToString();
        retailPrice.text = product.RetailSellPrice.ToString();
        WholesalePrice.text = product.WholeSalePrice.ToString();
        HSNCode.text = product.HSNCode;
        for (int i = 0; i < AddProduct.instance.gstDetails.Length; i++)
        {
            // Matches on both GST and CESS; if several entries match, the last one wins, and if
            // none match the dropdown keeps its old value.
            if (AddProduct.instance.gstDetails[i].GST == product.gst && AddProduct.instance.gstDetails[i].CESS == product.cess)
            {
                GSTRate.value = i;
            }
        }
    }
    public void EditProduct()
    {
        product.Name = productName.text;
        product.BrandName = BrandName.text;
        product.Description = ProductDescription.text;
        product.ExpiryDate = ExpiryDate.text;
        // Empty price fields become 0; non-numeric text makes float.Parse throw a FormatException.
        if (purchasePrice.text != string.Empty)
        {
            product.PurchasePrice = float.Parse(purchasePrice.text);
        }
        else
        {
            product.PurchasePrice = 0;
        }
        if (retailPrice.text != string.Empty)
        {
            product.RetailSellPrice = float.Parse(retailPrice.text);
        }
        else
        {
            product.RetailSellPrice = 0;
        }
        if (WholesalePrice.text != string.Empty)
        {
            product.WholeSalePrice = float.Parse(WholesalePrice.text);
        }
        else
        {
            // Empty wholesale price falls back to the purchase price, which is why purchase price
            // is set first.
            product.WholeSalePrice = product.PurchasePrice;
        }
        product.HSNCode = HSNCode.text;
        // Reads GST, CGST, SGST, IGST and CESS from the gstDetails entry at the dropdown's index.
        product.gst = AddProduct.instance.gstDetails[GSTRate.value].GST;
        product.cgst = AddProduct.instance.gstDetails[GSTRate.value].CGST;
        product.sgst = AddProduct.instance.gstDetails[GSTRate.value].SGST;
        product.igst = AddProduct.instance.gstDetails[GSTRate.value].IGST;
        product.cess = AddProduct.instance.gstDetails[GSTRate.value].CESS;

        // The product number, as text, serves as the record key.
        DatabaseManager.instance.WriteProductData(product.ProductNumber.ToString(), product);
    }
    void Update()
    {
        string ExpiryStr = ExpiryDate.text;
        // Fixed 8-character buffer; shorter input leaves the unused slots as '\0'.
        char[] ExpiryChar = new char[8];
        for (int x = 0; x < ExpiryStr.Length; x++)
        {
            ExpiryChar[x] = ExpiryStr[x];
        }

        // Eight digits such as "12345678" show as "12/34/5678".
        ExpiryDateShow.text = ExpiryChar[0] + "" + ExpiryChar[1] + "/" + ExpiryChar[2] + "" + ExpiryChar[3] + "/" + ExpiryChar[4] + "" + ExpiryChar[5] + "" + ExpiryChar[6] + "" + ExpiryChar[7];
    }
}
