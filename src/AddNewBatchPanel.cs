/*
 * Adds a new stock batch to an existing product and saves it to a remote database over HTTP.
 * OpenEditBatchPage must run first, since it stores the product that addBatch later reads for tax
 * rates and product number. addBatch builds the batch from the inputs and starts AddBatchAsync,
 * which sends it as JSON. On success, AddBatchAsync adds the batch to the product's batches and
 * reopens the details page.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class AddNewBatchPanel : MonoBehaviour
{
    public TMP_Text productName;
    public TMP_InputField BatchName;
    public TMP_InputField QuantityInput;
    public TMP_InputField ExpiryDateInput;
    public TMP_InputField PurchasePrice;
    public TMP_Dropdown purchasePriceTaxInfo;
    public TMP_InputField RetailSellPrice;
    public TMP_Dropdown sellPriceTaxInfo;

    public Product productToEdit;
    public ProductDetailsPage detailsPage;
    public GameObject BatchPanel;
    public GameObject LoadingBar;


    public void OpenEditBatchPage(Product product)
    {
        productName.text = product.Name;

        productToEdit = product;

        RetailSellPrice.text = product.RetailSellPrice.ToString();
        PurchasePrice.text = product.PurchasePrice.ToString();
    }

    public void addBatch()
    {
        AddProduct.BatchDetails batch = new AddProduct.BatchDetails();
        // The timestamp becomes the batch id, reused as the URL key and the key in the product's
        // batches.
        batch.batchId = ApplicationManager.instance.GetCurrentTimeStamp();

        double retailsellprice = 0;
        // Unparsable text leaves the price at 0.
        double.TryParse(RetailSellPrice.text, out retailsellprice);

        double purchaseprice = 0;
        double.TryParse(PurchasePrice.text, out purchaseprice);

        // Option 1 adds gst plus cess as a percentage; for example, 100 with gst 18 and cess 2
        // gives 120.
        if (sellPriceTaxInfo.value == 1)
        {
            retailsellprice = retailsellprice + (((double)(productToEdit.gst + productToEdit.cess)) * retailsellprice) / 100;
        }

        if(purchasePriceTaxInfo.value == 1)
        {
            // Same calculation as above, using the product's purchase tax rates.
            purchaseprice = purchaseprice + (((double)(productToEdit.purchaseGST + productToEdit.purchaseCess)) * purchaseprice) / 100;
        }

        batch.price = retailsellprice;
        batch.purchasePrice = purchaseprice;

        batch.batchName = BatchName.text;
        batch.expiryDate = ExpiryDateInput.text;
        // Quantity stays 0 when the text is not a number.
        float.TryParse(QuantityInput.text, out batch.Quantity);

        StartCoroutine(AddBatchAsync(batch));
    }

    public IEnumerator AddBatchAsync(AddProduct.BatchDetails data)
    {
        LoadingBar.SetActive(true);
        // The batch is stored under the product number and batch id, so a PUT to this path writes
        // that single batch.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + productToEdit.ProductNumber + "/batches/" + data.batchId + ".json";

        string jsonData = JsonConvert.SerializeObject(data);

        using (UnityWebRequest request = UnityWebRequest.Put(url, jsonData))
        {
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Batch added successfully");
                productToEdit.batches.Add(data.batchId, data);

                detailsPage.OpenProductPage(productToEdit);
            }
            else
            {
                ErrorHandler.LogError("Failed to add batch try again or check your internet");
            }
        }

        // Runs after success or failure, so the panel closes even when saving failed.
        LoadingBar.SetActive(false);
        BatchPanel.SetActive(false);
    }
}
