/*
 * Runs the contra voucher screen: a form that moves an amount between two bank accounts or cash,
 * and a list of earlier contras for a chosen period. RefreshAccountDropdown fills both account
 * dropdowns from BankingPage.instance.accounts and appends "Cash". GetAccountIdForOption maps a
 * dropdown index back to an account with the same skipping rule, so the two must stay in step.
 * SaveTransaction builds a ContraData record plus a debit and a credit TransactionDetails, wraps
 * them with their database paths in one JSON payload and posts it through SaveContraAsync.
 * OnValueChanged turns the period dropdown into day keys, LoadRecentContraAsync spawns a
 * ContraElement row per contra id found, and FixedUpdate reloads when a custom range changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
public class ContraVoucher : MonoBehaviour
{
    public TMP_Dropdown AccountFromSelectDropdown;
    public TMP_Dropdown PaymentSourceDropdown;
    public TMP_InputField AmountToTransferInput;
    public TMP_Dropdown AccountToSelectDropdown;
    public TMP_InputField RemarksInput;
    public CalenderInput TransferDateInput;

    [Header("Old contra page")]
    public GameObject ContraElement;
    public RectTransform tableContentHolder;
    public TMP_Dropdown TimePeriodDropdown;
    public GameObject LoadingBarTransaction;
    public GameObject TimePeriodSelect;
    public CalenderInput dateFrom;
    public CalenderInput dateTo;
    IEnumerator Start()
    {
        // Subscribes only once BankingPage.instance exists, because the handler reads that
        // instance's account list. From then on, whenever BankingPage raises OnAccountsLoaded,
        // both dropdowns are rebuilt.
        yield return new WaitUntil(() => BankingPage.instance != null);
        BankingPage.OnAccountsLoaded += RefreshAccountDropdown;
    }

    public void ClearContraPage()
    {
        // The account dropdowns and the source dropdown go back to their first option, and the
        // transfer date is set to today's day, month and year.
        AccountFromSelectDropdown.value = 0;
        AccountFromSelectDropdown.RefreshShownValue();
        PaymentSourceDropdown.value = 0;
        AmountToTransferInput.text = string.Empty;
        TransferDateInput.day = DateTime.Now.Day;
        TransferDateInput.month = DateTime.Now.Month;
        TransferDateInput.year = DateTime.Now.Year;

        AccountToSelectDropdown.value = 0;
        AccountToSelectDropdown.RefreshShownValue();
        RemarksInput.text = string.Empty;
    }
    public void RefreshAccountDropdown()
    {
        // The options are rebuilt from scratch, one for each account whose AccountDetails is
        // non-null, in list order. The same OptionData object is added to both dropdowns.
        AccountFromSelectDropdown.options.Clear();
        AccountToSelectDropdown.options.Clear();
        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            if (BankingPage.instance.accounts[i].AccountDetails != null)
            {
                TMP_Dropdown.OptionData OD = new TMP_Dropdown.OptionData();
                // With accounts [A, one with null details, B] the options become A, B, Cash at
                // indices 0, 1, 2, and GetAccountIdForOption(1) returns B's id.
                OD.text = BankingPage.instance.accounts[i].AccountDetails.AccountName + ": " + BankingPage.instance.accounts[i].AccountDetails.AccountHolderName; ;
                AccountFromSelectDropdown.options.Add(OD);
                AccountToSelectDropdown.options.Add(OD);
            }
        }
        AccountFromSelectDropdown.RefreshShownValue();
        AccountToSelectDropdown.RefreshShownValue();

        // Cash is appended after every account option, so it is the final entry, and
        // SaveTransaction recognises it by its text rather than by its index.
        TMP_Dropdown.OptionData OD1 = new TMP_Dropdown.OptionData();
        OD1.text = "Cash";
        AccountFromSelectDropdown.options.Add(OD1);
        AccountToSelectDropdown.options.Add(OD1);
    }
    /// <summary>
    /// The single body posted to the contra save function. It holds the contra record, both
    /// transactions, the database path for each, the day key used by the DateWiseContra index, and
    /// the user's SoftwareDetails root.
    /// </summary>
    [System.Serializable]
    public class SavingContraPayload
    {
        public ContraData contraData;
        public string transactionDataFromPath;
        public string transactionDataToPath;
        public string contraDataPath;
        public TransactionDetails transactionAccountFromData;
        public TransactionDetails transactionAccountToData;

        public string DateWiseDate;
        public string userPath;
    }

    public void SaveTransaction()
    {
        ContraData data = new ContraData();
        // The contra id is a prefixed timestamp from ApplicationManager, and both transactions
        // point back to it through billId.
        data.contraId = "Contra_" + ApplicationManager.instance.GetCurrentTimeStamp();
        data.date = TransferDateInput.DateDisplay.text;
        data.remarks = RemarksInput.text;
        data.bankAccontFromId = "Cash";
        // The id stays the literal "Cash" unless the selected option's text is something else, in
        // which case the option index is mapped to an account id.
        if (AccountFromSelectDropdown.options[AccountFromSelectDropdown.value].text != "Cash")
        {
            data.bankAccontFromId = GetAccountIdForOption(AccountFromSelectDropdown.value);
        }
        data.bankAccountToId = "Cash";
        if (AccountToSelectDropdown.options[AccountToSelectDropdown.value].text != "Cash")
        {
            data.bankAccountToId = GetAccountIdForOption(AccountToSelectDropdown.value);
        }
        // TryParse leaves amount at 0 for text that isn't a number, but the double.Parse calls
        // below throw on the same text, so SaveTransaction stops before any request is sent.
        double.TryParse(AmountToTransferInput.text, out data.amount);

        TransactionDetails transactionAccountFrom = new TransactionDetails();
        // The suffixes Transaction_1 for the outgoing side and Transaction_2 for the incoming side
        // keep the two ids distinct even if both timestamp calls return the same value.
        transactionAccountFrom.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction_1";
        // The source side is stored negative and the destination positive, so transferring 500
        // gives -500 on the from account and +500 on the to account.
        transactionAccountFrom.amount = -1 * double.Parse(AmountToTransferInput.text);
        transactionAccountFrom.Date = TransferDateInput.DateDisplay.text;
        // Time is the local hour and minute without padding, so 9:05 is stored as "9:5".
        transactionAccountFrom.Time = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
        transactionAccountFrom.selfTransfer = true;
        // Each side records the other account as selfTransferAccountId: the debit names the
        // destination and the credit names the source.
        transactionAccountFrom.selfTransferAccountId = data.bankAccountToId;
        // This stores the payment source dropdown's index, not its label.
        transactionAccountFrom.source = PaymentSourceDropdown.value;
        transactionAccountFrom.remarks = RemarksInput.text;
        if (AccountFromSelectDropdown.options[AccountFromSelectDropdown.value].text != "Cash")
        {
            transactionAccountFrom.bankAccountId = GetAccountIdForOption(AccountFromSelectDropdown.value);
        }
        else
        {
            transactionAccountFrom.bankAccountId = "Cash";
        }
        transactionAccountFrom.billId = data.contraId;
        string dataTransactionFrom = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transactionAccountFrom.TransactionID;

        string userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
        CustomerPersonalDetails cpd = new CustomerPersonalDetails();
        // Day key for the DateWiseContra index, joining day, month and year with no padding or
        // separators, so day 5 of month 3 gives "53" followed by the year. OnValueChanged builds
        // its keys the same way, and the two must match for saved contras to appear in the list.
        string DateWiseDate = TransferDateInput.day.ToString() + TransferDateInput.month.ToString() + TransferDateInput.year.ToString();

        TransactionDetails transactionAccountTo = new TransactionDetails();
        transactionAccountTo.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction_2";
        transactionAccountTo.amount = double.Parse(AmountToTransferInput.text);
        transactionAccountTo.Date = TransferDateInput.DateDisplay.text;
        transactionAccountTo.Time = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
        transactionAccountTo.selfTransfer = true;
        transactionAccountTo.selfTransferAccountId = data.bankAccontFromId;
        transactionAccountTo.source = PaymentSourceDropdown.value;
        transactionAccountTo.remarks = RemarksInput.text;
        if (AccountToSelectDropdown.options[AccountToSelectDropdown.value].text != "Cash")
        {
            transactionAccountTo.bankAccountId = GetAccountIdForOption(AccountToSelectDropdown.value);
        }
        else
        {
            transactionAccountTo.bankAccountId = "Cash";
        }
        transactionAccountTo.billId = data.contraId;
        // These link the contra record to both transactions, and ContraElement uses them to fetch
        // the transactions back.
        data.transactionIdOut = transactionAccountFrom.TransactionID;
        data.transactionIdIn = transactionAccountTo.TransactionID;
        string dataTransactionTo = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transactionAccountTo.TransactionID;

        var payload = new SavingContraPayload
        {
            contraData = data,
            transactionDataFromPath = dataTransactionFrom,
            transactionDataToPath = dataTransactionTo,

            transactionAccountFromData = transactionAccountFrom,
            transactionAccountToData = transactionAccountTo,
            DateWiseDate = DateWiseDate,
            userPath = userPath,
            contraDataPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Vouchers/Contra/ContraData/" + data.contraId,
        };

        string finalJson = Newtonsoft.Json.JsonConvert.SerializeObject(payload);


        StartCoroutine(SaveContraAsync(finalJson));
    }

    /// <summary>
    /// Returns the accountID of the optionIndex-th account with non-null AccountDetails, counting
    /// from 0, using the same filter as RefreshAccountDropdown. An index past the last such
    /// account, such as the trailing Cash option, returns null.
    /// </summary>
    private string GetAccountIdForOption(int optionIndex)
    {
        int shown = -1;
        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            if (BankingPage.instance.accounts[i].AccountDetails != null)
            {
                shown++;
                if (shown == optionIndex)
                {
                    return BankingPage.instance.accounts[i].AccountDetails.accountID;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Posts the JSON as UTF-8 to the URL in UrlManagement.instance.contraSaveFunction. On success
    /// it reloads the accounts, logs through ErrorHandler.Log and clears the form; on failure the
    /// form stays filled and the response body is logged as an error.
    /// </summary>
    public IEnumerator SaveContraAsync(string jsonData)
    {
        string url = UrlManagement.instance.contraSaveFunction;

        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                BankingPage.instance.LoadAccounts();
                ErrorHandler.Log("Contra saved");
                ClearContraPage();
            }
            else
            {
                Debug.LogError("Failed to save transaction :" + request.downloadHandler.text);
            }
        }
    }
    /// <summary>
    /// Turns the period dropdown into day keys in the unpadded day+month+year form. 0 is today; 1
    /// is every day from today back to the latest Monday, or today alone on a Monday; 2 is day 1 of
    /// the current month through today; 3 is the inclusive range between the dateFrom and dateTo
    /// pickers. Any other value leaves the list empty, which still clears the table.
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
                DateTime dateTime = DateTime.Now;
                // Walks back from today and adds each day until a Monday has been added, so a
                // Thursday yields Thursday, Wednesday, Tuesday and Monday.
                for (; ; dateTime = dateTime.AddDays(-1))
                {
                    dates.Add(dateTime.Day.ToString() + dateTime.Month.ToString() + dateTime.Year.ToString());
                    if (dateTime.DayOfWeek == DayOfWeek.Monday)
                    {
                        break;
                    }
                }
            }
        }
        if (TimePeriodDropdown.value == 2)
        {
            for (int i1 = 1; i1 <= DateTime.Now.Day; i1++)
            {
                dates.Add(i1.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
        }
        if (TimePeriodDropdown.value == 3)
        {
            // An impossible day for the month makes the DateTime constructor throw, and if
            // dateFrom is after dateTo the loop adds nothing.
            DateTime dateFroms = new DateTime(year: dateFrom.year, month: dateFrom.month, day: dateFrom.day);
            DateTime dateTos = new DateTime(year: dateTo.year, month: dateTo.month, day: dateTo.day);
            for (DateTime dateTime = dateFroms; dateTime <= dateTos; dateTime = dateTime.AddDays(1))
            {
                dates.Add(dateTime.Day.ToString() + dateTime.Month.ToString() + dateTime.Year.ToString());
            }
        }

        StartCoroutine(LoadRecentContraAsync(dates));
    }


    /// <summary>
    /// Clears the table, then requests each day key in turn under DateWiseContra, skipping a day
    /// whose request fails or whose body is "null". Each day's JSON is a string-to-string map whose
    /// values are contra ids, and each id gets one ContraElement row that loads its own details.
    /// </summary>
    public IEnumerator LoadRecentContraAsync(List<string> dates)
    {
        for (int ij = 0; ij < tableContentHolder.childCount; ij++)
        {
            // Destroy takes effect at the end of the frame, so childCount and the child indices
            // stay stable while this loop runs.
            Destroy(tableContentHolder.GetChild(ij).gameObject);
        }
        LoadingBarTransaction.SetActive(true);
        foreach (string s in dates)
        {
            string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Vouchers/Contra/DateWiseContra/" + s + ".json";
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    string result = request.downloadHandler.text;
                    if (result != null && result != "null")
                    {

                        Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                        foreach (var q in data.Values)
                        {

                            GameObject itemElement = Instantiate(ContraElement);
                            // Passing false keeps the prefab's local layout under the table
                            // instead of its world position.
                            itemElement.transform.SetParent(tableContentHolder, false);
                            // contraId is set right after Instantiate, before the row's Start
                            // runs, and Start needs it to find its record.
                            itemElement.GetComponent<ContraElement>().contraId = q;

                        }
                    }

                }

            }
        }
        // The loading bar stays on until every day has been requested.
        LoadingBarTransaction.SetActive(false);
    }

    /// <summary>
    /// Runs every physics step and shows the custom range picker only for option 3. In that mode it
    /// reloads when both calendar popups are closed and either date differs from the last one seen.
    /// </summary>
    private void FixedUpdate()
    {
        TimePeriodSelect.SetActive(TimePeriodDropdown.value == 3);

        try
        {
            if (TimePeriodDropdown.value == 3 && !dateFrom.calender.gameObject.activeInHierarchy && !dateTo.calender.gameObject.activeInHierarchy)
            {
                string currentDateFrom = dateFrom.day.ToString() + "/" + dateFrom.month.ToString() + "/" + dateFrom.year.ToString();
                string currentDateTo = dateTo.day.ToString() + "/" + dateTo.month.ToString() + "/" + dateTo.year.ToString();

                // lastDateFrom and lastDateTo start null, so the first pass in mode 3 always
                // counts as a change. A range whose end is before its start is recorded but not
                // loaded.
                if (currentDateFrom != lastDateFrom || currentDateTo != lastDateTo)
                {
                    // If a picked date is invalid the constructor throws and the catch logs it.
                    // The last-seen values are then not updated, so the same check and log repeat
                    // on the next step.
                    DateTime dateFroms = new DateTime(year: dateFrom.year, month: dateFrom.month, day: dateFrom.day);
                    DateTime dateTos = new DateTime(year: dateTo.year, month: dateTo.month, day: dateTo.day);
                    if (dateTos >= dateFroms)
                    {
                        OnValueChanged();
                    }
                }

                // Update last known values
                lastDateFrom = currentDateFrom;
                lastDateTo = currentDateTo;
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex);
        }
    }
    /// <summary>
    /// The last custom range seen by FixedUpdate, as unpadded day/month/year strings.
    /// </summary>
    string lastDateFrom, lastDateTo;
}
