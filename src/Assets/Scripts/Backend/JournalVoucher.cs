/*
 * Runs a journal voucher screen that moves an amount from a paying account to a receiving account,
 * and lists the journals saved for a chosen period. When the balance sheet reports it has loaded,
 * OnBalanceSheetRefreshed rebuilds the asset and liability maps and both source dropdowns;
 * SaveJournalVoucher later turns the dropdown indices back into entries by position, so the maps
 * and the dropdowns must stay in step. SaveJournalVoucher packs the form into a JournalPayload
 * with an outgoing side and an incoming side, each either a balance-sheet ledger or a bank/cash
 * transaction. SaveJournalAsync posts that payload as JSON, then clears the form and reloads the
 * balance sheet. For the history list, OnValueChanged turns the period dropdown into date keys and
 * LoadRecentJournalAsync fetches the journal ids stored under each key, while FixedUpdate starts
 * that load for a custom range.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using PimDeWitte.UnityMainThreadDispatcher;
using System;

/// <summary>
/// Relies on scene wiring: every public UI field must be assigned, and DatabaseManager,
/// BankingPage, ApplicationManager and UrlManagement must expose their instances before vouchers
/// are saved or loaded.
/// </summary>
public class JournalVoucher : MonoBehaviour
{
    public BalanceSheet balanceSheet;
    public GameObject LoadingBar;
    [Header("Creating voucher")]
    public TMP_Dropdown OutSourceType;
    public TMP_Dropdown paymentSource;
    public TMP_InputField AmountInput;
    public CalenderInput dateSelect;
    public TMP_Dropdown InSourceType;
    public TMP_Dropdown ReceiverSource;
    public TMP_InputField Remarks;
    /// <summary>
    /// Maps each asset entry to the name of its balance-sheet category. The category name appears
    /// in the dropdown text and in the ledger path, and the entry's position in enumeration is the
    /// option index in the asset dropdowns.
    /// </summary>
    public Dictionary<BalanceSheetData.EntryInfo, string> assetsEntries = new Dictionary<BalanceSheetData.EntryInfo, string>();
    /// <summary>
    /// Same mapping for capital and liability categories; it feeds the dropdowns when their type is
    /// 1.
    /// </summary>
    public Dictionary<BalanceSheetData.EntryInfo, string> LiabilitiesEntries = new Dictionary<BalanceSheetData.EntryInfo, string>();

    [Header("Old journal page")]
    public GameObject journalElement;
    public RectTransform tableContentHolder;
    public TMP_Dropdown TimePeriodDropdown;
    public GameObject LoadingBarTransaction;
    public GameObject TimePeriodSelect;
    public CalenderInput dateFrom;
    public CalenderInput dateTo;
    /// <summary>
    /// Holds the last custom range seen by FixedUpdate as unpadded "d/m/yyyy" strings, so a reload
    /// starts only when a picker value actually changes.
    /// </summary>
    private string lastDateFrom;
    private string lastDateTo;

    // Start is called before the first frame update
    void Start()
    {
        // The handler is attached to a static event, so every balance-sheet load refreshes this
        // page's entry maps and dropdowns, even while the page is hidden.
        BalanceSheet.OnBalancesheetLoaded += OnBalanceSheetRefreshed;
    }

    /// <summary>
    /// Polls every physics step instead of reacting to picker events: it shows the custom-range
    /// pickers only for period option 3, and it reloads the list when that range changes.
    /// </summary>
    private void FixedUpdate()
    {
        // Option 3 of the period dropdown is the custom range; options 0, 1 and 2 need no date
        // pickers.
        if (TimePeriodDropdown.value == 3) TimePeriodSelect.SetActive(true);
        else TimePeriodSelect.SetActive(false);

        // The DateTime constructors below throw on impossible day/month/year combinations. The
        // catch logs the error and skips the reload instead of halting the polling loop.
        try
        {
            // Waits until both calendar popups are closed, so the list does not reload on every
            // intermediate click while the user is still picking a date.
            if (TimePeriodDropdown.value == 3 && !dateFrom.calender.gameObject.activeInHierarchy && !dateTo.calender.gameObject.activeInHierarchy)
            {
                string currentFrom = $"{dateFrom.day}/{dateFrom.month}/{dateFrom.year}";
                string currentTo = $"{dateTo.day}/{dateTo.month}/{dateTo.year}";
                // only proceed if changed
                if (currentFrom != lastDateFrom || currentTo != lastDateTo)
                {
                    // Builds real dates so the range can be compared chronologically; string
                    // comparison would put "10/3/2024" before "9/3/2024".
                    DateTime fromDate = new DateTime(dateFrom.year, dateFrom.month, dateFrom.day);
                    DateTime toDate = new DateTime(dateTo.year, dateTo.month, dateTo.day);

                    // The comparison is strict, so a range whose end is on or before its start,
                    // for example 1/3/2024 to 1/3/2024, loads nothing. The cache below is still
                    // updated, so that range is not rechecked until a date changes.
                    if (toDate > fromDate)
                    {
                        // call once per change
                        OnValueChanged();
                    }
                    // update cache so we don't repeat
                    lastDateFrom = currentFrom;
                    // Because the cache is written only after a successful parse, a date that
                    // throws is retried on every step until it becomes valid.
                    lastDateTo = currentTo;
                }
            }
        }
        catch (Exception e)
        {
            // Errors are only logged, so a bad date keeps the previous list on screen.
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Turns the period option into date keys in the unpadded day+month+year form used under
    /// DateWiseJournal, then starts the load; for example 5 March 2024 becomes "532024". An option
    /// outside 0 to 3 yields an empty list, which simply clears the table.
    /// </summary>
    public void OnValueChanged()
    {
        // time period selection
        List<string> dates = new List<string>();
        if (TimePeriodDropdown.value == 0)
        {
            // Option 0 is today only, giving a single key.
            dates.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
        }
        if (TimePeriodDropdown.value == 1)
        {
            // Option 1 is the current week back to Monday. On a Monday only today is added;
            // otherwise the loop below walks backwards.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday)
                dates.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            else
            {
                // Runs with no loop condition and stops after adding the first Monday it reaches;
                // for example, on a Wednesday it adds Wednesday, Tuesday and Monday, which is
                // three keys, newest first.
                for (DateTime i = DateTime.Now; ; i = i.AddDays(-1.0))
                {
                    dates.Add(i.Day.ToString() + i.Month.ToString() + i.Year.ToString());
                    if (i.DayOfWeek == DayOfWeek.Monday) break;
                }
            }
        }
        if (TimePeriodDropdown.value == 2)
        {
            // Option 2 is month to date: on the 4th this adds the keys for days 1, 2, 3 and 4 of
            // the current month.
            for (int i = 1; i <= DateTime.Now.Day; i++)
            {
                dates.Add(i.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
        }
        if (TimePeriodDropdown.value == 3)
        {
            // Option 3 reads the pickers directly. FixedUpdate calls it only when the end is after
            // the start; a direct call with the end before the start adds no keys.
            DateTime startDate = new DateTime(dateFrom.year, dateFrom.month, dateFrom.day);
            DateTime endDate = new DateTime(dateTo.year, dateTo.month, dateTo.day);

            // Includes both ends, so 1 March to 3 March gives three keys; the inner break stops at
            // the end date exactly as the loop condition would.
            for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
            {
                dates.Add(date.Day.ToString() + date.Month.ToString() + date.Year.ToString());
                if (date == endDate) break;
            }
        }
        // The list is passed to a coroutine because each date needs its own web request.
        StartCoroutine(LoadRecentJournalAsync(dates));
    }

    /// <summary>
    /// Journal record sent inside JournalPayload. The two source types hold the dropdown indices (0
    /// asset, 1 liability, 2 bank/cash), the subtypes hold the category name or "BankAccount", and
    /// the ids hold the entry name, the bank account id or "Cash".
    /// </summary>
    [System.Serializable]
    public class JournalData
    {
        public int paymentSourceType;
        public string paymentSourceSubType;
        public string paymentId;
        public double amount;

        public int receiverSourceType;
        public string receiverSourceSubType;
        public string receiverId;

        public string journalId; // will also be the id for any transactions or ledgers made from this voucher
        public string date;
        public string remarks;
    }

    /// <summary>
    /// Everything one save sends in a single POST. For each side, either the ledger fields or the
    /// transaction fields are filled, and the other pair stays null; the paths are relative to the
    /// user id, not full URLs.
    /// </summary>
    public class JournalPayload
    {
        public JournalData journalData;

        public BalanceSheetData.LedgerData LedgerOut;
        public string ledgerOutPath;

        public TransactionDetails transactionOut;
        public string transactionOutPath;

        public BalanceSheetData.LedgerData LedgerIn;
        public string ledgerInPath;

        public TransactionDetails transactionIn;
        public string transactionInPath;

        public string dateWiseDate;
        public string userPath;
        public string journalDataPath;
        /// <summary>
        /// Both flags start true and are cleared by SaveJournalVoucher when that side is a bank
        /// account or cash, marking that the side is carried by a transaction rather than a ledger.
        /// </summary>
        public bool isLedgerOut = true;
        public bool isLedgerIn = true;
    }

    public IEnumerator LoadRecentJournalAsync(List<string> dates)
    {
        // Destroy is deferred until the end of the frame, so the children stay in place and
        // indexing by childCount still visits each old row once.
        for (int i = 0; i < tableContentHolder.childCount; i++)
        {
            Destroy(tableContentHolder.GetChild(i).gameObject);
        }
        LoadingBarTransaction.SetActive(true);

        foreach (string date in dates)
        {
            // Requests run one after another, so the rows appear grouped in the order of the date
            // list; for the week option that means newest day first.
            string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Vouchers/Journal/DateWiseJournal/" + date + ".json";
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    string json = request.downloadHandler.text;

                    // A missing node comes back as the literal text "null", which means that date
                    // has no journals and is skipped; failed requests are also skipped, with no
                    // message.
                    if (json != null && json != "null")
                    {
                        // Each date node is read as a map of string keys to journal ids; only the
                        // ids are used, one row per id, and each row is left to resolve its own
                        // details from journalId.
                        var data = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                        foreach (var ids in data.Values)
                        {
                            GameObject newJournalElement = Instantiate(journalElement);
                            newJournalElement.transform.SetParent(tableContentHolder, false);
                            newJournalElement.GetComponent<JournalElement>().journalId = ids;
                        }
                    }
                }
            }
        }
        LoadingBarTransaction.SetActive(false);
    }

    /// <summary>
    /// Rebuilds both entry maps from the current balance sheet and then rebuilds both dropdowns.
    /// The dropdowns must be rebuilt afterwards so their option indices match positions in the new
    /// maps.
    /// </summary>
    public void OnBalanceSheetRefreshed()
    {
        assetsEntries.Clear();
        LiabilitiesEntries.Clear();
        if (balanceSheet.balanceSheetData.AccountsRecievable != null && balanceSheet.balanceSheetData.AccountsRecievable.Count > 0)
            foreach (var item in balanceSheet.balanceSheetData.AccountsRecievable)
            {
                // Asset categories are added in a fixed order (receivables, fixed assets,
                // investments), which becomes the order of the asset options. An EntryInfo that is
                // already in the map would make Add throw and stop the rebuild.
                assetsEntries.Add(item.Value, "AccountsRecievable");
            }
        if (balanceSheet.balanceSheetData.FixedAssets != null && balanceSheet.balanceSheetData.FixedAssets.Count > 0)
            foreach (var item in balanceSheet.balanceSheetData.FixedAssets)
            {
                assetsEntries.Add(item.Value, "FixedAssets");
            }
        if (balanceSheet.balanceSheetData.Investments != null && balanceSheet.balanceSheetData.Investments.Count > 0)
            foreach (var item in balanceSheet.balanceSheetData.Investments)
            {
                assetsEntries.Add(item.Value, "Investments");
            }

        if (balanceSheet.balanceSheetData.Capital != null && balanceSheet.balanceSheetData.Capital.Count > 0)
            foreach (var item in balanceSheet.balanceSheetData.Capital)
            {
                LiabilitiesEntries.Add(item.Value, "Capital");
            }
        if (balanceSheet.balanceSheetData.TaxPayable != null && balanceSheet.balanceSheetData.TaxPayable.Count > 0)
            foreach (var item in balanceSheet.balanceSheetData.TaxPayable)
            {
                LiabilitiesEntries.Add(item.Value, "TaxPayable");
            }
        if (balanceSheet.balanceSheetData.AccountsPayable != null && balanceSheet.balanceSheetData.AccountsPayable.Count > 0)
            foreach (var item in balanceSheet.balanceSheetData.AccountsPayable)
            {
                LiabilitiesEntries.Add(item.Value, "AccountsPayable");
            }
        if (balanceSheet.balanceSheetData.Loans != null && balanceSheet.balanceSheetData.Loans.Count > 0)
            foreach (var item in balanceSheet.balanceSheetData.Loans)
            {
                LiabilitiesEntries.Add(item.Value, "Loans");
            }
        if (balanceSheet.balanceSheetData.AdditionalLiabilities != null && balanceSheet.balanceSheetData.AdditionalLiabilities.Count > 0)
            foreach (var item in balanceSheet.balanceSheetData.AdditionalLiabilities)
            {
                LiabilitiesEntries.Add(item.Value, "AdditionalLiabilities");
            }
        // Both dropdowns are refreshed even if the user had one open, and each resets to its first
        // option.
        OnPaymentSourceChanged();
        OnReceiverSourceChanged();
    }
    /// <summary>
    /// Refills the paying-account dropdown for the chosen type: 0 lists assets, 1 lists
    /// liabilities, and 2 lists bank accounts followed by Cash. Any other type leaves the dropdown
    /// empty.
    /// </summary>
    public void OnPaymentSourceChanged()
    {
        paymentSource.options.Clear();
        if (OutSourceType.value == 0)
        {
            foreach (var item in assetsEntries)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = item.Key.entryName + " : " + item.Value;
                paymentSource.options.Add(option);
            }
        }
        if (OutSourceType.value == 1)
        {
            foreach (var item in LiabilitiesEntries)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = item.Key.entryName + " : " + item.Value;
                paymentSource.options.Add(option);
            }
        }
        if (OutSourceType.value == 2)
        {
            // Bank options are added in the same order as BankingPage.instance.accounts, so option
            // i is accounts[i] when the save reads it back.
            for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = BankingPage.instance.accounts[i].AccountDetails.AccountName + " : " + BankingPage.instance.accounts[i].AccountDetails.AccountHolderName;
                paymentSource.options.Add(option);
            }
            // Default option : Cash
            TMP_Dropdown.OptionData optionDefault = new TMP_Dropdown.OptionData();
            // Cash is always appended after the bank accounts, so its index equals accounts.Count,
            // and the save identifies it by its text rather than by index.
            optionDefault.text = "Cash";
            paymentSource.options.Add(optionDefault);
        }
        // Resetting to 0 and refreshing the caption keeps the visible label from showing an option
        // from the previous list.
        paymentSource.value = 0;
        paymentSource.RefreshShownValue();
    }
    /// <summary>
    /// Mirror of OnPaymentSourceChanged for the receiving side, using InSourceType and
    /// ReceiverSource with the same option order and the same trailing Cash option.
    /// </summary>
    public void OnReceiverSourceChanged()
    {
        ReceiverSource.options.Clear();
        if (InSourceType.value == 0)
        {
            foreach (var item in assetsEntries)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = item.Key.entryName + " : " + item.Value;
                ReceiverSource.options.Add(option);
            }
        }
        if (InSourceType.value == 1)
        {
            foreach (var item in LiabilitiesEntries)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = item.Key.entryName + " : " + item.Value;
                ReceiverSource.options.Add(option);
            }
        }

        if (InSourceType.value == 2)
        {
            for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = BankingPage.instance.accounts[i].AccountDetails.AccountName + " : " + BankingPage.instance.accounts[i].AccountDetails.AccountHolderName;
                ReceiverSource.options.Add(option);
            }
            // Default option : Cash
            TMP_Dropdown.OptionData optionDefault = new TMP_Dropdown.OptionData();
            optionDefault.text = "Cash";
            ReceiverSource.options.Add(optionDefault);
        }

        ReceiverSource.value = 0;
        ReceiverSource.RefreshShownValue();
    }


    /// <summary>
    /// Reads the form into a JournalPayload and starts the upload. A side of type 0 or 1 becomes a
    /// ledger under that balance-sheet entry; a side of type 2 becomes a bank/cash transaction.
    /// Each side's counterpart is recorded on its ledger.
    /// </summary>
    public void SaveJournalVoucher()
    {
        var data = new JournalPayload();
        var journalData = new JournalData();

        journalData.remarks = Remarks.text;
        journalData.paymentSourceType = OutSourceType.value;

        if (OutSourceType.value == 0)
        {
            // ElementAt walks the dictionary to the dropdown index, which matches because
            // OnPaymentSourceChanged built the options by enumerating this same map.
            journalData.paymentSourceSubType = assetsEntries.ElementAt(paymentSource.value).Value;
            journalData.paymentId = assetsEntries.ElementAt(paymentSource.value).Key.entryName;
        }
        else if (OutSourceType.value == 1)
        {
            journalData.paymentSourceSubType = LiabilitiesEntries.ElementAt(paymentSource.value).Value;
            journalData.paymentId = LiabilitiesEntries.ElementAt(paymentSource.value).Key.entryName;
        }
        else if (OutSourceType.value == 2)
        {
            // A bank or cash payer writes no outgoing ledger, so the flag is cleared here to tell
            // the payload to use transactionOut.
            data.isLedgerOut = false;
            journalData.paymentSourceSubType = "BankAccount";
            // Cash is matched by its option text because it has no entry in the accounts list.
            if (paymentSource.options[paymentSource.value].text == "Cash")
            {
                journalData.paymentId = "Cash";
            }
            else
            {
                journalData.paymentId = BankingPage.instance.accounts[paymentSource.value].AccountDetails.accountID;

            }
        }
        // A non-numeric amount stops the save here with a message, and nothing is sent. Because
        // this check has passed, the later double.Parse calls on the same text will succeed.
        if (!double.TryParse(AmountInput.text, out journalData.amount)) { ErrorHandler.Log("Please enter a valid amount"); return; }

        journalData.receiverSourceType = InSourceType.value;
        if (InSourceType.value == 0)
        {
            journalData.receiverSourceSubType = assetsEntries.ElementAt(ReceiverSource.value).Value;
            journalData.receiverId = assetsEntries.ElementAt(ReceiverSource.value).Key.entryName;
        }
        else if (InSourceType.value == 1)
        {
            journalData.receiverSourceSubType = LiabilitiesEntries.ElementAt(ReceiverSource.value).Value;
            journalData.receiverId = LiabilitiesEntries.ElementAt(ReceiverSource.value).Key.entryName;
        }
        else if (InSourceType.value == 2)
        {
            data.isLedgerIn = false;
            journalData.receiverSourceSubType = "BankAccount";
            if (ReceiverSource.options[ReceiverSource.value].text == "Cash")
            {
                journalData.receiverId = "Cash";
            }
            else
            {
                journalData.receiverId = BankingPage.instance.accounts[ReceiverSource.value].AccountDetails.accountID;
            }
        }
        // The journal id is reused as journalId on both ledgers and as billId on both
        // transactions, which links all records of one voucher together.
        journalData.journalId = "Journal_" + ApplicationManager.instance.GetCurrentTimeStamp();
        journalData.date = dateSelect.DateDisplay.text;


        // The outgoing side is built first: for an asset or liability payer, a ledger holding the
        // negated amount, so paying 500 writes -500 on the payer's ledger.
        if (OutSourceType.value == 0 || OutSourceType.value == 1)
        {
            var ledger = new BalanceSheetData.LedgerData();
            ledger.amount = -1 * journalData.amount;
            ledger.journalId = journalData.journalId;
            ledger.date = dateSelect.DateDisplay.text;
            // The counterpart type is the caption text of the receiving type option, not its
            // index.
            ledger.RespectiveAccountType = InSourceType.options[InSourceType.value].text;
            if (InSourceType.value == 0)
            {
                ledger.RespectiveAccountId = assetsEntries.ElementAt(ReceiverSource.value).Key.entryName;
            }
            else if (InSourceType.value == 1)
            {
                ledger.RespectiveAccountId = LiabilitiesEntries.ElementAt(ReceiverSource.value).Key.entryName;
            }

            else if (InSourceType.value == 2)
            {
                journalData.receiverSourceSubType = "BankAccount";
                if (ReceiverSource.options[ReceiverSource.value].text == "Cash")
                {
                    ledger.RespectiveAccountId = "Cash";
                }
                else
                {
                    ledger.RespectiveAccountId = BankingPage.instance.accounts[ReceiverSource.value].AccountDetails.accountID;
                }
            }
            // The "1" and "2" in the ledger prefixes keep the two ledgers of one voucher apart
            // even if both timestamp calls return the same value.
            ledger.ledgerId = "Ledger_1_" + ApplicationManager.instance.GetCurrentTimeStamp();

            data.LedgerOut = ledger;
            if (OutSourceType.value == 0)
            {
                // Builds the ledger path as category/entry name/Ledgers/ledger id under the user's
                // balance sheet, so the entry name must be usable as a path segment.
                data.ledgerOutPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BalanceSheet/" + assetsEntries.ElementAt(paymentSource.value).Value + "/" + assetsEntries.ElementAt(paymentSource.value).Key.entryName + "/Ledgers/" + ledger.ledgerId;
            }
            else if (OutSourceType.value == 1)
            {
                data.ledgerOutPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BalanceSheet/" + LiabilitiesEntries.ElementAt(paymentSource.value).Value + "/" + LiabilitiesEntries.ElementAt(paymentSource.value).Key.entryName + "/Ledgers/" + ledger.ledgerId;
            }
        }
        else
        {
            // For a bank or cash payer, writes a self-transfer transaction with the negated amount
            // instead of a ledger.
            var transactionOut = new TransactionDetails();
            transactionOut.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "1_Transaction";
            transactionOut.amount = -1 * double.Parse(AmountInput.text);
            transactionOut.selfTransfer = true;
            transactionOut.Date = dateSelect.DateDisplay.text;
            // Hour and minute are not zero-padded, so 9:05 is stored as "9:5".
            transactionOut.Time = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
            transactionOut.partyName = "Journal voucher transaction";
            transactionOut.source = 0;
            transactionOut.remarks = Remarks.text;
            if (paymentSource.options[paymentSource.value].text != "Cash")
            {
                transactionOut.bankAccountId = BankingPage.instance.accounts[paymentSource.value].AccountDetails.accountID;
            }
            else
            {
                transactionOut.bankAccountId = "Cash";
            }
            transactionOut.billId = journalData.journalId;
            string transactionOutPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/"+transactionOut.TransactionID;
            // The date key uses the same unpadded day+month+year form that LoadRecentJournalAsync
            // requests, built from the picker's numeric fields rather than from DateDisplay.
            string DatewiseData = dateSelect.day.ToString() + dateSelect.month.ToString() + dateSelect.year.ToString();

            data.transactionOut = transactionOut;
            data.transactionOutPath = transactionOutPath;
            data.dateWiseDate = DatewiseData;
        }

        // The incoming side mirrors the outgoing side with a positive amount: the receiver of 500
        // gets +500 on its ledger or transaction.
        if (InSourceType.value == 0 || InSourceType.value == 1)
        {
            var ledger = new BalanceSheetData.LedgerData();
            ledger.amount = journalData.amount;
            ledger.journalId = journalData.journalId;
            ledger.date = dateSelect.DateDisplay.text;
            // The counterpart for the incoming ledger is the paying side, given by the caption
            // text and id of the paying type.
            ledger.RespectiveAccountType = OutSourceType.options[OutSourceType.value].text;

            if (OutSourceType.value == 0)
            {
                ledger.RespectiveAccountId = assetsEntries.ElementAt(paymentSource.value).Key.entryName;
            }
            else if (OutSourceType.value == 1)
            {
                ledger.RespectiveAccountId = LiabilitiesEntries.ElementAt(paymentSource.value).Key.entryName;
            }

            if (OutSourceType.value == 2)
            {
                journalData.paymentSourceSubType = "BankAccount";
                if (paymentSource.options[paymentSource.value].text == "Cash")
                {
                    ledger.RespectiveAccountId = "Cash";
                }
                else
                {
                    ledger.RespectiveAccountId = BankingPage.instance.accounts[paymentSource.value].AccountDetails.accountID;
                }
            }
            // The timestamp is taken again here, separately from the Ledger_1_ id.
            ledger.ledgerId = "Ledger_2_" + ApplicationManager.instance.GetCurrentTimeStamp();

            data.LedgerIn = ledger;
            if (InSourceType.value == 0)
            {
                data.ledgerInPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BalanceSheet/" + assetsEntries.ElementAt(ReceiverSource.value).Value + "/" + assetsEntries.ElementAt(ReceiverSource.value).Key.entryName + "/Ledgers/" + ledger.ledgerId;
            }
            else if (InSourceType.value == 1)
            {
                data.ledgerInPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BalanceSheet/" + LiabilitiesEntries.ElementAt(ReceiverSource.value).Value + "/" + LiabilitiesEntries.ElementAt(ReceiverSource.value).Key.entryName + "/Ledgers/" + ledger.ledgerId;
            }
        }
        else
        {
            // For a bank or cash receiver, writes a positive self-transfer transaction.
            // dateWiseDate is set the same way here as on the outgoing side, so when both sides
            // are bank or cash they agree; when neither is, it stays null.
            var transactionIn = new TransactionDetails();
            transactionIn.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "2_Transaction";
            transactionIn.amount = double.Parse(AmountInput.text);
            transactionIn.Date = dateSelect.DateDisplay.text;
            transactionIn.Time = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
            transactionIn.partyName = "Journal voucher transaction";
            transactionIn.source = 0;
            transactionIn.remarks = Remarks.text;
            transactionIn.selfTransfer = true;
            if (ReceiverSource.options[ReceiverSource.value].text != "Cash")
            {
                transactionIn.bankAccountId = BankingPage.instance.accounts[ReceiverSource.value].AccountDetails.accountID;
            }
            else
            {
                transactionIn.bankAccountId = "Cash";
            }
            transactionIn.billId = journalData.journalId;
            string transactionInPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transactionIn.TransactionID;
            string DatewiseData = dateSelect.day.ToString() + dateSelect.month.ToString() + dateSelect.year.ToString();

            data.transactionIn = transactionIn;
            data.transactionInPath = transactionInPath;
            data.dateWiseDate = DatewiseData;
        }

        // These paths, like the ones above, are relative to the user id; only the POST URL comes
        // from UrlManagement.
        data.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
        data.journalDataPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Vouchers/Journal/JournalData/" + journalData.journalId;
        data.journalData = journalData;


        // Serializes the whole payload, including the unused null side fields, because Newtonsoft
        // includes nulls by default.
        string jsonData = JsonConvert.SerializeObject(data);
        StartCoroutine(SaveJournalAsync(jsonData));
    }

    /// <summary>
    /// Posts the serialized payload as a raw UTF-8 JSON body and shows the loading bar while the
    /// request runs.
    /// </summary>
    public IEnumerator SaveJournalAsync(string jsonData)
    {
        LoadingBar.SetActive(true);
        using (UnityWebRequest request = new UnityWebRequest(UrlManagement.instance.journalSaveFunction, "POST"))
        {
            // The JSON is encoded to UTF-8 bytes so the body matches the Content-Type header set
            // below.
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Journal saved");
                // On success, the form is cleared and the balance sheet is reloaded, so the new
                // ledger amounts appear on the balance sheet. On failure, the form keeps its
                // values, so the user can retry.
                ClearJournalPage();
                balanceSheet.LoadBalanceSheet();
            }
            else
            {
                Debug.LogError($"Failed to save Journal :" + request.downloadHandler.text);
            }
        }
        // Placed after the using block, so the loading bar is hidden after both success and
        // failure.
        LoadingBar.SetActive(false);
    }

    /// <summary>
    /// Resets the type and source dropdowns to their first options and empties the amount and
    /// remarks. The date picker is left unchanged, so consecutive vouchers keep the same date.
    /// </summary>
    public void ClearJournalPage()
    {
        OutSourceType.value = 0;
        paymentSource.value = 0;
        AmountInput.text = string.Empty;
        InSourceType.value = 0;
        ReceiverSource.value = 0;
        Remarks.text = string.Empty;
    }
}
