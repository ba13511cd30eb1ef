/*
 * A minimized tab for one open bill. It opens that bill through the tab bar and, when closed,
 * discards the bill, removes the tab and falls back to the default bill.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MinimizedBill : MonoBehaviour
{
    public int respectiveBillIndex;
    public GameObject respectiveBill;
    public TMP_Text title;
    public MultipleBillingPanel billingTabBar;
    public GameObject TabsHolder;

    public void openBill()
    {
        billingTabBar.OpenBill(respectiveBill, this.GetComponent<UnityEngine.UI.Image>());
        // On Android the tab strip is hidden once a bill is opened.
        if(Application.platform==RuntimePlatform.Android)
        {
            TabsHolder.SetActive(false);
        }
    }

    private void OnEnable()
    {
    }
    public void CloseBill()
    {
        // The BillingManager is looked up anywhere under the bill page, not only on its first
        // child.
        respectiveBill.GetComponentInChildren<BillingManager>().DiscardBill();
        billingTabBar.BillTabs.Remove(this.gameObject);
        billingTabBar.openDefaultBill();        
    }
    
}
