/*
 * Pulls sales, purchase, credit-note and debit-note vouchers for a date range from an accounting
 * server on the local machine, or from a saved XML file, and turns them into BillData records for
 * upload. FetchTallyVouchers posts an XML export request, while importDataFromXmlFile reads a
 * file. Both strip control characters, convert the XML to JSON with Newtonsoft and hand it to
 * ImportBillData, which deserializes the vouchers into the nested classes below.
 * ConvertTallyBillsToLedgerFlo then sorts them by voucher type into LedgerFloills, collects the
 * toggled types into allLedgerFloBills and fills the count labels. UploadData sends that list, so
 * it gives results only after a conversion has finished.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class TallyBillFetcher : MonoBehaviour
{
    public enum GST { IGSTRATE, CGSTRATE, SGSTRATE, CESSRATE }
    /// <summary>
    /// One TALLYMESSAGE entry; VOUCHER stays null when the entry has no VOUCHER element, and
    /// ImportBillData drops such entries.
    /// </summary>
    [System.Serializable]

    public class TallyBillData
    {
        public VoucherData VOUCHER;


    }

    /// <summary>
    /// Holds a voucher's values as raw text. Each JsonProperty name is the XML element name as it
    /// appears after SerializeXmlNode, which puts "@" in front of XML attributes, so VCHTYPE comes
    /// from an attribute on the VOUCHER element.
    /// </summary>
    [System.Serializable]
    public class VoucherData
    {
        [JsonProperty("@VCHTYPE")]
        public string VCHTYPE; // "Credit Note", "Sales", "Debit Note", "Purchase"
        public string DATE;
        public string PARTYGSTIN; // Client's GST Number
        public string PLACEOFSUPPLY;
        [JsonProperty("AUTHORITYADDRESS")]
        public string PartyAddres1;
        public string PARTYNAME;
        public string PARTYLEDGERNAME;
        [JsonProperty("VOUCHERNUMBER")]
        public string InvoiceNumber;
        [JsonProperty("VCHENTRYMODE")]
        public string InvoiceMode;
        /// <summary>
        /// SerializeXmlNode writes a lone repeated element as an object and several as an array, so
        /// this list and the other lists marked this way go through the SingleOrArray converter.
        /// </summary>
        [JsonProperty("ALLINVENTORYENTRIES.LIST")]
        [JsonConverter(typeof(SingleOrArray<TallyInventoryItems>))]
        public List<TallyInventoryItems> InventoryItems;
        [JsonProperty("ALLLEDGERENTRIES.LIST")]
        [JsonConverter(typeof(SingleOrArray<TallyPaymentDetails>))]
        public List<TallyPaymentDetails> paymentDetails;
        [JsonProperty("BASICSHIPDOCUMENTNO")]
        public string DispatchDocNumber;
        [JsonProperty("BASICSHIPPEDBY")]
        public string DispatchedThrough;
        [JsonProperty("BASICFINALDESTINATION")]
        public string Destination;
        [JsonProperty("INVOICEDELNOTES.LIST")]
        public InvoiceDeliveryDateils delivaryDetails;
        [JsonProperty("EICHECKPOST")]
        public string carrierName;
        [JsonProperty("BILLOFLADINGNO")]
        public string BillOfLandingLrRrNo;
        [JsonProperty("BASICSHIPVESSELNO")]
        public string VehicleNumber;

        [JsonProperty("ADDRESS.LIST")]
        public AddressList partyAddress;
    }

    /// <summary>
    /// One inventory line of a voucher; amounts, quantities and GST rates are kept as the unparsed
    /// strings from the export.
    /// </summary>
    [System.Serializable]
    public class TallyInventoryItems
    {
        [JsonProperty("STOCKITEMNAME")]
        public string productName;
        [JsonProperty("BASICUSERDESCRIPTION.LIST")]
        public productDescription productDescription;
        [JsonProperty("GSTHSNNAME")]
        public string HSNCode;
        public string RATE;
        public string DISCOUNT;
        [JsonProperty("AMOUNT")]
        public string SubTotal;
        [JsonProperty("BILLEDQTY")]
        public string Quantity;
        [JsonProperty("TEMPGSTCGSTRATE")]
        public string CGSTRate;
        [JsonProperty("TEMPGSTSGSTRATE")]
        public string SGSTRate;
        [JsonProperty("TEMPGSTIGSTRATE")]
        public string GSTRate;
        [JsonProperty("TEMPGSTCESSRATE")]
        public string CESSRate;
        [JsonProperty("TEMPGSTCESSQTYRATE")]
        public string CESSRate2;
        [JsonProperty("BATCHALLOCATIONS.LIST")]
        [JsonConverter(typeof(SingleOrArray<TallyBatch>))]
        public List<TallyBatch> Batches;
        [JsonProperty("RATEDETAILS.LIST")]
        public List<ProductGSTDetails> gstDetails;

    }

    /// <summary>
    /// Wraps BASICUSERDESCRIPTION, which can hold one or several description lines.
    /// </summary>
    [System.Serializable]
    public class productDescription
    {
        [JsonProperty("BASICUSERDESCRIPTION")]
        [JsonConverter(typeof(SingleOrArray<string>))]
        public List<string> productDescption;
    }

    [System.Serializable]
    public class ProductGSTDetails
    {
        [JsonProperty("GSTRATEDUTYHEAD")]
        public string GSTType;
        [JsonProperty("GSTRATE")]
        public string GSTRate;
    }

    //Delivery 

    public class InvoiceDeliveryDateils
    {
        /// <summary>
        /// Only the delivery note number is read from INVOICEDELNOTES.LIST.
        /// </summary>
        public string BASICSHIPDELIVERYNOTE;
    }

    [System.Serializable]
    public class TallyBatch
    {
        public string BATCHNAME;
        public string BILLEDQTY;
    }
    [System.Serializable]
    public class TallyPaymentDetails
    {
        [JsonProperty("LEDGERNAME")]
        public string BankAccountName;
        public string AMOUNT;
    }

    /// <summary>
    /// Party address lines from ADDRESS.LIST, one string per line.
    /// </summary>
    [System.Serializable]
    public class AddressList
    {
        [JsonConverter(typeof(SingleOrArray<string>))]
        public List<string> ADDRESS;
    }

    /// <summary>
    /// A struct, so a fresh ImportedBills has all four lists null until
    /// ConvertTallyBillsToLedgerFlo assigns them.
    /// </summary>
    [System.Serializable]
    public struct ImportedBills
    {
        public List<BillData> SalesInvoices;
        public List<BillData> PurchaseBills;
        public List<BillData> CreditNotes;
        public List<BillData> DebitNotes;
    }

    /// <summary>
    /// Every export request is posted to this endpoint, with no path added.
    /// </summary>
    private const string tallyUrl = "http://localhost:9000";
    public TallyImporter importer;
    /// <summary>
    /// Per-type results of the last conversion; each list is filled whatever the import toggles
    /// say.
    /// </summary>
    public ImportedBills LedgerFloills;
    [Header("Import Configruation")]
    public Toggle importInventory;
    public Toggle importVouchers;
    public Toggle import_SI, import_CN, import_DN, import_PB;
    public GameObject VouchersHolder;
    public CalenderInput dateFrom, dateTo;
    public GameObject LoadingPanel;
    [Header("Imported Data Show")]
    public Transform TotalVouchersShow;
    public Transform InventoryShow;
    public Transform SalesInvoiceShow, CreditNotes, PurchaseBills, DebitNotes;
    public GameObject DataShowPanel;
    /// <summary>
    /// The bills UploadData sends: only vouchers whose type toggle was on during conversion.
    /// </summary>
    public List<BillData> allLedgerFloBills;
    public string xmlRequest;
    public TallyBillData[] TallyBills;
    public int billIndex;
    /// <summary>
    /// Handle of the running fetch, kept so CancleImport can stop it.
    /// </summary>
    private Coroutine fetchRoutine;

    void Start()
    {
    }

    public void Update()
    {
    }

    public void ImportData()
    {
        // Dates are built day first, then month, then year, joined by "-", with day and month
        // passed through GetDoubleDigitFromSingle.
        string startDate = ApplicationManager.instance.GetDoubleDigitFromSingle(dateFrom.day.ToString()) + "-" + ApplicationManager.instance.GetDoubleDigitFromSingle(dateFrom.month.ToString()) + "-" + dateFrom.year.ToString();
        string endDate = ApplicationManager.instance.GetDoubleDigitFromSingle(dateTo.day.ToString()) + "-" + ApplicationManager.instance.GetDoubleDigitFromSingle(dateTo.month.ToString()) + "-" + dateTo.year.ToString();
        fetchRoutine = StartCoroutine(FetchTallyVouchers(startDate, endDate));
    }

    public void CancleImport()
    {
        string startDate = ApplicationManager.instance.GetDoubleDigitFromSingle(dateFrom.day.ToString()) + "-" + ApplicationManager.instance.GetDoubleDigitFromSingle(dateFrom.month.ToString()) + "-" + dateFrom.year.ToString();
        string endDate = ApplicationManager.instance.GetDoubleDigitFromSingle(dateTo.day.ToString()) + "-" + ApplicationManager.instance.GetDoubleDigitFromSingle(dateTo.month.ToString()) + "-" + dateTo.year.ToString();
        // Stopping and hiding the loading panel happen only while a fetch handle exists, so a
        // second cancel does nothing.
        if (fetchRoutine != null)
        {
            StopCoroutine(fetchRoutine);
            fetchRoutine = null;
            LoadingPanel.SetActive(false);
        }
    }

    private IEnumerator GetSalesAndPurchaseVouchers()
    {
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Leaves LedgerFloills with null lists, so the counts it holds can't be read until the next
    /// conversion runs.
    /// </summary>
    public void DiscardData()
    {
        TallyBills = null;
        LedgerFloills = new ImportedBills();
        allLedgerFloBills.Clear();
    }

    private IEnumerator FetchTallyVouchers(string dateFrom, string dateTo)
    {
        LoadingPanel.SetActive(true);
        // The date strings are placed into SVFROMDATE and SVTODATE as they are; EXPLODEFLAG and
        // the FETCH list ask for inventory, ledger and GST detail under each voucher.
        string xmlRequest = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Data</TYPE>
        <ID>Voucher Register</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
                <SVFROMDATE TYPE=""Date"">" + dateFrom + @"</SVFROMDATE>
                <SVTODATE TYPE=""Date"">" + dateTo + @"</SVTODATE>
                <EXPLODEFLAG>Yes</EXPLODEFLAG>
            </STATICVARIABLES>
            <FETCHLIST>
                <FETCH>Date</FETCH>
                <FETCH>VoucherTypeName</FETCH>
                <FETCH>VoucherNumber</FETCH>
                <FETCH>PartyLedgerName</FETCH>
                <FETCH>Narration</FETCH>
                <FETCH>Amount</FETCH>
                <FETCH>InventoryEntries.*</FETCH>
                <FETCH>LedgerEntries.*</FETCH>
                <FETCH>AllLedgerEntries.*</FETCH>
                <FETCH>GSTDetails.*</FETCH>
                <FETCH>HSNCode</FETCH>
                <FETCH>TaxRate</FETCH>
                <FETCH>CGSTAmount</FETCH>
                <FETCH>SGSTAmount</FETCH>
                <FETCH>IGSTAmount</FETCH>
            </FETCHLIST>
        </DESC>
    </BODY>
</ENVELOPE>";

        byte[] bodyRaw = Encoding.UTF8.GetBytes(xmlRequest);
        using (UnityWebRequest request = new UnityWebRequest(tallyUrl, "POST"))
        {
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/xml");
            yield return request.SendWebRequest();

            // A network or HTTP failure is only logged; no bills change and the panel is hidden at
            // the end of the method.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error fetching Tally data: " + request.error);
            }
            else
            {
                try
                {
                    string rawXml = request.downloadHandler.text;
                    // Overwrites data.xml in the persistent data folder on each successful fetch.
                    File.WriteAllText(Application.persistentDataPath + "/data.xml", rawXml);
                    string response = rawXml;
                    // Keeps any character at code 32 or above, plus tab, line feed and carriage
                    // return; other control characters, which XmlDocument rejects, are removed.
                    string cleanedXml = new string(response.Where(c => (char.IsLetterOrDigit(c)) || char.IsPunctuation(c) || c >= 32 || c == '\n' || c == '\r' || c == '\t').ToArray());
                    string xml = cleanedXml;
                    Debug.Log(rawXml);
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, LoadXml fetches no external DTDs or entities.
                    doc.XmlResolver = null;
                    doc.LoadXml(xml);

                    // omitRootObject drops the ENVELOPE root, so the JSON starts at HEADER and
                    // BODY, which is the shape ImportBillData reads.
                    string json = JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented, omitRootObject: true);

                    string filePath = Application.persistentDataPath + "/data.json";
                    Debug.Log("Saved JSON path: " + filePath);
                    File.WriteAllText(filePath, json);

                    Debug.Log("Tally Response:\n" + rawXml);
                    // Conversion runs as its own coroutine, so the loading panel below is hidden
                    // before the bill counts appear.
                    ImportBillData(json);
                }
                catch (Exception e)
                {
                    ErrorHandler.LogError(e.Message);
                    LoadingPanel.SetActive(false);
                }
            }
        }
        LoadingPanel.SetActive(false);
    }
    public string importPath = "";
    /// <summary>
    /// Same pipeline as a successful fetch, run at once on a file; it has no try/catch, so read,
    /// XML or JSON errors reach the caller.
    /// </summary>
    public void importDataFromXmlFile(string path)
    {
        string response = File.ReadAllText(path);
        string cleanedXml = new string(response.Where(c => (char.IsLetterOrDigit(c)) || char.IsPunctuation(c) || c >= 32 || c == '\n' || c == '\r' || c == '\t').ToArray());
        string xml = cleanedXml;
        Debug.Log(response);
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xml);

        string json = JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented, omitRootObject: true);

        string filePath = Application.persistentDataPath + "/data.json";
        Debug.Log("Saved JSON path: " + filePath);
        File.WriteAllText(filePath, json);


        Debug.Log("Tally Response:\n" + response);
        ImportBillData(json);
    }

    public void ImportBillData(string jsonData)
    {
        // Walks BODY.DATA.TALLYMESSAGE with null checks; a missing BODY or DATA, or a DATA that
        // isn't an object, gives null.
        JToken messages = (JObject.Parse(jsonData)["BODY"]?["DATA"] as JObject)?["TALLYMESSAGE"];
        // Turns one message object into a one-element array and null into an empty array, so one
        // voucher in the export still deserializes as an array of one.
        JArray partyArray = messages as JArray ?? (messages == null ? new JArray() : new JArray(messages));

        TallyBills = JsonConvert.DeserializeObject<TallyBillData[]>(partyArray.ToString());

        List<TallyBillData> tallybills = new List<TallyBillData>();

        // Entries without VOUCHER are logged and dropped; with 3 messages of which 1 has no
        // VOUCHER, TallyBills ends with 2 entries.
        for (int i = 0; i < TallyBills.Length; i++)
        {
            if (TallyBills[i].VOUCHER == null)
            {
                Debug.LogError("Null bill found");
            }
            if (TallyBills[i].VOUCHER != null)
            {
                tallybills.Add(TallyBills[i]);
            }
        }
        TallyBills = tallybills.ToArray();

        StartCoroutine(ConvertTallyBillsToLedgerFlo(TallyBills));
    }

    /// <summary>
    /// Rebuilds all result lists on each call, so running it again replaces the previous import
    /// instead of adding to it.
    /// </summary>
    public IEnumerator ConvertTallyBillsToLedgerFlo(TallyBillData[] Tbills)
    {
        LedgerFloills.SalesInvoices = new List<BillData>();
        LedgerFloills.CreditNotes = new List<BillData>();
        LedgerFloills.PurchaseBills = new List<BillData>();
        LedgerFloills.DebitNotes = new List<BillData>();
        allLedgerFloBills.Clear();
        yield return new WaitForEndOfFrame();
        // VCHTYPE must match a name exactly; vouchers of any other type are skipped but still
        // count in TallyBills.Length.
        for (int i = 0; i < Tbills.Length; i++)
        {
            if (Tbills[i].VOUCHER.VCHTYPE == "Sales")
            {
                BillData b = new BillData(Tbills[i]);
                LedgerFloills.SalesInvoices.Add(b);
                if (import_SI.isOn) allLedgerFloBills.Add(b);
            }

            if (Tbills[i].VOUCHER.VCHTYPE == "Credit Note")
            {
                BillData b = new BillData(Tbills[i]);
                LedgerFloills.CreditNotes.Add(b);
                if (import_CN.isOn) allLedgerFloBills.Add(b);
            }
            if (Tbills[i].VOUCHER.VCHTYPE == "Purchase")
            {
                BillData b = new BillData(Tbills[i]);
                LedgerFloills.PurchaseBills.Add(b);
                if (import_PB.isOn) allLedgerFloBills.Add(b);
            }
            if (Tbills[i].VOUCHER.VCHTYPE == "Debit Note")
            {
                BillData b = new BillData(Tbills[i]);
                LedgerFloills.DebitNotes.Add(b);
                if (import_DN.isOn) allLedgerFloBills.Add(b);
            }
            // Converts one voucher per frame, so 200 vouchers take about 200 frames to finish.
            yield return null;
        }

        if (importVouchers.isOn)
        {
            TotalVouchersShow.gameObject.SetActive(true);
            // Each label is the first child of its panel and needs a TMP_Text component; the total
            // counts every kept voucher, including types that matched no category.
            TotalVouchersShow.GetChild(0).GetComponent<TMP_Text>().text = TallyBills.Length.ToString();
        }
        else TotalVouchersShow.gameObject.SetActive(false);

        // Each type's count shows the full list for that type, and a panel is shown only when its
        // import toggle is on.
        if (import_SI.isOn)
        {
            SalesInvoiceShow.gameObject.SetActive(true);
            SalesInvoiceShow.GetChild(0).GetComponent<TMP_Text>().text = LedgerFloills.SalesInvoices.Count.ToString();
        }
        else SalesInvoiceShow.gameObject.SetActive(false);

        if (import_CN.isOn)
        {
            CreditNotes.gameObject.SetActive(true);
            CreditNotes.GetChild(0).GetComponent<TMP_Text>().text = LedgerFloills.CreditNotes.Count.ToString();
        }
        else CreditNotes.gameObject.SetActive(false);

        if (import_PB.isOn)
        {
            PurchaseBills.gameObject.SetActive(true);
            PurchaseBills.GetChild(0).GetComponent<TMP_Text>().text = LedgerFloills.PurchaseBills.Count.ToString();
        }
        else PurchaseBills.gameObject.SetActive(false);

        if (import_DN.isOn)
        {
            DebitNotes.gameObject.SetActive(true);
            DebitNotes.GetChild(0).GetComponent<TMP_Text>().text = LedgerFloills.DebitNotes.Count.ToString();
        }
        else DebitNotes.gameObject.SetActive(false);

        DataShowPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Needs a FirebaseBatchUploader on the same GameObject, and sends only the bills collected by
    /// the last conversion.
    /// </summary>
    public void UploadData()
    {
        Debug.Log("Uploading bulk bills");
        GetComponent<FirebaseBatchUploader>().SendBatchUpload(allLedgerFloBills.ToArray());
    }
}
