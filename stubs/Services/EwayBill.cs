// Replaces the government e-way bill API behind the missing GenerateEwayBill (host ewaybill-api.example):
// POST /auth {username, password, gstin} → {"status":"1","authtoken":...}; POST /ewayapi/genewaybill
// (header authtoken, body = EWayBillPayload) checks the payload and answers the e-way bill number, its
// date, validity from the distance and an alert carrying the distance. Also holds the GSP login rules
// shared with the e-invoice stand-in.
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
using Newtonsoft.Json.Linq;

namespace Services;

/// <summary>GSP logins: the first login of a username for a GSTIN registers its password; later logins must match it.</summary>
sealed class GspAuth
{
    readonly Dictionary<string, string> users = new();
    readonly Dictionary<string, (string gstin, DateTime until)> tokens = new();

    public static bool ValidGstin(string g) =>
        g != null && Regex.IsMatch(g, "^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z][1-9A-Z]Z[0-9A-Z]$") && StateCode(int.Parse(g.Substring(0, 2)));

    public static bool StateCode(int code) => code is >= 1 and <= 38 or 96 or 97 or 99;

    /// <summary>Returns (token, null) or (null, error message).</summary>
    public (string token, string error) Login(JObject b)
    {
        string user = Http.Str(b, "username")?.Trim(), password = Http.Str(b, "password"), gstin = Http.Str(b, "gstin")?.Trim().ToUpperInvariant();
        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password)) return (null, "Invalid login credentials: username and password are required");
        if (!ValidGstin(gstin)) return (null, $"Invalid GSTIN '{gstin}'");
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        lock (users)
        {
            string key = gstin + "|" + user.ToLowerInvariant();
            // The first login for a username and GSTIN is accepted with any password, which is
            // then remembered. The real GSP services accept only credentials already registered
            // with them.
            if (users.TryGetValue(key, out var known) && known != hash) return (null, "Invalid login credentials");
            users[key] = hash;
            string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
            tokens[token] = (gstin, DateTime.UtcNow.AddHours(6));
            return (token, null);
        }
    }

    /// <summary>The GSTIN the token was issued for, or null when the token is missing, unknown or expired.</summary>
    public string Check(HttpContext c)
    {
        string token = c.Request.Headers["authtoken"].FirstOrDefault();
        lock (users) return token != null && tokens.TryGetValue(token, out var t) && t.until > DateTime.UtcNow ? t.gstin : null;
    }
}

sealed class EwayBill
{
    internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly TimeZoneInfo Ist = TimeApi.Zone("Asia/Kolkata");
    readonly GspAuth auth = new();
    /// <summary>
    /// Documents that already have an e-way bill are held only in memory, so the duplicate check
    /// (604) covers only the current run. The portal remembers every document.
    /// </summary>
    readonly HashSet<string> documents = new();
    long sequence = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 800_000_000;

    public static DateTime NowIst => TimeZoneInfo.ConvertTime(DateTime.UtcNow, Ist);

    internal static int Int(JToken t) => int.TryParse(t?.ToString(), NumberStyles.Integer, Inv, out var v) ? v : -1;

    static JObject Fail(string message) => new JObject { ["status"] = "0", ["error"] = new JObject { ["message"] = message } };

    public async Task Handle(HttpContext c)
    {
        if (!HttpMethods.IsPost(c.Request.Method)) throw new HttpError(404, "Not found");
        string path = c.Request.Path.Value.TrimEnd('/');
        var body = await Http.JsonObject(c);
        if (path == "/auth")
        {
            var (token, error) = auth.Login(body);
            await Http.Json(c, error == null ? new JObject { ["status"] = "1", ["authtoken"] = token } : Fail(error), error == null ? 200 : 401);
        }
        else if (path == "/ewayapi/genewaybill")
        {
            string gstin = auth.Check(c);
            if (gstin == null) { await Http.Json(c, Fail("Invalid or expired authtoken; log in again at /auth"), 401); return; }
            var errors = Validate(body, gstin);
            if (errors.Count > 0) { await Http.Json(c, Fail(string.Join("; ", errors)), 400); return; }
            string doc = $"{body["fromGstin"]}|{body["docType"]}|{body["docNo"]}".ToUpperInvariant();
            bool repeat;
            lock (documents) repeat = !documents.Add(doc);
            if (repeat) { await Http.Json(c, Fail($"604: E-way bill is already generated for document {body["docNo"]}"), 400); return; }
            var w = Generate(Int(body["fromStateCode"]), Int(body["transDistance"]), Int(body["fromPincode"]), Int(body["toPincode"]));
            const string f = "dd/MM/yyyy hh:mm:ss tt";
            await Http.Json(c, new JObject { ["status"] = "1", ["data"] = new JObject
            {
                ["ewayBillNo"] = w.number, ["ewayBillDate"] = w.date.ToString(f, Inv), ["validUpto"] = w.until.ToString(f, Inv), ["alert"] = Alert(w.distance)
            } });
        }
        else throw new HttpError(404, "Not found: " + path);
    }

    /// <summary>Issues an e-way bill number, its time and validity (1 day per 200 km); used for e-invoices' e-way bills too.</summary>
    public (long number, DateTime date, DateTime until, int distance) Generate(int stateCode, int distance, int fromPin, int toPin)
    {
        if (distance <= 0) distance = EstimateDistance(fromPin, toPin);
        long number = long.Parse($"1{stateCode % 100:D2}{Interlocked.Increment(ref sequence) % 1_000_000_000:D9}", Inv);
        var now = NowIst;
        // Every bill gets one day per 200 km, rounded up; for example, 450 km gives 3 days. The
        // portal gives over-dimensional cargo one day per 20 km, and vehicle type is not
        // considered here.
        return (number, now, now.Date.AddDays(Math.Max(1, (distance + 199) / 200)).AddHours(23).AddMinutes(59), distance);
    }

    public static string Alert(int distance) => $"Distance between these two pincodes is {distance}";

    /// <summary>The approximate road distance the portal fills in when 0 is given, from how many leading pincode digits agree.</summary>
    static int EstimateDistance(int a, int b)
    {
        string x = a.ToString(), y = b.ToString();
        // The distance counts only the leading pincode digits the two codes share. For example,
        // 560001 and 560103 share 3 digits, giving 150 km. The portal uses its own distances
        // between pincodes.
        int same = x.Zip(y).TakeWhile(p => p.First == p.Second).Count();
        return same switch { >= 6 => 10, 5 => 25, 4 => 60, 3 => 150, 2 => 400, 1 => 900, _ => 1800 };
    }

    static List<string> Validate(JObject p, string gstin)
    {
        var e = new List<string>();
        string S(string n) => Http.Str(p, n)?.Trim() ?? "";
        int I(string n) => Int(p[n]);
        double D(JToken o, string n) => double.TryParse(o?[n]?.ToString(), NumberStyles.Float, Inv, out var v) ? v : -1;
        if (S("supplyType") is not ("O" or "I")) e.Add("supplyType must be O or I");
        if (!int.TryParse(S("subSupplyType"), out int sub) || sub < 1 || sub > 12) e.Add("subSupplyType must be 1-12");
        if (S("subSupplyType") == "8" && S("subSupplyDesc").Length == 0) e.Add("subSupplyDesc is required for sub supply type Others");
        if (S("docType") is not ("INV" or "BIL" or "BOE" or "CHL" or "CNT" or "OTH")) e.Add("docType must be INV, BIL, BOE, CHL, CNT or OTH");
        if (!Regex.IsMatch(S("docNo"), "^[A-Za-z0-9/-]{1,16}$")) e.Add("docNo must be 1-16 letters, digits, / or -");
        if (!DateTime.TryParseExact(S("docDate"), "dd/MM/yyyy", Inv, DateTimeStyles.None, out var docDate)) e.Add("docDate must be dd/MM/yyyy");
        else if (docDate.Date > NowIst.Date) e.Add("docDate cannot be a future date");
        foreach (var side in new[] { "fromGstin", "toGstin" })
            if (S(side) != "URP" && !GspAuth.ValidGstin(S(side))) e.Add($"Invalid {side} '{S(side)}'");
        if (S("fromGstin") != gstin && S("toGstin") != gstin) e.Add($"The logged-in GSTIN {gstin} is neither the consignor nor the consignee");
        foreach (var n in new[] { "fromTrdName", "toTrdName", "fromPlace", "toPlace" }) if (S(n).Length == 0) e.Add(n + " is required");
        foreach (var n in new[] { "fromPincode", "toPincode" }) if (I(n) < 100000 || I(n) > 999999) e.Add(n + " must be a 6-digit pincode");
        foreach (var n in new[] { "fromStateCode", "toStateCode", "actFromStateCode", "actToStateCode" }) if (!GspAuth.StateCode(I(n))) e.Add(n + " is not a state code");
        foreach (var (g, st) in new[] { ("fromGstin", "FromStateCode"), ("toGstin", "ToStateCode") })
            if (GspAuth.ValidGstin(S(g)) && int.Parse(S(g)[..2]) is int gs && gs != I("act" + st) && gs != I(char.ToLower(st[0]) + st[1..]))
                e.Add($"{g} does not belong to the state given for it");
        if (I("transactionType") is < 1 or > 4) e.Add("transactionType must be 1-4");
        if (S("transMode").Length > 0 && S("transMode") is not ("1" or "2" or "3" or "4")) e.Add("transMode must be 1-4");
        if (!int.TryParse(S("transDistance"), out int dist) || dist < 0 || dist > 4000) e.Add("transDistance must be 0-4000 km");
        if (S("vehicleNo").Length > 0 && !Regex.IsMatch(S("vehicleNo"), "^[A-Z]{2}[0-9A-Z]{1,4}[A-Z]{0,3}[0-9]{4}$")) e.Add($"Invalid vehicleNo '{S("vehicleNo")}'");
        if (S("transMode") == "1" && S("vehicleNo").Length == 0 && S("transDocNo").Length == 0 && S("transporterId").Length == 0) e.Add("Road transport needs a vehicleNo, transDocNo or transporterId");
        if (S("transMode") is "2" or "3" or "4" && S("transDocNo").Length == 0) e.Add("transDocNo is required for rail, air or ship");
        if (D(p, "totInvValue") <= 0) e.Add("totInvValue must be more than zero");
        var list = p["itemList"] as JArray;
        if (list == null || list.Count == 0) e.Add("itemList must have at least one item");
        else foreach (var (it, n) in list.Select((x, i) => (x, i + 1)))
        {
            if (!Regex.IsMatch(it?["hsnCode"]?.ToString() ?? "", "^[0-9]{4,8}$")) e.Add($"item {n}: hsnCode must be 4-8 digits");
            if (D(it, "taxableAmount") < 0 || D(it, "quantity") < 0) e.Add($"item {n}: quantity and taxableAmount cannot be negative");
        }
        return e;
    }
}
