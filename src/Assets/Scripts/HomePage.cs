/*
 * Main screen controller. It creates sales bills, credit notes and quotations under mainCanvas and
 * handles keyboard shortcuts. Each new sales bill is paired with a minimized tab under
 * MinimizedBillsHolder. The page and the tab reference each other, and the tab's position in
 * ActiveBills is stored on it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HomePage : MonoBehaviour
{

    public Transform mainCanvas;
    [Header("Sales Bills")]
    public GameObject salesBill;
    public GameObject CreditNote;
    public GameObject BillQuotation;
    /// <summary>
    /// Minimized bill tabs in creation order; MinimizedBill.respectiveBillIndex indexes this list.
    /// </summary>
    public List<GameObject> ActiveBills;
    public GameObject MinimizedBillingUI;
    public Transform MinimizedBillsHolder;
    public GameObject AddProductPage;
    public GameObject searchBillPage;

    public static HomePage instance;
    [Header("Reactivity")]
    public RectTransform ButtonScrollHolder;
    public RectTransform ButtonContentHolder;
    public Canvas canvas;

    // Start is called before the first frame update
    void Start()
    {
        // Keeps one shared instance; a later duplicate destroys this component.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Left Control acts as the modifier for all the shortcuts below.
        if(Input.GetKey(KeyCode.LeftControl))
        {
            if(Input.GetKey(KeyCode.LeftShift))
            {
                // Ctrl+Shift+N uses GetKey, so the add-product page is activated on every frame
                // the keys are held.
                if(Input.GetKey(KeyCode.N))
                {
                    AddProductShortcut();
                }
            }
            else if(Input.GetKeyDown(KeyCode.N))
            {
                // Ctrl+N alone creates one bill for each press.
                CreateNewBillShortcut();
            }
            if(Input.GetKeyDown(KeyCode.F))
            {
                searchBillShortcut();
            }
        }
    }
    private void FixedUpdate()
    {
    }

    /// <summary>
    /// Creates the bill page, creates its tab, links each to the other, and returns the page.
    /// </summary>
    public GameObject CreateNewBill()
    {
        GameObject salespage = Instantiate(salesBill);
        salespage.transform.SetParent(mainCanvas.transform, false);
        GameObject minimizedbillingUI = Instantiate(MinimizedBillingUI);
        minimizedbillingUI.transform.SetParent(MinimizedBillsHolder, false);
        // The BillingManager must sit on the page's first child.
        salespage.transform.GetChild(0).GetComponent<BillingManager>().MinimizedBillingUI = minimizedbillingUI;
        ActiveBills.Add(minimizedbillingUI);
        minimizedbillingUI.GetComponent<MinimizedBill>().respectiveBill = salespage;
        // Example: with two bills already in ActiveBills, the new tab is added third and gets
        // index 2.
        minimizedbillingUI.GetComponent<MinimizedBill>().respectiveBillIndex = ActiveBills.Count - 1;
        return salespage;
    }
    /// <summary>
    /// Same steps as the overload above, but nothing is returned.
    /// </summary>
    public void CreateNewBill(string billnumber)
    {
        GameObject salespage = Instantiate(salesBill);
        salespage.transform.SetParent(mainCanvas.transform, false);
        GameObject minimizedbillingUI = Instantiate(MinimizedBillingUI);
        minimizedbillingUI.transform.SetParent(MinimizedBillsHolder, false);
        salespage.transform.GetChild(0).GetComponent<BillingManager>().MinimizedBillingUI = minimizedbillingUI;
        ActiveBills.Add(minimizedbillingUI);
        minimizedbillingUI.GetComponent<MinimizedBill>().respectiveBill = salespage;
        minimizedbillingUI.GetComponent<MinimizedBill>().respectiveBillIndex = ActiveBills.Count - 1;
    }
    /// <summary>
    /// Credit notes and quotations get no minimized tab and are not added to ActiveBills.
    /// </summary>
    public void CreateCreditNote()
    {
        GameObject salespage = Instantiate(CreditNote);
        salespage.transform.SetParent(mainCanvas.transform, false);
    }
    public void CreateQuotation()
    {
        GameObject salespage = Instantiate(BillQuotation);
        salespage.transform.SetParent(mainCanvas.transform, false);
    }

    /// <summary>
    /// Flips the object's active state; it checks activeInHierarchy, not activeSelf.
    /// </summary>
    public void ToggleBillListPage(GameObject objectToToggle)
    {
        if (objectToToggle.activeInHierarchy)
        {
            objectToToggle.SetActive(false);
        }
        else
        {
            objectToToggle.SetActive(true);
        }
    }

    public void AddProductShortcut()
    {        
        AddProductPage.SetActive(true);
    }
    public void CreateNewBillShortcut()
    {
        CreateNewBill();
    }
    public void searchBillShortcut()
    {
        searchBillPage.SetActive(true);
    }

}
