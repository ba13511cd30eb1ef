/*
 * A transaction row in a bill; RemoveItem takes it out of the BillingManager's transactionDetails
 * list, if present, and destroys it.
 */
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

public class TransactionDetailsBilling : MonoBehaviour
{
    public TransactionDetails transcationDeteails;

    public TMP_Text AccountNameShow, SourceShow, AmountShow;

    public BillingManager billManager;

    public void RemoveItem()
    {
        if (billManager.transactionDetails.Contains(this))
        {
            billManager.transactionDetails.Remove(this);
        }
        Destroy(gameObject);
    }
}
