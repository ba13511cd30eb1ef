/*
 * Builds a GSTR-1 style tax report from bills fetched over HTTP for a chosen date range, shows it
 * as UI rows and can export those rows to a CSV file. ShowStatement turns the dropdown choice into
 * a list of per-day keys and a readable DateRange, then starts LoadReportAsync. That coroutine
 * fetches each day's bill index, then each bill, and groups bill items into GSTR1ElementData rows.
 * It places those rows under four holders and sums zero-rate items into four nil-rated totals.
 * ExportToExcel later reads the text of the displayed rows back out, so it only reflects the last
 * completed load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.VisualScripting;
using AnotherFileBrowser.Windows;


/// <summary>
/// Singleton-style MonoBehaviour; GSTR1ElementData reads instance.bills while it is built, so a
/// live instance must exist before grouping runs.
/// </summary>
public class GSTR1_Report : MonoBehaviour
{
    /// <summary>
    /// Set in Start; the nested data class looks up credit-note originals through this reference.
    /// </summary>
    public static GSTR1_Report instance;

    [Header("Inputs")]
    public TMP_Dropdown TimePeriodDropdown;
    /// <summary>
    /// Read only when the dropdown is on its custom-range entry (value 4), as year/month/day
    /// fields.
    /// </summary>
    public CalenderInput dateFromInput;
    public CalenderInput dateToInput;
    public GameObject CustomDateSelect;
    public GameObject LoadingBarTransaction;

    /// <summary>
    /// Every bill downloaded in the current load, in fetch order; cleared at the start of each
    /// load.
    /// </summary>
    public List<BillData> bills = new List<BillData>();
    /// <summary>
    /// Maps bill id to bill type as merged from the per-day index files; the type picks the storage
    /// path and whether the bill is skipped.
    /// </summary>
    public Dictionary<string, string> billIds = new Dictionary<string, string>();

    [Header("UI Data")]
    public RectTransform OutwardSupplyToRegisteredHolder;
    public GameObject OutwardSupplyToRegisteredElement;

    public RectTransform OutwardSupplyToUnregisteredInterStateSupplyHolder;
    public GameObject OutwardSupplyToUnregisteredInterStateSupplyElement;

    public RectTransform AllOtherUnregisteredHolder;
    public GameObject AllOtherUnregisteredElement;

    public RectTransform CreditNotesHolder;
    public GameObject CreditNoteElement;

    [Header("Bills")]
    public GameObject Table4Element;
    public RectTransform Table4ContentHolder;
    /// <summary>
    /// Human-readable period built in ShowStatement and written into the CSV header by
    /// ExportToExcel.
    /// </summary>
    public string DateRange;

    [Header("NilRated")]
    public RectTransform NilRatedSuppliesHolder;
    /// <summary>
    /// The four nil-rated accumulators are reset before each load and refreshed after the nilRated
    /// totals are summed.
    /// </summary>
    public GSTR1NilRatedElement NilRatedInterStateRegistered;
    public GSTR1NilRatedElement NilRatedIntraStateRegistered;
    public GSTR1NilRatedElement NilRatedInterStateUnregistered;
    public GSTR1NilRatedElement NilRatedIntraStateUnregistered;

    private void Start()
    {
        // A second copy removes only this component, not its GameObject, and leaves the first
        // instance in place.
        if(instance == null)
        {
            instance = this;
        }
        else if(instance != this)
        {
            Destroy(this);
        }
    }

    private void Update()
    {
        // Runs every frame, so the custom date panel follows the dropdown without any change
        // handler.
        if (TimePeriodDropdown.value == 4)
        {
            CustomDateSelect.SetActive(true);
        }
        else
        {
            CustomDateSelect.SetActive(false);
        }
    }

    /// <summary>
    /// Builds one key per calendar day as day, month and year concatenated without padding, e.g. 5
    /// March 2024 gives "532024". Each key names one index file fetched in LoadReportAsync.
    /// </summary>
    public void ShowStatement()
    {
        DateRange = "";
        List<string> DateStrings = new List<string>();
        DateStrings.Clear();

        // Value 0: today only, one key.
        if(TimePeriodDropdown.value == 0)
        {
            DateRange += ApplicationManager.instance.GetDateString(DateTime.Now) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);
            DateStrings.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
        }
        // Value 1: walk back from today one day at a time, adding a key per day, until a Monday is
        // reached; on a Monday this is just today.
        if(TimePeriodDropdown.value == 1)
        {
            if(DateTime.Now.DayOfWeek == DayOfWeek.Monday)
            {
                DateStrings.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
                DateRange += ApplicationManager.instance.GetDateString(DateTime.Now) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);
            }
            else
            {
                DateTime date = DateTime.Now;
                while (true)
                {
                    DateStrings.Add(date.Day.ToString() + date.Month.ToString() + date.Year.ToString());
                    if (date.DayOfWeek == DayOfWeek.Monday)
                    {
                        // DateRange starts at the Monday found, e.g. on a Thursday the keys are
                        // Thursday, Wednesday, Tuesday and Monday, newest first.
                        DateRange += ApplicationManager.instance.GetDateString(date) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);
                        break;
                    }
                    else
                    {
                        date = date.AddDays(-1);
                    }
                }
            }
        }
        // Value 2: every day from the 1st of this month up to today, oldest first.
        if(TimePeriodDropdown.value == 2)
        {
            for(int day = 1; day <= DateTime.Now.Day; day++)
            {
                DateStrings.Add(day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
            DateRange += ApplicationManager.instance.GetDateString(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1)) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);
        }
        // Value 3: walk back day by day until a 1 April is reached, so from 3 April the keys are
        // 3, 2 and 1 April.
        if(TimePeriodDropdown.value == 3)
        {
            DateTime date = DateTime.Now;
            while (true)
            {
                DateStrings.Add(date.Day.ToString() + date.Month.ToString() + date.Year.ToString());
                if (date.Day == 1 && date.Month == 4) break;
                date = date.AddDays(-1);
            }
            DateRange += ApplicationManager.instance.GetDateString(new DateTime(DateTime.Now.Year, 4, 1)) + " to " + ApplicationManager.instance.GetDateString(DateTime.Now);
        }
        // Value 4: inclusive range between the two calendar inputs; if the start date is after the
        // end date the loop adds no keys.
        if(TimePeriodDropdown.value == 4)
        {
            DateTime date1 = new DateTime(dateFromInput.year, dateFromInput.month, dateFromInput.day);
            DateTime date2 = new DateTime(dateToInput.year, dateToInput.month, dateToInput.day);
            for(DateTime date = date1; date <= date2; date = date.AddDays(1))
            {
                string dateString = date.Day.ToString() + date.Month.ToString() + date.Year.ToString();
                // The Contains check keeps a day from being added twice.
                if (!DateStrings.Contains(dateString)) DateStrings.Add(dateString);
                if (date == date2) break;
            }
            DateRange += ApplicationManager.instance.GetDateString(date1) + " to " + ApplicationManager.instance.GetDateString(date2);
        }

        // The fetch runs as a coroutine so each web request is awaited across frames without
        // blocking the UI.
        StartCoroutine(LoadReportAsync(DateStrings));
    }

    /// <summary>
    /// Clears the previous report, fetches bill indexes for each date key, fetches each listed
    /// bill, then groups items into rows and nil-rated totals. Rows are created only after all
    /// fetches finish, so the credit-note lookup in GSTR1ElementData can see every sales invoice
    /// loaded in this range.
    /// </summary>
    public IEnumerator LoadReportAsync(List<string> dates)
    {
        NilRatedInterStateRegistered.resetData();
        NilRatedIntraStateRegistered.resetData();
        NilRatedInterStateUnregistered.resetData();
        NilRatedIntraStateUnregistered.resetData();

        // Unity defers Destroy to the end of the frame, so childCount stays stable and this index
        // loop visits every old row.
        for (int i = 0; i < OutwardSupplyToRegisteredHolder.childCount; i++)
        {
            Destroy(OutwardSupplyToRegisteredHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < OutwardSupplyToUnregisteredInterStateSupplyHolder.childCount; i++)
        {
            Destroy(OutwardSupplyToUnregisteredInterStateSupplyHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < AllOtherUnregisteredHolder.childCount; i++)
        {
            Destroy(AllOtherUnregisteredHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < CreditNotesHolder.childCount; i++)
        {
            Destroy(CreditNotesHolder.GetChild(i).gameObject);
        }
        bills.Clear();
        billIds.Clear();
        for (int i = 0; i < Table4ContentHolder.childCount; i++)
        {
            Destroy(Table4ContentHolder.GetChild(i).gameObject);
        }

        LoadingBarTransaction.SetActive(true);

        // One request per date key; a failed request or an empty or "null" body is skipped, so
        // days with no bills add nothing.
        for (int i = 0; i < dates.Count; i++)
        {
            string databasePath = (DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/DatewiseBills/" + dates[i] + ".json");
            using UnityWebRequest request = UnityWebRequest.Get(databasePath);
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string json = request.downloadHandler.text;
                if (json != null && json != "null" && json != string.Empty)
                {
                    Dictionary<string, string> billIds_temp = new Dictionary<string, string>();
                    billIds_temp = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                    // Each index is a JSON object of bill id to bill type; it is merged into
                    // billIds with the AddRange extension.
                    if (billIds_temp != null) billIds.AddRange(billIds_temp);
                }
            }
        }

        foreach (KeyValuePair<string, string> billPair in billIds)
        {
            string billId = billPair.Key;
            string billType = billPair.Value;

            // Purchase bills, quotations and purchase orders are not fetched, so only the
            // remaining types can reach the report.
            if (!(billType == "PurchaseBill" || billType == "Quotation" || billType == "PurchaseOrder"))
            {
                // The bill's path is built from the financial year derived from its id, the header
                // for its type, the type itself and the id.
                string databasePath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billId) + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billType) + "/" + billType + "/" + billId + ".json";
                string URL = DatabaseManager.instance.databaseUrl + databasePath;
                using UnityWebRequest request = UnityWebRequest.Get(URL);

                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    string json = request.downloadHandler.text;
                    if (json != null && json != "null" && json != string.Empty)
                    {
                        BillData bill_data = new BillData();
                        bill_data = new BillData();
                        bill_data = JsonConvert.DeserializeObject<BillData>(json);
                        bills.Add(bill_data);
                    }
                }
            }
        }

        // Keyed by bill id: every zero-GST item of one bill merges into one element, whatever its
        // HSN code or which table the bill falls under.
        Dictionary<string, GSTR1ElementData> NilRatedElements = new Dictionary<string, GSTR1ElementData>();

        foreach (BillData bill in bills)
        {
            // Only sales invoices and credit notes produce rows; other fetched types are ignored
            // here.
            if (bill.BillType == "SalesInvoice")
            {
                // B2B - Registered Customer
                if (bill.customerDetails != null && bill.customerDetails.Gstin != string.Empty)
                {
                    // Created fresh per bill, so rows merge only within one bill, never across
                    // bills.
                    Dictionary<string, GSTR1ElementData> _GSTR1_Raw_Records_Registered = new Dictionary<string, GSTR1ElementData>();
                    foreach (BillItemData item in bill.billItems)
                    {
                        // The key is the JSON text of HSN code, GST rate and cess rate, so items
                        // share a row only when all three match. Two items with HSN 1001 at 18%
                        // and cess 0 become one row with summed values.
                        GSTR1GSTData gstData = new GSTR1GSTData() { HSNCode = item.HSNCode, GST = item.product.gst, CESS = item.product.cess };
                        string serialized_GST_Data = JsonConvert.SerializeObject(gstData);
                        // Zero-rate items skip the B2B table and feed the nil-rated totals
                        // instead.
                        if(item.product.gst != 0)
                        {
                            if (_GSTR1_Raw_Records_Registered.ContainsKey(serialized_GST_Data))
                            {
                                _GSTR1_Raw_Records_Registered[serialized_GST_Data].AddToElement(item);
                            }
                            else
                            {
                                GSTR1ElementData newElement = new GSTR1ElementData(bill, item);
                                _GSTR1_Raw_Records_Registered.Add(serialized_GST_Data, newElement);
                            }
                        }
                        else
                        {
                            if (NilRatedElements.ContainsKey(bill.billID))
                                NilRatedElements[bill.billID].AddToElement(item);
                            else
                                NilRatedElements.Add(bill.billID, new GSTR1ElementData(bill, item));
                        }
                    }
                    foreach (KeyValuePair<string, GSTR1ElementData> dataPair in _GSTR1_Raw_Records_Registered)
                    {
                        GameObject Element = Instantiate(OutwardSupplyToRegisteredElement);
                        // Passing false keeps the prefab's local layout instead of preserving its
                        // world position under the holder.
                        Element.transform.SetParent(OutwardSupplyToRegisteredHolder, false);
                        Element.GetComponent<GSTR1_Element>().elementData = dataPair.Value;
                        // The grouping key is turned back into the rate data the row displays.
                        Element.GetComponent<GSTR1_Element>().gstData = JsonConvert.DeserializeObject<GSTR1GSTData>(dataPair.Key);
                    }
                }

                // B2C
                // Undefined and Large Invoices
                if(bill.customerDetails == null || bill.customerDetails.Gstin == string.Empty)
                {
                    // IF large invoice && pos is interstate
                    if (bill.TotalAmount > 250000 && bill.customerDetails != null && SettingsPage.instance.invoiceSettings.placeOfSupply != bill.customerDetails.address.StateShipping)
                    {
                        Dictionary<string, GSTR1ElementData> _GSTR1_Raw_Records_UnregisteredInterstate = new Dictionary<string, GSTR1ElementData>();
                        foreach (BillItemData item in bill.billItems)
                        {
                            GSTR1GSTData gstData = new GSTR1GSTData() { HSNCode = item.HSNCode, GST = item.product.gst, CESS = item.product.cess };
                            string serialized_GST_Data = JsonConvert.SerializeObject(gstData);
                            if (item.product.gst != 0)
                            {
                                if (_GSTR1_Raw_Records_UnregisteredInterstate.ContainsKey(serialized_GST_Data))
                                {
                                    _GSTR1_Raw_Records_UnregisteredInterstate[serialized_GST_Data].AddToElement(item);
                                }
                                else
                                {
                                    GSTR1ElementData newElement = new GSTR1ElementData(bill, item);
                                    _GSTR1_Raw_Records_UnregisteredInterstate.Add(serialized_GST_Data, newElement);
                                }
                            }
                            else
                            {
                                if (NilRatedElements.ContainsKey(bill.billID))
                                    NilRatedElements[bill.billID].AddToElement(item);
                                else
                                    NilRatedElements.Add(bill.billID, new GSTR1ElementData(bill, item));
                            }
                        }
                        foreach(KeyValuePair<string, GSTR1ElementData> dataPair in _GSTR1_Raw_Records_UnregisteredInterstate)
                        {
                            GameObject Element = Instantiate(OutwardSupplyToUnregisteredInterStateSupplyElement);
                            Element.transform.SetParent(OutwardSupplyToUnregisteredInterStateSupplyHolder, false);
                            Element.GetComponent<GSTR1_Element>().elementData = dataPair.Value;
                            Element.GetComponent<GSTR1_Element>().gstData = JsonConvert.DeserializeObject<GSTR1GSTData>(dataPair.Key);
                        }
                    }
                    // Other bills that don't fall under the large invoice category
                    else
                    {
                        // Same per-bill grouping as the other tables, but filling the remaining
                        // unregistered table.
                        Dictionary<string, GSTR1ElementData> _GSTR1_Raw_Records_AllOtherUnregistered = new Dictionary<string, GSTR1ElementData>();
                        foreach(BillItemData item in bill.billItems)
                        {
                            GSTR1GSTData gstData = new GSTR1GSTData() { HSNCode = item.HSNCode, GST = item.product.gst, CESS = item.product.cess };
                            string serialized_GST_Data = JsonConvert.SerializeObject(gstData);
                            if (item.product.gst != 0)
                            {
                                if (_GSTR1_Raw_Records_AllOtherUnregistered.ContainsKey(serialized_GST_Data))
                                {
                                    _GSTR1_Raw_Records_AllOtherUnregistered[serialized_GST_Data].AddToElement(item);
                                }
                                else
                                {
                                    GSTR1ElementData newElement = new GSTR1ElementData(bill, item);
                                    _GSTR1_Raw_Records_AllOtherUnregistered.Add(serialized_GST_Data, newElement);
                                }
                            }
                            else
                            {
                                if (NilRatedElements.ContainsKey(bill.billID))
                                    NilRatedElements[bill.billID].AddToElement(item);
                                else
                                    NilRatedElements.Add(bill.billID, new GSTR1ElementData(bill, item));
                            }
                        }
                        foreach (KeyValuePair<string, GSTR1ElementData> dataPair in _GSTR1_Raw_Records_AllOtherUnregistered)
                        {
                            GameObject Element = Instantiate(AllOtherUnregisteredElement);
                            Element.transform.SetParent(AllOtherUnregisteredHolder, false);
                            Element.GetComponent<GSTR1_Element>().elementData = dataPair.Value;
                            Element.GetComponent<GSTR1_Element>().gstData = JsonConvert.DeserializeObject<GSTR1GSTData>(dataPair.Key);
                        }
                    }
                } 
                
            }
            // Credit notes have no zero-rate branch: every item, including 0% items, is grouped
            // into a credit-note row.
            if(bill.BillType == "CreditNote")
            {
                Dictionary<string, GSTR1ElementData> _GSTR1_Raw_Records_Credit = new Dictionary<string, GSTR1ElementData>();
                foreach (BillItemData item in bill.billItems)
                {
                    GSTR1GSTData gstData = new GSTR1GSTData() { HSNCode = item.HSNCode, GST = item.product.gst, CESS = item.product.cess };
                    string serialized_GST_Data = JsonConvert.SerializeObject(gstData);
                    if (_GSTR1_Raw_Records_Credit.ContainsKey(serialized_GST_Data))
                    {
                        _GSTR1_Raw_Records_Credit[serialized_GST_Data].AddToElement(item);
                    }
                    else
                    {
                        GSTR1ElementData newElement = new GSTR1ElementData(bill, item);
                        _GSTR1_Raw_Records_Credit.Add(serialized_GST_Data, newElement);
                    }
                }
                foreach (KeyValuePair<string, GSTR1ElementData> dataPair in _GSTR1_Raw_Records_Credit)
                {
                    GameObject Element = Instantiate(CreditNoteElement);
                    Element.transform.SetParent(CreditNotesHolder, false);
                    Element.GetComponent<GSTR1_Element>().elementData = dataPair.Value;
                    Element.GetComponent<GSTR1_Element>().gstData = JsonConvert.DeserializeObject<GSTR1GSTData>(dataPair.Key);
                }
            }
        }

        // Each nil-rated element is classed as registered or not by its GSTIN, then as intra- or
        // inter-state by comparing its POS digits with the business's own place of supply reduced
        // the same way.
        foreach(KeyValuePair<string, GSTR1ElementData> dataPair in NilRatedElements)
        {
            if(dataPair.Value.GSTIN != string.Empty)
            {
                // Both sides go through parseTallyQuantityType, so only their digit sequences must
                // match.
                if(dataPair.Value.POS == dataPair.Value.parseTallyQuantityType(SettingsPage.instance.invoiceSettings.placeOfSupply))
                {
                    NilRatedIntraStateRegistered.nilRated += dataPair.Value.TaxableValue;
                }
                else
                {
                    NilRatedInterStateRegistered.nilRated += dataPair.Value.TaxableValue;
                }
            }
            else
            {
                if (dataPair.Value.POS == dataPair.Value.parseTallyQuantityType(SettingsPage.instance.invoiceSettings.placeOfSupply))
                {
                    NilRatedIntraStateUnregistered.nilRated += dataPair.Value.TaxableValue;
                }
                else
                {
                    NilRatedInterStateUnregistered.nilRated += dataPair.Value.TaxableValue;
                }
            }
        }

        // Totals are pushed to their displays only after every element has been summed.
        NilRatedInterStateRegistered.RefreshValue();
        NilRatedIntraStateRegistered.RefreshValue();
        NilRatedInterStateUnregistered.RefreshValue();
        NilRatedIntraStateUnregistered.RefreshValue();

        LoadingBarTransaction.SetActive(false);
    }

    /// <summary>
    /// Opens a save dialog and, in its callback, writes the report as CSV with a header block and
    /// then one section per table. Every data row is read back from the TMP_Text children of each
    /// displayed row in sibling order, so column order follows the prefab layout and not
    /// GSTR1ElementData.
    /// </summary>
    public void ExportToExcel()
    {
        BrowserProperties properties = new BrowserProperties();
        properties.filter = "CSV files (*.csv)|*.csv";
        properties.filterIndex = 0;

        new FileBrowser().SaveFileBrowser(properties, "GSTR-1", ".csv", (string result) =>
        {
            string csvFilePath = result;
            StringBuilder csvContent = new StringBuilder();

            // Title
            csvContent.AppendLine("GSTR-1 Report");
            csvContent.AppendLine("Business name:," + SettingsPage.instance.businessDetails.BusinessName);
            csvContent.AppendLine("GSTIN:," + SettingsPage.instance.businessDetails.GSTIN);
            // DateRange comes from the last ShowStatement call, so it matches the rows only if
            // that load has finished.
            csvContent.AppendLine("Period:," + DateRange);
            csvContent.AppendLine(" ");

            // Table 4A
            csvContent.AppendLine("Outward supply made to registered person/business");
            csvContent.AppendLine("GSTIN,Invoice No.,Date,Value,GST Rate,HSN/SAC,Taxable value,CGST,SGST,IGST,CESS,Place of supply");
            for (int i = 0; i < OutwardSupplyToRegisteredHolder.childCount; i++)
            {
                Transform row = OutwardSupplyToRegisteredHolder.GetChild(i);
                string line = "";
                for (int j = 0; j < row.childCount; j++)
                {
                    // Every child of a row must have a TMP_Text component, since its text is read
                    // for each cell.
                    line += EscapeCSV(row.GetChild(j).GetComponent<TMP_Text>().text);
                    if (j != row.childCount - 1)
                        line += ",";
                }
                csvContent.AppendLine(line);
            }
            csvContent.AppendLine(" ");
            csvContent.AppendLine(" ");

            // Table 4B
            csvContent.AppendLine("Outward Inter-state supply made to unregistered person where invoice value >2.5 Lakh");
            csvContent.AppendLine("Place of supply,Invoice No.,Date,Value,GST Rate,HSN/SAC,Taxable value,IGST,CESS");
            for (int i = 0; i < OutwardSupplyToUnregisteredInterStateSupplyHolder.childCount; i++)
            {
                Transform row = OutwardSupplyToUnregisteredInterStateSupplyHolder.GetChild(i);
                string line = "";
                for (int j = 0; j < row.childCount; j++)
                {
                    line += EscapeCSV(row.GetChild(j).GetComponent<TMP_Text>().text);
                    if (j != row.childCount - 1)
                        line += ",";
                }
                csvContent.AppendLine(line);
            }
            csvContent.AppendLine(" ");
            csvContent.AppendLine(" ");

            // Table 4E/F/G
            csvContent.AppendLine("Outward supply made to unregistered person (intra-state or inter-state with invoice value < 2.5 Lakh)  does not include credit/debit notes<");
            csvContent.AppendLine("Invoice No.,Date,Value,GST Rate,HSN/SAC,Taxable Value,CGST,SGST, IGST,CESS,Place of Supply");
            for (int i = 0; i < AllOtherUnregisteredHolder.childCount; i++)
            {
                Transform row = AllOtherUnregisteredHolder.GetChild(i);
                string line = "";
                for (int j = 0; j < row.childCount; j++)
                {
                    line += EscapeCSV(row.GetChild(j).GetComponent<TMP_Text>().text);
                    if (j != row.childCount - 1)
                        line += ",";
                }
                csvContent.AppendLine(line);
            }
            csvContent.AppendLine(" ");
            csvContent.AppendLine(" ");

            // Credit Note
            csvContent.AppendLine("All credit and debit notes issued");
            csvContent.AppendLine("Original GSTIN,origina Inv No.,Origina Inv date,GSTIN,Invoice No.,Date,Value,GST Rate,HSN/SAC,Taxable value,CGST,SGST,IGST,CESS,Place of Supply");
            for (int i = 0; i < CreditNotesHolder.childCount; i++)
            {
                Transform row = CreditNotesHolder.GetChild(i);
                string line = "";
                for (int j = 0; j < row.childCount; j++)
                {
                    line += EscapeCSV(row.GetChild(j).GetComponent<TMP_Text>().text);
                    if (j != row.childCount - 1)
                        line += ",";
                }
                csvContent.AppendLine(line); ;
            }
            csvContent.AppendLine(" ");
            csvContent.AppendLine(" ");

            // Table 8
            csvContent.AppendLine(EscapeCSV("Nil rated,Exempted and non GST outward supplies"));
            csvContent.AppendLine("Description,Nil rated,Exempted,Non-GST");
            for (int i = 0; i<NilRatedSuppliesHolder.childCount; i++)
            {
                Transform row = NilRatedSuppliesHolder.GetChild(i);
                string line = "";
                for (int j = 0; j < row.childCount; j++)
                {
                    line += EscapeCSV(row.GetChild(j).GetComponent<TMP_Text>().text);
                    if (j != row.childCount - 1)
                        line += ",";
                }
                csvContent.AppendLine(line);
            }

            // The whole report is built in memory and then written in one call, replacing any
            // existing file at the chosen path.
            File.WriteAllText(csvFilePath, csvContent.ToString(), Encoding.UTF8);
            // Hands the saved file path to the operating system, which opens it with the
            // associated program.
            Application.OpenURL(csvFilePath);
        });
    }

    /// <summary>
    /// Wraps a value in quotes only when it holds a comma, double quote or newline, and doubles any
    /// inner quotes. For example, He said "hi", ok becomes "He said ""hi"", ok". Other values are
    /// returned unchanged.
    /// </summary>
    private static string EscapeCSV(string value)
    {
        if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
        {
            value = value.Replace("\"", "\"\"");
            return "\"" + value + "\"";
        }
        return value;
    }

    [Serializable]
    public class GSTR1GSTData
    {
        public string HSNCode;
        public double GST;
        public double CESS;
    }

    [Serializable]
    public class GSTR1ElementData
    {
        public BillData originalBill;
        public string originalInvoiceNumber;
        public string GSTIN;
        public string invoiceNumber;
        public string Date;
        public double invoiceValue;
        public string HSNCode;
        public double TaxableValue;
        public double CGST;
        public double SGST;
        public double IGST;
        public double CESS;
        public string POS;


        /// <summary>
        /// Fixed once in the constructor; AddToElement reuses it, which holds because merged items
        /// always come from the same bill.
        /// </summary>
        bool IGSTApplicable = false; 

        public GSTR1ElementData(BillData bill, BillItemData item)
        {
            // With no customer details, the shipping state falls back to the business's own place
            // of supply, so the bill is treated as intra-state and split into CGST and SGST.
            string stateShipping = bill.customerDetails?.address.StateShipping ?? SettingsPage.instance.invoiceSettings.placeOfSupply;
            if (SettingsPage.instance.invoiceSettings.placeOfSupply != stateShipping)
            {
                IGSTApplicable = true;
            }
            GSTIN = bill.customerDetails?.Gstin ?? string.Empty;
            invoiceNumber = bill.invoiceNumber;
            Date = bill.Date;
            invoiceValue = bill.TotalAmount;
            HSNCode = item.HSNCode;
            // Line value is unit taxable amount times quantity. For 100 at quantity 3 with 9% CGST
            // and 9% SGST, the row gets taxable value 300, CGST 27 and SGST 27.
            TaxableValue = item.taxableAmount * item.Quantity;
            if(!IGSTApplicable)
            {
                CGST = CalculateTaxes(item.taxableAmount * item.Quantity, item.CGST);
                SGST = CalculateTaxes(item.taxableAmount * item.Quantity, item.SGST);
            }
            else
            {
                IGST = CalculateTaxes(item.taxableAmount * item.Quantity, item.GST);
            }
            CESS = CalculateTaxes(item.taxableAmount * item.Quantity, item.CESS);
            // POS keeps only the digits of the shipping state, with a leading "0".
            POS = parseTallyQuantityType(stateShipping);

            if (bill.BillType == "CreditNote")
            {
                originalInvoiceNumber = bill.originalInvoiceNumber;
                // Finds the original sales invoice among the bills loaded in this run by invoice
                // number; it is null when that invoice is not in the loaded range.
                originalBill = GSTR1_Report.instance.bills.Find(b => b.BillType == "SalesInvoice" && b.invoiceNumber == bill.originalInvoiceNumber);
            }
        }

        /// <summary>
        /// Adds another item's line value and taxes into this row, using the row's existing
        /// CGST/SGST or IGST choice.
        /// </summary>
        public void AddToElement(BillItemData item)
        {
            TaxableValue += (item.taxableAmount * item.Quantity);
            if (!IGSTApplicable)
            {
                CGST += CalculateTaxes(item.taxableAmount * item.Quantity, item.CGST);
                SGST += CalculateTaxes(item.taxableAmount * item.Quantity, item.SGST);
            }
            else
            {
                IGST += CalculateTaxes(item.taxableAmount * item.Quantity, item.GST);
            }
            CESS += CalculateTaxes(item.taxableAmount * item.Quantity, item.CESS);
        }

        /// <summary>
        /// Tax is a percentage rate, e.g. 500 at 18 gives 90.
        /// </summary>
        public double CalculateTaxes(double taxableValue, double Tax)
        {
            return (taxableValue * Tax / 100);
        }

        /// <summary>
        /// Keeps every character that parses as a number on its own, in order, behind a leading
        /// "0", e.g. "AB12" gives "012" and a string with no digits gives "0".
        /// </summary>
        public string parseTallyQuantityType(string Quantity)
        {
            string finalString = "0";
            for (int i = 0; i < Quantity.Length; i++)
            {
                double number = 0;
                if (double.TryParse(Quantity[i].ToString(), out number))
                {
                    finalString += Quantity[i].ToString();
                }
            }
            return finalString;
        }
    }
}
