/*
 * Shows one expense row. The list that spawns the row sets data, and Start uses its transactionId
 * to fetch the linked transaction, then fills the date, type, title, amount and remarks labels. A
 * row whose fetch fails or comes back empty removes itself. In profit-and-loss mode the row adds
 * to the statement's expense total instead of becoming clickable; otherwise a click passes the
 * fetched transaction to the details panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine.UI;

public class ExpenseElementUI : MonoBehaviour
{
    public ExpenseData data;
    public TMP_Text Date;
    public TMP_Text ExpenseType;
    public TMP_Text ExpenseName;
    public TMP_Text Amount;
    public TMP_Text Remarks;
    public TransactionDetails transactionDetails;
    public bool isForProfitLoss = false;
    public ProfitLossStatement statement;
    /// <summary>
    /// Runs as a coroutine. data must be assigned before the first frame, as ExpenseManager does
    /// right after Instantiate.
    /// </summary>
    IEnumerator Start()
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Transactions/" + data.transactionId + ".json";
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string responseJson = request.downloadHandler.text;
                // A missing record comes back as the text null, so that counts as empty along with
                // zero-length text.
                if (responseJson != null && responseJson.Length > 0 && responseJson != "null")
                {
                    transactionDetails = JsonConvert.DeserializeObject<TransactionDetails>(responseJson);
                    if (transactionDetails == null)
                    {
                        Destroy(this.gameObject);
                    }
                    Date.text = transactionDetails.Date;
                    ExpenseType.text = this.data.ExpenseType;
                    ExpenseName.text = this.data.ExpenseTitle;
                    Amount.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(transactionDetails.amount);
                    Remarks.text = transactionDetails.remarks;
                    if (!isForProfitLoss)
                        this.GetComponent<Button>().interactable = true;
                    if (isForProfitLoss)
                    {
                        // Expense amounts are saved negative, so subtracting one raises the total:
                        // an amount of -250 adds 250.
                        this.statement.totalExpenses -= transactionDetails.amount;
                    }
                }
                else
                {
                    Destroy(this.gameObject);
                }
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
    }
    public void onClick()
    {
        TransactionDetailsPanel.instance.ShowTransactionInfo(transactionDetails);
    }

}
