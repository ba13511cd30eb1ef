/*
 * Drives the accounting screens end to end through a scripted App. Each test signs in with a
 * business, works UI components with set, call and frames steps, and checks both what the screens
 * show and what was written under the user's SoftwareDetails path. Helpers build shared fixtures,
 * such as bank accounts, expenses, bills posted straight to the bill-saving endpoint and loan
 * forms. Other helpers read accounts, balances and transactions back from the database. The
 * expected amounts are traced from the helpers' fixed inputs, so changing a helper shifts the
 * figures every test that uses it must expect.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.StandIn;
using Xunit;

// Area E, accounting: bank and cash accounts, transactions, contras, journals, expenses, balance sheet,
// profit and loss, account statements, loans and the dashboard, run as the player runs them.
public class AccountingTests
{
    /// <summary>
    /// Date key used in the database paths for today: day, month and year joined without padding,
    /// so day 5 of month 3 gives "53" followed by the year.
    /// </summary>
    static readonly string Today = $"{DateTime.Now.Day}{DateTime.Now.Month}{DateTime.Now.Year}";

    /// <summary>
    /// Each test starts from a new App that is already signed in with a business, and disposes it
    /// through using.
    /// </summary>
    static App Business()
    {
        var app = new App();
        app.SignedInWithBusiness();
        return app;
    }

    /// <summary>
    /// Root of all business data for the signed-in user; every database path in these tests starts
    /// from it.
    /// </summary>
    static string S(App app) => app.Show("DatabaseManager.UserId") + "/SoftwareDetails";

    /// <summary>
    /// Opening the edit page with an empty id creates a new account. The IFSC code is typed in
    /// lower case and a test expects it stored upper-cased; only the name and opening balance vary
    /// between calls.
    /// </summary>
    static void Account(App app, string name, string balance) => app.Run("call BankingPage.OpenEditAccountPage \"\"",
        "set BankingPage.AccountNameInput " + name, "set BankingPage.AccountHolderNameInput Sharma Traders", "set BankingPage.AccountNumberInput 50100234",
        "set BankingPage.IFSCCodeInput hdfc0001234", "set BankingPage.OpeningBalanceInput " + balance, "call BankingPage.SaveAccount");

    /// <summary>
    /// Returns an empty object when no accounts exist, so counting properties also works before the
    /// first save.
    /// </summary>
    static JObject Accounts(App app) => (JObject)app.Db(S(app) + "/Accounting/BankAccounts") ?? new JObject();
    /// <summary>
    /// First throws when no account has the name, so the test fails at the lookup.
    /// </summary>
    static string Id(App app, string name) => Accounts(app).Properties().First(p => (string)p.Value["AccountDetails"]["AccountName"] == name).Name;
    /// <summary>
    /// Cash is read through the same path with the id "Cash"; a missing balance reads as 0.
    /// </summary>
    static double Balance(App app, string id) => (double?)app.Db(S(app) + "/Accounting/BankAccounts/" + id + "/AccountDetails/OpeningBalance") ?? 0;
    static string Amount(App app, string path) => app.Show(path).Replace("\u20b9", ""); // without the currency sign
    static JObject Transactions(App app) => (JObject)app.Db(S(app) + "/Accounting/Transactions") ?? new JObject();

    /// <summary>
    /// The tests pass "0" for the first bank account or "Cash", as their balance checks show; the
    /// remarks are the title plus " paid".
    /// </summary>
    static void Expense(App app, string party, string title, string amount, string account) => app.Run("set ExpenseManager.PartyName " + party,
        "set ExpenseManager.ExpenseTitle " + title, "set ExpenseManager.AmountInput " + amount, "set ExpenseManager.Remarks " + title + " paid",
        "set ExpenseManager.BankAccount " + account, "call ExpenseManager.SaveExpense");

    // A saved bill, as BillingManager.saveBill posts it to the bill-saving function.
    static void Bill(App app, string id, string type, double total, double spending, double tax, double due)
    {
        // Only the fields read by listing and profit-and-loss code are filled. Tax is split evenly
        // into CGST and SGST, and there is one item with Quantity 1.
        var bill = new JObject { ["billID"] = id, ["BillType"] = type, ["Date"] = DateTime.Now.ToString("dd/MM/yyyy"), ["TotalAmount"] = total, ["spending"] = spending,
            ["CGST"] = tax / 2, ["SGST"] = tax / 2, ["netDue"] = due, ["customerDetails"] = new JObject { ["Name"] = "Mehta Stores" }, ["billItems"] = new JArray(new JObject { ["Quantity"] = 1 }) };
        // The financial year comes from the id's leading yyyyMM. A month number above 3 gives
        // year-(next year's two digits), e.g. year 2030 month 6 gives "2030-31"; months 1 to 3 of
        // 2030 give "2029-30".
        string fy = int.Parse(id.Substring(4, 2)) > 3 ? $"{id[..4]}-{int.Parse(id[..4]) + 1 - 2000}" : $"{int.Parse(id[..4]) - 1}-{id[2..4]}";
        // doNothingWithStock keeps the bill away from stock; path files it under its financial
        // year, Sales and its type.
        var body = new JObject { ["BillData"] = bill, ["path"] = $"{S(app)}/BillingData/{fy}/Sales/{type}/{id}", ["date"] = Today, ["userPath"] = S(app), ["doNothingWithStock"] = true };
        Send("POST", "cloud-functions.example", "saveBillFunction", body);
    }

    static void Send(string method, string host, string path, JToken body)
    {
        using var http = new System.Net.Http.HttpClient();
        // The request goes to the test server's base URL, and the X-Forwarded-Host header carries
        // the host the call is addressed to.
        var request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), Player.Scene.Server.BaseUrl + "/" + path) { Content = new System.Net.Http.StringContent(body.ToString()) };
        request.Headers.Add("X-Forwarded-Host", host);
        // EnsureSuccessStatusCode throws on a non-success status, which fails the test at the
        // setup step.
        http.Send(request).EnsureSuccessStatusCode();
    }

    static T Component<T>(Func<T, bool> which) where T : UnityEngine.Component => Engine.AllComponents().OfType<T>().First(c => c.gameObject.activeInHierarchy && which(c)); // not a prefab
    /// <summary>
    /// Settle runs after the click so the handler's work has finished before the next assertion.
    /// </summary>
    static void Click(UnityEngine.Component row) { row.GetComponent<UnityEngine.UI.Button>().onClick.Invoke(); Engine.Settle(); }

    // Accounts are created, edited and deleted; a wrong opening balance is refused; "record payment" opens the
    // payment panel with the shown account chosen.
    [Fact]
    public void CreateEditDeleteAccountAndRecordPayment()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        // A non-numeric opening balance is refused, so only the first account exists until the
        // second is saved with a valid balance.
        Account(app, "HDFC", "abc");
        Assert.Single(Accounts(app).Properties());
        Account(app, "HDFC", "1000");
        string sbi = Id(app, "SBI"), hdfc = Id(app, "HDFC");
        // The lower-case IFSC typed by Account must come back upper-cased.
        Assert.Equal("HDFC0001234", (string)app.Db(S(app) + "/Accounting/BankAccounts/" + hdfc + "/AccountDetails/IFSCCode"));

        app.Run("call BankingPage.OpenEditAccountPage " + sbi, "set BankingPage.AccountNameInput SBI Current", "call BankingPage.SaveAccount");
        Assert.Equal("SBI Current", (string)app.Db(S(app) + "/Accounting/BankAccounts/" + sbi + "/AccountDetails/AccountName"));
        // Editing only the name leaves the opening balance at 5000.
        Assert.Equal(5000, Balance(app, sbi));

        Component<BankAccountUI>(u => u.account.AccountDetails.accountID == hdfc).OpenBankDetails();
        app.Run("call BankDetailsPage.RecordNewPayment");
        Assert.StartsWith("active", app.Show("CustomerPageManager.paymentInPage"));
        // The payment panel's account dropdown shows index 1 and the second account's name, which
        // is the account whose page was opened.
        Assert.Equal("1 HDFC", app.Show("CustomerPageManager.BankaccountListDuePayment"));

        Component<BankAccountUI>(u => u.account.AccountDetails.accountID == hdfc).DeleteAccount();
        // Deletion waits for the confirmation button; nothing is removed until it is invoked.
        app.Run("call ApplicationManager.ConfirmationButton.onClick.Invoke");
        Assert.Equal(new[] { sbi }, Accounts(app).Properties().Select(p => p.Name));
        // The page's in-memory list is refreshed as well: exactly one "accountID" occurrence means
        // one account remains.
        Assert.Single(app.Show("BankingPage.accounts").Split("accountID").Skip(1));
    }

    // Expenses from a bank account and from cash take the money out, are listed for today, and the
    // bank page lists only its own account's transactions.
    [Fact]
    public void ExpensesAndAccountPage()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        string sbi = Id(app, "SBI");
        Expense(app, "Raju", "Rent", "1200", "0");
        Expense(app, "Chai", "Tea", "50", "Cash");
        // 5000 minus the 1200 rent paid from the bank gives 3800. Cash starts at 0, so the 50 tea
        // expense leaves -50.
        Assert.Equal(3800, Balance(app, sbi));
        Assert.Equal(-50, Balance(app, "Cash"));
        var expenses = (JObject)app.Db(S(app) + "/Expenses/" + Today);
        Assert.Equal(new[] { "Rent", "Tea" }, expenses.Properties().Select(p => (string)p.Value["ExpenseTitle"]).OrderBy(t => t));
        // Every expense record carries a transactionId that has to exist in Transactions.
        Assert.All(expenses.Properties(), p => Assert.NotNull(Transactions(app)[(string)p.Value["transactionId"]]));
        Assert.Equal(2, ((JObject)app.Db(S(app) + "/Accounting/DateWiseTransactions/" + Today)).Count);

        // Dropdown index 2 selects a period that covers today; the rent is listed as a negative
        // amount.
        app.Run("set ExpenseManager.TimePeriodDropdown 2");
        Engine.Settle();
        string listed = app.Show("ExpenseManager.expenseTableContentHolder");
        Assert.Contains("Rent", listed);
        Assert.Contains("-1,200", listed);
        Assert.Contains("Tea", listed);

        Component<BankAccountUI>(u => u.account.AccountDetails.accountID == sbi).OpenBankDetails();
        app.Run("set BankDetailsPage.TimePeriodDropdown 1");
        Engine.Settle();
        Assert.Equal("3,800", Amount(app, "BankDetailsPage.BalanceShow"));
        string rows = app.Show("BankDetailsPage.TransactionHolder");
        Assert.Contains("Raju", rows);
        // The bank page lists only its own account's transactions, so the cash expense's party is
        // absent.
        Assert.DoesNotContain("Chai", rows);

        app.Run("set BankDetailsPage.TimePeriodDropdown 4"); // custom: today to today, then yesterday to yesterday
        Engine.Settle();
        Assert.Contains("Raju", app.Show("BankDetailsPage.TransactionHolder"));
        var yesterday = DateTime.Today.AddDays(-1);
        // Both ends of the custom range are moved to yesterday by year, month and day, with a few
        // frames so each calendar applies the pick.
        foreach (var input in new[] { "dateFrom", "dateTo" })
            app.Run($"set BankDetailsPage.{input}.calender.year {yesterday.Year}", $"set BankDetailsPage.{input}.calender.month {yesterday.Month}",
                $"set BankDetailsPage.{input}.calender.date {yesterday.Day}", "frames 3");
        Engine.Settle();
        // With the range on yesterday, today's rent transaction drops out of the list.
        Assert.DoesNotContain("Raju", app.Show("BankDetailsPage.TransactionHolder"));
    }

    // A transaction's details, its A6 slip, and its deletion, which restores the balance; a contra's side
    // is not deleted.
    [Fact]
    public void TransactionDetailsSlipAndDelete()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        string sbi = Id(app, "SBI");
        Expense(app, "Raju", "Rent", "1200", "0");
        // After the 1200 expense and a 700 contra to cash, the bank holds 3100.
        app.Run("set ContraVoucher.AccountFromSelectDropdown 0", "set ContraVoucher.AccountToSelectDropdown Cash",
            "set ContraVoucher.AmountToTransferInput 700", "call ContraVoucher.SaveTransaction");
        Component<BankAccountUI>(u => u.account.AccountDetails.accountID == sbi).OpenBankDetails();
        app.Run("set BankDetailsPage.TimePeriodDropdown 1");
        Engine.Settle();

        // The only non-contra row is the rent expense, so the panel shows its party, its account
        // and a negative amount.
        Component<TransactionElement>(t => !t.transactionDetails.selfTransfer).onClick();
        Assert.Equal("Raju", app.Show("TransactionDetailsPanel.partyNameShow"));
        Assert.Equal("SBI", app.Show("TransactionDetailsPanel.AccountNameShow"));
        Assert.Equal("-1,200", Amount(app, "TransactionDetailsPanel.AmountShow"));
        Assert.StartsWith("active", app.Show("TransactionDetailsPanel.paymentOutImg"));

        app.Run("call TransactionDetailsPanel.PrintTransaction");
        string id = app.Show("TransactionDetailsPanel.transaction.TransactionID");
        string slip = File.ReadAllText(Path.Combine(app.PersistentData, "Transactions", id + ".pdf"));
        Assert.StartsWith("%PDF", slip);
        // 298 by 420 points is the A6 page size, rounded, as it is written into the PDF's page
        // box.
        Assert.Contains("298 420", slip);
        Assert.Equal("True", app.Show("PdfPrinting.PrintingDialoue.activeSelf"));
        Assert.Equal("2 A6", app.Show("PdfPrinting.PaperSizeDropdown"));

        app.Run("call TransactionDetailsPanel.DeleteTransaction");
        Assert.Null(Transactions(app)[id]);
        Assert.Null(app.Db(S(app) + "/Accounting/DateWiseTransactions/" + Today + "/" + id));
        // Deleting the expense puts its 1200 back: 3100 + 1200 = 4300.
        Assert.Equal(4300, Balance(app, sbi));

        Component<TransactionElement>(t => t.transactionDetails.selfTransfer).onClick();
        app.Run("call TransactionDetailsPanel.DeleteTransaction");
        // A contra side cannot be deleted on its own: the error is shown, both contra transactions
        // remain and the balance stays unchanged.
        Assert.Contains("Transaction is related to contra voucher", app.Show("ApplicationManager.ErrorPanel"));
        Assert.Equal(2, Transactions(app).Count);
        Assert.Equal(4300, Balance(app, sbi));
    }

    // A contra moves money from the bank to cash, both sides pointing to each other; a zero transfer is refused.
    [Fact]
    public void ContraTransferAndList()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        string sbi = Id(app, "SBI");
        app.Run("set ContraVoucher.AccountFromSelectDropdown 0", "set ContraVoucher.AccountToSelectDropdown Cash",
            "set ContraVoucher.AmountToTransferInput 700", "set ContraVoucher.RemarksInput Petty cash", "call ContraVoucher.SaveTransaction",
            "set ContraVoucher.AccountFromSelectDropdown Cash", "set ContraVoucher.AccountToSelectDropdown 0",
            "set ContraVoucher.AmountToTransferInput 0", "call ContraVoucher.SaveTransaction");
        // Only the first transfer is applied and the zero transfer back is refused, leaving 5000 -
        // 700 = 4300 in the bank and 700 in cash.
        Assert.Equal(4300, Balance(app, sbi));
        Assert.Equal(700, Balance(app, "Cash"));
        Assert.Contains("4,300", app.Show("BankingPage.AccountsHolder"));  // the page's balances reloaded
        // Single requires exactly one stored contra voucher, which also shows that the zero
        // transfer wrote nothing.
        var contra = (JObject)((JObject)app.Db(S(app) + "/Accounting/Vouchers/Contra/ContraData")).Properties().Single().Value;
        var outgoing = Transactions(app)[(string)contra["transactionIdOut"]];
        var incoming = Transactions(app)[(string)contra["transactionIdIn"]];
        // The outgoing side is negative on the bank and points to cash; the incoming side mirrors
        // it.
        Assert.Equal((-700.0, sbi, "Cash"), ((double)outgoing["amount"], (string)outgoing["bankAccountId"], (string)outgoing["selfTransferAccountId"]));
        Assert.Equal((700.0, "Cash", sbi), ((double)incoming["amount"], (string)incoming["bankAccountId"], (string)incoming["selfTransferAccountId"]));

        app.Run("set ContraVoucher.TimePeriodDropdown 2", "call ContraVoucher.OnValueChanged");
        string listed = app.Show("ContraVoucher.tableContentHolder");
        // Rows show the account name and holder joined by a colon, followed by the remarks.
        Assert.Contains("SBI : Sharma Traders", listed);
        Assert.Contains("Petty cash", listed);
    }

    // Balance-sheet entries are added (a name used twice is refused) and deleted; a journal from the
    // bank into a fixed asset adds a ledger to it, one from capital into cash adds to both, and both are listed.
    [Fact]
    public void BalanceSheetEntriesAndJournals()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        app.Run("call BalanceSheet.newEntry FixedAssets", "set BalanceSheet.LedgerNameInput Van", "set BalanceSheet.LedgerAmountInput 300000", "call BalanceSheet.AddEntry",
            "call BalanceSheet.newEntry Capital", "set BalanceSheet.LedgerNameInput Owner", "set BalanceSheet.LedgerAmountInput 250000", "call BalanceSheet.AddEntry",
            "call BalanceSheet.newEntry Loans", "set BalanceSheet.LedgerNameInput Van", "set BalanceSheet.LedgerAmountInput 100", "call BalanceSheet.AddEntry",
            "call BalanceSheet.newEntry Investments", "set BalanceSheet.LedgerNameInput Gold", "set BalanceSheet.LedgerAmountInput 9000", "call BalanceSheet.AddEntry");
        Assert.Equal(300000, (double)app.Db(S(app) + "/Accounting/BalanceSheet/FixedAssets/Van/amount"));
        // The Loans entry reuses a name already taken in another category and is refused, so the
        // Loans node is never created.
        Assert.Null(app.Db(S(app) + "/Accounting/BalanceSheet/Loans"));

        app.Run("set JournalVoucher.OutSourceType 2", "set JournalVoucher.paymentSource 0", "set JournalVoucher.InSourceType 0", "set JournalVoucher.ReceiverSource Van : FixedAssets",
            "set JournalVoucher.AmountInput 20000", "set JournalVoucher.Remarks Body work", "call JournalVoucher.SaveJournalVoucher",
            "set JournalVoucher.OutSourceType 1", "set JournalVoucher.paymentSource Owner : Capital", "set JournalVoucher.InSourceType 2", "set JournalVoucher.ReceiverSource Cash",
            "set JournalVoucher.AmountInput 5000", "set JournalVoucher.Remarks Capital in", "call JournalVoucher.SaveJournalVoucher");
        // The first journal pays 20000 from the bank into the fixed asset: 5000 - 20000 = -15000.
        // The second moves 5000 from capital into cash.
        Assert.Equal(-15000, Balance(app, Id(app, "SBI")));
        Assert.Equal(5000, Balance(app, "Cash"));
        var vanLedger = ((JObject)app.Db(S(app) + "/Accounting/BalanceSheet/FixedAssets/Van/Ledgers")).Properties().Single().Value;
        Assert.Equal(20000, (double)vanLedger["amount"]);
        // The capital ledger records -5000, while the fixed asset ledger records +20000.
        Assert.Equal(-5000, (double)((JObject)app.Db(S(app) + "/Accounting/BalanceSheet/Capital/Owner/Ledgers")).Properties().Single().Value["amount"]);
        // The shown totals include the journals: 300000 + 20000 = 320,000 and 250000 + 5000 =
        // 255,000.
        Assert.Equal("320,000", Amount(app, "BalanceSheet.FixedAssetsShow"));
        Assert.Equal("255,000", Amount(app, "BalanceSheet.capitalShow"));

        app.Run("set JournalVoucher.TimePeriodDropdown 2", "call JournalVoucher.OnValueChanged");
        string listed = app.Show("JournalVoucher.tableContentHolder");
        Assert.Contains("Van (FixedAssets)", listed);
        Assert.Contains("Owner (Capital)", listed);

        app.Run("call BalanceSheet.ShowEntryInfoPanel Investments {\"entryName\":\"Gold\"}", "call BalanceSheet.DeleteCurrentEntry");
        Assert.Null(app.Db(S(app) + "/Accounting/BalanceSheet/Investments/Gold"));
        // Deleting the last investment leaves an empty object in the page's data, not a missing
        // key.
        Assert.Equal("{}", app.Show("BalanceSheet.balanceSheetData.Investments"));
    }

    // Profit and loss over today's bills (a credit note taking away) and expenses; then the CSV.
    [Fact]
    public void ProfitLossAndCsv()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        // The timestamp prefix gives unique bill ids that begin with yyyyMM, which Bill reads to
        // find the financial year.
        string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        Bill(app, stamp + "001", "SalesInvoice", 11800, 7000, 1800, 0);
        Bill(app, stamp + "002", "SalesInvoice", 5900, 3000, 900, 5900);
        Bill(app, stamp + "003", "CreditNote", 1180, 700, 180, 0);
        Bill(app, stamp + "004", "Quotation", 99999, 0, 0, 0);
        Expense(app, "Raju", "Rent", "1200", "0");

        app.Run("set ProfitLossStatement.TimePeriodDropdown 2");
        Engine.Settle();
        app.Run("frames 2");
        // Invoices 11800 + 5900 - 1180 = 16520; cost 7000 + 3000 - 700 = 9300; tax 1800 + 900 -
        // 180 = 2520; net profit 16520 - 9300 - 2520 = 4700. Less the 1200 expense that leaves
        // 3500, and only the second bill has 5900 due. The quotation counts nowhere.
        Assert.Equal(new[] { "16,520", "9,300", "2,520", "4,700", "1,200", "3,500", "5,900" }, new[] { "totalInvoiceAmountShow", "totalPurchaseCostShow",
            "totalTaxShow", "totalNetProfitShow", "totalExpensesShow", "finalNetRevenueShow", "totalAmountDueShow" }.Select(f => Amount(app, "ProfitLossStatement." + f)));
        // Three rows carry the customer name: the two sales invoices and the credit note, but not
        // the quotation.
        Assert.Equal(3, app.Show("ProfitLossStatement.tableContentHolder").Split("Mehta Stores").Length - 1);

        app.Run("call ProfitLossStatement.ExportToExcel");
        string csv = File.ReadAllText(Path.Combine(app.PersistentData, "Downloads", "Profit Loss statement.csv"));
        // The credit note's row profit is 1180 - 700 - 180 = 300, written as negative.
        Assert.Contains("Mehta Stores,CreditNote,1180,700,180,-300", csv);
        Assert.Contains("Total,,,16520,9300,2520,4700", csv);
        Assert.Contains(",Rent,Rent paid,Rent,-1200", csv);
        Assert.Contains("Net revenue,3500", csv);
        // The export ends by opening the file, which shows up as an OpenURL line in the log.
        Assert.Contains(app.Log, l => l.StartsWith("OpenURL: ") && l.EndsWith("Profit Loss statement.csv"));
    }

    // The dashboard's figures come from the balance sheet: cash from the accounts, other assets and liabilities
    // from its entries, equity their difference.
    [Fact]
    public void DashboardFigures()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        app.Run("call BalanceSheet.newEntry FixedAssets", "set BalanceSheet.LedgerNameInput Van", "set BalanceSheet.LedgerAmountInput 300000", "call BalanceSheet.AddEntry",
            "call BalanceSheet.newEntry TaxPayable", "set BalanceSheet.LedgerNameInput GST", "set BalanceSheet.LedgerAmountInput 4000", "call BalanceSheet.AddEntry",
            "call BalanceSheet.newEntry Loans", "set BalanceSheet.LedgerNameInput Bank loan", "set BalanceSheet.LedgerAmountInput 100000", "call BalanceSheet.AddEntry",
            "call BalanceSheet.LoadBalanceSheet", "frames 2");
        // Total assets 5000 + 300000 = 305,000; liabilities 4000 + 100000 = 104,000; equity 305000
        // - 104000 = 201,000.
        Assert.Equal(new[] { "5,000", "300,000", "4,000", "100,000", "305,000", "104,000", "201,000" }, new[] { "CashInHandShow", "OtherAssetsShow",
            "TaxPayableShow", "OtherLiabilitiesShow", "TotalAssetsShow", "TotalLiabilitiesShow", "EquityShow" }.Select(f => Amount(app, "DashboardUI." + f)));
        Assert.Equal("Due payments", app.Show("DashboardUI.AlertTitleShow"));
        Assert.Equal("5000", app.Show("BalanceSheet.assetsChart.chartElements[0].value")); // the balance sheet's cash slice
    }

    static string PdfText(string path)
    {
        var reader = new iTextSharp.text.pdf.PdfReader(path);
        // Each page's raw content stream is read as Latin-1, so text appears in PDF literal-string
        // form; this is why the assertions wrap expected text in parentheses.
        return string.Join("\n", Enumerable.Range(1, reader.NumberOfPages).Select(p => System.Text.Encoding.Latin1.GetString(reader.GetPageContent(p))));
    }

    // Today's statement lists every account's transactions, the account filter keeps one account's, and the
    // PDF (landscape A4) runs oldest first from the balance before the first of them.
    [Fact]
    public void AccountStatementAndPdf()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        var yesterday = DateTime.Today.AddDays(-1);
        app.Run("set ExpenseManager.dateSelect.calender.year " + yesterday.Year, "set ExpenseManager.dateSelect.calender.month " + yesterday.Month, "set ExpenseManager.dateSelect.calender.date " + yesterday.Day);
        // The expense date is set to yesterday first, so the cash account opens today at -30.
        Expense(app, "Milk", "Milk", "30", "Cash"); // yesterday: cash starts today at -30
        // Changing the expense date leaves the contra form on today's date.
        Assert.Equal($"{DateTime.Today.Day}/{DateTime.Today.Month}", app.Show("ContraVoucher.TransferDateInput.day") + "/" + app.Show("ContraVoucher.TransferDateInput.month"));  // its own date
        app.Run("set ExpenseManager.dateSelect.calender.year " + DateTime.Today.Year, "set ExpenseManager.dateSelect.calender.month " + DateTime.Today.Month, "set ExpenseManager.dateSelect.calender.date " + DateTime.Today.Day);
        app.Run("call ExpenseManager.dateSelect.SelectDate", "call ExpenseManager.dateSelect.calender.nextMonth", "frames 2"); // browsing months picks no date
        // Moving to the next month only browses, and the chosen date stays today.
        Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture), app.Show("ExpenseManager.dateSelect.DateDisplay"));
        Expense(app, "Raju", "Rent", "1200", "0");
        Expense(app, "Chai", "Tea", "50", "Cash");
        Expense(app, "Sharma", "Stationery", "300", "0");
        app.Run("set AccoutStatement.TimePeriodDropdown 1");
        Engine.Settle();
        string all = app.Show("AccoutStatement.ContentHolder");
        Assert.All(new[] { "Raju", "Chai", "Sharma" }, party => Assert.Contains(party, all));
        app.Run("set AccoutStatement.AccountsListDropdown Cash");
        Assert.DoesNotContain("Raju", app.Show("AccoutStatement.ContentHolder"));
        app.Run("set AccoutStatement.AccountsListDropdown SBI");
        string sbi = app.Show("AccoutStatement.ContentHolder");
        Assert.Contains("UPI:SBI", sbi);
        // The bank statement ends at 5000 - 1200 - 300 = 3500.
        Assert.Contains("3,500", sbi);
        Assert.DoesNotContain("Chai", sbi);

        app.Run("set ContraVoucher.AccountFromSelectDropdown 0", "set ContraVoucher.AccountToSelectDropdown Cash", "set ContraVoucher.AmountToTransferInput 100",
            "call ContraVoucher.SaveTransaction");  // a contra, which names no party
        string today = $"{{\"year\":{DateTime.Today.Year},\"month\":{DateTime.Today.Month},\"day\":{DateTime.Today.Day}}}";
        // The date fields take JSON year, month and day. The custom period is chosen last so that
        // it reads them.
        app.Run("set AccoutStatement.dateFrom " + today, "set AccoutStatement.dateTo " + today, "set AccoutStatement.TimePeriodDropdown 4"); // custom: today to today
        Engine.Settle();
        // Switching the account away and back reloads the list with the custom range.
        app.Run("set AccoutStatement.AccountsListDropdown Cash", "set AccoutStatement.AccountsListDropdown SBI");
        Assert.Contains("Sharma", app.Show("AccoutStatement.ContentHolder"));
        app.Run("call AccoutStatement.ExportToPdf");
        string path = Path.Combine(app.PersistentData, "Downloads", "Statement.pdf");
        // A width of 842 points is the long side of A4, so the statement page is landscape.
        Assert.Equal(842, new iTextSharp.text.pdf.PdfReader(path).GetPageSize(1).Width);
        string pdf = PdfText(path);
        // The bank opens today at 5000 credit; further down, cash opens at 30 debit from
        // yesterday's expense.
        Assert.Contains("(Opening balance : 5,000Cr)", pdf);
        // Rows run oldest first, so the rent saved before the stationery appears earlier.
        Assert.True(pdf.IndexOf("(Raju)") < pdf.IndexOf("(Sharma)"));
        Assert.Contains("(-100)", pdf);  // the contra's row, with no party named
        Assert.DoesNotContain("(Chai)", pdf);
        app.Run("set AccoutStatement.AccountsListDropdown Cash", "call AccoutStatement.ExportToPdf");
        Assert.Contains("(Opening balance : 30Dr)", PdfText(path));
    }

    /// <summary>
    /// Fills the loan form for a party found by phone: 12 percent interest, paid from the first
    /// bank account, with the due date picked on the calendar.
    /// </summary>
    static void LoanForm(App app, string amount, DateTime due) => app.Run("set LoanPage.partyPhoneInput 9876543210", "call LoanPage.searchParty",
        "set LoanPage.partyNameInput Ramesh Kumar", "set LoanPage.partyAddressInput 12 MG Road Pune", "set LoanPage.middleManNameInput Suresh",
        "set LoanPage.loanAmountInput " + amount, "set LoanPage.interestRateInput 12", "set LoanPage.repaymentIntervalDropdown 0", "set LoanPage.BankAccountFrom 0",
        "set LoanPage.calender.year " + due.Year, "set LoanPage.calender.month " + due.Month, "set LoanPage.calender.date " + due.Day, "frames 2");

    // A loan given from the bank (one with no tenure is refused), listed and searched; its details a month on
    // (tenure, interest, repayment due); a repayment into cash and its history; closing it; the loans PDF.
    [Fact]
    public void LoanGivenRepaidClosedAndReported()
    {
        using var app = Business();
        Account(app, "SBI", "50000");
        string sbi = Id(app, "SBI"), loans = S(app) + "/Accounting/Loans/Active";
        LoanForm(app, "5000", DateTime.Today);
        app.Run("call LoanPage.SaveLoanInfo");
        // A due date of today gives no tenure, so nothing is saved under Active.
        Assert.Null(app.Db(loans));
        // The second loan runs 365 days from the first day of last month.
        DateTime given = new DateTime(DateTime.Today.AddMonths(-1).Year, DateTime.Today.AddMonths(-1).Month, 1), due = given.AddDays(365);
        LoanForm(app, "12000", due);
        app.Run("call LoanPage.SaveLoanInfo");
        var (id, loan) = ((JObject)app.Db(loans)).Properties().Select(p => (p.Name, (JObject)p.Value)).Single();
        Assert.Equal((12000.0, "Ramesh Kumar", sbi), ((double)loan["loanAmount"], (string)loan["partyName"], (string)loan["bankAccuntId"]));
        // 50000 - 12000 = 38000 once the loan leaves the bank, and its transaction is dated today.
        Assert.Equal(38000, Balance(app, sbi));
        Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), (string)Transactions(app)[(string)loan["transactionDetails"]["TransactionID"]]["Date"]);
        Assert.Equal("Ramesh Kumar", (string)app.Db(S(app) + "/CustomerData/9876543210/PersonalDetails/Name"));

        // given a month ago (the day it was given, moved back as time would)
        foreach (var (f, v) in new[] { ("loanDay", given.Day), ("loanMonth", given.Month), ("loanYear", given.Year) }) Send("PUT", "records-store.example", $"{loans}/{id}/{f}.json", v);
        app.Run("call LoanShowPage.LoadActiveLoans", "set LoanShowPage.SearchBar mg road", "call LoanShowPage.SearchLoan");
        Assert.Contains("Ramesh Kumar", app.Show("LoanShowPage.LoanTableContentHolder"));
        app.Run("set LoanShowPage.SearchBar Mehta", "call LoanShowPage.SearchLoan");
        Assert.DoesNotContain("Ramesh Kumar", app.Show("LoanShowPage.LoanTableContentHolder"));
        app.Run("set LoanShowPage.SearchBar ", "call LoanShowPage.SearchLoan");
        Click(Component<LoanTableElement>(r => r.LoanId == id));
        int days = (DateTime.Now - given).Days;
        // Interest is 12 percent a year on the elapsed days over 366 in a leap year, while the
        // expected principal uses 365. For 40 days in a normal year that gives interest 157.81 and
        // principal 1315.07, so 1472.88 is due.
        double interest = 12000.0 * days / (DateTime.IsLeapYear(DateTime.Now.Year) ? 366 : 365) * 12 / 100, principal = 12000.0 * days / 365;
        Assert.Equal("365 days", app.Show("LoanShowPage.LoanTenureShow"));
        Assert.Equal(interest.ToString("#,##0.##"), Amount(app, "LoanShowPage.InterestShow"));
        Assert.Equal((principal + interest).ToString("#,##0.##"), Amount(app, "LoanShowPage.RepaymentAmountShow"));
        var first = given.AddMonths(1);
        Assert.StartsWith($"{first.Day}/{first.Month}/{first.Year} ", app.Show("LoanShowPage.NextRepaymentDateShow")); // the first repayment is a month after the loan

        app.Run("call LoanShowPage.OpenRepaymentPage", "set LoanShowPage.PenaltyInput 100", "set LoanShowPage.BankAccountsList Cash",
            "set LoanShowPage.ReceiversNameInput Owner", "frames 1", "call LoanShowPage.SaveRepayment");
        // The repayment is the due amount cut to a whole number plus the 100 penalty: 1472 + 100 =
        // 1572 in that example, all of it into cash.
        double paid = (int)(principal + interest) + 100;
        Assert.Equal(paid, Balance(app, "Cash"));
        var repayment = (JObject)((JObject)app.Db($"{loans}/{id}/repayments")).Properties().Single().Value;
        // principalPaid is what remains after interest and penalty: 1572 - 157.81 - 100 = 1314.19.
        Assert.Equal((paid, 100.0, Math.Round(paid - interest - 100, 2)), ((double)repayment["repaymentAmount"], (double)repayment["Penalty"], Math.Round((double)repayment["principalPaid"], 2)));
        Click(Component<LoanTableElement>(r => r.LoanId == id)); // reopened: the history row's account comes from its saved transaction
        Assert.Contains("Cash", app.Show("LoanShowPage.RepaymentElementHolder"));
        // Afterwards only unpaid principal is due: 1315.07 - 1314.19 = 0.88.
        Assert.Equal((principal - (paid - interest - 100)).ToString("#,##0.##"), Amount(app, "LoanShowPage.RepaymentAmountShow")); // the interest paid is not due again

        app.Run("call LoanShowPage.OpenRepaymentPage", "frames 1", "call LoanShowPage.CloseLoan");
        Assert.True((bool)app.Db($"{loans}/{id}/loanClosed"));
        // Closing the loan marks it closed and also adds a second repayment entry.
        Assert.Equal(2, ((JObject)app.Db($"{loans}/{id}/repayments")).Count);

        app.Run("call LoanShowPage.LoadActiveLoans", "call LoanShowPage.ExportLoanReportPDF");
        string pdf = PdfText(Path.Combine(app.PersistentData, "Downloads", "Loans.pdf"));
        Assert.Contains("Ramesh Kumar", pdf);
        Assert.Contains(paid.ToString("#,##0.##"), pdf);
    }

    // The checks the money pages rest on: an account needs a name, an expense a number before it can be added, and a
    // journal of nothing is refused; none of them writes anything.
    [Fact]
    public void MistakesWriteNothing()
    {
        using var app = Business();
        Account(app, "SBI", "5000");
        // An empty account name is refused with a message, and no account is written.
        Account(app, "", "100");
        Assert.Single(Accounts(app).Properties());
        Assert.Contains("Enter the account name", app.Show("ApplicationManager.ErrorPanel"));

        app.Run("set ExpenseManager.ExpenseTitle Rent", "set ExpenseManager.AmountInput 12a");
        // A non-numeric amount keeps the add button disabled; a valid number enables it.
        Assert.Equal("False", app.Show("ExpenseManager.addButton.interactable"));
        app.Run("set ExpenseManager.AmountInput 120");
        Assert.Equal("True", app.Show("ExpenseManager.addButton.interactable"));

        app.Run("set JournalVoucher.OutSourceType 2", "set JournalVoucher.InSourceType 2", "set JournalVoucher.ReceiverSource Cash", "set JournalVoucher.AmountInput 0",
            "call JournalVoucher.SaveJournalVoucher");
        // The zero journal writes no voucher and no transaction, and leaves the bank balance at
        // 5000.
        Assert.Null(app.Db(S(app) + "/Accounting/Vouchers"));
        Assert.Empty(Transactions(app));
        Assert.Equal(5000, Balance(app, Id(app, "SBI")));
    }
}
