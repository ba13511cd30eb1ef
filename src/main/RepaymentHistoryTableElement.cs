/*
 * Shows one repayment row and loads its linked transaction. The BankAccount label first carries
 * the transaction id, which the coroutine waits for. It then fetches that transaction and
 * overwrites the label with the account's display name. OpenTransaction hands the stored details
 * to the shared details panel.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class RepaymentHistoryTableElement : MonoBehaviour
{

    public TMP_Text Date;
    public TMP_Text Interest;
    public TMP_Text Penalty;
    public TMP_Text PrincipalPaid;
    public TMP_Text Total;
    public TMP_Text BankAccount;
    public TransactionDetails transactionDetails;
    // Start is called before the first frame update
    IEnumerator Start()
    {
        // Polls every frame until some other code writes the transaction id into the label.
        // Without that id the request path below would be incomplete.
        yield return new WaitUntil(() => BankAccount.text != string.Empty);
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" +BankAccount.text+ ".json";
        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string data = request.downloadHandler.text;
                if(data != null && data != string.Empty && data != "null" && data != "Null")
                {
                    transactionDetails = JsonConvert.DeserializeObject<TransactionDetails>(data);
                    // Cash transactions keep the literal label. Otherwise the id is looked up
                    // among BankingPage's accounts, and an unmatched id leaves the label null.
                    BankAccount.text = transactionDetails.bankAccountId == "Cash" ? "Cash" : BankingPage.instance.accounts.Find(a => a.AccountDetails.accountID == transactionDetails.bankAccountId)?.AccountDetails.AccountName; // the id was only carried here
                }
                
            }
        }
    }

    public void OpenTransaction()
    {
        // Passes whatever the fetch stored in transactionDetails, so it reflects the transaction
        // only after Start has finished loading.
        TransactionDetailsPanel.instance.ShowTransactionInfo(transactionDetails);
    }
}
