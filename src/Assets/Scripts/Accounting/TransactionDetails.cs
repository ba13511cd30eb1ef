/*
 * One bank transaction as stored: its party, source code, links to a bank account and a bill, and
 * the closing balance after it.
 */
using System;

[Serializable]
public class TransactionDetails
{
    public string TransactionID;
    public double amount;
    public string Date;
    public string Time;
    public string partyName;
    public string partyPhone;
    public int source;
    public string remarks;
    public string bankAccountId;
    public string billId;
    public bool selfTransfer;
    public string selfTransferAccountId;
    public double closingBalance;
}
