/*
 * Manages a tab bar of open bills. Each bill is a BillPrefab instance under BillHolder, paired
 * with a MinimizedBill tab under billHolderBars, and each side holds a reference to the other.
 * AddBill hides all existing bills and clears tab highlights, creates the new pair, slots the tab
 * just before the bar's last child and records it in BillTabs. OpenBill shows one bill, highlights
 * its tab and hides the rest. Outside WebGL, Update resizes every tab each frame to share the bar
 * width, and full records whether the tabs are squeezed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MultipleBillingPanel : MonoBehaviour
{

    public RectTransform billHolderBars;
    public GameObject minimizedBillElement;

    public RectTransform AddButton;

    public float maxBillElementLength, miniBillElementLength;

    public GameObject BillPrefab;

    public RectTransform BillHolder;


    [Header("Beautification")]
    public Sprite SelectedMinimizedBillSprite;

    public bool full = false;

    public List<GameObject> BillTabs = new List<GameObject>();


    void Update()
    {
        if (Application.platform != RuntimePlatform.WebGLPlayer)
        {
            // The add button is one of the bar's children, so one is subtracted to count tabs;
            // with no tabs the float division gives infinity, and a positive space clamps to
            // maxBillElementLength.
            int maxBillValue = billHolderBars.childCount - 1;
            float addButtonOffset = AddButton.rect.width;
            float TotalAvaialableSpace = billHolderBars.rect.width - addButtonOffset; // remove the add button from available space

            // Example: a 800-wide bar with a 100-wide add button and 4 tabs gives 700 / 4 = 175
            // per tab, then kept within the min and max lengths.
            float expectedWidthPerElement = Mathf.Clamp(TotalAvaialableSpace / maxBillValue, miniBillElementLength, maxBillElementLength);

            // AddBill reads full to decide whether a new tab plays its animation.
            if (expectedWidthPerElement < maxBillElementLength)
            {
                full = true;
            }
            else
            {
                full = false;
            }

            for (int i = 0; i < billHolderBars.childCount; i++)
            {
                if (billHolderBars.GetChild(i).gameObject != AddButton.gameObject)
                {
                    // Only the width changes; each tab keeps its own height.
                    billHolderBars.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(expectedWidthPerElement, billHolderBars.GetChild(i).GetComponent<RectTransform>().sizeDelta.y);
                }
            }
        }
    }


    public void openDefaultBill()
    {
        if (BillTabs.Count > 0)
        {
            // Opens the first tab's bill; does nothing with no tabs.
            BillTabs[0].GetComponent<MinimizedBill>().openBill();
        }
    }

    public void AddBill()
    {
        for (int i = 0; i < billHolderBars.transform.childCount; i++)
        {
            if (billHolderBars.transform.GetChild(i).GetComponent<MinimizedBill>() != null)
            {
                // Drops the selected look from every existing tab, because the new bill becomes
                // the visible one.
                billHolderBars.transform.GetChild(i).GetComponent<Image>().sprite = null;
            }
        }

        for (int i = 0; i < BillHolder.childCount; i++)
        {
            if (BillHolder.GetChild(i).gameObject.GetComponent<BillingManager>() != null)
            {
                // Only children with a BillingManager are hidden, so other objects under
                // BillHolder stay as they are.
                BillHolder.GetChild(i).gameObject.SetActive(false);
            }
        }

        GameObject newBill = Instantiate(BillPrefab);
        newBill.transform.SetParent(BillHolder.transform, false);
        // Index 1 puts the new bill right after BillHolder's first child.
        newBill.transform.SetSiblingIndex(1);

        GameObject newBillPanel = Instantiate(minimizedBillElement);
        newBillPanel.transform.SetParent(billHolderBars, false);
        // After parenting, childCount - 2 places the tab just before the last child. Example: with
        // one old tab and the add button, the new tab goes to index 1 and the add button stays
        // last.
        newBillPanel.transform.SetSiblingIndex(billHolderBars.childCount - 2);

        newBillPanel.GetComponent<MinimizedBill>().respectiveBill = newBill;
        // The count includes the add button, so in a bar holding only the add button the first
        // bill is titled Invoice 2.
        newBillPanel.GetComponent<MinimizedBill>().title.text = "Invoice " + billHolderBars.childCount.ToString();

        newBillPanel.GetComponent<MinimizedBill>().billingTabBar = this;

        newBillPanel.GetComponent<MinimizedBill>().TabsHolder = gameObject;

        // Two-way link: the tab reaches its bill through respectiveBill, and the bill reaches its
        // tab through MinimizedBillingUI.
        newBill.GetComponent<BillingManager>().MinimizedBillingUI = newBillPanel;
        newBill.GetComponent<BillingManager>().currentBill = newBill;

        // When tabs have room, the animator runs for a quarter second and is then stopped by
        // turnoffAnimator; when full, it is disabled at once.
        if (!full)
        {
            StartCoroutine(turnoffAnimator(newBillPanel.GetComponent<Animator>()));
        }
        else
        {
            newBillPanel.GetComponent<Animator>().enabled = false;
        }

        BillTabs.Add(newBillPanel);


    }

    /// <summary>
    /// Same steps as AddBill(), but returns the new bill's BillingManager so the caller can fill
    /// it.
    /// </summary>
    public BillingManager AddBill(bool returnBill)
    {
        for (int i = 0; i < billHolderBars.transform.childCount; i++)
        {
            if (billHolderBars.transform.GetChild(i).GetComponent<MinimizedBill>() != null)
            {
                billHolderBars.transform.GetChild(i).GetComponent<Image>().sprite = null;
            }
        }

        for (int i = 0; i < BillHolder.childCount; i++)
        {
            if (BillHolder.GetChild(i).gameObject.GetComponent<BillingManager>() != null)
            {
                BillHolder.GetChild(i).gameObject.SetActive(false);
            }
        }

        GameObject newBill = Instantiate(BillPrefab);
        newBill.transform.SetParent(BillHolder.transform, false);
        newBill.transform.SetSiblingIndex(1);

        GameObject newBillPanel = Instantiate(minimizedBillElement);
        newBillPanel.transform.SetParent(billHolderBars, false);
        newBillPanel.transform.SetSiblingIndex(billHolderBars.childCount - 2);

        newBillPanel.GetComponent<MinimizedBill>().respectiveBill = newBill;
        newBillPanel.GetComponent<MinimizedBill>().title.text = "Invoice " + billHolderBars.childCount.ToString();

        newBillPanel.GetComponent<MinimizedBill>().billingTabBar = this;

        newBillPanel.GetComponent<MinimizedBill>().TabsHolder = gameObject;

        newBill.GetComponent<BillingManager>().MinimizedBillingUI = newBillPanel;
        newBill.GetComponent<BillingManager>().currentBill = newBill;

        if (!full)
        {
            StartCoroutine(turnoffAnimator(newBillPanel.GetComponent<Animator>()));
        }
        else
        {
            newBillPanel.GetComponent<Animator>().enabled = false;
        }

        BillTabs.Add(newBillPanel);
        return newBill.GetComponent<BillingManager>();
    }


    public void OpenBill(GameObject bill, Image thisTab)
    {
        for (int i = 0; i < billHolderBars.childCount; i++)
        {
            Image tabImage = billHolderBars.GetChild(i).GetComponent<Image>();
            MinimizedBill minimizedBill = billHolderBars.GetChild(i).GetComponent<MinimizedBill>();

            // If there is a minimizedbill element, only then do these steps
            if (minimizedBill != null)
            {
                // Matching is by bill GameObject: the tab whose respectiveBill equals bill gets
                // SelectedMinimizedBillSprite, and every other tab is cleared and its bill hidden.
                if (minimizedBill.respectiveBill == bill)
                {
                    tabImage.sprite = SelectedMinimizedBillSprite;
                    bill.SetActive(true);
                }
                else
                {
                    tabImage.sprite = null;
                    minimizedBill.respectiveBill.SetActive(false);
                }
            }
        }
    }


    public IEnumerator turnoffAnimator(Animator animator)
    {
        yield return new WaitForSeconds(0.25f); // wait for a quarter of a second and then turn off the animator for editing value
        animator.enabled = false;
    }
}
