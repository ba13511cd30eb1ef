// The inspector values of area Accounting, in their plainest form.
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    static partial class Inspector
    {
        /// <summary>
        /// The dropdown's options are replaced, not appended, so an option's position in texts is
        /// its dropdown value: Options(d, "A", "B") makes value 1 mean "B".
        /// </summary>
        static void Options(TMPro.TMP_Dropdown d, params string[] texts)
        {
            d.ClearOptions();
            d.AddOptions(new System.Collections.Generic.List<string>(texts));
        }

        // accounting: the pages the scene holds from the start (they subscribe to the accounts' loading in
        // Start), their period and payment-mode dropdowns, the expense types, and the bank page's
        // "record payment" panel, which is the customer page's payment-in panel and its account list.
        static void Accounting()
        {
            // Each page is fetched as the scene's component of its class, and the result is cast
            // to that class for the wiring below.
            var expenses = (ExpenseManager)Engine.FindOrCreate(typeof(ExpenseManager));
            var contra = (ContraVoucher)Engine.FindOrCreate(typeof(ContraVoucher));
            var balanceSheet = (BalanceSheet)Engine.FindOrCreate(typeof(BalanceSheet));
            balanceSheet.liabilitiesChart = new GameObject("LiabilitiesChart").AddComponent<HorizontalChart>(); // a chart of its own beside the assets'
            var journal = (JournalVoucher)Engine.FindOrCreate(typeof(JournalVoucher));
            // These names are appended after any expense types the manager already holds.
            expenses.ExpenseType.AddRange(new[] { "Rent", "Salary", "Electricity", "Travel", "Other" });
            Options(expenses.TimePeriodDropdown, "Today", "This week", "This month", "Custom");
            Options(expenses.PaymentSource, "UPI", "RTGS/NEFT/IMPS", "Card", "Cheque");
            Options(contra.TimePeriodDropdown, "Today", "This week", "This month", "Custom");
            Options(contra.PaymentSourceDropdown, "UPI", "RTGS/NEFT/IMPS", "Card", "Cheque");
            var banking = (BankingPage)Engine.FindOrCreate(typeof(BankingPage));
            banking.cashAccount.isCash = true; // the cash row, first in the accounts list
            // Putting the cash row under AccountsHolder makes it one of the account list's
            // children.
            banking.cashAccount.transform.SetParent(banking.AccountsHolder);
            Options(journal.OutSourceType, "Assets", "Liabilities", "Bank/Cash");
            Options(journal.InSourceType, "Assets", "Liabilities", "Bank/Cash");
            // Changing either journal source dropdown reruns its page method; the listeners ignore
            // the new index.
            journal.OutSourceType.onValueChanged.AddListener(_ => journal.OnPaymentSourceChanged());
            journal.InSourceType.onValueChanged.AddListener(_ => journal.OnReceiverSourceChanged());
            Options(journal.TimePeriodDropdown, "Today", "This week", "This month", "Custom");
            var loan = (LoanPage)Engine.FindOrCreate(typeof(LoanPage));
            Options(loan.repaymentIntervalDropdown, "Monthly", "At due date", "Yearly", "Weekly", "Daily");
            Options(loan.interestTypeDropdown, "Simple", "Compound", "Reducing balance");
            var statement = (AccoutStatement)Engine.FindOrCreate(typeof(AccoutStatement));
            // This list starts at "This month", so value 0 means This month here, while 0 means
            // Today on the other period dropdowns.
            Options(statement.TimePeriodDropdown, "This month", "Today", "Last 90 days", "Last 30 days", "Custom");
            // The statement refreshes through onEndEdit on a period change and through
            // AccountFilterChange on an account change.
            statement.TimePeriodDropdown.onValueChanged.AddListener(_ => statement.onEndEdit());
            statement.AccountsListDropdown.onValueChanged.AddListener(_ => statement.AccountFilterChange());
            var profitLoss = (ProfitLossStatement)Engine.FindOrCreate(typeof(ProfitLossStatement));
            Options(profitLoss.TimePeriodDropdown, "Today", "This week", "This month", "This financial year", "Custom");
            // Any change of the profit and loss period redraws the statement through
            // ShowStatement.
            profitLoss.TimePeriodDropdown.onValueChanged.AddListener(_ => profitLoss.ShowStatement());
            var dashboard = (DashboardUI)Engine.FindOrCreate(typeof(DashboardUI));
            Options(dashboard.AlertDropdown, "Due payments", "Inventory", "Other");
            // The equity chart gets two elements in this order: Assets in green, then Liabilities
            // in red.
            dashboard.EquityChart.chartInfo.AddRange(new[] { new HorizontalChart.ChartElementInfo { name = "Assets", color = Color.green }, new HorizontalChart.ChartElementInfo { name = "Liabilities", color = Color.red } });
            var bank = (BankDetailsPage)Engine.FindOrCreate(typeof(BankDetailsPage));
            // "Select" takes index 0 on the bank page, which moves Today to 1.
            Options(bank.TimePeriodDropdown, "Select", "Today", "This week", "This month", "Custom");
            // The bank page and the expense manager each refresh through their own OnValueChanged
            // when their period changes.
            bank.TimePeriodDropdown.onValueChanged.AddListener(_ => bank.OnValueChanged());
            expenses.TimePeriodDropdown.onValueChanged.AddListener(_ => expenses.OnValueChanged());
            var settings = (SettingsPage)Engine.FindOrCreate(typeof(SettingsPage)); // its logo preview (the slips read the settings)
            var loans = (LoanShowPage)Engine.FindOrCreate(typeof(LoanShowPage));
            loans.RepaymentPage.SetActive(false); // the repayment popup, closed
            var customer = (CustomerPageManager)Engine.FindOrCreate(typeof(CustomerPageManager));
            // The bank page shares the customer page's payment-in panel and account dropdown, so
            // both pages work on the same objects. The customer page must therefore be fetched
            // first.
            bank.NewPaymentPanel = customer.paymentInPage;
            bank.AccountSelectDropdown = customer.BankaccountListDuePayment;
        }
    }
}
