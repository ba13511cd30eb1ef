/*
 * Pulls units and stock items from a Tally server over HTTP and turns the stock items into Product
 * records saved through DatabaseManager. Pressing Space starts GetUnits, which must run first: it
 * fills LedgerFloUnits, mapping Tally unit names to UnitMapping keys, and then starts
 * GetStockItems. GetStockItems uses that map to pick each product's quantity type. Both coroutines
 * post an XML envelope, convert the XML reply to JSON with ConvertXmlToJson and deserialize it
 * into the plain classes at the end of the file. FlexibleString and SingleOrArray absorb the
 * attribute shape and the one-or-many shape that this conversion produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class FlexibleString
{
    [JsonProperty("#text")]
    public string Text { get; set; }

    [JsonProperty("@TYPE")]
    public string Type { get; set; }

    // Allow implicit conversion to string for easy usage
    public static implicit operator string(FlexibleString value)
    {
        return value?.Text;
    }

    public static implicit operator FlexibleString(string value)
    {
        return new FlexibleString { Text = value };
    }

    public override string ToString()
    {
        return Text;
    }
}
/// <summary>
/// Same shape as FlexibleString, plus the JD and P attributes, which bind to public fields rather
/// than properties.
/// </summary>
public class UltraFlexibleString
{
    [JsonProperty("#text")]
    public string Text { get; set; }

    [JsonProperty("@TYPE")]
    public string Type { get; set; }
    [JsonProperty("@JD")]
    public string JD;
    [JsonProperty("@P")]
    public string P;

    // Allow implicit conversion to string for easy usage
    public static implicit operator string(UltraFlexibleString value)
    {
        return value?.Text;
    }

    public static implicit operator UltraFlexibleString(string value)
    {
        return new UltraFlexibleString { Text = value };
    }

    public override string ToString()
    {
        return Text;
    }
}

public class ReadInventoryFromTally : MonoBehaviour
{
    /// <summary>
    /// Keys are the unit names stored in LedgerFloUnits and matched against AddProduct's quantity
    /// names; values are compared with a unit's reporting UQC name. The case-insensitive comparer
    /// affects only key lookups, while GetUnits compares values with the case-sensitive string ==.
    /// </summary>
    private static readonly Dictionary<string, string> UnitMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "Piece", "PCS-PIECES" },
        { "Kilogram", "KGS-KILOGRAMS" },
        { "Gram", "GMS-GRAMMES" },
        { "Liter", "LTR-LITRES" },
        { "Milliliter", "MLT-MILLILITRE" },
        { "Meter", "MTR-METERS" },
        { "Feet", "FTS-FEET" },
        { "Inches", "INS-INCHES" },
        { "Centimeter", "CMS-CENTIMETERS" },
        { "Square meter", "SQM-SQUARE METERS" },
        { "Cubic meter", "CBM-CUBIC METERS" },
        { "Packet", "PAC-PACKS" },
        { "Box", "BOX-BOX" },
        { "Dozen", "DOZ-DOZENS" },
        { "Pair", "PRS-PAIRS" },
        { "Set", "SET-SETS" },
        { "Roll", "ROL-ROLLS" },
        { "Carton", "CTN-CARTONS" },
        { "Bottle", "BTL-BOTTLES" },
        { "Jar", "JAR-JARS" },
        { "Unit", "UNT-UNITS" },
    };


    /// <summary>
    /// Both requests post here, so Tally must be listening on this port on the same machine; a
    /// failed connection only reaches the error log in each coroutine.
    /// </summary>
    private string tallyUrl = "http://localhost:9000";

    /// <summary>
    /// GetStockItems appends to this list and nothing here clears it, so a second Space press adds
    /// the same items again before the write step.
    /// </summary>
    public List<Product> LEdgerFloproducts = new List<Product>();
    public List<Unit> Units = new List<Unit>();
    /// <summary>
    /// Maps a Tally unit name to a UnitMapping key. GetUnits fills it and GetStockItems reads it,
    /// and entries from earlier runs persist because it is never cleared.
    /// </summary>
    public Dictionary<string, string> LedgerFloUnits = new Dictionary<string, string>();

    void Start()
    {
    }

    void Update()
    {
        // A keypress while a run is still in flight starts a second, parallel
        // GetUnits-to-GetStockItems chain.
        if (Input.GetKeyDown(KeyCode.Space))
            StartCoroutine(GetUnits());
    }

   

    IEnumerator GetStockItems()
    {

        // Asks Tally to export a collection defined inline in TDL, listing the stock item fields
        // to fetch; the reply is read under BODY/DATA/COLLECTION/STOCKITEM.
        string xmlRequest = @"<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>StockItemsColl</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""StockItemsColl"" ISINITIALIZE=""Yes"">
                        <TYPE>StockItem</TYPE>
                        <FETCH>
                            Name,Parent,BaseUnits,HSNCode,HSNDescription,Taxability,
                            GSTApplicable,GSTTypeOfSupply,GSTDETAILS.*,HSNDETAILS.*,
                            BATCHALLOCATIONS.LIST.*,CLOSINGBALANCE,ClosingBalanceInBaseUnits, ClosingBalanceInAlternateUnits
                        </FETCH>
                    </COLLECTION>
                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";

        byte[] bodyRaw = Encoding.UTF8.GetBytes(xmlRequest);

        using (UnityWebRequest www = new UnityWebRequest(tallyUrl, "POST"))
        {
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();

            www.SetRequestHeader("Content-Type", "application/xml");

            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Response: " + www.downloadHandler.text);

                // Convert to JSON
                string jsonResponse = ConvertXmlToJson(www.downloadHandler.text);
                Debug.Log("Full JSON: " + jsonResponse);

                // Now traverse manually
                JToken stockItems = JObject.Parse(jsonResponse)
                    ["BODY"]?["DATA"]?["COLLECTION"]?["STOCKITEM"];

                // ConvertXmlToJson drops the ENVELOPE root, so the path starts at BODY; any
                // missing level yields null through ?. and lands in the warning branch.
                if (stockItems != null)
                {
                    List<ProductTally> items = stockItems.ToObject<List<ProductTally>>();

                    foreach (ProductTally product in  items )
                    {
                        Debug.Log($"Item: {product.NAME}");
                        Debug.Log($"Parent: {product.PARENT}");
                        Debug.Log($"Units: {product.BASEUNITS}");
                        Debug.Log($"HSN: {product.HSNDETAILS?.HSNCODE}");
                        Debug.Log($"Closing Balance {product.CLOSINGBALANCE}");
                        Debug.Log($"Retail Sell Price {product.BATCHALLOCATIONS?.FirstOrDefault()?.OPENINGRATE}");

                        
                      

                        Product p = new Product();
                        // Timestamp followed by a random number from 1000 to 9998, since Unity's
                        // integer Random.Range excludes its upper bound; items stamped in the same
                        // moment differ only by that suffix.
                        p.ProductNumber = ApplicationManager.instance.GetCurrentTimeStamp() + UnityEngine.Random.Range(1000, 9999).ToString();
                        p.Name = product.NAME;
                        p.HSNCode = product.HSNDETAILS?.HSNCODE;
                        // ExtractNumber keeps only the first number in the text, so a closing
                        // balance of "25 Nos" gives 25.
                        p.currentQuantity = double.Parse(ExtractNumber(product.CLOSINGBALANCE.Text).ToString());

                        AddProduct.ProductUsage use = new AddProduct.ProductUsage();
                        use.batch = "0";
                        use.id = ApplicationManager.instance.GetCurrentTimeStamp();
                        use.usageType = "TallyProduct";
                        // Starts as the negated closing balance; the batches' opening quantities
                        // are added further down. Batches of 60 and 40 with a closing balance of
                        // 25 give -25 + 100 = 75.
                        use.Quantity = -float.Parse(ExtractNumber(product.CLOSINGBALANCE.Text).ToString());
                        p.usage.Add(ApplicationManager.instance.GetCurrentTimeStamp(),use);
                        // Rates are taken by position in the first GST detail's rate list: 0 sgst,
                        // 1 cgst, 2 igst, 3 cess. gst reuses position 2, and a missing list or
                        // position gives 0.
                        p.sgst = GstRate(product, 0);
                        p.cgst = GstRate(product, 1);
                        p.igst = GstRate(product, 2);
                        p.cess = GstRate(product, 3);
                        p.gst = GstRate(product, 2);
                        // Uses the first batch's opening rate; with no batches ExtractNumber
                        // receives null and the price becomes 0.
                        p.RetailSellPrice =  float.Parse(ExtractNumber(product.BATCHALLOCATIONS?.FirstOrDefault()?.OPENINGRATE).ToString());
                        // BASEUNITS converts to string for this comparison, and "Nos" maps
                        // straight to quantity type 0. Other units go through LedgerFloUnits to
                        // the index whose QuantityName matches; a Tally unit mapped to "Kilogram"
                        // takes the index of the "Kilogram" entry. With no match, quantitytype
                        // keeps the value Product starts with.
                        if(product.BASEUNITS == "Nos")
                        {
                            p.quantitytype = 0;
                        }
                        else
                        {
                            foreach (var ledgerFloUnit in LedgerFloUnits)
                            {
                                if (ledgerFloUnit.Key == product.BASEUNITS)
                                {
                                    for(int i = 0; i <AddProduct.instance.quantityTypeList.Count();i++)
                                    {
                                        if (ledgerFloUnit.Value == AddProduct.instance.quantityTypeList[i].QuantityName)
                                        {
                                            p.quantitytype = i;
                                            
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }


                        p.batches = new Dictionary<string, AddProduct.BatchDetails>();
                        if (product.BATCHALLOCATIONS != null)
                        {
                            int count = 0;
                            foreach (BatchAllocations batch in product.BATCHALLOCATIONS)
                            {
                                AddProduct.BatchDetails details = new AddProduct.BatchDetails();
                                details.price= ExtractNumber(batch.OPENINGRATE);
                                details.batchName = batch.BATCHNAME;

                                // The batch's position is appended to the timestamp, so ids within
                                // one product end in 0, 1, 2 and so on, and stay distinct even
                                // when the timestamp repeats.
                                details.batchId = ApplicationManager.instance.GetCurrentTimeStamp() + count.ToString();
                                details.barcode = string.Empty;
                              
                                details.Quantity = float.Parse(ExtractNumber(batch.OPENINGBALANCE).ToString());
                                p.batches.Add(details.batchId, details);
                                count++;
                            }
                        }
                        use.Quantity += p.batches.Values.Sum(b => b.Quantity); // the batches hold the opening stock: usage since then leaves the closing balance

                        // GST details are only logged here; the rates stored on the product come
                        // from GstRate.
                        if (product.GSTDETAILS != null)
                        {
                            foreach(GSTDetails gST in product.GSTDETAILS)
                            {
                                foreach(RateDetails rateDetails in gST.STATEWISEDETAILS.RATEDETAILS)
                                {
                                    UnityEngine.Debug.Log("GST Rate:" + rateDetails.GSTRATE);
                                }
                            }
                        }


                        LEdgerFloproducts.Add(p);

                        
                    }
                    // A product is written only when no existing product has exactly the same
                    // Name; with no existing products, every item is written. Both branches key
                    // the database write by ProductNumber.
                    if (AddProduct.instance.products.Count > 0)
                    {

                        foreach (Product product in LEdgerFloproducts)
                        {
                            if (!AddProduct.instance.products.Exists(product2 => product2.Name == product.Name))
                            {
                                DatabaseManager.instance.WriteProductData(product.ProductNumber, product);

                            }
                        }

                    }
                    else
                    {
                        foreach (Product product in LEdgerFloproducts)
                        {
                            DatabaseManager.instance.WriteProductData(product.ProductNumber, product);

                        }
                    }
                }
                else
                {
                    Debug.LogWarning("No STOCKITEM found in JSON!");
                }
            }
            else
            {
                Debug.LogError("Error: " + www.error);
            }
        }
    }
    /// <summary>
    /// Starts GetStockItems only after units load; if the request fails or the reply has no UNIT
    /// node, stock items are never fetched.
    /// </summary>
    IEnumerator GetUnits() { 

        // Same envelope as the stock request, but it fetches each unit's name, base unit,
        // conversion, decimal places and reporting UQC details.
        string xmlRequest = @"<ENVELOPE>
    <HEADER>
        <VERSION>1</VERSION>
        <TALLYREQUEST>Export</TALLYREQUEST>
        <TYPE>Collection</TYPE>
        <ID>UnitColl</ID>
    </HEADER>
    <BODY>
        <DESC>
            <STATICVARIABLES>
                <SVEXPORTFORMAT>$$SysName:XML</SVEXPORTFORMAT>
            </STATICVARIABLES>
            <TDL>
                <TDLMESSAGE>
                    <COLLECTION NAME=""UnitColl"" ISINITIALIZE=""Yes"">
                        <TYPE>Unit</TYPE>
                        <FETCH>Name,BaseUnit,Conversion,DecimalPlaces,REPORTINGUQCDETAILS.LIST.*</FETCH>
                    </COLLECTION>
                </TDLMESSAGE>
            </TDL>
        </DESC>
    </BODY>
</ENVELOPE>";
       

        byte[] bodyRaw = Encoding.UTF8.GetBytes(xmlRequest);

        using (UnityWebRequest www = new UnityWebRequest(tallyUrl, "POST"))
        {
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();

            www.SetRequestHeader("Content-Type", "application/xml");

            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Units Response: " + www.downloadHandler.text);

                // Convert XML to JSON
                string jsonResponse = ConvertXmlToJson(www.downloadHandler.text);
                Debug.Log("Units JSON: " + jsonResponse);

                // Extract unit items from JSON
                JToken unitItems = JObject.Parse(jsonResponse)["BODY"]?["DATA"]?["COLLECTION"]?["UNIT"];

                if (unitItems != null)
                {
                    // Units is replaced on each run, while LedgerFloUnits keeps entries from
                    // earlier runs.
                    Units = unitItems.ToObject<List<Unit>>();

                    foreach (Unit unit  in Units) {

                        Debug.Log($"Unit: {unit.NAME}, Base: {unit.BASEUNIT}, Conversion: {unit.CONVERSION}, Decimals: {unit.DECIMALPLACES}, Real Unit {unit.UNITQUANTITYCODE?.FirstOrDefault()?.REPORTINGUQCNAME}");
                        foreach (var pair in UnitMapping)
                        {
                            // Only the first reporting UQC entry is checked. A unit whose UQC name
                            // equals a mapping value, such as "KGS-KILOGRAMS", is recorded under
                            // its Tally name as "Kilogram". Units with no UQC or an unlisted one
                            // get no entry, and a repeated Tally name keeps the last match.
                            if ((string)unit.UNITQUANTITYCODE?.FirstOrDefault()?.REPORTINGUQCNAME == pair.Value) {

                                LedgerFloUnits[unit.NAME] = pair.Key;
                                break;

                            }
                        }

                    }
                    foreach (var unit in LedgerFloUnits)
                    {
                        Debug.Log(unit.Key + unit.Value);
                    }
                    // Chained here so that LedgerFloUnits is filled before any stock item picks
                    // its quantity type.
                    StartCoroutine(GetStockItems());

                }


                else
                {
                    Debug.LogWarning("No UNIT found in JSON!");
                }
            }
            else
            {
                Debug.LogError("Error: " + www.error);
            }
        }
    }

    /// <summary>
    /// Follows the first GSTDETAILS entry, then STATEWISEDETAILS, then RATEDETAILS. With three
    /// rates, index 3 returns 0, and float.Parse throws on rate text that is not a number.
    /// </summary>
    private float GstRate(ProductTally product, int index)
    {
        var rates = product.GSTDETAILS?.FirstOrDefault()?.STATEWISEDETAILS?.RATEDETAILS;
        return rates != null && index < rates.Count ? float.Parse(rates[index].GSTRATE) : 0f;
    }

    /// <summary>
    /// Returns the first signed decimal found in the text, or 0 for null, blank or numberless
    /// input. "-12.5 Nos" gives -12.5, "500.00/Nos" gives 500, "Nos" gives 0, and "1,200" gives 1
    /// because only the first match counts.
    /// </summary>
    double ExtractNumber(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return 0;

        Match match = Regex.Match(input, @"-?\d+(\.\d+)?");
        if (match.Success && double.TryParse(match.Value, out double result))
        {
            return result;
        }
        return 0;
    }

    /// <summary>
    /// omitRootObject is true, so the ENVELOPE element is dropped and callers index from BODY.
    /// Dotted element names such as HSNDETAILS.LIST become property names unchanged, which the
    /// JsonProperty attributes below match. XmlResolver is null so no external DTDs or entities are
    /// fetched during loading, and LoadXml throws on a malformed reply.
    /// </summary>
    public string ConvertXmlToJson(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xml);
        string json = JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented, true);
        return json;
    }
}
/// <summary>
/// NAME comes from the element's NAME attribute. HSNDETAILS binds to a single object, while the
/// batch and GST lists accept either one entry or many.
/// </summary>
public class ProductTally
{
    [JsonProperty("@NAME")]
    public string NAME { get; set; }
    public FlexibleString PARENT { get; set; }
    public FlexibleString BASEUNITS { get; set; }
    public FlexibleString CLOSINGBALANCE { get; set; }
    public FlexibleString GSTAPPLICABLE { get; set; }
    public FlexibleString GSTTYPEOFSUPPLY { get; set; }

    [JsonProperty("HSNDETAILS.LIST")]
    public HSNDetails HSNDETAILS { get; set; }
    [JsonProperty("BATCHALLOCATIONS.LIST")]
    [JsonConverter(typeof(SingleOrArray<BatchAllocations>))]
    public List<BatchAllocations> BATCHALLOCATIONS { get; set; }
    [JsonProperty("GSTDETAILS.LIST")]
    [JsonConverter(typeof(SingleOrArray<GSTDetails>))]
    public List<GSTDetails> GSTDETAILS { get; set; }

}
public class HSNDetails{ 
    public string APPLICABLEFROM { get; set; }

    public string HSNCODE { get; set; }
    public string HSN { get; set; }

}
public class BatchAllocations
{
    // Keep simple fields as FlexibleString
    public FlexibleString GODOWNNAME { get; set; }
    public FlexibleString OPENINGRATE { get; set; }
    public FlexibleString BATCHNAME { get; set; }
    public FlexibleString OPENINGBALANCE { get; set; }
    public FlexibleString OPENINGVALUE { get; set; }
    public UltraFlexibleString EXPIRYPERIOD { get; set; }
    
}
/// <summary>
/// STATEWISEDETAILS binds a single object, and GstRate reads its rate list from there.
/// </summary>
public class GSTDetails
{
    public string APPLICABLEFROM { get; set; }
    public string CALCULATIONTYPE { get; set; }
    public string HSN { get; set; }
    public string TAXABILITY { get; set; }

    [JsonProperty("STATEWISEDETAILS.LIST")]
    public StateWiseDetails STATEWISEDETAILS { get; set; }
}
public class StateWiseDetails
{
    public string STATENAME { get; set; }

    [JsonProperty("RATEDETAILS.LIST")]
    [JsonConverter(typeof(SingleOrArray<RateDetails>))]
    public List<RateDetails> RATEDETAILS { get; set; }
}
public class RateDetails
{
    public string GSTRATEDUTYHEAD { get; set; }
    public string GSTRATE { get; set; }
}

/// <summary>
/// UNITQUANTITYCODE reads the REPORTINGUQCDETAILS.LIST node, and GetUnits looks only at its first
/// entry.
/// </summary>
[System.Serializable]
public class Unit
{
    [JsonProperty("@NAME")]
    public string NAME { get; set; }
    public string BASEUNIT { get; set; }
    public FlexibleString CONVERSION { get; set; }
    public FlexibleString DECIMALPLACES { get; set; }
    [JsonProperty("REPORTINGUQCDETAILS.LIST")]
    [JsonConverter(typeof(SingleOrArray<UnitQuantityCodeLIST>))]
    public List<UnitQuantityCodeLIST> UNITQUANTITYCODE { get; set; }
}
public class UnitQuantityCodeLIST
{
    [JsonProperty("APPLICABLEFROM")]
    public FlexibleString APPLICABLEFROM { get; set; }
    [JsonProperty("REPORTINGUQCNAME")]
    public FlexibleString REPORTINGUQCNAME { get; set; }
}
