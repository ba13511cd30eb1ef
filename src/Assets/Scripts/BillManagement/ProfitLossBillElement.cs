/*
 * Fetches one bill's stored JSON over HTTP, adds its signed amounts to a shared
 * ProfitLossStatement and shows them on its row. The owner must set billid, billType and statement
 * before Start runs. Each row adds to the totals once, when its download finishes, so totals grow
 * as rows load in any order. A row whose bill type is not counted, or whose download fails,
 * removes itself without touching the totals.
 */
using Newtonsoft.Json;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class ProfitLossBillElement : MonoBehaviour
{
    public TMP_Text DateShow, PartyShow, BillTypeShow, InvoiceAmountShow, PurchaseCostShow, TaxShow, NetProfitShow;

    [HideInInspector] public string billid;
    [HideInInspector] public string billType;
    [HideInInspector] public ProfitLossStatement statement;
    [HideInInspector] public BillData billData;
    [HideInInspector] public double totalTax;
    [HideInInspector] public double netRevenue;

    // Sales invoices add to the statement, credit notes (sales returns) take away; other bill types are not part of it.
    IEnumerator Start()
    {
        int sign = billType == "SalesInvoice" ? 1 : billType == "CreditNote" ? -1 : 0;
        if (sign == 0)
        {
            Destroy(gameObject);
            yield break;
        }

        // The path is built from the user id, the financial year taken from the bill id, the bill
        // header and the bill type, and ends in the bill id.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billid)
            + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billType) + "/" + billType + "/" + billid + ".json";
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            // A body of "null" means no record exists at that path.
            if (request.result != UnityWebRequest.Result.Success || request.downloadHandler.text == "null")
            {
                Destroy(gameObject);
                yield break;
            }
            billData = JsonConvert.DeserializeObject<BillData>(request.downloadHandler.text);
        }

        totalTax = billData.CGST + billData.SGST + billData.CESS;
        // For TotalAmount 1180, spending 700 and tax 180, netRevenue is 300. For a credit note it
        // is -300.
        netRevenue = sign * (billData.TotalAmount - billData.spending - totalTax);
        statement.totalInvoiceAmount += sign * billData.TotalAmount;
        statement.totalPurchaseCost += sign * billData.spending;
        statement.totalTaxPayable += sign * totalTax;
        statement.totalNetProfit += netRevenue;
        // Unlike the other totals, netDue is added without the sign.
        statement.totalAmountDue += billData.netDue;

        DateShow.text = billData.Date;
        PartyShow.text = billData.customerDetails.Name;
        BillTypeShow.text = billType;
        InvoiceAmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(sign * billData.TotalAmount);
        PurchaseCostShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(sign * billData.spending);
        TaxShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(sign * totalTax);
        NetProfitShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(netRevenue);
    }
}
