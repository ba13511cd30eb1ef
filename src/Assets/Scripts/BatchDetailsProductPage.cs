/*
 * Each instance is one batch row on the product page, showing a batch's name, expiry date, prices,
 * quantity and value. EditButton swaps the text labels for input fields filled from batchdetails.
 * Savebatch starts UpdateBatch, which sends a PATCH for this batch under the product number held
 * by ProductDetailsPage.instance. On success it copies the typed values into batchdetails and
 * product1.batches and returns the row to view mode. CloseIt returns to view mode without saving.
 * batchId and batchdetails are assigned by ProductDetailsPage when the row is built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.Networking;
using System.Text;

public class BatchDetailsProductPage : MonoBehaviour
{
    public TMP_Text BatchName;
    public TMP_InputField BatchNameEdit;
    public TMP_Text ExpiryDate;
    public TMP_InputField ExpiryDateEdit;
    public TMP_Text price;
    public TMP_InputField PriceEdit;
    public TMP_Text Quantity;
    public TMP_InputField QuantityEdit;
    public TMP_Text Value;
    public TMP_InputField ValueEdit;
    public TMP_Text purchasePrice;
    public TMP_InputField purchaseEdit;

    public GameObject EditButtongameobject, Savebutton, Closebutton;
    public string batchId;
    public int productIndex;
    /// <summary>
    /// Set by ProductDetailsPage.OpenProductPage from product.batches. A successful save writes the
    /// edits into this object and stores it back under batchId.
    /// </summary>
    public AddProduct.BatchDetails batchdetails;
    public void EditButton()
    {
        BatchName.gameObject.SetActive(false);
        BatchNameEdit.gameObject.SetActive(true);
        price.gameObject.SetActive(false);
        PriceEdit.gameObject.SetActive(true);
        purchaseEdit.gameObject.SetActive(true);
        purchasePrice.gameObject.SetActive(false);
        ExpiryDateEdit.gameObject.SetActive(true);
        ExpiryDate.gameObject.SetActive(false);
        // The fields are refilled from batchdetails each time, so values typed before a CloseIt
        // are discarded. Numbers are written with ToString and read back later with double.Parse,
        // both using the current culture.
        BatchNameEdit.text = batchdetails.batchName;
        PriceEdit.text = batchdetails.price.ToString();
        QuantityEdit.text = batchdetails.Quantity.ToString();
        purchaseEdit.text = batchdetails.purchasePrice.ToString();
        ExpiryDateEdit.text = batchdetails.expiryDate.ToString();
        EditButtongameobject.SetActive(false);
        Savebutton.SetActive(true);
        Closebutton.SetActive(true);
    }
    public void Savebatch()
    {
        StartCoroutine(UpdateBatch());
    }
    public IEnumerator UpdateBatch()
    {
        // Uses ProductDetailsPage.instance.productNumber, so that page must have opened this
        // product before a save.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + ProductDetailsPage.instance.productNumber + "/batches/" + batchId + ".json";
        // Only these four fields go in the PATCH body, so quantity on the server is left as it is.
        // double.Parse throws on empty or non-numeric price text, which ends the coroutine before
        // any request is sent.
        string json = JsonConvert.SerializeObject(new
        {
            batchName = BatchNameEdit.text,
            expiryDate = ExpiryDateEdit.text,
            price = double.Parse(PriceEdit.text),
            purchasePrice = double.Parse(purchaseEdit.text)

        });
        // The UnityWebRequest constructor is used because it takes a custom verb, and it needs its
        // own upload and download handlers. The JSON body is sent as UTF-8.
        UnityWebRequest request = new UnityWebRequest(url, "PATCH");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();
        // On failure the inputs stay open with the typed values, and batchdetails is left
        // unchanged.
        if (request.result != UnityWebRequest.Result.Success)
        {
            ErrorHandler.LogError("Failed to update batch: " + request.error);
        }
        else
        {
            ErrorHandler.Log("Batch Updated");
            // The local copy changes only after the server accepts the update, so it never holds
            // values that failed to save.
            batchdetails.batchName = BatchNameEdit.text;
            batchdetails.expiryDate = ExpiryDateEdit.text;
            batchdetails.price = double.Parse(PriceEdit.text);
            batchdetails.purchasePrice = double.Parse(purchaseEdit.text);
            // The indexer replaces the entry for batchId, or adds it if missing. This keeps the
            // open product in step without reloading it.
            ProductDetailsPage.instance.product1.batches[batchId] = batchdetails;
            BatchName.text = BatchNameEdit.text;
            ExpiryDate.text = ExpiryDateEdit.text;
            // Labels are rebuilt with the same currency symbol and formatter that
            // ProductDetailsPage uses when it creates the row.
            price.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(double.Parse(PriceEdit.text));
            purchasePrice.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(double.Parse(purchaseEdit.text));
            BatchNameEdit.gameObject.SetActive(false);
            ExpiryDateEdit.gameObject.SetActive(false);
            PriceEdit.gameObject.SetActive(false);
            QuantityEdit.gameObject.SetActive(false);
            purchaseEdit.gameObject.SetActive(false);
            BatchName.gameObject.SetActive(true);
            ExpiryDate.gameObject.SetActive(true);
            price.gameObject.SetActive(true);
            purchasePrice.gameObject.SetActive(true);
            EditButtongameobject.SetActive(true);
            Savebutton.SetActive(false);
            Closebutton.SetActive(false);
        }
    }
    public void CloseIt()
    {
        // Hides every input, including QuantityEdit, and shows the labels again, which still hold
        // the last saved text.
        Debug.Log("CLose");
        BatchNameEdit.gameObject.SetActive(false);
        ExpiryDateEdit.gameObject.SetActive(false);
        PriceEdit.gameObject.SetActive(false);
        QuantityEdit.gameObject.SetActive(false);
        purchaseEdit.gameObject.SetActive(false);
        BatchName.gameObject.SetActive(true);
        ExpiryDate.gameObject.SetActive(true);
        price.gameObject.SetActive(true);
        purchasePrice.gameObject.SetActive(true);
        EditButtongameobject.SetActive(true);
        Savebutton.SetActive(false);
        Closebutton.SetActive(false);
    }
}
