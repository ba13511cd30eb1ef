/*
 * Fills one row of an account statement table. On Start it downloads one transaction record as
 * JSON by transactionId, deserializes it into transactionData, then writes the date, party, a
 * payment-source label, the amount and the closing balance into the row's text fields.
 * transactionId must be set before Start runs, because the URL is built from it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class AccountStatementTableElement : MonoBehaviour
{
    public TransactionDetails transactionData;
    public TMP_Text Date;
    public TMP_Text Party;
    public TMP_Text RefNumber;   
    public TMP_Text Deposit;
    public TMP_Text Withdrawal;
    public TMP_Text ClosingBalance;
    public string transactionId;
    IEnumerator Start()
    {
        // The record is read from the current user's Accounting/Transactions node, keyed by
        // transactionId.
        var url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + transactionId +".json";
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                string result = request.downloadHandler.text;
                // An empty body, or a body of null or Null, counts as no record, and the row
                // object is destroyed.
                if (result != string.Empty && result!="null" && result!="Null")
                {
                    transactionData = JsonConvert.DeserializeObject<TransactionDetails>(result);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
        Date.text = transactionData.Date;
        Party.text = transactionData.partyName;
        var source = string.Empty;
        // Source codes are 0 for UPI, 1 for NEFT/RTGS/IMPS and 2 for card. Any other value adds no
        // prefix.
        if (transactionData.source == 0)
        {
            source += "UPI:";
        }
        if (transactionData.source == 1)
        {
            source += "NEFT/RTGS/IMPS:";
        }
        if (transactionData.source == 2)
        {
            source += "Card:";
        }
        // Appends the name of each BankingPage account whose accountID matches. For example,
        // source 0 with an account named Savings gives UPI:Savings.
        for (int i = 0;i<BankingPage.instance.accounts.Count;i++)
        {
            if (transactionData.bankAccountId == BankingPage.instance.accounts[i].AccountDetails.accountID)
            {
                source += BankingPage.instance.accounts[i].AccountDetails.AccountName;
            }
           
        }
        if (transactionData.bankAccountId == "Cash")
        {
            source += "Cash";
        }
        RefNumber.text = source;
        // Only amounts above zero go in Deposit. Zero and negative amounts go in Withdrawal, and
        // the other column is blanked.
        if (transactionData.amount > 0)
        {
            Deposit.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transactionData.amount);
            Withdrawal.text = string.Empty;
        }
        else
        {
            Deposit.text = string.Empty;
            Withdrawal.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transactionData.amount);
        }
        ClosingBalance.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transactionData.closingBalance);
    }

}
