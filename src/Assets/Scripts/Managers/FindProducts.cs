/*
 * Drives one product row in the inventory list. On Start it works out on-hand quantity and stock
 * value from the Product record, its batches and its usage entries, shows them, and adds the row's
 * value to the shared InventoryManager total. AssignProductAgain repeats the same work after the
 * product changes. The button handlers copy this row's data into shared panels (InventoryManager,
 * EditProduct, ProductDetailsPage, the detail editor) and store the row's sibling index under
 * ChildHolder, so those panels know which row they act on. DeleteProduct removes the product's
 * database node and, on success, drops it from AddProduct's list and destroys the row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using static OldInvoicePage;

/// <summary>
/// Each row object carries one Product, assigned before Start runs, and reads its figures from it.
/// </summary>
public class FindProducts : MonoBehaviour
{
    /// <summary>
    /// Damaged and missing counts for this row. ActivateEditPanel hands them to InventoryManager,
    /// and ActivateAddQuantityPanel subtracts them from the quantity it passes on.
    /// </summary>
    public int globaldamaged, globalmissing,childcount;

    

    public TMP_Text ProductName;
    public TMP_InputField ProductNameMobile;
    public TMP_Text ProductNumber;
    public TMP_Text QuantityUsed;
    public TMP_Text TotalQuantity;
    public TMP_Text RetailSellPrice;
    public TMP_Text Description;
    public TMP_InputField DamagedField, MissingField;
    /// <summary>
    /// totalQuantity is availablequantity plus every batch quantity. Productused is subtracted from
    /// it for display, and only a zero value allows deletion.
    /// </summary>
    public double totalQuantity, Productused;
    public Product product;
    public string barcode;
    public GameObject EditPanel;
    public GameObject ChildHolder;
    public GameObject EditStock;
    public EditProduct editproduct;
    public InventoryManager inventoryManager;
    public GameObject addPanel;
    /// <summary>
    /// totalProduction is added to the displayed on-hand quantity. TotalStockValue is this row's
    /// share of InventoryManager.stockValue.
    /// </summary>
    public double TotalStockValue,LifetimeSales,totalProduction;
    public EdirProductDetails edirptoductdetails;
    public GameObject EditProductpage;
    /// <summary>
    /// Set when on-hand quantity is below product.lowStockAlert; the quantity text turns red at the
    /// same time.
    /// </summary>
    public bool LowStock;
    private Color quantityDefaultColor;
    /// <summary>
    /// Awake runs before Start, so the label's colour is captured before Start can turn it red, and
    /// AssignProductAgain can restore it later.
    /// </summary>
    void Awake()
    {
        quantityDefaultColor = QuantityUsed.color;
    }
    /// <summary>
    /// Example: availablequantity 10 with batches of 5 and 3 gives totalQuantity 18. With
    /// Productused 4 and totalProduction 2 the row shows 16. If lowStockAlert is 20, the row is
    /// flagged low and shown in red.
    /// </summary>
    void Start()
    {
        ProductName.text = product.Name;
        totalQuantity = product.availablequantity;
        if (product.batches != null)
        {
            foreach (var item in product.batches)
            {
                totalQuantity += item.Value.Quantity;
            }
        }
        if (ProductNumber != null)
        {
            // An empty or null barcode leaves whatever text the label already holds.
            if (product.Barcode != null && product.Barcode != String.Empty)
            {
                ProductNumber.text = product.Barcode.ToString();
            }
        }
        // quantitytype is an index into AddProduct's unit list, so the shown figure ends with that
        // unit's short form.
        QuantityUsed.text = (totalQuantity - Productused + totalProduction).ToString() + AddProduct.instance.quantityTypeList[product.quantitytype].shortForm;

        if (totalQuantity - Productused + totalProduction < product.lowStockAlert)
        {
            LowStock = true;
            QuantityUsed.color = Color.red;
        }
        barcode = product.Barcode;
        RetailSellPrice.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.RetailSellPrice);
        TotalStockValue = (totalQuantity - Productused + totalProduction) * product.RetailSellPrice;

        // Final stock value: base quantity at retail price, plus each batch at its own price,
        // minus each usage entry at the price of the stock it drew from. Batch "0" means base
        // stock; a usage entry naming an unknown batch is ignored. Example: 10 at 50 gives 500, a
        // batch of 5 at 40 adds 200 for 700, and a usage of 2 from batch "0" takes off 100,
        // leaving 600.
        TotalStockValue = product.availablequantity * product.RetailSellPrice;
        if (product.batches != null)
        {
            foreach (var item in product.batches)
            {
                TotalStockValue += item.Value.Quantity * item.Value.price;
            }
        }
        if (product.usage != null)
        {
            foreach (var item in product.usage)
            {
                if (item.Value.batch == "0")
                {
                    TotalStockValue -= item.Value.Quantity * product.RetailSellPrice;
                }
                else
                {
                    if (product.batches != null)
                    {
                        if (product.batches.ContainsKey(item.Value.batch))
                        {
                            TotalStockValue -= item.Value.Quantity * product.batches[item.Value.batch].price;
                        }
                    }
                }
            }
        }
        // Adds to the inventory-wide running total; each call adds this row's value once more.
        inventoryManager.stockValue = inventoryManager.stockValue + TotalStockValue;
        TotalQuantity.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(TotalStockValue);

        if (Description != null)
        {
            Description.text = product.Description;
        }
    }
    /// <summary>
    /// Repeats Start's calculation for a product that has been changed. Unlike Start, it also
    /// clears LowStock and restores the original colour when stock is at or above the alert level.
    /// </summary>
    public void AssignProductAgain()
    {
        ProductName.text = product.Name;
        totalQuantity = product.availablequantity;
        if (product.batches != null)
        {
            foreach (var item in product.batches)
            {
                totalQuantity += item.Value.Quantity;
            }
        }
        // Here only null is checked, so an empty barcode clears the label.
        if (ProductNumber != null && product.Barcode != null)
        {
            ProductNumber.text = product.Barcode.ToString();
        }
        QuantityUsed.text = (totalQuantity - Productused + totalProduction).ToString() + AddProduct.instance.quantityTypeList[product.quantitytype].shortForm;

        if (totalQuantity - Productused + totalProduction < product.lowStockAlert)
        {
            LowStock = true;
            QuantityUsed.color = Color.red;
        }
        else
        {
            LowStock = false;
            QuantityUsed.color = quantityDefaultColor;
        }
        barcode = product.Barcode;
        RetailSellPrice.text =  ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas( product.RetailSellPrice);
        TotalStockValue = (totalQuantity - Productused + totalProduction) * product.RetailSellPrice;

        TotalStockValue = product.availablequantity * product.RetailSellPrice;
        if (product.batches != null)
        {
            foreach (var item in product.batches)
            {
                TotalStockValue += item.Value.Quantity * item.Value.price;
            }
        }
        if (product.usage != null)
        {
            foreach (var item in product.usage)
            {
                if (item.Value.batch == "0")
                {
                    TotalStockValue -= item.Value.Quantity * product.RetailSellPrice;
                }
                else
                {
                    if (product.batches != null)
                    {
                        if (product.batches.ContainsKey(item.Value.batch))
                        {
                            TotalStockValue -= item.Value.Quantity * product.batches[item.Value.batch].price;
                        }
                    }
                }
            }
        }
        // Like Start, adds this row's current value to InventoryManager.stockValue.
        inventoryManager.stockValue = inventoryManager.stockValue + TotalStockValue;
        TotalQuantity.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(TotalStockValue);

        if (Description != null)
        {
            Description.text = product.Description;
        }

    }
    /// <summary>
    /// A product with any recorded usage cannot be deleted; the shared error popup is shown
    /// instead.
    /// </summary>
    public void DeleteProduct()
    {
       if(Productused == 0)
        {
            StartCoroutine(DeleteDataFromFirebase(DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber));
        }
        else
        {
            InventoryManager.instance.errorPop.SetActive(true);
            Debug.LogError("Cant Delete this data");

        }
    }
    /// <summary>
    /// Uses the Firebase Realtime Database REST form: the node path plus ".json", sent as an HTTP
    /// DELETE, removes that node. On failure the row and the local list stay as they are.
    /// </summary>
    IEnumerator DeleteDataFromFirebase(string nodeName)
    {
        string url = DatabaseManager.instance.databaseUrl + nodeName + ".json";

        UnityWebRequest request = UnityWebRequest.Delete(url);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully deleted.");
            // Drops every local product whose ProductNumber matches, so other screens stop listing
            // it before this row is destroyed.
            for (int i = 0; i < AddProduct.instance.products.Count; i++)
            {
                if (product.ProductNumber == AddProduct.instance.products[i].ProductNumber)
                {
                    AddProduct.instance.products.RemoveAt(i);

                }

            }
            Destroy(this.gameObject);
        }
        else
        {
            Debug.LogError("Error deleting data: " + request.error);
        }
    }
    public void OpenProductPage()
    {
    }
    /// <summary>
    /// Finds this row's position among ChildHolder's children for InventoryManager. If the row is
    /// not a child there, childcount keeps its old value. The quantity handed over leaves out
    /// totalProduction.
    /// </summary>
    public void ActivateEditPanel()
    {
        for (int i = 0; i < ChildHolder.transform.childCount; i++)
        {
            if (ChildHolder.transform.GetChild(i).gameObject == this.gameObject)
            {
                // 'child' is found at index 'i'. Do something with it.
                inventoryManager.childcount = i;
                break; // Exit the loop since the child is found.
            }
        }
        inventoryManager.ProductName.text = ProductName.text;
        inventoryManager.globaldamaged = globaldamaged;
        inventoryManager.globalmissing = globalmissing;
        inventoryManager.ProductNumber = product.ProductNumber;
        inventoryManager.TotalQuantity = totalQuantity - Productused;
        EditPanel.SetActive(true);

    }
    /// <summary>
    /// Fills the shared EditProduct panel and hands it this row so it can act back on it.
    /// </summary>
    public void EditpanelActive()
    {
        EditPanel.SetActive(true);
        editproduct.product = product;

        editproduct.Productname.text = product.Name;
        editproduct.ProductBatchesDropdown.ClearOptions();
        double batchQuantityLeft = product.availablequantity;
        // With batches, the dropdown lists "Default" first and then batch names in dictionary
        // order. Current stock counts base stock only: availablequantity minus usage drawn from
        // batch "0".
        if (product.batches != null && product.batches.Count > 0)
        {
           
            editproduct.ProductBatchesDropdown.gameObject.SetActive(true);
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            TMP_Dropdown.OptionData defaultOption = new TMP_Dropdown.OptionData();
            defaultOption.text = "Default";
            options.Add(defaultOption);
            foreach (KeyValuePair<string, AddProduct.BatchDetails> batch in product.batches)
            {
                TMP_Dropdown.OptionData batchOption = new TMP_Dropdown.OptionData();
                batchOption.text = batch.Value.batchName;
                options.Add(batchOption);
            }
            if (product.usage != null)
            {
                foreach (KeyValuePair<string, AddProduct.ProductUsage> entry in product.usage)
                {
                    if(entry.Value.batch == "0")
                    {
                        batchQuantityLeft -= entry.Value.Quantity;
                    }
                }
            }

            editproduct.ProductBatchesDropdown.AddOptions(options);
            editproduct.CurrentStock.text = batchQuantityLeft.ToString();
        }
        else
        {
            // Without batches, all usage comes from base stock. Example: availablequantity 12 with
            // usage of 3 and 4 shows 5.
            editproduct.ProductBatchesDropdown.gameObject.SetActive(false);
            double stock = product.availablequantity;
            if (product.usage != null)
            {
                foreach (KeyValuePair<string, AddProduct.ProductUsage> entry in product.usage)
                {
                    stock -= entry.Value.Quantity;
                }
            }
            editproduct.CurrentStock.text = stock.ToString();
        }
        // Database paths for the editor's writes, each starting with "/" and rooted at this user's
        // product node.
        editproduct.ProductAvailableQuantitypath = "/" + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber + "/availablequantity";
        editproduct.ProductDeffectivePath = "/" + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber + "/Deffective/Damaged";
        editproduct.ProductMissingPath = "/" + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber + "/Deffective/Missing";
        editproduct.findproducts = this;

    }
    /// <summary>
    /// Opens the add-quantity panel and sends the row's figures to InventoryManager.
    /// </summary>
    public void ActivateAddQuantityPanel()
    {
        addPanel.SetActive(true);
        for (int i = 0; i < ChildHolder.transform.childCount; i++)
        {
            if (ChildHolder.transform.GetChild(i).gameObject == this.gameObject)
            {
                // 'child' is found at index 'i'. Do something with it.
                inventoryManager.childcount = i;
                break; // Exit the loop since the child is found.
            }
        }
        inventoryManager.ProductName.text = ProductName.text;
        inventoryManager.ProductNumber = product.ProductNumber;
        // The int cast drops any fraction, so 7.5 units becomes 7.
        inventoryManager.quantityused = (int)(totalQuantity - Productused + totalProduction);
        // Quantity passed on after subtracting usage, damaged and missing counts, without
        // totalProduction.
        inventoryManager.TotalQuantity = totalQuantity - Productused - globaldamaged - globalmissing;
    }
    /// <summary>
    /// Opens the shared details page for this product and then stores the same product in its
    /// product1 field.
    /// </summary>
    public void ShowProductInformation()
    {
        ProductDetailsPage.instance.OpenProductPage(product);
        ProductDetailsPage.instance.product1 = product;
    }
    /// <summary>
    /// Opens the detail editor with this row's Product.
    /// </summary>
    public void EditProduct()
    {
        EditProductpage.SetActive(true);
        edirptoductdetails.product = product;
    }
    /// <summary>
    /// Serializable pair that holds damaged and missing values as strings.
    /// </summary>
    [System.Serializable]
    public class DamagedProducts
    {
        public string Damaged;
        public string Missing;
    }

}
