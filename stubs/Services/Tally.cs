// Replaces TallyPrime's XML server (http://localhost:9000): holds one company's units, stock items and
// vouchers; answers the "Voucher Register" export for the requested date range (and voucher type when
// SVVOUCHERTYPENAME/VOUCHERTYPENAME is given), the UnitColl and StockItemsColl collections, and stores what
// "Import Data" requests send (UNIT and STOCKITEM masters, VOUCHERs; same name/number replaces).
// Start-up data (file named by TALLY_DATA_FILE): XML whose root holds Tally's own elements, e.g.
//   <TALLYDATA><UNIT NAME="Nos"><REPORTINGUQCDETAILS.LIST><REPORTINGUQCNAME>NOS-NUMBERS</REPORTINGUQCNAME>...</UNIT>
//     <STOCKITEM NAME="Rice"> as in an All Masters import (PARENT, BASEUNITS, HSNCODE, OPENINGBALANCE, OPENINGRATE,
//       BATCHALLOCATIONS.LIST, GSTDETAILS.LIST) </STOCKITEM>
//     <VOUCHER VCHTYPE="Sales"> in Tally's export layout (DATE yyyyMMdd, VOUCHERNUMBER, PARTYNAME, ALLINVENTORYENTRIES.LIST
//       {STOCKITEMNAME, RATE, AMOUNT, BILLEDQTY, RATEDETAILS.LIST...}, ALLLEDGERENTRIES.LIST...) </VOUCHER></TALLYDATA>
// or the same document as JSON in Newtonsoft's XML convention: {"TALLYDATA":{"UNIT":[{"@NAME":"Nos",...}],...}}.
// Vouchers are answered as stored; stock items in the layout Getinventory reads, closing balance moved by the vouchers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Services;

sealed class Tally
{
    static readonly XNamespace JsonNs = "http://james.newtonking.com/projects/json";
    readonly List<XElement> units = new(), items = new(), vouchers = new();

    public Tally(string dataFile)
    {
        if (string.IsNullOrEmpty(dataFile)) return;
        string text = File.ReadAllText(dataFile);
        var doc = text.TrimStart().StartsWith("<") ? XDocument.Parse(text) : JsonConvert.DeserializeXNode(text);
        Import(doc.Root.Elements());
    }

    static string Name(XElement e) => ((string)e.Attribute("NAME") ?? (string)e.Element("NAME") ?? "").Trim();
    static string Val(XElement e, string child) => e?.Element(child)?.Value.Trim() ?? "";
    static double Number(string s) => Regex.Match(s ?? "", @"-?\d+(\.\d+)?") is { Success: true } m ? double.Parse(m.Value, CultureInfo.InvariantCulture) : 0;
    static string VoucherType(XElement v) => ((string)v.Attribute("VCHTYPE") ?? Val(v, "VOUCHERTYPENAME")).Trim();

    (int created, int altered, int ignored) Import(IEnumerable<XElement> elements)
    {
        int created = 0, altered = 0, ignored = 0;
        foreach (var e in elements)
        {
            var list = e.Name.LocalName switch { "UNIT" => units, "STOCKITEM" => items, "VOUCHER" => vouchers, _ => null };
            if (list == null) { ignored++; continue; }
            var copy = new XElement(e);
            int at = list == vouchers
                ? list.FindIndex(v => Val(v, "VOUCHERNUMBER") == Val(e, "VOUCHERNUMBER") && VoucherType(v) == VoucherType(e) && Val(v, "DATE") == Val(e, "DATE"))
                : list.FindIndex(x => string.Equals(Name(x), Name(e), StringComparison.OrdinalIgnoreCase));
            if (list != vouchers && Name(e).Length == 0) { ignored++; continue; }
            if (at >= 0) { list[at] = copy; altered++; } else { list.Add(copy); created++; }
        }
        return (created, altered, ignored);
    }

    public async Task Handle(HttpContext c)
    {
        XDocument req;
        try { req = XDocument.Parse(await Http.Body(c)); }
        catch (XmlException) { await Reply(c, new XElement("RESPONSE", "Unknown Request, cannot be processed")); return; }
        var header = req.Root?.Element("HEADER");
        string kind = Val(header, "TALLYREQUEST").ToLowerInvariant(), id = Val(header, "ID");
        var statics = req.Root?.Element("BODY")?.Element("DESC")?.Element("STATICVARIABLES");
        XElement data;
        lock (vouchers)
        {
            if (kind.StartsWith("import"))
            {
                // Each element is stored as sent, without checking that the ledgers, stock items
                // or units it names exist, so the result never counts an error. Tally rejects such
                // an entry and reports it under ERRORS.
                var messages = req.Root.Descendants("REQUESTDATA").Elements("TALLYMESSAGE");
                var (created, altered, ignored) = Import(messages.Elements());
                data = new XElement("DATA", new XElement("IMPORTRESULT",
                    new XElement("CREATED", created), new XElement("ALTERED", altered), new XElement("DELETED", 0), new XElement("LASTVCHID", 0),
                    new XElement("LASTMID", 0), new XElement("COMBINED", 0), new XElement("IGNORED", ignored), new XElement("ERRORS", 0), new XElement("CANCELLED", 0)));
            }
            else if (kind.StartsWith("export") && id.Equals("Voucher Register", StringComparison.OrdinalIgnoreCase)) data = VoucherRegister(statics);
            else if (kind.StartsWith("export") && id == "UnitColl") data = Collection(AllUnits().Select(UnitOut));
            else if (kind.StartsWith("export") && id == "StockItemsColl") data = Collection(items.Select(ItemOut));
            else data = new XElement("DATA", new XElement("LINEERROR", $"Could not find Report/Collection '{id}'"));
        }
        await Reply(c, new XElement("ENVELOPE", new XAttribute(XNamespace.Xmlns + "json", JsonNs),
            new XElement("HEADER", new XElement("VERSION", 1), new XElement("STATUS", data.Element("LINEERROR") == null ? 1 : 0)),
            new XElement("BODY", new XElement("DESC"), data)));
    }

    static Task Reply(HttpContext c, XElement root) => Http.Text(c, root.ToString(SaveOptions.DisableFormatting), 200, "text/xml; charset=utf-8");

    static DateTime? TallyDate(string s)
    {
        string[] formats = { "dd-MM-yyyy", "d-M-yyyy", "yyyyMMdd", "d-MMM-yyyy", "d-MMM-yy", "dd/MM/yyyy" };
        return DateTime.TryParseExact((s ?? "").Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    }

    XElement VoucherRegister(XElement statics)
    {
        // A request without SVFROMDATE or SVTODATE leaves that side of the range open, so every
        // stored voucher can match. Tally falls back to the company's current period instead.
        var from = TallyDate(Val(statics, "SVFROMDATE")) ?? DateTime.MinValue;
        var to = TallyDate(Val(statics, "SVTODATE")) ?? DateTime.MaxValue;
        string type = new[] { "SVVOUCHERTYPENAME", "VOUCHERTYPENAME" }.Select(n => Val(statics, n)).FirstOrDefault(v => v.Length > 0);
        var chosen = vouchers.Where(v => TallyDate(Val(v, "DATE")) is DateTime d && d >= from && d <= to)
            .Where(v => type == null || VoucherType(v).Equals(type, StringComparison.OrdinalIgnoreCase))
            .OrderBy(v => Val(v, "DATE"));
        return new XElement("DATA", chosen.Select(v => new XElement("TALLYMESSAGE", new XAttribute(JsonNs + "Array", "true"), new XElement(v))));
    }

    static XElement Collection(IEnumerable<XElement> members) =>
        new XElement("DATA", new XElement("COLLECTION", members.Select(m => { m.Add(new XAttribute(JsonNs + "Array", "true")); return m; })));

    static XElement Typed(string name, string type, object value) => new XElement(name, new XAttribute("TYPE", type), value);

    IEnumerable<XElement> AllUnits()
    {
        var named = units.Select(Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var implied = items.Select(i => Val(i, "BASEUNITS")).Where(u => u.Length > 0 && named.Add(u)).Distinct()
            .Select(u => new XElement("UNIT", new XAttribute("NAME", u)));
        return units.Concat(implied);
    }

    static readonly Dictionary<string, string> Uqc = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Nos"] = "NOS-NUMBERS", ["Pcs"] = "PCS-PIECES", ["Kg"] = "KGS-KILOGRAMS", ["Kgs"] = "KGS-KILOGRAMS", ["Gm"] = "GMS-GRAMMES",
        ["Gms"] = "GMS-GRAMMES", ["Ltr"] = "LTR-LITRES", ["Mtr"] = "MTR-METERS", ["Box"] = "BOX-BOX", ["Doz"] = "DOZ-DOZENS", ["Set"] = "SET-SETS"
    };

    static XElement UnitOut(XElement u)
    {
        string name = Name(u);
        string uqc = u.Element("REPORTINGUQCDETAILS.LIST")?.Element("REPORTINGUQCNAME")?.Value.Trim() ?? Val(u, "REPORTINGUQCNAME");
        if (uqc.Length == 0) uqc = Uqc.TryGetValue(name, out var known) ? known : "OTH-OTHERS";
        // The date that the reporting UQC applies from is always the fixed value written here,
        // whatever was imported, while Tally answers with the stored one.
        return new XElement("UNIT", new XAttribute("NAME", name),
            new XElement("BASEUNIT", Val(u, "BASEUNIT")),
            Typed("CONVERSION", "Number", Val(u, "CONVERSION") is { Length: > 0 } conv ? conv : "1"),
            Typed("DECIMALPLACES", "Number", Val(u, "DECIMALPLACES") is { Length: > 0 } dp ? dp : "0"),
            new XElement("REPORTINGUQCDETAILS.LIST", Typed("APPLICABLEFROM", "Date", "20170701"), Typed("REPORTINGUQCNAME", "String", uqc)));
    }

    XElement ItemOut(XElement i)
    {
        string name = Name(i), unit = Val(i, "BASEUNITS");
        var batches = i.Elements("BATCHALLOCATIONS.LIST").Select(b => (name: Val(b, "BATCHNAME"), godown: Val(b, "GODOWNNAME"),
            qty: Number(Val(b, "OPENINGBALANCE")), rate: Number(Val(b, "OPENINGRATE")))).ToList();
        if (batches.Count == 0)
            batches.Add(("Primary Batch", "Main Location", Number(Val(i, "OPENINGBALANCE")), Number(Val(i, "OPENINGRATE"))));
        double closing = batches.Sum(b => b.qty);
        foreach (var v in vouchers)
        {
            string t = VoucherType(v);
            // The closing balance counts all stored vouchers, whatever their date, and only the
            // four types named here, matched by exact name. Tally also moves stock for other
            // inventory vouchers, such as delivery and receipt notes, and for voucher types made
            // under these four.
            int sign = t is "Sales" or "Debit Note" ? -1 : t is "Purchase" or "Credit Note" ? 1 : 0;
            foreach (var line in v.Elements("ALLINVENTORYENTRIES.LIST").Where(l => Val(l, "STOCKITEMNAME").Equals(name, StringComparison.OrdinalIgnoreCase)))
                closing += sign * Number(Val(line, "BILLEDQTY") is { Length: > 0 } q ? q : Val(line, "ACTUALQTY"));
        }
        var rates = i.Descendants("RATEDETAILS.LIST").GroupBy(r => Val(r, "GSTRATEDUTYHEAD").ToLowerInvariant()).ToDictionary(g => g.Key, g => Number(Val(g.First(), "GSTRATE")));
        double Rate(params string[] heads) => heads.Select(h => rates.FirstOrDefault(r => r.Key.Contains(h)).Value).FirstOrDefault(x => x != 0);
        double cgst = Rate("central", "cgst"), sgst = Rate("state tax", "sgst", "utgst"), cess = Rate("cess");
        double igst = Rate("integrated", "igst");
        if (igst == 0) igst = cgst + sgst;
        if (cgst == 0 && sgst == 0) cgst = sgst = igst / 2;
        string hsn = i.Element("HSNDETAILS.LIST")?.Element("HSNCODE")?.Value.Trim() ?? Val(i, "HSNCODE");
        string F(double d) => d.ToString("0.##", CultureInfo.InvariantCulture);
        return new XElement("STOCKITEM", new XAttribute("NAME", name),
            Typed("PARENT", "String", Val(i, "PARENT")),
            Typed("BASEUNITS", "String", unit),
            Typed("CLOSINGBALANCE", "Quantity", $" {F(closing)} {unit}"),
            Typed("GSTAPPLICABLE", "String", Val(i, "GSTAPPLICABLE") is { Length: > 0 } ga ? ga : "Applicable"),
            Typed("GSTTYPEOFSUPPLY", "String", Val(i, "GSTTYPEOFSUPPLY") is { Length: > 0 } ts ? ts : "Goods"),
            new XElement("HSNDETAILS.LIST", new XElement("APPLICABLEFROM", "20170701"), new XElement("HSNCODE", hsn)),
            batches.Select(b => new XElement("BATCHALLOCATIONS.LIST",
                Typed("GODOWNNAME", "String", b.godown), Typed("BATCHNAME", "String", b.name),
                Typed("OPENINGBALANCE", "Quantity", $" {F(b.qty)} {unit}"), Typed("OPENINGVALUE", "Amount", F(-b.qty * b.rate)),
                Typed("OPENINGRATE", "Rate", $"{b.rate.ToString("0.00", CultureInfo.InvariantCulture)}/{unit}"))),
            new XElement("GSTDETAILS.LIST", new XElement("APPLICABLEFROM", "20170701"), new XElement("CALCULATIONTYPE", "On Value"),
                new XElement("HSN", hsn), new XElement("TAXABILITY", "Taxable"),
                new XElement("STATEWISEDETAILS.LIST", new XElement("STATENAME", "Any"),
                    new[] { ("SGST/UTGST", sgst), ("CGST", cgst), ("IGST", igst), ("Cess", cess) }.Select(r =>
                        new XElement("RATEDETAILS.LIST", new XElement("GSTRATEDUTYHEAD", r.Item1), new XElement("GSTRATE", F(r.Item2)))))));
    }
}
