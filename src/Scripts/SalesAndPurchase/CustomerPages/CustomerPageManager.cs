/*
 * Runs a customer detail page in the Unity UI. Start waits for SettingsPage to fill the state
 * dropdown, and the payment dropdowns are rebuilt from BankingPage whenever accounts load.
 * SpawnElements turns BillIdsDictionary into bill and transaction rows, and Update redraws the
 * highlighting, due-bill visibility and totals every frame from allBills and netDues. clearDues
 * (money in) and clearDuesOut (money out) spread the entered amount over matching bills and gather
 * database path-to-JSON updates into one payload. ClearDuesAsync posts that payload and then
 * reloads the customer. MobileNumber.text serves as the customer key in every path these methods
 * build.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static BillingManager;
using static partymanager;

/// <summary>
/// Reads bill state from the SearchBillElement components on the rows in allBills. The currently
/// shown customer's phone number is taken from the MobileNumber label.
/// </summary>
public class CustomerPageManager : MonoBehaviour
{
    public GameObject paymentInPage;

    public GameObject paymentOutPage;
    public CustomerPersonalDetails customerDetails;

    public Image customerProfileBg;
    public TMP_Text CustomerInitialsProfile;
    public TMP_Text TitleName;
    public TMP_Text CustomerName;
    public TMP_Text MobileNumber;
    public TMP_Text GstIn;
    public TMP_Text Panno;
    public String[] Billids;
    public Dictionary<string, string> DueBills;
    public GameObject BillPrefabs;
    public GameObject childholder;
    public GameObject CusttomerManager;
    public List<GameObject> allBills;
    public TMP_Text netDuesShow;
    public TMP_Text netDuesShow2;
    public TMP_Text netDuesShow3;
    public TMP_Text TotalInvoiceAmountShow;
    public TMP_Text DueFromShow;
    public TMP_Text AdvanceAmountShow;
    /// <summary>
    /// Set to true when clearDues or clearDuesOut begins, and reset to false only at the end of
    /// SaveAllBills.
    /// </summary>
    bool updatingDues = false;
    [Header("Due payments")]
    public TMP_InputField DuePaymentInput;
    /// <summary>
    /// Keys that contain "Transaction" become transaction-history rows, and all other keys become
    /// bill rows whose value is the bill type.
    /// </summary>
    public Dictionary<string, string> BillIdsDictionary = new Dictionary<string, string>();
    /// <summary>
    /// A positive value is drawn in DuesColor. clearDues only accepts amounts up to this value,
    /// while clearDuesOut compares against its absolute value.
    /// </summary>
    public double netDues = 0;
    public GameObject LoadingImage;
    public TMP_Dropdown BankaccountListDuePayment;
    public TMP_Dropdown PaymentSourceDropdown;

    [Header("Due payment out")]
    public TMP_InputField ODuePaymentInput;
    public GameObject OLoadingImage;
    public TMP_Dropdown OBankaccountListDuePayment;
    public TMP_Dropdown OPaymentSourceDropdown;

    public Toggle DueBillsToggle;
    public static CustomerPageManager instance;


    public Color normalColor; public Color DuesColor;
    [Header("new party")]
    public TMP_InputField CustomerNameInput;
    public TMP_InputField CustomerGSTINinput;
    public TMP_InputField CustomerPhoneInput;
    public TMP_InputField CustomerAddressInput;
    public TMP_InputField PincodeInput;
    public TMP_Dropdown StateDropdown;
    public GameObject LoadingBarCustomerAddPage;
    public Button AddButtonCustomerAddPage;

    public double totalInvoiceAmount;
    /// <summary>
    /// Runs as a coroutine so it can wait for SettingsPage before using its place-of-supply list.
    /// Bank accounts are loaded only after the state dropdown has been filled.
    /// </summary>
    IEnumerator Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // This removes only this component; the GameObject that holds it stays.
            Destroy(this);
        }


        // placeOfSupplyData is read just below, so the loop cannot start until SettingsPage has
        // registered its instance.
        yield return new WaitUntil(() => SettingsPage.instance != null);

        StateDropdown.options.Clear();
        for (int i = 0; i < SettingsPage.instance.placeOfSupplyData.Length; i++)
        {
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            // Each option reads as the state name, then ", Code:" and the code, and AddCustomer
            // stores this whole text as the state.
            optionData.text = SettingsPage.instance.placeOfSupplyData[i].StateName + ", Code:" + SettingsPage.instance.placeOfSupplyData[i].code;
            StateDropdown.options.Add(optionData);
        }
        StateDropdown.RefreshShownValue();
        LoadBankAccounts();
    }

    private void OnEnable()
    {
        // Rebuilds the payment dropdowns every time BankingPage reports loaded accounts, for as
        // long as the page is enabled.
        BankingPage.OnAccountsLoaded += LoadBankAccounts;
    }

    private void OnDisable()
    {
        // Unsubscribes so a disabled page is not refreshed by later account loads.
        BankingPage.OnAccountsLoaded -= LoadBankAccounts;
    }

    public RectTransform CustomerListHolder;
    public Color selectedColor;
    /// <summary>
    /// Option index i corresponds to BankingPage.instance.accounts[i], and "Cash" is appended last.
    /// For example, with two accounts the options are account 0, account 1 and Cash. clearDues and
    /// clearDuesOut depend on this alignment when they turn the selected index back into an account
    /// ID.
    /// </summary>
    public void LoadBankAccounts()
    {
        BankaccountListDuePayment.options.Clear();
        OBankaccountListDuePayment.options.Clear();


        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            optionData.text = BankingPage.instance.accounts[i].AccountDetails.AccountName;
            BankaccountListDuePayment.options.Add(optionData);
            // The same OptionData object is added to both the payment-in and the payment-out
            // dropdown.
            OBankaccountListDuePayment.options.Add(optionData);
        }

        TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData();
        data.text = "Cash";
        BankaccountListDuePayment.options.Add(data);
        OBankaccountListDuePayment.options.Add(data);
        BankaccountListDuePayment.RefreshShownValue();
    }

    public GameObject TransactionShowPrefab;
    public RectTransform TransactionHistoryContentHolder;

    [Header("Mobile")]
    public TMP_InputField PaymentInCustomer;
    public TMP_InputField PaymentOutCustomer;

    /// <summary>
    /// Clears the old rows and rebuilds them from BillIdsDictionary, and resets totalInvoiceAmount
    /// before the new rows are created. SetSiblingIndex(0) moves each new row to the top, so
    /// entries enumerated later appear above earlier ones.
    /// </summary>
    public void SpawnElements()
    {
        totalInvoiceAmount = 0;

        for (int i = 0; i < allBills.Count; i++)
        {
            Destroy(allBills[i]);
        }

        // Destroy only takes effect at the end of the frame, so childCount stays the same while
        // this loop runs.
        for (int i = 0; i < TransactionHistoryContentHolder.childCount; i++)
        {
            Destroy(TransactionHistoryContentHolder.GetChild(i).gameObject);
        }
        allBills.Clear();


        foreach (var item in BillIdsDictionary)
        {
            // Transaction IDs are built as a timestamp followed by "Transaction" (see clearDues),
            // which is why this substring check separates them from bill numbers.
            if (!item.Key.Contains("Transaction"))
            {
                GameObject go = Instantiate(BillPrefabs);
                go.transform.SetParent(childholder.transform, false);
                go.transform.SetSiblingIndex(0);
                // The flags set here connect the row to this page; only bill rows go into
                // allBills, while transaction rows are tracked only as children of the history
                // holder.
                go.GetComponent<SearchBillElement>().billNumber = item.Key;
                go.GetComponent<SearchBillElement>().billType = item.Value;
                go.GetComponent<SearchBillElement>().BillNumberShow.text = item.Key;
                go.GetComponent<SearchBillElement>().customerPageManager = this;
                go.GetComponent<SearchBillElement>().onCustomerPage = true;
                allBills.Add(go);
            }
            else
            {
                GameObject TransactionGo = Instantiate(TransactionShowPrefab);
                TransactionGo.transform.SetParent(TransactionHistoryContentHolder, false);
                TransactionGo.transform.SetSiblingIndex(0);
                TransactionGo.GetComponent<TransactionElement>().transactionID = item.Key;
            }
        }
    }

    public void ShowDueBills()
    {
    }

    public void ShowDueCustomers()
    {
    }
    /// <summary>
    /// Runs every frame. It highlights the matching customer, hides settled bills when
    /// DueBillsToggle is on, opens the first customer when none is shown, sets the "due from" date,
    /// and redraws the due and invoice totals.
    /// </summary>
    public void Update()
    {

        for (int i = 0; i < CustomerListHolder.childCount; i++)
        {
            // A row is highlighted when its mobile number text matches the one shown on this page,
            // and every other row is reset to white.
            if (CustomerListHolder.GetChild(i).GetComponent<SearchCustomerId>().MobileNumber.text == this.MobileNumber.text)
            {
                CustomerListHolder.GetChild(i).GetComponent<Image>().color = selectedColor;
            }
            else
            {
                CustomerListHolder.GetChild(i).GetComponent<Image>().color = Color.white;
            }
        }


        for (int i = 0; i < this.allBills.Count; i++)
        {
            // Rows destroyed by Close or SpawnElements compare equal to null in Unity and are
            // dropped from the list here.
            if (this.allBills[i] == null)
            {
                this.allBills.RemoveAt(i);
            }
            else
            {
                SearchBillElement BillElement = allBills[i].GetComponent<SearchBillElement>();

                // Only bills with a zero netDue are affected; a bill that still has a due keeps
                // its current active state.
                if (BillElement.billData.netDue == 0)
                {
                    BillElement.gameObject.SetActive(!DueBillsToggle.isOn);
                }
            }
        }

        // If no customer is loaded yet but the list has entries, the first entry is opened
        // automatically.
        if (CustomerName.text == string.Empty && CustomerListHolder.childCount > 0)
        {
            CustomerListHolder.GetChild(0).GetComponent<SearchCustomerId>().OpenBill();
        }

        // Shows the date of the first bill in allBills with a nonzero netDue, or "-" if there is
        // none; which bill counts as first depends on the order of allBills.
        DueFromShow.text = "-";
        for (int i = 0; i < allBills.Count; i++)
        {
            SearchBillElement BillElement = allBills[i].GetComponent<SearchBillElement>();
            if (BillElement.billData.netDue != 0)
            {
                DueFromShow.text = BillElement.billData.Date;
                break;
            }
        }


        // Zero and negative balances both use normalColor, and only a positive netDues is drawn in
        // DuesColor.
        if (netDues > 0)
        {
            netDuesShow.color = DuesColor;
            netDuesShow2.color = DuesColor;
        }
        else
        {
            netDuesShow.color = normalColor;
            netDuesShow2.color = normalColor;

        }
        netDuesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(netDues);
        netDuesShow2.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(netDues);

        netDuesShow3.text = netDuesShow2.text;

        TotalInvoiceAmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalInvoiceAmount);
    }

    /// <summary>
    /// Returns to CusttomerManager and destroys the bill rows under childholder. allBills still
    /// holds the destroyed references, which Update removes as null.
    /// </summary>
    public void Close()
    {
        CusttomerManager.SetActive(true);
        for (int i = 0; i < childholder.transform.childCount; i++)
        {
            Destroy(childholder.transform.GetChild(i).gameObject);
        }

        this.gameObject.SetActive(false);
    }


    /// <summary>
    /// Applies a received payment to SalesInvoice and DebitNote bills in the order of allBills. It
    /// returns without a message when netDues is zero or the amount is larger than netDues. Text
    /// that does not parse leaves the amount at 0 and logs an error.
    /// </summary>
    public void clearDues()
    {
        updatingDues = true;
        // Holds the part of the payment not yet applied; it goes down as each bill absorbs some of
        // it.
        double DuesCleared = 0;
        double.TryParse(DuePaymentInput.text, out DuesCleared);
        if (DuesCleared == 0)
        {
            ErrorHandler.LogError("Please enter payment amount");
            return;
        }

        if (netDues == 0)
        {
            return;
        }
        if (netDues < DuesCleared)
        {
            return;
        }


        LoadingImage.SetActive(true);

        Dictionary<string, string> DataUpdate = new Dictionary<string, string>();

        for (int i = 0; i < allBills.Count; i++)
        {
            SearchBillElement element = allBills[i].GetComponent<SearchBillElement>();
            if (element.billData.netDue != 0)
            {
                if (element.billData.BillType == "SalesInvoice" || element.billData.BillType == "DebitNote")
                {
                    // Example: bills with dues of 300 and 500 and a payment of 400. The first bill
                    // goes to 0 and 100 remains; the second goes to 400 and 0 remains. A bill
                    // whose due equals what remains takes the else branch and also ends at 0.
                    if (element.billData.netDue < DuesCleared)
                    {
                        DuesCleared -= element.billData.netDue;
                        element.billData.netDue = 0;
                        string customerDuebils = DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + MobileNumber.text + "/DueBills/" + element.billData.billID;
                        // The due is wrapped in quotes so it is stored as a JSON string under
                        // DueBills.
                        string json = "\"" + element.billData.netDue.ToString() + "\"";
                        DataUpdate.Add(customerDuebils, json);
                    }
                    else
                    {
                        // After the payment is used up, later due bills still pass through here
                        // with nothing subtracted, so their unchanged values are written again.
                        element.billData.netDue -= DuesCleared;
                        DuesCleared = 0;
                        string customerDuebils = DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + MobileNumber.text + "/DueBills/" + element.billData.billID;
                        string json = "\"" + element.billData.netDue.ToString() + "\"";
                        DataUpdate.Add(customerDuebils, json);
                    }

                    // Each touched bill is also written in full under BillingData, in a folder for
                    // the financial year worked out from its billID and then its bill header and
                    // type.
                    string path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/"
                    + ApplicationManager.instance.getFinancialYearFromTimeStamp(element.billData.billID) + "/"
                    + ApplicationManager.instance.getBillHeaderFromBillType(element.billData.BillType) + "/" + element.billData.BillType + "/" + element.billData.billID;
                    string jSon = JsonConvert.SerializeObject(element.billData);
                    DataUpdate.Add(path, jSon);
                }
            }
        }



        TransactionDetails transactionDetails = new TransactionDetails();
        transactionDetails.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction";
        // The transaction records the whole amount entered, not what was applied to the bills;
        // clearDuesOut stores its amount with a minus sign.
        transactionDetails.amount = float.Parse(DuePaymentInput.text);
        // Day and month are zero-padded to dd/mm/yyyy, but Time is not, so 9:05 is stored as
        // "9:5".
        transactionDetails.Date = ApplicationManager.instance.GetDoubleDigitFromSingle(DateTime.Now.Day.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(DateTime.Now.Month.ToString()) + "/" + DateTime.Now.Year.ToString();
        transactionDetails.Time = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
        transactionDetails.partyPhone = this.MobileNumber.text;
        transactionDetails.partyName = this.CustomerName.text;
        transactionDetails.source = PaymentSourceDropdown.value;
        transactionDetails.remarks = "Due payemnt in";
        // Every option except "Cash" maps by index to BankingPage.instance.accounts, as built in
        // LoadBankAccounts.
        if (BankaccountListDuePayment.options[BankaccountListDuePayment.value].text != "Cash")
        {
            transactionDetails.bankAccountId = BankingPage.instance.accounts[BankaccountListDuePayment.value].AccountDetails.accountID;
        }
        else
        {
            transactionDetails.bankAccountId = "Cash";
        }
        transactionDetails.billId = "DuePayment clear";

        // This is the path we want to save to under the 'Accounting/Transactions' node
        string transactionPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transactionDetails.TransactionID;
        string userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";

        CustomerPersonalDetails cusDet = new CustomerPersonalDetails();



        // Day, month and year are joined without padding or separators. For example, day 1 month
        // 12 and day 11 month 2 both begin with "112".
        string Month = DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString();


        // Prepare the payload to send to the cloud function
        var payload = new ClearDuesPayload
        {
            TransactionData = transactionDetails,
            path = transactionPath,
            userPath = userPath,
            date = Month,
            BankAccountId = transactionDetails.bankAccountId,

            dataDictionary = DataUpdate
        };
        string jsonPayload = JsonConvert.SerializeObject(payload);
        // The payload combines the transaction, its target path and all per-bill updates into a
        // single request for the remote function.
        StartCoroutine(ClearDuesAsync(jsonPayload));

        Debug.Log(jsonPayload);
    }


    /// <summary>
    /// Mirrors clearDues for payments made to the party. It touches only PurchaseBill and
    /// CreditNote bills, whose dues this code treats as negative numbers and moves toward zero by
    /// adding.
    /// </summary>
    public void clearDuesOut()
    {
        updatingDues = true;
        double DuesCleared = 0;
        double.TryParse(ODuePaymentInput.text, out DuesCleared);
        if (DuesCleared == 0)
        {
            ErrorHandler.LogError("Please enter payment amount");
            return;
        }

        if (netDues == 0)
        {
            return;
        }
        // The check uses the size of netDues, so a balance of -500 allows payments of up to 500.
        if (Math.Abs(netDues) < DuesCleared)
        {
            return;
        }


        OLoadingImage.SetActive(true);

        Dictionary<string, string> DataUpdate = new Dictionary<string, string>();

        for (int i = 0; i < allBills.Count; i++)
        {
            SearchBillElement element = allBills[i].GetComponent<SearchBillElement>();
            if (element.billData.netDue != 0)
            {
                if (element.billData.BillType == "PurchaseBill" || element.billData.BillType == "CreditNote")
                {
                    // Example: dues of -300 and -500 and a payment of 400. The first bill goes to
                    // 0 with 100 left (400 + -300); the second becomes -500 + 100 = -400.
                    if (Math.Abs(element.billData.netDue) < DuesCleared)
                    {
                        DuesCleared += element.billData.netDue;
                        element.billData.netDue = 0;
                        string customerDuebils = DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + MobileNumber.text + "/DueBills/" + element.billData.billID;
                        string json = "\"" + element.billData.netDue.ToString() + "\"";
                        DataUpdate.Add(customerDuebils, json);
                    }
                    else
                    {
                        element.billData.netDue += DuesCleared;
                        DuesCleared = 0;
                        string customerDuebils = DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + MobileNumber.text + "/DueBills/" + element.billData.billID;
                        string json = "\"" + element.billData.netDue.ToString() + "\"";
                        DataUpdate.Add(customerDuebils, json);
                    }

                    string path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/"
                    + ApplicationManager.instance.getFinancialYearFromTimeStamp(element.billData.billID) + "/"
                    + ApplicationManager.instance.getBillHeaderFromBillType(element.billData.BillType) + "/" + element.billData.BillType + "/" + element.billData.billID;
                    string jSon = JsonConvert.SerializeObject(element.billData);
                    DataUpdate.Add(path, jSon);
                }
            }
        }



        TransactionDetails transactionDetails = new TransactionDetails();
        transactionDetails.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction";
        // Stored as a negative amount to mark money going out.
        transactionDetails.amount = -double.Parse(ODuePaymentInput.text);
        transactionDetails.Date = ApplicationManager.instance.GetDoubleDigitFromSingle(DateTime.Now.Day.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(DateTime.Now.Month.ToString()) + "/" + DateTime.Now.Year.ToString();
        transactionDetails.Time = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
        transactionDetails.partyPhone = this.MobileNumber.text;
        transactionDetails.partyName = this.CustomerName.text;
        transactionDetails.source = OPaymentSourceDropdown.value;
        transactionDetails.remarks = "Due payemnt Out";
        if (OBankaccountListDuePayment.options[OBankaccountListDuePayment.value].text != "Cash")
        {
            transactionDetails.bankAccountId = BankingPage.instance.accounts[OBankaccountListDuePayment.value].AccountDetails.accountID;
        }
        else
        {
            transactionDetails.bankAccountId = "Cash";
        }
        transactionDetails.billId = "DuePayment clear";

        // This is the path we want to save to under the 'Accounting/Transactions' node
        string transactionPath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transactionDetails.TransactionID;
        string userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";

        CustomerPersonalDetails cusDet = new CustomerPersonalDetails();



        string Month = DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString();


        // Prepare the payload to send to the cloud function
        var payload = new ClearDuesPayload
        {
            TransactionData = transactionDetails,
            path = transactionPath,
            userPath = userPath,
            date = Month,
            BankAccountId = transactionDetails.bankAccountId,
            dataDictionary = DataUpdate
        };
        string jsonPayload = JsonConvert.SerializeObject(payload);
        StartCoroutine(ClearDuesAsync(jsonPayload));

        Debug.Log(jsonPayload);
    }

    /// <summary>
    /// POSTs the JSON payload to clearCustomerDueFunction. On success it closes both payment pages;
    /// on failure it logs the response body. In both cases it then hides the spinners, re-reads the
    /// customer, and turns DueBillsToggle off.
    /// </summary>
    public IEnumerator ClearDuesAsync(string jsonPayload)
    {
        using (UnityWebRequest request = new UnityWebRequest(UrlManagement.instance.clearCustomerDueFunction, "POST"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonPayload);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            // Send the request asynchronously
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {

                ErrorHandler.Log("Transaction saved");
                paymentInPage.SetActive(false);
                paymentOutPage.SetActive(false);

            }
            else
            {
                Debug.LogError("Failed to save transaction :" + request.downloadHandler.text);
            }



        }
        // Placed after the using block, so it runs after the request has been disposed, on success
        // or failure.
        OLoadingImage.SetActive(false);
        LoadingImage.SetActive(false);
        DatabaseManager.instance.ReadCustomerData(MobileNumber.text);

        DueBillsToggle.isOn = false;
        // Invoking the listeners directly makes them run even if the toggle was already off, in
        // which case setting isOn alone would not notify them.
        DueBillsToggle.onValueChanged.Invoke(false);
    }
    /// <summary>
    /// Saves every bill in allBills one PUT at a time to databaseUrl + path + ".json", then writes
    /// a DueBills map and subtracts the entered payment from netDues locally. A failed PUT is only
    /// logged, and its bill's due is still added to the map.
    /// </summary>
    public IEnumerator SaveAllBills()
    {


        if (allBills.Count == 0)
        {
            // With no bills it stops here, so updatingDues and the loading image are left as they
            // are.
            yield break;
        }
        Dictionary<string, string> tempData = new Dictionary<string, string>();

        for (int i = 0; i < allBills.Count; i++)
        {
            BillData data = allBills[i].GetComponent<SearchBillElement>().billData;
            string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getBillHeaderFromBillType(data.BillType) + "/" + data.BillType + "/" + data.billID + ".json";
            string json = JsonConvert.SerializeObject(data);
            using (UnityWebRequest www = UnityWebRequest.Put(url, json))
            {
                www.SetRequestHeader("Content-Type", "application/json");

                yield return www.SendWebRequest();
                if (www.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log("Data failed");
                }
                else
                {
                    Debug.Log("Successfully saved");
                }

                // Keyed by billID; the resulting map replaces the customer's DueBills node in one
                // write.
                tempData.Add(data.billID, data.netDue.ToString());
            }
        }




        ErrorHandler.Log("Dues Cleared succesfully");
        // The customer node is taken from the first bill's customerID, so this assumes all listed
        // bills belong to one customer.
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + allBills[0].GetComponent<SearchBillElement>().billData.customerID + "/DueBills.json";
        string duebillData = JsonConvert.SerializeObject(tempData);
        using (UnityWebRequest customerBillsave = UnityWebRequest.Put(path, duebillData))
        {
            customerBillsave.SetRequestHeader("Content-Type", "application/json");

            yield return customerBillsave.SendWebRequest();
        }


        updatingDues = false;
        LoadingImage.SetActive(false);

        // netDues is recomputed from the input text rather than read back from the database.
        double due = netDues - double.Parse(DuePaymentInput.text);
        netDues = due;
        ErrorHandler.Log("Dues Cleared, Amount due now is " + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(netDues));
        // This text has no currency symbol and is replaced on the next frame, because Update
        // rewrites netDuesShow every frame.
        netDuesShow.text = "Net Dues :" + ApplicationManager.instance.FormatCurrencyWithCommas(due);
    }

    /// <summary>
    /// Builds the date as d/m/yyyy without padding and adds "+91" in front of the stored phone
    /// number.
    /// </summary>
    public void SendWhatsappReminder()
    {
        string dateToday = DateTime.Now.Day.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
        WhatsAppSender.instance.sendPaymentReminder(customerDetails.Name, netDues.ToString(), dateToday, "+91" + customerDetails.phoneNumber);
    }

    public void AddCustomer()
    {
        // The only check is that the phone text is exactly 10 characters long; the characters
        // themselves are not checked.
        if (CustomerPhoneInput.text.Length != 10)
        {
            ErrorHandler.LogError("Phone number is invalid : Please enter 10 digit phone number");
            return;
        }
        CustomerPersonalDetails details = new CustomerPersonalDetails();
        details.Name = CustomerNameInput.text;
        details.phoneNumber = CustomerPhoneInput.text;
        details.Pannumber = string.Empty;
        details.Gstin = CustomerGSTINinput.text;
        CustomerAddress address = default(CustomerAddress);
        address.BillingAddressLine1 = CustomerAddressInput.text;
        address.pincodeBilling = PincodeInput.text;
        address.StateBilling = StateDropdown.options[StateDropdown.value].text;
        // The shipping address is always a copy of the billing address.
        address.ShippingSameAsBilling = true;
        address.ShippingAddressLine1 = CustomerAddressInput.text;
        address.PincodeShipping = PincodeInput.text;
        address.StateShipping = StateDropdown.options[StateDropdown.value].text;
        details.address = address;
        // The inputs are cleared right after the coroutine starts, so the saved details come from
        // the values captured above; the GSTIN field is not cleared.
        StartCoroutine(AddCustomerAsync(details));
        CustomerAddressInput.text = string.Empty;
        CustomerNameInput.text = string.Empty;
        CustomerPhoneInput.text = string.Empty;
        PincodeInput.text = string.Empty;
        LoadingBarCustomerAddPage.SetActive(true);
    }

    /// <summary>
    /// The phone number is the key in the path, so adding another customer with the same number
    /// writes to the same PersonalDetails node. The loading bar is hidden on both success and
    /// failure.
    /// </summary>
    IEnumerator AddCustomerAsync(CustomerPersonalDetails details)
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + details.phoneNumber + "/PersonalDetails.json";
        string json = JsonConvert.SerializeObject(details);

        using (UnityWebRequest request = UnityWebRequest.Put(url, json))
        {
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success && request.result != UnityWebRequest.Result.ProtocolError)
            {
                ErrorHandler.Log("Customer Added Successfully");
                LoadingBarCustomerAddPage.SetActive(false);
            }
            else
            {
                ErrorHandler.LogError("Failed to add customer try again");
                LoadingBarCustomerAddPage.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Returns white unless the input is exactly two characters. Otherwise it picks a palette entry
    /// by the absolute hash modulo the palette length, so the same initials get the same colour
    /// within a run.
    /// </summary>
    public static Color GetColorForInitials(string initials)
    {
        if (string.IsNullOrEmpty(initials) || initials.Length != 2)
        {
            return Color.white;
        }

        int hashCode = Mathf.Abs(initials.GetHashCode());
        int colorIndex = hashCode % ApplicationManager.instance.customerProfileColors.Length;
        return ApplicationManager.instance.customerProfileColors[colorIndex];
    }

    /// <summary>
    /// A single word gives its first two letters in upper case ("xyz" becomes "XY"). Several words
    /// give the first letter of each of the first two ("ab cd" becomes "AC"). A one-letter name
    /// gives one character, which GetColorForInitials maps to white.
    /// </summary>
    private string GetInitials(string input)
    {
        string[] splitValue = input.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        if (splitValue.Length == 1)
        {
            return splitValue[0].Substring(0, Mathf.Min(2, splitValue[0].Length)).ToUpper();
        }
        else
        {
            return (splitValue[0][0].ToString() + splitValue[1][0].ToString()).ToUpper();
        }
    }

    /// <summary>
    /// Serialized with Newtonsoft, so these field names become the JSON keys the remote function
    /// receives. dataDictionary maps database paths to JSON values.
    /// </summary>
    public class ClearDuesPayload
    {
        public TransactionDetails TransactionData;
        public string path;
        public string date;
        public string userPath;
        public string BankAccountId;
        public Dictionary<string, string> dataDictionary;
    }
}
