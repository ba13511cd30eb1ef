/*
 * Displays one transaction as a list row. Start runs as a coroutine: if transactionDetails was
 * assigned and has a TransactionID, the row is filled from it straight away. It then waits for
 * transactionID, fetches the record from the database's Transactions node and fills the row again
 * from the fetched copy. An empty or failed fetch destroys the row. Clicking the row hands the
 * current transactionDetails to TransactionDetailsPanel.instance.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections;
public class TransactionElement : MonoBehaviour {

    public GameObject[] paymentTypeIcon;

    public TMP_Text PartyNameShow;

    public TMP_Text AmountShow;

    public TMP_Text DateTimeShow;



    public string transactionID;

    public TMP_Text BankAccountNameShow;
    public Color inwardColor;
    public Color OutwardColor;

    public TransactionDetails transactionDetails;

    /// <summary>
    /// Indexed by transactionDetails.source: 0 is UPI, 1 is RTGS/NEFT/IMPS, 2 is Card and 3 is
    /// Cheque. The same index selects the icon in paymentTypeIcon.
    /// </summary>
    public string[] modes = new string[] { "UPI", "RTGS/NEFT/IMPS", "Card", "Cheque" };

    public TMP_Text modeShowText;
    public TMP_Text Remarks;
    // Start is called before the first frame update
    IEnumerator Start() {

        // Draws the row from preset details before any network call, so it shows content while the
        // fetch is pending.
        if (transactionDetails != null && transactionDetails.TransactionID != string.Empty) {
            PartyNameShow.text = transactionDetails.partyName;

            // There is no break, so the last account whose id matches supplies the name. With no
            // match the label keeps its previous text.
            for (int i = 0; i < BankingPage.instance.accounts.Count; i++) {
                if (BankingPage.instance.accounts[i].AccountDetails.accountID == transactionDetails.bankAccountId) {
                    BankAccountNameShow.text = BankingPage.instance.accounts[i].AccountDetails.AccountName;
                }
            }
            // Negative amounts get the outward colour and a leading minus before the currency,
            // with the magnitude formatted. For example, -250 shows as "-", then the currency,
            // then 250 formatted with commas.
            if (transactionDetails.amount < 0) {
                AmountShow.color = OutwardColor;
                AmountShow.text = "-" + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transactionDetails.amount * -1);
            } else {
                AmountShow.color = inwardColor;
                AmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transactionDetails.amount);
            }

            DateTimeShow.text = transactionDetails.Date;
            // For non-cash accounts only the icon at index source is switched on and its mode name
            // shown. A source outside the icon range turns every icon off and leaves the mode text
            // unchanged. The "Cash" account hides every icon and shows "Cash".
            if (transactionDetails.bankAccountId != "Cash") {
                for (int i = 0; i < paymentTypeIcon.Length; i++) {
                    if (i == transactionDetails.source) {
                        paymentTypeIcon[i].SetActive(true);
                        if (modeShowText != null) {
                            modeShowText.text = modes[i];
                        }

                    } else {
                        paymentTypeIcon[i].SetActive(false);
                    }
                }
            } else {
                for (int i = 0; i < paymentTypeIcon.Length; i++) {
                    paymentTypeIcon[i].SetActive(false);
                }
                if (modeShowText != null) {
                    modeShowText.text = "Cash";
                }
            }

            if (Remarks != null) {
                Remarks.text = transactionDetails.remarks;

            }
        }

        // Waits until transactionID is assigned, which allows the id to be set after the row has
        // started.
        yield return new WaitUntil(() => transactionID != string.Empty);

        // Reads the single record as JSON from the Transactions node, keyed by transactionID.
        string url = (DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transactionID + ".json");


        using (UnityWebRequest request = UnityWebRequest.Get(url)) {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success) {
                string data = request.downloadHandler.text;

                // A missing record comes back as an empty or "null" body, and such a row is
                // destroyed instead of shown.
                if (data != null && data != string.Empty && data != "null" && data != "Null") {

                    // The fetched record replaces transactionDetails, so onClick later opens the
                    // fetched version.
                    transactionDetails = JsonConvert.DeserializeObject<TransactionDetails>(data);
                    PartyNameShow.text = transactionDetails.partyName;

                    for (int i = 0; i < BankingPage.instance.accounts.Count; i++) {
                        if (BankingPage.instance.accounts[i].AccountDetails.accountID == transactionDetails.bankAccountId) {
                            BankAccountNameShow.text = BankingPage.instance.accounts[i].AccountDetails.AccountName;
                        }
                    }
                    if (transactionDetails.amount < 0) {
                        AmountShow.color = OutwardColor;
                        AmountShow.text = "-" + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transactionDetails.amount * -1);
                    } else {
                        AmountShow.color = inwardColor;
                        AmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transactionDetails.amount);
                    }

                    DateTimeShow.text = transactionDetails.Date;
                    // Applies the same icon and mode rules as the preset pass, now using the
                    // fetched source and account.
                    if (transactionDetails.bankAccountId != "Cash") {
                        for (int i = 0; i < paymentTypeIcon.Length; i++) {
                            if (i == transactionDetails.source) {
                                paymentTypeIcon[i].SetActive(true);
                                if (modeShowText != null) {
                                    modeShowText.text = modes[i];
                                }

                            } else {
                                paymentTypeIcon[i].SetActive(false);
                            }
                        }
                    } else {
                        for (int i = 0; i < paymentTypeIcon.Length; i++) {
                            paymentTypeIcon[i].SetActive(false);
                        }
                        if (modeShowText != null) {
                            modeShowText.text = "Cash";
                        }
                    }



                } else {

                    Destroy(this.gameObject);
                }

            } else {
                // A failed request also removes the row.
                Destroy(this.gameObject);
            }
        }


    }

    /// <summary>
    /// Opens the detail panel on this row's current record.
    /// </summary>
    public void onClick() {
        TransactionDetailsPanel.instance.ShowTransactionInfo(transactionDetails);
    }
}
