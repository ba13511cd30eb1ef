/*
 * Builds one row of a loan table from a loan record fetched over HTTP, using the database URL and
 * user id held by DatabaseManager. Start runs as a coroutine: it downloads the record for LoanId
 * and fills the date, party and amount labels. It derives the outstanding principal from the
 * repayments and wires the row's Button to open the loan's detail page. Rows whose request fails
 * or returns no record destroy themselves.
 */
using Newtonsoft.Json;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LoanTableElement : MonoBehaviour
{
    public LoanShowPage loanShowPage;
    public string LoanId;
    public LoanData loanData;
    public TMP_Text DateShow;
    public TMP_Text PartyNameShow;
    public TMP_Text AddressShow;
    public TMP_Text partyPhoneShow;
    public TMP_Text LoanAmountShow;
    public TMP_Text RemainingAmountShow;
    // Start is called before the first frame update
    IEnumerator Start()
    {
        // The row stays unclickable until loanData is filled, so the click handler never receives
        // an unloaded record.
        GetComponent<Button>().interactable = false;
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Accounting/Loans/Active/"+LoanId+".json";

        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string data = request.downloadHandler.text;
                // A body of the literal text null is treated as a missing loan, and the row is
                // destroyed below.
                if (data != "null")
                {
                    loanData = JsonConvert.DeserializeObject<LoanData>(data);
                    DateShow.text = ApplicationManager.instance.GetDoubleDigitFromSingle(loanData.loanDay.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(loanData.loanMonth.ToString()) + "/" + loanData.loanYear.ToString();
                    PartyNameShow.text = loanData.partyName;
                    AddressShow.text = loanData.partyAddress;
                    partyPhoneShow.text = loanData.partyPhone;

                    LoanAmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(loanData.loanAmount);

                    // Only principalPaid reduces the balance, so interest and penalty payments
                    // don't. For example, a loanAmount of 1000 with repayments of 200 and 150
                    // principal shows 650.
                    double remaining = loanData.loanAmount;


                    if(loanData.repayments != null && loanData.repayments.Count > 0)
                    {
                        foreach(var r in loanData.repayments)
                        {
                            remaining = remaining - r.Value.principalPaid;
                        }
                    }
                    
                    RemainingAmountShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(remaining);

                    // Closed loans blank the amount and show the row's first child instead.
                    if (loanData.loanClosed)
                    {
                        RemainingAmountShow.text = "";
                        RemainingAmountShow.transform.GetChild(0).gameObject.SetActive(true);
                    }

                    GetComponent<Button>().interactable = true;

                    GetComponent<Button>().onClick.AddListener(() => { loanShowPage.OpenLoanDetailsPage(loanData); });
                    
                }
                else
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                // A failed request removes the row.
                Destroy(gameObject);
            }
        }
    }

    
}
