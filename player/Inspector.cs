// The inspector values the jobs need, in their plainest form (what the editor's scene would hold).
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    static class Inspector
    {
        public static void Apply()
        {
            Accounting();
        }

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
            ((iCalender)Engine.FindOrCreate(typeof(iCalender))).gameObject.SetActive(false); // the calendar popup, closed
            var expenses = (ExpenseManager)Engine.FindOrCreate(typeof(ExpenseManager));
            var contra = (ContraVoucher)Engine.FindOrCreate(typeof(ContraVoucher));
            Engine.FindOrCreate(typeof(BalanceSheet));
            var journal = (JournalVoucher)Engine.FindOrCreate(typeof(JournalVoucher));
            expenses.ExpenseType.AddRange(new[] { "Rent", "Salary", "Electricity", "Travel", "Other" });
            Options(expenses.TimePeriodDropdown, "Today", "This week", "This month", "Custom");
            Options(expenses.PaymentSource, "UPI", "RTGS/NEFT/IMPS", "Card", "Cheque");
            Options(contra.TimePeriodDropdown, "Today", "This week", "This month", "Custom");
            Options(contra.PaymentSourceDropdown, "UPI", "RTGS/NEFT/IMPS", "Card", "Cheque");
            var banking = (BankingPage)Engine.FindOrCreate(typeof(BankingPage));
            banking.cashAccount.isCash = true; // the cash row, first in the accounts list
            banking.cashAccount.transform.SetParent(banking.AccountsHolder);
            Options(journal.OutSourceType, "Assets", "Liabilities", "Bank/Cash");
            Options(journal.InSourceType, "Assets", "Liabilities", "Bank/Cash");
            journal.OutSourceType.onValueChanged.AddListener(_ => journal.OnPaymentSourceChanged());
            journal.InSourceType.onValueChanged.AddListener(_ => journal.OnReceiverSourceChanged());
            Options(journal.TimePeriodDropdown, "Today", "This week", "This month", "Custom");
            var bank = (BankDetailsPage)Engine.FindOrCreate(typeof(BankDetailsPage));
            Options(bank.TimePeriodDropdown, "Select", "Today", "This week", "This month", "Custom");
            bank.TimePeriodDropdown.onValueChanged.AddListener(_ => bank.OnValueChanged());
            expenses.TimePeriodDropdown.onValueChanged.AddListener(_ => expenses.OnValueChanged());
            var settings = (SettingsPage)Engine.FindOrCreate(typeof(SettingsPage)); // its logo preview (the slips read the settings)
            if (settings.logoImageShow.Length == 0) settings.logoImageShow = new[] { new GameObject("Logo").AddComponent<UnityEngine.UI.RawImage>() };
            var customer = (CustomerPageManager)Engine.FindOrCreate(typeof(CustomerPageManager));
            bank.NewPaymentPanel = customer.paymentInPage;
            bank.AccountSelectDropdown = customer.BankaccountListDuePayment;
        }
    }
}
