/*
 * Builds a GSTR-3B tax summary for a chosen period. It turns the dropdown choice into a list of
 * per-day keys, downloads each day's bill index and then each bill as JSON over HTTP, and sums the
 * line items into outward, input-credit and exempt or non-GST totals. ShowStatement must run
 * first, since it zeroes the accumulators and starts the LoadGSTR3BReport coroutine. That
 * coroutine starts one LoadBills coroutine per bill and polls the shared progress dictionary each
 * frame until every bill is marked done. The totals then go into TMP_Text fields, and
 * ExportToExcel writes the same totals and DateRange into a CSV file the user picks.
 */
using AnotherFileBrowser.Windows;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Networking;

public class GSTR_3B_Report : MonoBehaviour
{
    #region Variables
    [Header("Inputs")]
    public TMP_Dropdown TimePeriodDropdown;
    /// <summary>
    /// Read only when the dropdown is at index 4, where their year, month and day build the custom
    /// range.
    /// </summary>
    public CalenderInput dateFromInput;
    public CalenderInput dateToInput;
    /// <summary>
    /// Update shows this panel only while the last dropdown option is selected.
    /// </summary>
    public GameObject CustomDateSelect;
    /// <summary>
    /// Active while LoadGSTR3BReport downloads the day indexes and bills and waits for them.
    /// </summary>
    public GameObject LoadingBarTransaction;

    [Header("Inward supply fields")]
    public TotalData OutwardTaxableSupplies;
    /// <summary>
    /// Only taxableValue is summed here, from sales invoice and credit note items whose GST is not
    /// above zero.
    /// </summary>
    public TotalData ZeroRatedOutwardTaxableSupplies;
    public TotalData NilRatedOutwardTaxableSupplies;
    public TotalData RCMInwardSupplies;

    [Header("Outward supply fields")]
    public TotalData AllOtherITCs;

    [Header("Non gst inward supplies")]
    public NonGSTInwardSupplies CompositionSchemeGSTSupplies;
    /// <summary>
    /// The same as above, for parties whose GSTIN is empty.
    /// </summary>
    public NonGSTInwardSupplies nonGSTInwardSupplies;

    /// <summary>
    /// Human-readable period text built by ShowStatement and reused as the Period line of the CSV
    /// export.
    /// </summary>
    public string DateRange;

    /// <summary>
    /// One report row: raw totals accumulated by LoadGSTR3BReport, plus the text fields they are
    /// printed into after loading.
    /// </summary>
    [Serializable]
    public class TotalData
    {
        public double taxableValue;
        public double IGST;
        public double CGST;
        public double SGST;
        public double CESS;
        public TMP_Text TaxableValueShow;
        public TMP_Text IGSTShow;
        public TMP_Text CGSTShow;
        public TMP_Text SGSTShow;
        public TMP_Text CESSShow;
    }

    /// <summary>
    /// A two-column row of inward supplies: amounts accumulated during loading, plus the text
    /// fields that show them.
    /// </summary>
    [Serializable]
    public class NonGSTInwardSupplies
    {
        public TMP_Text InterStateShow;
        public TMP_Text IntraStateShow;

        public double interState;
        public double intraState;
    }
    #endregion

    /// <summary>
    /// Runs every frame, so the custom date panel follows the dropdown without a change handler.
    /// </summary>
    private void Update()
    {
        if (TimePeriodDropdown.value == TimePeriodDropdown.options.Count - 1)
        {
            CustomDateSelect.SetActive(true);
        }
        else
        {
            CustomDateSelect.SetActive(false);
        }
    }

    #region Show Statement
    /// <summary>
    /// Entry point for the report. It resets the totals that the loader adds onto, converts the
    /// dropdown choice into day keys and the DateRange text, and starts the loader coroutine.
    /// Dropdown indexes 0 to 4 select today, this week from Monday, this month, since 1 April, and
    /// the custom range.
    /// </summary>
    public void ShowStatement()
    {
        // These are zeroed here because LoadGSTR3BReport only adds and subtracts; without the
        // reset, a second run would stack onto the previous totals.
        OutwardTaxableSupplies.taxableValue = 0;
        OutwardTaxableSupplies.IGST = 0;
        OutwardTaxableSupplies.CGST = 0;
        OutwardTaxableSupplies.SGST = 0;
        OutwardTaxableSupplies.CESS = 0;

        ZeroRatedOutwardTaxableSupplies.taxableValue = 0;

        AllOtherITCs.taxableValue = 0;
        AllOtherITCs.IGST = 0;
        AllOtherITCs.CGST = 0;
        AllOtherITCs.SGST = 0;
        AllOtherITCs.CESS = 0;

        CompositionSchemeGSTSupplies.interState = 0;
        CompositionSchemeGSTSupplies.intraState = 0;

        nonGSTInwardSupplies.interState = 0;
        nonGSTInwardSupplies.intraState = 0;


        // Each key is day, month and year joined without padding, so 5 March 2024 gives "532024".
        // The same key names the JSON files fetched later.
        List<string> dates = new List<string>();
        DateRange = "";
        dates.Clear();
        if (TimePeriodDropdown.value == 0)
        {
            DateRange += ApplicationManager.instance.GetDateString(DateTime.Now) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);
            dates.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
        }

        // Week to date: on a Monday only today is used. Otherwise the loop walks back one day at a
        // time until it reaches Monday, adding each day on the way.
        if (TimePeriodDropdown.value == 1)
        {

            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday)
            {
                dates.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
                DateRange += ApplicationManager.instance.GetDateString(DateTime.Now) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);

            }
            else
            {
                // Example: on a Thursday the keys are Thursday, Wednesday, Tuesday and Monday, and
                // DateRange starts at that Monday.
                DateTime dtTemp = DateTime.Now;
                while (true)
                {
                    dates.Add(dtTemp.Day.ToString() + dtTemp.Month.ToString() + dtTemp.Year.ToString());
                    if (dtTemp.DayOfWeek == DayOfWeek.Monday)
                    {
                        DateRange += ApplicationManager.instance.GetDateString(dtTemp) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);
                        break;
                    }
                    dtTemp = dtTemp.AddDays(-1);
                }

            }
        }

        if (TimePeriodDropdown.value == 2)
        {
            // Month to date: one key per day from the 1st through today, so on the 3rd three keys
            // are added.
            for (int i = 1; i <= DateTime.Now.Day; i++)
            {
                dates.Add(i.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
            DateRange += ApplicationManager.instance.GetDateString(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1)) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);
        }

        // Walks back from today until it reaches 1 April, including both ends. On 10 February this
        // goes back to 1 April of the previous calendar year. dtTemp is left at that start date
        // for the DateRange text.
        if (TimePeriodDropdown.value == 3)
        {
            DateTime dtTemp = DateTime.Now;
            bool isTrue = true;
            while (isTrue)
            {
                dates.Add(dtTemp.Day.ToString() + dtTemp.Month.ToString() + dtTemp.Year.ToString());
                if (dtTemp.Day == 1 && dtTemp.Month == 4)
                {
                    break;
                }
                dtTemp = dtTemp.AddDays(-1);
            }
            DateRange += ApplicationManager.instance.GetDateString(dtTemp) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);


        }

        if (TimePeriodDropdown.value == 4)
        {
            // If the from date lies after the to date, the loop adds no keys, but DateRange is
            // still written.
            DateTime dateTimeFrom = new DateTime(dateFromInput.year, dateFromInput.month, dateFromInput.day);
            DateTime dateTimeTo = new DateTime(dateToInput.year, dateToInput.month, dateToInput.day);
            for (DateTime date = dateTimeFrom; date <= dateTimeTo; date = date.AddDays(1))
            {

                dates.Add(date.Day.ToString() + date.Month.ToString() + date.Year.ToString());
                if (date == dateTimeTo)
                {
                    break;
                }

            }
            DateRange += ApplicationManager.instance.GetDateString(dateTimeFrom) + " to " + ApplicationManager.instance.GetDateString(dateTimeTo);


        }

        // The totals are filled in asynchronously, so the text fields keep their previous values
        // until the coroutine finishes.
        StartCoroutine(LoadGSTR3BReport(dates));
    }
    #endregion

    #region Load GSTR 3B report
    /// <summary>
    /// Bills downloaded for the current run. LoadBills fills this list, and each LoadGSTR3BReport
    /// run clears it first.
    /// </summary>
    public List<BillData> bills = new List<BillData>();

    /// <summary>
    /// Fetches the bill index for each day key, waits for all bills, then classifies their line
    /// items and prints the totals. Day indexes are requested one after another, while the bill
    /// downloads run side by side as separate coroutines.
    /// </summary>
    public IEnumerator LoadGSTR3BReport(List<string> dates)
    {
        LoadingBarTransaction.SetActive(true);


        // Both shared collections are cleared before any LoadBills starts, because the wait loop
        // below reads progress and the summing reads bills.
        progress.Clear();
        bills.Clear();
        int totalBills = 0;
        foreach (string item in dates)
        {
            // The day index is looked up under DatewiseBills first. Only when that request fails
            // is the BillingData path for the key's financial year tried.
            string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/DatewiseBills/" + item + ".json";
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {

                    string json = request.downloadHandler.text;
                    if (json != null && json != "null")
                    {

                        // The index maps bill id to bill type, and both are passed to LoadBills to
                        // build that bill's URL.
                        Dictionary<string, string> billIds = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                        if (billIds != null && billIds.Count > 0)
                        {
                            totalBills += billIds.Count;
                            foreach (var ids in billIds)
                            {
                                // StartCoroutine runs LoadBills up to its first yield before
                                // returning. So the id is entered in progress as pending right
                                // after its request is sent, and LoadBills later flips it to true.
                                StartCoroutine(LoadBills(ids.Key, ids.Value));
                                progress.Add(ids.Key, false);
                            }
                        }

                    }
                }
                else
                {
                    // Fallback path, tried only when the DatewiseBills request fails. A successful
                    // response whose text is "null" yields no bills and does not trigger this
                    // fallback.
                    string nurl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(item) + "/" + item + ".json";
                    using (UnityWebRequest requestNurl = UnityWebRequest.Get(nurl))
                    {
                        yield return requestNurl.SendWebRequest();
                        if (requestNurl.result == UnityWebRequest.Result.Success)
                        {

                            string json = requestNurl.downloadHandler.text;
                            if (json != null && json != "null")
                            {

                                Dictionary<string, string> billIds = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                                if (billIds != null && billIds.Count > 0)
                                {
                                    totalBills += billIds.Count;
                                    foreach (var ids in billIds)
                                    {
                                        StartCoroutine(LoadBills(ids.Key, ids.Value));
                                        progress.Add(ids.Key, false);
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        Debug.Log(totalBills);

        // Polls once per frame until every entry in progress is true. When no bills were found,
        // the dictionary is empty and the loop ends on its first pass.
        bool isLoaded = false;
        while (!isLoaded)
        {
            bool isWithdraLoaded = true;
            foreach (bool loaded in progress.Values)
            {
                if (!loaded)
                {
                    isWithdraLoaded = false;
                    break;
                }
            }
            if (isWithdraLoaded)
            {
                isLoaded = true;
                break;
            }
            yield return null;
        }


        LoadingBarTransaction.SetActive(false);


        // Each bill type feeds one section. Sales invoices add to the outward supplies and credit
        // notes subtract from them; purchase bills add to the input credit or inward rows and
        // debit notes subtract from them. An item counts as taxed when its GST is above zero.
        if (bills != null)
        {
            foreach (BillData item in bills)
            {
                if (item.BillType == "SalesInvoice")
                {
                    foreach (var data in item.billItems)
                    {
                        if (data.GST > 0)
                        {
                            // A shipping state equal to the configured place of supply means
                            // intra-state: tax goes to CGST and SGST, both computed from the
                            // item's CGST rate. Example: taxableAmount 100, Quantity 3 and CGST 9
                            // give taxable 300, CGST 27 and SGST 27.
                            if (item.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
                            {
                                OutwardTaxableSupplies.taxableValue += (data.taxableAmount * data.Quantity);
                                OutwardTaxableSupplies.CGST += CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST);
                                OutwardTaxableSupplies.SGST += CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST);
                                OutwardTaxableSupplies.CESS += CalculateTaxes(data.taxableAmount * data.Quantity, data.CESS);
                            }
                            else
                            {
                                OutwardTaxableSupplies.taxableValue += (data.taxableAmount * data.Quantity);
                                // Inter-state: IGST uses twice the CGST rate, so the same item
                                // with CGST 9 adds 54 of IGST on a taxable 300.
                                OutwardTaxableSupplies.IGST += CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST * 2);
                                OutwardTaxableSupplies.CESS += CalculateTaxes(data.taxableAmount * data.Quantity, data.CESS);
                            }
                        }
                        else
                        {
                            ZeroRatedOutwardTaxableSupplies.taxableValue += (data.taxableAmount * data.Quantity);
                        }
                    }
                }

                // Credit notes mirror the sales invoice branch with subtraction, so a fully
                // credited sale brings the outward totals back to where they were.
                if (item.BillType == "CreditNote")
                {
                    foreach (var data in item.billItems)
                    {
                        if (data.GST > 0)
                        {
                            if (item.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
                            {
                                OutwardTaxableSupplies.taxableValue -= (data.taxableAmount * data.Quantity);
                                OutwardTaxableSupplies.CGST -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST);
                                OutwardTaxableSupplies.SGST -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST);
                                OutwardTaxableSupplies.CESS -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CESS);
                            }
                            else
                            {
                                OutwardTaxableSupplies.taxableValue -= (data.taxableAmount * data.Quantity);
                                OutwardTaxableSupplies.IGST -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST * 2);
                                OutwardTaxableSupplies.CESS -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CESS);
                            }
                        }
                        else
                        {
                            ZeroRatedOutwardTaxableSupplies.taxableValue -= (data.taxableAmount * data.Quantity);
                        }
                    }
                }

                if (item.BillType == "PurchaseBill")
                {
                    foreach (var data in item.billItems)
                    {
                        if (data.GST > 0)
                        {
                            if (item.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
                            {
                                AllOtherITCs.taxableValue += (data.taxableAmount * data.Quantity);
                                AllOtherITCs.CGST += CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST);
                                AllOtherITCs.SGST += CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST);
                                AllOtherITCs.CESS += CalculateTaxes(data.taxableAmount * data.Quantity, data.CESS);

                            }
                            else
                            {
                                AllOtherITCs.taxableValue += (data.taxableAmount * data.Quantity);
                                AllOtherITCs.IGST += CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST * 2);
                                AllOtherITCs.CESS += CalculateTaxes(data.taxableAmount * data.Quantity, data.CESS);
                            }
                        }
                        else
                        {
                            // Untaxed purchase items go to the composition row when the party has
                            // a non-empty GSTIN, and to the non-GST row otherwise. Each row is
                            // then split by comparing the shipping state with the place of supply.
                            if (item.customerDetails.Gstin != String.Empty)
                            {
                                if (item.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
                                {
                                    CompositionSchemeGSTSupplies.intraState += (data.taxableAmount * data.Quantity);
                                }
                                else
                                {
                                    CompositionSchemeGSTSupplies.interState += (data.taxableAmount * data.Quantity);
                                }
                            }
                            else
                            {
                                if (item.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
                                {
                                    nonGSTInwardSupplies.intraState += (data.taxableAmount * data.Quantity);
                                }
                                else
                                {
                                    nonGSTInwardSupplies.interState += (data.taxableAmount * data.Quantity);
                                }
                            }
                        }
                    }
                }

                // Debit notes mirror the purchase bill branch with subtraction, including the
                // GSTIN and state split for untaxed items.
                if (item.BillType == "DebitNote")
                {
                    foreach (var data in item.billItems)
                    {
                        if (data.GST > 0)
                        {
                            if (item.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
                            {
                                AllOtherITCs.taxableValue -= (data.taxableAmount * data.Quantity);
                                AllOtherITCs.CGST -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST);
                                AllOtherITCs.SGST -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST);
                                AllOtherITCs.CESS -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CESS);
                            }
                            else
                            {
                                AllOtherITCs.taxableValue -= (data.taxableAmount * data.Quantity);
                                AllOtherITCs.IGST -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CGST * 2);
                                AllOtherITCs.CESS -= CalculateTaxes(data.taxableAmount * data.Quantity, data.CESS);
                            }
                        }
                        else
                        {
                            if (item.customerDetails.Gstin != String.Empty)
                            {
                                if (item.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
                                {
                                    CompositionSchemeGSTSupplies.intraState -= (data.taxableAmount * data.Quantity);
                                }
                                else
                                {
                                    CompositionSchemeGSTSupplies.interState -= (data.taxableAmount * data.Quantity);
                                }
                            }
                            else
                            {
                                if (item.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
                                {
                                    nonGSTInwardSupplies.intraState -= (data.taxableAmount * data.Quantity);
                                }
                                else
                                {
                                    nonGSTInwardSupplies.interState -= (data.taxableAmount * data.Quantity);
                                }
                            }
                        }
                    }
                }
            }
        }

        // The totals are formatted into the UI only after all bills have been summed.
        OutwardTaxableSupplies.TaxableValueShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(OutwardTaxableSupplies.taxableValue);
        OutwardTaxableSupplies.IGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(OutwardTaxableSupplies.IGST);
        OutwardTaxableSupplies.CGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(OutwardTaxableSupplies.CGST);
        OutwardTaxableSupplies.SGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(OutwardTaxableSupplies.SGST);
        OutwardTaxableSupplies.CESSShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(OutwardTaxableSupplies.CESS);

        ZeroRatedOutwardTaxableSupplies.TaxableValueShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(ZeroRatedOutwardTaxableSupplies.taxableValue);

        AllOtherITCs.TaxableValueShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(AllOtherITCs.taxableValue);
        AllOtherITCs.IGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(AllOtherITCs.IGST);
        AllOtherITCs.CGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(AllOtherITCs.CGST);
        AllOtherITCs.SGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(AllOtherITCs.SGST);
        AllOtherITCs.CESSShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(AllOtherITCs.CESS);

        CompositionSchemeGSTSupplies.InterStateShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(CompositionSchemeGSTSupplies.interState);
        CompositionSchemeGSTSupplies.IntraStateShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(CompositionSchemeGSTSupplies.intraState);

        nonGSTInwardSupplies.InterStateShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(nonGSTInwardSupplies.interState);
        nonGSTInwardSupplies.IntraStateShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(nonGSTInwardSupplies.intraState);

    }

    #endregion

    #region Export to excel
    /// <summary>
    /// Asks for a save location, then writes a CSV in the GSTR-3B layout, with rows this class does
    /// not compute written as fixed zeros. The values and the period come from the last completed
    /// ShowStatement run, so the report should be loaded first.
    /// </summary>
    public void ExportToExcel()
    {
        BrowserProperties properties = new BrowserProperties();
        properties.filter = "CSV files (*.csv)|*.csv";
        properties.filterIndex = 0;

        new FileBrowser().SaveFileBrowser(properties, "GSTR 3B report", ".csv", result =>
        {
            string path = result;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GSTR - 3b");
            sb.AppendLine("Period : " + DateRange);
            sb.AppendLine(" ");
            sb.AppendLine(" ");
            sb.AppendLine(" 3.1 Details of Outward supplies and Inward supplies liable to reverse charge");
            sb.AppendLine(" ");
            sb.AppendLine("Nature of supplies,Total taxable value,Integrated tax,Central tax,State/UI tax,CESS");
            sb.AppendLine("Outward taxable supplies (Other than zero rated or nil rated and exempted)," + OutwardTaxableSupplies.taxableValue.ToString() + "," + OutwardTaxableSupplies.IGST.ToString() + "," + OutwardTaxableSupplies.CGST.ToString() + "," + OutwardTaxableSupplies.SGST.ToString() + "," + OutwardTaxableSupplies.CESS.ToString());
            // Only taxableValue of this row is accumulated; its tax columns are written as they
            // currently stand on the object.
            sb.AppendLine("Outward taxable supplies (Zero rated)," + ZeroRatedOutwardTaxableSupplies.taxableValue.ToString() + "," + ZeroRatedOutwardTaxableSupplies.IGST.ToString() + "," + ZeroRatedOutwardTaxableSupplies.CGST.ToString() + "," + ZeroRatedOutwardTaxableSupplies.SGST.ToString() + "," + ZeroRatedOutwardTaxableSupplies.CESS.ToString());
            sb.AppendLine("Other outward supplies (Nil rated and exempted),0,0,0,0,0");
            sb.AppendLine("Inward supplies (Liable to reverse charge),0,0,0,0,0");
            sb.AppendLine("Non-GST outward supplies,0,0,0,0,0");
            sb.AppendLine(" ");
            sb.AppendLine(" ");
            sb.AppendLine("4. Details of Eligible Input Tax Credit");
            sb.AppendLine(" ");
            sb.AppendLine("Nature of supplies,Total taxable value,Integrated tax,Central tax,State/UI tax,CESS");
            sb.AppendLine("Import of goods,0,0,0,0,0");
            sb.AppendLine("Import of services,0,0,0,0,0");
            sb.AppendLine("Inward supplies liable for reverse charge (other than 1 & 2 above)");
            sb.AppendLine("Inward Supplies for ISD,0,0,0,0,0");
            sb.AppendLine("All Other ITC," + AllOtherITCs.taxableValue.ToString() + "," + AllOtherITCs.IGST.ToString() + "," + AllOtherITCs.CGST.ToString() + "," + AllOtherITCs.SGST.ToString() + "," + AllOtherITCs.CESS.ToString());
            sb.AppendLine(" ");
            sb.AppendLine(" ");
            sb.AppendLine("5. Details of exempt nil-rated and non-GST inward supplies");
            sb.AppendLine(" ");
            sb.AppendLine("Nature of supplies,Inter state supplies,Intra state supplies");
            sb.AppendLine("From a supplier under composition scheme or Exempt or Nil rated supply," + CompositionSchemeGSTSupplies.interState.ToString() + "," + CompositionSchemeGSTSupplies.intraState.ToString());
            sb.AppendLine("Non GST supply," + nonGSTInwardSupplies.interState.ToString() + "," + nonGSTInwardSupplies.intraState.ToString());

            // Write CSV to file
            System.IO.File.WriteAllText(path, sb.ToString(), Encoding.UTF8);

            // Hands the saved path to Application.OpenURL so the written file is opened after
            // saving.
            Application.OpenURL(path);
        });
    }



    #endregion

    #region Calculate Taxes
    /// <summary>
    /// Treats Tax as a percentage rather than a fraction: a value of 300 at a rate of 9 gives 27.
    /// </summary>
    public double CalculateTaxes(double taxableValue, double Tax)
    {
        return (taxableValue * Tax) / 100;
    }
    #endregion


    /// <summary>
    /// Maps each bill id to a done flag for the current run; LoadGSTR3BReport waits until every
    /// flag is true.
    /// </summary>
    public Dictionary<string, bool> progress = new Dictionary<string, bool>();
    /// <summary>
    /// Downloads one bill. The URL combines the financial year derived from the bill id, a header
    /// folder derived from the bill type, the bill type itself and the id.
    /// </summary>
    public IEnumerator LoadBills(string billid, string billType)
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billid) + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billType) + "/" + billType + "/" + billid + ".json";
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {

                string json = request.downloadHandler.text;
                if (json != null && json != "null")
                {
                    BillData data = JsonConvert.DeserializeObject<BillData>(json);
                    if (data != null)
                    {
                        bills.Add(data);
                        progress[billid] = true;
                    }

                }
            }
        }
        // Set after the using block whatever the outcome, so a failed or empty download still
        // counts as done and the wait loop can end. Such bills are simply left out of the totals.
        progress[billid] = true;
    }
}
