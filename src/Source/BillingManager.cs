/*
 * Runs one bill-editing screen. It keeps the customer, item, tax and payment fields in step every
 * frame, totals the bill rows, and saves the result by posting JSON to server functions. Awake and
 * Start fill the dropdowns, the customer list and the bill id from shared singletons, and each
 * Update then re-reads the UI to recompute totals, use of the ledger balance and the amount due.
 * Customer data arrives once the mobile number is finished, through OnEndEdit and
 * WaitforPersonalData, which for old bills then starts LoadAllTranasactions to rebuild the ledger
 * balance. saveBill snapshots this component into a BillData and wraps it in saveRequest or
 * saveRequestOldBill according to bill type. SaveBillAsync or SaveOldBillAsync then posts it and,
 * on success, updates local caches and destroys the bill UI.
 */
using Newtonsoft.Json;
using PimDeWitte.UnityMainThreadDispatcher;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


/// <summary>
/// Needs its many scene references assigned in the inspector, because Update dereferences most of
/// them every frame without null checks.
/// </summary>
public class BillingManager : MonoBehaviour
{   
    
    /// <summary>
    /// Year, month, day and time parts decoded from billId in Awake or Start; used only to build
    /// the dashed text in BillIdShow.
    /// </summary>
    public ApplicationManager.timestamp timeStamp;
    /// <summary>
    /// Selects the sign convention for money. When true, transactions are stored positive and a
    /// positive (Cr) ledger balance can be applied; when false, amounts are negated and a negative
    /// (Dr) balance is applied instead.
    /// </summary>
    public bool paymentRecievable;
    /// <summary>
    /// Set by SendBillOverWhatsapp before it calls saveBill, and read by the save callbacks after a
    /// successful response to decide whether to send the saved bill.
    /// </summary>
    public bool sendOnWhatsapp;
    /// <summary>
    /// The stored bill this screen is editing or taking items from; LoadOldInvoice and
    /// LoadBillItemsFromNotes set it, and saveBill uses its id and date to build the old path and
    /// date of an edited bill.
    /// </summary>
    public BillData respectiveOldBill;

    /// <summary>
    /// Filled by LoadAllTranasactions from the database, then sent unchanged as
    /// oldTransactionDetails when an edited sales invoice, credit note, purchase bill or debit note
    /// is saved.
    /// </summary>
    public TransactionDetails[] OldTransactionDetails;
    public BillType billType;

    /// <summary>
    /// Chooses the saveRequestOldBill branch in saveBill and makes WaitforPersonalData reload the
    /// old bill's transactions; LoadOldInvoice sets it true, LoadBillFromData sets it false.
    /// </summary>
    public bool oldBill;
    /// <summary>
    /// Snapshot built by saveBill just before posting; the save coroutines read it after the
    /// response arrives, so it must stay in place until they finish.
    /// </summary>
    public BillData billSaveData;
    public string originalInvoiceNumber;
    public string originalBillId;
    public string originalBillType;
    /// <summary>
    /// Whether this is assigned changes behaviour: when it is null, Update copies the typed
    /// original invoice number every frame, and WaitforPersonalData only lists the customer's old
    /// bills when it is set.
    /// </summary>
    public GameObject OldBillFinderPanel;
    public RectTransform oldBillsHolder;
    public GameObject oldBillElement;

    public void UpdateCanvas()
    {
        Canvas.ForceUpdateCanvases();
    }

    #region Product Data
    [Header("Product Data")]
    public string billId;
    public string inoiceNumber;
    /// <summary>
    /// Copied from SettingsPage.instance.currentBillStyle in Start.
    /// </summary>
    public int printingBillType;
    public TMP_InputField barcodeInput;
    public TMP_InputField OriginalInvoiceNumber;
    /// <summary>
    /// Set by the barcode scan in Update; only meaningful within the frame that computes it.
    /// </summary>
    bool productExists;
    #endregion

    #region Customer Data
    [Header("Customer Data")]
    public TMP_InputField customerName;
    public TMP_InputField customerMobileNumber;
    public TMP_InputField PANNumber;
    public TMP_InputField CustomerGSTIN;

    public TMP_Text BillIdShow;

    public TMP_InputField ExtraFieldNameInput;
    public TMP_InputField ExtraFieldValueInput;
    public GameObject ExtraFieldShow;
    public RectTransform ExtraFieldsHolder;
    public TMP_Text noAddressText, AddressShowText, customerNameShowBill, customerAddressShowBill;
    public TMP_InputField billingAddressInput;
    public TMP_InputField BillingPincodeInput, BillingCityInput;
    public TMP_Dropdown BillingStateDropdown;
    public Toggle ShippingSameAsBillingToggle;
    public TMP_InputField shippingAddressInput;
    public TMP_InputField shippingPincodeInput, shippingCityInput, shippingNameInput, shippingPhoneInput;
    public TMP_Dropdown shippingStateDropdown;
    public RectTransform AdditionalCustomerInfo;

    public GameObject additionalCustomerInfoElement;
    public Dictionary<string, string> Productinformation = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by the field label taken from settings, so WaitforPersonalData can fill each row by
    /// matching the customer's stored field names; Dictionary.Add throws on a second identical
    /// label.
    /// </summary>
    public Dictionary<string, GameObject> addtioanlCustomerInfoList = new Dictionary<string, GameObject>();
    /// <summary>
    /// Extra name/value pairs typed for this bill; RemoveExtraField matches entries by value, not
    /// by position.
    /// </summary>
    public List<AdditionalFields> additionalFields = new List<AdditionalFields>();

    [Header("customer search")]
    public GameObject customerSearchPanel;
    public GameObject customerSearchElement;
    public RectTransform SearchCustomerContentHolder;
    public RectTransform searchCustomerScrollView;
    /// <summary>
    /// Upper bound for the customer search scroll view height; Update clamps the view between 0 and
    /// this value.
    /// </summary>
    public float maximumHeight;

    /// <summary>
    /// Value type, so Contains and Remove in RemoveExtraField compare name and value; two entries
    /// with the same pair are interchangeable.
    /// </summary>
    [Serializable]
    public struct AdditionalFields
    {
        public string fieldName;
        public string fieldValue;
    }
    /// <summary>
    /// Groups the billing and shipping address fields; ShippingSameAsBilling corresponds to the
    /// toggle that makes Update copy billing fields into the shipping ones.
    /// </summary>
    [Serializable]

    public struct CustomerAddress
    {
        public string BillingAddressLine1;
        public string StateBilling;
        public string pincodeBilling;
        public string BillingCity;

        public bool ShippingSameAsBilling;
        public string ShippingAddressLine1;
        public string StateShipping;
        public string PincodeShipping;

        public string shippingName;
        public string shippingPhone;
        public string ShippingCity;
    }

    public GameObject DueDateSelectObject;
    public CalenderInput DueDateInput;
    #endregion

    #region Billing data
    [Header("Billing Data")]

    public GameObject billItem;
    public RectTransform BillContentHolder;
    /// <summary>
    /// One BillingItemUI per row under BillContentHolder. Each row's index is its position in
    /// AddProduct.instance.products, or -1 for a custom service, and the totals in Update read this
    /// list rather than the holder's children.
    /// </summary>
    public List<BillingItemUI> billItems;
    public TMP_Text grandTotalShow;
    public Button saveBillButton;
    public TMP_InputField finalDiscountAmountInput, finalDiscountPercentInput;
    #endregion

    #region External refernces
    [Header("External References")]

    public TMP_Text taxableAmountShow, totalCGSTShow, totalSGSTShow, totalCessShow, totalTaxShow, finalTotalShow, totalDuesShow;

    public GameObject GodownPrompt;
    public TMP_Dropdown GodownSelectionDropdown;
    #endregion

    #region StuffForCustomServices
    [Header("Custom service")]
    public GameObject customServicePanel;
    public TMP_InputField customServiceName, customDescriptionInput, CustomeExpiryDate, customePurchasePrice, customServicePricing;
    public TMP_Dropdown CustomGSTRate;
    public TMP_InputField HSNCodeInput;
    public GameObject currentBill;
    public GameObject MinimizedBillingUI;

    public Button addCustomProductButton;
    #endregion

    #region Object method
    #region Billing stats
    [Header("BillStats")]
    public TMP_InputField termsOfInvoiceInput;
    /// <summary>
    /// Sum of every row's Total text rounded to two decimals; recomputed in every Update, so
    /// anything else written here is replaced next frame.
    /// </summary>
    public double grandTotal;
    /// <summary>
    /// Payable amount minus the absolute amount paid (advance plus transactions), recomputed in
    /// every Update.
    /// </summary>
    public double AmountDue;
    public double CGST, SGST, IGST, CESS, totalDiscount;
    /// <summary>
    /// Overwritten from the calendar each Update; saveBill concatenates them to form the date key
    /// of a save request.
    /// </summary>
    int billingDay, billingMonth, billingYear;
    public iCalender calender;
    public string billingDate, billingTime;
    public TMP_InputField billingDateShow;
    /// <summary>
    /// totalSpendings is the purchase cost of the catalogue rows, and netRevenue is grandTotal
    /// minus that cost, both refreshed each Update.
    /// </summary>
    public double totalSpendings,netRevenue;
    #endregion

    #region Payment stats
    [Header("Payment info")]
    public Toggle ApplyReverseChargeToggle;
    public TMP_Text AmountPayableShow;
    public TMP_Dropdown PaymentType;
    public Toggle fullyPaid;
    public TMP_InputField PaidAmount;
    public TMP_Dropdown paymentSourceDropdown;
    public TMP_Text TaxableAmountShowPaymentPage,TaxesShowPaymentPage,GrandTotalShowPaymentPage,AmountReceivedShowPaymentPage,AmountDuePaymentPage;
    /// <summary>
    /// Payment rows added in this session; their amounts already carry the sign chosen by
    /// paymentRecievable, and saveBill sends them with the bill.
    /// </summary>
    public List<TransactionDetailsBilling> transactionDetails = new List<TransactionDetailsBilling>();
    public GameObject TransactionElement;
    public RectTransform transactionHolder;
    public GameObject TransactionlistHolder;

    public GameObject advanceAmountPrompt;
    /// <summary>
    /// Customer balance loaded from the customer record; positive values show as Cr, zero or
    /// negative as Dr. For an old bill it is then adjusted by LoadAllTranasactions.
    /// </summary>
    public double customerLedgerAmount;
    /// <summary>
    /// What is left of the ledger balance after the advance is applied to this bill; equals
    /// customerLedgerAmount when the advance toggle is off.
    /// </summary>
    public double remainingLedgerAmount;
    public TMP_Text advanceAmountShow;
    public Toggle useAdvanceAmountToggle;
    public Button addTransactionButton;
    public GameObject PaymentPage;


    #endregion


    #region garuntor Details
    public TMP_InputField GuarantorNameInput, GuarantorPhoneInput;
    public GameObject GurantorNameFieldObject,GuarantorPhoneFieldObject;
    #endregion

    /// <summary>
    /// Creates a bill id and date for a fresh bill, fills the payment account dropdown and builds
    /// the configurable customer info rows before any Start runs.
    /// </summary>
    void Awake()
    {

        //Fetch current timestamp
        if (billId == "" || billId == string.Empty || billId == null)
        {
            //Generate billId
            billId = ApplicationManager.instance.GetCurrentTimeStamp();
            timeStamp = ApplicationManager.instance.GetTimeFromTimestamp(billId);
            // Parts are joined with dashes as plain numbers, so single-digit parts are not zero
            // padded; RefreshBillId later shows the raw id instead of this format.
            BillIdShow.text = timeStamp.year + "-" + timeStamp.month + "-" + timeStamp.day + "-" +
                timeStamp.hour + "-" + timeStamp.minute +
                "-" + timeStamp.second + "-" + timeStamp.miliSeconds;

            //show billing date
            billingDate = DateTime.Now.Day.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
            billingDateShow.text = billingDate;
            billingDay = DateTime.Now.Day;
            billingMonth = DateTime.Now.Month;
            billingYear = DateTime.Now.Year;


            // Seeds the calendar with today, because Update copies the calendar back into
            // billingDay, billingMonth and billingYear every frame and would otherwise take
            // whatever the calendar held.
            calender.date = billingDay;
            calender.month = billingMonth;
            calender.year = billingYear;

            string hour = DateTime.Now.Hour.ToString();
            string minute = DateTime.Now.Minute.ToString();
            // Pads to two digits so billingTime is HH:mm in 24-hour form; for example 9 hours 5
            // minutes becomes "09:05".
            if (hour.Length == 1)
            {
                hour = "0" + hour;
            }
            if (minute.Length == 1)
            {
                minute = "0" + minute;
            }

            billingTime = hour + ":" + minute;
        }
        // One option per bank account in BankingPage order, then "Cash" last, so for non-cash
        // choices the dropdown index equals the account index that AddTransaction and
        // SaveTranscation use.
        if (PaymentType != null)
        {
            PaymentType.options.Clear();
            for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = BankingPage.instance.accounts[i].AccountDetails.AccountName;
                PaymentType.options.Add(option);
            }
            TMP_Dropdown.OptionData cash = new TMP_Dropdown.OptionData();
            cash.text = "Cash";
            PaymentType.options.Add(cash);
            PaymentType.RefreshShownValue();
        }

        //Show additional details
       
        foreach(KeyValuePair<string,string> pair in SettingsPage.instance.additionalSettings.AdditionalCustomerInfoFields)
        {
            GameObject obj = Instantiate(additionalCustomerInfoElement);
            obj.transform.SetParent(AdditionalCustomerInfo, false);
            obj.GetComponent<TMP_Text>().text = pair.Value;
            obj.transform.GetChild(0).GetComponent<TMP_InputField>().placeholder.GetComponent<TMP_Text>().text = pair.Value;
            addtioanlCustomerInfoList.Add(pair.Value, obj);
        }
        // Each date change in the calendar regenerates billId from the chosen year, month and day,
        // so the id follows the bill date rather than the moment the bill was opened.
        calender.onDateChanged += RefreshBillId;
    }

    /// <summary>
    /// Rebuilds billId for the calendar's date and shows it raw; it does not touch timeStamp.
    /// </summary>
    public void RefreshBillId()
    {
        billId = ApplicationManager.instance.GetCurrentTimeStamp(calender.year, calender.month, calender.date);
        BillIdShow.text = billId;
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, which lets it wait for settings to load
    /// before filling the godown dropdown.
    /// </summary>
    private IEnumerator Start()
    {
        if (SettingsPage.instance != null)
        {
            termsOfInvoiceInput.text = SettingsPage.instance.invoiceSettings.TermsOfInvoice;
        }
        // Because Awake already fills billId, this block only runs again if billId was emptied
        // between Awake and Start.
        if (billId == "" || billId == string.Empty || billId == null)
        {
            //Generate billId
            billId = ApplicationManager.instance.GetCurrentTimeStamp();
            timeStamp = ApplicationManager.instance.GetTimeFromTimestamp(billId);
            BillIdShow.text = timeStamp.year + "-" + timeStamp.month + "-" + timeStamp.day + "-" +
                timeStamp.hour + "-" + timeStamp.minute +
                "-" + timeStamp.second + "-" + timeStamp.miliSeconds;

            //show billing date
            billingDate = DateTime.Now.Day.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString();
            billingDateShow.text = billingDate;
            billingDay = DateTime.Now.Day;
            billingMonth = DateTime.Now.Month;
            billingYear = DateTime.Now.Year;


            calender.date = billingDay;
            calender.month = billingMonth;
            calender.year = billingYear;

            string hour = DateTime.Now.Hour.ToString();
            string minute = DateTime.Now.Minute.ToString();
            if (hour.Length == 1)
            {
                hour = "0" + hour;
            }
            if (minute.Length == 1)
            {
                minute = "0" + minute;
            }

            billingTime = hour + ":" + minute;
        }
        // Reads SettingsPage.instance without the null check used just above, so settings must
        // exist by the time Start runs.
        printingBillType = SettingsPage.instance.currentBillStyle;
        // Each state becomes "StateName, Code:code", and the same option object is added to both
        // the billing and the shipping dropdown so their indexes match.
        for (int i = 0; i < SettingsPage.instance.placeOfSupplyData.Length; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = SettingsPage.instance.placeOfSupplyData[i].StateName + ", Code:" + SettingsPage.instance.placeOfSupplyData[i].code;
            BillingStateDropdown.options.Add(option);
            shippingStateDropdown.options.Add(option);
        }

        // Case-insensitive substring match against the configured place of supply; the loop does
        // not stop at the first hit, so the last matching option is selected in both dropdowns.
        for (int i = 0; i < BillingStateDropdown.options.Count; i++)
        {
            if (BillingStateDropdown.options[i].text.Contains(SettingsPage.instance.invoiceSettings.placeOfSupply, StringComparison.OrdinalIgnoreCase))
            {
                BillingStateDropdown.value = i;
                shippingStateDropdown.value = i;
            }
        }
        BillingStateDropdown.RefreshShownValue();
        shippingStateDropdown.RefreshShownValue();

        // Options are added in gstDetails order, because AddCustomService indexes gstDetails with
        // the selected dropdown value.
        CustomGSTRate.options.Clear();
        for (int i = 0; i < AddProduct.instance.gstDetails.Length; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = AddProduct.instance.gstDetails[i].DropDownString;
            CustomGSTRate.options.Add(option);
        }
        if (CustomerListManager.instance != null)
        {
            // One clickable row per cached customer: child 0 shows the name, which
            // SearchCustomerAsync filters on, and child 1 shows the number. Each iteration
            // captures its own customer, so each button selects its own number.
            foreach(KeyValuePair<string,string> customer in CustomerListManager.instance.customerList)
            {
                GameObject obj = Instantiate(customerSearchElement);
                obj.transform.SetParent(SearchCustomerContentHolder,false);
                obj.transform.GetChild(0).GetComponent<TMP_Text>().text = customer.Value;
                obj.transform.GetChild(1).GetComponent<TMP_Text>().text = customer.Key;
                obj.GetComponent<Button>().onClick.AddListener(() => selectSearchedCustomer(customer.Key));
            }
        }
        if (GodownPrompt != null)
        {
            // Godown settings are only read once SettingsLoaded is true; without a GodownPrompt
            // the wait is skipped altogether.
            yield return new WaitUntil(() => SettingsPage.instance.SettingsLoaded);
            if (SettingsPage.instance.applicationSettings.enableGodowns == false)
            {
                GodownPrompt.SetActive(false);
            }
            else
            {
                GodownSelectionDropdown.options.Clear();
                // Options follow the enumeration order of the Godowns dictionary and show each
                // godown's name.
                foreach (var godown in GodownManager.instance.Godowns)
                {
                    TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData();
                    data.text = godown.Value.GodownName;
                    GodownSelectionDropdown.options.Add(data);
                }
                GodownSelectionDropdown.RefreshShownValue();
            }

        }
    }

    /// <summary>
    /// Clears the name so WaitforPersonalData can fill it from the stored record; OnEndEdit only
    /// starts that lookup when the number has at least three characters.
    /// </summary>
    public void selectSearchedCustomer(string mobileNumber)
    {
        customerMobileNumber.text = mobileNumber;
        customerName.text = string.Empty;
        customerSearchPanel.SetActive(false);
        OnEndEdit();
    }

    /// <summary>
    /// Takes the typed name and value as they are, with no check for empty text, and adds both a UI
    /// row and a list entry.
    /// </summary>
    public void AddAdditionalField()
    {
        AdditionalFields field = new AdditionalFields();
        field.fieldName = ExtraFieldNameInput.text;
        field.fieldValue = ExtraFieldValueInput.text;

        #region Instantiating
        GameObject obj = Instantiate(ExtraFieldShow);
        obj.transform.SetParent(ExtraFieldsHolder, false);
        // Sibling index 0 puts the newest field at the top of the holder.
        obj.transform.SetSiblingIndex(0);
        obj.transform.GetChild(0).GetComponent<TMP_Text>().text = field.fieldName;
        obj.transform.GetChild(1).GetComponent<TMP_Text>().text = field.fieldValue;
        #endregion

        #region adding to list
        additionalFields.Add(field);
        #endregion

        #region Subscribing delete button
        // The delete button is looked for under child 2; if none is found, the row can never be
        // removed from the UI.
        Button deleteButton = obj.transform.GetChild(2).GetComponentInChildren<Button>();
        if (deleteButton != null)
        {
            // The lambda captures this struct copy and this row, so the click removes the list
            // entry equal to it and destroys this specific row.
            deleteButton.onClick.AddListener(() => RemoveExtraField(field, obj));
        }
        #endregion

        #region clearing input data
        ExtraFieldNameInput.text = string.Empty;
        ExtraFieldValueInput.text = string.Empty;
        #endregion

        // Forces a layout pass so the holder resizes in the same frame.
        Canvas.ForceUpdateCanvases();
    }

    /// <summary>
    /// Destroys the row only while an equal entry is still in the list; with two identical entries,
    /// the first equal one is removed and the clicked row destroyed, keeping the counts in step.
    /// </summary>
    public void RemoveExtraField(AdditionalFields field, GameObject obj)
    {
        if (additionalFields.Contains(field))
        {
            additionalFields.Remove(field);
            Destroy(obj);
        }
    }

    /// <summary>
    /// Starts a new bill from stored data: oldBill is cleared and a fresh billId is generated, so
    /// saving creates a new record instead of replacing the source bill.
    /// </summary>
    public void LoadBillFromData(BillData data, bool isAIPurchaseBill)
    {
        oldBill = false;
        billId = ApplicationManager.instance.GetCurrentTimeStamp();        
        billingDate = data.Date;
        // Built straight from the hour and minute numbers, so single-digit values are not padded
        // the way Awake pads them.
        billingTime = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
        customerMobileNumber.text = data.customerDetails.phoneNumber;
        // Enum.Parse is case-sensitive and throws ArgumentException when the stored type text is
        // not a BillType member name.
        billType = (BillType)Enum.Parse(typeof(BillType), data.BillType);
        for (int i = 0; i < data.billItems.Length; i++)
        {
            GameObject obj = Instantiate(billItem);
            obj.transform.SetParent(BillContentHolder.transform, false);
            BillingItemUI item = obj.GetComponent<BillingItemUI>();
            item.billingManager = this;
            item.AddBillItem(data.billItems[i]);
            if (!data.billItems[i].customSerivce)
            {
                item.productNumber = data.billItems[i].product.ProductNumber;
            }
            else
            {
                item.productNumber = "-1";
                item.index = -1;
            }
            billItems.Add(item);
        }
        customerMobileNumber.text = data.customerDetails.phoneNumber;
        customerName.text = data.customerDetails.Name;
        billingAddressInput.text = data.customerDetails.address.BillingAddressLine1;
        BillingPincodeInput.text = data.customerDetails.address.pincodeBilling;
        
        // Starts the customer lookup, which may overwrite the name and address fields set above
        // once the response arrives.
        OnEndEdit();
    }
    /// <summary>
    /// Replaces the current rows with the items of a chosen source bill and records that bill's
    /// invoice number, id and type as the originals.
    /// </summary>
    public void LoadBillItemsFromNotes(BillData data)
    {
        originalInvoiceNumber = data.invoiceNumber;
        originalBillId = data.billID;
        originalBillType = data.BillType;
        OldBillFinderPanel.SetActive(false);
        respectiveOldBill = data;
        // Destroy is deferred until the end of the frame, so the children do not shift while this
        // loop walks childCount.
        for (int i = 0; i < BillContentHolder.childCount; i++)
        {
            Destroy(BillContentHolder.GetChild(i).gameObject);
        }
        // Clearing the list stops Update from totalling rows that are about to be destroyed.
        billItems.Clear();
        for (int i = 0; i < data.billItems.Length; i++)
        {
            GameObject obj = Instantiate(billItem);
            obj.transform.SetParent(BillContentHolder.transform, false);
            BillingItemUI item = obj.GetComponent<BillingItemUI>();
            item.billingManager = this;
            item.LoadBillItem(data.billItems[i]);
            if (!data.billItems[i].customSerivce)
            {
                item.productNumber = data.billItems[i].product.ProductNumber;
                // FindIndex returns -1 when the product is no longer in the catalogue, and Update
                // then totals the row through the custom-service branch without a purchase cost.
                item.index = AddProduct.instance.products.FindIndex(p => p.ProductNumber == item.productNumber);
            }
            else
            {
                item.productNumber = "-1";
                item.index = -1;
            }
            billItems.Add(item);
        }
    }

    /// <summary>
    /// Opens a stored bill for editing: oldBill is set and the original billId kept, so saveBill
    /// targets the same record through the old-bill branch.
    /// </summary>
    public void LoadOldInvoice(BillData data)
    {
        respectiveOldBill = data;
        oldBill = true;
        billId = data.billID;


        billingDate = data.Date;
        billingTime = data.BillTime;
        customerMobileNumber.text = data.customerDetails.phoneNumber;
        billType = (BillType)Enum.Parse(typeof(BillType), data.BillType);
        for(int i = 0; i < data.billItems.Length; i++)
        {
            GameObject obj = Instantiate(billItem);
            obj.transform.SetParent(BillContentHolder.transform,false);
            BillingItemUI item = obj.GetComponent<BillingItemUI>();
            item.billingManager = this;
            item.AddBillItem(data.billItems[i]);
            if(!data.billItems[i].customSerivce)
            {
                item.productNumber = data.billItems[i].product.ProductNumber;
                item.index = AddProduct.instance.products.FindIndex(p => p.ProductNumber == item.productNumber);
            }
            else
            {
                item.productNumber = "-1";
                item.index = -1;
            }
            billItems.Add(item);
        }
        customerMobileNumber.text = data.customerDetails.phoneNumber;
        customerName.text = data.customerDetails.Name;
        billingAddressInput.text = data.customerDetails.address.BillingAddressLine1;
        BillingPincodeInput.text = data.customerDetails.address.pincodeBilling;
        OnEndEdit();
        // OnEndEdit ignores numbers shorter than three characters, so WaitforPersonalData would
        // never start the transaction reload for such a bill.
        if (customerMobileNumber.text.Length < 3)
        {
            // No customer to look up: load the bill's payments and date directly
            StartCoroutine(LoadAllTranasactions(respectiveOldBill.transactionIds.Values.ToArray()));
        }
    }

   /// <summary>
   /// Fetches each transaction record in turn by id. A failed request is repeated without limit or
   /// delay until it succeeds, while a body of "null" is skipped and counted as done.
   /// </summary>
   public IEnumerator LoadAllTranasactions(string[] ids)
    {
        Debug.Log(ids.Length);
        List<TransactionDetails> transactions = new List<TransactionDetails>();
        foreach (var id in ids)
        {
            bool retry = true;
            while (retry)
            {
                string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + id + ".json";
                Debug.Log(url);
                using (UnityWebRequest request = UnityWebRequest.Get(url))
                {
                    yield return request.SendWebRequest();
                    if(request.result == UnityWebRequest.Result.Success)
                    {
                        string data = request.downloadHandler.text;
                        Debug.Log(data);
                        if (data != null && data != "null")
                        {
                            TransactionDetails details = JsonConvert.DeserializeObject<TransactionDetails>(data);
                            transactions.Add(details);
                        }
                        retry = false;
                        break;
                    }
                    else
                    {
                        retry = true;
                    }
                }
            }

            
        }

        // Rebuilds the ledger from the old bill. With paymentRecievable, the total is TotalAmount
        // minus netDue, taxes are removed under reverse charge, and the unpaid remainder is added.
        // For example 1180 total, 0 netDue, reverse charge with 90 CGST and 90 SGST gives 1000;
        // 600 received leaves 400 added.
        OldTransactionDetails = transactions.ToArray();
        if (paymentRecievable)
        {
            double grandTotal = respectiveOldBill.TotalAmount - respectiveOldBill.netDue;
            if (respectiveOldBill.ReverseChargeApplied)
            {
                grandTotal -= respectiveOldBill.CGST + respectiveOldBill.SGST + respectiveOldBill.CESS;
                Debug.Log(grandTotal);
            }
            double amountReceived = 0;
            foreach (var transaction in OldTransactionDetails)
            {
                amountReceived += transaction.amount;
            }
            double amountDue = grandTotal - amountReceived;

            customerLedgerAmount += amountDue;
        }
        else
        {
            // For the other direction transactions are stored negative, so adding them reduces the
            // total. For example 1000 plus -600 received gives 400, which is subtracted from the
            // ledger.
            double grandTotal = respectiveOldBill.TotalAmount + respectiveOldBill.netDue;
            if (respectiveOldBill.ReverseChargeApplied)
            {
                grandTotal -= respectiveOldBill.CGST + respectiveOldBill.SGST + respectiveOldBill.CESS;
                Debug.Log(grandTotal);
            }
            double amountReceived = 0;
            foreach (var transaction in OldTransactionDetails)
            {
                amountReceived += transaction.amount;
            }
            double amountDue = grandTotal + amountReceived;

            
            customerLedgerAmount -= amountDue;
        }
        
        Debug.Log(customerLedgerAmount);
        // Moves the bill date into the calendar so Update keeps the old bill's date instead of
        // today's.
        DateTime datetime = ApplicationManager.instance.parseDate(respectiveOldBill.Date);
        billingDay = datetime.Day;
        billingMonth = datetime.Month;
        billingYear = datetime.Year;
        calender.date = billingDay;
        calender.month = billingMonth;
        calender.year = billingYear;
        // int.Parse throws when any stored due date part is empty or not a number, which ends the
        // coroutine before the due date is set.
        DueDateInput.calender.date = int.Parse(respectiveOldBill.dueDay);
        DueDateInput.calender.month = int.Parse(respectiveOldBill.dueMonth);
        DueDateInput.calender.year = int.Parse(respectiveOldBill.dueYear);
    }

    /// <summary>
    /// Keeps at most two decimals with trailing zeros dropped, then groups the integer part with
    /// the current culture's separators; for example 1234567.5f gives "1234567.5" and then
    /// "1,234,567.5". Update uses ApplicationManager's formatter, not this one.
    /// </summary>
    public string FormatCurrencyWithCommas(float amount)
    {
        string[] parts = amount.ToString("0.##").Split('.');
        string integerPart = long.Parse(parts[0]).ToString("N0");
        return parts.Length > 1 ? $"{integerPart}.{parts[1]}" : integerPart;
    }
    #endregion

    /// <summary>
    /// Linear search comparing the number's text with each ProductNumber; returns the first match's
    /// index or -1.
    /// </summary>
    public int searchProductIndex(int productNumber)
    {
        for(int i = 0; i < AddProduct.instance.products.Count; i++)
        {
            if(AddProduct.instance.products[i].ProductNumber == productNumber.ToString())
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Catalogue index found by the barcode scan, reset to -1 before Update returns, so between
    /// frames it always reads -1.
    /// </summary>
    public int currentProductId = -1;
    /// <summary>
    /// Recomputes the whole bill view each frame: ledger label, customer search, addresses, custom
    /// product button, date, shortcuts, barcode scan, tax totals, advance use, amount due and the
    /// due date and guarantor fields.
    /// </summary>
    public void Update()
    {
        // Zero counts as Dr because only a strictly positive balance gets the Cr label.
        if(customerLedgerAmount > 0)
        {
            advanceAmountShow.text = "Cr "+ApplicationManager.instance.FormatCurrencyWithCommas(customerLedgerAmount);
        }
        else
        {
            advanceAmountShow.text = "Dr " + ApplicationManager.instance.FormatCurrencyWithCommas(customerLedgerAmount);
        }
        // When no old-bill finder panel exists, the typed original invoice number is taken as-is
        // every frame.
        if(OriginalInvoiceNumber != null && OldBillFinderPanel == null)
        {
            originalInvoiceNumber = OriginalInvoiceNumber.text;
        }
        // Counts the time the name field is unfocused and hides the search panel after 0.5 s, so a
        // click on a result row, which takes focus away from the name field, lands before the
        // panel closes.
        if(!customerName.isFocused)
        {
            t += Time.deltaTime;
            if(t >= 0.5f)
            {
                customerSearchPanel.SetActive(false);
                t = 0;
            }
        }
        else
        {
            t = 0;
        }

        if(customerSearchPanel.activeInHierarchy)
        {
            // Sizes the scroll view to its content, clamped between 0 and maximumHeight, so short
            // result lists do not leave empty space.
            searchCustomerScrollView.sizeDelta = new Vector2(searchCustomerScrollView.sizeDelta.x,Mathf.Clamp(SearchCustomerContentHolder.sizeDelta.y,0,maximumHeight));
        }
        if(billingAddressInput.text != string.Empty)
        {
            AddressShowText.gameObject.SetActive(true);
            noAddressText.gameObject.SetActive(false);
            AddressShowText.text = billingAddressInput.text;
        }
        else
        {

            AddressShowText.gameObject.SetActive(false);
            noAddressText.gameObject.SetActive(true);
        }

        // While the toggle is on, shipping inputs are locked and refilled from billing, name and
        // phone every frame, so edits to billing fields carry over at once.
        if(ShippingSameAsBillingToggle.isOn)
        {
            shippingAddressInput.interactable = false;
            shippingPincodeInput.interactable = false;
            shippingStateDropdown.interactable = false;
            if(shippingCityInput != null)
                shippingCityInput.interactable = false;
            if(shippingNameInput != null)
                shippingNameInput.interactable = false;
            if(shippingNameInput != null)
                shippingPhoneInput.interactable = false;


            shippingAddressInput.text = billingAddressInput.text;
            shippingPincodeInput.text = BillingPincodeInput.text;
            shippingStateDropdown.value = BillingStateDropdown.value;
            if(shippingCityInput != null)
                shippingCityInput.text = BillingCityInput.text;
            if(shippingNameInput != null)
                shippingNameInput.text = customerName.text;
            if(shippingPhoneInput != null)
                shippingPhoneInput.text = customerMobileNumber.text;
            shippingStateDropdown.RefreshShownValue();
        }
        else
        {
            shippingAddressInput.interactable = true;
            shippingPincodeInput.interactable = true;
            shippingStateDropdown.interactable = true;
            shippingCityInput.interactable = true;
            shippingNameInput.interactable = true;
            shippingPhoneInput.interactable = true;
        }

        // Enables the custom product button only when name, purchase price and price are filled;
        // their content is not checked, and AddCustomService's float.Parse throws on non-numeric
        // text.
        if (customServiceName.text != string.Empty && customePurchasePrice.text != string.Empty && customServicePricing.text != string.Empty)
        {
            addCustomProductButton.interactable = true;
        }
        else
        {
            addCustomProductButton.interactable = false;
        }


        // The calendar is the source of the bill date; billingDate is rebuilt from it each frame
        // with day and month passed through GetDoubleDigitFromSingle.
        billingDay = calender.date;
        billingYear = calender.year;
        billingMonth = calender.month;
        billingDate = ApplicationManager.instance.GetDoubleDigitFromSingle(billingDay.ToString()) + "/" +
            ApplicationManager.instance.GetDoubleDigitFromSingle(billingMonth.ToString()) + "/" +
            billingYear.ToString();
        billingDateShow.text = billingDate;

        // Left Control plus P prints and plus S saves; invoking onClick directly runs the
        // listeners whatever the button's interactable state.
        if(Input.GetKey(KeyCode.LeftControl))
        {
            if(Input.GetKeyDown(KeyCode.P))
            {
                printBill();
            }
            if(Input.GetKeyDown(KeyCode.S))
            {
                saveBillButton.onClick?.Invoke();
            }
        }

        // Names the minimized tab after the customer, or "Untitled invoice" while the name is
        // empty.
        if(customerName.text != string.Empty)
        {
            MinimizedBillingUI.GetComponent<MinimizedBill>().title.text = customerName.text;
        }
        else
        {
            MinimizedBillingUI.GetComponent<MinimizedBill>().title.text = "Untitled invoice";
        }
        // Exact text comparison against each product's Barcode; the first match wins and sets
        // currentProductId.
        if(barcodeInput.text != string.Empty)
        {
            for(int i = 0; i < AddProduct.instance.products.Count; i++)
            {
                if(barcodeInput.text == AddProduct.instance.products[i].Barcode)
                {
                    currentProductId = i;
                    productExists = true;
                    break;
                }
                productExists = false;
            }
            if(!productExists)
            {
                currentProductId = -1;
            }
        }
        else
        {
            currentProductId = -1;
        }

        // A scanned product already on the bill has the quantity of its first row raised by one,
        // whatever that row's batch; otherwise a new row is created. The barcode input is then
        // cleared so the next frame does not add it again.
        if (currentProductId != -1)
        {
            bool found = false;
            int existingIndex = -1;
            for (int i = 0; i < billItems.Count; i++)
            {
                if (billItems[i].index == currentProductId)
                {
                    found = true;
                    existingIndex = i;
                    break;
                }
            }
            if (!found)
            {
                GameObject obj = Instantiate(billItem);
                obj.transform.SetParent(BillContentHolder.transform, false);
                BillingItemUI item = obj.GetComponent<BillingItemUI>();
                item.product = AddProduct.instance.products[currentProductId];
                item.index = currentProductId;
                item.billingManager = this;
                obj.GetComponent<ControlUIWidth>().parent = BillContentHolder;
                item.AddBillItem(AddProduct.instance.products[currentProductId]);
                billItems.Add(item);
            }
            else
            {
                if (existingIndex != -1)
                {
                    // float.Parse throws if the row's quantity text is not a number.
                    float quantity = float.Parse(billItems[existingIndex].Quantity.text);
                    billItems[existingIndex].Quantity.text = (quantity + 1).ToString();
                }
            }
            barcodeInput.text = string.Empty;
            currentProductId = -1;
        }
        float amountPaid;
        // The add payment button is enabled only while PaidAmount parses as a number; it may be
        // disabled again below when the advance covers the bill.
        addTransactionButton.interactable = float.TryParse(PaidAmount.text, out amountPaid);

        // Sums every row: Total text, per-unit discount times quantity, and per-unit taxes times
        // quantity. For example two units of 118 with 9 CGST and 9 SGST each give Total 236, CGST
        // 18, SGST 18 and a taxable amount of 200.
        if (billItems.Count > 0)
        {
            double totalAmount = 0;
            double TotalCGST = 0;
            double TotalSGST = 0;
            double TotalIGST = 0;
            double TotalCess = 0;
            double TotalDiscount = 0;
            double totalSpendings = 0;
            for (int i = 0; i < billItems.Count; i++)
            {
                totalAmount += double.Parse(billItems[i].Total.text);
                TotalDiscount += billItems[i].FinalDiscountAmount * double.Parse(billItems[i].Quantity.text);
                if(billItems[i].index != -1)
                {
                    Product product = AddProduct.instance.products[billItems[i].index];
                    double quantity = double.Parse(billItems[i].Quantity.text);
                    double originalPurchasePrice = 0;
                    // Purchase cost is only counted when the catalogue price is non-zero. A row
                    // with a batch other than "0" uses that batch's price, falling back to the
                    // catalogue price when the batch price is 0.
                    if (product.PurchasePrice != 0)
                    {
                        if (billItems[i].batchId != "0")
                        {
                            originalPurchasePrice = billItems[i].product.batches[billItems[i].batchId].purchasePrice;
                        }
                        else
                        {
                            originalPurchasePrice = product.PurchasePrice;
                        }

                        if (originalPurchasePrice == 0)
                        {
                            originalPurchasePrice = product.PurchasePrice;
                        }
                    }
                  
                    
                    TotalCGST += billItems[i].CGSTAmount * quantity;
                    TotalSGST += billItems[i].SGSTAmount * quantity;
                    TotalIGST += billItems[i].IGSTAmount * quantity;
                    TotalCess += billItems[i].CESSAmount * quantity;
                    totalSpendings += originalPurchasePrice*quantity;
                }
                else
                {
                    // Custom services and rows whose product is not in the catalogue add taxes but
                    // no purchase cost, so they count fully toward netRevenue.
                    float quantity = float.Parse(billItems[i].Quantity.text);
                    float totalPrice = float.Parse(billItems[i].Total.text);
                    TotalCGST += billItems[i].CGSTAmount * quantity;
                    TotalSGST += billItems[i].SGSTAmount * quantity;
                    TotalIGST += billItems[i].IGSTAmount * quantity;
                    TotalCess += billItems[i].CESSAmount * quantity;
                }
            }
            // Math.Round with no mode rounds midpoints to even, so 10.125 becomes 10.12.
            grandTotal = Math.Round(totalAmount, 2);

            CGST = TotalCGST;
            SGST = TotalSGST;
            IGST = TotalIGST;
            CESS = TotalCess;
            totalDiscount = TotalDiscount;

            #region ShowTaxableValue
            totalCGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(CGST);
            totalSGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(SGST);
            totalCessShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(CESS);
            totalTaxShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(CGST + SGST + CESS);
            // Taxable amount is the total minus CGST, SGST and cess; IGST is summed into IGST but
            // is not part of totalTaxShow or this figure.
            taxableAmountShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(grandTotal - CGST - SGST - CESS);
            #endregion

            this.totalSpendings = totalSpendings;
            netRevenue = grandTotal - totalSpendings;

            #region Showing total amount
            grandTotalShow.text = "Total : " + ApplicationManager.instance.currencyShow+ ApplicationManager.instance.FormatCurrencyWithCommas(grandTotal);
            finalTotalShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(grandTotal);
            // The payment page reuses the already formatted strings with the currency sign in
            // front.
            TaxableAmountShowPaymentPage.text = ApplicationManager.instance.currencyShow + taxableAmountShow.text;
            TaxesShowPaymentPage.text = ApplicationManager.instance.currencyShow + totalTaxShow.text;
            GrandTotalShowPaymentPage.text = finalTotalShow.text;
            #endregion
        }
        else
        {
            grandTotal = 0;
            CGST = 0;
            SGST = 0;
            IGST = 0;
            CESS = 0;
            totalCGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(CGST);
            totalSGSTShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(SGST);
            totalCessShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(CESS);
            totalTaxShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(CGST + SGST + CESS);
            taxableAmountShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(grandTotal - CGST - SGST - CESS);

            totalSpendings = 0;
            netRevenue = grandTotal - totalSpendings;

            #region Showing total amount
            grandTotalShow.text = "Total : " + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(grandTotal);
            finalTotalShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(grandTotal);
            TaxableAmountShowPaymentPage.text = ApplicationManager.instance.currencyShow + taxableAmountShow.text;
            TaxesShowPaymentPage.text = ApplicationManager.instance.currencyShow + totalTaxShow.text;
            GrandTotalShowPaymentPage.text = finalTotalShow.text;
            #endregion
        }


        // Reverse charge removes CGST, SGST and cess from what the party pays; for example 236
        // with 36 in taxes leaves 200 payable.
        double AmountPaid = 0;
        double AmountPayeble = grandTotal;
        if(ApplyReverseChargeToggle.isOn)
        {
            AmountPayeble -= (CGST + SGST + CESS);
        }
        AmountPayableShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(AmountPayeble);

        // The advance prompt appears for a Cr balance on a receivable bill or a Dr balance on a
        // payable one, and is only hidden when the ledger is exactly zero.
        if(customerLedgerAmount != 0)
        {
            if(customerLedgerAmount > 0 && paymentRecievable)
            {
                advanceAmountPrompt.SetActive(true);
            }
            if(customerLedgerAmount < 0 && !paymentRecievable)
            {
                advanceAmountPrompt.SetActive(true);
            }
        }
        else
        {
            advanceAmountPrompt.SetActive(false);
        }

        

        // With the toggle on, the balance covers as much of the payable as it can. A ledger of 500
        // on 200 payable gives paid 200 and remaining 300, while a ledger of 150 gives paid 150
        // and remaining 0.
        if (useAdvanceAmountToggle.isOn)
        {
            if(paymentRecievable && customerLedgerAmount > 0)
            {
                if (AmountPayeble > customerLedgerAmount)
                {
                    AmountPaid += customerLedgerAmount;
                    remainingLedgerAmount = 0;
                }
                else
                {
                    AmountPaid += AmountPayeble;
                    remainingLedgerAmount = customerLedgerAmount - AmountPayeble;
                }
            }

            // For payable bills the balance is negative, so AmountPaid becomes negative; a ledger
            // of -500 on 200 payable gives paid -200 and remaining -300.
            if(!paymentRecievable && customerLedgerAmount < 0)
            {
                if (AmountPayeble > customerLedgerAmount * -1)
                {
                    AmountPaid -= customerLedgerAmount;
                    remainingLedgerAmount = 0;
                }
                else
                {
                    AmountPaid -= AmountPayeble;
                    remainingLedgerAmount = customerLedgerAmount + AmountPayeble;
                }
            }
            
        }
        else
        {
            remainingLedgerAmount = customerLedgerAmount;
        }

        //checking transactions
        if(AmountPaid >= AmountPayeble)
        {
            addTransactionButton.interactable = false;
        }
        // Transactions are added with the same sign convention as the advance, so AmountPaid stays
        // positive for receivable bills and negative for payable ones.
        for (int i = 0; i < transactionDetails.Count; i++)
        {
            if (paymentRecievable)
            {
                AmountPaid += transactionDetails[i].transcationDeteails.amount;
            }
            else
            {
                AmountPaid -= transactionDetails[i].transcationDeteails.amount;
            }        
        }
        // The remaining amount is suggested only while the payment page is hidden, so the user's
        // typing is not overwritten while it is open.
        if(!PaymentPage.activeInHierarchy)
            PaidAmount.text = (AmountPayeble - AmountPaid).ToString();
        AmountReceivedShowPaymentPage.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(AmountPaid);

        #region amount due
        // Uses the absolute amount paid, so both sign conventions reduce the due amount; 200
        // payable with -150 paid leaves 50 due.
        double positiveTotal = 0;
        if(AmountPaid > 0)
        {
            positiveTotal = AmountPaid;
        }
        else
        {
            positiveTotal = -1 * AmountPaid;
        }
        AmountDue = AmountPayeble - positiveTotal;
        AmountDuePaymentPage.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(AmountDue);
        #endregion

        #region due date settings

        // Only sales invoices with something still due show the due date picker.
        if (AmountDue > 0 && billType == BillType.SalesInvoice)
        {
            DueDateSelectObject.SetActive(true);
        }
        #endregion

        #region Garnentor Option
        // Exact comparison with zero: a fully paid sales invoice hides the due date and guarantor
        // fields, and any remainder, even fractions, shows the guarantor fields.
        if (AmountDue == 0 && billType == BillType.SalesInvoice)
        {
            DueDateSelectObject.SetActive(false);
            GurantorNameFieldObject.gameObject.SetActive(false);
            GuarantorPhoneFieldObject.gameObject.SetActive(false);
            return;
        }
        else if(billType == BillType.SalesInvoice)
        {
            GurantorNameFieldObject.gameObject.SetActive(true);
            GuarantorPhoneFieldObject.gameObject.SetActive(true);
        }
        #endregion
    }

    /// <summary>
    /// Adds one payment row to this bill without saving it; saveBill sends the collected rows with
    /// the bill.
    /// </summary>
    public void AddTransaction()
    {
        TransactionlistHolder.SetActive(true);
        var transaction = new TransactionDetails();
        transaction.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction";
        if (paymentRecievable)
        {
            // float.Parse throws on non-numeric text; the button is only interactable while the
            // text parses.
            transaction.amount = float.Parse(PaidAmount.text);
        }
        else
        {
            transaction.amount = -1 * float.Parse(PaidAmount.text);
        }
        
        // The date comes from the shown bill date and the remark reads "BillType: billId";
        // saveBill later overwrites the party and date fields.
        transaction.Date = billingDateShow.text;
        transaction.Time = billingTime;
        transaction.partyPhone = customerMobileNumber.text;
        transaction.partyName = customerName.text;
        transaction.source = paymentSourceDropdown.value;
        transaction.remarks = billType.ToString() + ": " + billId;
        // Every option except the final "Cash" maps by index to BankingPage's accounts, matching
        // the order built in Awake.
        if (PaymentType.options[PaymentType.value].text != "Cash")
        {

            transaction.bankAccountId = BankingPage.instance.accounts[PaymentType.value].AccountDetails.accountID;
        }
        else
        {
            transaction.bankAccountId = "Cash";
        }
        transaction.billId = billId;
        String transactionpath = DatabaseManager.instance.UserId +
            "/SoftwareDetails/Accounting/Transactions/" + transaction.TransactionID;
        String accountPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
        CustomerPersonalDetails personalDetails = new CustomerPersonalDetails();
        String dayMonthYear = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
        GameObject obj = Instantiate(TransactionElement);
        obj.transform.SetParent(transactionHolder, false);
        obj.GetComponent<TransactionDetailsBilling>().transcationDeteails = transaction;
        obj.GetComponent<TransactionDetailsBilling>().AccountNameShow.text = PaymentType.options[PaymentType.value].text;
        obj.GetComponent<TransactionDetailsBilling>().SourceShow.text = paymentSourceDropdown.options[paymentSourceDropdown.value].text;
        obj.GetComponent<TransactionDetailsBilling>().AmountShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(transaction.amount);
        obj.GetComponent<TransactionDetailsBilling>().billManager = this;
        transactionDetails.Add(obj.GetComponent<TransactionDetailsBilling>());
        double amount = 0;
        for(int i = 0; i < transactionDetails.Count; i++)
        {
            amount += transactionDetails[i].transcationDeteails.amount;
        }
        // Suggests grandTotal minus the sum of the signed payments, for example 1000 minus 600
        // leaves 400; Update then replaces this text while the payment page is hidden.
        PaidAmount.text = (grandTotal - amount).ToString();
        Canvas.ForceUpdateCanvases();
    }

    float t;
    /// <summary>
    /// Shows the result panel from two characters and hides it when the name is empty; a single
    /// character leaves the panel as it is but still filters.
    /// </summary>
    public void SearchCustomer()
    {
        if (customerName.text.Length >= 2)
        {
            customerSearchPanel.SetActive(true);
        }
        if(customerName.text.Length == 0)
        {
            customerSearchPanel.SetActive(false);
            StopCoroutine(SearchCustomerAsync());
            return;
        }
        
        StopCoroutine(SearchCustomerAsync());
        StartCoroutine(SearchCustomerAsync());
    }

   /// <summary>
   /// Shows rows whose name contains the typed text, ignoring case, and hides the rest, yielding
   /// after every row, so 300 customers take 300 frames.
   /// </summary>
   public IEnumerator SearchCustomerAsync()
    {
        int count = 0;
        for (int i = 0; i < SearchCustomerContentHolder.childCount; i++)
        {
            if (SearchCustomerContentHolder.transform.GetChild(i).GetChild(0).GetComponent<TMP_Text>().text.Contains(customerName.text, StringComparison.OrdinalIgnoreCase))
            {
                SearchCustomerContentHolder.transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                SearchCustomerContentHolder.transform.GetChild(i).gameObject.SetActive(false);
            }
            count++;
            if (count >= 1)
            {
                yield return null;
                count = 0;
            }
        }
    }
    /// <summary>
    /// Turns a flat discount into a percentage of grandTotal and applies it to every row; 100 off a
    /// 2000 total gives 5% per row. A non-zero amount on a zero total divides by zero and yields
    /// Infinity.
    /// </summary>
    public void addFinalDiscountAmount()
    {
        double amount = 0;
        double.TryParse(finalDiscountAmountInput.text, out amount);
        double finalDiscount = 0;
        if (amount != 0)
        {
            finalDiscount = amount / (grandTotal) * 100;
        }
        for (int i = 0; i < billItems.Count; i++)
        {
            billItems[i].DiscountPercent.text = finalDiscount.ToString();
            billItems[i].UpdateDiscount();
        }
        finalDiscountAmountInput.text = string.Empty;
    }

    /// <summary>
    /// Applies the same percentage to every row; unparsable text leaves 0, which sets every row's
    /// discount to 0%.
    /// </summary>
    public void addFinalDiscountPercentage()
    {
        float amountPercent = 0;
        float.TryParse(finalDiscountPercentInput.text, out amountPercent);
        for (int i = 0; i < billItems.Count; i++)
        {
            billItems[i].DiscountPercent.text = amountPercent.ToString();
            billItems[i].UpdateDiscount();
        }
        finalDiscountPercentInput.text = string.Empty;
    }

    /// <summary>
    /// Builds a Product that exists only on this bill, with ProductNumber "-1" and its rates taken
    /// from the chosen GST option, and adds it as a row.
    /// </summary>
    public void AddCustomService()
    {
        GameObject obj = Instantiate(billItem);
        obj.transform.SetParent(BillContentHolder.transform, false);
        BillingItemUI item = obj.GetComponent<BillingItemUI>();
        Product customProduct = new Product();
        customProduct.Name = customServiceName.text;
        customProduct.Description = customDescriptionInput.text;
        customProduct.ExpiryDate = CustomeExpiryDate.text;
        customProduct.PurchasePrice = float.Parse(customePurchasePrice.text);
        customProduct.RetailSellPrice = float.Parse(customServicePricing.text);
        customProduct.HSNCode = HSNCodeInput.text;
        customProduct.ProductNumber = "-1";
        customProduct.purchaseGST = AddProduct.instance.gstDetails[CustomGSTRate.value].GST;
        customProduct.purchaseCess = AddProduct.instance.gstDetails[CustomGSTRate.value].CESS;
        customProduct.MRP = customProduct.RetailSellPrice;
        customProduct.gst = AddProduct.instance.gstDetails[CustomGSTRate.value].GST;
        customProduct.sgst = AddProduct.instance.gstDetails[CustomGSTRate.value].SGST;
        customProduct.cgst = AddProduct.instance.gstDetails[CustomGSTRate.value].CGST;
        customProduct.cess = AddProduct.instance.gstDetails[CustomGSTRate.value].CESS;

        item.productNumber = "-1";
        item.product = customProduct;
        // currentProductId is always -1 between frames, so this row gets index -1 and Update
        // totals it through the custom-service branch.
        item.index = currentProductId;
        item.billingManager = this;
        item.AddBillItem(customProduct);

        billItems.Add(item);
    }

    /// <summary>
    /// Adds one unit of a catalogue product and batch. The index must lie between 0 and Count-1, so
    /// with ten products an index of 10 is rejected. A row with the same index and batch has its
    /// quantity raised, so different batches stay separate rows.
    /// </summary>
    public void AddBillFromProductList( int currentProductId,string batchId)
    {
        if(currentProductId < 0)
        {
            ErrorHandler.LogError("Product data does not exists");
            return;
        }
        if(currentProductId > AddProduct.instance.products.Count-1)
        {
            ErrorHandler.LogError("Product is invalid");
            return;
        }
        bool found = false;
        int existingIndex = -1;
        for(int i = 0; i < billItems.Count; i++)
        {
            if(billItems[i].index == currentProductId && billItems[i].batchId == batchId)
            {
                found = true;
                existingIndex = i;
                break;
            }
        }
        if (!found)
        {
            GameObject obj = Instantiate(billItem);
            obj.transform.SetParent(BillContentHolder.transform, false);
            BillingItemUI item = obj.GetComponent<BillingItemUI>();
            item.batchId = batchId;
            item.index = currentProductId;
            item.billingManager = this;
            item.AddBillItem(AddProduct.instance.products[currentProductId]);
            billItems.Add(item);
        }
        else
        {
            if (existingIndex != -1)
            {
                float quantity = float.Parse(billItems[existingIndex].Quantity.text);
                billItems[existingIndex].Quantity.text = (quantity + 1).ToString();
            }
        }
        // Clearing the barcode input stops Update from also adding the product from leftover scan
        // text.
        barcodeInput.text = string.Empty;
        ErrorHandler.Log(AddProduct.instance.products[currentProductId].Name + " added successfully");
        currentProductId = -1;
    }
    /// <summary>
    /// Removes the minimized tab and the bill's own object.
    /// </summary>
    public void DiscardBill()
    {
        Destroy(MinimizedBillingUI);
        Destroy(currentBill);
    }
    /// <summary>
    /// Saves by bill type. Sales-side types go under /Sales/ and purchase-side types under
    /// /Purchase/. reduceStock is set for sales invoices and debit notes; doNothingWithStock for
    /// quotations, delivery challans and purchase orders; neither for credit notes and purchase
    /// bills. Only the four types that take payments send transactions.
    /// </summary>
    public void saveBill()
    {
        #region for all users
        // Clamps a previous snapshot's netDue below 0.99 to zero; every branch below then replaces
        // billSaveData with a fresh BillData.
        if(billSaveData.netDue < 0.99f)
        {
            billSaveData.netDue = 0;
        }
        //one time saving bill
        if (!oldBill)
        {
            if(billType == BillType.SalesInvoice)
            {
                #region sales invoice
                // Disabling the button stops a second click from posting the same bill again while
                // the request is in flight.
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequest request = new saveRequest();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                // Day, month and year digits are joined directly, without separators or padding.
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = true;
                request.doNothingWithStock = false;
                request.oldBill = oldBill;

                List<TransactionDetails> transactions = new List<TransactionDetails>();
                // The party and date on each payment are refreshed from the current fields,
                // because payments can be added before the customer is filled in.
                foreach (var transaction in transactionDetails)
                {
                    transaction.transcationDeteails.partyName = customerName.text;
                    transaction.transcationDeteails.partyPhone = customerMobileNumber.text;
                    transaction.transcationDeteails.Date = billSaveData.Date;
                    transactions.Add(transaction.transcationDeteails);
                }

                request.transactionDetails = transactions.ToArray();
                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);
                
                StartCoroutine(SaveBillAsync(data));
                #endregion
                #endregion
            }
            if (billType == BillType.Quotation)
            {
                saveBillButton.interactable = false;

                billSaveData = new BillData(this);

                saveRequest request = new saveRequest();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = true;
                request.oldBill = oldBill;
                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);
                
                StartCoroutine(SaveBillAsync(data));
            }
            if (billType == BillType.CreditNote)
            {
                #region new implemetation
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequest request = new saveRequest();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = false;
                request.oldBill = oldBill;

                List<TransactionDetails> transactions = new List<TransactionDetails>();
                foreach (var transaction in transactionDetails)
                {
                    transaction.transcationDeteails.partyName = customerName.text;
                    transaction.transcationDeteails.partyPhone = customerMobileNumber.text;
                    transaction.transcationDeteails.Date = billSaveData.Date;
                    transactions.Add(transaction.transcationDeteails);
                }

                request.transactionDetails = transactions.ToArray();
                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);
                
                StartCoroutine(SaveBillAsync(data));
                #endregion
                #endregion
            }


            if (billType == BillType.DeliveryChallan)
            {
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                saveRequest request = new saveRequest();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = true;
                request.oldBill = oldBill;
                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);
                StartCoroutine(SaveBillAsync(data));
            }

            if (billType == BillType.PurchaseBill)
            {
                #region new implementation

                
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequest request = new saveRequest();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = false;
                request.oldBill = oldBill;

                List<TransactionDetails> transactions = new List<TransactionDetails>();
                foreach (var transaction in transactionDetails)
                {
                    transaction.transcationDeteails.partyName = customerName.text;
                    transaction.transcationDeteails.partyPhone = customerMobileNumber.text;
                    transaction.transcationDeteails.Date = billSaveData.Date;
                    transactions.Add(transaction.transcationDeteails);
                }

                request.transactionDetails = transactions.ToArray();
                #region Editing purchase price
                // For catalogue rows, a changed purchase price becomes a weighted average with the
                // stock still held. If 10 units are held at 50 and 5 are bought at 80, the new
                // price is (400 + 500) / 15 = 60.
                foreach (var item in billSaveData.billItems)
                {
                    if (item.productNumber != "-1")
                    {
                        if (item.batchId == "0")
                        {
                            Product product = new Product();
                            foreach (var prod in AddProduct.instance.products)
                            {
                                if (prod.ProductNumber == item.productNumber)
                                {
                                    product = prod;
                                }
                            }



                            double currentPurchasePrice = item.price;
                            // When rates exclude tax, purchase GST and cess are added first; a
                            // price of 100 with 18% GST becomes 118.
                            if(!SettingsPage.instance.applicationSettings.ratePerItemIncludeTax)
                            {
                                currentPurchasePrice = item.price + ((item.price * (product.purchaseGST + product.purchaseCess)) / 100);
                            }


                            if (product.PurchasePrice == currentPurchasePrice)
                            {
                                item.finalPurchasePrice = currentPurchasePrice;
                            }
                            else
                            {
                                // Stock held is the available quantity minus the usage entries
                                // recorded against batch "0".
                                double availableQuantity = product.availablequantity;

                                if (product.usage != null && product.usage.Count > 0)
                                {
                                    foreach (var usage in product.usage)
                                    {
                                        if (usage.Value.batch == "0")
                                        {
                                            availableQuantity -= usage.Value.Quantity;
                                        }
                                    }
                                }

                                double currentPrice = availableQuantity * product.PurchasePrice;
                                double newPrice = currentPurchasePrice * item.Quantity;

                                // If bought and held quantities add up to zero, the double
                                // division gives NaN or Infinity.
                                item.finalPurchasePrice = (newPrice + currentPrice) / (item.Quantity + availableQuantity);
                                product.PurchasePrice = item.finalPurchasePrice;
                            }
                        }
                        else
                        {
                            Product product = new Product();
                            foreach (var prod in AddProduct.instance.products)
                            {
                                if (prod.ProductNumber == item.productNumber)
                                {
                                    product = prod;
                                }
                            }

                            double currentPurchasePrice = item.price;
                            if (!SettingsPage.instance.applicationSettings.ratePerItemIncludeTax)
                            {
                                currentPurchasePrice = item.price + ((item.price * (product.purchaseGST + product.purchaseCess)) / 100);
                            }


                            if (product.batches[item.batchId].purchasePrice == currentPurchasePrice)
                            {
                                item.finalPurchasePrice = item.price;
                            }
                            else
                            {
                                double availableQuantity = product.batches[item.batchId].Quantity;
                                if (product.usage != null && product.usage.Count > 0)
                                {
                                    foreach (var usage in product.usage)
                                    {
                                        if (usage.Value.batch == item.batchId)
                                        {
                                            availableQuantity -= usage.Value.Quantity;
                                        }
                                    }
                                }
                                double currentPrice = availableQuantity * product.batches[item.batchId].purchasePrice;
                                double newPrice = currentPurchasePrice * item.Quantity;
                                item.finalPurchasePrice = (newPrice + currentPrice) / (item.Quantity + availableQuantity);
                                // The batch entry is read, changed and stored back, which is what
                                // makes the change stick when the entry is a value type.
                                var batch = product.batches[item.batchId];
                                batch.purchasePrice = item.finalPurchasePrice;
                                product.batches[item.batchId] = batch;
                            }
                        }
                    }
                }
                #endregion
                string data = JsonConvert.SerializeObject(request);
                
                StartCoroutine(SaveBillAsync(data));
                #endregion
                #endregion
            }

            if (billType == BillType.DebitNote)
            {
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequest request = new saveRequest();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = true;
                request.doNothingWithStock = false;
                request.oldBill = oldBill;

                List<TransactionDetails> transactions = new List<TransactionDetails>();
                foreach (var transaction in transactionDetails)
                {
                    transaction.transcationDeteails.partyName = customerName.text;
                    transaction.transcationDeteails.partyPhone = customerMobileNumber.text;
                    transaction.transcationDeteails.Date = billSaveData.Date;
                    transactions.Add(transaction.transcationDeteails);
                }

                request.transactionDetails = transactions.ToArray();
                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);
                
                StartCoroutine(SaveBillAsync(data));
                #endregion
            }

            if (billType == BillType.PurchaseOrder)
            {
                saveBillButton.interactable = false;

                billSaveData = new BillData(this);

                #region New Implementation
                saveRequest request = new saveRequest();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = true;
                request.oldBill = oldBill;
                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);
                StartCoroutine(SaveBillAsync(data));
                #endregion
            }
        }

        //if old bill
        else
        {
            #region Sales invoice
            if (billType == BillType.SalesInvoice)
            {
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                // The new and old paths both use the current financial year. path uses the new
                // snapshot's id and oldPath the stored bill's id; they differ if a calendar change
                // made RefreshBillId issue a new id.
                saveRequestOldBill request = new saveRequestOldBill();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.oldPath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + respectiveOldBill.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                var datetime = ApplicationManager.instance.parseDate(respectiveOldBill.Date);
                // The old date key is built from the stored bill's date in the same unpadded
                // day-month-year form as the new one.
                request.oldDate = datetime.Day.ToString() + datetime.Month.ToString() + datetime.Year.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = true;
                request.doNothingWithStock = false;
                request.oldBillData = respectiveOldBill;
                request.oldBill = oldBill;

                List<TransactionDetails> transactions = new List<TransactionDetails>();
                foreach (var transaction in transactionDetails)
                {
                    transaction.transcationDeteails.partyName = customerName.text;
                    transaction.transcationDeteails.partyPhone = customerMobileNumber.text;
                    transaction.transcationDeteails.Date = billSaveData.Date;
                    transactions.Add(transaction.transcationDeteails);
                }

                request.transactionDetails = transactions.ToArray();
                request.oldTransactionDetails = OldTransactionDetails;
                string data = JsonConvert.SerializeObject(request);

                Debug.Log(data);

                StartCoroutine(SaveOldBillAsync(data));
                #endregion
            }

            if (billType == BillType.Quotation)
            {
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequestOldBill request = new saveRequestOldBill();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.oldPath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + respectiveOldBill.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                var datetime = ApplicationManager.instance.parseDate(respectiveOldBill.Date);
                request.oldDate = datetime.Day.ToString() + datetime.Month.ToString() + datetime.Year.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = true;
                request.oldBillData = respectiveOldBill;
                request.oldBill = oldBill;
                string data = JsonConvert.SerializeObject(request);

                Debug.Log(data);

                StartCoroutine(SaveOldBillAsync(data));
                #endregion
               
            }
            if (billType == BillType.CreditNote)
            {
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequestOldBill request = new saveRequestOldBill();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.oldPath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + respectiveOldBill.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                var datetime = ApplicationManager.instance.parseDate(respectiveOldBill.Date);
                request.oldDate = datetime.Day.ToString() + datetime.Month.ToString() + datetime.Year.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = false;
                request.oldBillData = respectiveOldBill;
                request.oldBill = oldBill;

                List<TransactionDetails> transactions = new List<TransactionDetails>();
                foreach (var transaction in transactionDetails)
                {
                    transaction.transcationDeteails.partyName = customerName.text;
                    transaction.transcationDeteails.partyPhone = customerMobileNumber.text;
                    transaction.transcationDeteails.Date = billSaveData.Date;
                    transactions.Add(transaction.transcationDeteails);
                }

                request.transactionDetails = transactions.ToArray();
                request.oldTransactionDetails = OldTransactionDetails;

                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);

                StartCoroutine(SaveOldBillAsync(data));
                #endregion
            }


            if (billType == BillType.DeliveryChallan)
            {
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequestOldBill request = new saveRequestOldBill();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.oldPath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Sales/" +
                    billSaveData.BillType + "/" + respectiveOldBill.billID;
                var datetime = ApplicationManager.instance.parseDate(respectiveOldBill.Date);
                request.oldDate = datetime.Day.ToString() + datetime.Month.ToString() + datetime.Year.ToString();
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = true;
                request.oldBillData = respectiveOldBill;
                request.oldBill = oldBill;
                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);

                StartCoroutine(SaveOldBillAsync(data));
                #endregion
                
            }

            if (billType == BillType.PurchaseBill)
            {

                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequestOldBill request = new saveRequestOldBill();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.oldPath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + respectiveOldBill.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                var datetime = ApplicationManager.instance.parseDate(respectiveOldBill.Date);
                request.oldDate = datetime.Day.ToString() + datetime.Month.ToString() + datetime.Year.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = false;
                request.oldBillData = respectiveOldBill;
                request.oldBill = oldBill;

                List<TransactionDetails> transactions = new List<TransactionDetails>();
                foreach (var transaction in transactionDetails)
                {
                    transaction.transcationDeteails.partyName = customerName.text;
                    transaction.transcationDeteails.partyPhone = customerMobileNumber.text;
                    transaction.transcationDeteails.Date = billSaveData.Date;
                    transactions.Add(transaction.transcationDeteails);
                }

                request.transactionDetails = transactions.ToArray();
                request.oldTransactionDetails = OldTransactionDetails;
                #region Editing purchase price
                // Same weighted average as for new purchase bills, except the entered price is
                // used as-is, without adding purchase GST and cess.
                foreach (var item in billSaveData.billItems)
                {
                    if (item.productNumber != "-1")
                    {
                        if (item.batchId == "0")
                        {
                            Product product = new Product();
                            foreach (var prod in AddProduct.instance.products)
                            {
                                if (prod.ProductNumber == item.productNumber)
                                {
                                    product = prod;
                                }
                            }
                            if (product.PurchasePrice == item.price)
                            {
                                item.finalPurchasePrice = item.price;
                            }
                            else
                            {
                                double availableQuantity = product.availablequantity;

                                if (product.usage != null && product.usage.Count > 0)
                                {
                                    foreach (var usage in product.usage)
                                    {
                                        if (usage.Value.batch == "0")
                                        {
                                            availableQuantity -= usage.Value.Quantity;
                                        }
                                    }
                                }

                                double currentPrice = availableQuantity * product.PurchasePrice;
                                double newPrice = item.price * item.Quantity;

                                item.finalPurchasePrice = (newPrice + currentPrice) / (item.Quantity + availableQuantity);
                                product.PurchasePrice = item.finalPurchasePrice;
                            }
                        }
                        else
                        {
                            Product product = new Product();
                            foreach (var prod in AddProduct.instance.products)
                            {
                                if (prod.ProductNumber == item.productNumber)
                                {
                                    product = prod;
                                }
                            }
                            if (product.batches[item.batchId].purchasePrice == item.price)
                            {
                                item.finalPurchasePrice = item.price;
                            }
                            else
                            {
                                double availableQuantity = product.batches[item.batchId].Quantity;
                                if (product.usage != null && product.usage.Count > 0)
                                {
                                    foreach (var usage in product.usage)
                                    {
                                        if (usage.Value.batch == item.batchId)
                                        {
                                            availableQuantity -= usage.Value.Quantity;
                                        }
                                    }
                                }
                                double currentPrice = availableQuantity * product.batches[item.batchId].purchasePrice;
                                double newPrice = item.price * item.Quantity;
                                item.finalPurchasePrice = (newPrice + currentPrice) / (item.Quantity + availableQuantity);
                                var batch = product.batches[item.batchId];
                                batch.purchasePrice = item.finalPurchasePrice;
                                product.batches[item.batchId] = batch;
                            }
                        }
                    }
                }
                #endregion
                string data = JsonConvert.SerializeObject(request);

                StartCoroutine(SaveOldBillAsync(data));
                #endregion
            }

            if (billType == BillType.DebitNote)
            {
                saveBillButton.interactable = false;
                billSaveData = new BillData(this);

                #region New Implementation
                saveRequestOldBill request = new saveRequestOldBill();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.oldPath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + respectiveOldBill.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                var datetime = ApplicationManager.instance.parseDate(respectiveOldBill.Date);
                request.oldDate = datetime.Day.ToString() + datetime.Month.ToString() + datetime.Year.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = true;
                request.doNothingWithStock = false;
                request.oldBillData = respectiveOldBill;
                request.oldBill = oldBill;

                List<TransactionDetails> transactions = new List<TransactionDetails>();
                foreach (var transaction in transactionDetails)
                {
                    transaction.transcationDeteails.partyName = customerName.text;
                    transaction.transcationDeteails.partyPhone = customerMobileNumber.text;
                    transaction.transcationDeteails.Date = billSaveData.Date;
                    transactions.Add(transaction.transcationDeteails);
                }

                request.transactionDetails = transactions.ToArray();
                request.oldTransactionDetails = OldTransactionDetails;
                string data = JsonConvert.SerializeObject(request);
                Debug.Log(data);

                StartCoroutine(SaveOldBillAsync(data));
                #endregion
            }

            if (billType == BillType.PurchaseOrder)
            {

                saveBillButton.interactable = false;

                billSaveData = new BillData(this);

                #region New Implementation
                saveRequestOldBill request = new saveRequestOldBill();
                request.BillData = billSaveData;
                request.path = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + billSaveData.billID;
                request.oldPath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
                    ApplicationManager.instance.financialYear +
                    "/Purchase/" +
                    billSaveData.BillType + "/" + respectiveOldBill.billID;
                request.date = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
                var datetime = ApplicationManager.instance.parseDate(respectiveOldBill.Date);
                request.oldDate = datetime.Day.ToString() + datetime.Month.ToString() + datetime.Year.ToString();
                request.userPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
                request.reduceStock = false;
                request.doNothingWithStock = true;
                request.oldBillData = respectiveOldBill;
                request.oldBill = oldBill;
                string data = JsonConvert.SerializeObject(request);

                Debug.Log(data);

                StartCoroutine(SaveOldBillAsync(data));
                #endregion
            }
        }
        #endregion

    }

    /// <summary>
    /// Builds one payment from PaidAmount and posts it at once through BankingPage, negating the
    /// amount when received is false. The remark and bill id come from billSaveData, so it refers
    /// to the last snapshot saveBill built.
    /// </summary>
    public void SaveTranscation(bool received)
    {
        TransactionDetails transaction = new TransactionDetails();
        transaction.TransactionID = ApplicationManager.instance.GetCurrentTimeStamp() + "Transaction";
        if (received)
        {
            transaction.amount = float.Parse(PaidAmount.text);
        }
        else
        {
            transaction.amount = -1 * float.Parse(PaidAmount.text);
        }
        transaction.Date = billingDateShow.text;
        transaction.Time = billingTime;
        transaction.partyPhone = customerMobileNumber.text;
        transaction.partyName = customerName.text;
        transaction.source = paymentSourceDropdown.value;
        transaction.remarks = billSaveData.BillType + ": " + billSaveData.billID;
        if (PaymentType.options[PaymentType.value].text != "Cash")
        {

            transaction.bankAccountId = BankingPage.instance.accounts[PaymentType.value].AccountDetails.accountID;
        }
        else
        {
            transaction.bankAccountId = "Cash";
        }
        transaction.billId = billSaveData.billID;
        string transactionpath = DatabaseManager.instance.UserId +
            "/SoftwareDetails/Accounting/Transactions/" + transaction.TransactionID;
        string accountPath = DatabaseManager.instance.UserId + "/SoftwareDetails";
        CustomerPersonalDetails personalDetails = new CustomerPersonalDetails();
        String dayMonthYear = billingDay.ToString() + billingMonth.ToString() + billingYear.ToString();
        StartCoroutine(BankingPage.instance.SaveTransactionAsync(transaction, transactionpath,
                                        dayMonthYear, accountPath, transaction.bankAccountId));
    }

    /// <summary>
    /// Reply body of the save functions; SaveBillAsync stores message as the new bill's invoice
    /// number.
    /// </summary>
    public class countData
    {
        public string message;
    }

    /// <summary>
    /// Serialized by Newtonsoft.Json with the field names as JSON keys, so renaming a field changes
    /// what the server receives.
    /// </summary>
    public class saveRequest
    {
        public BillData BillData;
        public string path;
        public string date;
        public string userPath;
        public bool reduceStock;
        public bool doNothingWithStock;
        public bool oldBill;
        public TransactionDetails[] transactionDetails;
    }

    /// <summary>
    /// Like saveRequest but also carries the stored bill, its path, date and transactions; oldBill
    /// starts true.
    /// </summary>
    public class saveRequestOldBill
    {
        public BillData BillData;
        public BillData oldBillData;
        public string path;
        public string oldPath;
        public string oldDate;
        public string date;
        public string userPath;
        public bool reduceStock;
        public bool doNothingWithStock;
        public TransactionDetails[] transactionDetails;
        public TransactionDetails[] oldTransactionDetails;
        public bool oldBill = true;
    }

    /// <summary>
    /// Stored bills keep the member name as text and Enum.Parse reads it back, so renaming a member
    /// breaks loading of existing records.
    /// </summary>
    public enum BillType
    {
        SalesInvoice = 0,
        CreditNote = 1,
        Quotation = 2,
        DeliveryChallan = 3,
        PurchaseBill = 4,
        PurchaseOrder = 5,
        DebitNote = 6
    }

    public struct countResponse
    {
        public string count;
    }

    /// <summary>
    /// Posts the request JSON to the save function. On success it sets the invoice number from the
    /// reply, opens the saved bill, updates the customer cache and product usage, optionally sends
    /// the bill, refreshes the tab bar and destroys this bill. On failure it only logs, leaving the
    /// bill open.
    /// </summary>
    public IEnumerator SaveBillAsync(string jsonData)
    {
        using (UnityWebRequest request = new UnityWebRequest(UrlManagement.instance.saveBillFunction, "POST"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");


            yield return request.SendWebRequest();


            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Bill Saved");
                countData response = JsonUtility.FromJson<countData>(request.downloadHandler.text);
                billSaveData.invoiceNumber = response.message;
                OldInvoicePage.instance.OpenBill(billSaveData);
                // Any exception while updating the caches is swallowed, so sending, the tab bar
                // refresh and the discard still run.
                try
                {
                    if (billSaveData.customerDetails.phoneNumber != string.Empty)
                    {
                        if (CustomerListManager.instance.customerList.ContainsKey(billSaveData.customerDetails.phoneNumber))
                        {
                            CustomerListManager.instance.customerList[billSaveData.customerDetails.phoneNumber] = billSaveData.customerDetails.Name;
                        }
                        else
                        {
                            CustomerListManager.instance.customerList.Add(billSaveData.customerDetails.phoneNumber, billSaveData.customerDetails.Name);
                        }
                    }


                    // Purchase bills and credit notes record negative usage, and sales invoices
                    // and debit notes positive usage, keyed "billID_batchId". Dictionary.Add
                    // throws on an existing key, and the outer catch then skips the remaining
                    // items.
                    if (billType == BillType.PurchaseBill || billType == BillType.CreditNote)
                    {
                        foreach (var item in billSaveData.billItems)
                        {

                            if (item.productNumber != "-1")
                            {
                                AddProduct.ProductUsage Usage = new AddProduct.ProductUsage();
                                Usage.Quantity = float.Parse((item.ActualQuantityUsed * -1).ToString());
                                Usage.batch = item.batchId;
                                Usage.id = billSaveData.billID;
                                Usage.usageType = billSaveData.BillType;
                                Usage.GodownId = billSaveData.GodownId;
                                foreach (var product in AddProduct.instance.products)
                                {
                                    if (product.ProductNumber == item.productNumber)
                                    {
                                        product.usage.Add(billSaveData.billID + "_" + item.batchId, Usage);
                                    }
                                }
                            }

                        }
                    }
                    if(billType == BillType.SalesInvoice || billType == BillType.DebitNote)
                    {
                        foreach (var item in billSaveData.billItems)
                        {

                            if (item.productNumber != "-1")
                            {
                                AddProduct.ProductUsage Usage = new AddProduct.ProductUsage();
                                Usage.Quantity = float.Parse((item.ActualQuantityUsed).ToString());
                                Usage.batch = item.batchId;
                                Usage.id = billSaveData.billID;
                                Usage.usageType = billSaveData.BillType;
                                Usage.GodownId = billSaveData.GodownId;
                                foreach (var product in AddProduct.instance.products)
                                {
                                    if (product.ProductNumber == item.productNumber)
                                    {
                                        product.usage.Add(billSaveData.billID + "_" + item.batchId, Usage);
                                    }
                                }
                            }

                        }
                    }
                   
                }
                catch
                {

                }
                if (sendOnWhatsapp)
                {
                    WhatsappWebAPI.instance.SendBillsOnWhatsApp(billSaveData);
                }

                

                try
                {
                    // Failure to reach the tab bar is ignored so the bill is still discarded.
                    MinimizedBillingUI.transform.GetComponent<MinimizedBill>().billingTabBar.AddBill();
                }catch { }
                DiscardBill();

            }
            else
            {
                Debug.LogError("Failed to save bill :" + request.downloadHandler.text);                
            }
        }
    }

    /// <summary>
    /// Same flow as SaveBillAsync for edited bills. The reply is parsed but the invoice number is
    /// left as stored, and usage entries are assigned by key, so a re-saved bill replaces its
    /// earlier entries instead of throwing.
    /// </summary>
    public IEnumerator SaveOldBillAsync(string jsonData)
    {
        using (UnityWebRequest request = new UnityWebRequest(UrlManagement.instance.saveOldBillFunction, "POST"))
        {
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            if(request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Bill Saved");
                countData response = JsonUtility.FromJson<countData>(request.downloadHandler.text);

                OldInvoicePage.instance.OpenBill(billSaveData);
                try
                {
                    if (billSaveData.customerDetails.phoneNumber != string.Empty)
                    {
                        if (CustomerListManager.instance.customerList.ContainsKey(billSaveData.customerDetails.phoneNumber))
                        {
                            CustomerListManager.instance.customerList[billSaveData.customerDetails.phoneNumber] = billSaveData.customerDetails.Name;
                        }
                        else
                        {
                            CustomerListManager.instance.customerList.Add(billSaveData.customerDetails.phoneNumber, billSaveData.customerDetails.Name);
                        }
                    }


                    if(billType == BillType.PurchaseBill || billType == BillType.CreditNote)
                    {
                        foreach (var item in billSaveData.billItems)
                        {

                            if (item.productNumber != "-1")
                            {
                                AddProduct.ProductUsage Usage = new AddProduct.ProductUsage();
                                Usage.Quantity = float.Parse((item.ActualQuantityUsed * -1).ToString());
                                Usage.batch = item.batchId;
                                Usage.id = billSaveData.billID;
                                Usage.usageType = billSaveData.BillType;

                                foreach (var product in AddProduct.instance.products)
                                {
                                    if (product.ProductNumber == item.productNumber)
                                    {
                                        product.usage[billSaveData.billID + "_" + item.batchId] = Usage;
                                    }
                                }
                            }

                        }
                    }
                    if(billType == BillType.SalesInvoice || billType == BillType.DebitNote)
                    {
                        foreach (var item in billSaveData.billItems)
                        {

                            if (item.productNumber != "-1")
                            {
                                AddProduct.ProductUsage Usage = new AddProduct.ProductUsage();
                                Usage.Quantity = float.Parse((item.ActualQuantityUsed).ToString());
                                Usage.batch = item.batchId;
                                Usage.id = billSaveData.billID;
                                Usage.usageType = billSaveData.BillType;

                                foreach (var product in AddProduct.instance.products)
                                {
                                    if (product.ProductNumber == item.productNumber)
                                    {
                                        product.usage[billSaveData.billID + "_" + item.batchId] = Usage;
                                    }
                                }
                            }

                        }
                    }
                  
                }
                catch
                {

                }
                if (sendOnWhatsapp)
                {
                    WhatsappWebAPI.instance.SendBillsOnWhatsApp(billSaveData);
                }

                

                try
                {
                    MinimizedBillingUI.transform.GetComponent<MinimizedBill>().billingTabBar.AddBill();
                }
                catch { }
                DiscardBill();
            }
            else
            {
                
                Debug.LogError("Failed to save bill :" + request.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Looks up customer data only once the number has at least three characters.
    /// </summary>
    public void OnEndEdit()
    {
        if (customerMobileNumber.text.Length >= 3)
        {
            StartCoroutine(WaitforPersonalData());
        }
    }

    /// <summary>
    /// Looks up the typed original bill id to find its invoice number.
    /// </summary>
    public void OnInvoiceNumberChanged()
    {
        string billId = OriginalInvoiceNumber.text;
        StartCoroutine(OriginalInvoiceNumberAsync(billId));
        
    }

    /// <summary>
    /// Record handed to SaveLoadSystem when a datewise write fails because the host cannot be
    /// resolved.
    /// </summary>
    [Serializable]
    public class Datewise
    {
        public string billid;
        public string billdate;
    }

    /// <summary>
    /// Serializable pair of a customer phone number and a bill id.
    /// </summary>
    [Serializable]
    public class CustomerBill
    {
        public string phonenumber;
        public string billid;
    }

    /// <summary>
    /// Record handed to SaveLoadSystem by SendProductIndormation when the host cannot be resolved.
    /// </summary>
    [Serializable]
    public class UsageBill
    {
        public string billid;
        public string usage;
        public string productid;
    }

    /// <summary>
    /// Prints a snapshot whose customer details are overwritten with the current inputs;
    /// billSaveData is left unchanged.
    /// </summary>
    public void printBill()
    {
        BillData data = new BillData(this);
        CustomerPersonalDetails details = data.customerDetails;
        details.Name = customerName.text;
        details.Pannumber = PANNumber.text;
        details.phoneNumber = customerMobileNumber.text;
        details.Gstin = CustomerGSTIN.text;

        PrintingManager.instance.PrintBill(data, details);
    }

    /// <summary>
    /// Sets sendOnWhatsapp and saves, so the sending happens in the save coroutine after a
    /// successful response.
    /// </summary>
    public void SendBillOverWhatsapp()
    {
        BillData data = new BillData(this);
        if (data != billSaveData)
        {
            sendOnWhatsapp = true;
            saveBill();
        }

        CustomerPersonalDetails details = new CustomerPersonalDetails();
        details.Name = customerName.text;
        details.Pannumber = PANNumber.text;
        details.phoneNumber = customerMobileNumber.text;
        details.Gstin = CustomerGSTIN.text;



    }

   /// <summary>
   /// Credit notes search the stored sales invoices and debit notes the stored purchase bills; for
   /// other types the folder part stays empty.
   /// </summary>
   public IEnumerator OriginalInvoiceNumberAsync(string billId)
    {
        string url;

        string billType = "";
        if(this.billType == BillType.CreditNote)
        {
            billType = "/Sales/SalesInvoice/";
        }
        if(this.billType == BillType.DebitNote)
        {
            billType = "/Purchase/PurchaseBill/";
        }

        string financialYear = "";
        // If the id yields no financial year, an error is logged and the request still goes out
        // with an empty year in the path.
        try
        {
            financialYear = ApplicationManager.instance.getFinancialYearFromTimeStamp(billId);
        }
        catch { 
            ErrorHandler.LogError("Bill id is invalid"); }
        url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" +
            financialYear+ billType + billId + ".json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                string data = request.downloadHandler.text;
                Debug.Log(data);
                // A body of "null" means no record exists at that id, so originalInvoiceNumber
                // keeps its value and an error is shown.
                if (data != null && data != string.Empty && data != "null")
                {
                    BillData billData = JsonConvert.DeserializeObject<BillData>(data);
                    originalInvoiceNumber = billData.invoiceNumber;
                }
                else
                {
                    ErrorHandler.LogError("Bill id does not exists");
                }
            }
            else
            {
                ErrorHandler.LogError("Check internet connection");
            }
        }
    }

   /// <summary>
   /// Fetches the customer record by mobile number and fills the customer fields, ledger balance,
   /// old-bill list, state and additional fields. A body of "null" is treated as a new customer,
   /// keeping the typed name.
   /// </summary>
   private IEnumerator WaitforPersonalData()
    {
        string customerUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + customerMobileNumber.text + ".json";

        PhoneNumberData customerDetails = new PhoneNumberData();

        using (UnityWebRequest request = UnityWebRequest.Get(customerUrl))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                
                string jsondata = request.downloadHandler.text;
                if (jsondata != null && jsondata != "null")
                {
                    customerDetails = JsonConvert.DeserializeObject<PhoneNumberData>(jsondata);
                }
                else
                {
                    // A new customer: nothing to fill in yet
                    customerDetails.PersonalDetails = new CustomerPersonalDetails { Name = customerName.text };
                    customerDetails.Bills = new Dictionary<string, string>();
                }
            }
        }

        customerName.text = customerDetails.PersonalDetails.Name;
        CustomerGSTIN.text = customerDetails.PersonalDetails.Gstin;
        PANNumber.text = customerDetails.PersonalDetails.Pannumber;
        billingAddressInput.text = customerDetails.PersonalDetails.address.BillingAddressLine1;
        BillingPincodeInput.text = customerDetails.PersonalDetails.address.pincodeBilling;
        BillingCityInput.text = customerDetails.PersonalDetails.address.BillingCity;
        ShippingSameAsBillingToggle.isOn = customerDetails.PersonalDetails.address.ShippingSameAsBilling;
        shippingAddressInput.text = customerDetails.PersonalDetails.address.ShippingAddressLine1;
        shippingPincodeInput.text = customerDetails.PersonalDetails.address.PincodeShipping;
        shippingCityInput.text = customerDetails.PersonalDetails.address.ShippingCity;
        shippingNameInput.text = customerDetails.PersonalDetails.address.shippingName;
        shippingPhoneInput.text = customerDetails.PersonalDetails.address.shippingPhone;

        // Assigned before the old bill's transactions are reloaded at the end, because
        // LoadAllTranasactions adjusts this value rather than setting it.
        customerLedgerAmount = customerDetails.PersonalDetails.LedgerAmount;

        
        if(OldBillFinderPanel != null)
        {
            for(int i = 0; i < oldBillsHolder.childCount;i++)
            {
                Destroy(oldBillsHolder.GetChild(i).gameObject);
            }
            
            // Each listed bill goes to the top, so the last entry enumerated appears first.
            foreach(var bill in customerDetails.Bills)
            {
                GameObject obj = Instantiate(oldBillElement);
                obj.transform.SetParent(oldBillsHolder,false);
                obj.transform.SetSiblingIndex(0);
                obj.GetComponent<BillElementBillingPage>().billId = bill.Key;
                obj.GetComponent<BillElementBillingPage>().billType = bill.Value;
                obj.GetComponent<BillElementBillingPage>().billManager = this;
            }
        }
        if(customerLedgerAmount > 0)
        {
            advanceAmountShow.text = "Cr " + ApplicationManager.instance.FormatCurrencyWithCommas(customerLedgerAmount);
        }
        else
        {
            advanceAmountShow.text = "Dr " + ApplicationManager.instance.FormatCurrencyWithCommas(customerLedgerAmount);
        }
        // Exact text match against the stored state, unlike the substring match Start uses for the
        // place of supply; the first match wins.
        for(int i = 0; i < BillingStateDropdown.options.Count; i++)
        {
            if (BillingStateDropdown.options[i].text == customerDetails.PersonalDetails.address.StateBilling)
            {
                BillingStateDropdown.value = i;
                shippingStateDropdown.value = i;
                BillingStateDropdown.RefreshShownValue();
                shippingStateDropdown.RefreshShownValue();
                break;
            }
        }
        



        #region Additional Fields
        // Fills each configured info row whose label exists among the customer's stored additional
        // fields; other rows keep their text.
        if (addtioanlCustomerInfoList != null && addtioanlCustomerInfoList.Count > 0)
        {

            foreach (var field in addtioanlCustomerInfoList)
            {
                if (customerDetails.PersonalDetails.CustomerAdditionalFields.ContainsKey(field.Key))
                {
                    field.Value.transform.GetComponentInChildren<TMP_InputField>().text = customerDetails.PersonalDetails.CustomerAdditionalFields[field.Key];
                }
            }
        }
        #endregion

        #region freeing up memory
        // Resets the shared PersonalDataRead flag after the customer data has been applied.
        DatabaseManager.instance.PersonalDataRead = false;
        
        Canvas.ForceUpdateCanvases();
        #endregion

        // Runs last so the ledger adjustment builds on the balance just loaded.
        if (oldBill)
        {
            StartCoroutine(LoadAllTranasactions(respectiveOldBill.transactionIds.Values.ToArray()));
        }
    }

    #region bill functions
    /// <summary>
    /// Writes a JSON string value to the given database path with PUT. When the host cannot be
    /// resolved the usage is kept locally; on success oldBill is set, so later saves take the
    /// old-bill branch.
    /// </summary>
    IEnumerator SendProductIndormation(string path, string value, string productnumber,string localbillid)
    {
        string url = DatabaseManager.instance.databaseUrl + path;
        string jsonData = "\"" + value + "\"";

        UnityWebRequest request = UnityWebRequest.Put(url, jsonData);
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            if (request.error == "Cannot resolve destination host")
            {
                SaveLoadSystem.SaveUsageBill(new UsageBill { billid = localbillid, productid = productnumber, usage = value });
            }

            Debug.LogError(request.error);
           AddProduct.instance.products[int.Parse(productnumber)].Usage.Add(localbillid,value);
        }
        else
        {

            Debug.Log("Data stored successfully: " + request.downloadHandler.text);
            oldBill = true;
        }
    }
    #endregion

    #region tax calculation

    /// <summary>
    /// Tax part of a tax-inclusive price: price × 100 / (100 + total rate) × rate / 100. For 118
    /// with 18% total and 9% asked, that is 100 × 0.09 = 9.
    /// </summary>
    public float GetAmountFromTaxPercentage(float totalTax, float currentTaxValue, float retailsPriceInclTax, bool includingTaxes)
    {
        return ((retailsPriceInclTax * 100) / (100 + totalTax)) * (currentTaxValue / 100);
    }
    #endregion

    #region DateWise bill Functions
    /// <summary>
    /// Writes the bill id as a JSON string under the credit note datewise path for the given date.
    /// When the host cannot be resolved the entry is kept locally, and a non-null billManager also
    /// gets an on-screen error.
    /// </summary>
    public IEnumerator postDateWiseCreditNotes(string billId,string date,BillingManager billManager)
    {
        string path = DatabaseManager.instance.UserId + "/SoftwareDetails/DatewiseBills/Sales/CreditNote/" +
            date + "/" + billId + ".json";

        string url = DatabaseManager.instance.databaseUrl + path;
        string jsondata = "\"" + billId + "\"";
        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {

                Debug.LogError("Failed to write data to Firebase: " + www.error);
                if (www.error == "Cannot resolve destination host")
                {
                    SaveLoadSystem.SaveDateWiseBills(new Datewise { billdate = date, billid = billId });
                }

                if (billManager != null)
                {
                    ErrorHandler.LogError("Failed to save bill");
                }
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                if (billManager != null)
                {
                    Debug.Log("Bill saved succesfully");
                }

                Debug.Log(jsondata);
            }
        }
    }
    /// <summary>
    /// Same as postDateWiseCreditNotes but under the quotation path, and a success shows a message
    /// when billManager is given.
    /// </summary>
    public IEnumerator postDateWiseQuotation(string billId, string date, BillingManager billManager)
    {
        string path = DatabaseManager.instance.UserId + "/SoftwareDetails/DatewiseBills/Sales/Quotation/" +
            date + "/" + billId + ".json";

        string url = DatabaseManager.instance.databaseUrl + path;
        string jsondata = "\"" + billId + "\"";
        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {

                Debug.LogError("Failed to write data to Firebase: " + www.error);
                if (www.error == "Cannot resolve destination host")
                {
                    SaveLoadSystem.SaveDateWiseBills(new Datewise { billdate = date, billid = billId });
                }

                if (billManager != null)
                {
                    ErrorHandler.LogError("Failed to save bill");
                }
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                if (billManager != null)
                {
                    ErrorHandler.Log("Bill saved successfully");
                }

                Debug.Log(jsondata);
            }
        }
    }
    #endregion
    #endregion
    /// <summary>
    /// Shows the calendar set to the current bill date, places its UI at the given transform's
    /// position and opens it.
    /// </summary>
    public void OpenCalender(RectTransform position)
    {
        calender.gameObject.SetActive(true);
        calender.date = billingDay;
        calender.month = billingMonth;
        calender.year = billingYear;
        RectTransform calenderTransform = (RectTransform)calender.CalenderUI;
        calenderTransform.anchoredPosition = position.position;
        calender.OpenCalender();
    }
}
