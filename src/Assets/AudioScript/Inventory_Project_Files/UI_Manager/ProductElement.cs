/*
 * One row of a product search list, filled in by ProductSearchPage with the product's list index
 * and ProductNumber. Selecting it either passes the product straight to BillingManager or
 * ManageItemPage with batch id "0", or, when the product has batches, spawns a default batch row
 * plus one row per batch under batchesHolder and disables its own button. While batches show,
 * FixedUpdate grows the row to fit them. Each batch row gets a reference back to this element, and
 * SelectProductWithBatch and AddItemWithBatchAiPurchasePage take a chosen batch id. OnDisable
 * removes the batch rows and re-enables the button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProductElement : MonoBehaviour
{
    public TMP_Text productName;
    public TMP_Text brandName;
    public TMP_Text ExtraDescription;
    public TMP_Text price;
    public int index;
    public string productNumber;
    public BillingManager billingManager;
    public AddProduct product;

    public GameObject BatchShowElement;
    public RectTransform batchesHolder;
    public bool batchesShowing;

    public ManageItemPage manageItemAiPurchasePage;

    public GameObject ProductSearchPage;
    /// <summary>
    /// Row height before batch rows are added; FixedUpdate adds the holder's height to it.
    /// </summary>
    float defaultHeight;
    // Start is called before the first frame update
    void Start()
    {
        // Throws a NullReferenceException if no ancestor has a ProductSearchPage.
        ProductSearchPage = transform.GetComponentInParent<ProductSearchPage>().gameObject;
    }

    public void selectProduct()
    {
        // Captured before any batch rows exist, so the resize in FixedUpdate starts from the
        // collapsed height.
        defaultHeight = GetComponent<RectTransform>().sizeDelta.y;
        // The lookup goes by ProductNumber, while the bill call below passes the list index;
        // ProductSearchPage sets both from the same product.
        if(searchProduct(productNumber).batches.Count == 0)
        {
            // "0" is the id of the product's own default stock, the same id the default batch row
            // below carries.
            billingManager.AddBillFromProductList(index, "0");
            // Empty search text makes the ProductSearchPage Update hide the results page.
            billingManager.GetComponent<ProductSearchPage>().SearchBox.text = string.Empty;
        }
        else
        {
            // The default batch row takes the product's own expiry date and retail price and comes
            // before the dictionary batches.
            GameObject p = Instantiate(BatchShowElement);
            p.transform.SetParent(batchesHolder,false);
            BatchElementUI_Billing data = p.GetComponent<BatchElementUI_Billing>();
            data.BatchName.text = "Default batch";
            data.ExpiryDate.text = searchProduct(productNumber).ExpiryDate + "";
            data.PriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(searchProduct(productNumber).RetailSellPrice);
            data.batchId = "0";
            data.productElement = this;
            foreach(AddProduct.BatchDetails _data in searchProduct(productNumber).batches.Values)
            {
                GameObject k = Instantiate(BatchShowElement);
                k.transform.SetParent(batchesHolder,false);
                BatchElementUI_Billing dat = k.GetComponent<BatchElementUI_Billing>();
                dat.BatchName.text = _data.batchName;
                dat.ExpiryDate.text = _data.expiryDate;
                dat.PriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(_data.price);
                dat.batchId = _data.batchId;
                dat.productElement = this;
            }
            batchesShowing = true;
            // Keeps a second click from adding a duplicate set of batch rows; OnDisable turns the
            // button back on.
            GetComponent<Button>().interactable = false;
        }
        Canvas.ForceUpdateCanvases();
    }

    public Product searchProduct(string productNumber)
    {
        foreach(Product data in AddProduct.instance.products)
        {
            if(data.ProductNumber == productNumber)
            {
                return data;
            }
        }
        // An unmatched number yields a new Product instead of null.
        return new Product();
    }

    public void SelectProductWithBatch(string batchId)
    {
        billingManager.AddBillFromProductList(index, batchId);
        billingManager.GetComponent<ProductSearchPage>().SearchBox.text = string.Empty;
    } 

    void OnDisable()
    {
        // Destroy takes effect at the end of the frame, so childCount stays fixed and every index
        // stays valid during the loop.
        for(int i = 0; i < batchesHolder.childCount; i++)
        {
            Destroy(batchesHolder.GetChild(i).gameObject);
        }
        GetComponent<Button>().interactable = true;
    }

    void FixedUpdate()
    {
        if(batchesShowing)
        {
            // Example: a default height of 80 and a holder 240 tall give a row height of 320,
            // recomputed on every physics step.
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, defaultHeight + batchesHolder.rect.height);
        }
    }

    public void AddProductionItem()
    {
        product.addProductionItem(index);
        manageItemAiPurchasePage.SingleProductSearchBar.text = string.Empty;
    }

    public void AddItemWithBatchAiPurchasePage(string batchId)
    {
        // The stored index goes straight into the product list, so it relies on the list order at
        // the time the rows were spawned.
        manageItemAiPurchasePage.SelectSingleProduct(AddProduct.instance.products[index], batchId);
        manageItemAiPurchasePage.SingleProductSearchBar.text = string.Empty;
    }

    public void AddItemToAISearchPage()
    {
        // Same batch expansion as selectProduct, but the no-batch case goes to
        // ManageItemPage.SelectSingleProduct with id "0", and neither the search box nor the
        // canvas is touched.
        defaultHeight = GetComponent<RectTransform>().sizeDelta.y;
        if(searchProduct(productNumber).batches.Count == 0)
        {
            manageItemAiPurchasePage.SelectSingleProduct(AddProduct.instance.products[index], "0");
        }
        else
        {
            GameObject p = Instantiate(BatchShowElement);
            p.transform.SetParent(batchesHolder,false);
            BatchElementUI_Billing data = p.GetComponent<BatchElementUI_Billing>();
            data.BatchName.text = "Default batch";
            data.ExpiryDate.text = searchProduct(productNumber).ExpiryDate + "";
            data.PriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(searchProduct(productNumber).RetailSellPrice);
            data.batchId = "0";
            data.productElement = this;
            foreach(AddProduct.BatchDetails _data in searchProduct(productNumber).batches.Values)
            {
                GameObject k = Instantiate(BatchShowElement);
                k.transform.SetParent(batchesHolder,false);
                BatchElementUI_Billing dat = k.GetComponent<BatchElementUI_Billing>();
                dat.BatchName.text = _data.batchName;
                dat.ExpiryDate.text = _data.expiryDate;
                dat.PriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(_data.price);
                dat.batchId = _data.batchId;
                dat.productElement = this;
            }
            batchesShowing = true;
            GetComponent<Button>().interactable = false;
        }
    }
}
