/*
 * Shows one saved contra transfer as a table row and keeps the two bank transactions it created so
 * they can be opened later. Start, a coroutine, fetches the contra record for contraId from the
 * database, making up to five tries one second apart. It fills the date, account, amount and
 * remarks labels, then fetches the outgoing and incoming transaction records the contra names.
 * Account labels are resolved against BankingPage.instance.accounts, so that list has to be loaded
 * for names to appear. openFromTransaction and openToTransaction pass whatever the transaction
 * fields hold at that moment to TransactionDetailsPanel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;
public class ContraElement : MonoBehaviour
{
    public ContraData contraData;
    public TMP_Text DateShow;
    public TMP_Text AccountFromShow;
    public TMP_Text AccountToShow;
    public TMP_Text AmountShow;
    public TMP_Text RemarksShow;
    public string contraId;
    public TransactionDetails transactionFrom;
    public TransactionDetails transactionTo;

    IEnumerator Start()
    {
        // A row given an empty contraId destroys itself in the else branch; any other id is looked
        // up.
        if (contraId != string.Empty)
        {
            bool found = false;
            int attempts = 0;
            // A failed request or a literal "null" body, which means no record at that key, falls
            // through to the one-second wait and tries again, for at most five requests.
            while (!found && attempts < 5)
            {
                attempts++;
                string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Vouchers/Contra/ContraData/" + contraId + ".json";
                using (UnityWebRequest request = UnityWebRequest.Get(url))
                {
                    yield return request.SendWebRequest();

                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        string result = request.downloadHandler.text;
                        if (result != null && result != "null")
                        {
                            contraData = JsonConvert.DeserializeObject<ContraData>(result);
                            DateShow.text = contraData.date;

                            // Every account is checked against both ids. A match is shown as
                            // "AccountName : AccountHolderName", and a side with no matching
                            // account keeps the label's existing text.
                            foreach (var q in BankingPage.instance.accounts)
                            {
                                if (q.AccountDetails.accountID == contraData.bankAccontFromId)
                                {
                                    AccountFromShow.text = q.AccountDetails.AccountName + " : " + q.AccountDetails.AccountHolderName;
                                }
                                if (q.AccountDetails.accountID == contraData.bankAccountToId)
                                {
                                    AccountToShow.text = q.AccountDetails.AccountName + " : " + q.AccountDetails.AccountHolderName;
                                }
                            }

                            AmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(contraData.amount);
                            RemarksShow.text = contraData.remarks;
                            found = true;
                            // Leaves the retry loop at once, so the one-second wait below runs
                            // only after a miss.
                            break;
                        }
                    }
                }
                yield return new WaitForSeconds(1f);
            }

            // After five misses the labels stay unfilled and neither transaction is fetched.
            if (!found)
            {
                yield break;
            }

            // The two transaction fetches run one after the other and are not retried; on failure
            // or a "null" body the field keeps its earlier value.
            string urlFrom = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + contraData.transactionIdOut + ".json";
            using (UnityWebRequest requestFrom = UnityWebRequest.Get(urlFrom))
            {
                yield return requestFrom.SendWebRequest();

                if (requestFrom.result == UnityWebRequest.Result.Success)
                {
                    string result = requestFrom.downloadHandler.text;
                    if (result != null && result != "null")
                    {
                        transactionFrom = JsonConvert.DeserializeObject<TransactionDetails>(result);
                    }
                }
            }

            string urlTo = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + contraData.transactionIdIn + ".json";
            using (UnityWebRequest requestTo = UnityWebRequest.Get(urlTo))
            {
                yield return requestTo.SendWebRequest();
                if (requestTo.result == UnityWebRequest.Result.Success)
                {
                    string result = requestTo.downloadHandler.text;
                    if (result != null && result != "null")
                    {
                        transactionTo = JsonConvert.DeserializeObject<TransactionDetails>(result);
                    }
                }
            }

        }
        else
        {
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// Both open methods hand the stored record to TransactionDetailsPanel; before Start's fetches
    /// finish they pass the fields as they were.
    /// </summary>
    public void openFromTransaction()
    {
        TransactionDetailsPanel.instance.ShowTransactionInfo(transactionFrom);
    }
    public void openToTransaction()
    {
        TransactionDetailsPanel.instance.ShowTransactionInfo(transactionTo);
    }
}
/// <summary>
/// Newtonsoft writes this record when ContraVoucher posts it and reads it back in ContraElement, so
/// the field names are the stored JSON keys. amount is the value as typed; the minus and plus signs
/// are applied only on the two TransactionDetails.
/// </summary>
[System.Serializable]
public class ContraData
{
    public string contraId;
    public string date;
    public string remarks;
    public string bankAccontFromId;
    public string bankAccountToId;
    public string transactionIdAccountFrom;
    public string transactionIdAccountTo;
    public double amount;

    /// <summary>
    /// SaveTransaction sets these to the ids of the debit and credit transactions, and
    /// ContraElement uses these two, not the AccountFrom/AccountTo ids above, to fetch them.
    /// </summary>
    public string transactionIdOut;
    public string transactionIdIn;

}
