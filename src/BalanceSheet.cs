/*
 * Builds and refreshes a balance sheet screen from remote JSON data: assets on one side,
 * liabilities and capital on the other. LoadBalanceSheetAsync fetches the stored sheet, then
 * derives customer dues from customer records and inventory value from the product list.
 * OnBankAccountLoaded fills in cash from the bank accounts. Update recomputes every total each
 * frame, writes the labels and chart bars, and rebuilds a category's entry rows when their count
 * changes. AddEntry and DeleteCurrentEntry send a PUT or DELETE per entry and change the local
 * dictionaries only after the request succeeds, and the next Update picks up that change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System;

public class BalanceSheet : MonoBehaviour
{
    /// <summary>
    /// The member names go into request paths through ToString in postNewEntry and DeleteEntry, and
    /// newEntry parses them back from button strings. Renaming a member therefore changes where its
    /// entries are stored and which strings the UI must pass.
    /// </summary>
    public enum EntryType
    {
        AccountsRecievable,
        FixedAssets,
        Investments,
        TaxPayable,
        AccountsPayable,
        Loans,
        AdditionalLiabilities,
        Capital
    }
    /// <summary>
    /// Raised after a full load finishes and after each successful add. Any listener runs again
    /// each time an entry is posted.
    /// </summary>
    public static Action OnBalancesheetLoaded;
    /// <summary>
    /// Holds every category dictionary plus cash, inventory value and dues. Update replaces a null
    /// object or null dictionary with an empty one each frame, so the rest of the class can iterate
    /// it without null checks.
    /// </summary>
    public BalanceSheetData balanceSheetData;
    [Header("Assets references")]
    public TMP_Text CashShow;
    public TMP_Text InventoryValueShow;
    public TMP_Text AccountsRecievableShow;
    public TMP_Text customerDuesShow;
    public RectTransform AccountsRecievableEntriesHolder;
    public TMP_Text FixedAssetsShow;
    public RectTransform FixedAssetsEntriesHolder;
    public TMP_Text InvestmentsShow;
    public RectTransform InvestmentsEntriesHolder;
    public TMP_Text TotalAssetsShow;

    [Header("Liabilities References")]
    public TMP_Text capitalShow;
    public TMP_Text taxPayableShow;
    public TMP_Text AccountsPayableShow;
    public TMP_Text OutwardDuesShow;
    public TMP_Text LoansShow;
    public TMP_Text AdditionalLiabilitiesShow;
    public TMP_Text TotalLiabilitiesShow;
    public RectTransform TaxPayableEntriesHolder;
    public RectTransform AccountsPayableEntriesHolder;
    public RectTransform LoansEntriesHolder;
    public RectTransform AdditionalLiabilitiesEntriesHolder;
    public RectTransform capitalEntriesHolder;
    [Header("Entries")]
    public TMP_Text EntryForShow;
    public TMP_InputField LedgerNameInput;
    public TMP_InputField LedgerAmountInput;
    /// <summary>
    /// Date picker for a new entry. Update copies its date into day, month and year only while its
    /// GameObject is inactive.
    /// </summary>
    public iCalender Icalender;
    public RectTransform CalenderButton;
    public RectTransform Calender;
    /// <summary>
    /// Date stamped onto a new entry by postNewEntry. newEntry sets it to today, and Update
    /// overwrites it from the closed calendar.
    /// </summary>
    public int day;
    public int month;
    public int year;
    public TMP_Text DateShowNewEntry;
    public Button addButton;
    /// <summary>
    /// Row prefab for every category list. Update expects child 0 and child 1 to carry TMP_Text,
    /// and the root to carry Entry_BalanceSheet and Button components.
    /// </summary>
    public GameObject newEntryObject;
    [Header("Charts")]
    public Color cashShowColor;
    public Color InventoryValueShowColor;
    public Color AccountRecievableShowColor;
    public Color FixedAssetsShowColor;
    public Color InvestmentsShowColor;
    /// <summary>
    /// Start fills both charts with five elements each, and Update writes their values by index 0
    /// to 4 in that same order.
    /// </summary>
    public HorizontalChart assetsChart;
    public HorizontalChart liabilitiesChart;
    [Header("Entry info")]
    public TMP_Text EntryForShowInfo;
    public TMP_Text EntryNameShowInfo;
    public TMP_Text EntryAmountShowInfo;
    public TMP_Text EntryDateShowInfo;
    /// <summary>
    /// Entry last opened in the info panel. DeleteCurrentEntry uses its entryName as the key to
    /// delete.
    /// </summary>
    public BalanceSheetData.EntryInfo entryInfoToShow;
    public GameObject EntryInfoPanel;
    /// <summary>
    /// Category for both the new-entry form and the info panel. newEntry and ShowEntryInfoPanel
    /// each overwrite it, so DeleteCurrentEntry acts on whichever of the two ran last.
    /// </summary>
    public EntryType entryType;
    /// <summary>
    /// The subscription lives only while the component is enabled. OnDisable removes it, so a
    /// disabled sheet does not recompute cash.
    /// </summary>
    public void OnEnable()
    {
        BankingPage.OnAccountsLoaded += OnBankAccountLoaded;
    }
    private void OnDisable()
    {
        BankingPage.OnAccountsLoaded -= OnBankAccountLoaded;
    }
    /// <summary>
    /// Resets the entry form to Accounts Recievable with today's date and starts the remote load.
    /// It then seeds the charts and finally computes cash once BankingPage exists.
    /// </summary>
    private IEnumerator Start()
    {
        newEntry("AccountsRecievable");
        StartCoroutine(LoadBalanceSheetAsync());
        // Only the assets chart is cleared before seeding. The liabilities chart is appended to,
        // so Update's indexes 0 to 4 line up with these five elements only when its list starts
        // empty.
        assetsChart.chartElements.Clear();
        HorizontalChart.ChartElementInfo info1 = new();
        info1.name = "Cash";
        info1.value = 0;
        info1.color = cashShowColor;
        assetsChart.chartElements.Add(info1);
        HorizontalChart.ChartElementInfo info2 = new();
        info2.name = "Inventory Value";
        info2.value = 0;
        info2.color = InventoryValueShowColor;
        assetsChart.chartElements.Add(info2);
        HorizontalChart.ChartElementInfo info3 = new();
        info3.name = "Accounts Recievable";
        info3.value = 0;
        info3.color = AccountRecievableShowColor;
        assetsChart.chartElements.Add(info3);
        HorizontalChart.ChartElementInfo info4 = new();
        info4.name = "Fixed Assets";
        info4.value = 0;
        info4.color = FixedAssetsShowColor;
        assetsChart.chartElements.Add(info4);
        HorizontalChart.ChartElementInfo info5 = new();
        info5.name = "Investments";
        info5.value = 0;
        info5.color = InvestmentsShowColor;
        assetsChart.chartElements.Add(info5);


        // Liabilities chart order is capital, tax payable, accounts payable slot, loans,
        // additional liabilities. Update writes values in that order.
        HorizontalChart.ChartElementInfo info6 = new();
        info6.name = "Capital";
        info6.value = 0;
        info6.color = cashShowColor;
        liabilitiesChart.chartElements.Add(info6);
        HorizontalChart.ChartElementInfo info7 = new();
        info7.name = "Tax payable";
        info7.value = 0;
        info7.color = InvestmentsShowColor;
        liabilitiesChart.chartElements.Add(info7);
        HorizontalChart.ChartElementInfo info8 = new();
        info8.name = "Accounts recievable";
        info8.value = 0;
        info8.color = AccountRecievableShowColor;
        liabilitiesChart.chartElements.Add(info8);
        HorizontalChart.ChartElementInfo info9 = new();
        info9.name = "Loans";
        info9.value = 0;
        info9.color = InventoryValueShowColor;
        liabilitiesChart.chartElements.Add(info9);
        HorizontalChart.ChartElementInfo info10 = new();
        info10.name = "Additional Liabilities";
        info10.value = 0;
        info10.color = FixedAssetsShowColor;
        liabilitiesChart.chartElements.Add(info10);

        // OnBankAccountLoaded reads BankingPage.instance directly, so it must wait until that
        // instance exists.
        yield return new WaitUntil(() => BankingPage.instance != null);
        OnBankAccountLoaded();
    }
    /// <summary>
    /// Runs every frame. It repairs null data, gates the Add button, recomputes all totals from the
    /// dictionaries, writes labels and charts, and rebuilds entry rows when counts differ.
    /// </summary>
    private void Update()
    {
        // Deserialized JSON can leave the whole object or any category missing. These checks turn
        // a missing category into an empty dictionary before the loops below iterate it.
        if (balanceSheetData == null)
        {
            balanceSheetData = new BalanceSheetData();
        }
        if (balanceSheetData.AccountsRecievable == null)
        {
            balanceSheetData.AccountsRecievable = new Dictionary<string, BalanceSheetData.EntryInfo>();
        }
        if (balanceSheetData.FixedAssets == null)
        {
            balanceSheetData.FixedAssets = new Dictionary<string, BalanceSheetData.EntryInfo>();
        }
        if (balanceSheetData.Investments == null)
        {
            balanceSheetData.Investments = new Dictionary<string, BalanceSheetData.EntryInfo>();
        }
        if (balanceSheetData.Capital == null)
        {
            balanceSheetData.Capital = new Dictionary<string, BalanceSheetData.EntryInfo>();
        }
        if (balanceSheetData.TaxPayable == null)
        {
            balanceSheetData.TaxPayable = new Dictionary<string, BalanceSheetData.EntryInfo>();
        }
        if (balanceSheetData.AccountsPayable == null)
        {
            balanceSheetData.AccountsPayable = new Dictionary<string, BalanceSheetData.EntryInfo>();
        }
        if (balanceSheetData.Loans == null)
        {
            balanceSheetData.Loans = new Dictionary<string, BalanceSheetData.EntryInfo>();
        }
        if (balanceSheetData.AdditionalLiabilities == null)
        {
            balanceSheetData.AdditionalLiabilities = new Dictionary<string, BalanceSheetData.EntryInfo>();
        }

        // Add is enabled only with a non-empty name and an amount that parses as a float above
        // zero. For example, "0" or "abc" keep it disabled and "12.5" enables it.
        addButton.interactable = LedgerNameInput.text != string.Empty && LedgerAmountInput.text != string.Empty && float.TryParse(LedgerAmountInput.text, out float enteredAmount) && enteredAmount > 0;
        // Shows the pending entry date as day/month/year, with day and month passed through
        // ApplicationManager's double-digit helper.
        DateShowNewEntry.text = ApplicationManager.instance.GetDoubleDigitFromSingle(day.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(month.ToString()) + "/" + year.ToString();
        double cashTotalAmount = 0;
        double fixedAssetsTotalAmount = 0;
        double investmentsTotalAmount = 0;
        // Receivables start from the customer dues total and payables start from the outward dues
        // total, both set in LoadBalanceSheetAsync. Stored entries are then added on top.
        double accountsRecievableTotalAmount = balanceSheetData.totalDuesIn;
        double capitalTotalAmount = 0;
        double taxPayableTotalAmount = 0;
        double accountsPayableTotalAmount = balanceSheetData.totalDuesOut;
        double loansTotalAmount = 0;
        double additionalLiabilitiesTotalAmount = 0;

        // Asset categories add each entry's amount plus every amount in its Ledgers. For example,
        // a fixed asset of 1000 with ledgers 200 and 50 counts as 1250.
        foreach (var item in balanceSheetData.FixedAssets)
        {
            fixedAssetsTotalAmount += item.Value.amount;
            if (item.Value.Ledgers != null && item.Value.Ledgers.Count > 0)
            {
                foreach (var ledgers in item.Value.Ledgers)
                {
                    fixedAssetsTotalAmount += ledgers.Value.amount;
                }
            }
        }
        foreach (var item in balanceSheetData.Investments)
        {
            investmentsTotalAmount += item.Value.amount;
            if (item.Value.Ledgers != null && item.Value.Ledgers.Count > 0)
            {
                foreach (var ledgers in item.Value.Ledgers)
                {
                    investmentsTotalAmount += ledgers.Value.amount;
                }
            }
        }
        foreach (var item in balanceSheetData.AccountsRecievable)
        {
            accountsRecievableTotalAmount += item.Value.amount;
            if (item.Value.Ledgers != null && item.Value.Ledgers.Count > 0)
            {
                foreach (var ledgers in item.Value.Ledgers)
                {
                    accountsRecievableTotalAmount += ledgers.Value.amount;
                }
            }
        }

        // Liability and capital categories add the entry amount but subtract each ledger amount.
        // For example, a loan of 1000 with ledgers 200 and 300 counts as 500.
        foreach (var item in balanceSheetData.Capital)
        {
            capitalTotalAmount += item.Value.amount;
            if (item.Value.Ledgers != null && item.Value.Ledgers.Count > 0)
            {
                foreach (var ledgers in item.Value.Ledgers)
                {
                    capitalTotalAmount -= ledgers.Value.amount;
                }
            }
        }
        foreach (var item in balanceSheetData.TaxPayable)
        {
            taxPayableTotalAmount += item.Value.amount;
            if (item.Value.Ledgers != null && item.Value.Ledgers.Count > 0)
            {
                foreach (var ledgers in item.Value.Ledgers)
                {
                    taxPayableTotalAmount -= ledgers.Value.amount;
                }
            }
        }
        foreach (var item in balanceSheetData.AccountsPayable)
        {
            accountsPayableTotalAmount += item.Value.amount;
            if (item.Value.Ledgers != null && item.Value.Ledgers.Count > 0)
            {
                foreach (var ledgers in item.Value.Ledgers)
                {
                    accountsPayableTotalAmount -= ledgers.Value.amount;
                }
            }
        }
        foreach (var item in balanceSheetData.Loans)
        {
            loansTotalAmount += item.Value.amount;
            if (item.Value.Ledgers != null && item.Value.Ledgers.Count > 0)
            {
                foreach (var ledgers in item.Value.Ledgers)
                {
                    loansTotalAmount -= ledgers.Value.amount;
                }
            }
        }
        foreach (var item in balanceSheetData.AdditionalLiabilities)
        {
            additionalLiabilitiesTotalAmount += item.Value.amount;
            if (item.Value.Ledgers != null && item.Value.Ledgers.Count > 0)
            {
                foreach (var ledgers in item.Value.Ledgers)
                {
                    additionalLiabilitiesTotalAmount -= ledgers.Value.amount;
                }
            }
        }
        // Cash and inventory come straight from balanceSheetData, not from any dictionary. They
        // are set by OnBankAccountLoaded and LoadBalanceSheetAsync respectively.
        double totalAssets = balanceSheetData.inventoryValue + balanceSheetData.cash + fixedAssetsTotalAmount + investmentsTotalAmount + accountsRecievableTotalAmount;
        double totalLiabilities = capitalTotalAmount + accountsPayableTotalAmount + taxPayableTotalAmount + loansTotalAmount + additionalLiabilitiesTotalAmount;

        // These two labels show only the customer-derived dues, while the receivable and payable
        // labels below show dues plus stored entries.
        customerDuesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(balanceSheetData.totalDuesIn);
        OutwardDuesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(balanceSheetData.totalDuesOut);

        FixedAssetsShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(fixedAssetsTotalAmount);
        InvestmentsShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(investmentsTotalAmount);
        AccountsRecievableShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(accountsRecievableTotalAmount);
        TotalAssetsShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalAssets);

        capitalShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(capitalTotalAmount);
        taxPayableShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(taxPayableTotalAmount);
        AccountsPayableShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(accountsPayableTotalAmount);
        LoansShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(loansTotalAmount);
        AdditionalLiabilitiesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(additionalLiabilitiesTotalAmount);
        TotalLiabilitiesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalLiabilities);


        // CHart updation
        assetsChart.chartElements[0].value = balanceSheetData.cash;
        // The same totals shown in the labels drive the bars. Every frame overwrites them, so a
        // chart value changed elsewhere lasts only until the next Update.
        assetsChart.chartElements[1].value = balanceSheetData.inventoryValue;
        assetsChart.chartElements[2].value = accountsRecievableTotalAmount;
        assetsChart.chartElements[3].value = fixedAssetsTotalAmount;
        assetsChart.chartElements[4].value = investmentsTotalAmount;

        // The payable total goes into the third liabilities element.
        liabilitiesChart.chartElements[0].value = capitalTotalAmount;
        liabilitiesChart.chartElements[1].value = taxPayableTotalAmount;
        liabilitiesChart.chartElements[2].value = accountsPayableTotalAmount;
        liabilitiesChart.chartElements[3].value = loansTotalAmount;
        liabilitiesChart.chartElements[4].value = additionalLiabilitiesTotalAmount;


        // While the calendar is open its date is not copied, so a pick in progress does not change
        // the entry date. Once the calendar closes, the chosen date becomes the entry date.
        if (!Icalender.gameObject.activeInHierarchy)
        {
            day = Icalender.date;
            month = Icalender.month;
            year = Icalender.year;
        }
        // Rows are rebuilt only when the child count differs from the entry count, so an amount
        // change with the same number of entries leaves the shown rows as they are. Destroy takes
        // effect at the end of the frame, so childCount stays fixed during this loop and indexing
        // by i reaches every old row.
        if (FixedAssetsEntriesHolder.childCount != balanceSheetData.FixedAssets.Count)
        {
            // Old rows are still children for the rest of this frame. The new rows are appended
            // after them, and the counts match from the next frame once the old ones are gone.
            for (int i = 0; i < FixedAssetsEntriesHolder.childCount; i++)
            {
                Destroy(FixedAssetsEntriesHolder.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> ledger in balanceSheetData.FixedAssets)
            {
                GameObject entry = Instantiate(newEntryObject);
                entry.transform.SetParent(FixedAssetsEntriesHolder, false);
                entry.transform.GetChild(0).GetComponent<TMP_Text>().text = ledger.Key;
                entry.transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(ledger.Value.amount);
                entry.transform.GetComponent<Entry_BalanceSheet>().entryType = EntryType.FixedAssets;
                entry.transform.GetComponent<Entry_BalanceSheet>().dictionaryString = ledger.Key;
                entry.transform.GetComponent<Entry_BalanceSheet>().entryInfo = ledger.Value;
                // The foreach variable is scoped per iteration, so each button's lambda keeps its
                // own entry. The row shows the bare entry amount, while the panel opened here
                // shows the ledger-adjusted total.
                entry.GetComponent<Button>().onClick.AddListener(() => ShowEntryInfoPanel(EntryType.FixedAssets, ledger.Value));
            }
        }
        if (InvestmentsEntriesHolder.childCount != balanceSheetData.Investments.Count)
        {
            for (int i = 0; i < InvestmentsEntriesHolder.childCount; i++)
            {
                Destroy(InvestmentsEntriesHolder.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> ledger in balanceSheetData.Investments)
            {
                GameObject entry = Instantiate(newEntryObject);
                entry.transform.SetParent(InvestmentsEntriesHolder, false);
                entry.transform.GetChild(0).GetComponent<TMP_Text>().text = ledger.Key;
                entry.transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(ledger.Value.amount);
                entry.transform.GetComponent<Entry_BalanceSheet>().entryType = EntryType.Investments;
                entry.transform.GetComponent<Entry_BalanceSheet>().dictionaryString = ledger.Key;
                entry.transform.GetComponent<Entry_BalanceSheet>().entryInfo = ledger.Value;
                entry.GetComponent<Button>().onClick.AddListener(() => ShowEntryInfoPanel(EntryType.Investments, ledger.Value));
            }
        }
        // The receivable holder keeps its first child, so the expected count is entries plus one,
        // for example 3 entries and 4 children. Both the destroy loop and LoadBalanceSheet start
        // at index 1 for the same reason.
        if (AccountsRecievableEntriesHolder.childCount != balanceSheetData.AccountsRecievable.Count + 1)
        {
            for (int i = 1; i < AccountsRecievableEntriesHolder.childCount; i++)
            {
                Destroy(AccountsRecievableEntriesHolder.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> ledger in balanceSheetData.AccountsRecievable)
            {
                GameObject entry = Instantiate(newEntryObject);
                entry.transform.SetParent(AccountsRecievableEntriesHolder, false);
                entry.transform.GetChild(0).GetComponent<TMP_Text>().text = ledger.Key;
                entry.transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(ledger.Value.amount);
                entry.transform.GetComponent<Entry_BalanceSheet>().entryType = EntryType.AccountsRecievable;
                entry.transform.GetComponent<Entry_BalanceSheet>().dictionaryString = ledger.Key;
                entry.transform.GetComponent<Entry_BalanceSheet>().entryInfo = ledger.Value;
                entry.GetComponent<Button>().onClick.AddListener(() => ShowEntryInfoPanel(EntryType.AccountsRecievable, ledger.Value));
            }
        }
        if (TaxPayableEntriesHolder.childCount != balanceSheetData.TaxPayable.Count)
        {
            for (int i = 0; i < TaxPayableEntriesHolder.childCount; i++)
            {
                Destroy(TaxPayableEntriesHolder.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> ledger in balanceSheetData.TaxPayable)
            {
                GameObject entry = Instantiate(newEntryObject);
                entry.transform.SetParent(TaxPayableEntriesHolder, false);
                entry.transform.GetChild(0).GetComponent<TMP_Text>().text = ledger.Key;
                entry.transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(ledger.Value.amount);
                entry.transform.GetComponent<Entry_BalanceSheet>().entryType = EntryType.TaxPayable;
                entry.transform.GetComponent<Entry_BalanceSheet>().dictionaryString = ledger.Key;
                entry.transform.GetComponent<Entry_BalanceSheet>().entryInfo = ledger.Value;
                entry.GetComponent<Button>().onClick.AddListener(() => ShowEntryInfoPanel(EntryType.TaxPayable, ledger.Value));
            }
        }

        // Like receivables, the payable holder keeps child 0 out of the rebuild and compares
        // against entries plus one.
        if (AccountsPayableEntriesHolder.childCount != balanceSheetData.AccountsPayable.Count + 1)
        {
            for (int i = 1; i < AccountsPayableEntriesHolder.childCount; i++)
            {
                Destroy(AccountsPayableEntriesHolder.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> ledger in balanceSheetData.AccountsPayable)
            {
                GameObject entry = Instantiate(newEntryObject);
                entry.transform.SetParent(AccountsPayableEntriesHolder, false);
                entry.transform.GetChild(0).GetComponent<TMP_Text>().text = ledger.Key;
                entry.transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(ledger.Value.amount);
                entry.transform.GetComponent<Entry_BalanceSheet>().entryType = EntryType.AccountsPayable;
                entry.transform.GetComponent<Entry_BalanceSheet>().dictionaryString = ledger.Key;
                entry.transform.GetComponent<Entry_BalanceSheet>().entryInfo = ledger.Value;
                entry.GetComponent<Button>().onClick.AddListener(() => ShowEntryInfoPanel(EntryType.AccountsPayable, ledger.Value));
            }
        }
        if (LoansEntriesHolder.childCount != balanceSheetData.Loans.Count)
        {
            for (int i = 0; i < LoansEntriesHolder.childCount; i++)
            {
                Destroy(LoansEntriesHolder.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> ledger in balanceSheetData.Loans)
            {
                GameObject entry = Instantiate(newEntryObject);
                entry.transform.SetParent(LoansEntriesHolder, false);
                entry.transform.GetChild(0).GetComponent<TMP_Text>().text = ledger.Key;
                entry.transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(ledger.Value.amount);
                entry.transform.GetComponent<Entry_BalanceSheet>().entryType = EntryType.Loans;
                entry.transform.GetComponent<Entry_BalanceSheet>().dictionaryString = ledger.Key;
                entry.transform.GetComponent<Entry_BalanceSheet>().entryInfo = ledger.Value;
                entry.GetComponent<Button>().onClick.AddListener(() => ShowEntryInfoPanel(EntryType.Loans, ledger.Value));
            }
        }
        if (AdditionalLiabilitiesEntriesHolder.childCount != balanceSheetData.AdditionalLiabilities.Count)
        {
            for (int i = 0; i < AdditionalLiabilitiesEntriesHolder.childCount; i++)
            {
                Destroy(AdditionalLiabilitiesEntriesHolder.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> ledger in balanceSheetData.AdditionalLiabilities)
            {
                GameObject entry = Instantiate(newEntryObject);
                entry.transform.SetParent(AdditionalLiabilitiesEntriesHolder, false);
                entry.transform.GetChild(0).GetComponent<TMP_Text>().text = ledger.Key;
                entry.transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(ledger.Value.amount);
                entry.transform.GetComponent<Entry_BalanceSheet>().entryType = EntryType.AdditionalLiabilities;
                entry.transform.GetComponent<Entry_BalanceSheet>().dictionaryString = ledger.Key;
                entry.transform.GetComponent<Entry_BalanceSheet>().entryInfo = ledger.Value;
                entry.GetComponent<Button>().onClick.AddListener(() => ShowEntryInfoPanel(EntryType.AdditionalLiabilities, ledger.Value));
            }
        }
        if (capitalEntriesHolder.childCount != balanceSheetData.Capital.Count)
        {
            for (int i = 0; i < capitalEntriesHolder.childCount; i++)
            {
                Destroy(capitalEntriesHolder.GetChild(i).gameObject);
            }
            foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> ledger in balanceSheetData.Capital)
            {
                GameObject entry = Instantiate(newEntryObject);
                entry.transform.SetParent(capitalEntriesHolder, false);
                entry.transform.GetChild(0).GetComponent<TMP_Text>().text = ledger.Key;
                entry.transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(ledger.Value.amount);
                entry.transform.GetComponent<Entry_BalanceSheet>().entryType = EntryType.Capital;
                entry.transform.GetComponent<Entry_BalanceSheet>().dictionaryString = ledger.Key;
                entry.transform.GetComponent<Entry_BalanceSheet>().entryInfo = ledger.Value;
                entry.GetComponent<Button>().onClick.AddListener(() => ShowEntryInfoPanel(EntryType.Capital, ledger.Value));
            }
        }
    }
    /// <summary>
    /// Called with an EntryType member name, for example "Loans". It clears both inputs, switches
    /// the form's category and resets the entry date and the calendar to today.
    /// </summary>
    public void newEntry(string entryTypeName)
    {
        LedgerAmountInput.text = string.Empty;
        LedgerNameInput.text = string.Empty;
        // Enum.Parse throws on a name that matches no member, and matching is case-sensitive in
        // this overload. The strings passed in must match the enum exactly.
        entryType = (EntryType)Enum.Parse(typeof(EntryType), entryTypeName);
        EntryForShow.text = entryType.ToString();
        // The calendar receives the same values so that opening it starts from today. Update would
        // otherwise copy the calendar's old date back while it is closed.
        day = System.DateTime.Now.Day;
        month = System.DateTime.Now.Month;
        year = System.DateTime.Now.Year;
        Icalender.date = day;
        Icalender.month = month;
        Icalender.year = year;
    }
    /// <summary>
    /// Opens the detail panel for one entry and records its category and data. DeleteCurrentEntry
    /// later acts on this recorded entry.
    /// </summary>
    public void ShowEntryInfoPanel(EntryType entryType, BalanceSheetData.EntryInfo entryInfo)
    {
        EntryInfoPanel.SetActive(true);
        EntryForShowInfo.text = entryType.ToString();
        this.entryType = entryType;
        EntryNameShowInfo.text = entryInfo.entryName;
        double totalAmount = entryInfo.amount;
        // Uses the same sign rule as Update: asset categories add ledger amounts and the others
        // subtract them. For example, tax payable 400 with a ledger of 100 shows 300.
        if (entryInfo.Ledgers != null && entryInfo.Ledgers.Count > 0)
        {
            if (entryType == EntryType.AccountsRecievable || entryType == EntryType.FixedAssets || entryType == EntryType.Investments)
            {
                foreach (var ledger in entryInfo.Ledgers)
                {
                    totalAmount += ledger.Value.amount;
                }
            }
            else
            {
                foreach (var ledger in entryInfo.Ledgers)
                {
                    totalAmount -= ledger.Value.amount;
                }
            }
        }
        EntryAmountShowInfo.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalAmount);
        EntryDateShowInfo.text = ApplicationManager.instance.GetDoubleDigitFromSingle(entryInfo.day.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(entryInfo.month.ToString()) + "/" + entryInfo.year.ToString();
        // Stored last so that a later delete targets the entry now shown in the panel.
        entryInfoToShow = entryInfo;
    }
    /// <summary>
    /// Dispatches to DeleteEntry with the dictionary matching entryType. Only one branch can match,
    /// and the deletion itself happens later, asynchronously.
    /// </summary>
    public void DeleteCurrentEntry()
    {
        if (entryType == EntryType.AccountsRecievable)
        {
            DeleteEntry(entryType.ToString(), entryInfoToShow.entryName, balanceSheetData.AccountsRecievable);
        }
        if (entryType == EntryType.FixedAssets)
        {
            DeleteEntry(entryType.ToString(), entryInfoToShow.entryName, balanceSheetData.FixedAssets);
        }
        if (entryType == EntryType.Investments)
        {
            DeleteEntry(entryType.ToString(), entryInfoToShow.entryName, balanceSheetData.Investments);
        }
        if (entryType == EntryType.TaxPayable)
        {
            DeleteEntry(entryType.ToString(), entryInfoToShow.entryName, balanceSheetData.TaxPayable);
        }
        if (entryType == EntryType.AccountsPayable)
        {
            DeleteEntry(entryType.ToString(), entryInfoToShow.entryName, balanceSheetData.AccountsPayable);
        }
        if (entryType == EntryType.Loans)
        {
            DeleteEntry(entryType.ToString(), entryInfoToShow.entryName, balanceSheetData.Loans);
        }
        if (entryType == EntryType.AdditionalLiabilities)
        {
            DeleteEntry(entryType.ToString(), entryInfoToShow.entryName, balanceSheetData.AdditionalLiabilities);
        }
        if (entryType == EntryType.Capital)
        {
            DeleteEntry(entryType.ToString(), entryInfoToShow.entryName, balanceSheetData.Capital);
        }
    }
    /// <summary>
    /// Places the calendar at its button and loads the current entry date into it before opening,
    /// so it starts from the date already chosen.
    /// </summary>
    public void OpenCalender()
    {
        Calender.transform.position = CalenderButton.transform.position;
        Icalender.date = day;
        Icalender.month = month;
        Icalender.year = year;
        Icalender.OpenCalender();
    }

    /// <summary>
    /// The name is checked against all eight categories first, so a name can exist in only one
    /// category at a time. For example, "Van" in Fixed Assets blocks "Van" as a loan.
    /// </summary>
    public void AddEntry()
    {
        if (balanceSheetData.AccountsRecievable.ContainsKey(LedgerNameInput.text))
        {
            ErrorHandler.LogError("Ledger name already exists. Please choose different name");
            return;
        }
        if (balanceSheetData.FixedAssets.ContainsKey(LedgerNameInput.text))
        {
            ErrorHandler.LogError("Ledger name already exists. Please choose different name");
            return;
        }
        if (balanceSheetData.Investments.ContainsKey(LedgerNameInput.text))
        {
            ErrorHandler.LogError("Ledger name already exists. Please choose different name");
            return;
        }
        if (balanceSheetData.TaxPayable.ContainsKey(LedgerNameInput.text))
        {
            ErrorHandler.LogError("Ledger name already exists. Please choose different name");
            return;
        }
        if (balanceSheetData.AccountsPayable.ContainsKey(LedgerNameInput.text))
        {
            ErrorHandler.LogError("Ledger name already exists. Please choose different name");
            return;
        }
        if (balanceSheetData.Loans.ContainsKey(LedgerNameInput.text))
        {
            ErrorHandler.LogError("Ledger name already exists. Please choose different name");
            return;
        }
        if (balanceSheetData.AdditionalLiabilities.ContainsKey(LedgerNameInput.text))
        {
            ErrorHandler.LogError("Ledger name already exists. Please choose different name");
            return;
        }
        if (balanceSheetData.Capital.ContainsKey(LedgerNameInput.text))
        {
            ErrorHandler.LogError("Ledger name already exists. Please choose different name");
            return;
        }
        // Posts to the category selected by entryType. The amount is parsed from the input again
        // here; Update's button gating already requires it to parse.
        if (entryType == EntryType.AccountsRecievable)
        {
            if (balanceSheetData.AccountsRecievable.ContainsKey(LedgerNameInput.text))
            {
                ErrorHandler.LogError("Ledger name already exists. Please choose different name");
                return;
            }
            StartCoroutine(postNewEntry(entryType.ToString(), LedgerNameInput.text, float.Parse(LedgerAmountInput.text), balanceSheetData.AccountsRecievable));
        }
        if (entryType == EntryType.FixedAssets)
        {
            if (balanceSheetData.FixedAssets.ContainsKey(LedgerNameInput.text))
            {
                ErrorHandler.LogError("Ledger name already exists. Please choose different name");
                return;
            }
            StartCoroutine(postNewEntry(entryType.ToString(), LedgerNameInput.text, float.Parse(LedgerAmountInput.text), balanceSheetData.FixedAssets));
        }
        if (entryType == EntryType.Investments)
        {
            if (balanceSheetData.Investments.ContainsKey(LedgerNameInput.text))
            {
                ErrorHandler.LogError("Ledger name already exists. Please choose different name");
                return;
            }
            StartCoroutine(postNewEntry(entryType.ToString(), LedgerNameInput.text, float.Parse(LedgerAmountInput.text), balanceSheetData.Investments));
        }
        if (entryType == EntryType.TaxPayable)
        {
            if (balanceSheetData.TaxPayable.ContainsKey(LedgerNameInput.text))
            {
                ErrorHandler.LogError("Ledger name already exists. Please choose different name");
                return;
            }
            StartCoroutine(postNewEntry(entryType.ToString(), LedgerNameInput.text, float.Parse(LedgerAmountInput.text), balanceSheetData.TaxPayable));
        }
        if (entryType == EntryType.AccountsPayable)
        {
            if (balanceSheetData.AccountsPayable.ContainsKey(LedgerNameInput.text))
            {
                ErrorHandler.LogError("Ledger name already exists. Please choose different name");
                return;
            }
            StartCoroutine(postNewEntry(entryType.ToString(), LedgerNameInput.text, float.Parse(LedgerAmountInput.text), balanceSheetData.AccountsPayable));
        }
        if (entryType == EntryType.Loans)
        {
            if (balanceSheetData.Loans.ContainsKey(LedgerNameInput.text))
            {
                ErrorHandler.LogError("Ledger name already exists. Please choose different name");
                return;
            }
            StartCoroutine(postNewEntry(entryType.ToString(), LedgerNameInput.text, float.Parse(LedgerAmountInput.text), balanceSheetData.Loans));
        }
        if (entryType == EntryType.AdditionalLiabilities)
        {
            if (balanceSheetData.AdditionalLiabilities.ContainsKey(LedgerNameInput.text))
            {
                ErrorHandler.LogError("Ledger name already exists. Please choose different name");
                return;
            }
            StartCoroutine(postNewEntry(entryType.ToString(), LedgerNameInput.text, float.Parse(LedgerAmountInput.text), balanceSheetData.AdditionalLiabilities));
        }
        if (entryType == EntryType.Capital)
        {
            if (balanceSheetData.Capital.ContainsKey(LedgerNameInput.text))
            {
                ErrorHandler.LogError("Ledger name already exists. Please choose different name");
                return;
            }
            StartCoroutine(postNewEntry(entryType.ToString(), LedgerNameInput.text, float.Parse(LedgerAmountInput.text), balanceSheetData.Capital));
        }
    }

    /// <summary>
    /// Writes one entry with PUT to a path built from the category name and entry name. The date
    /// comes from the current day, month and year fields, read when the coroutine starts.
    /// </summary>
    public IEnumerator postNewEntry(string Type, string entryName, float amount, Dictionary<string, BalanceSheetData.EntryInfo> dictionary)
    {
        // The entry name is concatenated into the URL unchanged, so a name containing characters
        // such as "/" or "." changes the resulting path.
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BalanceSheet/" + Type + "/" + entryName + ".json";
        BalanceSheetData.EntryInfo info = default;
        info.entryName = entryName;
        info.amount = amount;
        info.day = day;
        info.month = month;
        info.year = year;
        string json = JsonConvert.SerializeObject(info);
        using (UnityWebRequest request = UnityWebRequest.Put(path, json))
        {
            request.SetRequestHeader("Content-Type", "application/json");
            // The local dictionary changes only after the server reports success. A failed request
            // leaves both sides unchanged and logs nothing.
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("entry added");
                // Adding the entry changes the dictionary count, so the next Update rebuilds that
                // category's rows with the new entry included.
                dictionary.Add(entryName, info);
                OnBalancesheetLoaded?.Invoke();
            }
        }
    }
    /// <summary>
    /// Builds the same per-entry path that postNewEntry writes to, then deletes it in a coroutine.
    /// </summary>
    public void DeleteEntry(string Type, string entryName, Dictionary<string, BalanceSheetData.EntryInfo> dictionaries)
    {
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BalanceSheet/" + Type + "/" + entryName + ".json";
        StartCoroutine(DeleteEntryAsync(entryName, path, dictionaries));
    }
    /// <summary>
    /// Removes the entry locally only after a successful DELETE. On failure an error is shown and
    /// the entry stays in place.
    /// </summary>
    public IEnumerator DeleteEntryAsync(string entryName, string path, Dictionary<string, BalanceSheetData.EntryInfo> dictionaries)
    {
        using (UnityWebRequest request = UnityWebRequest.Delete(path))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                // The count drop makes Update rebuild this category's rows on the next frame.
                dictionaries.Remove(entryName);
            }
            else
            {
                ErrorHandler.LogError("Failed to delete entry, Please chcek internet connection");
            }
        }
    }

    /// <summary>
    /// Clears every category's rows and reloads from the server. The receivable and payable holders
    /// keep child 0, as they do in Update.
    /// </summary>
    public void LoadBalanceSheet()
    {
        for (int i = 0; i < FixedAssetsEntriesHolder.childCount; i++)
        {
            Destroy(FixedAssetsEntriesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < InvestmentsEntriesHolder.childCount; i++)
        {
            Destroy(InvestmentsEntriesHolder.GetChild(i).gameObject);
        }
        // Index 1 is the start here as well, leaving the fixed first child in place.
        for (int i = 1; i < AccountsRecievableEntriesHolder.childCount; i++)
        {
            Destroy(AccountsRecievableEntriesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < TaxPayableEntriesHolder.childCount; i++)
        {
            Destroy(TaxPayableEntriesHolder.GetChild(i).gameObject);
        }
        for (int i = 1; i < AccountsPayableEntriesHolder.childCount; i++)
        {
            Destroy(AccountsPayableEntriesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < LoansEntriesHolder.childCount; i++)
        {
            Destroy(LoansEntriesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < AdditionalLiabilitiesEntriesHolder.childCount; i++)
        {
            Destroy(AdditionalLiabilitiesEntriesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < capitalEntriesHolder.childCount; i++)
        {
            Destroy(capitalEntriesHolder.GetChild(i).gameObject);
        }
        StartCoroutine(LoadBalanceSheetAsync());
    }
    /// <summary>
    /// Loads in stages: the stored sheet, then customer dues, then inventory value from products.
    /// It finishes by raising OnBalancesheetLoaded and recomputing cash.
    /// </summary>
    public IEnumerator LoadBalanceSheetAsync()
    {
        // The request path needs both the database manager and a non-empty user id, so the load
        // waits for both before building it.
        yield return new WaitUntil(() => DatabaseManager.instance != null);
        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BalanceSheet.json";
        // Fetches the whole sheet in one GET. Each category is an object keyed by entry name,
        // matching the per-entry paths used for PUT and DELETE.
        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                string json = request.downloadHandler.text;
                // Replaces the whole data object, including cash and dues. Those fields are
                // recomputed below and in OnBankAccountLoaded. On failure the previous object is
                // kept.
                balanceSheetData = JsonConvert.DeserializeObject<BalanceSheetData>(json);
            }
            else
            {
                Debug.Log("Failed to load balance sheet");
                ErrorHandler.LogError("Failed to load balance sheet. Please try again");
            }
        }
        // Dues are rebuilt from customer records on each load rather than taken from the stored
        // sheet.
        string customerPath = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData.json";

        Dictionary<string, PhoneNumberData> customerData = new Dictionary<string, PhoneNumberData>();
        float totalDues = 0;
        float totalAmountPayable = 0;

        using (UnityWebRequest request = UnityWebRequest.Get(customerPath))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                string json = request.downloadHandler.text;
                // An empty body or the literal "null" skips parsing, so both totals stay zero.
                if (json != null && json != "null" && json != string.Empty)
                {
                    customerData = JsonConvert.DeserializeObject<Dictionary<string, PhoneNumberData>>(json);
                    if (customerData != null)
                    {
                        foreach (var customerInfo in customerData)
                        {
                            if (customerInfo.Value.DueBills != null)
                            {
                                // Each DueBills value is text parsed as a float. Positive values
                                // count as money owed to the business; zero or negative values are
                                // negated into the payable total. For example, "150" and "-40"
                                // give dues in 150 and dues out 40, and "0" adds nothing to
                                // either.
                                foreach (var dues in customerInfo.Value.DueBills)
                                {
                                    if (float.Parse(dues.Value) > 0)
                                    {
                                        totalDues += float.Parse(dues.Value);
                                    }
                                    else
                                    {
                                        totalAmountPayable -= float.Parse(dues.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                ErrorHandler.LogError("Error loading customer data: Check your internet connection");
            }
        }
        // Written even when the customer request failed, in which case both are zero.
        balanceSheetData.totalDuesIn = totalDues;
        balanceSheetData.totalDuesOut = totalAmountPayable;



        // Shows the stored inventory value at once, before the product wait below, which may take
        // a while.
        InventoryValueShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(balanceSheetData.inventoryValue);
        // Waits until the product list exists and is either non-empty or DatabaseManager's Read
        // flag is set, so an empty list is accepted only alongside that flag.
        yield return new WaitUntil(() => AddProduct.instance != null);
        yield return new WaitUntil(() => AddProduct.instance.products != null && (AddProduct.instance.products.Count > 0 || DatabaseManager.instance.Read));
        for (int j = 0; j < AddProduct.instance.products.Count; j++)
        {
            var product = AddProduct.instance.products[j];
            // Per product: available quantity at retail price, plus each batch's quantity at its
            // own price, minus usage. For example, 10 at 5 gives 50; a batch of 4 at 3 adds 12 for
            // 62; a usage of 2 from batch "0" subtracts 10 for 52.
            double currentTotalValue = product.availablequantity * product.RetailSellPrice;
            if (product.batches != null)
            {
                foreach (var batch in product.batches)
                {
                    currentTotalValue += batch.Value.Quantity * batch.Value.price;
                }
            }
            if (product.usage != null)
            {
                foreach (var usage in product.usage)
                {
                    // Batch "0" stands for the base stock priced at RetailSellPrice. Any other
                    // batch is priced from the matching batch, and a usage naming a missing batch
                    // is ignored.
                    if (usage.Value.batch == "0")
                    {
                        currentTotalValue -= usage.Value.Quantity * product.RetailSellPrice;
                    }
                    else
                    {
                        if (product.batches != null)
                        {
                            if (product.batches.ContainsKey(usage.Value.batch))
                            {
                                currentTotalValue -= usage.Value.Quantity * product.batches[usage.Value.batch].price;
                            }
                        }
                    }
                }
            }
            // Product values are added to whatever inventoryValue the deserialized sheet already
            // held, not to zero.
            balanceSheetData.inventoryValue += currentTotalValue;
        }
        InventoryValueShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(balanceSheetData.inventoryValue);
        // Listeners run after dues and inventory are set. Cash is recomputed right after, so it
        // follows this event.
        OnBalancesheetLoaded?.Invoke();
        OnBankAccountLoaded();
    }
    /// <summary>
    /// Sets cash to the sum of OpeningBalance over every bank account plus the separate cash
    /// account. It runs from Start, after each load, and whenever BankingPage raises
    /// OnAccountsLoaded.
    /// </summary>
    public void OnBankAccountLoaded()
    {
        // Resetting to zero first makes repeated calls replace the total rather than add to it.
        balanceSheetData.cash = 0;
        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            balanceSheetData.cash += BankingPage.instance.accounts[i].AccountDetails.OpeningBalance;
        }
        // The cash account is held apart from the accounts list, so its balance is added
        // separately after the loop.
        balanceSheetData.cash += BankingPage.instance.cashAccount.account.AccountDetails.OpeningBalance;


        CashShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(balanceSheetData.cash);
    }
}
