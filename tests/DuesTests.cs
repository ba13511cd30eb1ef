/*
 * Tests customers and dues by driving the App with text commands ("set X value", "call X.Method"),
 * then checking both what the screens show and what landed in the database. Each test builds a
 * signed-in business with the add-bill panel open and saves bills through BillingManager exactly
 * as a user would. It then works the customer list, customer page, dues pages and reminder
 * sending. Database paths are built from the signed-in user id, so helpers read it back from the
 * live app rather than fixing it. Sent reminder messages are read back from the server's outbox.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

// D. Customers and dues: bills saved through the app's own BillingManager, then the customers pages.
public class DuesTests
{
    /// <summary>
    /// Three customer mobile numbers, each ten digits, shared by all tests.
    /// </summary>
    const string Ravi = "9876543210", Sita = "9123456780", Gupta = "9988776655";

    /// <summary>
    /// Opening the add-bill panel here brings BillingManager up before SaveBill sets its fields.
    /// The caller owns the returned app and disposes it.
    /// </summary>
    static App Business()
    {
        var app = new App();
        app.SignedInWithBusiness();
        app.Run("call MultipleBillingPanel.AddBill");
        return app;
    }

    /// <summary>A bill of one custom line, dated (and so due) <paramref name="days"/> from today, saved as a user does. Dates stay within a
    /// few days of today: a bill is saved under the current financial year but read under its own (billing, see notes).</summary>
    static string SaveBill(App app, string phone, string name, int amount, int days = 0, string type = "SalesInvoice")
    {
        // The bill date and the due date are set to the same day, which is why the offset moves
        // both.
        var d = DateTime.Today.AddDays(days);
        // monthSelect takes a zero-based month, hence Month - 1, and it is set before SelectDate
        // so the calendar shows that month when the day is chosen. Amount is used as both sale
        // price and purchase price of the single custom line.
        app.Run($"set BillingManager.calender.monthSelect {d.Month - 1}", $"call BillingManager.calender.SelectDate {d.Day} {d.Month} {d.Year}",
            $"call BillingManager.DueDateInput.calender.SelectDate {d.Day} {d.Month} {d.Year}",
            $"set BillingManager.billType {type}",
            $"set BillingManager.customerMobileNumber {phone}", $"set BillingManager.customerName {name}", "set BillingManager.customServiceName Service",
            $"set BillingManager.customServicePricing {amount}", $"set BillingManager.customePurchasePrice {amount}",
            "call BillingManager.AddCustomService", "call BillingManager.saveBill");
        // The customer's Bills node maps bill id to bill type. The last key whose value is this
        // type is taken as the id of the bill just saved.
        return ((JObject)app.Db(Customer(app, phone) + "/Bills")).Properties().Last(p => (string)p.Value == type).Name;
    }

    /// <summary>
    /// Root of all business data for the signed-in user. The user id is read from the running app.
    /// </summary>
    static string Soft(App app) => app.Show("DatabaseManager.UserId") + "/SoftwareDetails";
    static string Customer(App app, string phone) => Soft(app) + "/CustomerData/" + phone;
    /// <summary>
    /// Bill data is filed by financial year, which starts in April. The year and month come from
    /// the first six characters of the id. For year Y with month 03, the year becomes Y-1 and the
    /// folder is "(Y-1)-" plus the last two digits of Y. From month 04 on, the year stays Y. The
    /// second part is always two digits, zero-padded, so it wraps to 00 at a century. Purchase
    /// bills sit under Purchase and every other type under Sales.
    /// </summary>
    static JToken Bill(App app, string id, string type)
    {
        int year = int.Parse(id[..4]) - (int.Parse(id.Substring(4, 2)) < 4 ? 1 : 0);
        return app.Db($"{Soft(app)}/BillingData/{year}-{(year + 1) % 100:00}/{(type == "PurchaseBill" ? "Purchase" : "Sales")}/{type}/{id}");
    }

    /// <summary>
    /// Fetches every message the server has recorded as sent, not only new ones, so later checks
    /// skip the earlier entries. The forwarded host header picks the messaging service on the test
    /// server. The call is synchronous: Send, then .Result.
    /// </summary>
    static JArray Outbox(App app)
    {
        using var http = new HttpClient();
        var request = new HttpRequestMessage(HttpMethod.Get, Player.Scene.Server.BaseUrl + "/outbox");
        request.Headers.Add("X-Forwarded-Host", "whatsapp-api.example");
        return JArray.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void CustomerListSearchAndCustomersWithDues()
    {
        using var app = Business();
        SaveBill(app, Ravi, "Ravi Kumar", 1000);
        SaveBill(app, Sita, "Sita Devi", 700);
        // This third customer is added from the customers page without a bill, so it has no dues.
        // That makes it the control case for the due filter below.
        app.Run("set CustomerPageManager.CustomerNameInput Mohan Lal", "set CustomerPageManager.CustomerPhoneInput 9000000001", "call CustomerPageManager.AddCustomer",
            "call DatabaseManager.ReadCustomerData");
        // Dues are shown with thousands separators: 1000 becomes "1,000".
        string all = app.Show("CustomerSearchPage.childholder");
        Assert.Contains("Ravi Kumar\n  9876543210\n  Dues:1,000", all);
        Assert.Contains("Sita Devi\n  9123456780\n  Dues:700", all);
        Assert.Contains("Mohan Lal", all);

        // A lower-case name fragment still finds the customer. The exact match shows that only one
        // child remains under the list.
        app.Run("set CustomerSearchPage.SearchText sita", "call DatabaseManager.SearchCustomerBillsFunction");
        Assert.Equal("active\n  Sita Devi\n  9123456780\n  Dues:700", app.Show("CustomerSearchPage.childholder"));
        // A fragment of the first number matches only that customer.
        app.Run("set CustomerSearchPage.SearchText 98765", "call DatabaseManager.SearchCustomerBillsFunction");
        Assert.DoesNotContain("Sita", app.Show("CustomerSearchPage.childholder"));

        // Clearing the search restores the list. The toggle then keeps only customers that still
        // owe something.
        app.Run("set CustomerSearchPage.SearchText ", "call DatabaseManager.SearchCustomerBillsFunction",
            "set CustomerSearchPage.CustomerToggle true", "call CustomerSearchPage.ShowDueCustomers");
        string due = app.Show("CustomerSearchPage.childholder");
        Assert.Contains("Ravi Kumar", due);
        Assert.DoesNotContain("Mohan Lal", due);
    }

    [Fact]
    public void CustomerPageShowsBillsAndDues()
    {
        using var app = Business();
        // Two days back keeps the bill inside the few-day window SaveBill needs.
        string first = SaveBill(app, Ravi, "Ravi Kumar", 1000, -2);
        string second = SaveBill(app, Ravi, "Ravi Kumar", 500);
        // Called without an argument, ReadCustomerData opens the page of the business's only
        // customer.
        app.Run("call DatabaseManager.ReadCustomerData");
        Assert.Equal("Ravi Kumar", app.Show("CustomerPageManager.CustomerName"));
        string bills = app.Show("CustomerPageManager.childholder");
        // Each bill row lists id, date as dd/MM/yyyy, amount and bill type, in that order.
        Assert.Contains(first + "\n  " + DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy") + "\n  1,000\n  SalesInvoice", bills);
        Assert.Contains(second, bills);
        // 1000 + 500 = 1,500. Nothing is paid yet, so net dues and the invoiced total match.
        Assert.Equal("1,500", app.Show("CustomerPageManager.netDuesShow"));
        Assert.Equal("1,500", app.Show("CustomerPageManager.TotalInvoiceAmountShow"));
    }

    [Fact]
    public void AddCustomer()
    {
        using var app = Business();
        app.Run("set CustomerPageManager.CustomerNameInput Ravi Kumar", "set CustomerPageManager.CustomerPhoneInput 98765", "call CustomerPageManager.AddCustomer");
        Assert.Null(app.Db(Soft(app) + "/CustomerData"));

        app.Run("set CustomerPageManager.CustomerPhoneInput " + Ravi, "set CustomerPageManager.CustomerGSTINinput 27AAAPL1234C1ZV",
            "set CustomerPageManager.CustomerAddressInput 12 MG Road, Pune", "set CustomerPageManager.PincodeInput 411001",
            "set CustomerPageManager.StateDropdown Maharashtra, Code:27", "call CustomerPageManager.AddCustomer");
        var details = app.Db(Customer(app, Ravi) + "/PersonalDetails");
        Assert.Equal("Ravi Kumar", (string)details["Name"]);
        Assert.Equal("27AAAPL1234C1ZV", (string)details["Gstin"]);
        Assert.Equal("", (string)details["Pannumber"]);
        Assert.Equal("411001", (string)details["address"]["pincodeBilling"]);
        Assert.Equal("Maharashtra, Code:27", (string)details["address"]["StateBilling"]);
    }

    [Fact]
    public void ReceiveDuePaymentAllocatedOverOpenBills()
    {
        using var app = Business();
        string first = SaveBill(app, Ravi, "Ravi Kumar", 1000, -2);
        string second = SaveBill(app, Ravi, "Ravi Kumar", 500);
        // An account is created first so the payment can be credited to it. Its opening balance
        // starts at 0.
        app.Run("set BankingPage.AccountNameInput HDFC Current", "set BankingPage.OpeningBalanceInput 0", "call BankingPage.SaveAccount",
            "call DatabaseManager.ReadCustomerData", "set CustomerPageManager.DuePaymentInput 1200",
            "set CustomerPageManager.BankaccountListDuePayment HDFC Current", "set CustomerPageManager.PaymentSourceDropdown Cheque", "call CustomerPageManager.clearDues");
        // 1200 is spread oldest bill first. The 1000 bill takes 1000 and drops to 0, and the
        // remaining 200 brings the 500 bill down to 300.
        Assert.Equal(0, (double)Bill(app, first, "SalesInvoice")["netDue"]);
        Assert.Equal(300, (double)Bill(app, second, "SalesInvoice")["netDue"]);
        // DueBills keeps only bills still open, each with its remaining due as a string.
        Assert.Equal(new JObject { [second] = "300" }, app.Db(Customer(app, Ravi) + "/DueBills"));
        Assert.Null(app.Db(Soft(app) + "/DuePayments/" + first));
        var account = ((JObject)app.Db(Soft(app) + "/Accounting/BankAccounts")).Properties().Single().Value;
        // The received amount is added to the chosen account's opening balance: 0 + 1200.
        Assert.Equal(1200, (double)account["AccountDetails"]["OpeningBalance"]);
        var payment = account["Transactions"].First.First;
        Assert.Equal(("Ravi Kumar", 3), ((string)payment["partyName"], (int)payment["source"]));
        Assert.Equal("300", app.Show("CustomerPageManager.netDuesShow"));
        Assert.Contains("Ravi Kumar\n  1,200\n  " + DateTime.Today.ToString("dd/MM/yyyy") + "\n  HDFC Current\n  Cheque", app.Show("CustomerPageManager.TransactionHistoryContentHolder"));

        // With the toggle on, the bill list drops settled bills.
        app.Run("set CustomerPageManager.DueBillsToggle true");
        Assert.DoesNotContain(first, app.Show("CustomerPageManager.childholder"));
        Assert.Contains(second, app.Show("CustomerPageManager.childholder"));
    }

    [Fact]
    public void PayDueOutOverPurchaseBillsAndCreditNotes()
    {
        using var app = Business();
        string purchase = SaveBill(app, Gupta, "Gupta Suppliers", 800, -1, "PurchaseBill");
        string note = SaveBill(app, Gupta, "Gupta Suppliers", 300, 0, "CreditNote");
        // No account is chosen, so the payment goes through the Cash account.
        app.Run("call DatabaseManager.ReadCustomerData", "set CustomerPageManager.ODuePaymentInput 900", "call CustomerPageManager.clearDuesOut");
        // Of the 900 paid out, 800 clears the purchase bill. The remaining 100 leaves the credit
        // note at -200.
        Assert.Equal(0, (double)Bill(app, purchase, "PurchaseBill")["netDue"]);
        Assert.Equal(-200, (double)Bill(app, note, "CreditNote")["netDue"]);
        // Cash had no balance before, so paying out 900 takes it to -900.
        Assert.Equal(-900, (double)app.Db(Soft(app) + "/Accounting/BankAccounts/Cash/AccountDetails/OpeningBalance"));
        Assert.Equal("-200", app.Show("CustomerPageManager.netDuesShow"));
    }

    [Fact]
    public void DueListWithDaysToOrPastDueAndAlerts()
    {
        using var app = Business();
        SaveBill(app, Ravi, "Ravi Kumar", 1000, -3);
        SaveBill(app, Ravi, "Ravi Kumar", 500);
        SaveBill(app, Sita, "Sita Devi", 700, 5);
        SaveBill(app, Gupta, "Gupta Suppliers", 800, -1, "PurchaseBill");
        // Both the dues list page and the second page are activated. The second page lists only
        // bills that are due or overdue.
        app.Run("call CustomerDuesPage.gameObject.SetActive true", "call CustomerDuesPage[1].gameObject.SetActive true");
        string list = app.Show("CustomerDuesPage.customerHolder");
        Assert.Contains("1,000\n  (overdue by 3 days)\n  9876543210", list);
        Assert.Contains("500\n  (Due today)", list);
        Assert.Contains("Sita Devi", list);
        // Either 4 or 5 days may be counted for a bill due five days ahead, so both are accepted.
        Assert.Matches(@"700\n  \([45] days remaining\)", list);
        // Purchase bills never appear in the customer dues list.
        Assert.DoesNotContain("Gupta", list);
        string alerts = app.Show("CustomerDuesPage[1].customerHolder");
        Assert.Contains("\n  1,000\n", alerts);
        Assert.Contains("\n  500\n", alerts);
        Assert.DoesNotContain("Sita Devi", alerts);
    }

    [Fact]
    public void PaymentRemindersOnWhatsApp()
    {
        using var app = Business();
        SaveBill(app, Ravi, "Ravi Kumar", 1000, -3);
        SaveBill(app, Sita, "Sita Devi", 700, 5);
        // A five-digit number stays on the list, but RemindAll sends it nothing: three messages in
        // total.
        SaveBill(app, "12345", "Walk In", 300, -1);
        // Remind on the first due element sends exactly one message. Its text carries the
        // customer's name, the formatted due, the bill's date and the business name.
        app.Run("call CustomerDuesPage.gameObject.SetActive true", "call CustomerDueElemnt.Remind");
        var one = Outbox(app).Single();
        // Numbers are sent with 91 put in front of the ten digits.
        Says(one, "919876543210", "Ravi Kumar", "1,000", DateTime.Today.AddDays(-3).ToString("dd/MM/yyyy"), "Sharma Traders");

        app.Run("call CustomerDuesPage.RemindAll");
        Assert.Equal(new[] { "919123456780", "919876543210", "919876543210" }, Outbox(app).Select(m => (string)m["to"]).Order()); // sent side by side: any order
        // The third element is the one with the short number, and it is still marked as reminded.
        Assert.Equal("True", app.Show("CustomerDueElemnt[2].Reminded"));

        // The customer-page reminder sends the raw amount and a d/M/yyyy date. The messaging panel
        // sends the values set here, with "today" in the text.
        app.Run("call DatabaseManager.ReadCustomerData " + Ravi, "call CustomerPageManager.SendWhatsappReminder",
            "set CustomerMessagingPanel.details.Customername Sita Devi", "set CustomerMessagingPanel.details.CustomerMobilenumber " + Sita,
            "set CustomerMessagingPanel.details.CustomerDueAmount 700", "call CustomerMessagingPanel.sendMessage");
        // The outbox keeps everything sent earlier, so the first three messages are skipped.
        var last = Outbox(app).Skip(3).ToArray();
        Says(last[0], "919876543210", "Ravi Kumar", "1000", DateTime.Today.ToString("d/M/yyyy"));
        Says(last[1], "919123456780", "Sita Devi", "700", "today");
    }

    // The message went to that number, its reminder template filled in with these values.
    static void Says(JToken message, string to, params string[] values)
    {
        Assert.Equal(to, (string)message["to"]);
        Assert.All(values, v => Assert.Contains(v, (string)message["text"]));
    }

    [Theory]
    [InlineData("")]
    [InlineData("5000")]
    public void DuePaymentWithoutAmountOrAboveTheDuesIsNotSent(string amount)
    {
        using var app = Business();
        SaveBill(app, Ravi, "Ravi Kumar", 1000);
        // An empty amount, or one above the 1000 owed, is refused before anything is written.
        app.Run("call DatabaseManager.ReadCustomerData", "set CustomerPageManager.DuePaymentInput " + amount, "call CustomerPageManager.clearDues");
        // No Accounting node exists, so no account or transaction was touched. The bill's due
        // stays 1000.
        Assert.Null(app.Db(Soft(app) + "/Accounting"));
        Assert.Equal("1000", app.Db(Customer(app, Ravi) + "/DueBills").First.First.ToString());
    }

    [Fact]
    public void SettledCustomerLeavesCustomersWithDuesAndEmptyBusinessListsNone()
    {
        using var app = Business();
        // On a business with no customers, the flag read below is True.
        app.Run("call DatabaseManager.ReadCustomerData");
        Assert.Equal("True", app.Show("DatabaseManager.OpenCustomerPage"));

        SaveBill(app, Ravi, "Ravi Kumar", 1000);
        app.Run("call DatabaseManager.ReadCustomerData", "set CustomerPageManager.DuePaymentInput 1000", "call CustomerPageManager.clearDues",
            "set CustomerSearchPage.CustomerToggle true", "call CustomerSearchPage.ShowDueCustomers");
        // Paying the exact 1000 removes the DueBills node entirely instead of leaving a zero
        // entry.
        Assert.Null(app.Db(Customer(app, Ravi) + "/DueBills"));
        // Only the holder's own state line remains: no customer rows.
        Assert.Equal("active", app.Show("CustomerSearchPage.childholder"));
    }
}
