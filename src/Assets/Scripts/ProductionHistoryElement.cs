/*
 * Shows one entry in a production history list. On start it downloads a single production record
 * by id, deserializes it and fills the date, quantity, batch and price labels using product data
 * cached in ProductionManager. The row removes itself if the download or parsing fails, or if the
 * record belongs to a different product. The loaded record is kept in data and is read again when
 * deleting, so deletion depends on Start having completed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class ProductionHistoryElement : MonoBehaviour
{
    /// <summary>
    /// Must be set before Start runs, since it forms the final segment of the request URL.
    /// </summary>
    public string productionId;
    public TMP_Text Date, Quantity, Batch, RetailPrice;
    public ProductionData data;
    /// <summary>
    /// Compared with the record's ProductionItemId, so only rows for this product stay visible.
    /// </summary>
    public string productNumber;
    public IEnumerator Start()
    {
        string Url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Production/ProductionData/" + productionId + ".json";
        using (UnityWebRequest request = UnityWebRequest.Get(Url))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    string jsonResponse = request.downloadHandler.text;
                    data = JsonConvert.DeserializeObject<ProductionData>(jsonResponse);
                    // Substring(11) throws if the id has 11 or fewer characters; the catch below
                    // then logs the error and destroys the row.
                    string timestamp = data.productionId.Substring(11);
                    ApplicationManager.timestamp timestamp1 = ApplicationManager.instance.GetTimeFromTimestamp(timestamp);
                    Date.text = data.Date;
                    // The unit suffix is the shortForm of the quantity type whose index is the
                    // product's quantitytype.
                    Quantity.text = data.productionQuantity + " " + AddProduct.instance.quantityTypeList[ProductionManager.instance.searchProduct(data.ProductionItemId).quantitytype].shortForm;
                    // A known batch id gives that batch's name and price; otherwise the row shows
                    // "Default" and the product's RetailSellPrice.
                    if (ProductionManager.instance.searchProduct(data.ProductionItemId).batches.ContainsKey(data.batchId))
                    {
                        Batch.text = ProductionManager.instance.searchProduct(data.ProductionItemId).batches[data.batchId].batchName;
                        RetailPrice.text = ApplicationManager.instance.currencyShow+""+ApplicationManager.instance.FormatCurrencyWithCommas( ProductionManager.instance.searchProduct(data.ProductionItemId).batches[data.batchId].price);
                    }
                    else
                    {
                        Batch.text = "Default";
                        RetailPrice.text = ApplicationManager.instance.currencyShow + "" + ApplicationManager.instance.FormatCurrencyWithCommas(ProductionManager.instance.searchProduct(data.ProductionItemId).RetailSellPrice);
                    }
                    if (data.ProductionItemId != productNumber.ToString())
                    {
                        // Unity destroys the object at the end of the frame, so the usage rewrite
                        // below still runs.
                        Destroy(gameObject);
                    }

                    //due to a database path issue, the usage keys are stored like item0, item1, item2 while the key should be the item id, so revert them to normal
                    //it is like this \"item3\":\"6\", we need to convert it to 3:6, so same goes for each usage entry
                    Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                    if (data.usage != null)
                    foreach (KeyValuePair<string, string> Usage in data.usage)
                    {
                        // For example, key "item3" with value "6" becomes "3" with "6". Two keys
                        // reducing to the same id make Add throw, which the catch turns into a
                        // destroyed row.
                        string key = Usage.Key.Replace("item", "");
                        keyValuePairs.Add(key, Usage.Value);
                    }
                    // When usage was null this assigns an empty dictionary.
                    data.usage = keyValuePairs;
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);
                    Destroy(gameObject);
                }
            }
            else
                Destroy(gameObject);
        }
    }

    public void DeleteProduction()
    {
        // The confirmation panel calls DeleteProductionConfirm only if the user accepts.
        ApplicationManager.instance.OpenConfirmationPanel("Delete production", "Are you sure you want to delete production entry? This action can't be reversed", "Delete", DeleteProductionConfirm);
    }
    public void DeleteProductionConfirm()
    {
        DeletingPayload payload = new DeletingPayload();
        payload.ChangeValue = false;
        List<string> paths = new List<string>();
        paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Production/ProductionData/" + data.productionId);
        System.DateTime time = ApplicationManager.instance.parseDate(data.Date);
        // Day, month and year are joined without padding or separators, so day 5 and month 3 give
        // "53" followed by the year.
        paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Production/datewiseproduction/" + time.Day.ToString() + time.Month.ToString() + time.Year.ToString() + "/" + data.productionId);
        paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + data.ProductionItemId + "/usage/" + data.productionId);
        if(data.usage!=null)
        foreach (KeyValuePair<string, string> Usage in data.usage)
        {
            // Start has already stripped "item" from these keys, so this Replace leaves them
            // unchanged either way.
            string key = Usage.Key.Replace("item", "");
            paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + key + "/usage/" + data.productionId);
        }
        payload.paths = paths.ToArray();
        // Every path, covering the record, its date index and each product usage link, goes in one
        // request.
        StartCoroutine(DeleteProductionAsync(JsonConvert.SerializeObject(payload)));
    }
    public IEnumerator DeleteProductionAsync(string jsonData)
    {
        using (UnityWebRequest request = new UnityWebRequest(UrlManagement.instance.deleteMultiplePathsFunction, "POST"))
        {
            // Convert the JSON string to bytes
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);

            // Set the request data
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json"); // Set content type to JSON

            // Send the request
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)

            {
                // Accounts are reloaded once the server confirms the deletion.
                BankingPage.instance.LoadAccounts();

                // Any exception here, such as searchProduct not finding a product, is ignored so
                // the row is still removed.
                try
                {
                    ProductionManager.instance.searchProduct(data.ProductionItemId).usage.Remove(data.productionId);
                    if(data.usage!=null)
                    foreach(KeyValuePair<string,string> usage in data.usage)
                        {
                            ProductionManager.instance.searchProduct(usage.Key.Replace("item", "")).usage.Remove(data.productionId);
                        }
                }
                catch
                {

                }
                // The row is destroyed only after a successful request; on failure it stays and
                // the server's response text is logged.
                Destroy(gameObject);
                ErrorHandler.Log("Production deleted successfully");
            }
            else
            {
                // Request failed, handle the error
                ErrorHandler.LogError("Failed to delete production :" + request.downloadHandler.text);
            }
        }
    }
}
