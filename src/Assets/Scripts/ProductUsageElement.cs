/*
 * Each instance is one row in a product's usage list, filled in by its own Start coroutine from
 * fields set by ProductDetailsPage. Bill types and Production load the matching record over HTTP
 * to show its date. Stock adjustments take the date from the timestamp id with no request. A
 * missing record or failed request removes the row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;
using TMPro;

public class ProductUsageElement : MonoBehaviour
{
    public string usageId;
    public string usageType;
    public double Quantity;
    public string productId;
    public TMP_Text DateShow, QuantityShow, UsageType, UsageId;
    public BillData data;
    public ProductionData pData;
    public string GodownId;
    /// <summary>
    /// Runs as a coroutine because the record fetch is awaited before the date is shown.
    /// </summary>
    IEnumerator Start()
    {
        bool isProduction = false;
        UsageId.text = usageId;
        // Quantity is shown negated.
        QuantityShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(-Quantity);
        UsageType.text = usageType;
        string postUrl = "";
        // For bill types, the path uses the financial year derived from the id's timestamp and a
        // header chosen by bill type.
        if (usageType == "SalesInvoice" || usageType == "CreditNote" || usageType == "PurchaseBill" || usageType == "DebitNote")
            postUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(usageId) + "/" + ApplicationManager.instance.getBillHeaderFromBillType(usageType) + "/" + usageType + "/" + usageId + ".json";
        if (usageType == "Production")
        {
            postUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Production/ProductionData/" + usageId + ".json";
            isProduction = true;
        }
        // For stock edits, missing stock and damaged stock, usageId is read as a timestamp, and
        // the date is built day/month/year.
        if (usageType == "EditStock" || usageType == "MissingStock" || usageType == "DamagedStock")
        {
            ApplicationManager.timestamp time = ApplicationManager.instance.GetTimeFromTimestamp(usageId);
            string date = time.day + "/" + time.month + "/" + time.year;
            DateShow.text = date;
        }
        else
        {
            using (UnityWebRequest request = UnityWebRequest.Get(postUrl))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    string jsonResponse = request.downloadHandler.text;

                    // A body of the literal text null is treated as no record.
                    if (jsonResponse != null && jsonResponse != "null")
                    {
                        if (isProduction)
                        {
                            pData = JsonConvert.DeserializeObject<ProductionData>(jsonResponse);
                            DateShow.text = pData.Date;
                        }
                        else
                        {
                            data = JsonConvert.DeserializeObject<BillData>(jsonResponse);
                            DateShow.text = data.Date;
                            // Only bill rows get a click handler that opens the loaded bill.
                            // Production rows stay without one.
                            GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                            {
                                OldInvoicePage.instance.OpenBill(data);
                            });
                        }
                    }
                    else
                        Destroy(gameObject);
                }
                else
                    Destroy(gameObject);
            }
        }
        // Still runs after Destroy, because Destroy takes effect at the end of the frame.
        GetComponent<UnityEngine.UI.Button>().interactable = true;
    }

}
