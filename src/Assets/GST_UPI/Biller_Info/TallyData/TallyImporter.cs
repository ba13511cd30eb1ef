/*
 * Turns an XML export into data the app can use. When the component starts, it reads the file at
 * xmlFilePath, drops control characters, prunes empty elements and writes indented JSON to
 * data.json under Unity's persistent data path. ConvertDataToJson writes the same file without
 * that cleanup. ImportBillsFromTally walks the VOUCHER elements of an XML string and builds one
 * BillData for each voucher of a listed type, taking item lines from ParseBillItems and filling
 * the remaining fields with fixed defaults.
 */
using System.IO;
using UnityEngine;

using System.Xml;
using System.Linq;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

public class TallyImporter : MonoBehaviour
{
    public string xmlFilePath;

    private void Start()
    {
        // Sanitize XML before loading
        string xmlContent = File.ReadAllText(xmlFilePath);
        // XML 1.0 forbids characters below 32 other than tab, newline and carriage return, and
        // LoadXml throws on them, so they are dropped first.
        string sanitizedXml = new string(xmlContent.Where(c =>
            c >= 32 || c == '\n' || c == '\r' || c == '\t').ToArray());

        var xmlDoc = new XmlDocument();
        // With no resolver, external DTDs and entities are not fetched while loading.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(sanitizedXml);

        // Clean empty nodes
        RemoveEmptyNodes(xmlDoc.DocumentElement);

        // Convert to JSON
        string jsonText = JsonConvert.SerializeXmlNode(xmlDoc, Newtonsoft.Json.Formatting.Indented, true);

        // The JSON omits the root element's name because the last argument is true, and this file
        // is overwritten on each run.
        File.WriteAllText(Application.persistentDataPath + "/data.json", jsonText);
    }

    /// <summary>
    /// The node passed in is never removed itself, only its descendants.
    /// </summary>
    private void RemoveEmptyNodes(XmlNode node)
    {
        if (node == null) return;

        // Walks backward so that removing a child does not shift the indexes still to be visited.
        for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
        {
            XmlNode child = node.ChildNodes[i];

            // Children are pruned first, so a parent that is left empty goes in the same pass: in
            // <A><B/></A>, B is removed, and then A is removed as well.
            RemoveEmptyNodes(child); // recursive

            if ((child.NodeType == XmlNodeType.Element && child.ChildNodes.Count == 0 && string.IsNullOrWhiteSpace(child.InnerText)) ||
                (child.NodeType == XmlNodeType.Text && string.IsNullOrWhiteSpace(child.Value)))
            {
                node.RemoveChild(child);
            }
        }
    }
    public void ConvertDataToJson()
    {
        string xmlContent = File.ReadAllText(xmlFilePath);

        Debug.Log(xmlContent);

        var xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(xmlContent);

        string jsonText = JsonConvert.SerializeXmlNode(xmlDoc, Newtonsoft.Json.Formatting.Indented, true);

        string _path = Application.persistentDataPath + "/data.json";

        Debug.Log(_path);

        File.WriteAllText(_path, jsonText);
    }

    public BillData[] ImportBillsFromTally(string xml)
    {
        List<BillData> bills = new List<BillData>();

        var xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(xml);

        // Matches VOUCHER elements at any depth, in document order.
        XmlNodeList voucherNodes = xmlDoc.GetElementsByTagName("VOUCHER");
        foreach (XmlNode voucher in voucherNodes)
        {
            string voucherType = GetNodeValue(voucher, "VOUCHERTYPENAME");
            // A voucher with no VOUCHERTYPENAME yields an empty string and is skipped.
            if (!IsRelevantVoucher(voucherType)) continue;

            BillData bill = new BillData();
            bill.BillType = voucherType;
            bill.invoiceNumber = GetNodeValue(voucher, "VOUCHERNUMBER");
            bill.originalInvoiceNumber = GetNodeValue(voucher, "VOUCHERNUMBER");
            bill.Date = ParseTallyDate(GetNodeValue(voucher, "DATE"));
            bill.TotalAmount = ParseDouble(GetNodeValue(voucher, "AMOUNT"));
            bill.billItems = ParseBillItems(voucher);

            // Default values
            bill.billID = Guid.NewGuid().ToString();
            bill.paymentType = 0;
            // BillTime is the time of import, and billID is a new GUID, so importing the same XML
            // twice gives bills that differ.
            bill.BillTime = DateTime.Now.ToString("HH:mm:ss");
            bill.netRevenue = 0;
            bill.spending = 0;
            bill.netDue = 0;
            bill.dueDay = "01";
            bill.dueMonth = "01";
            bill.dueYear = "2025";

            bills.Add(bill);
        }

        return bills.ToArray();
    }

    private bool IsRelevantVoucher(string voucherType)
    {
        string[] types = { "Sales", "Purchase", "Credit Note", "Debit Note" };
        foreach (var type in types)
            if (voucherType.Equals(type, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    private string GetNodeValue(XmlNode parent, string nodeName)
    {
        // A bare name is a relative XPath, so only direct children match, and the first match
        // wins.
        XmlNode node = parent.SelectSingleNode(nodeName);
        return node != null ? node.InnerText : string.Empty;
    }

    private string ParseTallyDate(string tallyDate)
    {
        // Tally gives date as YYYYMMDD
        if (tallyDate.Length == 8)
        {
            // For input "ABCDEFGH" this returns "GH-EF-ABCD". Any other length, including empty,
            // is returned unchanged.
            return tallyDate.Substring(6, 2) + "-" + tallyDate.Substring(4, 2) + "-" + tallyDate.Substring(0, 4);
        }
        return tallyDate;
    }

    private double ParseDouble(string value)
    {
        // Parses with the current culture, and on failure result stays 0, so an empty string gives
        // 0.
        double.TryParse(value, out double result);
        return result;
    }

    private BillItemData[] ParseBillItems(XmlNode voucher)
    {
        List<BillItemData> items = new List<BillItemData>();

        XmlNodeList inventoryNodes = voucher.SelectNodes("ALLINVENTORYENTRIES.LIST");

        foreach (XmlNode node in inventoryNodes)
        {
            BillItemData item = new BillItemData();
            item.productName = GetNodeValue(node, "STOCKITEMNAME");
            item.Quantity = ParseQuantity(GetNodeValue(node, "ACTUALQTY"));
            item.totalPrice = ParseDouble(GetNodeValue(node, "AMOUNT"));
            // Only name, quantity and total price come from the XML, and every other field is a
            // fixed default.
            item.HSNCode = "";
            item.QuantityType = "";
            item.price = 0;
            item.discountPrice = 0;
            item.taxableAmount = 0;
            item.discountedAmount = 0;
            item.GST = 0;
            item.CGST = 0;
            item.SGST = 0;
            item.IGST = 0;
            item.CESS = 0;
            item.ExpiryDate = "";
            item.brandName = "";
            item.batchId = "0";
            item.customSerivce = false;

            items.Add(item);
        }

        return items.ToArray();
    }

    private double ParseQuantity(string actualQty)
    {
        // Quantities usually like "10 Nos"
        if (string.IsNullOrEmpty(actualQty)) return 0;

        string[] parts = actualQty.Split(' ');
        // "10 Nos" gives 10, while a leading space makes the first part empty and gives 0.
        return ParseDouble(parts[0]); // Only get number part
    }
}
