/*
 * Exercises billing end to end. Each test builds a shop with two taxed products and makes bills
 * through the commands a user gives. It then checks the screen with Show, the stored records with
 * Db, or the PDFs written to disk. Helpers compose command lists (Product, Bill) and derive
 * database paths (S, Path, Day, Saved) from values the app itself shows, so paths follow the
 * signed-in user and financial year. Each test owns its App and disposes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

// Area C: bills made, saved, re-opened, printed and found again through the app's own pages.
public class BillingTests
{
    /// <summary>
    /// Customer phone numbers used as keys under CustomerData and, with a 91 prefix, as WhatsApp
    /// recipients.
    /// </summary>
    const string Ramesh = "9876543210", Kaveri = "9845012345";

    // A business with two products (rice at ₹590 incl. 5 %, oil at ₹177 incl. 18 %), rates including tax.
    static App Shop()
    {
        // A new App on each call, signed up with a business; the tests rely on rice being product
        // 0 and oil product 1, in the order added below.
        var app = new App();
        app.SignedInWithBusiness();
        // With rates including tax, 590 and 177 already contain their tax, so a sales bill with
        // one of each totals 767.
        app.Run(Product("Basmati Rice 5kg", 400, 590, 1, "8901234567890").Concat(Product("Sunflower Oil 1L", 120, 177, 3, "8900000000011"))
            .Append("set SettingsPage.applicationSettings.ratePerItemIncludeTax true").ToArray());
        return app;
    }

    /// <summary>
    /// Each product starts with 50 in stock; the purchase prices 400 and 120 give the 520 total
    /// expected on purchase-side bills.
    /// </summary>
    static string[] Product(string name, double buy, double sell, int slab, string barcode) => new[] {
        "set AddProduct.ProductName " + name, $"set AddProduct.PurchasePrice {buy}", $"set AddProduct.RetailSellPrice {sell}",
        $"set AddProduct.GSTDetailsDropDown {slab}", $"set AddProduct.GSTPurchaseDropdown {slab}", "set AddProduct.availablequantity 50",
        "set AddProduct.Barcode " + barcode, "call AddProduct.Add" };

    // A new bill of this kind on its page, for this customer, then the given steps.
    static string[] Bill(string kind, string phone, string name, params string[] steps) => new[] {
        $"call ToolbarUI.OpenPage ToolbarUI.Pages[{(int)Enum.Parse<BillingManager.BillType>(kind)}]", $"call OldInvoicePage.Multi_{kind}.AddBill",
        "set BillingManager.customerMobileNumber " + phone, "call BillingManager.OnEndEdit", "set BillingManager.customerName " + name }.Concat(steps).ToArray();

    /// <summary>
    /// The business root in the database is the user id the app shows plus /SoftwareDetails, and
    /// every other path here hangs off it.
    /// </summary>
    static string S(App app) => app.Show("DatabaseManager.UserId") + "/SoftwareDetails";
    /// <summary>
    /// Day, month and year are joined without padding, the form the tests expect for the
    /// DatewiseBills and DateWiseTransactions keys: 5 March 2025 gives 532025.
    /// </summary>
    static string Day => $"{DateTime.Now.Day}{DateTime.Now.Month}{DateTime.Now.Year}";
    /// <summary>
    /// PurchaseBill, PurchaseOrder and DebitNote go under the Purchase branch; SalesInvoice,
    /// CreditNote, Quotation and DeliveryChallan go under Sales. All of them sit within the
    /// financial year the app shows.
    /// </summary>
    static string Path(App app, string kind, string id) =>
        $"{S(app)}/BillingData/{app.Show("ApplicationManager.financialYear")}/{(kind.StartsWith("Purchase") || kind == "DebitNote" ? "Purchase" : "Sales")}/{kind}/{id}";
    /// <summary>
    /// A missing key and an explicit JSON null both count as absent, so deleted and never-written
    /// records are treated alike.
    /// </summary>
    static bool None(JToken t) => t == null || t.Type == JTokenType.Null;
    /// <summary>
    /// Reads back whichever bill the old-invoice page holds, using that bill's own type and id, so
    /// it follows the last saved or reopened bill.
    /// </summary>
    static JToken Saved(App app) => app.Db(Path(app, app.Show("OldInvoicePage.billData.BillType"), app.Show("OldInvoicePage.billData.billID")));

    // The text a PDF's pages draw (its content streams).
    static string PdfText(string file)
    {
        // Raw page content streams are read, not extracted text, so PDF string literals keep their
        // parentheses and escapes; the tests match forms like (IGST :).
        var reader = new iTextSharp.text.pdf.PdfReader(file);
        // Latin1 maps each byte to one char, so the stream bytes come through unaltered; pages are
        // numbered from 1.
        return string.Concat(Enumerable.Range(1, reader.NumberOfPages).Select(p => Encoding.Latin1.GetString(reader.GetPageContent(p))));
    }

    /// <summary>
    /// Two sales tabs are opened. Opening the first shows only it, and closing it leaves one tab
    /// that becomes active at index 0. A credit-note tab switches the billing type, and a bill
    /// started from the home page closes from its home-page tab.
    /// </summary>
    [Fact]
    public void BillTabsOpenSwitchAndClose()
    {
        using var app = Shop();
        app.Run("call OldInvoicePage.Multi_SalesInvoice.AddBill", "call OldInvoicePage.Multi_SalesInvoice.AddBill",
            "call OldInvoicePage.Multi_SalesInvoice.BillTabs[0].MinimizedBill.openBill");
        Assert.Equal("True", app.Show("OldInvoicePage.Multi_SalesInvoice.BillTabs[0].MinimizedBill.respectiveBill.activeSelf"));
        Assert.Equal("False", app.Show("OldInvoicePage.Multi_SalesInvoice.BillTabs[1].MinimizedBill.respectiveBill.activeSelf"));
        app.Run("call OldInvoicePage.Multi_SalesInvoice.BillTabs[0].MinimizedBill.CloseBill");
        Assert.Equal("1", app.Show("OldInvoicePage.Multi_SalesInvoice.BillTabs.Count"));
        Assert.Equal("True", app.Show("OldInvoicePage.Multi_SalesInvoice.BillTabs[0].MinimizedBill.respectiveBill.activeSelf"));
        app.Run("call ToolbarUI.OpenPage ToolbarUI.Pages[1]", "call OldInvoicePage.Multi_CreditNote.AddBill");
        Assert.Equal("CreditNote", app.Show("BillingManager.billType"));
        app.Run("call HomePage.CreateNewBill", "call HomePage.ActiveBills[0].MinimizedBill.CloseBill");
        Assert.Equal("False", app.Show("HomePage.ActiveBills[0].MinimizedBill.respectiveBill.activeInHierarchy"));
    }

    /// <summary>
    /// Every bill kind is saved with rice, oil and a payment of 100. Then the stored bill, its
    /// date, customer, due and stock indexes, and its accounting transaction are checked.
    /// </summary>
    [Fact]
    public void EachKindSavesWithItsIndexesStockAndPayments()
    {
        using var app = Shop();
        string s = S(app), rice = app.Show("AddProduct.products[0].ProductNumber");
        // The sales side totals 590+177=767, so 767-100 leaves 667 due. The purchase side uses buy
        // prices, 400+120=520, leaving 420. Credit and debit notes carry the matching side with
        // the opposite sign. Quotations, challans and orders carry no due, no rice usage and no
        // linked transaction. stock is the rice usage quantity expected for the bill.
        foreach (var (kind, stock, due, paid) in new[] { ("SalesInvoice", 1, 667, true), ("CreditNote", -1, -667, true), ("Quotation", 0, 0, false),
            ("DeliveryChallan", 0, 0, false), ("PurchaseBill", -1, -420, true), ("PurchaseOrder", 0, 0, false), ("DebitNote", 1, 420, true) })
        {
            // Bill opens the toolbar page whose index is kind's BillType enum value, adds a tab
            // there, types the phone and ends the edit, and only then types the name.
            app.Run(Bill(kind, Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.AddBillFromProductList 1 0",
                "set BillingManager.PaidAmount 100", "call BillingManager.AddTransaction", "call BillingManager.saveBill"));
            string id = app.Show("OldInvoicePage.billData.billID");
            var bill = app.Db(Path(app, kind, id));
            Assert.Equal(kind, (string)bill["BillType"]);
            // Each kind starts its own numbering, so every first bill is number 1 even though
            // seven are saved in one app.
            Assert.Equal("1", (string)bill["invoiceNumber"]);
            Assert.Equal(kind.StartsWith("Purchase") || kind == "DebitNote" ? 520 : 767, (double)bill["TotalAmount"]);
            Assert.Equal(due, (double)bill["netDue"]);
            Assert.Equal(kind, (string)app.Db($"{s}/DatewiseBills/{Day}/{id}"));
            Assert.Equal(kind, (string)app.Db($"{s}/CustomerData/{Ramesh}/Bills/{id}"));
            Assert.Equal(due != 0, !None(app.Db($"{s}/DuePayments/{id}")));
            // Usage entries are keyed by bill id and line index; when there is no entry the
            // expected quantity counts as 0.
            Assert.Equal(stock, (double?)app.Db($"{s}/Products/{rice}/usage/{id}_0/Quantity") ?? 0);
            // Each saved bill carries exactly one transaction id here, even the unpaid kinds; for
            // those the accounting record has no billId, so the lookup yields null.
            string tx = ((JObject)bill["transactionIds"]).Properties().Single().Name;
            Assert.Equal(paid ? id : null, (string)app.Db($"{s}/Accounting/Transactions/{tx}/billId"));
        }
        // After all seven bills, the four paid kinds are expected to leave the Cash account's
        // opening balance at 0.
        Assert.Equal(0, (double)app.Db($"{s}/Accounting/BankAccounts/Cash/AccountDetails/OpeningBalance"));
    }

    /// <summary>
    /// The first saved bill stores the customer. A partial number finds nobody and leaves the name
    /// blank, while the full number brings back the name, GSTIN and address. A name fragment search
    /// then lists the number.
    /// </summary>
    [Fact]
    public void KnownCustomerFillsTheBill()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "set BillingManager.CustomerGSTIN 27AAAPK1234C1Z2", "set BillingManager.billingAddressInput 12 MG Road",
            "set BillingManager.BillingCityInput Pune", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.saveBill"));
        app.Run("set BillingManager.customerMobileNumber 98", "call BillingManager.OnEndEdit");
        Assert.Equal("", app.Show("BillingManager.customerName"));
        app.Run("set BillingManager.customerMobileNumber " + Ramesh, "call BillingManager.OnEndEdit");
        Assert.Equal("Ramesh Kumar", app.Show("BillingManager.customerName"));
        Assert.Equal("27AAAPK1234C1Z2", app.Show("BillingManager.CustomerGSTIN"));
        Assert.Equal("12 MG Road", app.Show("BillingManager.billingAddressInput"));
        Assert.Equal("Pune", app.Show("BillingManager.BillingCityInput"));
        app.Run("set BillingManager.customerName Ram", "call BillingManager.SearchCustomer");
        Assert.Contains(Ramesh, app.Show("BillingManager.SearchCustomerContentHolder"));
    }

    /// <summary>
    /// Tea is added with one batch priced above its own sell price, and the product list is
    /// reloaded from the stored Products.json. A search then picks the product and its batch.
    /// </summary>
    [Fact]
    public void SearchAProductAndPickItsBatch()
    {
        using var app = Shop();
        app.Run("set AddProduct.ProductName Assam Tea", "set AddProduct.PurchasePrice 1000", "set AddProduct.RetailSellPrice 1440", "set AddProduct.GSTDetailsDropDown 1",
            "set AddProduct.enableBatchingToggle true", "set AddProduct.batchNameInput TEA-JAN", "set AddProduct.batchPriceInput 1500", "set AddProduct.batchQuantityInput 5",
            "call AddProduct.addBatch", "call AddProduct.Add", "set AddProduct.enableBatchingToggle false",
            $"call DatabaseManager.ReadProductData \"{S(app)}/Products.json\"");
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "set ProductSearchPage.SearchBox tea", "call ProductSearchPage.onSearch"));
        string found = app.Show("ProductSearchPage.BillingContentHolder");
        Assert.Contains("Assam Tea", found);
        // The search on tea is expected to match Assam Tea whatever the case and to leave out the
        // rice.
        Assert.DoesNotContain("Basmati", found);
        app.Run("call ProductSearchPage.BillingContentHolder[2].ProductElement.selectProduct");
        Assert.Contains("TEA-JAN", app.Show("ProductSearchPage.BillingContentHolder[2].ProductElement.batchesHolder"));
        app.Run("call ProductSearchPage.BillingContentHolder[2].ProductElement.batchesHolder[1].BatchElementUI_Billing.selectBatch");
        // The line takes the batch price of 1500, not the product's 1440, shown with a thousands
        // separator.
        Assert.Equal("1,500", app.Show("BillingManager.billItems[0].price"));
        Assert.Contains(app.Show("BillingManager.billItems[0].batchId"), app.Show("AddProduct.products[2].batches"));
        // Picking a batch clears the search box.
        Assert.Equal("", app.Show("ProductSearchPage.SearchBox"));
    }

    /// <summary>
    /// One bill is built from a barcode scanned twice, a taxed custom service, a final discount and
    /// a product sold in a converted unit. A line is then deleted and the stored amounts are
    /// checked.
    /// </summary>
    [Fact]
    public void LinesByBarcodeCustomServiceDiscountUnitAndDelete()
    {
        using var app = Shop();
        // Tea gets a conversion value of 12 to a second unit, so one base unit at 1440 is 120 per
        // converted unit.
        app.Run("set AddProduct.ProductName Assam Tea", "set AddProduct.PurchasePrice 1000", "set AddProduct.RetailSellPrice 1440", "set AddProduct.GSTDetailsDropDown 1",
            "set AddProduct.quantitytype 1", "call AddProduct.AddConversion", "set AddProduct.ConversionGameobjects[0].ConversionData.SecondQuantityUnit 0",
            "set AddProduct.ConversionGameobjects[0].ConversionData.ConversionValue 12", "call AddProduct.Add");
        // The same barcode scanned twice raises rice's quantity to 2 on one line rather than
        // adding a second line.
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "set BillingManager.barcodeInput 8901234567890", "frames 2", "set BillingManager.barcodeInput 8901234567890", "frames 2",
            "set BillingManager.customServiceName Delivery", "set BillingManager.customePurchasePrice 0", "set BillingManager.customServicePricing 118",
            "set BillingManager.CustomGSTRate 3", "call BillingManager.AddCustomService", "frames 2"));
        Assert.Equal("2", app.Show("BillingManager.billItems[0].Quantity"));
        // 2 × 590 for rice + 118 for the service = 1298.
        Assert.Equal("1298", app.Show("BillingManager.grandTotal"));
        app.Run("set BillingManager.finalDiscountPercentInput 10", "call BillingManager.addFinalDiscountPercentage", "frames 2");
        // 10 % off every line: 1298 × 0.9 = 1168.2.
        Assert.Equal("1168.2", app.Show("BillingManager.grandTotal"));
        app.Run("call BillingManager.AddBillFromProductList 2 0", "set BillingManager.billItems[2].QuantityUnitDropdown 0", "call BillingManager.billItems[2].UpdateQuantityUnit",
            "set BillingManager.billItems[2].Quantity 6", "frames 2");
        // 6 in the converted unit at 120 each = 720.
        Assert.Equal("720", app.Show("BillingManager.billItems[2].Total"));
        app.Run("call BillingManager.billItems[0].DeleteItem", "frames 2", "call BillingManager.saveBill");
        // Rice, 1180 or 1062 after the discount, is deleted. 1168.2 - 1062 + 720 = 826.2, since
        // the tea line was added after the discount and keeps its full 720. The remaining lines
        // are 0, the service, and 1, the tea.
        var lines = (JArray)Saved(app)["billItems"];
        Assert.Equal(826.2, (double)Saved(app)["TotalAmount"]);
        Assert.True((bool)lines[0]["customSerivce"]);
        // The service's share of the discount is 10 % of 118 = 11.8.
        Assert.Equal(11.8, (double)lines[0]["discountedAmount"], 2);
        // 6 converted units are recorded as 6 / 12 = 0.5 base units used.
        Assert.Equal(0.5, (double)lines[1]["ActualQuantityUsed"]);
        Assert.Equal(120, (double)lines[1]["price"]);
    }

    /// <summary>
    /// A 10 % final discount gives 767 × 0.9 = 690.3 on a sales bill and, at buy prices, 520 × 0.9
    /// = 468 on a purchase bill.
    /// </summary>
    [Theory]
    [InlineData("SalesInvoice", 690.3)]
    [InlineData("PurchaseBill", 468)]
    public void FinalDiscountIsAShareOfEachLinesPrice(string kind, double total)
    {
        using var app = Shop();
        app.Run(Bill(kind, Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.AddBillFromProductList 1 0",
            "set BillingManager.finalDiscountPercentInput 10", "call BillingManager.addFinalDiscountPercentage", "frames 2"));
        // The expected total is formatted with the invariant culture, so a decimal point and not a
        // comma is compared.
        Assert.Equal(total.ToString(System.Globalization.CultureInfo.InvariantCulture), app.Show("BillingManager.grandTotal"));
    }

    /// <summary>
    /// A bank account is opened with 10000, and a non-numeric payment leaves the add button
    /// disabled. Then 300 by payment type 0 and 200 by type 1 are added, and the 200 is removed.
    /// </summary>
    [Fact]
    public void PaymentsByBankAndCashOneRemoved()
    {
        using var app = Shop();
        app.Run("set BankingPage.AccountNameInput HDFC Current", "set BankingPage.OpeningBalanceInput 10000", "call BankingPage.SaveAccount");
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "set BillingManager.PaidAmount abc", "frames 1"));
        Assert.Equal("False", app.Show("BillingManager.addTransactionButton.interactable"));
        app.Run("set BillingManager.PaymentType 0", "set BillingManager.PaidAmount 300", "call BillingManager.AddTransaction",
            "set BillingManager.PaymentType 1", "set BillingManager.PaidAmount 200", "call BillingManager.AddTransaction", "frames 2");
        // 590 - 300 - 200 = 90 due; removing the second payment leaves 590 - 300 = 290.
        Assert.Equal("90", app.Show("BillingManager.AmountDue"));
        app.Run("call BillingManager.transactionDetails[1].RemoveItem", "frames 2");
        Assert.Equal("290", app.Show("BillingManager.AmountDue"));
        var due = DateTime.Now.AddDays(15);
        app.Run($"call BillingManager.DueDateInput.calender.SelectDate {due.Day} {due.Month} {due.Year}", "set BillingManager.GuarantorNameInput Suresh Kumar", "call BillingManager.saveBill");
        var bill = Saved(app);
        // Single holds because the removed payment leaves no transaction id on the bill.
        string s = S(app), account = app.Show("BankingPage.accounts[0].AccountDetails.accountID"), tx = ((JObject)bill["transactionIds"]).Properties().Single().Name;
        Assert.Equal(290, (double)bill["netDue"]);
        Assert.Equal($"{due.Day}/{due.Month}/{due.Year}", $"{bill["dueDay"]}/{bill["dueMonth"]}/{bill["dueYear"]}");
        Assert.Equal("Suresh Kumar", (string)bill["GuarantorName"]);
        // The remaining 300 by type 0 lands on the new account: 10000 + 300 = 10300.
        Assert.Equal(10300, (double)app.Db($"{s}/Accounting/BankAccounts/{account}/AccountDetails/OpeningBalance"));
        Assert.Equal((string)bill["billID"], (string)app.Db($"{s}/Accounting/Transactions/{tx}/billId"));
        // Under today's key, each transaction id maps to the account it was paid into.
        Assert.Equal(account, (string)app.Db($"{s}/Accounting/DateWiseTransactions/{Day}/{tx}"));
    }

    /// <summary>
    /// A ledger balance of 1000 written straight to the database is offered on the next bill and
    /// pays it in full. Without reverse charge the bill takes 590, leaving 410. With it the test
    /// expects 590 / 1.05 = 561.9, leaving 438.1.
    /// </summary>
    [Theory]
    [InlineData(false, 590, 410)]
    [InlineData(true, 561.9, 438.1)]
    public void AdvanceLedgerPaysTheBill(bool reverseCharge, double covered, double left)
    {
        using var app = Shop();
        // This first bill is saved before the ledger amount exists.
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.saveBill"));
        using var http = new HttpClient();   // an advance of ₹1000 received earlier (the dues pages record it on the customer)
        // The PUT goes to the app's own server at its base URL and writes 1000 as the customer's
        // LedgerAmount.
        var put = new HttpRequestMessage(HttpMethod.Put, $"{Player.Scene.Server.BaseUrl}/{S(app)}/CustomerData/{Ramesh}/PersonalDetails/LedgerAmount.json") { Content = new StringContent("1000") };
        put.Headers.Add("X-Forwarded-Host", "records-store.example");
        http.Send(put).EnsureSuccessStatusCode();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", $"set BillingManager.ApplyReverseChargeToggle {reverseCharge}", "frames 2"));
        Assert.Equal("True", app.Show("BillingManager.advanceAmountPrompt.activeSelf"));
        app.Run("set BillingManager.useAdvanceAmountToggle true", "frames 2");
        // The advance covers the whole bill, so nothing stays due.
        Assert.Equal("0", app.Show("BillingManager.AmountDue"));
        app.Run("call BillingManager.saveBill");
        Assert.Equal(0, (double)Saved(app)["netDue"]);
        Assert.Equal(left, (double)app.Db($"{S(app)}/CustomerData/{Ramesh}/PersonalDetails/LedgerAmount"), 2);
        // This only checks that each data row's two amounts add up to 1000.
        Assert.Equal(covered, 1000 - left, 2);
    }

    /// <summary>
    /// A credit note for Ramesh lists his earlier invoice, and picking it copies both lines. The
    /// typed original number 123 gives way to the invoice's own number 1. With oil removed, the
    /// note holds rice only.
    /// </summary>
    [Fact]
    public void CreditNoteAgainstTheOriginalInvoice()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.AddBillFromProductList 1 0", "call BillingManager.saveBill"));
        string invoice = app.Show("OldInvoicePage.billData.billID");
        app.Run(Bill("CreditNote", Ramesh, "Ramesh Kumar"));
        Assert.Contains(invoice, app.Show("BillingManager.oldBillsHolder"));
        app.Run("call BillingManager.oldBillsHolder[0].BillElementBillingPage.OnClick");
        Assert.Equal("2", app.Show("BillingManager.billItems.Count"));
        app.Run("set BillingManager.OriginalInvoiceNumber 123", "call BillingManager.OnInvoiceNumberChanged");
        Assert.Equal("1", app.Show("BillingManager.originalInvoiceNumber"));
        app.Run("call BillingManager.billItems[1].DeleteItem", "frames 2", "call BillingManager.saveBill");
        var note = Saved(app);
        Assert.Equal("CreditNote", (string)note["BillType"]);
        Assert.Equal("1", (string)note["originalInvoiceNumber"]);
        // Rice alone is 590 charged and 400 spent at its purchase price.
        Assert.Equal(590, (double)note["TotalAmount"]);
        Assert.Equal(400, (double)note["spending"]);
    }

    /// <summary>
    /// Editing a saved invoice loads its lines and its 500 payment as an old transaction. Resaving
    /// with rice at quantity 3 updates the same bill, its stock usage and the product in memory.
    /// </summary>
    [Fact]
    public void ReopenAndResaveAnInvoice()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.AddBillFromProductList 1 0",
            "set BillingManager.PaidAmount 500", "call BillingManager.AddTransaction", "call BillingManager.saveBill"));
        string id = app.Show("OldInvoicePage.billData.billID"), s = S(app), rice = app.Show("AddProduct.products[0].ProductNumber");
        app.Run("call OldInvoicePage.EditInvoice");
        Assert.Equal("True", app.Show("BillingManager.oldBill"));
        Assert.Equal("2", app.Show("BillingManager.billItems.Count"));
        Assert.Equal("500", app.Show("BillingManager.OldTransactionDetails[0].amount"));
        app.Run("set BillingManager.billItems[0].Quantity 3", "frames 2", "call BillingManager.saveBill");
        var bill = app.Db(Path(app, "SalesInvoice", id));
        Assert.Equal("1", (string)bill["invoiceNumber"]);
        // 3 × 590 + 177 = 1947; net revenue subtracts the purchase cost 3 × 400 + 120, giving 627.
        Assert.Equal(1947, (double)bill["TotalAmount"]);
        Assert.Equal(1947 - 3 * 400 - 120, (double)bill["netRevenue"]);
        Assert.Equal(3, (double)app.Db($"{s}/Products/{rice}/usage/{id}_0/Quantity"));
        Assert.Equal(3, (double)JObject.Parse(app.Show("AddProduct.products[0].usage"))[id + "_0"]["Quantity"]);
        // The date index still holds one bill after the resave.
        Assert.Single((JObject)app.Db($"{s}/DatewiseBills/{Day}"));
    }

    /// <summary>
    /// The bill's date is set three days back and its due date five days after that, with no
    /// customer phone. Both must survive an edit that adds oil.
    /// </summary>
    [Fact]
    public void ReopenedBillWithoutPhoneKeepsItsDates()
    {
        using var app = Shop();
        DateTime day = DateTime.Now.AddDays(-3), due = day.AddDays(5);
        app.Run("call OldInvoicePage.Multi_SalesInvoice.AddBill", $"call BillingManager.calender.SelectDate {day.Day} {day.Month} {day.Year}",
            $"call BillingManager.DueDateInput.calender.SelectDate {due.Day} {due.Month} {due.Year}", "frames 2",  // the bill's date and its due date picked apart
            "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.saveBill");
        // Date is stored zero-padded as dd/MM/yyyy and the due parts as plain numbers, for example
        // 07/03/2025 due 12/3/2025.
        string dates = $"{day:dd/MM/yyyy} due {due.Day}/{due.Month}/{due.Year}";
        string Dates() => $"{Saved(app)["Date"]} due {Saved(app)["dueDay"]}/{Saved(app)["dueMonth"]}/{Saved(app)["dueYear"]}";
        Assert.Equal(dates, Dates());
        app.Run("call OldInvoicePage.EditInvoice", "call BillingManager.AddBillFromProductList 1 0", "call BillingManager.saveBill");
        Assert.Equal(dates, Dates());
        Assert.Equal(767, (double)Saved(app)["TotalAmount"]);
        // The date index uses the bill's own date, not today, in the unpadded Day form.
        Assert.Equal("SalesInvoice", (string)app.Db($"{S(app)}/DatewiseBills/{day.Day}{day.Month}{day.Year}/{app.Show("OldInvoicePage.billData.billID")}"));
    }

    /// <summary>
    /// After saving, the old-invoice page is open with its PDF on disk. It lists the payment with
    /// the customer's name and shows the e-way bill button.
    /// </summary>
    [Fact]
    public void OldInvoicePageShowsTheBillItsPdfAndPayments()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "set BillingManager.PaidAmount 500",
            "call BillingManager.AddTransaction", "call BillingManager.saveBill"));
        Assert.Equal("True", app.Show("OldInvoicePage.InvoicePage.activeSelf"));
        Assert.True(File.Exists(app.Show("OldInvoicePage.pdfPath")));
        string payments = app.Show("OldInvoicePage.TransactionHolder");
        Assert.Contains("Ramesh Kumar", payments);
        Assert.Contains("500", payments);
        Assert.Equal("True", app.Show("OldInvoicePage.GenerateEwaybillButton.activeSelf"));
    }

    /// <summary>
    /// Deleting an invoice removes the bill and each index this save wrote: date, due, the
    /// customer's bill and due lists, and the rice usage. The page then closes.
    /// </summary>
    [Fact]
    public void DeleteAnInvoiceAndItsIndexes()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.saveBill"));
        string id = app.Show("OldInvoicePage.billData.billID"), s = S(app), rice = app.Show("AddProduct.products[0].ProductNumber");
        Assert.NotNull(Saved(app));
        // The deletion goes through only once the confirmation button's click handler is invoked.
        app.Run("call OldInvoicePage.DeleteInvoice", "call ApplicationManager.ConfirmationButton.onClick.Invoke");
        foreach (var p in new[] { Path(app, "SalesInvoice", id), $"{s}/DatewiseBills/{Day}/{id}", $"{s}/DuePayments/{id}", $"{s}/CustomerData/{Ramesh}/Bills/{id}",
            $"{s}/CustomerData/{Ramesh}/DueBills/{id}", $"{s}/Products/{rice}/usage/{id}_0" })
            Assert.True(None(app.Db(p)), p);
        Assert.Equal("False", app.Show("OldInvoicePage.InvoicePage.activeSelf"));
    }

    /// <summary>
    /// A bank account number, a UPI id and payment info are set up. A bill to a Karnataka customer
    /// is then printed in the default style and saved again in style 1, and both PDFs are read.
    /// </summary>
    [Fact]
    public void PrintByStyleStylishAndTallyWithUpiQr()
    {
        using var app = Shop();
        app.Run("set BankingPage.AccountNameInput HDFC Current", "set BankingPage.AccountNumberInput 50200012345678", "set BankingPage.OpeningBalanceInput 0",
            "call BankingPage.SaveAccount", "set SettingsPage.businessDetails.UPIId sharma@hdfcbank", "set SettingsPage.invoiceSettings.ShowPaymentInfo true");
        app.Run(Bill("SalesInvoice", Kaveri, "Kaveri Stores", "set BillingManager.billingAddressInput 8 Brigade Road", "set BillingManager.BillingStateDropdown Karnataka, Code:29",
            "set BillingManager.ShippingSameAsBillingToggle true", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.AddBillFromProductList 1 0", "frames 2",
            "call BillingManager.printBill"));
        // printBill is expected to write PersistentData/Bills/<billId>.pdf.
        string pdf = System.IO.Path.Combine(app.PersistentData, "Bills", app.Show("BillingManager.billId") + ".pdf");
        string stylish = PdfText(pdf);
        Assert.Contains("(IGST :)", stylish);
        Assert.Contains("(Brigade)", stylish);
        // 767 written out in words.
        Assert.Contains("(Seven Hundred and Sixty Seven Rupees)", stylish);
        app.Run("set SettingsPage.invoiceSettings.BillStyle 1", "call BillingManager.saveBill");
        string tally = PdfText(app.Show("OldInvoicePage.pdfPath"));
        // Parentheses inside a PDF string literal are escaped with a backslash, hence the
        // backslashes around Ship to.
        Assert.Contains("(Cosignee \\(Ship to\\))", tally);
        Assert.Contains("(@5%)", tally);
        // The 5 % rate appears whole, not as two 2.5 % halves.
        Assert.DoesNotContain("(@2.5%)", tally);
        Assert.Contains("(sharma@hdfcbank)", tally);
        // The label is removed so that the account number is matched as a literal of its own even
        // when it shares one with the label.
        Assert.Contains("(50200012345678)", tally.Replace("Account No : ", ""));
        // Spaces are stripped so /Subtype /Image matches however the dictionary is spaced.
        Assert.Contains("/Subtype/Image", Encoding.Latin1.GetString(File.ReadAllBytes(app.Show("OldInvoicePage.pdfPath"))).Replace(" ", ""));
    }

    /// <summary>
    /// Rates are treated as excluding tax, with a 10 % discount and the code-built style, and the
    /// PDF must be A5. 590 × 1.05 = 619.5 and 177 × 1.18 = 208.86 add to 828.36; 10 % of that is
    /// 82.84, leaving 745.52.
    /// </summary>
    [Fact]
    public void CustomStylePdfThroughCode()
    {
        using var app = Shop();
        app.Run("set SettingsPage.applicationSettings.ratePerItemIncludeTax false");  // rates before tax: ₹619.50 and ₹208.86 with it
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.AddBillFromProductList 1 0",
            "set BillingManager.finalDiscountPercentInput 10", "call BillingManager.addFinalDiscountPercentage", "frames 2",
            "set SettingsPage.invoiceSettings.BillStyle 993069", "call BillingManager.printBill"));
        string pdf = System.IO.Path.Combine(app.PersistentData, "Bills", app.Show("BillingManager.billId") + ".pdf"), text = PdfText(pdf);
        Assert.Equal(iTextSharp.text.PageSize.A5.Width, new iTextSharp.text.pdf.PdfReader(pdf).GetPageSize(1).Width);
        Assert.All(new[] { "(Ramesh)", "(Basmati)", "(Sunflower)" }, word => Assert.Contains(word, text));
        Assert.All(new[] { "828.36", "82.84", "745.52" }, amount => Assert.Contains(amount + ")", text));  // before the discount, the discount, the total
        // After the discount, rice is 531 + 26.55 tax (5 %) = 557.55 and oil is 159.3 + 28.67 tax
        // (18 %) = 187.97; together they make 745.52.
        Assert.All(new[] { "557.55", "26.55", "187.97", "28.67" }, amount => Assert.Contains(amount + ")", text));  // each line's rate and tax, the tax added
        Assert.Contains("/Subtype/Image", Encoding.Latin1.GetString(File.ReadAllBytes(pdf)).Replace(" ", ""));  // the art's blank placeholders
    }

    /// <summary>
    /// The saved PDF is downloaded to a chosen path and opened in the viewer. It is printed twice
    /// through the printer dialog, and the job log under the printing folder is checked.
    /// </summary>
    [Fact]
    public void ViewDownloadAndPrintAPdf()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.saveBill"));
        string copy = System.IO.Path.Combine(app.PersistentData, "copy.pdf");
        app.Run("set FileBrowser.nextPath " + copy, "call OldInvoicePage.downloadPDF", "call PDFViewer.OpenPDF " + copy);
        // The download is a byte-for-byte copy of the stored PDF.
        Assert.Equal(File.ReadAllBytes(app.Show("OldInvoicePage.pdfPath")), File.ReadAllBytes(copy));
        Assert.Equal("True", app.Show("PDFViewer.PDFViewerPage.activeSelf"));
        Assert.Contains("Office_Printer", app.Show("PdfPrinting.printers"));
        app.Run("call PDFViewer.PrintPDF");
        Assert.Equal("True", app.Show("PdfPrinting.PrintingDialoue.activeSelf"));
        // A one-page bill gives one page preview.
        Assert.Equal("1", app.Show("PdfPrinting.pagesHolder.childCount"));
        app.Run("set PdfPrinting.PrinterListDropdown Office_Printer", "set PdfPrinting.noOfCopiesInput 2", "set PdfPrinting.PaperSizeDropdown A5",
            "call PdfPrinting.changeOrientation false", "set PdfPrinting.colorDropdown Monochrome", "frames 1", "call PdfPrinting.printPdf");
        string printed = System.IO.Path.Combine(UnityEngine.Application.dataPath, "PrintingManager", "Printed");
        // One job line holds the printer, the copy count and paper, the orientation, fit and
        // colour options, the source file name and the spooled file; changeOrientation false is
        // expected to print landscape.
        Assert.Equal("Office_Printer|2x,paper=A5,landscape,fit,monochrome|copy.pdf|job0.pdf", File.ReadAllLines(System.IO.Path.Combine(printed, "jobs.txt")).Single());
        // The spooled job0.pdf matches the downloaded file byte for byte.
        Assert.Equal(File.ReadAllBytes(copy), File.ReadAllBytes(System.IO.Path.Combine(printed, "job0.pdf")));
        Assert.Equal("False", app.Show("PdfPrinting.PrintingDialoue.activeSelf"));
        app.Run("call PDFViewer.PrintPDF", "set PdfPrinting.PrinterListDropdown Label_Printer", "call PdfPrinting.changeOrientation true", "call PdfPrinting.printPdf");
        Assert.StartsWith("Label_Printer|", File.ReadAllLines(System.IO.Path.Combine(printed, "jobs.txt"))[1]);  // the printer chosen, not the saved default
    }

    /// <summary>
    /// A sales invoice and a quotation are saved. The history is filtered by period, by
    /// case-insensitive search and by bill type, and a row is opened. The dashboard's recent list
    /// must then hold both customers.
    /// </summary>
    [Fact]
    public void BillHistoryAndDashboardRecentBills()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.saveBill"));
        app.Run(Bill("Quotation", Kaveri, "Kaveri Stores", "call BillingManager.AddBillFromProductList 1 0", "call BillingManager.saveBill"));
        app.Run("set BillHistoryPanel.TimePeriodDropdown 0", "call BillHistoryPanel.OnValueChanged");
        Assert.Equal("2", app.Show("BillHistoryPanel.tableContentHolder.childCount"));
        app.Run("set BillHistoryPanel.SearchBar kaveri", "call BillHistoryPanel.OnSearch");
        string rows = app.Show("BillHistoryPanel.tableContentHolder");
        Assert.Contains("Kaveri Stores", rows);
        Assert.DoesNotContain("Ramesh", rows);
        app.Run("set BillHistoryPanel.SearchBar", "set BillHistoryPanel.Filter SalesInvoice", "call BillHistoryPanel.OnSearch");
        Assert.DoesNotContain("Quotation", app.Show("BillHistoryPanel.tableContentHolder"));
        app.Run("set BillHistoryPanel.TimePeriodDropdown 3", "call BillHistoryPanel.OnSearch", "call BillHistoryPanel.OnValueChanged");
        Assert.Equal("2", app.Show("BillHistoryPanel.tableContentHolder.childCount"));
        app.Run("call BillHistoryPanel.tableContentHolder[0].RecentTransactionsTableElement.GetEwayBill");  // a bill with no e-way bill keeps its row
        Assert.Equal("2", app.Show("BillHistoryPanel.tableContentHolder.childCount"));
        // Row 0 is the quotation for Kaveri, the second bill saved.
        app.Run("call BillHistoryPanel.tableContentHolder[0].RecentTransactionsTableElement.openBill");
        Assert.Equal("Kaveri Stores", app.Show("OldInvoicePage.billData.customerDetails.Name"));
        app.Run("set DashboardUI.transactionFilterDropdown 2", "call DashboardUI.LoadRecentTransactions");
        rows = app.Show("DashboardUI.tableContentHolder");
        Assert.Contains("Kaveri Stores", rows);
        Assert.Contains("Ramesh Kumar", rows);
    }

    /// <summary>
    /// The day, month and year selectors take indexes counted from 0, with years counted from 2023.
    /// Only the sales invoice is listed for today.
    /// </summary>
    [Fact]
    public void SalesInvoicesOfADate()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.saveBill"));
        string id = app.Show("OldInvoicePage.billData.billID");
        app.Run(Bill("Quotation", Kaveri, "Kaveri Stores", "call BillingManager.AddBillFromProductList 1 0", "call BillingManager.saveBill"));
        app.Run($"set BillSearchPage.daySelect {DateTime.Now.Day - 1}", $"set BillSearchPage.monthSelect {DateTime.Now.Month - 1}",
            $"set BillSearchPage.yearSelect {DateTime.Now.Year - 2023}", "frames 1", "call BillSearchPage.loadBillsOnDate");
        string found = app.Show("BillSearchPage.billElementsHolder");
        Assert.Contains(id, found);
        Assert.Contains("590", found);
        Assert.Equal("1", app.Show("BillSearchPage.billElementsHolder.childCount"));
        // A search that matches nothing leaves the invoice out of the list.
        app.Run("set BillSearchPage.searchBar nothing-like-it", "call BillSearchPage.SearchBills");
        Assert.DoesNotContain(id, app.Show("BillSearchPage.billElementsHolder"));
    }

    /// <summary>
    /// Sending on WhatsApp from the billing page also saves the bill. Sending again from the
    /// old-invoice page must leave two outbox messages to 91 plus the number, each carrying the
    /// bill's PDF file name.
    /// </summary>
    [Fact]
    public void SendABillOnWhatsApp()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Kaveri, "Kaveri Stores", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.SendBillOverWhatsapp"));
        Assert.NotNull(Saved(app));
        app.Run("call OldInvoicePage.sendInvoiceOverWhatsapp");
        using var http = new HttpClient();
        var get = new HttpRequestMessage(HttpMethod.Get, Player.Scene.Server.BaseUrl + "/outbox");
        get.Headers.Add("X-Forwarded-Host", "whatsapp-api.example");
        var outbox = JArray.Parse(http.Send(get).Content.ReadAsStringAsync().Result);
        Assert.Equal(2, outbox.Count(m => (string)m["to"] == "91" + Kaveri && (string)m["file"] == app.Show("OldInvoicePage.billData.billID") + ".pdf"));
    }

    /// <summary>
    /// Saving an empty bill logs a failure that mentions no items. No date index is written, and
    /// the billing page stays open.
    /// </summary>
    [Fact]
    public void SavingABillWithNoLinesIsRefusedAndTheTabStays()
    {
        using var app = Shop();
        app.Run(Bill("SalesInvoice", Ramesh, "Ramesh Kumar", "call BillingManager.saveBill"));
        Assert.Contains(app.Log, l => l.StartsWith("Failed to save bill") && l.Contains("no items"));
        Assert.True(None(app.Db(S(app) + "/DatewiseBills")));
        Assert.Equal("True", app.Show("BillingManager.gameObject.activeInHierarchy"));
    }
}
