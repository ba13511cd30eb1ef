/*
 * Drives a dashboard page that shows balance-sheet totals, an alert panel and a table of recent
 * bills. Each frame, Update sums the entry dictionaries of the linked BalanceSheet into asset,
 * liability and equity figures, writes them as currency text and feeds the pie chart. OnEnable
 * subscribes to the screen-resize event and lays out the grid and panels right away. Start waits
 * until the database manager has a user id, then loads the bill table through a coroutine that
 * requests one JSON document per date.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class DashboardUI : MonoBehaviour
{
    /// <summary>
    /// When true, Update leaves the alert panels and alert title untouched; the balance figures are
    /// still refreshed.
    /// </summary>
    public bool isAndroid = false;
    public RectTransform canvas;
    public RectTransform DashboardPanel;


    [Header("BalanceSheetPanel")]
    public RectTransform BalanceSheetHolder;
    public GridLayoutGroup BalanceSheetElementsGrid;
    /// <summary>
    /// Layout insets for the balance-sheet grid; OnScreenChanged subtracts left, right and two
    /// horizontal gaps from the panel width before splitting it into three columns.
    /// </summary>
    [Serializable]
    public struct Padding
    {
        public float left;
        public float right;
        public float top;
        public float bottom;
        public float spacingX;
        public float spacingY;
    }
    public Padding BalanceSheetElementPadding;
    public BalanceSheet balanceSheet;


    [Header("TransactionAnalitics")]
    public RectTransform TransactionAnalyticsHolder;
    public RectTransform TransactionPanel;
    public RectTransform SalesAnalyticsPanel;
    public TransactionTable table;
    public RectTransform tableContentHolder;
    public GameObject billInfoObject;
    public TMP_Dropdown transactionFilterDropdown;
    public GameObject LoadingBarTransaction;
    public GameObject NoTransactionImage;

    [Header("AssetsShow")]
    public TMP_Text InventoryValueShow;
    public TMP_Text OtherAssetsShow;
    public TMP_Text CashInHandShow;

    [Header("LiabilitiesShow")]
    public TMP_Text AccountsPayableShow;
    public TMP_Text OtherLiabilitiesShow;
    public TMP_Text TaxPayableShow;

    [Header("Equity Show")]
    public TMP_Text TotalAssetsShow;
    public TMP_Text TotalLiabilitiesShow;
    public TMP_Text EquityShow;
    public PieChart EquityChart;

    [Header("Alerts")]
    public TMP_Text AlertTitleShow;
    public TMP_Dropdown AlertDropdown;
    public GameObject DuePaymentAlerts;
    public GameObject InventoryAlerts;
    public GameObject OtherAlerts;

    public void OnEnable()
    {
        // Layout is applied once here as well as on each later resize, so the grid is sized even
        // if no resize event fires.
        ApplicationManager.OnScreenResized += OnScreenChanged;
        OnScreenChanged();
    }

    private IEnumerator Start()
    {
        // Both waits are needed because the request URL built later uses
        // DatabaseManager.instance.UserId.
        yield return new WaitUntil(() => DatabaseManager.instance != null);
        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);
        LoadRecentTransactions();
        // PlayerPrefs.GetInt returns 0 when the key was never saved, so the first alert type is
        // shown by default.
        AlertDropdown.value = PlayerPrefs.GetInt("DefaultAlertType");

    }

    public void OnAlertTypeChanged()
    {
        PlayerPrefs.SetInt("DefaultAlertType", AlertDropdown.value);
    }

    private void Update()
    {
        if (!isAndroid)
        {
            // Exactly one of the three alert groups is made active to match dropdown indices 0, 1
            // and 2; any other index leaves the groups as they were.
            AlertTitleShow.text = AlertDropdown.options[AlertDropdown.value].text;
            if (AlertDropdown.value == 0)
            {
                DuePaymentAlerts.SetActive(true);
                InventoryAlerts.SetActive(false);
                OtherAlerts.SetActive(false);
            }
            if (AlertDropdown.value == 1)
            {
                DuePaymentAlerts.SetActive(false);
                InventoryAlerts.SetActive(true);
                OtherAlerts.SetActive(false);
            }
            if (AlertDropdown.value == 2)
            {
                DuePaymentAlerts.SetActive(false);
                InventoryAlerts.SetActive(false);
                OtherAlerts.SetActive(true);
            }
       }
        // All totals are rebuilt from scratch every frame, so edits to balanceSheetData show up on
        // the next frame without any notification.
        double inventoryValue = balanceSheet.balanceSheetData.inventoryValue;
        double cashInHand = balanceSheet.balanceSheetData.cash;
        // Asset data
        double assetAccounts = balanceSheet.balanceSheetData.totalDuesIn;
        foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> data in balanceSheet.balanceSheetData.AccountsRecievable)
        {
            assetAccounts += data.Value.amount;
        }

        // Asset data
        double fixedAssets = 0;
        foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> data in balanceSheet.balanceSheetData.FixedAssets)
        {
            fixedAssets += data.Value.amount;
        }

        // Asset data
        double investments = 0;
        foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> data in balanceSheet.balanceSheetData.Investments)
        {
            investments += data.Value.amount;
        }
        // Other assets are receivables plus fixed assets plus investments, for example 500 + 2000
        // + 300 = 2800.
        double otherAssets = assetAccounts + fixedAssets + investments;

        // Liability Data
        double liaAccounts = balanceSheet.balanceSheetData.totalDuesOut;
        double liaCapital = 0;
        double taxLiability = 0;
        double loansLiability = 0;
        double additionalLiability = 0;
        foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> data in balanceSheet.balanceSheetData.AccountsPayable)
        {
            liaAccounts += data.Value.amount;
        }

        // Liability Data
        foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> data in balanceSheet.balanceSheetData.Capital)
        {
            liaCapital += data.Value.amount;
        }

        // Liability Data
        foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> data in balanceSheet.balanceSheetData.TaxPayable)
        {
            taxLiability += data.Value.amount;
        }

        // Liability Data
        foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> data in balanceSheet.balanceSheetData.Loans)
        {
            loansLiability += data.Value.amount;
        }

        // Liability Data
        foreach (KeyValuePair<string, BalanceSheetData.EntryInfo> data in balanceSheet.balanceSheetData.AdditionalLiabilities)
        {
            additionalLiability += data.Value.amount;
        }
        // Capital, loans and additional liabilities are combined into the single "other
        // liabilities" figure; tax is kept apart for its own label.
        double liaOthAssets = liaCapital + loansLiability + additionalLiability;


        InventoryValueShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(inventoryValue);
        OtherAssetsShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(otherAssets);
        CashInHandShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(cashInHand);

        AccountsPayableShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(liaAccounts);
        OtherLiabilitiesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(liaOthAssets);
        TaxPayableShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(taxLiability);

        // For example inventory 1000, cash 400 and other assets 2800 give 4200; with tax 100,
        // payables 600 and other liabilities 1500 the liabilities total 2200 and equity is 4200 -
        // 2200 = 2000, which may go negative.
        double TotalAssetsValue = inventoryValue + cashInHand + otherAssets;
        double TotalLiabilitiesValue = taxLiability + liaAccounts + liaOthAssets;
        // The chart is expected to hold at least two entries: index 0 receives assets and index 1
        // receives liabilities.
        EquityChart.chartInfo[0].value = TotalAssetsValue;
        EquityChart.chartInfo[1].value = TotalLiabilitiesValue;
        double TotalEquity = TotalAssetsValue - TotalLiabilitiesValue;

        TotalAssetsShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(TotalAssetsValue);
        TotalLiabilitiesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(TotalLiabilitiesValue);
        EquityShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(TotalEquity);
    }

    private void OnScreenChanged()
    {
        // With a 1200-wide panel, left and right 20 and spacingX 10, this gives 1200 - 20 - 20 -
        // 20 = 1140, so each of the three cells is 380 wide.
        float BalanceSheetElementWidth = DashboardPanel.rect.width - BalanceSheetElementPadding.left - BalanceSheetElementPadding.right - 2 * BalanceSheetElementPadding.spacingX;
        BalanceSheetElementsGrid.cellSize = new Vector2(BalanceSheetElementWidth / 3, BalanceSheetElementsGrid.cellSize.y);


        // The transaction panel spans two cells plus the grid's own horizontal spacing (380 * 2 +
        // 10 = 770 with spacing 10), and the sales panel spans one cell.
        float width = (BalanceSheetElementWidth / 3) * 2 + BalanceSheetElementsGrid.spacing.x;
        float width1 = (BalanceSheetElementWidth / 3);
        TransactionPanel.sizeDelta = new Vector2(width, TransactionPanel.sizeDelta.y);
        SalesAnalyticsPanel.sizeDelta = new Vector2(width1, SalesAnalyticsPanel.sizeDelta.y);
    }

    public void LoadRecentTransactions()
    {
        // Date keys are day, month and year concatenated as plain numbers without padding or
        // separators, so 5 March 2024 becomes "532024".
        string datewise = DateTime.Now.Day.ToString()
            + DateTime.Now.Month.ToString()
            + DateTime.Now.Year.ToString();
        StartCoroutine(LoadRecentTransactionsAsync(datewise));
    }

    /// <summary>
    /// Clears the table, builds the list of date keys picked by the filter dropdown, fetches each
    /// date in turn, and adds one row per bill found.
    /// </summary>
    public IEnumerator LoadRecentTransactionsAsync(string billDate)
    {
        for (int i = 0; i < tableContentHolder.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, and the web requests below yield, so
            // the old rows are gone before the final child count is checked.
            Destroy(tableContentHolder.GetChild(i).gameObject);
        }
        LoadingBarTransaction.SetActive(true);
        List<string> datesToLoad = new List<string>();
        // Filter 0 loads today only.
        if (transactionFilterDropdown.value == 0)
        {
            datesToLoad.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
        }
        if (transactionFilterDropdown.value == 1)
        {
            // Filter 1 loads the current week: the loop walks back from today one day at a time,
            // adding each key and stopping once Monday has been added, so a Wednesday yields
            // Wednesday, Tuesday and Monday.
            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday)
            {
                datesToLoad.Add(DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
            else
            {
                for (DateTime dt = DateTime.Now; ; dt = dt.AddDays(-1))
                {
                    datesToLoad.Add(dt.Day.ToString() + dt.Month.ToString() + dt.Year.ToString());
                    if (dt.DayOfWeek == DayOfWeek.Monday)
                    {
                        break;
                    }
                }
            }
        }
        if (transactionFilterDropdown.value == 2)
        {
            // Filter 2 loads every day of the current month from the 1st up to today.
            for (int i = 1; i <= DateTime.Now.Day; i++)
            {
                datesToLoad.Add(i.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString());
            }
        }
        NoTransactionImage.SetActive(false);
        for (int i = 0; i < datesToLoad.Count; i++)
        {
            // Requests are sent one after another, each yielding until it finishes, so the loading
            // bar stays up for the sum of all request times.
            string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId +"/SoftwareDetails/DatewiseBills/"+ datesToLoad[i] + ".json";
            using (UnityWebRequest req = UnityWebRequest.Get(url))
            {
                yield return req.SendWebRequest();
                // Failed requests are skipped without a message, so an unreachable date just
                // contributes no rows.
                if (req.result == UnityWebRequest.Result.Success)
                {
                    var result = req.downloadHandler.text;
                    // A body of "null" or empty text means there are no bills for that date.
                    if (result != null && result != "null" && result != string.Empty)
                    {
                        Dictionary<string, string> billTypes = new Dictionary<string, string>();
                        // The document maps bill number to bill type; each pair becomes one table
                        // row.
                        billTypes = JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                        if (billTypes != null)
                        {
                            foreach (KeyValuePair<string, string> billTy in billTypes)
                            {
                                GameObject obj = Instantiate(billInfoObject);
                                obj.transform.SetParent(tableContentHolder, false);
                                // Each new row is moved to the top, so rows from later entries of
                                // datesToLoad appear above earlier ones.
                                obj.transform.SetSiblingIndex(0);
                                // The row's TransactionTable gets the main canvas and the content
                                // holder so it can work with the surrounding table.
                                obj.GetComponent<TransactionTable>().mainCanvas = ApplicationManager.instance.mainCanvas;
                                obj.GetComponent<TransactionTable>().TableHolder = tableContentHolder;
                                RecentTransactionsTableElement recent = obj.GetComponent<RecentTransactionsTableElement>();
                                recent.billNumber = billTy.Key;
                                recent.billType = billTy.Value;
                            }
                        }
                    }
                }
            }
        }
        LoadingBarTransaction.SetActive(false);
        // The placeholder image is shown only when no date produced a row.
        if (tableContentHolder.childCount == 0)
        {
            NoTransactionImage.SetActive(true);
        }
    }
}
