/*
 * Fills one journal voucher row. Start fetches the JournalData record for journalId from the
 * database, then writes its date, paying side, receiving side, amount and remarks into the row's
 * labels. Unlike the contra row it does not retry: a failed request or a missing record is logged,
 * and the coroutine ends with the labels unfilled. An empty journalId removes the row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class JournalElement : MonoBehaviour
{
    public JournalVoucher.JournalData journalData;
    public TMP_Text DateShow;
    public TMP_Text AccountFromShow;
    public TMP_Text AccountToShow;
    public TMP_Text AmountShow;
    public TMP_Text RemarksShow;
    public string journalId;
    IEnumerator Start()
    {
        if (journalId != string.Empty)
        {
            bool found = false;
            // The loop body runs once in every case, because success sets found and both failure
            // branches end the coroutine with yield break.
            while (!found)
            {
                string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Vouchers/Journal/JournalData/" + journalId + ".json";
                using (UnityWebRequest request = UnityWebRequest.Get(url))
                {
                    yield return request.SendWebRequest();

                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        string result = request.downloadHandler.text;
                        // A body of "null" means no record exists under that id.
                        if (result != null && result != "null")
                        {
                            journalData = JsonConvert.DeserializeObject<JournalVoucher.JournalData>(result);
                            DateShow.text = journalData.date;

                            // Types 0 and 1 show the raw id with its sub-type in parentheses, so
                            // id X with sub-type Y reads "X (Y)". Any other type is treated as a
                            // bank account id and shown as "AccountName : AccountHolderName"; with
                            // no matching account the label keeps its earlier text.
                            if (journalData.paymentSourceType == 0 || journalData.paymentSourceType == 1)    //party // employee
                            {
                                AccountFromShow.text = journalData.paymentId + " (" + journalData.paymentSourceSubType + ")";
                            }
                            else
                            {
                                foreach (var q in BankingPage.instance.accounts)
                                {
                                    if (q.AccountDetails.accountID == journalData.paymentId)
                                    {
                                        AccountFromShow.text = q.AccountDetails.AccountName + " : " + q.AccountDetails.AccountHolderName;

                                    }
                                }
                            }

                            // The receiving side follows the same rule using receiverSourceType,
                            // receiverId and receiverSourceSubType.
                            if (journalData.receiverSourceType == 0 || journalData.receiverSourceType == 1)
                            {
                                AccountToShow.text = journalData.receiverId + " (" + journalData.receiverSourceSubType + ")";
                            }
                            else
                            {
                                foreach (var q in BankingPage.instance.accounts)
                                {
                                    if (q.AccountDetails.accountID == journalData.receiverId)
                                    {
                                        AccountToShow.text = q.AccountDetails.AccountName + " : " + q.AccountDetails.AccountHolderName;

                                    }
                                }
                            }

                            // The amount gets ApplicationManager's currency symbol as a prefix and
                            // its comma-grouped formatting.
                            AmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(journalData.amount);
                            RemarksShow.text = journalData.remarks;
                            found = true;
                        }
                        else
                        {
                            Debug.LogError("Journal entry not found: " + journalId);
                            yield break;
                        }
                    }
                    else
                    {
                        Debug.LogError(request.error);
                        yield break;
                    }
                }
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
