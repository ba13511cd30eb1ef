/*
 * Defines the stored shape of the balance sheet and a row component that settles one entry's
 * amount. BalanceSheetData groups named EntryInfo records by category, and each record may carry
 * ledgers keyed by id. Entry_BalanceSheet folds an entry's ledger amounts into its base amount and
 * writes the total to the text on its second child.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using Newtonsoft.Json;
[System.Serializable]
public class BalanceSheetData
{
    public Dictionary<string, EntryInfo> AccountsRecievable = new();
    public Dictionary<string, EntryInfo> FixedAssets = new();
    public Dictionary<string, EntryInfo> Investments = new();
    [Header("Liabilities")]
    public Dictionary<string, EntryInfo> Capital = new();
    public Dictionary<string, EntryInfo> TaxPayable = new();
    public Dictionary<string, EntryInfo> AccountsPayable = new();
    public Dictionary<string, EntryInfo> Loans = new();

    public Dictionary<string, EntryInfo> AdditionalLiabilities = new();

    public double cash;
    public double totalDuesIn;
    public double inventoryValue;
    public double totalDuesOut;
    /// <summary>
    /// amount is the base value before ledgers, and Entry_BalanceSheet adds or subtracts the
    /// Ledgers amounts on top of it.
    /// </summary>
    public struct EntryInfo
    {
        public string entryName;
        public double amount;
        public int day;
        public int month;
        public int year;
        public Dictionary<string, LedgerData> Ledgers;
    }
    public struct LedgerData
    {
        public double amount;
        public string journalId;
        public string date;
        public string RespectiveAccountType;
        public string RespectiveAccountId;
        public string ledgerId;

    }


}
public class PhoneNumberData
{
    public Dictionary<string, string> Bills;  //BillId, CustomerID
    public Dictionary<string, string> DueBills;  //DueLedgerId, CustomerID
    public CustomerPersonalDetails PersonalDetails;
}
public class Entry_BalanceSheet : MonoBehaviour
{
    public BalanceSheet.EntryType entryType;
    public string dictionaryString;
    public BalanceSheetData.EntryInfo entryInfo;
    public IEnumerator Start()
    {
        // Waits one second first, so the entryType and entryInfo assigned after the component is
        // created are the ones used.
        yield return new WaitForSeconds(1);
        if (entryInfo.Ledgers != null && entryInfo.Ledgers.Count > 0)
        {
            // The three asset categories add ledger amounts and every other type subtracts them. A
            // base of 1000 with ledgers of 200 and 300 shows 1500 for FixedAssets but 500 for any
            // other type.
            if (entryType == BalanceSheet.EntryType.AccountsRecievable || entryType == BalanceSheet.EntryType.FixedAssets || entryType == BalanceSheet.EntryType.Investments)
            {
                foreach (var ledger in entryInfo.Ledgers.Values)
                {
                    entryInfo.amount += ledger.amount;
                }
            }
            else
            {
                foreach (var ledger in entryInfo.Ledgers.Values)
                {
                    entryInfo.amount -= ledger.amount;
                }
            }
            // Entries with no ledgers skip this and keep whatever the label already shows.
            transform.GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(entryInfo.amount);
        }

        Debug.Log("Calculated");
    }
}
