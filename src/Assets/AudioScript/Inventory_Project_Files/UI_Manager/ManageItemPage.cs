using TMPro;
using UnityEngine;

// The AI purchase bill's page for one line: the user searches the stock and picks the product the line is booked against.
public class ManageItemPage : MonoBehaviour
{
    public TMP_InputField SingleProductSearchBar;
    public TMP_Text SelectedProductName;
    public Product selectedProduct;
    public string selectedBatchId;

    public void SelectSingleProduct(Product product, string batchId)
    {
        selectedProduct = product;
        selectedBatchId = batchId;
        SelectedProductName.text = product.Name;
    }
}
