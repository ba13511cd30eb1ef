/*
 * One customer entry in a search list, holding the customer's details, bill ids and unpaid bills.
 * Start sums DueBills into amountdue and colours the dues label by whether anything is owed.
 * OpenBill copies the data into the CustomerPageManager on Customerdetailholder's parent,
 * activates that page and has it spawn bill elements. It then shows the ledger balance as credit
 * or debit. GetColorForInitials maps initials to a profile colour.
 */
using Michsky.MUIP;
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SearchCustomerId : MonoBehaviour
{

    public string id;

    public Dictionary<string, string> billIdsDictionary = new Dictionary<string, string>();

    public Dictionary<string, string> DueBills = new Dictionary<string, string>();

    public DatabaseManager.PhoneNumberData customerPersonalDetails;

    public TMP_Text CustomerName;
    public TMP_Text MobileNumber;
    public TMP_Text GstIn;
    public TMP_Text Panno;

    public TMP_Text AmountDue;

    public GameObject CustomerManagerPage;

    public string[] Billids;

    public GameObject Customerdetailholder;

    public float amountdue = 0;
    public Color normalColor, DueColor;


    public TMP_Text ProfileInitials;
    public Image profileBg;

    [Header("Mobile")]
    public TMP_InputField CustomerPaymentIn;
    public TMP_InputField CustomerPaymentOut;

    // Start is called before the first frame update
    void Start()
    {

        // Every value must parse as a number or Start throws; "100" and "50.5" give 150.5, shown
        // in DueColor.
        foreach (string value in DueBills.Values)
        {
            amountdue = amountdue + float.Parse(value);
        }

        AmountDue.text = "Dues:" + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(amountdue);
        if (amountdue > 0)
        {
            AmountDue.color = DueColor;
        }
        else
        {
            AmountDue.color = normalColor;
        }
    }


    /// <summary>
    /// Gets a consistent color based on the input string (e.g., initials)
    /// </summary>
    public static Color GetColorForInitials(string initials)
    {
        // Any input that is not exactly two characters gets white.
        if (string.IsNullOrEmpty(initials) || initials.Length != 2)
            return Color.white;

        // Using GetHashCode to ensure the color is always the same for the same person
        int index = Mathf.Abs(initials.GetHashCode()) % ApplicationManager.instance.customerProfileColors.Length;
        return ApplicationManager.instance.customerProfileColors[index];
    }


    /// <summary>
    /// Takes the first letters of the first two words, or up to two leading characters of a single
    /// word: "ab cd" gives "AC", and "xyz" gives "XY".
    /// </summary>
    private string GetInitials(string input)
    {
        string[] words = input.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);

        if (words.Length == 1)
            return words[0].Substring(0, Mathf.Min(2, words[0].Length)).ToUpper();

        return (words[0][0] + "" + words[1][0]).ToUpper();
    }





    public void OpenBill()
    {
        // netDues is a running sum that loaded bill rows add to, so it is reset first to keep a
        // previously opened customer's total from carrying over.
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().netDues = 0;

        // 1. Initialize UI
        Customerdetailholder.transform.parent.gameObject.SetActive(true);
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().CustomerName.text = CustomerName.text;
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().GstIn.text = customerPersonalDetails.PersonalDetails.Gstin;
        // panno is the variable name, for us we show billing address
        string address = customerPersonalDetails.PersonalDetails.address.BillingAddressLine1 + "," + customerPersonalDetails.PersonalDetails.address.pincodeBilling + "," + customerPersonalDetails.PersonalDetails.address.StateBilling;
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().Panno.text = address;
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().MobileNumber.text = MobileNumber.text;
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().TitleName.text = CustomerName.text;

        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().customerDetails = customerPersonalDetails.PersonalDetails;

        // Populate Dictionaries
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().Billids = new string[Billids.Length];
        for (int i = 0; i < Billids.Length; i++)
        {
            Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().Billids[i] = Billids[i];
        }

        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().DueBills = new Dictionary<string, string>();
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().DueBills.AddRange(DueBills);

        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().BillIdsDictionary = new Dictionary<string, string>();
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().BillIdsDictionary.AddRange(billIdsDictionary);

        // Runs after the bill ids, dictionaries and netDues reset are in place.
        Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().SpawnElements();

        // 2. Handle Advance/Credit display
        double advanceAmount = customerPersonalDetails.PersonalDetails.LedgerAmount;
        // A positive ledger shows as Cr; a negative one shows as Dr with the sign flipped, so -250
        // shows Dr 250. Zero shows a dash.
        if (advanceAmount != 0)
        {
            if (advanceAmount > 0)
            {
                Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().AdvanceAmountShow.text = "Cr " + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(advanceAmount);
            }
            else
            {
                Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().AdvanceAmountShow.text = "Dr " + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(-advanceAmount);
            }
        }
        else
        {
            Customerdetailholder.transform.parent.gameObject.GetComponent<CustomerPageManager>().AdvanceAmountShow.text = "-";
        }
    }


}
