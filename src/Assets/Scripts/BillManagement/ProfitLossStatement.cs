/*
 * Builds a profit and loss statement for a chosen time period. It turns the period into a list of
 * per-day keys, fetches each day's bills and expenses from a remote database over HTTP, and spawns
 * one UI row per entry. ShowStatement zeroes the running totals, builds the day keys from the
 * dropdown, and starts a coroutine that loads bills and then expenses, one request at a time. Each
 * spawned row gets a reference back to this statement, and Update redraws the totals with the
 * currency prefix every frame. ExportToExcel later reads the rows in both tables, plus the totals,
 * and writes them to a CSV file chosen in a save dialog.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Newtonsoft.Json;
using System;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using System.Linq;
using System.IO;
using System.Text;
using AnotherFileBrowser.Windows;
using UnityEngine.Android;

public class ProfitLossStatement : MonoBehaviour
{
    #region Variables

    [Header("Inputs")]
    public TMP_Dropdown TimePeriodDropdown;
    public CalenderInput dateFromInput;
    public CalenderInput dateToInput;
    public GameObject CustomDateSelect;
    public GameObject LoadingBarTransaction;

    [Header("Bills")]
    public GameObject RecentBillElement;
    public RectTransform tableContentHolder;

    [Header("Expense")]
    public GameObject ExpenseObject;
    public RectTransform expenseTableContentHolder;

    [Header("Stats")]
    public double totalInvoiceAmount = 0;
    public double totalPurchaseCost = 0;
    public double totalTaxPayable = 0;
    public double totalNetProfit = 0;
    public TMP_Text totalInvoiceAmountShow;
    public TMP_Text totalPurchaseCostShow;
    public TMP_Text totalTaxShow;
    public TMP_Text totalNetProfitShow;
    public double totalExpenses = 0;
    public TMP_Text totalExpensesShow;
    public TMP_Text NetRevenueBillsShowSummery;
    public TMP_Text TotalExpenseShowSummery;
    public TMP_Text finalNetRevenueShow;
    public double totalAmountDue = 0;
    public TMP_Text totalAmountDueShow;

    #endregion

    private void Update()
    {
        // Dropdown index 4 is the custom range. The date pickers are shown only then, and
        // ShowStatement reads them only for that index.
        CustomDateSelect.SetActive(TimePeriodDropdown.value == 4);
        totalInvoiceAmountShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalInvoiceAmount);
        totalPurchaseCostShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalPurchaseCost);
        totalTaxShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalTaxPayable);
        totalNetProfitShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalNetProfit);
        totalExpensesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalExpenses);
        NetRevenueBillsShowSummery.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalNetProfit);
        TotalExpenseShowSummery.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalExpenses);
        // Final net revenue is derived rather than stored; for example, a net profit of 5000 and
        // expenses of 1200 show as 3800.
        finalNetRevenueShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalNetProfit - totalExpenses);
        totalAmountDueShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(totalAmountDue);
    }

    #region Show

    public void ShowStatement()
    {
        totalInvoiceAmount = 0;
        totalPurchaseCost = 0;
        totalTaxPayable = 0;
        totalNetProfit = 0;
        totalExpenses = 0;
        totalAmountDue = 0;

        List<string> dates = new List<string>();
        dates.Clear();
        if (TimePeriodDropdown.value == 0)
        {
            // Day keys join day, month and year with no separators or zero padding, so 5 March
            // 2024 becomes "532024". These keys must match the file names under DatewiseBills and
            // Expenses in the database.
            string date = DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString();
            dates.Add(date);
        }
        if (TimePeriodDropdown.value == 1)
        {
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday)
            {
                string date = DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString();
                dates.Add(date);
            }
            else
            {
                // Walks back from today to the most recent Monday, inclusive, so on a Thursday the
                // list holds Thursday, Wednesday, Tuesday, Monday in that order.
                DateTime dateKeyMain = DateTime.Now;
                while (true)
                {
                    dates.Add(dateKeyMain.Day.ToString() + dateKeyMain.Month.ToString() + dateKeyMain.Year.ToString());
                    if (dateKeyMain.DayOfWeek == DayOfWeek.Monday) { break; }
                    dateKeyMain = dateKeyMain.AddDays(-1);
                }
            }
        }
        if (TimePeriodDropdown.value == 2)
        {
            // Month to date: keys for day 1 up to today, in ascending order.
            for (int i = 1; i <= DateTime.Now.Day; i++)
            {
                dates.Add(i.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
        }
        if (TimePeriodDropdown.value == 3)
        {
            // Walks back from today until 1 April, inclusive. On 3 April that gives three keys; on
            // 31 March it walks back through the whole previous year, about 365 keys and one
            // request each.
            DateTime dateKeyMain = DateTime.Now;
            bool IsContinue = true;
            while (IsContinue)
            {
                dates.Add(dateKeyMain.Day.ToString() + dateKeyMain.Month.ToString() + dateKeyMain.Year.ToString());
                if (dateKeyMain.Day == 1 && dateKeyMain.Month == 4) { break; }
                dateKeyMain = dateKeyMain.AddDays(-1);
            }
        }
        if (TimePeriodDropdown.value == 4)
        {
            // The DateTime constructor throws if the picked year, month and day don't form a valid
            // date.
            DateTime StartingDate = new DateTime(dateFromInput.year, dateFromInput.month, dateFromInput.day);
            DateTime EndingDate = new DateTime(dateToInput.year, dateToInput.month, dateToInput.day);
            DateTime dateKeyMain = StartingDate;
            // Builds an inclusive range in ascending order. If the start is after the end, the
            // loop never runs and no keys are produced, so both tables end up empty.
            while (dateKeyMain <= EndingDate)
            {
                dates.Add(dateKeyMain.Day.ToString() + dateKeyMain.Month.ToString() + dateKeyMain.Year.ToString());
                if (dateKeyMain == EndingDate) { break; }
                dateKeyMain = dateKeyMain.AddDays(1);
            }
        }

        // The requests run in a coroutine so they don't block frames; the totals are already
        // zeroed at this point.
        StartCoroutine(LoadProfitLossStatementAsync(dates));
    }

    /// <summary>
    /// Loads every bill day first, then every expense day, waiting for each request before sending
    /// the next, so the total time grows with the number of day keys.
    /// </summary>
    public IEnumerator LoadProfitLossStatementAsync(List<string> dates)
    {
        // ---- Clear existing rows ----
        for (int i = 0; i < tableContentHolder.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount doesn't shrink during
            // this loop and indexing by i reaches every old row.
            Destroy(tableContentHolder.GetChild(i).gameObject);
        }
        // The loading bar covers only the bill phase; it is hidden before the expense requests
        // start.
        LoadingBarTransaction.SetActive(true);

        // ---- Load bills for each date ----
        for (int d1 = 0; d1 < dates.Count; d1++)
        {
            // Each day's bills live at a separate JSON path named by the day key. A day with no
            // data returns the text "null", which the check below skips.
            string url                = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/DatewiseBills/" + dates[d1] + ".json";
            UnityWebRequest request   = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            // Failed requests are skipped without any message, so a request error makes that day
            // look empty.
            if (request.result == UnityWebRequest.Result.Success)
            {
                string data = request.downloadHandler.text;

                if (data != null && data != "null" && data != string.Empty)
                {
                    Dictionary<string, string> bills = new Dictionary<string, string>();
                    // The day's JSON maps each bill id to its bill type string; the bill details
                    // themselves are not fetched here.
                    bills = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
                    if (bills != null)
                    {
                        foreach (KeyValuePair<string, string> dataBill in bills)
                        {
                            GameObject BillObject = Instantiate(RecentBillElement);
                            BillObject.transform.SetParent(tableContentHolder, false);
                            // Moving each new row to index 0 puts it above earlier rows, so the
                            // last-loaded bills appear at the top of the table.
                            BillObject.transform.SetSiblingIndex(0);
                            BillObject.GetComponent<TransactionTable>().mainCanvas = ApplicationManager.instance.mainCanvas;
                            BillObject.GetComponent<TransactionTable>().TableHolder = tableContentHolder;
                            ProfitLossBillElement profitLossBillElement = BillObject.GetComponent<ProfitLossBillElement>();
                            profitLossBillElement.billid = dataBill.Key;
                            profitLossBillElement.billType = dataBill.Value;
                            // Each row keeps a reference to this statement, which is how the row
                            // can reach the shared totals.
                            profitLossBillElement.statement = this;
                        }
                    }
                }
            }
            // Disposing each request releases its resources before the next day's request is
            // created.
            request.Dispose();
        }
        
        LoadingBarTransaction.SetActive(false);

        // ---- Load expenses for each date ----
        for (int i = 0; i < expenseTableContentHolder.childCount; i++)
        {
            Destroy(expenseTableContentHolder.GetChild(i).gameObject);
        }

        for (int d1 = 0; d1 < dates.Count; d1++)
        {
            string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Expenses/" + dates[d1] + ".json";
            UnityWebRequest request = UnityWebRequest.Get(url);

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string data = request.downloadHandler.text;
                if (data != null && data != "null" && data != string.Empty)
                {
                    // Expense days decode straight into ExpenseData values keyed by id. Unlike
                    // bills, these rows are appended in load order.
                    Dictionary<string, ExpenseData> expenses = JsonConvert.DeserializeObject<Dictionary<string, ExpenseData>>(data);
                    if (expenses != null && expenses.Count > 0)
                    {
                        foreach (KeyValuePair<string, ExpenseData> expense in expenses)
                        {
                            GameObject expenseObject = Instantiate(ExpenseObject);
                            expenseObject.transform.SetParent(expenseTableContentHolder, false);
                            expenseObject.GetComponent<ExpenseElementUI>().data = expense.Value;
                            // Tells the expense row it is being shown inside this statement.
                            expenseObject.GetComponent<ExpenseElementUI>().isForProfitLoss = true;
                            expenseObject.GetComponent<ExpenseElementUI>().statement = this;
                        }
                    }
                }
            }
            request.Dispose();
        }
    }

    #endregion Show

    #region Export to Excel

    public void ExportToExcel()
    {
        BrowserProperties bp = new BrowserProperties();
        bp.filter = "CSV files (*.csv)|*.csv";
        bp.filterIndex = 0;

        // Everything below runs in the dialog's callback with the chosen path, so the file is
        // written only after the user picks a location.
        new FileBrowser().SaveFileBrowser(bp, "Profit Loss statement", ".csv", (string result) =>
        {
            string filePath = result;

            StringBuilder csv = new StringBuilder();
            csv.AppendLine("Profit Loss Statement");
            csv.AppendLine(" ");
            csv.AppendLine("Date,Party name,Bill type,Invoice amount,Purchase cost,Tax payable,Net Profit");

            // Rows are read back from the table at export time, so the CSV reflects the last load.
            // Children without the component are skipped.
            for (int i = 0; i < tableContentHolder.childCount; i++)
            {
                if (tableContentHolder.GetChild(i).GetComponent<ProfitLossBillElement>() != null)
                {
                    ProfitLossBillElement row = tableContentHolder.GetChild(i).GetComponent<ProfitLossBillElement>();
                    // Field order must match the header written above: date, party, type, invoice
                    // amount, purchase cost, tax, net profit.
                    csv.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},{6}", row.billData.Date,
                    row.billData.customerDetails.Name,
                    row.billType,
                    row.billData.TotalAmount,
                    row.billData.spending,
                    row.totalTax,
                    row.netRevenue));
                }
            }

            // The three empty fields after "Total" line the sums up under the four numeric columns
            // of the header.
            csv.AppendLine(string.Format("Total,,,{0},{1},{2},{3}", totalInvoiceAmount,
                    totalPurchaseCost,
                    totalTaxPayable,
                    totalNetProfit));

            csv.AppendLine(" ");
            csv.AppendLine("Eexpenses");
            csv.AppendLine("Date,Expense Title,Remarks,Type,Amount");

            for (int i = 0; i < expenseTableContentHolder.childCount; i++)
            {
                if (expenseTableContentHolder.GetChild(i).GetComponent<ExpenseElementUI>() != null)
                {
                    ExpenseElementUI row = expenseTableContentHolder.GetChild(i).GetComponent<ExpenseElementUI>();
                    // The date comes from the row's displayed text, while the amount comes from
                    // the row's transaction details.
                    csv.AppendLine(string.Format("{0},{1},{2},{3},{4}", row.Date.text,
                    row.data.ExpenseTitle,
                    Escape(row.transactionDetails.remarks),
                    row.data.ExpenseType,
                    row.transactionDetails.amount));
                }
            }
            // Four empty fields place the expense total under the Amount column.
            csv.AppendLine(string.Format("Total,,,,{0}",
                    totalExpenses));

            csv.AppendLine(" ");
            csv.AppendLine(string.Format("Net revenue (bills),{0}", totalNetProfit));
            csv.AppendLine(string.Format("Total expenses,{0}", totalExpenses));
            // This is the same derived figure that Update shows: net profit from bills minus total
            // expenses.
            csv.AppendLine(string.Format("Net revenue,{0}", (totalNetProfit - totalExpenses)));

            csv.AppendLine(" ");
            csv.AppendLine(string.Format("Total Dues,{0}", totalAmountDue));

            // Encoding.UTF8 writes a byte-order mark, which helps spreadsheet programs detect the
            // encoding. Any existing file at the path is overwritten.
            File.WriteAllText(filePath, csv.ToString(), Encoding.UTF8);
            // Opens the written file with whatever program the system associates with it.
            Application.OpenURL(filePath);
        });
    }

    // Escape commas and quotes so fields don't break CSV
    private static string Escape(string value)
    {
        // A field with a comma, quote or newline is wrapped in quotes, with inner quotes doubled.
        // For example, He said "hi", ok becomes "He said ""hi"", ok". The value must not be null,
        // since Contains would throw.
        if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
        {
            value = value.Replace("\"", "\"\"");
            return "\"" + value + "\"";
        }
        return value;
    }

    #endregion Export to Excel
}
