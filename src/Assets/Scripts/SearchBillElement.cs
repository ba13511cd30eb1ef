/*
 * One row in a bill search list that fetches its own bill when it starts. Start runs LoadBillData
 * with the billNumber and billType set beforehand. The request path is built from the user id, a
 * financial year derived from the bill id, a header derived from the type, the type and the id. On
 * success the row shows the bill's figures, adds its due to customerPageManager.netDues and
 * becomes clickable. OpenBill passes the loaded data to OldInvoicePage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public class SearchBillElement : MonoBehaviour
{
    public string billNumber;
    public string billType;

    public TMP_Text BillNumberShow;
    public TMP_Text BillDate;
    public TMP_Text DueAmount;
    public TMP_Text BillTypeShow;
    public TMP_Text BillAmount;

    public BillData billData;
    string databaseUrl = "https://billing-db.example/";

    public bool onCustomerPage = false;
    public CustomerPageManager customerPageManager;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(LoadBillData(billNumber, billType));
    }

    public void OpenBill()
    {
        OldInvoicePage.instance.OpenBill(billData);
    }

    IEnumerator LoadBillData(string billId, string billType)
    {
        string path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billId) + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billType) + "/" + billType + "/" + billId + ".json";
        string url = databaseUrl + path;

        // A failed request leaves the labels unfilled and the button in its prefab state.
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string jsonData = request.downloadHandler.text;
            // An empty body or the literal text null means no bill, and the row removes itself.
            if (jsonData != null && jsonData != "null" && jsonData != string.Empty)
            {

                billData = new BillData();
                billData = JsonConvert.DeserializeObject<BillData>(jsonData);



                BillDate.text = billData.Date;
                BillAmount.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(billData.TotalAmount);
                BillTypeShow.text = billData.BillType;
                DueAmount.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(billData.netDue);

                // Adds to a running total, so the page must reset netDues before rows are spawned.
                customerPageManager.netDues = customerPageManager.netDues + billData.netDue;
                // The row is clickable only once billData is filled, so OpenBill has data to pass
                // on.
                GetComponent<Button>().interactable = true;

                if (onCustomerPage)
                {
                    // Adds to the static page instance rather than the customerPageManager field.
                    CustomerPageManager.instance.totalInvoiceAmount += billData.TotalAmount;
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
