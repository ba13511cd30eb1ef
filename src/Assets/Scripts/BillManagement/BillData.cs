/*
 * Captures one bill as a serializable record. It can be built in three ways: from the live billing
 * screen, as an empty shell, or from a Tally voucher. The billing-screen constructor copies
 * totals, taxes, the UI inputs, the line items, the address, the transaction IDs and the chosen
 * godown out of a BillingManager. The Tally constructor maps voucher fields through
 * parseTallyDate, parseTallyVoucherType and GenerateRandomString, and adds up the item totals into
 * TotalAmount. Both non-empty constructors read SettingsPage.instance, so that singleton must
 * exist before either is called.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[System.Serializable]
public class BillData
{
    /// <summary>
    /// Copied from the application setting at construction, so the bill keeps the tax-inclusive
    /// rate mode that was in force when it was built.
    /// </summary>
    public bool RatePerItemIncludeTax = false;
    /// <summary>
    /// Stays "Default" unless godowns are enabled and the selected dropdown text matches a godown
    /// name.
    /// </summary>
    public string GodownId = "Default";
    public GodownData godownData;
    public bool ReverseChargeApplied = false;
    public string billID;
    public string customerID;
    public GenerateEwayBill.Ewaybill Ewaybill;
    public GenerateEinvoicing.Einvoice Einvoice;

    /// <summary>
    /// The billing-screen constructor resets this to "1". Only an edited old bill takes over its
    /// previous number.
    /// </summary>
    public string invoiceNumber = "1";
    public int paymentType;
    public double TotalAmount;
    public double CGST;
    public double SGST;
    public double IGST;
    public double CESS;
    public double TotalDiscount;
    public string Date;
    public double netRevenue;
    public double spending;
    public string BillTime;
    /// <summary>
    /// Positive for SalesInvoice and DebitNote, and negated for CreditNote and PurchaseBill. Any
    /// other bill type leaves it at 0.
    /// </summary>
    public double netDue;
    public string BillType;
    public string TermsOfInvoice = " ";
    public BillingManager.AdditionalFields[] additionalFields;
    /// <summary>
    /// Both the key and the value are the transaction ID, so the dictionary works as a set of IDs.
    /// </summary>
    public Dictionary<string, string> transactionIds = new Dictionary<string, string>();
    public BillItemData[] billItems;
    public CustomerPersonalDetails customerDetails;
    public string originalInvoiceNumber;
    /// <summary>
    /// These defaults stay unless the bill is a SalesInvoice with a nonzero netDue. In that case
    /// the values come from int.ToString with no padding, so April is stored as "4" rather than
    /// "04".
    /// </summary>
    public string dueDay = "29";
    public string dueMonth = "04";
    public string dueYear = "2025";
    public string GuarantorName;
    public string GuarantorPhone;
    
    //Tally
    public string TallyDate;

    public BillData(BillingManager billManager)
    {
        RatePerItemIncludeTax = SettingsPage.instance.applicationSettings.ratePerItemIncludeTax;
        // The reverse-charge toggle may be absent. In that case ReverseChargeApplied keeps its
        // false initializer.
        if (billManager.ApplyReverseChargeToggle != null)
        {
            ReverseChargeApplied = billManager.ApplyReverseChargeToggle.isOn;
        }
        billID = billManager.billId;
        customerID = billManager.customerMobileNumber.text;
        paymentType = billManager.PaymentType.value;
        TotalAmount = billManager.grandTotal;
        CGST = billManager.CGST;
        SGST = billManager.SGST;
        IGST = billManager.IGST;
        CESS = billManager.CESS;
        TotalDiscount = billManager.totalDiscount;
        Date = billManager.billingDate;
        // The array is sized here but filled only in the loop below, after the totals are copied.
        billItems = new BillItemData[billManager.billItems.Count];
        netRevenue = billManager.netRevenue;
        spending = billManager.totalSpendings;
        BillTime = billManager.billingTime;
        // The sign of netDue follows the direction of the document. For example, AmountDue 500 on
        // a CreditNote is stored as -500, and on a SalesInvoice as 500.
        if(billManager.billType == BillingManager.BillType.SalesInvoice || billManager.billType == BillingManager.BillType.DebitNote)
        {
            netDue = billManager.AmountDue;
        }
        if ((billManager.billType == BillingManager.BillType.CreditNote) || (billManager.billType == BillingManager.BillType.PurchaseBill))
        {
            netDue = -billManager.AmountDue;
        }
        BillType = billManager.billType.ToString();
        for (int i = 0; i < billItems.Length; i++)
        {
            billItems[i] = new BillItemData(billManager.billItems[i]);
        }
        customerDetails = new CustomerPersonalDetails();
        customerDetails.phoneNumber = billManager.customerMobileNumber.text;
        customerDetails.Name = billManager.customerName.text;
        customerDetails.Pannumber = billManager.PANNumber.text;
        customerDetails.Gstin = billManager.CustomerGSTIN.text.ToUpper();
        customerDetails.LedgerAmount = billManager.remainingLedgerAmount;
        BillingManager.CustomerAddress customerAddress = new BillingManager.CustomerAddress();
        customerAddress.BillingAddressLine1 = billManager.billingAddressInput.text;
        customerAddress.pincodeBilling = billManager.BillingPincodeInput.text;
        // Stores the visible option text of the selected state, not its index.
        customerAddress.StateBilling = billManager.BillingStateDropdown.options[billManager.BillingStateDropdown.value].text;
		if(billManager.BillingCityInput != null)
        {
            customerAddress.BillingCity = billManager.BillingCityInput.text;
        }
        customerAddress.ShippingSameAsBilling = billManager.ShippingSameAsBillingToggle.isOn;
        customerAddress.ShippingAddressLine1 = billManager.shippingAddressInput.text;
        customerAddress.PincodeShipping = billManager.shippingPincodeInput.text;
        customerAddress.StateShipping = billManager.shippingStateDropdown.options[billManager.shippingStateDropdown.value].text;
        if (billManager.shippingCityInput != null)
        {
            customerAddress.ShippingCity = billManager.shippingCityInput.text;
        }
        if(billManager.shippingNameInput != null)
        {
            customerAddress.shippingName = billManager.shippingNameInput.text;
        }
        if (billManager.shippingPhoneInput != null)
        {
            customerAddress.shippingPhone = billManager.shippingPhoneInput.text;
        }
        customerDetails.address = customerAddress;

        // Reset explicitly so that every new bill starts at "1" before the old-bill check below.
        invoiceNumber = "1";
        if (billManager.oldBill)
        {
            invoiceNumber = billManager.respectiveOldBill.invoiceNumber;
        }
        // ToArray copies the list into a new array, so items added to the manager's list later do
        // not show up in this bill.
        additionalFields = billManager.additionalFields.ToArray();
        TermsOfInvoice = billManager.termsOfInvoiceInput.text;
        foreach (TransactionDetailsBilling transcationDetail in billManager.transactionDetails)
        {
            // Dictionary.Add throws ArgumentException if two transaction details carry the same
            // TransactionID.
            transactionIds.Add(transcationDetail.transcationDeteails.TransactionID, transcationDetail.transcationDeteails.TransactionID);
        }
        originalInvoiceNumber = billManager.originalInvoiceNumber;
        // The due date is read from the picker only for a SalesInvoice that still has an amount
        // due. Otherwise the field initializers remain.
        if(netDue != 0 && billManager.billType == BillingManager.BillType.SalesInvoice)
        {
            dueDay = billManager.DueDateInput.day.ToString();
            dueMonth = billManager.DueDateInput.month.ToString();
            dueYear = billManager.DueDateInput.year.ToString();
        }
        if(billManager.GuarantorNameInput != null)
        {
            GuarantorName = billManager.GuarantorNameInput.text;
        }
		if(billManager.GuarantorPhoneInput != null)
        {
            GuarantorPhone = billManager.GuarantorPhoneInput.text;
        }
        if(billManager.addtioanlCustomerInfoList.Count != 0)
        {
            foreach(KeyValuePair<string, GameObject> item in billManager.addtioanlCustomerInfoList)
            {
                // Reads the first TMP_InputField found under each entry's GameObject.
                string value = item.Value.transform.GetComponentInChildren<TMP_InputField>().text;
                // Blank inputs are skipped, so only filled-in extra customer fields are saved.
                if(value != string.Empty)
                {
                    customerDetails.CustomerAdditionalFields.Add(item.Key, value);
                }
            }
        }

        // The godown is matched by its display name, and the first match ends the search. If
        // nothing matches, GodownId stays "Default" and godownData stays null.
        if(SettingsPage.instance.applicationSettings.enableGodowns && billManager.GodownSelectionDropdown != null)
        {
                foreach (KeyValuePair<string, GodownData> godwn in GodownManager.instance.Godowns)
                {
                    if (godwn.Value.GodownName == billManager.GodownSelectionDropdown.options[billManager.GodownSelectionDropdown.value].text)
                    {
                        GodownId = godwn.Key;
                        godownData = godwn.Value;
                        break;
                    }
                }
        }
    }

    /// <summary>
    /// Only customerDetails is created, so callers can set its fields without a null check. All
    /// other fields keep their initializers.
    /// </summary>
    public BillData()
    {
        customerDetails = new CustomerPersonalDetails();
    }

    public BillData(TallyBillFetcher.TallyBillData TallyBill)
    {
        TallyBillFetcher.VoucherData Voucher = TallyBill.VOUCHER;
        invoiceNumber = Voucher.InvoiceNumber;
        // Combines the raw date, ten random characters, the invoice number and "Tally". For
        // example, "20240415", "aB3xYz9Qw1" and "12" give "20240415aB3xYz9Qw112Tally". The random
        // part keeps two vouchers with the same date and number from sharing an ID.
        billID = Voucher.DATE + GenerateRandomString(10) + Voucher.InvoiceNumber + "Tally";
        paymentType = 0;
        Date = parseTallyDate(Voucher.DATE);
        TallyDate = Voucher.DATE;
        // Tally vouchers supply no time here, so every imported bill gets "00:00".
        BillTime = "00:00";
        // An unrecognised voucher type becomes "Invalid" rather than throwing.
        BillType = parseTallyVoucherType(Voucher.VCHTYPE);

        List<BillingManager.AdditionalFields> additionalFieldslist = new List<BillingManager.AdditionalFields>();

        // Each optional dispatch field is added only when it is non-null and non-empty. The list
        // order is fixed by the order of these checks.
        if (Voucher.DispatchDocNumber != null && Voucher.DispatchDocNumber.Length > 0)
        {
            BillingManager.AdditionalFields DispatchDocument = new BillingManager.AdditionalFields();
            DispatchDocument.fieldName = "Dispatch Doc Number";
            DispatchDocument.fieldValue = Voucher.DispatchDocNumber;
            additionalFieldslist.Add(DispatchDocument);
        }

        if (Voucher.DispatchedThrough != null && Voucher.DispatchedThrough.Length > 0)
        {
            BillingManager.AdditionalFields Dispatchedthrough = new BillingManager.AdditionalFields();
            Dispatchedthrough.fieldName = "Dispatched Through";
            Dispatchedthrough.fieldValue = Voucher.DispatchedThrough;
            additionalFieldslist.Add(Dispatchedthrough);
        }

        if (Voucher.Destination != null && Voucher.Destination.Length > 0)
        {
            BillingManager.AdditionalFields destination = new BillingManager.AdditionalFields();
            destination.fieldName = "Destination";
            destination.fieldValue = Voucher.Destination;
            additionalFieldslist.Add(destination);
        }

        if (Voucher.carrierName != null && Voucher.carrierName.Length > 0)
        {
            BillingManager.AdditionalFields carrierName = new BillingManager.AdditionalFields();
            carrierName.fieldName = "Carrier/Agent name";
            carrierName.fieldValue = Voucher.carrierName;
            additionalFieldslist.Add(carrierName);
        }

        if (Voucher.BillOfLandingLrRrNo != null && Voucher.BillOfLandingLrRrNo.Length > 0)
        {
            BillingManager.AdditionalFields BillOfLandingLrRrNo = new BillingManager.AdditionalFields();
            BillOfLandingLrRrNo.fieldName = "Bill of Landing LR-RR_No";
            BillOfLandingLrRrNo.fieldValue = Voucher.BillOfLandingLrRrNo;
            additionalFieldslist.Add(BillOfLandingLrRrNo);
        }

        if (Voucher.VehicleNumber != null && Voucher.VehicleNumber.Length > 0)
        {
            BillingManager.AdditionalFields VehicleNumber = new BillingManager.AdditionalFields();
            VehicleNumber.fieldName = "Vehicle Number";
            VehicleNumber.fieldValue = Voucher.VehicleNumber;
            additionalFieldslist.Add(VehicleNumber);
        }

        additionalFields = additionalFieldslist.ToArray();

        customerDetails = new CustomerPersonalDetails();
        customerDetails.Name = Voucher.PARTYNAME;
        customerDetails.Gstin = Voucher.PARTYGSTIN;
        BillingManager.CustomerAddress customerAddress = new BillingManager.CustomerAddress();
        // The address lines are joined with commas and no trailing comma, so ["12 Main St", "Block
        // B"] becomes "12 Main St,Block B". The field starts as null, and string concatenation
        // treats null as empty. With no address lines it stays null.
        if(Voucher.partyAddress!=null && Voucher.partyAddress.ADDRESS != null)
        {
            for (int i = 0; i < Voucher.partyAddress.ADDRESS.Count; i++)
            {
                if (i != Voucher.partyAddress.ADDRESS.Count - 1)
                {
                    customerAddress.BillingAddressLine1 += Voucher.partyAddress.ADDRESS[i] + ",";
                }
                else
				{
                    customerAddress.BillingAddressLine1 += Voucher.partyAddress.ADDRESS[i];
                }
            }
		}

        //Regular, ignore case search state
        for (int i = 0; i < SettingsPage.instance.placeOfSupplyData.Length; i++)
        {
            // The loop has no break, so the last state whose name contains PLACEOFSUPPLY (ignoring
            // case) wins. With no match, or an empty place of supply, StateBilling is left unset.
            if (!string.IsNullOrEmpty(Voucher.PLACEOFSUPPLY) && SettingsPage.instance.placeOfSupplyData[i].StateName.Contains(Voucher.PLACEOFSUPPLY, System.StringComparison.OrdinalIgnoreCase))
            {
                // Builds the same "StateName, Code:code" form that the settings data uses for
                // places of supply.
                customerAddress.StateBilling = SettingsPage.instance.placeOfSupplyData[i].StateName + ", Code:" + SettingsPage.instance.placeOfSupplyData[i].code;
            }
        }
        // The pincode is set to a single space rather than left null.
        customerAddress.pincodeBilling = " ";

        // Shipping mirrors billing because the voucher carries only one party address.
        customerAddress.ShippingSameAsBilling = true;
        customerAddress.StateShipping = customerAddress.StateBilling;
        customerAddress.ShippingAddressLine1 = customerAddress.BillingAddressLine1;
        customerAddress.PincodeShipping = customerAddress.pincodeBilling;

        customerDetails.address = customerAddress;
        // Imported bills take the current invoice terms from settings rather than anything in the
        // voucher.
        TermsOfInvoice = SettingsPage.instance.invoiceSettings.TermsOfInvoice;

        List<BillItemData> billItemslist = new List<BillItemData>();

        // Null inventory entries are skipped. TotalAmount is simply the sum of the item totalPrice
        // values, for example 100 + 250 = 350. CGST, SGST, IGST, CESS, TotalDiscount and netDue
        // are not set here and stay 0.
        if (Voucher.InventoryItems != null && Voucher.InventoryItems.Count > 0)
        {
            for (int i = 0; i < Voucher.InventoryItems.Count; i++)
            {
                if (Voucher.InventoryItems[i] != null)
                {
                    BillItemData billItemData = new BillItemData(Voucher.InventoryItems[i]);
                    TotalAmount += billItemData.totalPrice;
                    billItemslist.Add(billItemData);
                }
            }
        }

        billItems = billItemslist.ToArray();
    }
    /// <summary>
    /// Matching is exact and case-sensitive. "Sales" returns a literal equal to
    /// BillType.SalesInvoice.ToString(), and the other three types use the enum names directly.
    /// </summary>
    public string parseTallyVoucherType(string tallyVoucherType)
    {
        if (tallyVoucherType == "Sales")
        {
            return "SalesInvoice";
        }
        if(tallyVoucherType == "Credit Note")
        {
            return BillingManager.BillType.CreditNote.ToString();
        }
        if(tallyVoucherType == "Purchase")
        {
            return BillingManager.BillType.PurchaseBill.ToString();
        }
        if(tallyVoucherType == "Debit Note")
        {
            return BillingManager.BillType.DebitNote.ToString();
        }
        return "Invalid";
    }
    /// <summary>
    /// Converts yyyymmdd to dd/mm/yyyy, so "20240415" becomes "15/04/2024". The digits are not
    /// validated, any other length gets the fixed fallback date, and a null input throws on Length.
    /// </summary>
    public string parseTallyDate(string tallyDate)
    {
        if (tallyDate.Length == 8)
        {
            string year = tallyDate.Substring(0, 4);
            string month = tallyDate.Substring(4, 2);
            string day = tallyDate.Substring(6, 2);

            return day + "/" + month + "/" + year;
        }
        return "01/01/2025";
    }
    /// <summary>
    /// Builds a string of the requested length from 62 letters and digits. It uses Unity's shared
    /// random generator, so results depend on the global random state.
    /// </summary>
    public string GenerateRandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        char[] stringChars = new char[length];
        for (int i = 0; i < length; i++)
        {
            // The int overload of Random.Range excludes its maximum, so the index always falls
            // between 0 and 61.
            stringChars[i] = chars[UnityEngine.Random.Range(0, chars.Length)];
        }
        return new string(stringChars);
    }
}
