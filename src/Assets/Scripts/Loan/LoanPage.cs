/*
 * Runs a loan-entry form: Start fills the state dropdown from SettingsPage, and each
 * BankingPage.OnAccountsLoaded event refills the source-account dropdown. Every frame, Update
 * copies the calendar's due date, picks a repayment cycle length and recomputes the displayed
 * total and installment from the amount, rate and interest type. searchParty loads a party's saved
 * details by phone number into the form. SaveLoanInfo then writes the form back into
 * personalDetails, snapshots the page into a LoanData and posts both, with an outgoing
 * transaction, as one JSON payload, clearing the form on success.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.Networking;
using Unity.VisualScripting;

public class LoanPage : MonoBehaviour
{
    public GameObject loanPage;
    /// <summary>
    /// Set by the first LoanPage whose Start runs; a later copy calls Destroy(this), which removes
    /// only that component and leaves its GameObject.
    /// </summary>
    public static LoanPage instance;
    /// <summary>
    /// Filled by LoadPartyAsync and overwritten field by field in SaveLoanInfo, so a loaded party
    /// is updated rather than replaced before being sent as partyInfo.
    /// </summary>
    public CustomerPersonalDetails personalDetails;
    public GameObject loadingBar;
    [Header("Party details")]
    public TMP_InputField partyPhoneInput;
    public TMP_InputField partyNameInput;
    public TMP_InputField partyGSTINInput;
    public TMP_InputField partyAddressInput;
    public TMP_InputField partyPincodeInput;
    public TMP_Dropdown partyStateInput;
    public TMP_InputField AadhaarNumberInput;
    [Header("Loan details")]
    public TMP_InputField middleManNameInput;//Personal Details
    public TMP_InputField middleManPhoneInput;//Personal Details

    public TMP_InputField loanAmountInput;
    public TMP_InputField interestRateInput;
    public TMP_Dropdown interestTypeDropdown;
    public TMP_Dropdown repaymentIntervalDropdown;
    public TMP_Text DueDateShowText;
    /// <summary>
    /// Options are one per BankingPage account in list order, then "Cash" last, so an index below
    /// accounts.Count maps directly to accounts[index] in the LoanData constructor.
    /// </summary>
    public TMP_Dropdown BankAccountFrom;
    public TMP_Text totalRepaymentShow;
    public TMP_Text installmentShow;

    public RectTransform calenderButton;
    public UnityEngine.UI.Button addButton;
    [Header("Calender")]
    public int year;
    public int month;
    public int day;
    public iCalender calender;
    IEnumerator Start()
    {
        // Paired with the unsubscribe in OnDisable.
        BankingPage.OnAccountsLoaded += RefreshBankAccount;
        year = System.DateTime.Now.Year;
        month = System.DateTime.Now.Month;
        day = System.DateTime.Now.Day;
        calender.date = day;
        calender.month = month;
        calender.year = year;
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
        // placeOfSupplyData is read through SettingsPage.instance, so the loop below must not run
        // until that singleton is set.
        yield return new WaitUntil(() => SettingsPage.instance != null);
        partyStateInput.options.Clear();
        for (int i = 0; i < SettingsPage.instance.placeOfSupplyData.Length; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            // Options read "StateName, Code:code". LoadPartyAsync matches StateBilling against
            // this full text and SaveLoanInfo stores the same text, so the two stay consistent.
            option.text = SettingsPage.instance.placeOfSupplyData[i].StateName + ", Code:" + SettingsPage.instance.placeOfSupplyData[i].code;
            partyStateInput.options.Add(option);
        }
        partyStateInput.RefreshShownValue();
    }
    void OnDisable()
    {
        BankingPage.OnAccountsLoaded -= RefreshBankAccount;
    }

    public void RefreshBankAccount()
    {
        BankAccountFrom.options.Clear();
        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = BankingPage.instance.accounts[i].AccountDetails.AccountName + " :" + BankingPage.instance.accounts[i].AccountDetails.AccountHolderName;
            BankAccountFrom.options.Add(option);
        }
        TMP_Dropdown.OptionData optionCash = new TMP_Dropdown.OptionData();
        optionCash.text = "Cash";
        BankAccountFrom.options.Add(optionCash);
        BankAccountFrom.RefreshShownValue();
    }

    /// <summary>
    /// Runs every frame, so the totals follow the fields and calendar as they are edited.
    /// </summary>
    void Update()
    {
        // Evaluated before the calendar values are copied below, so it compares against the date
        // stored on the previous frame.
        addButton.interactable = partyPhoneInput.text != string.Empty && loanAmountInput.text != string.Empty && interestRateInput.text != string.Empty && System.DateTime.Now != new System.DateTime(year, month, day);

        day = calender.date;
        month = calender.month;
        year = calender.year;

        DueDateShowText.text = ApplicationManager.instance.GetDoubleDigitFromSingle(day.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(month.ToString()) + "/" + year.ToString();

        // Determine the repayment cycle length in days from the repayment interval
        int days = 0;

        // Whole days from today's midnight to the due date; zero for today and negative for a past
        // date.
        System.TimeSpan timeDifference1 = (new DateTime(year, month, day) - System.DateTime.Now.Date);

        int totalDays = timeDifference1.Days;
        // Dropdown value to cycle length: 0 gives 30 days, 1 the whole period as one cycle, 2
        // gives 365 days or the whole period if shorter, 3 gives 7 days and 4 gives 1 day. Values
        // 0, 3 and 4 need at least one full cycle; for example, a due date 20 days away with value
        // 0 leaves days at 0.
        if (repaymentIntervalDropdown.value == 0 && totalDays >= 30)
        {
            days = 30;
        }
        if (repaymentIntervalDropdown.value == 1)
        {
            days = totalDays;
        }
        if (repaymentIntervalDropdown.value == 2)
        {
            if (totalDays >= 365)
            {
                days = 365;
            }
            else
            {
                days = totalDays;
            }
        }
        if (repaymentIntervalDropdown.value == 3 && totalDays >= 7)
        {
            days = 7;
        }
        if (repaymentIntervalDropdown.value == 4 && totalDays >= 1)
        {
            days = 1;
        }

        // With no usable cycle the frame ends here, so the totals shown from earlier frames stay
        // on screen.
        if (days == 0)
        {
            return;
        }

        // Text that does not parse counts as 0, which keeps the displays below from being updated.
        if (!double.TryParse(loanAmountInput.text, out loanAmount))
        {
            loanAmount = 0;
        }
        else
        {
            loanAmount = double.Parse(loanAmountInput.text);
        }
        if (!double.TryParse(interestRateInput.text, out interestRate))
        {
            interestRate = 0;
        }
        else
        {
            interestRate = double.Parse(interestRateInput.text);
        }
        // Simple interest pro-rated over the period. Example: 10000 at 12% for 73 days gives
        // 12/365*73 = 2.4%, interest 240, total 10240; with weekly cycles the installment is
        // 10240/73*7 ≈ 981.92.
        if (interestTypeDropdown.value == 0)
        {
            double dailyRate = interestRate / 365 * totalDays;
            double interest = loanAmount * (dailyRate / 100);
            totalRepayment = loanAmount + interest;
            installment = (totalRepayment / totalDays) * days;
        }

        // Amortized interest through CalculateLoan with a custom cycle of days. totalDays/days is
        // integer division, so 73 days in 7-day cycles counts as 10 installments. Value 1 has no
        // branch and keeps the previous results.
        if (interestTypeDropdown.value == 2)
        {
            totalRepayment = CalculateLoan(loanAmount, interestRate, new DateTime(year, month, day), PaymentInterval.CustomCycle, days);
            installment = totalRepayment / (totalDays / days);
        }

        // A zero result is not written, so the text keeps its last value or the "0" set by
        // ClearLoanPage.
        if (totalRepayment != 0)
        {
            totalRepaymentShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalRepayment);
        }
        if (installment != 0)
        {
            installmentShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(installment);
        }
    }

    /// <summary>
    /// loanAmount and interestRate hold the values Update last parsed, and the LoanData constructor
    /// reads them from here rather than re-parsing the inputs.
    /// </summary>
    public double loanAmount;
    double totalRepayment;
    double installment;
    public double interestRate;

    /// <summary>
    /// Update calls CalculateLoan only with CustomCycle.
    /// </summary>
    public enum PaymentInterval
    {
        CustomCycle,
        Weekly,
        Monthly,
        Yearly
    }
    /// <summary>
    /// Returns installment times the number of whole cycles, using the annuity formula P*r*f/(f-1)
    /// with f = (1+r)^n. Example: 10000 at 12% over 73 days in 7-day cycles gives n = 10 and r =
    /// 0.12/365*7 ≈ 0.0023, about 1013 per cycle and about 10127 in total.
    /// </summary>
    public double CalculateLoan(double principal, double annualInterestRate, DateTime dueDate, PaymentInterval interval, int customCycleDays = 0)
    {
        // Get the current date (today's date)
        DateTime startDate = DateTime.Today;

        // Calculate the total number of days until the due date
        int totalDays = (dueDate - startDate).Days;

        // Convert annual interest rate to a decimal
        double annualRate = annualInterestRate / 100.0;
        double ratePerCycle;
        int numberOfCycles;

        // Adjust interest rate and number of cycles based on the chosen interval
        switch (interval)
        {
            case PaymentInterval.CustomCycle:
                // customCycleDays defaults to 0, which makes this integer division throw; Update
                // passes only a nonzero days.
                numberOfCycles = totalDays / customCycleDays;
                ratePerCycle = (annualRate / 365) * customCycleDays;
                break;

            case PaymentInterval.Weekly:
                numberOfCycles = totalDays / 7;
                // The rate is a 52nd of a year, while the cycle count uses 7-day weeks.
                ratePerCycle = annualRate / 52;
                break;

            case PaymentInterval.Monthly:
                numberOfCycles = totalDays / 30; // Approximation, assuming 30 days per month
                ratePerCycle = annualRate / 12;
                break;

            case PaymentInterval.Yearly:
                numberOfCycles = totalDays / 365;
                ratePerCycle = annualRate;
                break;

            default:
                throw new ArgumentException("Invalid payment interval.");
        }

        // Calculate the installment amount using the formula for loan repayment with interest
        double installment;
        // With a zero rate the formula's denominator f-1 would be zero, so the principal is split
        // evenly instead.
        if (ratePerCycle > 0)
        {
            double factor = Math.Pow(1 + ratePerCycle, numberOfCycles);
            installment = (principal * ratePerCycle * factor) / (factor - 1);
        }
        else
        {
            // If the interest rate is 0, the loan installment is simply the principal divided by the number of cycles
            installment = principal / numberOfCycles;
        }

        // Calculate the total amount to be repaid over the loan period
        double totalRepayment = installment * numberOfCycles;
        // These lines only log the breakdown; the returned total is the only value callers
        // receive.
        Console.WriteLine($"Loan Amount: ${principal}");
        Console.WriteLine($"Annual Interest Rate: {annualInterestRate}%");
        Console.WriteLine($"Total Loan Period: {totalDays} days ({numberOfCycles} {interval}s)");
        Console.WriteLine($"Installment Amount per {interval}: ${installment:F2}");
        Console.WriteLine($"Total Repayment Amount: ${totalRepayment:F2}");
        return totalRepayment;
    }


    public void searchParty()
    {
        // Without a phone number there is no record path to query.
        if (partyPhoneInput.text != string.Empty)
        {
            StartCoroutine(LoadPartyAsync());
        }
    }

    public IEnumerator LoadPartyAsync()
    {
        // The phone text becomes a path segment under the user's CustomerData, ending in
        // PersonalDetails.json.
        string databaseUrl = $"{DatabaseManager.instance.databaseUrl}{DatabaseManager.instance.UserId}/SoftwareDetails/CustomerData/{partyPhoneInput.text}/PersonalDetails.json";
        using (UnityWebRequest request = UnityWebRequest.Get(databaseUrl))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                string response = request.downloadHandler.text;
                // A body of literal null is treated as no saved record, and the form is left as
                // typed.
                if (response != "null")
                {
                    personalDetails = JsonConvert.DeserializeObject<CustomerPersonalDetails>(response);
                    partyNameInput.text = personalDetails.Name;
                    partyAddressInput.text = personalDetails.address.BillingAddressLine1;
                    partyPincodeInput.text = personalDetails.address.pincodeBilling;
                    // When several options match, the last one is selected; with no match the
                    // current selection stays.
                    for (int i = 0; i < partyStateInput.options.Count; i++)
                    {
                        if (partyStateInput.options[i].text == personalDetails.address.StateBilling)
                        {
                            partyStateInput.value = i;
                        }
                    }
                    partyStateInput.RefreshShownValue();
                }
            }
        }
    }
    /// <summary>
    /// personalDetails is updated before LoanData is built, and the coroutine sends both together,
    /// so the party record and the loan carry the same form values.
    /// </summary>
    public void SaveLoanInfo()
    {
        personalDetails.phoneNumber = partyPhoneInput.text;
        personalDetails.Name = partyNameInput.text;
        personalDetails.Gstin = partyGSTINInput.text;
        personalDetails.address.BillingAddressLine1 = partyAddressInput.text;
        personalDetails.address.pincodeBilling = partyPincodeInput.text;
        personalDetails.address.StateBilling = partyStateInput.options[partyStateInput.value].text;
        // Only billing fields are filled from the form, so shipping is marked as the same.
        personalDetails.address.ShippingSameAsBilling = true;
        LoanData loanData = new LoanData(this);
        StartCoroutine(saveLoanInfo(loanData));

    }
    /// <summary>
    /// Shows loadingBar during the request and hides it on success or failure.
    /// </summary>
    public IEnumerator saveLoanInfo(LoanData data)
    {
        loadingBar.SetActive(true);

        // remarks and billId both carry loanId, tying the transaction to the loan. The amount is
        // negated for money paid out, and the date is the loan's creation date, not its due date.
        TransactionDetails transactionDetails = new TransactionDetails();
        transactionDetails.remarks = data.loanId;
        transactionDetails.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction";
        transactionDetails.amount = data.loanAmount * -1;
        transactionDetails.Date = ApplicationManager.instance.GetDoubleDigitFromSingle(data.loanDay.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(data.loanMonth.ToString()) + "/" + data.loanYear.ToString();
        // Hour and minute are not padded, so 9:05 is written as 9:5.
        transactionDetails.Time = System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString();
        transactionDetails.partyPhone = partyPhoneInput.text;
        transactionDetails.partyName = partyNameInput.text;
        transactionDetails.bankAccountId = data.bankAccuntId;
        transactionDetails.billId = data.loanId;
        transactionDetails.source = 3;

        data.transactionDetails = transactionDetails;

        string userPath = $"{DatabaseManager.instance.UserId}/SoftwareDetails";


        LoanInfoPayload payLoadData = new LoanInfoPayload();
        payLoadData.loanData = data;
        payLoadData.partyInfo = personalDetails;
        payLoadData.userPath = userPath;

        UnityWebRequest request = new UnityWebRequest(UrlManagement.instance.saveLoanDetailsFunction, "POST");
        string jsonPayload = JsonConvert.SerializeObject(payLoadData);
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonPayload);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();

        // Only success clears the form; on failure the inputs stay for another attempt.
        if (request.result == UnityWebRequest.Result.Success)
        {
            ErrorHandler.Log("Loan info saved");
            ClearLoanPage();
        }

        else
        {
            Debug.LogError(request.error);
            ErrorHandler.LogError("Failed to save loan info");
        }

        loadingBar.SetActive(false);
    }

    /// <summary>
    /// Each opening starts from an empty form.
    /// </summary>
    public void OpenLoanPage()
    {
        loanPage.SetActive(true);
        ClearLoanPage();
    }

    /// <summary>
    /// Dropdowns, the Aadhaar field and the chosen date are not reset here.
    /// </summary>
    public void ClearLoanPage()
    {
        partyNameInput.text = string.Empty;
        partyPhoneInput.text = string.Empty;
        partyGSTINInput.text = string.Empty;
        partyAddressInput.text = string.Empty;
        partyPincodeInput.text = string.Empty;
        middleManNameInput.text = string.Empty;
        middleManPhoneInput.text = string.Empty;
        loanAmountInput.text = string.Empty;
        interestRateInput.text = string.Empty;
        installmentShow.text = "0";
        totalRepaymentShow.text = "0";
    }

    /// <summary>
    /// The calendar is placed at the button and seeded with the current date, so Update's per-frame
    /// copy back does not change the date on opening.
    /// </summary>
    public void OpenCalender()
    {
        calender.gameObject.SetActive(true);
        calender.CalenderUI.transform.position = calenderButton.transform.position;
        calender.date = day;
        calender.month = month;
        calender.year = year;
        calender.OpenCalender();
    }
}


/// <summary>
/// One repayment entry; LoanData.repayments holds these keyed by string.
/// </summary>
[Serializable]
public class RepaymentData
{
    public int day;
    public int month;
    public int year;
    public int dayToBePaidOn;
    public int monthToBePaidOn;
    public int yearToBePaidOn;
    public double repaymentAmount;
    public double interestAmount;
    public double principalPaid;
    public double Penalty;
    public string TransactionId;
    public string reveiverName;
}

/// <summary>
/// Snapshot of a loan: year, month and day are the due date, while loanDay, loanMonth and loanYear
/// record the creation day.
/// </summary>
[Serializable]
public class LoanData
{
    public bool loanClosed;
    public string loanId;
    public string partyPhone;
    public string partyName;
    public string partyAddress;
    public string AadhaarNumber;
    public string guarantorName;
    public string guarantorPhone;
    public double loanAmount;
    public double annualInterest;
    public int repaymentInterval;
    public int interestType;
    public int year;
    public int month;
    public int day;
    public int loanDay;
    public int loanMonth;
    public int loanYear;
    public string bankAccuntId;
    public TransactionDetails transactionDetails;
    public Dictionary<string, RepaymentData> repayments = new Dictionary<string, RepaymentData>();
    public LoanData(LoanPage loanPage)
    {
        loanId = "Loan" + ApplicationManager.instance.GetCurrentTimeStamp();
        AadhaarNumber = loanPage.AadhaarNumberInput.text;
        partyName = loanPage.partyNameInput.text;
        partyPhone = loanPage.partyPhoneInput.text;
        partyAddress = loanPage.partyAddressInput.text;
        guarantorName = loanPage.middleManNameInput.text;
        guarantorPhone = loanPage.middleManPhoneInput.text;
        repaymentInterval = loanPage.repaymentIntervalDropdown.value;
        interestType = loanPage.interestTypeDropdown.value;
        loanAmount = loanPage.loanAmount;
        annualInterest = loanPage.interestRate;
        year = loanPage.year;
        month = loanPage.month;
        day = loanPage.day;
        // The trailing "Cash" option has index accounts.Count, so it fails this check; an account
        // with a null or empty accountID also ends up as "Cash".
        if (loanPage.BankAccountFrom.value < BankingPage.instance.accounts.Count)
        {
            bankAccuntId = BankingPage.instance.accounts[loanPage.BankAccountFrom.value].AccountDetails.accountID;
        }
        if (bankAccuntId == null || bankAccuntId == string.Empty)
        {
            bankAccuntId = "Cash";
        }
        loanDay = System.DateTime.Now.Day;
        loanMonth = System.DateTime.Now.Month;
        loanYear = System.DateTime.Now.Year;
    }

    /// <summary>
    /// Gives Newtonsoft.Json a constructor it can call when deserializing, since the other one
    /// needs a LoanPage.
    /// </summary>
    public LoanData()
    {
    }
}

[Serializable]
public class AlertData
{
    public int year;
    public int month;
    public int day;
    public double amount;
}

/// <summary>
/// The JSON body posted by saveLoanInfo; userPath carries "UserId/SoftwareDetails".
/// </summary>
[Serializable]
public class LoanInfoPayload
{
    public LoanData loanData;
    public CustomerPersonalDetails partyInfo;
    public string userPath;
}

public class repaymentInfo
{
    public string loanId;
    public double amountPaid;
    public double principal;
    public double interest;
    public string transactionId;
}
