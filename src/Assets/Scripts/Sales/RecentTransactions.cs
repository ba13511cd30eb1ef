/*
 * Shows one bill as a clickable row in the recent-transactions table. On Start, LoadBillData
 * fetches the bill's JSON, fills the date, type, number, amount and party texts, and enables the
 * row's Button only when that works. It then picks the row icon from billIcons by matching bill
 * type. LoadEwayBill reads the e-way bill record stored under the same bill and parses its
 * embedded request payload. openBill passes the loaded bill to OldInvoicePage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;

public class RecentTransactionsTableElement : MonoBehaviour
{
    public TMP_Text DateShow;
    public TMP_Text BillTypeShow;
    public TMP_Text BillNumberShow;
    public TMP_Text AmountShow;
    public TMP_Text PartyShow;
    [HideInInspector]
    public string billNumber;

    [HideInInspector]
    public string billType;

    [HideInInspector]
    public BillData billData;
    private GenerateEwayBill.EWayBillPayload ewaybilldata;
    private GenerateEwayBill.EWayBillResponse ewaybillresponse;
    public float distance;

    public Image iconShow;

    /// <summary>
    /// An inspector lookup table from a BillType string to its sprite; it is searched linearly by
    /// exact string match.
    /// </summary>
    public BillIcons[] billIcons;


    [System.Serializable]
    public struct BillIcons
    {
        public string BillType;
        public Sprite icon;
    }
    // Start is called before the first frame update
    public void Start()
    {
        StartCoroutine(LoadBillData(billNumber, billType));
    }

    public void GetEwayBill()
    {
        StartCoroutine(LoadEwayBill());
    }

    /// <summary>
    /// billId is the bill number, which also supplies the financial-year segment of the path.
    /// </summary>
    IEnumerator LoadBillData(string billId, string billType)
    {
        string Url = DatabaseManager.instance.UserId + "/SoftwareDetails/" + "BillingData" + "/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billId)
            + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billType) + "/" + billType + "/" + billId + ".json";

        string ServerUrl = DatabaseManager.instance.databaseUrl + Url;
        UnityWebRequest request = UnityWebRequest.Get(ServerUrl);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string Data = request.downloadHandler.text;
            if (Data != null && Data != "null" && Data != string.Empty)
            {

                billData = new BillData();
                billData = JsonConvert.DeserializeObject<BillData>(Data);
                DateShow.text = billData.Date;
                AmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(billData.TotalAmount);
                BillTypeShow.text = billData.BillType;
                BillNumberShow.text = billData.billID;
                PartyShow.text = billData.customerDetails.Name;
                // The row only becomes clickable here, so openBill is reachable only after
                // billData has been filled.
                gameObject.GetComponent<Button>().interactable = true;
            }
            else
            {
                Destroy(this.gameObject);
            }
        }

        // When several entries match, the last one wins; when none match, the sprite is left
        // unchanged but is still shown.
        for (int i = 0; i < billIcons.Length; i++)
        {
            if (billIcons[i].BillType == billData.BillType)
            {
                iconShow.sprite = billIcons[i].icon;
            }
        }
        iconShow.gameObject.SetActive(true);

    }


    /// <summary>
    /// Uses billData.billID in the path, so it has to run after LoadBillData has filled billData.
    /// </summary>
    public IEnumerator LoadEwayBill()
    {
        string Url = DatabaseManager.instance.UserId + "/SoftwareDetails/" + "BillingData" + "/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billNumber)
        + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billType) 
        + "/" + billType + "/" + billData.billID
        + "/" + "Ewaybill.json";
        string ServerUrl = DatabaseManager.instance.databaseUrl + Url;
        UnityWebRequest request = UnityWebRequest.Get(ServerUrl);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string Data = request.downloadHandler.text;
            if (Data != null && Data != "null" && Data != string.Empty)
            {

                Ewaybill Ewaybill = new Ewaybill();
                Ewaybill = JsonConvert.DeserializeObject<Ewaybill>(Data);
                // The stored request field is itself a JSON string, so the payload needs a second
                // deserialization.
                ewaybilldata = JsonConvert.DeserializeObject<GenerateEwayBill.EWayBillPayload>(Ewaybill.request);
            }
            else
            {
                // An empty or "null" body clears any earlier payload, so a stale e-way bill is not
                // kept.
                ewaybilldata = null;
                Debug.LogWarning("No e-way bill exists for bill " + billNumber);
            }
        }

        for (int i = 0; i < billIcons.Length; i++)
        {
            if (billIcons[i].BillType == billData.BillType)
            {
                iconShow.sprite = billIcons[i].icon;
            }
        }
        iconShow.gameObject.SetActive(true);

    }

    public void openBill()
    {
        OldInvoicePage.instance.OpenBill( billData);
    }

    /// <summary>
    /// Matches the stored e-way bill record: the raw request JSON text, the parsed response and a
    /// timestamp string.
    /// </summary>
    [System.Serializable]
    public class Ewaybill
    {
        public string request;
        public GenerateEwayBill.EWayBillResponse response;
        public string timestamp;
    }
}
