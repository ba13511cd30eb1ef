/*
 * Builds and filters a product search list used by billing, production or the AI purchase page.
 * OnEnable starts a coroutine that clears BillingContentHolder and spawns one ProductElement per
 * product in AddProduct.instance.products, ten per frame, wiring each row to billingManager or
 * AIPurcahsePageManageItem by the page flags. onSearch starts a coroutine that shows or hides each
 * row by a case-insensitive match on name, brand or description, again ten rows per frame. Update
 * shows the results once the text is longer than two characters, hides them when it is empty, and
 * caps the scroll view height.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ProductSearchPage : MonoBehaviour
{
    public RectTransform BillingContentHolder;
    public TMP_InputField SearchBox;
    public GameObject ProductElement;
    public BillingManager billingManager;
    public GameObject searchProductPage;
    float t;
    public float searchInterval;
    public RectTransform ScrollView;
    public float maximumScrollViewHeight;
    public float spacing = 30;
    public bool isProductionPage;
    public bool isAIPurchasePage;
    public ManageItemPage AIPurcahsePageManageItem;

    public bool isAndroid;

    void OnEnable()
    {
        StopCoroutine(SpawnElementsAsync());
        StartCoroutine(SpawnElementsAsync());
    }

    IEnumerator SpawnElementsAsync()
    {
        // Old rows are destroyed only at the end of the frame, so they stay children of the holder
        // while the first ten new rows are added.
        for(int i = 0; i < BillingContentHolder.childCount; i++)
        {
            Destroy(BillingContentHolder.GetChild(i).gameObject);
        }

        int _index = 0;
        for (int i = 0; i < AddProduct.instance.products.Count; i++)
        {
            GameObject _ProductElement = Instantiate(ProductElement);
            _ProductElement.transform.SetParent(BillingContentHolder, false);
            ProductElement _data = _ProductElement.GetComponent<ProductElement>();
            _data.productName.text = AddProduct.instance.products[i].Name;
            _data.brandName.text = AddProduct.instance.products[i].BrandName;
            _data.ExtraDescription.text = AddProduct.instance.products[i].Description;
            _data.price.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(AddProduct.instance.products[i].RetailSellPrice);
            // The search filter and batch selection both read the product back through this list
            // position.
            _data.index = i;
            _data.productNumber = AddProduct.instance.products[i].ProductNumber;
            if(!isProductionPage && !isAIPurchasePage)
            {
                _data.billingManager = billingManager;
            }
            if(isAIPurchasePage)
            {
                _data.manageItemAiPurchasePage = AIPurcahsePageManageItem;
            }
            _data.product = AddProduct.instance;
            // Rows stay hidden until a search shows them; the production page and Android show
            // every row at once.
            if(!isProductionPage && !isAndroid)
            {
                _ProductElement.SetActive(false);
            }

            _index++;
            // Example: 25 products spawn across three frames, as 10, 10 and 5.
            if(_index == 10)
            {
                yield return null;
                _index = 0;
            }
        }
    }

    /// <summary>
    /// Needs at least eight characters: "ABCDEFGH" becomes "AB/CD/EFGH", extra characters are
    /// dropped, and shorter input throws IndexOutOfRangeException.
    /// </summary>
    public string FormatExpirydaate(string input)
    {
        if(input != "" && input != null)
        {
            Debug.Log(input);
            char[] chars = input.ToCharArray();
            return (chars[0] + "" + chars[1]) + "/" + chars[2] + chars[3] + "/" + chars[4] + chars[5] + chars[6] + chars[7];
        }
        else
        {
            return "";
        }

    }

    void Update()
    {
        // One or two characters leave the page as it was.
        if(SearchBox.text == string.Empty)
        {
            searchProductPage.SetActive(false);
        }
        else
        {
            if(SearchBox.text.Length > 2)
            {
                searchProductPage.SetActive(true);
                // Example: content 1200 tall with a maximum of 600 gives 600, and content 300 tall
                // gives 300.
                ScrollView.sizeDelta = new Vector2(ScrollView.sizeDelta.x, Mathf.Clamp(BillingContentHolder.sizeDelta.y, 0, maximumScrollViewHeight));
            }
        }
    }

    public void onSearch()
    {
        StopCoroutine(searchAsync());
        StartCoroutine(searchAsync());
    }

    public IEnumerator searchAsync()
    {
        int index = 0;
        for(int i = 0; i < BillingContentHolder.childCount; i++)
        {
            // Read for each row, so a text change during the run applies to the rows that follow.
            string searchTerm = SearchBox.text;
            bool shouldRender = false;

            Product product = AddProduct.instance.products[BillingContentHolder.GetChild(i).GetComponent<ProductElement>().index];

            // A match in any of the three fields shows the row, and an empty term matches every
            // row.
            if(product.Name.Contains(searchTerm, System.StringComparison.OrdinalIgnoreCase))
            {
                shouldRender = true;
            }
            if(product.BrandName.Contains(searchTerm, System.StringComparison.OrdinalIgnoreCase))
            {
                shouldRender = true;
            }
            if(product.Description.Contains(searchTerm, System.StringComparison.OrdinalIgnoreCase))
            {
                shouldRender = true;
            }
    
            if(shouldRender)
            {
                BillingContentHolder.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                BillingContentHolder.GetChild(i).gameObject.SetActive(false);
            }
            index++;
            // Yields after every ten rows, so long lists are filtered over several frames.
            if(index == 10)
            {
                index = 0;
                yield return null;
            }
        }
    }
}
