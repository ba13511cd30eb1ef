/*
 * Loads one bill for a billing-page list row and shows its id, date, total and type. Start builds
 * the bill's database path from the financial year derived from billId and the header for
 * billType, then fetches the bill. The row's Button is made interactable only once data is loaded,
 * and OnClick passes that data to BillingManager.LoadBillItemsFromNotes.
 */
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine.UI;

public class BillElementBillingPage : MonoBehaviour {

    public string billId;
    public string billType;
    public BillingManager billManager;
    bool billLoaded = false;
    public BillData data;

    public TMP_Text BillIdShow;
    public TMP_Text DateShow;
    public TMP_Text AmountShow;

    public TMP_Text BillTypeShow;

    // Start is called before the first frame update
    IEnumerator Start() {

        // Destroy is deferred to the end of the frame, so execution continues into the fetch below
        // until the object is gone.
        if (billType == "Quotation" || billType == "DeliveryChallan" || billType == "PurchaseOrder") {
            Destroy(this.gameObject);
        }
        // The path nests the bill under financial year, bill header and bill type, and ends in
        // billId with the .json suffix.
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billId) + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billType) + "/" + billType + "/" + billId + ".json";

        // A failed request leaves billLoaded false, so the loop sends the request again until the
        // deferred Destroy removes the object and ends the coroutine.
        while (!billLoaded) {
            using (UnityWebRequest request = UnityWebRequest.Get(path)) {


                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success) {
                    string resultString = request.downloadHandler.text;
                    // A "null" body means there is no bill at that path. Setting billLoaded ends
                    // the loop and the row is destroyed.
                    if (resultString != null && resultString != "null") {
                        data = JsonConvert.DeserializeObject<BillData>(resultString);
                        billLoaded = true;
                        BillIdShow.text = data.billID;
                        DateShow.text = data.Date;
                        AmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.TotalAmount);
                        BillTypeShow.text = data.BillType;

                        // Clicks are enabled only here, after data is set, so OnClick is not meant
                        // to run with null data.
                        this.GetComponent<Button>().interactable = true;
                    } else {
                        billLoaded = true;
                        Destroy(this.gameObject);
                    }
                } else {
                    Destroy(this.gameObject);
                }
            }
        }

        // Reached when the loop ends without data, as happens after a "null" body.
        if (data == null) {
            Destroy(this.gameObject);
        }

    }

    public void OnClick() {
        billManager.LoadBillItemsFromNotes(data);
    }
}
