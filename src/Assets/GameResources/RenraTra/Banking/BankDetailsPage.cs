/*
 * Shows one account's details and the transactions recorded for it within a chosen time period.
 * ShowBankingPage binds the account and fills the labels, then OnValueChanged turns the dropdown
 * choice into a list of day keys and restarts LoadRecentTransactions. That coroutine fetches each
 * day's index of transaction ids, fetches each transaction, keeps those whose bankAccountId
 * matches the bound account and creates a row for each. FixedUpdate watches the custom-range date
 * pickers and reloads when both are closed and their dates have changed. The static instance set
 * in Start is what BankAccountUI and OnEnable's callers reach through.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class BankDetailsPage : MonoBehaviour
{
    public static BankDetailsPage instance;
    public BankAccountData account;
    public TMP_Text BankAccountName, AccountNumberShow, AccountHolderName, IfscCodeShow, BalanceShow;

    /// <summary>
    /// Keyed by transaction id, this is emptied and refilled on every load.
    /// </summary>
    private Dictionary<string, TransactionDetails> Transactions = new Dictionary<string, TransactionDetails>();

    [Header("Transactions")]
    public TMP_Dropdown TimePeriodDropdown;
    public CalenderInput dateFrom, dateTo;
    public GameObject TimePeriodSelect;
    /// <summary>
    /// Holds the last seen "day/month/year" strings of the range pickers, which FixedUpdate
    /// compares against to detect a change.
    /// </summary>
    private string lastDateFrom, lastDateTo;
    public GameObject LoadingBar;
    public RectTransform TransactionHolder;
    public GameObject TransactionObject, NoTransactionFoundPrompt;

    [Header("External References")]
    public GameObject NewPaymentPanel;
    public TMP_Dropdown AccountSelectDropdown;
    void Start()
    {
        // The first component to start becomes the singleton. Any later one removes only itself
        // with Destroy(this), not its GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            if (instance != this)
            {
                Destroy(this);
            }
        }
    }

    public void ShowBankingPage(BankAccountData account)
    {
        this.account = account;
        // Null detail fields are shown as "-".
        BankAccountName.text = account.AccountDetails.AccountName == null ? "-" : account.AccountDetails.AccountName;
        AccountNumberShow.text = account.AccountDetails.AccountNumber == null ? "-" : account.AccountDetails.AccountNumber;
        AccountHolderName.text = account.AccountDetails.AccountHolderName == null ? "-" : account.AccountDetails.AccountHolderName;
        IfscCodeShow.text = account.AccountDetails.IFSCCode == null ? "-" : account.AccountDetails.IFSCCode; ;
        BalanceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(account.AccountDetails.OpeningBalance);
        OnValueChanged();

    }

    /// <summary>
    /// Each time the page is enabled it opens the first cash card found under BankingPage's account
    /// holder. Through OpenBankDetails this calls ShowBankingPage and loads its transactions.
    /// </summary>
    public void OnEnable()
    {
        foreach (Transform go in BankingPage.instance.AccountsHolder)
        {
            if (go.GetComponent<BankAccountUI>() != null && go.GetComponent<BankAccountUI>().isCash == true)
            {
                go.GetComponent<BankAccountUI>().OpenBankDetails();
                break;
            }
        }

    }

    public void RecordNewPayment()
    {
        NewPaymentPanel.SetActive(true);

        int accountIndex = 0;

        // This follows the same selection rules as BankAccountUI.RecordNewPayment, but uses the
        // account currently bound to this page.
        if (account.AccountDetails.accountID == "Cash")
        {
            for (int i = 0; i < AccountSelectDropdown.options.Count; i++)
            {
                if (AccountSelectDropdown.options[i].text == "Cash")
                {
                    accountIndex = i;
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
            {
                if (BankingPage.instance.accounts[i].AccountDetails.accountID == account.AccountDetails.accountID)
                {
                    accountIndex = i;
                    break;
                }
            }
        }

        AccountSelectDropdown.value = accountIndex;
        AccountSelectDropdown.RefreshShownValue();
    }

    public void EditAccount()
    {
        BankingPage.instance.OpenEditAccountPage(account.AccountDetails.accountID);
    }

    /// <summary>
    /// Day keys are day, month and year joined with no padding or separator, so day 5 of month 3
    /// gives "53" followed by the year. A dropdown value of 0, or anything above 4, adds no keys.
    /// </summary>
    public void OnValueChanged()
    {
        // Cancels any load still running on this component, so only the latest selection fills the
        // list.
        StopAllCoroutines();

        List<string> dates = new List<string>();

        if (TimePeriodDropdown.value == 1)
        {
            dates.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month + DateTime.Now.Year);
        }
        if (TimePeriodDropdown.value == 2)
        {
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday)
            {
                dates.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month + DateTime.Now.Year);
            }
            else
            {
                // Walks back from today to the most recent Monday inclusive. A Thursday gives four
                // keys: Thursday, Wednesday, Tuesday and Monday.
                for (DateTime date = DateTime.Now; ; date = date.AddDays(-1))
                {
                    dates.Add(date.Day.ToString() + date.Month + date.Year);
                    if (date.DayOfWeek == DayOfWeek.Monday)
                        break;
                }
            }
        }
        if (TimePeriodDropdown.value == 3)
        {
            // Covers every day of the current month from the 1st up to today.
            for (int i = 1; i <= DateTime.Now.Day; i++)
            {
                dates.Add(i.ToString() + DateTime.Now.Month + DateTime.Now.Year);
            }
        }
        if (TimePeriodDropdown.value == 4)
        {
            // The range is inclusive at both ends. If the end date is before the start date, no
            // keys are added.
            DateTime startDate = new DateTime(dateFrom.year, dateFrom.month, dateFrom.day), endDate = new DateTime(dateTo.year, dateTo.month, dateTo.day);
            for (DateTime date = startDate; date <= endDate; date = date.AddDays(+1))
            {
                dates.Add(date.Day.ToString() + date.Month + date.Year);
            }
        }
        StartCoroutine(LoadRecentTransactions(dates));
    }

    public IEnumerator LoadRecentTransactions(List<string> dates)
    {
        NoTransactionFoundPrompt.SetActive(false);

        print(dates.Count);

        // Clears the previous rows and cached transactions before fetching.
        for (int i = 0; i < TransactionHolder.childCount; i++)
            Destroy(TransactionHolder.GetChild(i).gameObject);

        Transactions.Clear();

        LoadingBar.SetActive(true);


        for (int i = 0; i < dates.Count; i++)
        {
            // Each day's index lives under the user's id. Its JSON object is read as id-to-string
            // pairs, and only the keys are used.
            string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/DateWiseTransactions/" + dates[i] + ".json";

            UnityWebRequest dates_req = UnityWebRequest.Get(url);

            yield return dates_req.SendWebRequest();

            if (dates_req.result == UnityWebRequest.Result.Success)
            {
                string text = dates_req.downloadHandler.text;
                // A body of "null" is treated as no transactions for that day.
                if (text != null && text != "null")
                {
                    Dictionary<string, string> idsOnData = JsonConvert.DeserializeObject<Dictionary<string, string>>(text);

                    if (idsOnData != null && idsOnData.Count > 0)
                    {
                        foreach (var item in idsOnData)
                        {
                            string transactionUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + item.Key + ".json";
                            UnityWebRequest transaction_req = UnityWebRequest.Get(transactionUrl);
                            // Transactions are fetched one at a time, each awaited before the next
                            // request starts.
                            yield return transaction_req.SendWebRequest();
                            if (transaction_req.result == UnityWebRequest.Result.Success)
                            {
                                string json = transaction_req.downloadHandler.text;
                                if (json != null && json != "null")
                                {
                                    try
                                    {
                                        TransactionDetails transaction = JsonConvert.DeserializeObject<TransactionDetails>(json);
                                        if (transaction.bankAccountId == account.AccountDetails.accountID)
                                        {
                                            // Dictionary.Add throws on a repeated id, and the
                                            // catch swallows it, so an id listed under several
                                            // days is kept once. Bodies that fail to deserialize
                                            // are skipped the same way.
                                            Transactions.Add(item.Key, transaction);
                                        }
                                    }
                                    catch { }
                                }
                            }
                            transaction_req.Dispose();
                        }
                    }
                }
            }

            dates_req.Dispose();
        }

        if (Transactions != null && Transactions.Count > 0)
        {
            foreach (var transactionItem in Transactions)
            {
                // Rows are created only after every fetch has finished, in the dictionary's order.
                GameObject newTransaction = Instantiate(TransactionObject, TransactionHolder);
                newTransaction.GetComponent<TransactionElement>().transactionDetails = transactionItem.Value;
            }
        }

        LoadingBar.gameObject.SetActive(false);

        if (TransactionHolder.childCount == 0)
        {
            NoTransactionFoundPrompt.SetActive(true);
        }
    }



    private void FixedUpdate()
    {
        // The date-range pickers are shown only for the custom-range option, value 4.
        TimePeriodSelect.SetActive(TimePeriodDropdown.value == 4);

        try
        {
            // Checks only while both calendars are closed, so a reload waits until the user has
            // finished picking.
            if (TimePeriodDropdown.value == 4 && !dateFrom.calender.gameObject.activeInHierarchy && !dateTo.calender.gameObject.activeInHierarchy)
            {
                string uniqueDateFrom = dateFrom.day + "/" + dateFrom.month + "/" + dateFrom.year;
                string uniqueDateTo = dateTo.day + "/" + dateTo.month + "/" + dateTo.year;

                if (uniqueDateFrom != lastDateFrom || uniqueDateTo != lastDateTo)
                {
                    // Building a DateTime from an invalid day or month throws, and the catch below
                    // logs it.
                    DateTime dt1 = new DateTime(dateFrom.year, dateFrom.month, dateFrom.day);
                    DateTime dt2 = new DateTime(dateTo.year, dateTo.month, dateTo.day);

                    // Reloads only when the end is on or after the start. The last values are
                    // stored either way, so an invalid pair is not retried until a date changes
                    // again.
                    if (dt2 >= dt1)
                    {
                        OnValueChanged();
                    }
                }

                lastDateFrom = uniqueDateFrom;
                lastDateTo = uniqueDateTo;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
    }
}
