/*
 * Shows one customer's unpaid bill as a row in a dues list and lets the user send a payment
 * reminder for it. On Start, LoadBillData downloads the bill's JSON, removes the row when nothing
 * is owed or the type does not apply, and fills the texts and colours from the due date. The
 * loaded flag ties the two flows together: Remind starts RemindAsync, which waits for that flag
 * and then hands the bill to WhatsappWebAPI. The onDone callback swaps the loading bar for a done
 * bar, which hides itself three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json;
using System;

public class CustomerDueElemnt : MonoBehaviour
{
    public string billId;
    public string billType;
    [HideInInspector]
    public BillData billData;
    public TMP_Text customerName;
    public TMP_Text BillId;
    public TMP_Text BalanceShow;
    public TMP_Text OverDueDays;
    public TMP_Text MobileNumber;
    /// <summary>
    /// Set to true when the bill is due today or already overdue, and only when the row is not on
    /// the alert page.
    /// </summary>
    public bool overDue;
    public GameObject LoadingBar;
    public GameObject DoneBar;
    [HideInInspector]
    public bool loaded;
    [HideInInspector]
    public bool Reminded;
    public UnityEngine.UI.Image IconBg;
    public UnityEngine.UI.Image Icon;
    public Color Normalcolor;
    public Color RedColor;
    public Color YellowColor;
    /// <summary>
    /// Decides the display: false colours the row and writes a day count, true removes bills not
    /// yet due and only turns on the DueToday or OverDue badge.
    /// </summary>
    public bool onAlertPage;


    public GameObject OverDue;
    public GameObject DueToday;

    // Start is called before the first frame update
    public void Start()
    {
        StartCoroutine(LoadBillData(billId, billType));
       
    }

    IEnumerator LoadBillData(string billId, string billType)
    {
        
        // The path is built from the financial year derived from the bill id and the header
        // derived from the bill type, so both helpers must accept these values.
        string Url = DatabaseManager.instance.UserId + "/SoftwareDetails/" + "BillingData" + "/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billId)
                + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billType) + "/" + billType + "/" + billId + ".json";

        string ServerUrl = DatabaseManager.instance.databaseUrl + Url;
        UnityWebRequest request = UnityWebRequest.Get(ServerUrl);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string Data = request.downloadHandler.text;
            // A body of the literal text "null" counts as a missing record, and the row is
            // destroyed.
            if (Data != null && Data != "null" && Data != string.Empty)
            {

                billData = new BillData();
                billData = JsonConvert.DeserializeObject<BillData>(Data);
                // Rows with a zero balance, or with a type other than SalesInvoice or DebitNote,
                // are removed. Destroy only takes effect at the end of the frame, so the lines
                // below still run on this object.
                if(billData.netDue == 0)
                {
                    Destroy(this.gameObject);
                }
                if (!(billData.BillType == "SalesInvoice" || billData.BillType == "DebitNote"))
                {
                    Destroy(this.gameObject);
                }
                customerName.text = billData.customerDetails.Name;
                BillId.text = billId;
                BalanceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(billData.netDue);
                DateTime temptimedatenow = System.DateTime.Now;
                DateTime temptimewhendue = new DateTime(int.Parse(billData.dueYear), int.Parse(billData.dueMonth), int.Parse(billData.dueDay));
                // The three date checks are exclusive because they compare calendar dates.
                // Example: due on the 10th, today the 7th, gives 3 days remaining.
                if (temptimedatenow.Date < temptimewhendue.Date)
                {
                   if(!onAlertPage) OverDueDays.text = "(" + (temptimewhendue - temptimedatenow.Date).Days.ToString() + " days remaining)";
                  if(!onAlertPage)  IconBg.color = new Color(Normalcolor.r, Normalcolor.g, Normalcolor.b, 0.2f);
                  if(!onAlertPage)  Icon.color = Normalcolor;
                  if(onAlertPage == true) 
                    {
                        Destroy(this.gameObject);
                    }
                }
                if (temptimedatenow.Date == temptimewhendue.Date)
                {
                   if(!onAlertPage) OverDueDays.text = "(Due today)";
                    if (!onAlertPage) overDue = true;
                    if (!onAlertPage) IconBg.color = new Color(YellowColor.r, YellowColor.g, YellowColor.b, 0.2f);
                    if (!onAlertPage) Icon.color = YellowColor;
                    if (onAlertPage == true) 
                    {
                        DueToday.SetActive(true);
                    }
                }
                if (temptimewhendue.Date < temptimedatenow.Date)
                {
                    // Now still carries the time of day here. Example: due the 10th, now the 12th
                    // at 15:00, is 2.6 days, and .Days gives 2.
                    if (!onAlertPage) OverDueDays.text = "(overdue by " + (temptimedatenow - temptimewhendue).Days.ToString() + " days)";
                    if (!onAlertPage) overDue = true;
                    if (!onAlertPage) IconBg.color = new Color(RedColor.r, RedColor.g, RedColor.b, 0.2f);
                    if (!onAlertPage) Icon.color = RedColor;
                    if (onAlertPage == true)
                    {
                        OverDue.SetActive(true);
                    }
                }
                if(MobileNumber != null)
                {
                    MobileNumber.text = billData.customerDetails.phoneNumber;
                }

            }
            else 
            {
                Destroy(this.gameObject);
            }
        }
        // Reached on success and on failure alike, and after a Destroy call too.
        loaded = true;
    }

    public void Remind()
    {
        LoadingBar.SetActive(true);
        StartCoroutine(RemindAsync());
    }

    public IEnumerator RemindAsync()
    {
        yield return new WaitUntil(() => loaded);
        // billData stays null when the download failed, so the reminder is dropped and the spinner
        // is hidden.
        if (billData == null)
        {
            LoadingBar.SetActive(false);
            yield break;
        }
        string datey = ApplicationManager.instance.GetDoubleDigitFromSingle(billData.dueDay) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(billData.dueMonth) + "/" + billData.dueYear;
        DateTime temptimenow = new DateTime(int.Parse(billData.dueYear), int.Parse(billData.dueMonth), int.Parse(billData.dueDay));
        // This goes negative when the due date is still ahead, for example -3 for a bill due in
        // three days.
        int DaysPast = (System.DateTime.Now - temptimenow).Days;
        WhatsappWebAPI.instance.SendPaymentDueReminder(billData.customerDetails.phoneNumber, datey, billData.customerDetails.Name, billData, DaysPast.ToString(), float.Parse(billData.netDue + ""), onDone);
    }

    /// <summary>
    /// Passed to SendPaymentDueReminder as the completion callback.
    /// </summary>
    public void onDone()
    {
        LoadingBar.SetActive(false);
        DoneBar.SetActive(true);
        StartCoroutine(CloseBars());
        Reminded = true;
    }

    /// <summary>
    /// Hides both bars after 3 seconds, so the done state shows only briefly.
    /// </summary>
    IEnumerator CloseBars()
    {
        yield return new WaitForSeconds(3);
        DoneBar.SetActive(false);
        LoadingBar.SetActive(false);
    }
}
