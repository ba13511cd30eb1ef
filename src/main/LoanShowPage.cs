/*
 * Drives the loan screens: it lists active loans, shows one loan's details and an estimate of the
 * repayment due today, records repayments, and closes loans. LoadActiveLoansAsync fetches loan ids
 * over HTTP and builds one table row per id. Each row hands its LoanData back to
 * OpenLoanDetailsPage. That method computes the next due date, accrued interest and principal due,
 * and stores them in ScheduledRepaymentDate, remainingPrincipal and currentRepaymentData.
 * OpenRepaymentPage, Update and SaveRepayment read those three fields, so OpenLoanDetailsPage must
 * run first for the current loan. Writes go out as JSON PUT requests from coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using AnotherFileBrowser.Windows;


/// <summary>
/// Component behind the loan list, loan details, repayment and close-loan panels. Every panel and
/// text field is assigned in the Inspector.
/// </summary>
public class LoanShowPage : MonoBehaviour
{
    [Header("Active loan list page")]
    public GameObject LoanShowTableElement;
    public RectTransform LoanTableContentHolder;
    public TMP_InputField SearchBar;
    /// <summary>
    /// Ids of the active loans from the last successful fetch, in the order their rows were
    /// created.
    /// </summary>
    public List<string> LoanIds = new List<string>();

    [Header("Loan details page")]
    public LoanData currentLoanData;
    public GameObject LoanDetailsPage;

    [Header("PartyInfo")]
    public TMP_Text partyNameShow;
    public TMP_Text AadhaarNumberShow;
    public TMP_Text PartyPhoneShow;
    public TMP_Text AddressShow;
    public TMP_Text GuarantorNameShow;
    public TMP_Text GuarantorPhoneShow;

    [Header("Loan Info")]
    public TMP_Text principalShow;
    public TMP_Text interestRateShow;
    public TMP_Text RepaymentCycleShow;
    public int[] paymentCycle = { 30, -1, 365, 7, 1 };
    public TMP_Text LoanTenureShow;
    public TMP_Text InterestTypeShow;
    public TMP_Text DateFromToShow;

    [Header("Repayment Info")]
    public double remainingPrincipal;
    public TMP_Text currentRepaymentShow;
    /// <summary>
    /// Suggested repayment for today: its date, total, interest and principal. OpenLoanDetailsPage
    /// builds it, and the repayment page reads it.
    /// </summary>
    public RepaymentData currentRepaymentData;
    public TMP_Text RepaymentAmountShow;
    public TMP_Text RemainingPrincipalShow;
    public TMP_Text NextRepaymentDateShow;
    public TMP_Text InterestShow;
    /// <summary>
    /// Next due date computed by OpenLoanDetailsPage. It is shown on the repayment page and saved
    /// with each repayment as the date it was due.
    /// </summary>
    public DateTime ScheduledRepaymentDate;

    [Header("Repayment Page")]
    public GameObject RepaymentPage;
    public TMP_Text ScheduledPaymentDateShow;
    public TMP_InputField PenaltyInput;
    public TMP_Text RepaymentAmountShow_PP;
    public TMP_Text InterestAmountShow_PP;
    public TMP_InputField PaymentAmountInput_PP;
    public Toggle FullyPaidToggle_PP;
    public TMP_Text PrincipalPaidShow_PP;
    public TMP_Text RemainingPrincipalShow_PP;
    public TMP_Dropdown BankAccountsList;
    public TMP_Dropdown PaymentSourceDropdown;
    public Button SaveButton;
    public GameObject LoadingBar;
    public GameObject RepaymentHistoryElement;
    public RectTransform RepaymentElementHolder;
    public GameObject AddRepaymentButton;
    public TMP_InputField ReceiversNameInput;

    [Header("Closing loan confirmation")]
    public TMP_Text OutstandingPrincipal_C;
    public TMP_Text Interest_C;
    public TMP_Text Penalty_C;
    public TMP_Text TotalRemainingsShow_C;

    public GameObject CloseLoanLoadingBar;
    public GameObject CloseLoanPage;
    public GameObject LoanClosedImage;

    // Start is called before the first frame update
    void Start()
    {
        // Fills the account dropdown once at startup. Later refreshes come through the
        // OnAccountsLoaded event subscribed in OnEnable.
        RefreshBankAccountList();
    }

    private void OnEnable()
    {
        // Reloads the list each time the page is shown. The handler is removed again in OnDisable,
        // so a hidden page does not rebuild the dropdown and repeated enables do not stack
        // handlers.
        LoadActiveLoans();
        BankingPage.OnAccountsLoaded += RefreshBankAccountList;
    }

    private void OnDisable()
    {
        BankingPage.OnAccountsLoaded -= RefreshBankAccountList;
    }

    public void LoadActiveLoans()
    { 
        StartCoroutine(LoadActiveLoansAsync());
    }

    /// <summary>
    /// Rebuilds the account dropdown so that option i is BankingPage.instance.accounts[i], with a
    /// "Cash" option appended last. SaveRepayment relies on this index alignment to map the
    /// selected value back to an account id.
    /// </summary>
    public void RefreshBankAccountList()
    {
        BankAccountsList.options.Clear();
        for(int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData();
            data.text = BankingPage.instance.accounts[i].AccountDetails.AccountName + " :" + BankingPage.instance.accounts[i].AccountDetails.AccountHolderName;
            BankAccountsList.options.Add(data);
        }

        TMP_Dropdown.OptionData cash = new TMP_Dropdown.OptionData();
        cash.text = "Cash";
        BankAccountsList.options.Add(cash);
        BankAccountsList.RefreshShownValue();
    }

    /// <summary>
    /// Shows the repayment panel for the loan opened last. The due date is written as
    /// day/month/year without padding. TimeSpan.Days truncates, so a date 1.9 days past reads
    /// "Overdue by 1 days".
    /// </summary>
    public void OpenRepaymentPage()
    {
        RepaymentPage.SetActive(true);
        DateTime RepaymentDate = ScheduledRepaymentDate;
        if (RepaymentDate < DateTime.Now)
        {
            ScheduledPaymentDateShow.text = RepaymentDate.Day.ToString() + "/"+RepaymentDate.Month.ToString()+"/" + RepaymentDate.Year.ToString() + " Overdue by "+((DateTime.Now - RepaymentDate).Days).ToString()+" days";
            ScheduledPaymentDateShow.color = Color.red;
        }
        else
        {
            ScheduledPaymentDateShow.text = RepaymentDate.Day.ToString() + "/" + RepaymentDate.Month.ToString() + "/" + RepaymentDate.Year.ToString() + " " + (RepaymentDate - DateTime.Now).Days.ToString()+" days remaining";
            ScheduledPaymentDateShow.color = Color.black;
        }

        RepaymentAmountShow_PP.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(currentRepaymentData.repaymentAmount);
        InterestAmountShow_PP.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(currentRepaymentData.interestAmount);
        // Turning the toggle on makes Update copy the full amount into the payment field and lock
        // it.
        FullyPaidToggle_PP.isOn = true;
    }

    /// <summary>
    /// Coroutine that rebuilds the loan table from the server. The old rows are cleared before it
    /// waits for DatabaseManager to exist and to have a non-empty UserId, because the request path
    /// needs both.
    /// </summary>
    public IEnumerator LoadActiveLoansAsync()
    {
        

        for (int j = 0; j < LoanTableContentHolder.childCount; j++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays constant during
            // this loop and indexing by j reaches every row.
            Destroy(LoanTableContentHolder.GetChild(j).gameObject);
        }

        yield return new WaitUntil(() => DatabaseManager.instance != null);
        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);
        // Only the keys of the returned object are used below, so each key is treated as one loan
        // id.
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Loans/Active.json?shallow=true";
        
        Debug.Log(path);
        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string data = request.downloadHandler.text;
                Debug.Log(data);
                // A body of the literal text "null" means nothing is stored at that path, which is
                // reported as having no loans.
                if (data != "null")
                {
                    var ProductIDs = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);

                    if (ProductIDs != null)
                    {
                        // LoanIds is replaced only when the body parses to a dictionary. A null
                        // result keeps the previous ids, and the table is rebuilt from them.
                        LoanIds.Clear();
                        LoanIds.AddRange(ProductIDs.Keys);
                    }


                    // Cleared again just before building, so the table holds only rows created
                    // from this response.
                    for (int j = 0; j < LoanTableContentHolder.childCount; j++)
                    {
                        Destroy(LoanTableContentHolder.GetChild(j).gameObject);
                    }

                    for (int i = 0; i < LoanIds.Count; i++)
                    {
                        var newElement = Instantiate(LoanShowTableElement);
                        newElement.transform.SetParent(LoanTableContentHolder, false);
                        // Each row gets its loan id and a reference back to this page. SearchLoan
                        // and ExportLoanReportPDF later read each row's loanData.
                        newElement.GetComponent<LoanTableElement>().LoanId = LoanIds[i];
                        newElement.GetComponent<LoanTableElement>().loanShowPage = this;
                    }
                }
                else
                {
                    ErrorHandler.LogError("No loan record found");
                }

            }
            else
            {
                ErrorHandler.LogError("Failed to load loan data, please try again");
            }
        }
    }

    /// <summary>
    /// Filters the table in place by hiding rows rather than removing them. A row stays visible
    /// when the search text appears, ignoring case, in the party name, phone or address. Empty
    /// search text matches every row, so clearing the bar shows all loans again.
    /// </summary>
    public void SearchLoan()
    {
        for(int i = 0; i < LoanTableContentHolder.childCount; i++)
        {
            var data = LoanTableContentHolder.GetChild(i).GetComponent<LoanTableElement>();
            if (data.loanData.partyName.Contains(SearchBar.text, StringComparison.OrdinalIgnoreCase) 
                || data.loanData.partyPhone.Contains(SearchBar.text, StringComparison.OrdinalIgnoreCase) 
                || data.loanData.partyAddress.Contains(SearchBar.text,StringComparison.OrdinalIgnoreCase))
            {
                LoanTableContentHolder.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                LoanTableContentHolder.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills the details panel for one loan and derives the repayment estimate. It also rebuilds
    /// the repayment history, and SaveRepayment calls it again to refresh the view. Interest and
    /// principal are accrued from the loan start date to now, with the current year's length (365
    /// or 366) used for the whole period. Interest types other than 0 and 2 leave interest,
    /// principal and repayment at zero.
    /// </summary>
    public void OpenLoanDetailsPage(LoanData data)
    {
        LoanClosedImage.SetActive(data.loanClosed);
        AddRepaymentButton.SetActive(!data.loanClosed);
        currentLoanData = data;
        LoanDetailsPage.SetActive(true);
        partyNameShow.text = data.partyName;
        PartyPhoneShow.text = data.partyPhone;
        AadhaarNumberShow.text = data.AadhaarNumber;
        AddressShow.text = data.partyAddress;
        GuarantorNameShow.text = data.guarantorName;
        GuarantorPhoneShow.text = data.guarantorPhone;


        // Tenure is the whole loan term in days, from the loan date to the end date. For example,
        // 1 Jan 2024 to 31 Dec 2024 gives 365.
        var ts = (new DateTime(data.year, data.month, data.day)) - (new DateTime(data.loanYear, data.loanMonth, data.loanDay));
        int tenure = ts.Days;
        LoanTenureShow.text = tenure.ToString()+" days";

        principalShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.loanAmount);
        interestRateShow.text = data.annualInterest.ToString() +"%";
        // repaymentInterval and interestType are indices into the option lists of LoanPage's
        // dropdowns, so they must stay in step with that dropdown order.
        RepaymentCycleShow.text = LoanPage.instance.repaymentIntervalDropdown.options[data.repaymentInterval].text;
        InterestTypeShow.text = LoanPage.instance.interestTypeDropdown.options[data.interestType].text;
        // Shows the full loan amount first. The branch with repayments overwrites it with the
        // balance still owed.
        RemainingPrincipalShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.loanAmount);
        DateFromToShow.text = data.loanDay.ToString()+ "/"+data.loanMonth.ToString()+"/"+data.loanYear.ToString()+" to "+data.day.ToString()+"/"+data.month.ToString()+"/"+data.year.ToString();

        double interest = 0;
        double repaymentAmount = 0;
        double principalPaid = 0;

        DateTime loanDate = new DateTime(data.loanYear, data.loanMonth, data.loanDay);
        DateTime nextRepaymentDate = new DateTime(data.loanYear, data.loanMonth, data.loanDay);

        // No repayments yet: the whole amount is owed, and the first due date is counted from the
        // loan date.
        if (data.repayments == null || data.repayments.Count == 0)
        {
            remainingPrincipal = data.loanAmount;
            // Interval 0 adds one calendar month. Interval 1 is due on the loan's end date.
            // Interval 2 adds one year. Interval 3 uses GetNextWeekday. Interval 4 is due now.
            if (data.repaymentInterval == 0)
            {
                nextRepaymentDate = nextRepaymentDate.AddMonths(1);
            }

            if (data.repaymentInterval == 1)
            {
                nextRepaymentDate = new DateTime(data.year, data.month, data.day);
            }

            if (data.repaymentInterval == 2)
            {
                DateTime newDate = new DateTime(loanDate.Year, loanDate.Month, data.loanDay);
                nextRepaymentDate = newDate.AddYears(1);
            }
            if (data.repaymentInterval == 3)
            {
                DayOfWeek dayOfTheWeek = nextRepaymentDate.DayOfWeek;
                // The target weekday is the loan date's own weekday, so GetNextWeekday returns
                // exactly seven days after the loan date.
                nextRepaymentDate = GetNextWeekday(new DateTime(loanDate.Year, loanDate.Month, loanDate.Day), dayOfTheWeek);
            }
            if (data.repaymentInterval == 4)
            {
                nextRepaymentDate = DateTime.Now;
            }


            var toatalDaysPassed = (DateTime.Now - loanDate);
            int days = toatalDaysPassed.Days;
            int totalDaysInYear = 365;
            if (DateTime.IsLeapYear(DateTime.Now.Year))
            {
                totalDaysInYear = 366;
            }

            if (data.interestType == 0)
            {
                double interestPeriod = (double)days / (double)totalDaysInYear;
                // Simple interest on the full amount for the days elapsed. For example, 100000 at
                // 12% for 73 days in a 365-day year gives 100000 × 0.2 × 12 / 100 = 2400.
                interest = data.loanAmount * interestPeriod * data.annualInterest / 100;
                // Principal due is the straight-line share of the amount for the days elapsed. For
                // example, 100000 × 73 / 365 = 20000, which makes repaymentAmount 22400.
                principalPaid = data.loanAmount * days / tenure;
                repaymentAmount = principalPaid + interest;
            }
            if (data.interestType == 2)
            {
                double interestPeriod = (double)days / (double)totalDaysInYear;
                interest = data.loanAmount* interestPeriod * data.annualInterest / 100;
                principalPaid = data.loanAmount * days / tenure;
                repaymentAmount = principalPaid + interest;
            }
        }
        else
        {
            // Picks the latest repayment and sums the principal repaid. totalPrincipalPaid starts
            // at the loan amount and is reduced by each repayment, so it ends as the balance still
            // owed.
            int rdate = int.MinValue;
            RepaymentData repaymentData = new RepaymentData();
            double totalPrincipalPaid = data.loanAmount;
            

            foreach (RepaymentData r in data.repayments.Values)
            {
                // Joins the year with the month and day strings from GetDoubleDigitFromSingle and
                // parses the result as one integer key. The largest key wins, and because the test
                // is a strict greater-than, the first of equal dates is kept.
                int cdate = int.Parse(r.year.ToString() + ApplicationManager.instance.GetDoubleDigitFromSingle(r.month.ToString()) + ApplicationManager.instance.GetDoubleDigitFromSingle(r.day.ToString()));
                if (cdate > rdate)
                {
                    rdate = cdate;
                    repaymentData = r;

                }

                totalPrincipalPaid -= r.principalPaid;
            }


            remainingPrincipal = totalPrincipalPaid;

            nextRepaymentDate = new DateTime(data.loanYear, data.loanMonth, data.loanDay);
            if (data.repaymentInterval == 0)
            {
                // Monthly due dates are counted from the latest repayment's month, with the loan's
                // day clamped to that month's length. For example, loan day 31 and a last
                // repayment in February 2024 give 29 February, then 29 March.
                DateTime newDate = new DateTime(repaymentData.year, repaymentData.month, Math.Min(data.loanDay, DateTime.DaysInMonth(repaymentData.year, repaymentData.month)));
                nextRepaymentDate = newDate.AddMonths(1);
            }

            if (data.repaymentInterval == 1)
            {
                nextRepaymentDate = new DateTime(data.year, data.month, data.day);
            }

            if (data.repaymentInterval == 2)
            {
                DateTime newDate = new DateTime(repaymentData.year, repaymentData.month, Math.Min(data.loanDay, DateTime.DaysInMonth(repaymentData.year, repaymentData.month)));
                nextRepaymentDate = newDate.AddYears(1);
            }
            if (data.repaymentInterval == 3)
            {
                DayOfWeek dayOfTheWeek = nextRepaymentDate.DayOfWeek;
                // The weekday still comes from the loan date, because nextRepaymentDate was reset
                // to it above. The next such weekday is taken 7 to 13 days after the latest
                // repayment.
                nextRepaymentDate = GetNextWeekday(new DateTime(repaymentData.year, repaymentData.month, repaymentData.day), dayOfTheWeek);
            }
            if (data.repaymentInterval == 4)
            {
                nextRepaymentDate = DateTime.Now;
            }
            RemainingPrincipalShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas( totalPrincipalPaid);

            var toatalDaysPassed = (DateTime.Now - loanDate);
            int days = toatalDaysPassed.Days;
            int totalDaysInYear = 365;
            if (DateTime.IsLeapYear(DateTime.Now.Year))
            {
                totalDaysInYear = 366;
            }
            
            if (data.interestType == 0)
            {
                double interestPeriod = (double)days / (double)totalDaysInYear;
                // Type 0: interest accrued on the original amount over the whole period, minus all
                // interest already recorded in repayments.
                interest = data.loanAmount * interestPeriod * data.annualInterest / 100 - data.repayments.Values.Sum(p => p.interestAmount);
                // Scheduled principal to date minus principal already repaid. For example, with
                // 100000 over 365 days, after 146 days 40000 is scheduled; if 20000 has been
                // repaid, 20000 is due.
                principalPaid = data.loanAmount * days / tenure - (data.loanAmount - totalPrincipalPaid); // less what was repaid
                repaymentAmount = principalPaid + interest;
            }
            if (data.interestType == 2)
            {
                double interestPeriod = (double)days / (double)totalDaysInYear;
                // Type 2: interest on the balance still owed, charged over the whole period since
                // the loan date.
                interest = totalPrincipalPaid * interestPeriod * data.annualInterest / 100;
                principalPaid = data.loanAmount * days / tenure - (data.loanAmount - totalPrincipalPaid); // less what was repaid
                repaymentAmount = principalPaid + interest;
            }
        }

        RepaymentAmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(repaymentAmount);
        InterestShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(interest);

        if (nextRepaymentDate < DateTime.Now)
        {
            NextRepaymentDateShow.text = nextRepaymentDate.Day.ToString() + "/" + nextRepaymentDate.Month.ToString() + "/" + nextRepaymentDate.Year.ToString() + " Overdue by "+ (DateTime.Now - nextRepaymentDate).Days.ToString() + " days";
            NextRepaymentDateShow.color = Color.red;
        }
        else
        {
            NextRepaymentDateShow.text = nextRepaymentDate.Day.ToString() + "/" + nextRepaymentDate.Month.ToString() + "/" + nextRepaymentDate.Year.ToString() +" "+ (nextRepaymentDate - DateTime.Now).Days.ToString()+" days remaining";
            NextRepaymentDateShow.color= Color.black;
        }
        

        ScheduledRepaymentDate = nextRepaymentDate;



        // Stores today's suggested repayment for the repayment page. SaveRepayment builds its own
        // record, taking only interestAmount from this one.
        currentRepaymentData = new RepaymentData();
        currentRepaymentData.day = DateTime.Now.Day;
        currentRepaymentData.month = DateTime.Now.Month;
        currentRepaymentData.year = DateTime.Now.Year;
        currentRepaymentData.repaymentAmount = repaymentAmount;
        currentRepaymentData.interestAmount = interest;
        currentRepaymentData.principalPaid = principalPaid;

        // Clears the history table before refilling it. When repayments is null, the table is left
        // empty.
        for (int i = 0; i < RepaymentElementHolder.childCount; i++)
        {
            Destroy(RepaymentElementHolder.GetChild(i).gameObject);
        }

        if (currentLoanData.repayments == null)
        {
            return;
        }

        foreach(RepaymentData r in currentLoanData.repayments.Values)
        {
            var newElement = Instantiate(RepaymentHistoryElement);
            newElement.transform.SetParent(RepaymentElementHolder, false);
            newElement.GetComponent<RepaymentHistoryTableElement>().Date.text = r.day.ToString()+"/"+r.month.ToString()+"/"+r.year.ToString();
            newElement.GetComponent<RepaymentHistoryTableElement>().Interest.text = ApplicationManager.instance.FormatCurrencyWithCommas( r.interestAmount);
            newElement.GetComponent<RepaymentHistoryTableElement>().Penalty.text = ApplicationManager.instance.FormatCurrencyWithCommas(r.Penalty);
            newElement.GetComponent<RepaymentHistoryTableElement>().PrincipalPaid.text = ApplicationManager.instance.FormatCurrencyWithCommas(r.principalPaid);
            newElement.GetComponent<RepaymentHistoryTableElement>().Total.text = ApplicationManager.instance.FormatCurrencyWithCommas(r.repaymentAmount);
            // The column named BankAccount shows the repayment's transaction id.
            newElement.GetComponent<RepaymentHistoryTableElement>().BankAccount.text = r.TransactionId;
        }

    }

    /// <summary>
    /// Recomputes the repayment preview every frame while the repayment panel is open, so edits to
    /// the penalty, toggle or amount show at once. Text that fails to parse counts as zero.
    /// </summary>
    private void Update()
    {
        if (RepaymentPage.activeInHierarchy)
        {
            double Penalty = 0;
            if (double.TryParse(PenaltyInput.text, out _))
            {
                Penalty = double.Parse(PenaltyInput.text);
            }

            // The suggested amount is cut to whole units before the penalty is added. For example,
            // 22400.75 with a penalty of 50 gives 22450.
            double RepaymentAmount = (int)currentRepaymentData.repaymentAmount + Penalty;
            RepaymentAmountShow_PP.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(RepaymentAmount);
            if (FullyPaidToggle_PP.isOn)
            {
                // While "fully paid" is on, this overwrites anything typed into the payment field
                // with the full amount each frame.
                PaymentAmountInput_PP.text = RepaymentAmount.ToString();
                PaymentAmountInput_PP.interactable = false;
            }
            else
            {
                PaymentAmountInput_PP.interactable = true;
            }

            double.TryParse(PaymentAmountInput_PP.text, out double paymentAmount);
            // Interest and penalty are covered first, and the rest of the payment counts as
            // principal. For example, paying 22450 with 2400 interest and 50 penalty gives 20000
            // of principal.
            double principalPaid = (paymentAmount - currentRepaymentData.interestAmount - Penalty);
            PrincipalPaidShow_PP.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(principalPaid);

            double remaining = remainingPrincipal - principalPaid;
            RemainingPrincipalShow_PP.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(remaining);

            // Mirrors the preview into the close-loan confirmation. The total there adds the
            // balance left after this payment to the interest and penalty.
            OutstandingPrincipal_C.text = RemainingPrincipalShow_PP.text;
            Interest_C.text = InterestAmountShow_PP.text;
            Penalty_C.text = PenaltyInput.text;
            double TotalRemainings = remaining + currentRepaymentData.interestAmount + Penalty;
            TotalRemainingsShow_C.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(TotalRemainings);
        }
    }

    /// <summary>
    /// Records a repayment in two places. A ledger transaction is handed to
    /// BankingPage.SaveTransactionAsync, and a RepaymentData record is PUT under the loan by
    /// SaveRepaymentAsync. The record is also added to the in-memory loan so the details page
    /// refreshes without a reload. The payment field must hold a number, because double.Parse
    /// throws otherwise.
    /// </summary>
    public void SaveRepayment()
    {
        TransactionDetails t = new TransactionDetails();
        t.remarks = "Repayment_" + currentLoanData.loanId;
        t.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction";
        t.amount = double.Parse(PaymentAmountInput_PP.text);
        t.Date = DateTime.Now.Day.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
        t.Time = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
        t.partyPhone = currentLoanData.partyPhone;
        t.partyName = currentLoanData.partyName;
        t.source = PaymentSourceDropdown.value;

        // Every option except the trailing "Cash" one maps by index to
        // BankingPage.instance.accounts, as built by RefreshBankAccountList.
        if (BankAccountsList.options[BankAccountsList.value].text != "Cash")
        {
            t.bankAccountId = BankingPage.instance.accounts[BankAccountsList.value].AccountDetails.accountID;
        }
        else
        {
            t.bankAccountId = "Cash";
        }


        t.billId = "Transaction";
        string transactionPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + t.TransactionID;
        string customerPath = DatabaseManager.instance.UserId + "/SoftwareDetails";

        CustomerPersonalDetails customerData = new CustomerPersonalDetails();
        // Key from unpadded day, month and year. For example, 5 March 2024 gives "532024".
        string key = DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString();

        StartCoroutine(BankingPage.instance.SaveTransactionAsync(t, transactionPath, key, customerPath, t.bankAccountId));

        RepaymentData data = new RepaymentData();
        data.day = DateTime.Now.Day;
        data.month = DateTime.Now.Month;
        data.year = DateTime.Now.Year;
        data.dayToBePaidOn = ScheduledRepaymentDate.Day;
        data.monthToBePaidOn = ScheduledRepaymentDate.Month;
        data.yearToBePaidOn = ScheduledRepaymentDate.Year;
        data.repaymentAmount = double.Parse(PaymentAmountInput_PP.text);
        data.interestAmount = currentRepaymentData.interestAmount;
        data.reveiverName = ReceiversNameInput.text;

        if (PenaltyInput.text != null && double.TryParse(PenaltyInput.text, out _))
        {
            data.Penalty = double.Parse(PenaltyInput.text);
        }


        // The principal stored is what remains of the entered amount after interest and penalty,
        // matching the preview in Update.
        data.principalPaid = data.repaymentAmount - data.interestAmount - data.Penalty;
        data.TransactionId = t.TransactionID;
        StartCoroutine(SaveRepaymentAsync(data));
        currentLoanData.repayments ??= new();
        // Keyed locally by a fresh timestamp. SaveRepaymentAsync builds its server key with its
        // own call to GetCurrentTimeStamp.
        currentLoanData.repayments.Add(ApplicationManager.instance.GetCurrentTimeStamp(), data);
        OpenLoanDetailsPage(currentLoanData);
    }

    /// <summary>
    /// Starts marking the loan closed, then saves a final repayment only if a non-zero amount was
    /// entered. A field that does not parse leaves PaymentAmount at 0.
    /// </summary>
    public void CloseLoan()
    {
        StartCoroutine(CloseLoanAsync());
        float PaymentAmount = 0;
        float.TryParse(PaymentAmountInput_PP.text, out PaymentAmount);
        if (!Mathf.Approximately(PaymentAmount, 0))
        {
            SaveRepayment();
        }

    }

    /// <summary>
    /// PUTs the JSON value true into the loan's loanClosed field. The local flag and the closed
    /// stamp are set whatever the request result, after the error is logged.
    /// </summary>
    public IEnumerator CloseLoanAsync()
    {
        CloseLoanLoadingBar.SetActive(true);
        var path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Loans/Active/" + currentLoanData.loanId + "/loanClosed.json";

        string data = "true";
        using (UnityWebRequest request = UnityWebRequest.Put(path, data))
        {
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Loan Closed successfully");
            }
            else
            {
                ErrorHandler.LogError("Faield to close loan you may need to delete transaction record manually");
            }
        }

        currentLoanData.loanClosed = true;
        CloseLoanLoadingBar.SetActive(false);
        CloseLoanPage.SetActive(false);
        LoanClosedImage.SetActive(true);
    }

    /// <summary>
    /// PUTs one repayment as JSON under the loan's repayments node, keyed by the current timestamp.
    /// The save button is disabled while the request runs. The repayment panel closes only on
    /// success, and the button and loading bar are restored either way.
    /// </summary>
    public IEnumerator SaveRepaymentAsync(RepaymentData data)
    {
        SaveButton.interactable = false;
        LoadingBar.SetActive(true);
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Loans/Active/" + currentLoanData.loanId + "/repayments/" + ApplicationManager.instance.GetCurrentTimeStamp() + ".json";
        var json = JsonConvert.SerializeObject(data);
        using (UnityWebRequest request = UnityWebRequest.Put(path, json))
        {
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Repayment added succesfully");
                RepaymentPage.SetActive(false);
            }
            else
            {
                ErrorHandler.LogError("Failed to save repayment");
            }
        }
        LoadingBar.SetActive(false);
        SaveButton.interactable = true;

    }

    public DateTime getNewDate(DateTime dateFrom, int days)
    {
        return dateFrom.AddDays(days);
    }
    /// <summary>
    /// Returns a date 7 to 13 days later that falls on targetDay. The modulo gives 0 to 6 days
    /// forward, and the extra 7 skips a full week. For example, Wednesday to Monday gives (1 − 3 +
    /// 7) % 7 + 7 = 12 days; the same weekday gives 7.
    /// </summary>
    public static DateTime GetNextWeekday(DateTime inputDateTime, DayOfWeek targetDay)
    {
        int daysToAdd = ((int)targetDay - (int)inputDateTime.DayOfWeek + 7) % 7 + 7;
        return inputDateTime.AddDays(daysToAdd);
    }


    /// <summary>
    /// Exports every row's loan data to a PDF at a path the user picks. Inactive children still
    /// count in childCount, so rows hidden by SearchLoan are included too.
    /// </summary>
    public void ExportLoanReportPDF()
    {
        LoanReportData reportData = new LoanReportData();

        for(int i = 0; i < LoanTableContentHolder.childCount; i++)
        {
            reportData.loanData.Add(LoanTableContentHolder.GetChild(i).GetComponent<LoanTableElement>().loanData);
        }

        var properties = new BrowserProperties();
        properties.filter = "pdf files (*.pdf)|*.pdf";
        properties.filterIndex = 0;

        new FileBrowser().SaveFileBrowser(properties, "Loans", ".pdf", result =>
        {
            string filePath = result;
            // Runs once the save dialog returns a path, and passes the gathered loans and that
            // path to PrintingManager.
            PrintingManager.instance.PrintLoanReport(reportData, filePath);
        });
    }
}
