/*
 * Shows one transaction in a detail panel and lets the user delete or print it. TransactionElement
 * rows call ShowTransactionInfo through the static instance, which stores the record in
 * transaction. DeleteTransaction and PrintTransaction then act on that stored record, so they
 * depend on an earlier ShowTransactionInfo call. Deletion builds a DeletingPayload of database
 * paths plus a balance adjustment, serializes it to JSON and posts it in DeleteTransactionAsync,
 * which reloads the BankingPage accounts on success.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class TransactionDetailsPanel : MonoBehaviour {
    /// <summary>
    /// Set to the first panel whose Start runs. A later copy removes only its own component and
    /// leaves its GameObject in place.
    /// </summary>
    public static TransactionDetailsPanel instance;
    /// <summary>
    /// Record last passed to ShowTransactionInfo; the delete and print actions read it.
    /// </summary>
    public TransactionDetails transaction;
    public TMP_Text partyNameShow;

    public TMP_Text PartyPhoneShow;
    public TMP_Text AccountNameShow;
    public TMP_Text DateShow;

    public TMP_Text TimeShow;
    public TMP_Text AmountShow;

    public GameObject paymentInImg;
    public GameObject paymentOutImg;

    public TMP_Text remarksShow;


    public GameObject TransactionPanel;
    // Start is called before the first frame update
    void Start() {
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy(this);
        }
    }


    public void ShowTransactionInfo(TransactionDetails details) {
        TransactionPanel.SetActive(true);
        transaction = new TransactionDetails();
        transaction = details;
        if (details.selfTransfer) {
            partyNameShow.text = "Self transfer";
        } else {
            partyNameShow.text = getstring(transaction.partyName);
            PartyPhoneShow.text = getstring(transaction.partyPhone);
        }

        bool f = false;
        // Scans every loaded account without stopping, so if several share the id, the last one's
        // name is shown. Accounts with a null id are skipped, and no match leaves f false so the
        // label shows "-".
        for (int i = 0;i < BankingPage.instance.accounts.Count;i++) {
            if (BankingPage.instance.accounts[i].AccountDetails.accountID != null && BankingPage.instance.accounts[i].AccountDetails.accountID == details.bankAccountId) {
                AccountNameShow.text = getstring(BankingPage.instance.accounts[i].AccountDetails.AccountName);
                f = true;
            }
        }

        if (!f) {
            AccountNameShow.text = "-";
        }

        DateShow.text = getstring((transaction.Date));
        TimeShow.text = getstring(transaction.Time);
        AmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transaction.amount);

        // Only negative amounts count as outgoing; an amount of zero shows the incoming icon.
        if (transaction.amount < 0) {
            paymentInImg.SetActive(false);
            paymentOutImg.SetActive(true);
        } else {
            paymentInImg.SetActive(true);
            paymentOutImg.SetActive(false);
        }

        remarksShow.text = getstring(transaction.remarks);


    }

    public void DeleteTransaction() {

        // Self transfers are refused here and logged as an error, so no request is sent.
        if (!transaction.selfTransfer) {
            DeletingPayload payload = new DeletingPayload();
            List<string> paths = new List<string>();
            paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BankAccounts/" + transaction.bankAccountId + "/Transactions/" + transaction.TransactionID);
            // The date key is day, month and year joined with no padding or separator; for
            // example, day 12 and month 1 give "121" followed by the year digits.
            System.DateTime time = ApplicationManager.instance.parseDate(transaction.Date);
            string tt = time.Day.ToString() + time.Month.ToString() + time.Year.ToString();
            paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/DateWiseTransactions/" + tt + "/" + transaction.TransactionID);

            paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transaction.TransactionID);

            // The customer bill path is added only when the transaction has a non-empty party
            // phone.
            if (transaction.partyPhone != null && transaction.partyPhone.Length > 0) {
                paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + transaction.partyPhone + "/Bills/" + transaction.TransactionID);

            }

            payload.paths = paths.ToArray();

            // The negated amount is sent together with valuePath and ChangeValue. An outgoing -500
            // is sent as 500, the reverse of the transaction, for the opening-balance path.
            payload.amount = -transaction.amount;
            payload.valuePath = DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/BankAccounts/" + transaction.bankAccountId + "/AccountDetails/OpeningBalance";
            payload.ChangeValue = true;



            string jsonData = JsonConvert.SerializeObject(payload);
            StartCoroutine(DeleteTransactionAsync(jsonData));
        } else {
            ErrorHandler.LogError("Transaction is related to contra voucher : Delete the voucher first");
        }
    }

    /// <summary>
    /// Posts the JSON body to the multi-path delete endpoint. On success the account list is
    /// reloaded and the panel is hidden. On failure the response text is logged and the panel stays
    /// open.
    /// </summary>
    public IEnumerator DeleteTransactionAsync(string jsonData) {
        using (UnityWebRequest request = new UnityWebRequest(UrlManagement.instance.deleteMultiplePathsFunction, "POST")) {

            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success) {
                BankingPage.instance.LoadAccounts();
                ErrorHandler.Log("Transaction deleted successfully");
                TransactionPanel.SetActive(false);
            } else {
                ErrorHandler.LogError("Failed to delete transaction :" + request.downloadHandler.text);
            }

        }
    }

    /// <summary>
    /// Asks PrintingManager for the slip, then opens the print dialog at A6 size on the PDF named
    /// after the TransactionID under persistentDataPath/Transactions.
    /// </summary>
    public void PrintTransaction() {
        PrintingManager.instance.PrintTransactionSlip(transaction);
        PdfPrinting.instance.OpenPrintDialogue(Application.persistentDataPath + "/Transactions/" + transaction.TransactionID + ".pdf", PrintingSettings.PageSizes.A6);
    }


    /// <summary>
    /// Turns null or empty text into "-" so that no label is left blank.
    /// </summary>
    public string getstring(string input) {
        if (input == null || input == string.Empty) {
            return "-";
        } else {
            return input;
        }

    }
}


/// <summary>
/// Request body for the multi-path delete. JsonConvert uses these field names as JSON keys, so
/// renaming a field changes what the endpoint receives.
/// </summary>
public class DeletingPayload {

    public string[] paths;
    public string valuePath;
    public double amount;
    public bool ChangeValue;
}
