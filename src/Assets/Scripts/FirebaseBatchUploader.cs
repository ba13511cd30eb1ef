/*
 * SendBatchUpload starts a coroutine on this component that handles the bills strictly in turn.
 * Each bill's date and type decide its database path and stock flags, the request goes out as
 * JSON, and the next bill waits for the answer. A failed post is logged and skipped, and at the
 * end the number of successes is logged.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

// Uploads the bills imported from Tally one by one through the saveBillFunction cloud function,
// with the same request BillingManager sends for a new bill.
public class FirebaseBatchUploader : MonoBehaviour
{
    public void SendBatchUpload(BillData[] bills)
    {
        StartCoroutine(UploadBills(bills));
    }

    IEnumerator UploadBills(BillData[] bills)
    {
        int uploaded = 0;

        foreach (BillData bill in bills)
        {
            // A date not in dd/MM/yyyy throws here, which stops the coroutine: later bills are not
            // sent and no count is logged.
            DateTime billDate = DateTime.ParseExact(bill.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            // SalesInvoice and CreditNote go under /Sales/, and every other type goes under
            // /Purchase/.
            bool sales = bill.BillType == BillingManager.BillType.SalesInvoice.ToString() || bill.BillType == BillingManager.BillType.CreditNote.ToString();

            BillingManager.saveRequest request = new BillingManager.saveRequest();
            request.BillData = bill;
            request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                ApplicationManager.instance.getFinancialYearFromTimeStamp(billDate.ToString("yyyyMMdd")) +
                (sales ? "/Sales/" : "/Purchase/") +
                bill.BillType + "/" + bill.billID;
            // The parts are joined without padding or separators, so 05/03/2024 gives "532024".
            request.date = billDate.Day.ToString() + billDate.Month.ToString() + billDate.Year.ToString();
            request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
            // reduceStock is true for SalesInvoice and DebitNote only, so a CreditNote is filed as
            // sales but keeps it false.
            request.reduceStock = bill.BillType == BillingManager.BillType.SalesInvoice.ToString() || bill.BillType == BillingManager.BillType.DebitNote.ToString();
            request.doNothingWithStock = false;
            request.oldBill = false;

            using (UnityWebRequest www = new UnityWebRequest(UrlManagement.instance.saveBillFunction, "POST"))
            {
                www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request)));
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader("Content-Type", "application/json");

                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.Success)
                {
                    uploaded++;
                }
                else
                {
                    Debug.LogError("Failed to save bill " + bill.invoiceNumber + " :" + www.downloadHandler.text);
                }
            }
        }

        // For example "3 of 5 bills uploaded" when two posts failed.
        ErrorHandler.Log(uploaded + " of " + bills.Length + " bills uploaded");
    }
}
