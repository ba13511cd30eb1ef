// Replaces the app's own cloud functions (the URLs held by UrlManagement, host cloud-functions.example,
// path /<functionName>): each does its writes in the Realtime Database tree, where the app's readers
// look for them (bills and their indexes, invoice numbers, payments and account balances, stock usage,
// contra and journal vouchers, dues, loans, production runs, bulk writes and multi-path deletes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class CloudFunctions
{
    readonly Database db;
    public CloudFunctions(Database db) { this.db = db; }

    public async Task Handle(HttpContext c)
    {
        if (!HttpMethods.IsPost(c.Request.Method)) throw new HttpError(405, "Cloud functions take POST");
        string name = c.Request.Path.Value.Trim('/');
        Func<JObject, string> f = name switch
        {
            "saveBillFunction" => r => SaveBill(r, false),
            "saveOldBillFunction" => r => SaveBill(r, true),
            "SaveBulkData" => SaveBulk,
            "saveProductionDataFunction" => SaveProduction,
            "deleteMultiplePathsFunction" => DeletePaths,
            "contraSaveFunction" => SaveContra,
            "journalSaveFunction" => SaveJournal,
            "clearCustomerDueFunction" => ClearDues,
            "saveLoanDetailsFunction" => SaveLoan,
            _ => null
        };
        if (f == null) throw new HttpError(404, $"No cloud function '{name}'");
        var body = await Http.JsonObject(c);
        string message = db.Write(() => f(body));
        await Http.Json(c, new JObject { ["message"] = message });
    }

    static HttpError Bad(string why) => new HttpError(400, why);
    static string Str(JToken o, string n) => Http.Str(o, n);
    static string Need(JToken o, string n) => Str(o, n) is string s && s.Trim().Length > 0 ? s.Trim() : throw Bad($"Missing field '{n}'");
    static JObject NeedObj(JToken o, string n) => Obj(o, n) ?? throw Bad($"Missing field '{n}'");
    static JObject Obj(JToken o, string n) => (o as JObject)?.GetValue(n, StringComparison.OrdinalIgnoreCase) as JObject;
    static IEnumerable<JObject> Arr(JToken o, string n) =>
        ((o as JObject)?.GetValue(n, StringComparison.OrdinalIgnoreCase) as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
    static double Num(JToken o, string n)
    {
        var v = (o as JObject)?.GetValue(n, StringComparison.OrdinalIgnoreCase);
        return v != null && double.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
    }
    static bool Flag(JToken o, string n) => (o as JObject)?.GetValue(n, StringComparison.OrdinalIgnoreCase) is JValue v && v.Type == JTokenType.Boolean && (bool)v;
    static string Last(string path) => Database.Split(path).LastOrDefault();

    static void Within(string path, string userPath)
    {
        if (!path.StartsWith(userPath.TrimEnd('/') + "/")) throw Bad($"Path '{path}' is not under userPath '{userPath}'");
    }

    /// <summary>"dd/mm/yyyy" → the unpadded day-key D+M+YYYY the app indexes by.</summary>
    static string DayKey(string date)
    {
        var p = (date ?? "").Split('/', '-');
        return p.Length == 3 && int.TryParse(p[0], out int d) && int.TryParse(p[1], out int m) && int.TryParse(p[2], out int y) ? $"{d}{m}{y}" : null;
    }

    void Merge(string path, JObject value)
    {
        foreach (var p in value.Properties()) db.Set(path + "/" + p.Name, p.Value);
    }

    // ---- bills ----

    string SaveBill(JObject r, bool old)
    {
        var bill = NeedObj(r, "BillData");
        string path = Need(r, "path"), userPath = Need(r, "userPath").TrimEnd('/'), date = Need(r, "date");
        Within(path, userPath);
        var segs = Database.Split(path.Substring(userPath.Length));
        if (segs.Length != 5 || segs[0] != "BillingData") throw Bad("path must be <userPath>/BillingData/{FY}/{Sales|Purchase}/{BillType}/{billId}");
        string fy = segs[1], type = Str(bill, "BillType") ?? segs[3], id = segs[4];
        if (Str(bill, "billID") is string bid && bid != id) throw Bad($"BillData.billID '{bid}' does not match the path's bill id '{id}'");
        if (Arr(bill, "billItems").Count() == 0) throw Bad("The bill has no items");
        bill["billID"] = id;
        string number;
        if (old)
        {
            var oldBill = NeedObj(r, "oldBillData");
            string oldPath = Need(r, "oldPath");
            Within(oldPath, userPath);
            RemoveBill(userPath, oldBill, oldPath, Str(r, "oldDate") ?? DayKey(Str(oldBill, "Date")));
            foreach (var tx in Arr(r, "oldTransactionDetails")) ReverseTransaction(userPath, tx);
            number = Str(oldBill, "invoiceNumber") ?? Str(bill, "invoiceNumber") ?? NextNumber(userPath, fy, type);
        }
        else number = NextNumber(userPath, fy, type);
        bill["invoiceNumber"] = number;
        db.Set(path, bill);
        db.Set($"{userPath}/DatewiseBills/{date}/{id}", type);
        double due = Num(bill, "netDue");
        if (due != 0) db.Set($"{userPath}/DuePayments/{id}", type);
        var customer = Obj(bill, "customerDetails");
        string phone = Str(customer, "phoneNumber")?.Trim();
        if (!string.IsNullOrEmpty(phone))
        {
            Merge($"{userPath}/CustomerData/{phone}/PersonalDetails", customer);
            db.Set($"{userPath}/CustomerData/{phone}/Bills/{id}", type);
            if (due != 0) db.Set($"{userPath}/CustomerData/{phone}/DueBills/{id}", due);
        }
        foreach (var tx in Arr(r, "transactionDetails")) WriteTransaction(userPath, tx, date, null);
        if (!Flag(r, "doNothingWithStock"))
        {
            int sign = Flag(r, "reduceStock") ? 1 : -1;
            foreach (var item in Arr(bill, "billItems"))
            {
                string pn = Str(item, "productNumber");
                if (string.IsNullOrEmpty(pn) || pn == "-1" || Flag(item, "customSerivce")) continue;
                string batch = Str(item, "batchId") ?? "0";
                double qty = Num(item, "ActualQuantityUsed");
                if (qty == 0) qty = Num(item, "Quantity");
                AddUsage(userPath, pn, $"{id}_{batch}", type, id, sign * qty, batch, Str(bill, "GodownId") ?? "Default");
                double price = Num(item, "finalPurchasePrice");
                string product = $"{userPath}/Products/{pn}";
                if (type == "PurchaseBill" && price > 0 && db.Exists(product))
                {
                    if (batch == "0") db.Set(product + "/PurchasePrice", price);
                    else if (db.Exists($"{product}/batches/{batch}")) db.Set($"{product}/batches/{batch}/purchasePrice", price);
                }
            }
        }
        return number;
    }

    /// <summary>One running invoice number per bill type and financial year.</summary>
    string NextNumber(string userPath, string fy, string type)
    {
        string counter = $"{userPath}/InvoiceCounters/{fy}/{type}";
        long n = long.TryParse(db.Raw(counter)?.ToString(), out var c) ? c : 0;
        foreach (var hdr in new[] { "Sales", "Purchase" })
            if (db.Raw($"{userPath}/BillingData/{fy}/{hdr}/{type}") is JObject bills)
                foreach (var b in bills.Properties())
                    if (long.TryParse(Str(b.Value, "invoiceNumber"), out var k)) n = Math.Max(n, k);
        db.Set(counter, ++n);
        return n.ToString();
    }

    void RemoveBill(string userPath, JObject bill, string path, string date)
    {
        string id = Str(bill, "billID") ?? Last(path);
        db.Delete(path);
        if (date != null) db.Delete($"{userPath}/DatewiseBills/{date}/{id}");
        db.Delete($"{userPath}/DuePayments/{id}");
        string phone = Str(Obj(bill, "customerDetails"), "phoneNumber")?.Trim();
        if (!string.IsNullOrEmpty(phone))
        {
            db.Delete($"{userPath}/CustomerData/{phone}/Bills/{id}");
            db.Delete($"{userPath}/CustomerData/{phone}/DueBills/{id}");
        }
        if (db.Raw($"{userPath}/Products") is JObject products)
            foreach (var u in products.Properties().SelectMany(p => ((p.Value as JObject)?["usage"] as JObject)?.Properties()
                .Where(e => Str(e.Value, "id") == id).Select(e => $"{userPath}/Products/{p.Name}/usage/{e.Name}") ?? Enumerable.Empty<string>()).ToList())
                db.Delete(u);
    }

    void AddUsage(string userPath, string pn, string key, string type, string id, double qty, string batch, string godown)
    {
        string product = $"{userPath}/Products/{pn}";
        if (!db.Exists(product)) return;
        string at = $"{product}/usage/{key}";
        if (db.Raw(at) is JObject prior && Str(prior, "id") == id) qty += Num(prior, "Quantity");
        db.Set(at, new JObject { ["usageType"] = type, ["id"] = id, ["Quantity"] = qty, ["batch"] = batch, ["GodownId"] = godown });
    }

    // ---- payments ----

    /// <summary>Writes a payment, its day index and the customer's entry, and moves the account's balance.</summary>
    void WriteTransaction(string userPath, JObject tx, string dayKey, string txPath)
    {
        var t = (JObject)tx.DeepClone();
        string id = Need(t, "TransactionID");
        string acc = Str(t, "bankAccountId") is string a && a.Trim().Length > 0 ? a.Trim() : "Cash";
        t["bankAccountId"] = acc;
        if (db.Exists($"{userPath}/Accounting/Transactions/{id}")) ReverseTransaction(userPath, t);
        string details = $"{userPath}/Accounting/BankAccounts/{acc}/AccountDetails";
        if (acc == "Cash" && !db.Exists(details))
            db.Set(details, new JObject { ["accountID"] = "Cash", ["AccountName"] = "Cash", ["OpeningBalance"] = 0 });
        double balance = Math.Round(Num(db.Raw(details), "OpeningBalance") + Num(t, "amount"), 2);
        db.Set(details + "/OpeningBalance", balance);
        t["closingBalance"] = balance;
        db.Set(txPath ?? $"{userPath}/Accounting/Transactions/{id}", t);
        if (txPath != null && txPath != $"{userPath}/Accounting/Transactions/{id}") db.Set($"{userPath}/Accounting/Transactions/{id}", t);
        dayKey ??= DayKey(Str(t, "Date"));
        if (dayKey != null) db.Set($"{userPath}/Accounting/DateWiseTransactions/{dayKey}/{id}", acc);
        db.Set($"{userPath}/Accounting/BankAccounts/{acc}/Transactions/{id}", t);
        string phone = Str(t, "partyPhone")?.Trim();
        if (!string.IsNullOrEmpty(phone)) db.Set($"{userPath}/CustomerData/{phone}/Bills/{id}", "Transaction");
    }

    void ReverseTransaction(string userPath, JObject tx)
    {
        string id = Str(tx, "TransactionID");
        if (string.IsNullOrEmpty(id) || db.Raw($"{userPath}/Accounting/Transactions/{id}") is not JObject stored) return;
        string acc = Str(stored, "bankAccountId") ?? "Cash";
        string bal = $"{userPath}/Accounting/BankAccounts/{acc}/AccountDetails/OpeningBalance";
        db.Set(bal, Math.Round(Num(db.Raw($"{userPath}/Accounting/BankAccounts/{acc}/AccountDetails"), "OpeningBalance") - Num(stored, "amount"), 2));
        if (DayKey(Str(stored, "Date")) is string day) db.Delete($"{userPath}/Accounting/DateWiseTransactions/{day}/{id}");
        db.Delete($"{userPath}/Accounting/Transactions/{id}");
        db.Delete($"{userPath}/Accounting/BankAccounts/{acc}/Transactions/{id}");
        if (Str(stored, "partyPhone")?.Trim() is string phone && phone.Length > 0) db.Delete($"{userPath}/CustomerData/{phone}/Bills/{id}");
    }

    string ClearDues(JObject r)
    {
        var tx = NeedObj(r, "TransactionData");
        string userPath = Need(r, "userPath").TrimEnd('/'), date = Str(r, "date");
        if (Num(tx, "amount") == 0) throw Bad("The payment amount is zero");
        var updates = Obj(r, "dataDictionary")?.Properties().ToList() ?? new List<JProperty>();
        foreach (var u in updates) Within(u.Name, userPath);
        foreach (var u in updates)
        {
            JToken value = u.Value;
            if (value.Type == JTokenType.String) try { value = JToken.Parse((string)value); } catch (Newtonsoft.Json.JsonException) { }
            // A customer's DueBills lists only bills with a due (as saveBill writes it): one cleared to 0 leaves it.
            if (Database.Split(u.Name) is var seg && seg.Length > 1 && seg[^2] == "DueBills" && double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var left) && left == 0) { db.Delete(u.Name); continue; }
            db.Set(u.Name, value);
            if (value is JObject bill && Str(bill, "billID") is string id)
            {
                if (Num(bill, "netDue") == 0) db.Delete($"{userPath}/DuePayments/{id}");
                else db.Set($"{userPath}/DuePayments/{id}", Str(bill, "BillType"));
            }
        }
        if (string.IsNullOrWhiteSpace(Str(tx, "bankAccountId")) && Str(r, "BankAccountId") is string acc) tx["bankAccountId"] = acc;
        WriteTransaction(userPath, tx, date, Str(r, "path"));
        return "Dues updated";
    }

    string SaveContra(JObject r)
    {
        var contra = NeedObj(r, "contraData");
        var from = NeedObj(r, "transactionAccountFromData");
        var to = NeedObj(r, "transactionAccountToData");
        string userPath = Need(r, "userPath").TrimEnd('/');
        if (Num(contra, "amount") <= 0) throw Bad("The transfer amount must be more than zero");
        if ((Str(from, "bankAccountId") ?? "Cash") == (Str(to, "bankAccountId") ?? "Cash")) throw Bad("Both sides of the transfer are the same account");
        string id = Need(contra, "contraId");
        string day = Str(r, "DateWiseDate") ?? DayKey(Str(contra, "date")) ?? throw Bad("Missing field 'DateWiseDate'");
        string contraPath = Str(r, "contraDataPath") ?? $"{userPath}/Accounting/Vouchers/Contra/ContraData/{id}";
        Within(contraPath, userPath);
        WriteTransaction(userPath, from, day, Str(r, "transactionDataFromPath"));
        WriteTransaction(userPath, to, day, Str(r, "transactionDataToPath"));
        db.Set(contraPath, contra);
        db.Set($"{userPath}/Accounting/Vouchers/Contra/DateWiseContra/{day}/{id}", id);
        return "Contra saved";
    }

    string SaveJournal(JObject r)
    {
        var journal = NeedObj(r, "journalData");
        string userPath = Need(r, "userPath").TrimEnd('/');
        string id = Need(journal, "journalId");
        if (Num(journal, "amount") <= 0) throw Bad("The journal amount must be more than zero");
        string journalPath = Str(r, "journalDataPath") ?? $"{userPath}/Accounting/Vouchers/Journal/JournalData/{id}";
        Within(journalPath, userPath);
        string day = Str(r, "dateWiseDate") ?? DayKey(Str(journal, "date")) ?? throw Bad("Missing field 'dateWiseDate'");
        foreach (var side in new[] { "Out", "In" })
        {
            if (Flag(r, "isLedger" + side) && Obj(r, "Ledger" + side) is JObject ledger) // LedgerData is a struct: always sent, the flag tells
            {
                string at = Need(r, "ledger" + side + "Path");
                Within(at, userPath);
                db.Set(at, ledger);
            }
            else if (Obj(r, "transaction" + side) is JObject tx) WriteTransaction(userPath, tx, day, Str(r, "transaction" + side + "Path"));
            else throw Bad($"The journal has neither Ledger{side} nor transaction{side}");
        }
        db.Set(journalPath, journal);
        db.Set($"{userPath}/Accounting/Vouchers/Journal/DateWiseJournal/{day}/{id}", id);
        return "Journal saved";
    }

    string SaveLoan(JObject r)
    {
        var loan = NeedObj(r, "loanData");
        string userPath = Need(r, "userPath").TrimEnd('/');
        string id = Need(loan, "loanId");
        if (Num(loan, "loanAmount") <= 0) throw Bad("The loan amount must be more than zero");
        db.Set($"{userPath}/Accounting/Loans/Active/{id}", loan);
        if (Obj(loan, "transactionDetails") is JObject tx) WriteTransaction(userPath, tx, null, null);
        var party = Obj(r, "partyInfo");
        string phone = Str(party, "phoneNumber")?.Trim() ?? Str(loan, "partyPhone")?.Trim();
        if (party != null && !string.IsNullOrEmpty(phone)) Merge($"{userPath}/CustomerData/{phone}/PersonalDetails", party);
        return "Loan saved";
    }

    // ---- products ----

    string SaveProduction(JObject r)
    {
        var run = NeedObj(r, "productionData");
        string path = Need(r, "path"), userPath = Need(r, "userPath").TrimEnd('/'), date = Need(r, "date");
        Within(path, userPath);
        string id = Str(r, "productionId") ?? Str(run, "productionId") ?? Last(path);
        string made = Need(run, "ProductionItemId");
        double qty = Num(run, "productionQuantity");
        if (qty <= 0) throw Bad("The production quantity must be more than zero");
        if (!db.Exists($"{userPath}/Products/{made}")) throw Bad($"No product '{made}'");
        db.Set(path, run);
        db.Set($"{userPath}/Production/datewiseproduction/{date}/{id}", id);
        AddUsage(userPath, made, id, "Production", id, -qty, Str(run, "batchId") ?? "0", "Default");
        foreach (var used in Obj(run, "usage")?.Properties() ?? Enumerable.Empty<JProperty>())
        {
            string pn = used.Name.StartsWith("item") ? used.Name.Substring(4) : used.Name;
            double.TryParse(used.Value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double q);
            AddUsage(userPath, pn, id, "Production", id, q, "0", "Default");
        }
        return "Production saved";
    }

    string SaveBulk(JObject r)
    {
        var map = r;
        if (r.Count == 1 && !r.Properties().First().Name.Contains('/') && r.Properties().First().Value is JObject inner) map = inner;
        if (map.Count == 0) throw Bad("Nothing to write");
        foreach (var p in map.Properties())
        {
            if (Database.Split(p.Name).Length < 2) throw Bad($"Refusing to write at '{p.Name}'");
            JToken value = p.Value;
            if (value.Type == JTokenType.String) try { value = JToken.Parse((string)value); } catch (Newtonsoft.Json.JsonException) { }
            db.Set(p.Name, value);
        }
        return $"{map.Count} paths written";
    }

    string DeletePaths(JObject r)
    {
        var paths = ((r.GetValue("paths", StringComparison.OrdinalIgnoreCase) as JArray) ?? throw Bad("Missing field 'paths'"))
            .Select(p => p.Type == JTokenType.String ? (string)p : null).ToList();
        if (paths.Count == 0 || paths.Any(p => Database.Split(p).Length < 2)) throw Bad("Every path must name a node below the root");
        foreach (var p in paths) db.Delete(p);
        if (Flag(r, "ChangeValue"))
        {
            string at = Need(r, "valuePath");
            double now = double.TryParse(db.Raw(at)?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
            db.Set(at, Math.Round(now + Num(r, "amount"), 2));
        }
        return $"{paths.Count} paths deleted";
    }
}
