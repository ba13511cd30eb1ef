/*
 * Edits one variation of a stock group. Start pre-fills the two price inputs from its product.
 * GetBarcode generates a barcode that no saved product, batch or sibling editor already uses.
 * FinalizeProductData writes the inputs back into the product.
 */
using UnityEngine;
using TMPro;


public class StockGroupAttributeEditor : MonoBehaviour
{
    public Product product;
    public string groupName;

    public TMP_InputField itemNameInput;
    public TMP_InputField PurchasePriceInput;
    public TMP_InputField RetailPriceInput;
    public TMP_InputField BarcodeInput;
    public TMP_InputField OpeningStockInput;

    // Start is called before the first frame update
    void Start()
    {
        PurchasePriceInput.text = product.PurchasePrice.ToString();
        RetailPriceInput.text = product.RetailSellPrice.ToString();
    }

    public void GetBarcode()
    {
        bool validBarcodeFound = false;

        // Repeats until a generated barcode matches none of the existing ones.
        while (!validBarcodeFound)
        {
            product.Barcode = BarcodeGenerator.GetUniqueBarcode();

            // Check if the generated barcode already exists in any product's batches or itself
            bool barcodeExists = false;
            foreach (Product existingProduct in AddProduct.instance.products)
            {
                // Empty barcodes are skipped, so products without one never count as a match.
                if (existingProduct.Barcode != string.Empty && existingProduct.Barcode == product.Barcode)
                {
                    barcodeExists = true;
                    break;
                }
                else
                {
                    if (existingProduct.batches != null && existingProduct.batches.Count > 0)
                    {
                        foreach (var batch in existingProduct.batches)
                        {
                            // This break leaves only the batch loop; the product loop keeps
                            // scanning, but barcodeExists stays set.
                            if (batch.Value.barcode != null && batch.Value.barcode == product.Barcode)
                            {
                                barcodeExists = true;
                                break;
                            }
                        }
                    }
                }
            }
            // Starts at child 2, so the first two children are not checked. Children without this
            // component are skipped, and the reference check excludes this editor's own product.
            for (int i = 2; i < AddStockGroup.instance.VariationHolderEditor.childCount; i++)
            {
                if (AddStockGroup.instance.VariationHolderEditor.GetChild(i).GetComponent<StockGroupAttributeEditor>() != null)
                {
                    if (product.Barcode == AddStockGroup.instance.VariationHolderEditor.GetChild(i).GetComponent<StockGroupAttributeEditor>().product.Barcode && product != AddStockGroup.instance.VariationHolderEditor.GetChild(i).GetComponent<StockGroupAttributeEditor>().product)
                    {
                        barcodeExists = true;
                        break;
                    }
                }
            }

            if (!barcodeExists)
            {
                validBarcodeFound = true;
                break;
            }
        }
        BarcodeInput.text = product.Barcode;
    }

    public void FinalizeProductData()
    {
        product.Name = itemNameInput.text;

        // TryParse leaves 0 in the field when the text is not a number, such as an empty input.
        double.TryParse(RetailPriceInput.text, out product.RetailSellPrice);

        // With dropdown value 1, the typed price goes through GetTaxedPrice with the sale GST plus
        // cess; otherwise it is kept as typed.
        if (RetailPriceInput.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 1)
        {
            product.RetailSellPrice = AddStockGroup.instance.GetTaxedPrice(product.RetailSellPrice, product.gst + product.cess);
        }

        double.TryParse(PurchasePriceInput.text, out product.PurchasePrice);
        // Same conversion, with the purchase GST and cess rates.
        if (PurchasePriceInput.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 1)
        {
            product.PurchasePrice = AddStockGroup.instance.GetTaxedPrice(product.PurchasePrice, product.purchaseGST + product.purchaseCess);
        }


        // The input text wins, so a hand-typed barcode replaces a generated one without the
        // uniqueness check.
        product.Barcode = BarcodeInput.text;
        // Opening stock is stored in availablequantity, or 0 if it does not parse.
        double.TryParse(OpeningStockInput.text, out product.availablequantity);
    }
}
