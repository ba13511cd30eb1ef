// Replaces the NIC e-invoice (IRN) API behind the missing GenerateEinvoicing (host einvoice-api.example):
// POST /auth {username, password, gstin} → {"status":"1","authtoken":...}; POST /eicore/v1.03/Invoice
// (header authtoken, body = IRNRequest in NIC field names) checks the invoice and answers AckNo, AckDt,
// Irn (SHA-256 of seller GSTIN + document type + number + financial year), a SignedInvoice and a
// SignedQRCode (JWTs built from the request), and an e-way bill when EwbDtls is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class Einvoice
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const string F = "yyyy-MM-dd HH:mm:ss";
    readonly GspAuth auth = new();
    readonly EwayBill eway;
    readonly Dictionary<string, JObject> issued = new();
    readonly byte[] key = RandomNumberGenerator.GetBytes(32);
    long sequence = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 5_000_000_000;

    public Einvoice(EwayBill eway) { this.eway = eway; }

    static JObject Fail(params (string code, string message)[] errors) => new JObject
    {
        ["Status"] = 0,
        ["ErrorDetails"] = new JArray(errors.Select(e => new JObject { ["ErrorCode"] = e.code, ["ErrorMessage"] = e.message }))
    };

    public async Task Handle(HttpContext c)
    {
        if (!HttpMethods.IsPost(c.Request.Method)) throw new HttpError(404, "Not found");
        string path = c.Request.Path.Value.TrimEnd('/');
        var body = await Http.JsonObject(c);
        if (path == "/auth")
        {
            var (token, error) = auth.Login(body);
            await Http.Json(c, error == null ? new JObject { ["status"] = "1", ["authtoken"] = token }
                : new JObject { ["status"] = "0", ["error"] = new JObject { ["message"] = error } }, error == null ? 200 : 401);
            return;
        }
        if (!path.Equals("/eicore/v1.03/Invoice", StringComparison.OrdinalIgnoreCase)) throw new HttpError(404, "Not found: " + path);
        // Only the authtoken header is read here, and the seller GSTIN is taken from the token.
        // The NIC service also requires the client id, client secret, user name and GSTIN headers.
        string gstin = auth.Check(c);
        if (gstin == null) { await Http.Json(c, Fail(("1005", "Invalid Token")), 401); return; }
        // Validate checks only that fields are present and have the right formats and codes. It
        // does not recompute item or invoice values from the amounts and tax rates, as NIC does
        // before rejecting a mismatch.
        var errors = Validate(body, gstin);
        if (errors.Count > 0) { await Http.Json(c, Fail(errors.ToArray()), 400); return; }

        var doc = (JObject)body["DocDtls"];
        var date = DateTime.ParseExact((string)doc["Dt"], "dd/MM/yyyy", Inv);
        string fy = date.Month > 3 ? $"{date.Year}-{(date.Year + 1) % 100:D2}" : $"{date.Year - 1}-{date.Year % 100:D2}";
        string irn = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(gstin + doc["Typ"] + ((string)doc["No"]).ToUpperInvariant() + fy))).ToLowerInvariant();
        JObject data, prior;
        // Issued IRNs are kept only in memory, so a duplicate is caught only within one run. NIC
        // keeps every IRN it has issued.
        lock (issued)
        {
            if (issued.TryGetValue(irn, out prior)) data = null;
            else
            {
                var now = EwayBill.NowIst;
                long ack = long.Parse($"{now.Year % 100:D2}{int.Parse(gstin[..2]):D2}1{Interlocked.Increment(ref sequence) % 10_000_000_000:D10}", Inv);
                string ackDt = now.ToString(F, Inv);
                var items = body["ItemList"].Children<JObject>().ToList();
                var qr = new JObject
                {
                    ["SellerGstin"] = gstin, ["BuyerGstin"] = body["BuyerDtls"]["Gstin"], ["DocNo"] = doc["No"], ["DocTyp"] = doc["Typ"],
                    ["DocDt"] = doc["Dt"], ["TotInvVal"] = body["ValDtls"]["TotInvVal"], ["ItemCnt"] = items.Count,
                    ["MainHsnCode"] = items.OrderByDescending(i => Num(i, "AssAmt")).First()["HsnCd"], ["Irn"] = irn, ["IrnDt"] = ackDt
                };
                var signed = (JObject)body.DeepClone();
                signed["AckNo"] = ack; signed["AckDt"] = ackDt; signed["Irn"] = irn;
                data = new JObject
                {
                    ["AckNo"] = ack, ["AckDt"] = ackDt, ["Irn"] = irn, ["SignedInvoice"] = Jwt(signed), ["SignedQRCode"] = Jwt(qr), ["Status"] = "ACT",
                    ["EwbNo"] = null, ["EwbDt"] = null, ["EwbValidTill"] = null, ["Remarks"] = null
                };
                if (body["EwbDtls"] is JObject ewb && Http.Str(ewb, "TransMode") is string)
                {
                    var w = eway.Generate(int.Parse(gstin[..2]), EwayBill.Int(ewb["Distance"]), EwayBill.Int(body["SellerDtls"]["Pin"]),
                        EwayBill.Int((body["ShipDtls"] as JObject ?? body["BuyerDtls"])["Pin"]));
                    data["EwbNo"] = w.number; data["EwbDt"] = w.date.ToString(F, Inv); data["EwbValidTill"] = w.until.ToString(F, Inv);
                    data["Remarks"] = EwayBill.Alert(w.distance);
                }
                issued[irn] = data;
            }
        }
        if (data == null)
        {
            var dup = Fail(("2150", "Duplicate IRN"));
            dup["InfoDtls"] = new JArray(new JObject { ["InfoCode"] = "DUPIRN", ["Desc"] = new JObject { ["AckNo"] = prior["AckNo"], ["AckDt"] = prior["AckDt"], ["Irn"] = irn } });
            await Http.Json(c, dup, 400);
            return;
        }
        await Http.Json(c, new JObject { ["Status"] = 1, ["Data"] = data, ["ErrorDetails"] = null, ["InfoDtls"] = null });
    }

    static double Num(JToken o, string n) => double.TryParse(o?[n]?.ToString(), NumberStyles.Float, Inv, out var d) ? d : double.NaN;

    /// <summary>A JWT carrying the data as text, as NIC's signed invoice and QR code do (signed here with HMAC).</summary>
    string Jwt(JObject data) => Http.Jwt(key, new JObject { ["data"] = data.ToString(Formatting.None), ["iss"] = "NIC" });

    static List<(string, string)> Validate(JObject r, string gstin)
    {
        var e = new List<(string, string)>();
        void Need(bool ok, string message) { if (!ok) e.Add(("2000", message)); }
        string S(JToken o, string n) => o?[n]?.Type is JTokenType.String or JTokenType.Integer or JTokenType.Float ? o[n].ToString().Trim() : "";
        Need(S(r, "Version") is "1.1" or "1.01" or "1.03", "Version must be 1.1");
        var tran = r["TranDtls"] as JObject;
        Need(S(tran, "TaxSch") == "GST", "TranDtls.TaxSch must be GST");
        Need(S(tran, "SupTyp") is "B2B" or "SEZWP" or "SEZWOP" or "EXPWP" or "EXPWOP" or "DEXP", "TranDtls.SupTyp is not a supply type");
        var doc = r["DocDtls"] as JObject;
        Need(S(doc, "Typ") is "INV" or "CRN" or "DBN", "DocDtls.Typ must be INV, CRN or DBN");
        Need(Regex.IsMatch(S(doc, "No"), "^[a-zA-Z1-9][a-zA-Z0-9/-]{0,15}$"), "DocDtls.No must be 1-16 letters, digits, / or -, not starting with 0, / or -");
        bool dated = DateTime.TryParseExact(S(doc, "Dt"), "dd/MM/yyyy", Inv, DateTimeStyles.None, out var dt);
        Need(dated, "DocDtls.Dt must be dd/MM/yyyy");
        Need(!dated || dt.Date <= EwayBill.NowIst.Date, "Document date cannot be a future date");
        foreach (var party in new[] { "SellerDtls", "BuyerDtls" })
        {
            var p = r[party] as JObject;
            Need(p != null, party + " is required");
            if (p == null) continue;
            Need(GspAuth.ValidGstin(S(p, "Gstin")) || (party == "BuyerDtls" && S(p, "Gstin") == "URP"), $"{party}.Gstin '{S(p, "Gstin")}' is invalid");
            foreach (var f in new[] { "LglNm", "Addr1", "Loc" }) Need(S(p, f).Length > 0, $"{party}.{f} is required");
            Need(int.TryParse(S(p, "Pin"), out int pin) && pin is >= 100000 and <= 999999, $"{party}.Pin must be a 6-digit pincode");
            Need(int.TryParse(S(p, "Stcd"), out int st) && GspAuth.StateCode(st), $"{party}.Stcd is not a state code");
            if (GspAuth.ValidGstin(S(p, "Gstin")) && int.TryParse(S(p, "Stcd"), out int sc))
                Need(int.Parse(S(p, "Gstin")[..2]) == sc, $"{party}.Gstin does not belong to state {sc}");
        }
        Need(S(r["SellerDtls"], "Gstin") == gstin, $"The seller GSTIN is not the logged-in GSTIN {gstin}");
        Need(S(r["SellerDtls"], "Gstin") != S(r["BuyerDtls"], "Gstin"), "Seller and buyer GSTIN cannot be the same");
        Need(int.TryParse(S(r["BuyerDtls"], "Pos"), out int pos) && GspAuth.StateCode(pos), "BuyerDtls.Pos is not a state code");
        var items = (r["ItemList"] as JArray)?.Children<JObject>().ToList();
        Need(items is { Count: > 0 }, "ItemList must have at least one item");
        foreach (var (it, n) in (items ?? new()).Select((x, i) => (x, i + 1)))
        {
            Need(S(it, "SlNo").Length > 0, $"item {n}: SlNo is required");
            Need(S(it, "IsServc") is "Y" or "N", $"item {n}: IsServc must be Y or N");
            Need(Regex.IsMatch(S(it, "HsnCd"), "^([0-9]{4}|[0-9]{6}|[0-9]{8})$"), $"item {n}: HsnCd must be 4, 6 or 8 digits");
            foreach (var f in new[] { "UnitPrice", "TotAmt", "AssAmt", "GstRt", "TotItemVal" })
                Need(Num(it, f) >= 0, $"item {n}: {f} is required and cannot be negative");
        }
        var val = r["ValDtls"] as JObject;
        Need(Num(val, "AssVal") >= 0 && Num(val, "TotInvVal") > 0, "ValDtls needs AssVal and a TotInvVal above zero");
        if (r["EwbDtls"] is JObject ewb && S(ewb, "TransMode").Length > 0)
        {
            Need(S(ewb, "TransMode") is "1" or "2" or "3" or "4", "EwbDtls.TransMode must be 1-4");
            Need(S(ewb, "Distance").Length == 0 || int.TryParse(S(ewb, "Distance"), out int d) && d is >= 0 and <= 4000, "EwbDtls.Distance must be 0-4000 km");
            Need(S(ewb, "Vehno").Length == 0 || Regex.IsMatch(S(ewb, "Vehno"), "^[A-Z]{2}[0-9A-Z]{1,4}[A-Z]{0,3}[0-9]{4}$"), "EwbDtls.Vehno is not a vehicle number");
            Need(S(ewb, "Transid").Length == 0 || Regex.IsMatch(S(ewb, "Transid"), "^[0-9]{2}[0-9A-Z]{13}$"), "EwbDtls.Transid is not a GSTIN or transporter id");
        }
        return e;
    }
}
