/*
 * Records expenses and lists them by date. SaveExpense builds a negative transaction and hands it
 * to BankingPage for storage. In parallel it stores an ExpenseData record under Expenses/<date
 * key>/<expense id>, which points back to the transaction by id. Listing turns the chosen time
 * period into date keys (day, month and year digits run together), fetches each key's records and
 * spawns one ExpenseElementUI row per record; each row then loads its own transaction. Update
 * keeps the add button in step with the form and starts a reload when a custom date range changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine.UI;
using ZXing;



public class ExpenseManager : MonoBehaviour
{
    [Header("Add expense Page")]
    //add expense 
    public TMP_InputField PartyName;
    public TMP_InputField ExpenseTitle;
    public TMP_Dropdown ExpenseTypeDropdown;
    public TMP_Dropdown BankAccount;
    public TMP_Dropdown PaymentSource;
    public TMP_InputField AmountInput;
    public CalenderInput dateSelect;
    public TMP_InputField Remarks;
    public GameObject LoadingBar; public Button addButton; public GameObject AddExpensePage;
    public List<String> ExpenseType = new List<String>();
    
    [Header("Loading old expenses")]
    //Load old expenses
    public GameObject TimePeriodSelect;
    public TMP_Dropdown TimePeriodDropdown;
    public CalenderInput dateFrom, dateTo;
    public GameObject ExpenseObject; public RectTransform expenseTableContentHolder;
    public GameObject LoadingBarRecentTransaction;
    /// <summary>
    /// Last custom range seen by Update, as day/month/year text; a reload starts only when the
    /// closed calendars show something different.
    /// </summary>
    string lastDateFrom = "";
    string lastDateTo = "";

    //filter
    public TMP_Dropdown ExpenseFilter;

    public IEnumerator Start()
    {
        ExpenseTypeDropdown.options.Clear();
        ExpenseFilter.options.Clear();
        for (int i = 0; i < ExpenseType.Count; i++)
        {
            TMP_Dropdown.OptionData options = new TMP_Dropdown.OptionData();
            options.text = ExpenseType[i];
            ExpenseTypeDropdown.options.Add(options);
            ExpenseFilter.options.Add(options);
        }

        ExpenseTypeDropdown.RefreshShownValue();
        ExpenseFilter.RefreshShownValue();

        // Subscribing needs BankingPage to exist, so Start checks each frame until it does.
        yield return new WaitUntil(() => BankingPage.instance != null);
        BankingPage.OnAccountsLoaded += BankAccountLoaded;
    }

    /// <summary>
    /// Rebuilds the account dropdown in BankingPage order with Cash appended last.
    /// </summary>
    public void BankAccountLoaded()
    {
        BankAccount.options.Clear();
        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            TMP_Dropdown.OptionData opt = new TMP_Dropdown.OptionData();
            opt.text = BankingPage.instance.accounts[i].AccountDetails.AccountName;
            BankAccount.options.Add(opt);           
        }
        TMP_Dropdown.OptionData opts = new TMP_Dropdown.OptionData();
        opts.text = "Cash";
        BankAccount.options.Add(opts);
        BankAccount.RefreshShownValue();
    }
    /// <summary>
    /// Called from the add form. double.Parse throws on text that is not a number; Update only
    /// enables the add button when TryParse succeeds and a title is entered.
    /// </summary>
    public void SaveExpense()
    {
        string billId = "Expense_" + ApplicationManager.instance.GetCurrentTimeStamp();

        // The typed amount is stored negated: entering 250 saves -250.
        TransactionDetails transaction = new TransactionDetails()
        {
            TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction",
            amount = (-1 * double.Parse(AmountInput.text)),
            Date = dateSelect.day.ToString() + "/" + dateSelect.month.ToString() + "/" + dateSelect.year.ToString(),
            Time = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString(),
            partyPhone = " ",
            partyName = PartyName.text,
            source = PaymentSource.value,
            remarks = Remarks.text,
        };
        // Any choice other than Cash sits at the same index in BankingPage.accounts, because
        // BankAccountLoaded appends Cash after them.
        if (BankAccount.options[BankAccount.value].text != "Cash")
        {
            transaction.bankAccountId = BankingPage.instance.accounts[BankAccount.value].AccountDetails.accountID;
        }
        else
        {
            transaction.bankAccountId = "Cash";
        }
        transaction.billId = billId;


        string transactionUrl = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transaction.TransactionID;
        string SoftwareDetailsPath = DatabaseManager.instance.UserId + "/SoftwareDetails";

        CustomerPersonalDetails customer = new CustomerPersonalDetails();
        // Date key with no separators, used for both the transaction save and the expense path; it
        // must match the keys OnValueChanged builds when listing.
        string date = dateSelect.day.ToString() + dateSelect.month.ToString() + dateSelect.year.ToString();
        // The transaction save and the expense save run as separate coroutines, so either may
        // finish first, and one can succeed while the other fails.
        StartCoroutine(BankingPage.instance.SaveTransactionAsync(transaction, transactionUrl, date, SoftwareDetailsPath, transaction.bankAccountId));

        ExpenseData expenseData = new ExpenseData()
        {
            expenseId = billId,
            partyName = transaction.partyName,
            ExpenseTitle = this.ExpenseTitle.text,
            ExpenseType = this.ExpenseTypeDropdown.options[this.ExpenseTypeDropdown.value].text,
            transactionId = transaction.TransactionID
        };

        StartCoroutine(SaveExpenseDataAsync(expenseData, date));

    }
    /// <summary>
    /// Runs every frame. The add button tracks the form, and the custom range panel shows only
    /// while the period dropdown is on option 3.
    /// </summary>
    private void Update()
    {
        if (AddExpensePage.activeInHierarchy)
            addButton.interactable = (double.TryParse(AmountInput.text, out double val) && !string.IsNullOrEmpty(ExpenseTitle.text));

        TimePeriodSelect.SetActive(TimePeriodDropdown.value == 3);
        try
        {
            // Waits until both calendars are closed, so a range is not loaded while it is still
            // being picked.
            if (TimePeriodDropdown.value == 3 && !dateFrom.calender.gameObject.activeInHierarchy && !dateTo.calender.gameObject.activeInHierarchy)
            {
                string dateFromStr = dateFrom.day.ToString() + "/" + dateFrom.month.ToString() + "/" + dateFrom.year.ToString();
                string dateToStr = dateTo.day.ToString() + "/" + dateTo.month.ToString() + "/" + dateTo.year.ToString();
                if ((dateFromStr != lastDateFrom) || (dateToStr != lastDateTo))
                {
                    DateTime _dateFrom = new DateTime(dateFrom.year, dateFrom.month, dateFrom.day);
                    DateTime _dateTo = new DateTime(dateTo.year, dateTo.month, dateTo.day);
                    // Only a range whose end is strictly after its start loads. Equal or reversed
                    // dates are still recorded below, so they won't retry until the dates change
                    // again.
                    if (_dateTo > _dateFrom)
                    {
                        OnValueChanged();
                    }
                }
                lastDateFrom = dateFromStr;
                lastDateTo = dateToStr;
            }
        }
        catch (Exception e)
        {
            // new DateTime throws for an out-of-range day or month; the error is logged and this
            // frame's range is neither loaded nor recorded.
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Writes the record with PUT, replacing anything at that path. On success it closes and clears
    /// the form and reloads the list; on failure the form stays filled. The loading bar is hidden
    /// either way.
    /// </summary>
    public IEnumerator SaveExpenseDataAsync(ExpenseData data, string date)
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Expenses/" + date + "/" + data.expenseId + ".json";

        string jsonData = JsonConvert.SerializeObject(data);

        LoadingBar.SetActive(true);
        using (UnityWebRequest request = UnityWebRequest.Put(url, jsonData))
        {
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Expense saved successfully");
                AddExpensePage.SetActive(false);
                ClearExpensePage();
                OnValueChanged();
            }
        }
        LoadingBar.SetActive(false);
    }

    /// <summary>
    /// The bank account and date are left as they were, so the next entry reuses them.
    /// </summary>
    public void ClearExpensePage()
    {
        PartyName.text = string.Empty;
        ExpenseTitle.text = string.Empty;
        ExpenseTypeDropdown.value = 0;
        PaymentSource.value = 0;
        AmountInput.text = string.Empty;
        Remarks.text = string.Empty;
    }

    /// <summary>
    /// Turns the period choice into a list of date keys: 0 is today, 1 is this week from Monday, 2
    /// is this month so far, and 3 is the custom range. Any other value gives an empty list, which
    /// still clears the table.
    /// </summary>
    public void OnValueChanged()
    {
        List<string> dates = new List<string>();
        if (TimePeriodDropdown.value == 0)
        {
            dates.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
        }
        if (TimePeriodDropdown.value == 1)
        {
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday)
            {
                dates.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
            else
            {
                // Walks back from today, including it, until a Monday is added: on a Wednesday
                // this gives Wednesday, Tuesday and Monday.
                for (DateTime st = DateTime.Now; ; st = st.AddDays(-1))
                {
                    dates.Add(st.Day.ToString() + st.Month.ToString() + st.Year.ToString());
                    if (st.DayOfWeek == DayOfWeek.Monday)
                    {
                        break;
                    }
                }
            }
        }

        if (TimePeriodDropdown.value == 2)
        {
            // Day numbers from 1 to today with the current month and year, so on day 3 this gives
            // three keys.
            for (int i = 1; i <= DateTime.Now.Day; i++)
            {
                dates.Add(i.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
        }
        if (TimePeriodDropdown.value == 3)
        {
            DateTime _dateFrom = new DateTime(dateFrom.year, dateFrom.month, dateFrom.day);
            DateTime dateTo_ = new DateTime(dateTo.year, dateTo.month, dateTo.day);
            // Both ends are included. If the end comes before the start, no keys are produced,
            // which can happen when a save triggers a reload.
            for (DateTime i = _dateFrom; i <= dateTo_; i = i.AddDays(1))
            {
                dates.Add(i.Day.ToString() + i.Month.ToString() + i.Year.ToString());
                if (i == dateTo_)
                {
                    break;
                }
            }
        }
        StartCoroutine(LoadRecentExpensesAsync(dates));
    }
    /// <summary>
    /// Clears the table, then fetches each date key in turn. A failed or empty day is skipped so
    /// the rest still load. Each record becomes a row whose own Start loads its transaction.
    /// </summary>
    public IEnumerator LoadRecentExpensesAsync(List<string> dates)
    {
        // Destroy takes effect at the end of the frame, so childCount and the child indexes stay
        // stable during this loop.
        for (int i = 0; i < expenseTableContentHolder.childCount; i++)
        {
            Destroy(expenseTableContentHolder.GetChild(i).gameObject);
        }

        LoadingBarRecentTransaction.SetActive(true);

        for (int i = 0; i < dates.Count; i++)
        {
            string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Expenses/" + dates[i] + ".json";

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    string responseJson = request.downloadHandler.text;
                    if (responseJson != null && responseJson != "null" && responseJson != string.Empty)
                    {
                        // A day's node holds its expenses keyed by expense id, matching the paths
                        // SaveExpenseDataAsync writes.
                        Dictionary<string, ExpenseData> response = JsonConvert.DeserializeObject<Dictionary<string, ExpenseData>>(responseJson);
                        if (response != null && response.Count > 0)
                        {
                            foreach (KeyValuePair<string,ExpenseData> kvp in response)
                            {
                                GameObject obj = Instantiate(ExpenseObject);
                                obj.transform.SetParent(expenseTableContentHolder, false);
                                // Set before the row's Start runs, since Start reads it to find
                                // the transaction.
                                obj.GetComponent<ExpenseElementUI>().data = kvp.Value;

                            }
                        }
                    }
                }
            }
        }
        LoadingBarRecentTransaction.SetActive(false);
    }
}
/// <summary>
/// Expense record stored per date; transactionId links it to the amount, date and remarks held in
/// the transaction.
/// </summary>
public class ExpenseData
{
    public string expenseId, partyName, ExpenseTitle, ExpenseType, transactionId;
}
