/*
 * Passes the row's batchId to its ProductElement, through either SelectProductWithBatch or
 * AddItemWithBatchAiPurchasePage, depending on which handler is wired.
 */
using TMPro;
using UnityEngine;

public class BatchElementUI_Billing : MonoBehaviour {

    public TMP_Text BatchName;
    public TMP_Text ExpiryDate;
    public TMP_Text PriceShow;

    public string batchId;

    public ProductElement productElement;
    public void selectBatch() {
        productElement.SelectProductWithBatch(batchId);
    }

    public void SelectBatchOnAiPurchasePage() {
        productElement.AddItemWithBatchAiPurchasePage(batchId);
    }
}
