/*
 * Builds a date-filtered transaction statement in a Unity UI and exports it. The account dropdown
 * lists BankingPage's accounts in list order, then "Cash", then "All", so a dropdown index below
 * the account count is also an index into BankingPage.instance.accounts. onEndEdit turns the
 * chosen period into DatesToSearch, newest date first, and restarts a single loading coroutine.
 * That coroutine fetches each date's transaction ids and spawns one row per id under
 * ContentHolder. AccountFilterChange then shows or hides those rows, and ExportToPdf sorts the
 * shown rows into an AccountStatementData and hands it to PrintingManager with the chosen file
 * path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using AnotherFileBrowser;
using AnotherFileBrowser.Windows;
using System.Dynamic;
using System.Linq;

public class AccoutStatement : MonoBehaviour
{
    public GameObject LoadingBar;
    public TMP_Dropdown AccountsListDropdown;
    public TMP_Dropdown TimePeriodDropdown;
    /// <summary>
    /// Holds a plain year, month and day with no checks. Only the custom period turns dateFrom and
    /// dateTo into DateTime values.
    /// </summary>
    [System.Serializable]
    public struct Date
    {
        [SerializeField] public int year, month, day;
    }
    public Date dateFrom;
    public Date dateTo;

    /// <summary>
    /// onEndEdit fills this list newest date first for every period. GetDateWiseBillsAsync fetches
    /// in this order, and ExportToPdf reads the last entry as the start date and the first as the
    /// end date.
    /// </summary>
    public List<Date> DatesToSearch = new List<Date>();
    public GameObject CustomPeriodSelectPanel;
    public RectTransform ContentHolder;
    public GameObject TransactionTableElement;

    /// <summary>
    /// Subscribing here lets an accounts reload rebuild the dropdown while enabled, and calling
    /// onEndEdit refetches the statement each time the object is enabled.
    /// </summary>
    public void OnEnable()
    {
        BankingPage.OnAccountsLoaded += ResetAccounts;
        onEndEdit();
    }

public void OnDisable()
    {
        BankingPage.OnAccountsLoaded -= ResetAccounts;
    }

    /// <summary>
    /// Runs as a coroutine so the option list can wait for BankingPage.instance, whose accounts
    /// supply the names; the options match those built by ResetAccounts.
    /// </summary>
    public IEnumerator Start()
    {
        yield return new WaitUntil(()=>BankingPage.instance != null);
        AccountsListDropdown.options.Clear();
        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            optionData.text = BankingPage.instance.accounts[i].AccountDetails.AccountName;
            AccountsListDropdown.options.Add(optionData);
        }
        TMP_Dropdown.OptionData cash = new TMP_Dropdown.OptionData();
        cash.text = "Cash";
        AccountsListDropdown.options.Add(cash);
        TMP_Dropdown.OptionData all = new TMP_Dropdown.OptionData();
        all.text = "All";
        AccountsListDropdown.options.Add(all);
        AccountsListDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Rebuilds the options when BankingPage raises OnAccountsLoaded. With 3 accounts, indices 0 to
    /// 2 are the accounts in list order, 3 is Cash and 4 is All; AccountFilterChange and
    /// ExportToPdf depend on that layout.
    /// </summary>
    public void ResetAccounts()
    {
        AccountsListDropdown.options.Clear();
        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            optionData.text = BankingPage.instance.accounts[i].AccountDetails.AccountName;
            AccountsListDropdown.options.Add(optionData);
        }
        TMP_Dropdown.OptionData cash = new TMP_Dropdown.OptionData();
        cash.text = "Cash";
        AccountsListDropdown.options.Add(cash);
        TMP_Dropdown.OptionData all = new TMP_Dropdown.OptionData();
        all.text = "All";
        AccountsListDropdown.options.Add(all);
        AccountsListDropdown.RefreshShownValue();
    }
    /// <summary>
    /// Polls every frame so the custom date panel is shown only while period option 4 is selected.
    /// </summary>
    private void Update()
    {
        
        if (TimePeriodDropdown.value == 4)
        {
            CustomPeriodSelectPanel.SetActive(true);
        }
        else
        {
            CustomPeriodSelectPanel.SetActive(false);
        }
    }
    /// <summary>
    /// Maps TimePeriodDropdown.value to dates. 0 gives the current month from today back to day 1,
    /// 1 gives today only, 2 the last 90 days and 3 the last 30 days, both counting today, and 4
    /// runs from dateTo back to dateFrom. Any other value leaves the list empty.
    /// </summary>
    public void onEndEdit()
    {
        DatesToSearch.Clear();
        if (TimePeriodDropdown.value == 0)
        {
            for (int i = System.DateTime.Now.Day; i >= 1; i--) // newest first, as the other periods
            {
                Date date;
                date.year = System.DateTime.Now.Year;
                date.month = System.DateTime.Now.Month;
                date.day = i;
                DatesToSearch.Add(date);
            }
        }
        if (TimePeriodDropdown.value == 1)
        {
            Date date;
            date.year = System.DateTime.Now.Year;
            date.month = System.DateTime.Now.Month;
            date.day = System.DateTime.Now.Day;
            DatesToSearch.Add(date);
        }
        // Steps back one calendar day per entry until 90 dates are listed. For example, from 2
        // March 2024 it lists 2 March and 1 March. Then im becomes 2, DaysInMonth(2024, 2) gives
        // 29, and 29 February follows.
        if (TimePeriodDropdown.value == 2)
        {
            int iy = System.DateTime.Now.Year;
            int im = System.DateTime.Now.Month;
            int id = System.DateTime.Now.Day;
            while (DatesToSearch.Count < 90)
            {
                Date date;
                date.day = id;
                date.year = iy;
                date.month = im;
                DatesToSearch.Add(date);
                // 1 January rolls back to 31 December of the previous year. In other months the
                // month is decremented before DaysInMonth so that it measures the previous month.
                if (im == 1)
                {
                    if (id == 1)
                    {
                        iy--;
                        id = 31;
                        im = 12;
                    }
                    else
                    {
                        id -= 1;
                    }
                }
                else
                {
                    if (id == 1)
                    {
                        im -= 1;
                        id = System.DateTime.DaysInMonth(iy, im);
                    }
                    else
                    {
                        id -= 1;
                    }
                }
                if (DatesToSearch.Count >= 90)
                {
                    break;
                }
            }
        }
        if (TimePeriodDropdown.value == 3)
        {
            int iy = System.DateTime.Now.Year;
            int im = System.DateTime.Now.Month;
            int id = System.DateTime.Now.Day;
            while (DatesToSearch.Count < 30)
            {
                Date date;
                date.day = id;
                date.year = iy;
                date.month = im;
                DatesToSearch.Add(date);
                if (im == 1)
                {
                    if (id == 1)
                    {
                        iy--;
                        id = 31;
                        im = 12;
                    }
                    else
                    {
                        id -= 1;
                    }
                }
                else
                {
                    if (id == 1)
                    {
                        im -= 1;
                        id = System.DateTime.DaysInMonth(iy, im);
                    }
                    else
                    {
                        id -= 1;
                    }
                }
                if (DatesToSearch.Count >= 30)
                {
                    break;
                }
            }
        }
        // Walks from dateTo down to dateFrom inclusive. Both must be real dates, since the
        // DateTime constructor throws on a zero month or day. A dateTo earlier than dateFrom
        // yields no dates.
        if (TimePeriodDropdown.value == 4)
        {
            for (DateTime d = new DateTime(dateTo.year, dateTo.month, dateTo.day); d >= new DateTime(dateFrom.year, dateFrom.month, dateFrom.day); d = d.AddDays(-1))
            {
                Date date;
                date.year = d.Year;
                date.month = d.Month;
                date.day = d.Day;
                DatesToSearch.Add(date);
            }
        }
        // Stopping the earlier load first keeps its rows from being added after this load has
        // cleared the table.
        if (loadRoutine != null) StopCoroutine(loadRoutine);
        loadRoutine = StartCoroutine(GetDateWiseBillsAsync());
    }   
    /// <summary>
    /// Cash shows only rows whose bankAccountId is "Cash", and All shows every row. Any other index
    /// picks the account at the same index in BankingPage.instance.accounts and matches rows by its
    /// accountID. Rows are deactivated rather than removed, so ExportToPdf can leave them out.
    /// </summary>
    public void AccountFilterChange()
    {
        if (AccountsListDropdown.options[AccountsListDropdown.value].text == "Cash")
        {
            for (int i = 0; i < ContentHolder.childCount; i++)
            {
                if (ContentHolder.GetChild(i).GetComponent<AccountStatementTableElement>().transactionData.bankAccountId != "Cash")
                {
                    ContentHolder.GetChild(i).gameObject.SetActive(false);
                }
                else
                {
                    ContentHolder.GetChild(i).gameObject.SetActive(true);
                }
            }
        }
        else if (AccountsListDropdown.options[AccountsListDropdown.value].text == "All")
        {
            for (int i = 0; i < ContentHolder.childCount; i++)
            {
               
                    ContentHolder.GetChild(i).gameObject.SetActive(true);
               
            }
        }
        else
        {
            for (int i = 0; i < ContentHolder.childCount; i++)
            {
                var aId = BankingPage.instance.accounts[AccountsListDropdown.value].AccountDetails.accountID;
                if (ContentHolder.GetChild(i).GetComponent<AccountStatementTableElement>().transactionData.bankAccountId == aId)
                {
                    ContentHolder.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    ContentHolder.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }
    public List<string> transcationIds = new List<string>();
    private Coroutine loadRoutine;
    /// <summary>
    /// Clears the table, then requests each date in DatesToSearch order, one request at a time. The
    /// date key joins day, month and year with no padding, so 5 March 2024 gives "532024". Only the
    /// keys of the returned map are used, as transaction ids. A failed request or a node that
    /// deserializes to null adds no rows.
    /// </summary>
    private IEnumerator GetDateWiseBillsAsync()
    {
        LoadingBar.SetActive(true);
        transcationIds.Clear();
        // Destroy takes effect at the end of the frame, so childCount stays fixed during this loop
        // and every old row is reached.
        for (int i = 0; i < ContentHolder.childCount; i++)
        {
            Destroy(ContentHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < DatesToSearch.Count; i++)
        {
            string dateKey;
            dateKey = DatesToSearch[i].day.ToString() + DatesToSearch[i].month.ToString() + DatesToSearch[i].year;

            string databaseUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/DateWiseTransactions/" + dateKey + ".json";
            using (UnityWebRequest request = UnityWebRequest.Get(databaseUrl))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    string jsonResult = request.downloadHandler.text;

                    Dictionary<string, string> transactions = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonResult);


                    if (transactions != null)
                    {
                        transcationIds.AddRange(transactions.Keys);
                        foreach (string transaction in transactions.Keys)
                        {
                            // Each new row becomes the first child, so the table ends up in
                            // reverse fetch order, with the oldest date's rows at the top. The row
                            // gets only its id here; the filter and export later read its
                            // transactionData.
                            GameObject go = Instantiate(TransactionTableElement);
                            go.transform.SetParent(ContentHolder.transform, false);
                            go.transform.SetSiblingIndex(0);
                            go.GetComponent<AccountStatementTableElement>().transactionId = transaction;
                        }
                    }
                }
            }

        }
        LoadingBar.SetActive(false);
    }


    /// <summary>
    /// Does all of its work in the save-dialog callback, using the path returned there. With no
    /// rows it logs an error and stops; it also needs at least one entry in DatesToSearch.
    /// </summary>
    public void ExportToPdf()
    {
        BrowserProperties bp = new BrowserProperties();
        bp.filter = "pdf files (*.pdf)|*.pdf";
        bp.filterIndex = 0;
        new AnotherFileBrowser.Windows.FileBrowser().SaveFileBrowser(bp, "Statement", ".pdf", (result) =>
        {
           
            var filePath = result; 
            if (ContentHolder.childCount == 0)
            {
                ErrorHandler.LogError("No transaction history");
                return;
            }
            // Sorting by !activeSelf puts shown rows before hidden ones, then sorts by parsed date
            // and TransactionID. Moving each row to the last sibling in that order makes the child
            // order match the sort.
            foreach (var row in ContentHolder.GetComponentsInChildren<AccountStatementTableElement>(true).OrderBy(r => !r.gameObject.activeSelf).ThenBy(r => ApplicationManager.instance.parseDate(r.transactionData.Date)).ThenBy(r => r.transactionData.TransactionID).ToList())
                row.transform.SetAsLastSibling(); // shown rows, oldest first: the opening balance is the first row's
            AccountStatementData data = new AccountStatementData();
            var selectedOption = AccountsListDropdown.options[AccountsListDropdown.value].text;

            // An index below the account count is a real account, so its name, number and holder
            // fill the header; Cash and All set only accountName.
            if (selectedOption != "Cash" && selectedOption != "All")
            {
                data.accountName = BankingPage.instance.accounts[AccountsListDropdown.value].AccountDetails.AccountName;
                data.accountNumber = BankingPage.instance.accounts[AccountsListDropdown.value].AccountDetails.AccountNumber;
                data.accountHolderName = BankingPage.instance.accounts[AccountsListDropdown.value].AccountDetails.AccountHolderName;
            }
            else
            {
                if (selectedOption == "Cash")
                {
                    data.accountName = "Cash";
                }
                if (selectedOption == "All")
                {
                    data.accountName = "All";
                }
            }          
            // After sorting, the first child is the earliest shown row, so its closing balance
            // minus its amount is the balance before it. For example, a closing balance of 1500
            // after an amount of 200 gives an opening balance of 1300.
            double previousBalance = ContentHolder.transform.GetChild(0).GetComponent<AccountStatementTableElement>().transactionData.closingBalance - ContentHolder.transform.GetChild(0).GetComponent<AccountStatementTableElement>().transactionData.amount;
            data.openingBalance = previousBalance;
            data.dateFrom = ApplicationManager.instance.GetDoubleDigitFromSingle(DatesToSearch[DatesToSearch.Count-1].day.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(DatesToSearch[DatesToSearch.Count-1].month.ToString()) + "/" + DatesToSearch[DatesToSearch.Count-1].year.ToString();
            data.dateTo = ApplicationManager.instance.GetDoubleDigitFromSingle(DatesToSearch[0].day.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(DatesToSearch[0].month.ToString()) + "/" + DatesToSearch[0].year.ToString();
            var transactionData = new List<TransactionDetails>();
            var accounts = new List<string>();
            // Only rows active in the hierarchy are exported, in sorted order. Each row's
            // RefNumber text goes into reference at the same index as its transaction.
            for (int i = 0; i < ContentHolder.transform.childCount; i++)
            {
                if (ContentHolder.GetChild(i).gameObject.activeInHierarchy)
                {
                    transactionData.Add(ContentHolder.GetChild(i).GetComponent<AccountStatementTableElement>().transactionData);
                    accounts.Add(ContentHolder.GetChild(i).GetComponent<AccountStatementTableElement>().RefNumber.text);
                }
            }
            data.transactionDetails = transactionData.ToArray();
            data.reference = accounts.ToArray();            
            PrintingManager.instance.PrintAccountStatement(data,filePath);
          
        });
    }


}

/// <summary>
/// Carries the header fields and rows of one printed statement; transactionDetails and reference
/// are parallel arrays filled from the same rows.
/// </summary>
[Serializable]
public class AccountStatementData
{
    private bool allAccounts;    
    public string accountName;    
    public double openingBalance;   
    public string accountNumber;
    public string accountHolderName;
    public string dateFrom, dateTo;
    public TransactionDetails[] transactionDetails;
    public string[] reference;
}
