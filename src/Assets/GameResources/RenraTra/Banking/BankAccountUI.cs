/*
 * Drives one account card in a list of accounts. On start it fills the labels from the bound
 * BankAccountData unless the card is the cash card, and its button handlers forward to the
 * BankDetailsPage and BankingPage singletons. Selecting a card shows its details and highlights it
 * among its siblings. Recording a payment preselects the account in the shared dropdown, and
 * deletion goes through a confirmation panel whose callback sends the delete request.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;


public class BankAccountUI : MonoBehaviour
{
    public BankAccountData account;
    public TMP_Text AccountNameShow;
    public TMP_Text BalanceShow;
    public TMP_Text AccountNumberShow;
    public TMP_Text AccountHolderShow;
    public GameObject transactionElement;

    public bool isCash;
    public RectTransform TransactionHolder;
    private IEnumerator Start()
    {
        if (!isCash)
        {
            AccountNameShow.text = account.AccountDetails.AccountName;
            // The number assignment is wrapped so that a failure there does not stop the holder
            // and balance labels from being set.
            try { AccountNumberShow.text = account.AccountDetails.AccountNumber; } catch { }
            AccountHolderShow.text = account.AccountDetails.AccountHolderName;
            BalanceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(account.AccountDetails.OpeningBalance);
        }
        // The coroutine then waits until the account has at least one transaction, and nothing
        // runs after the wait.
        yield return new WaitUntil(() => account.Transactions != null && account.Transactions.Count > 0);
    }

    public void LoadTransactions()
    {
        BalanceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(account.AccountDetails.OpeningBalance);
        // Marks the card as cash with the id "Cash", which both RecordNewPayment methods test to
        // pick the "Cash" dropdown option.
        account.AccountDetails.accountID = "Cash";
        account.AccountDetails.AccountName = "Cash";
    }

    public void RecordNewPayment()
    {
        BankDetailsPage.instance.NewPaymentPanel.SetActive(true);

        int accountIndex = 0;

        if (account.AccountDetails.accountID == "Cash")
        {
            for (int i = 0; i < BankDetailsPage.instance.AccountSelectDropdown.options.Count; i++)
            {
                if (BankDetailsPage.instance.AccountSelectDropdown.options[i].text == "Cash")
                {
                    accountIndex = i;
                    break;
                }
            }
        }
        else
        {
            // The position of the matching account in BankingPage.instance.accounts is used
            // directly as the dropdown index, so it relies on the options being in the same order.
            // If nothing matches, index 0 stays.
            for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
            {
                if (BankingPage.instance.accounts[i].AccountDetails.accountID == account.AccountDetails.accountID)
                {
                    accountIndex = i;
                    break;
                }
            }
        }

        BankDetailsPage.instance.AccountSelectDropdown.value = accountIndex;
        BankDetailsPage.instance.AccountSelectDropdown.RefreshShownValue();
    }

    public void OpenBankDetails()
    {
        BankDetailsPage.instance.ShowBankingPage(account);
        Transform transform = this.transform.parent;
        // Every sibling button, this one included, is first reset to its normal colour, and then
        // this card alone gets its pressed colour.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).GetComponent<UnityEngine.UI.Button>() != null)
                transform.GetChild(i).GetComponent<UnityEngine.UI.Button>().targetGraphic.color = transform.GetChild(i).GetComponent<UnityEngine.UI.Button>().colors.normalColor;
        }
        GetComponent<UnityEngine.UI.Image>().color = GetComponent<UnityEngine.UI.Button>().colors.pressedColor;
    }


    /// <summary>
    /// Masks all but the last four characters with asterisks, so "12345678" becomes "****5678".
    /// Inputs of fewer than four characters come back unchanged.
    /// </summary>
    public string getHiddenNumber(string input)
    {
        if (input.Length < 4)
        {
            return input;
        }

        string hiddenPart = "";
        for (int i = 0; i < input.Length - 4; i++)
        {
            hiddenPart += "*";
        }

        for (int i = input.Length - 4; i < input.Length; i++)
        {
            hiddenPart += input[i];
        }

        return hiddenPart;
    }

    public void EditAccount()
    {
        BankingPage.instance.OpenEditAccountPage(account.AccountDetails.accountID);
    }

    public void DeleteAccount()
    {
        // Passes ConfirmDeleteAccount as the callback, so the delete request is sent from there
        // rather than here.
        ApplicationManager.instance.OpenConfirmationPanel("Delete bank account", "Are you sure you want to delete " + account.AccountDetails.AccountName + "? This action can't be undone", "Delete", ConfirmDeleteAccount);
    }

    public void ConfirmDeleteAccount()
    {
        BankingPage.instance.requestDeleteAccount(account.AccountDetails.accountID);
    }


}
