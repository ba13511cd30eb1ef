/*
 * A bank account as stored: its fixed details, plus its transactions keyed by a string, each a
 * TransactionDetails record.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BankAccountData
{
    public Details AccountDetails = new Details();
    /// <summary>
    /// Left null when none are set, unlike AccountDetails, which is created with the object.
    /// </summary>
    public Dictionary<string, TransactionDetails> Transactions;

    [Serializable]
    public class Details
    {
        public string accountID;
        public string AccountName;
        public string AccountHolderName;
        public string AccountNumber;
        public string IFSCCode;
        public double OpeningBalance;
    }
}
