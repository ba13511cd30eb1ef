/*
 * Runs the inventory screen. It builds two lists of rows from AddProduct.instance.products: stock
 * rows under ChildHolder and product-info rows under ChildHolder2. It totals lifetime sales for
 * the stats labels and filters rows by search text, category or godown. Stock edits go through
 * PostDeffectiveProducts or AddQuantityData, which PUT to DatabaseManager's database URL. Only on
 * success do they update the cached product and the ChildHolder row at index childcount. Those
 * writes read ProductNumber, childcount, TotalQuantity, globaldamaged and globalmissing, so these
 * fields must describe the selected product first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Damaged and Missing are stored as strings because the object is serialized with JsonConvert
    /// and written as the product's Deffective node; PostDeffectiveProducts fills them with running
    /// totals.
    /// </summary>
    [Serializable]
    public class DamagedProducts
    {
        public string Damaged;
        public string Missing;
    }
    public int tempquantity;
    /// <summary>
    /// AddQuantityData adds each entered quantity to this running count.
    /// </summary>
    public int quantityused;
    public static InventoryManager instance;
    public GameObject errorPop;
    /// <summary>
    /// Previous damaged and missing totals of the selected product; PostDeffectiveProducts adds the
    /// newly entered field values to them.
    /// </summary>
    public int globaldamaged;
    public int globalmissing;
    /// <summary>
    /// Index under ChildHolder of the row being edited; both write callbacks update the child at
    /// this index.
    /// </summary>
    public int childcount;
    /// <summary>
    /// Key of the product being edited; it is used in the database path and to find the matching
    /// entry in AddProduct.instance.products.
    /// </summary>
    public string ProductNumber;
    /// <summary>
    /// Available quantity of the selected product, reduced by damaged plus missing and increased by
    /// added stock, then shown on its row.
    /// </summary>
    public double TotalQuantity;
    public GameObject ProductsPrefab;
    public GameObject MobileProductPrefab;
    public GameObject ChildHolder;
    public GameObject ChildHolder2;
    public GameObject productInfoChildHolder;
    public GameObject EditPanel;
    public GameObject addstockPanel;
    public GameObject ProductInformation;
    public GameObject ProductPrefab2;

    public GameObject EditStockPanel;
    public TMP_InputField DamagedField;
    public TMP_InputField MissingField;
    public TMP_InputField AddQuantity;

    public Dictionary<string, string> bills = new Dictionary<string, string>();
    GameObject product;
    public TMP_InputField SearchField;
    public TMP_InputField SearchField2;
    public List<BillDatainProduct> products = new List<BillDatainProduct>();
    public TMP_Text ProductName;
    /// <summary>
    /// Reset to zero by LoadProductsAsync and displayed every frame by Update.
    /// </summary>
    public double stockValue;
    /// <summary>
    /// Sum over all products of total used quantity times the current RetailSellPrice, accumulated
    /// by LoadProductsAsync and AddSingleProduct.
    /// </summary>
    public double lifeTimeSales;

    [Header("Godowns")]
    public TMP_Dropdown GodownSelectDropdown;
    public GameObject GodownManagementBar;
    public Color BlueColor;

    [Header("Filters")]
    public TMP_Dropdown CategoryDropdown;
    public TMP_Dropdown FilterDropdown;
    public GameObject CreateCategoryPanel;


    [Header("Stats Show")]
    public TMP_Text totalStockShow;
    public TMP_Text lifetimeSalesShow;

    /// <summary>
    /// Registers the singleton, then subscribes so the category and godown dropdowns rebuild
    /// whenever those events fire.
    /// </summary>
    private void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // If there is already an instance and it's not this, destroy this instance
            Destroy(this);
        }

        AddProduct.onCategoryAdded += RefreshProductCategories;
        GodownManager.OnGodownsLoaded += UpdateGodownList;
    }

    /// <summary>
    /// Rebuilds the godown dropdown from godown names in dictionary order, then appends the "Create
    /// Godown+" entry. UpdateGodownQuantity recognises that entry by its text.
    /// </summary>
    public void UpdateGodownList(Dictionary<string, GodownData> godowns)
    {
        GodownSelectDropdown.options.Clear();

        foreach (var item in godowns)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = item.Value.GodownName;
            GodownSelectDropdown.options.Add(option);
        }

        TMP_Dropdown.OptionData option2 = new TMP_Dropdown.OptionData();
        option2.text = "Create Godown+";
        GodownSelectDropdown.options.Add(option2);

        // Count - 2 selects the last real godown rather than the create entry; for example, 3
        // godowns give 4 options and value 2.
        GodownSelectDropdown.value = GodownSelectDropdown.options.Count - 2;
        GodownSelectDropdown.RefreshShownValue();
    }

    public EditProduct editproduct;
    bool buttonpressed;
    public EdirProductDetails editproductdetails;
    public GameObject EditProductPage;

    /// <summary>
    /// Each frame shows the godown bar according to settings and rewrites the stats labels; only
    /// lifetimeSalesShow is checked for null.
    /// </summary>
    void Update()
    {
        if (SettingsPage.instance != null)
        {
            GodownManagementBar.SetActive(SettingsPage.instance.applicationSettings.enableGodowns);
        }

        totalStockShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(stockValue);

        if (lifetimeSalesShow != null)
        {
            lifetimeSalesShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(lifeTimeSales);
        } 
    }  

    public void LoadProducts()
    {
        StartCoroutine(LoadProductsAsync());
    }

    /// <summary>
    /// Waits for the end of the frame, resets the totals and clears both holders. It then builds a
    /// stock row and an info row for each product, yielding a frame after every 10 products to
    /// spread the instantiation cost.
    /// </summary>
    public IEnumerator LoadProductsAsync()
    {
        int i = 0;
        yield return new WaitForEndOfFrame();

        stockValue = 0;
        lifeTimeSales = 0;

        // Unity's Destroy takes effect at the end of the frame, so childCount does not shrink
        // inside these loops and every index stays valid.
        for (int j = 0; j < ChildHolder.transform.childCount; j++)
        {
            Destroy(ChildHolder.transform.GetChild(j).gameObject);
        }

        for (int j = 0; j < ChildHolder2.transform.childCount; j++)
        {
            Destroy(ChildHolder2.transform.GetChild(j).gameObject);
        }

        // Each stock row receives the shared edit fields and panels, so its FindProducts component
        // can open them for its own product.
        foreach (Product p in AddProduct.instance.products)
        {
            product = Instantiate(ProductsPrefab, Vector3.zero, Quaternion.identity);
            product.transform.SetParent(ChildHolder.transform, false);
            product.GetComponent<FindProducts>().product = p;
            product.GetComponent<FindProducts>().DamagedField = DamagedField;
            product.GetComponent<FindProducts>().MissingField = MissingField;
            product.GetComponent<FindProducts>().EditPanel = EditStockPanel;
            product.GetComponent<FindProducts>().inventoryManager = this;
            product.GetComponent<FindProducts>().ChildHolder = ChildHolder;
            product.GetComponent<FindProducts>().addPanel = addstockPanel;

            // A product whose Category is not in ProductCategory is given the category "Default",
            // so the Default filter still shows it.
            bool categoryFind = false;
            for (int j = 0; j < AddProduct.instance.ProductCategory.Count; j++)
            {
                if (AddProduct.instance.ProductCategory[j] == product.GetComponent<FindProducts>().product.Category)
                {
                    categoryFind = true;
                }
            }

            if (!categoryFind)
            {
                product.GetComponent<FindProducts>().product.Category = "Default";
            }

            product.GetComponent<TransactionTable>().mainCanvas = ApplicationManager.instance.mainCanvas;
            product.GetComponent<TransactionTable>().TableHolder = ChildHolder.GetComponent<RectTransform>();

            product.GetComponent<FindProducts>().editproduct = editproduct;

            // Outside iPhone builds, the production button opens the production page for this
            // product. It is reached by fixed child indices in the prefab, so changing that
            // hierarchy breaks the lookup.
            if (Application.platform != RuntimePlatform.IPhonePlayer)
                product.GetComponent<FindProducts>().TotalQuantity.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
                {
                    ProductionManager.instance.OpenProductionPage(p);
                });

            // Sums every usage entry across all godowns; this is the total used quantity of the
            // product.
            double globalQty = 0;

            if (p.usage != null)
            {
                foreach (var item in p.usage)
                {
                    globalQty += item.Value.Quantity;
                }
            }

            product.GetComponent<FindProducts>().Productused = globalQty;

            if (p.Deffective != null)
            {
                // TryParse writes 0 when the stored text is not an integer.
                int.TryParse(p.Deffective.Damaged, out product.GetComponent<FindProducts>().globaldamaged);
                int.TryParse(p.Deffective.Missing, out product.GetComponent<FindProducts>().globalmissing);
            }
            else
            {
                product.GetComponent<FindProducts>().globaldamaged = 0;
                product.GetComponent<FindProducts>().globalmissing = 0;
            }


            // Total of all production entries, later added back to the stock shown on the info
            // row.
            double pdQty = 0;

            if (p.productionData != null)
            {
                foreach (var item in p.productionData.Values)
                {
                    pdQty += item.productionQuantity;
                }
            }

            product.GetComponent<FindProducts>().totalProduction = pdQty;

            lifeTimeSales += globalQty * p.RetailSellPrice;


            // Stock starts at availablequantity, and all batch quantities are added to it below.
            double stock = p.availablequantity;

            GameObject t = Instantiate(ProductPrefab2);
            t.transform.SetParent(ChildHolder2.transform, false);
            t.GetComponent<ProductShowEditingPage>().productNameShow.text = p.Name;
            t.GetComponent<ProductShowEditingPage>().pricingShow.text = ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(p.RetailSellPrice);

            if (p.batches != null)
            {
                foreach (var item in p.batches)
                {
                    stock += item.Value.Quantity;
                }
            }

            // Shows remaining over available. For example, available 50, batches 20, used 15 and
            // produced 5 give stock 70 and the text "60/50".
            t.GetComponent<ProductShowEditingPage>().StockShow.text = (stock - globalQty + pdQty).ToString() + "/" + p.availablequantity;
            t.GetComponent<ProductShowEditingPage>().product = p;
            t.GetComponent<ProductShowEditingPage>().productInfoChildHolder = productInfoChildHolder;



            // After every 10 products, control returns for one frame before the counter restarts.
            if (++i == 10)
            {
                yield return null;
                i = 0;
            }


        }
    }

    /// <summary>
    /// Maps the selected godown name to its id, taking the first godown with that name, and handles
    /// the create entry. It then rewrites each stock row's QuantityUsed label with the quantity
    /// left in that godown.
    /// </summary>
    public void UpdateGodownQuantity()
    {
        string godownId = "";
        foreach (var item in GodownManager.instance.Godowns)
        {
            if (item.Value.GodownName == GodownSelectDropdown.options[GodownSelectDropdown.value].text)
            {
                godownId = item.Value.GodownId;
                break;
            }
        }

        // Choosing the create entry resets the selection to the first option and opens the godown
        // creation panel, without touching any rows.
        if (GodownSelectDropdown.options[GodownSelectDropdown.value].text == "Create Godown+")
        {
            GodownSelectDropdown.value = 0;
            GodownSelectDropdown.RefreshShownValue();
            GodownManager.instance.GodownCreatingPanel.SetActive(true);
            return;
        }

        // For the "Default" id, quantity is base availablequantity plus batches, minus usage
        // logged against Default. For example, 40 + 10 - 45 = 5. At or below lowStockAlert the
        // label turns red, so with an alert of 5 this row is red.
        if (godownId == "Default")
        {
            for (int j = 0; j < ChildHolder.transform.childCount; j++)
            {
                double usedQuantityByGodown = 0;

                FindProducts prodFinder = ChildHolder.transform.GetChild(j).GetComponent<FindProducts>();
                usedQuantityByGodown = prodFinder.product.availablequantity;

                if (prodFinder.product.batches != null)
                {
                    foreach(var i in prodFinder.product.batches)
                    {
                        usedQuantityByGodown += i.Value.Quantity;
                    }
                }

                if (prodFinder.product.usage != null)
                foreach (var item in prodFinder.product.usage)
                {
                    if (item.Value.GodownId == godownId)
                    {
                        usedQuantityByGodown -= item.Value.Quantity;
                    }
                }

                prodFinder.QuantityUsed.text = usedQuantityByGodown.ToString() + AddProduct.instance.quantityTypeList[prodFinder.product.quantitytype].shortForm;

                if(usedQuantityByGodown <= prodFinder.product.lowStockAlert)
                {
                    prodFinder.QuantityUsed.color = Color.red;
                }
                else
                {
                    prodFinder.QuantityUsed.color = Color.black;
                }
            }

            return;
        }

        // Any other godown starts from its GodownWiseQuantity entry plus batch opening quantities,
        // or from 0 if the product has none. Usage in that godown is then subtracted. The colour
        // is not reset here, so the previous colour stays. If no name matched, godownId stays
        // empty and the labels are left unchanged.
        if (godownId != string.Empty)
        {
            for (int j = 0; j < ChildHolder.transform.childCount; j++)
            {
                double usedQuantityByGodown = 0;

                FindProducts prodFinder = ChildHolder.transform.GetChild(j).GetComponent<FindProducts>();

                if (prodFinder.product.GodownWiseQuantity.ContainsKey(godownId))
                {
                    usedQuantityByGodown = prodFinder.product.GodownWiseQuantity[godownId].Quantity;
                    
                    if (prodFinder.product.GodownWiseQuantity[godownId].batchOpeningQuantity != null)
                    {
                        foreach(var i in prodFinder.product.GodownWiseQuantity[godownId].batchOpeningQuantity)
                        {
                            usedQuantityByGodown += i.Value;
                        }
                    }
                }

                if (prodFinder.product.usage != null)
                foreach (var item in prodFinder.product.usage)
                {
                    if (item.Value.GodownId == godownId)
                    {
                        usedQuantityByGodown -= item.Value.Quantity;
                    }
                }

                prodFinder.QuantityUsed.text = usedQuantityByGodown.ToString() + AddProduct.instance.quantityTypeList[prodFinder.product.quantitytype].shortForm;

            }
        }
    }


    /// <summary>
    /// Adds the row pair for one product without rebuilding the lists. Unlike LoadProductsAsync, it
    /// applies no category fallback, counts no production and ignores batches. The info row
    /// therefore shows availablequantity minus total usage.
    /// </summary>
    public void AddSingleProduct(Product p)
    {
        product = Instantiate(ProductsPrefab, Vector3.zero, Quaternion.identity);
        product.transform.SetParent(ChildHolder.transform, false);
        product.GetComponent<FindProducts>().product = p;
        product.GetComponent<FindProducts>().DamagedField = DamagedField;
        product.GetComponent<FindProducts>().MissingField = MissingField;
        product.GetComponent<FindProducts>().EditPanel = EditStockPanel;
        product.GetComponent<FindProducts>().inventoryManager = this;
        product.GetComponent<FindProducts>().ChildHolder = ChildHolder;
        product.GetComponent<FindProducts>().addPanel = addstockPanel;
        product.GetComponent<FindProducts>().editproduct = editproduct;
        product.GetComponent<TransactionTable>().mainCanvas = ApplicationManager.instance.mainCanvas;
        product.GetComponent<TransactionTable>().TableHolder = ChildHolder.GetComponent<RectTransform>();
        double totalquantity = 0;
        if (p.usage != null)
        {
            foreach (var item in p.usage.Values)
            {
                totalquantity += item.Quantity;
            }
        }
        product.GetComponent<FindProducts>().Productused = totalquantity;

        if (p.Deffective != null)
        {
            int.TryParse(p.Deffective.Damaged, out product.GetComponent<FindProducts>().globaldamaged);
            int.TryParse(p.Deffective.Missing, out product.GetComponent<FindProducts>().globalmissing);
        }
        else
        {
            product.GetComponent<FindProducts>().globaldamaged = 0;
            product.GetComponent<FindProducts>().globalmissing = 0;
        }

        lifeTimeSales += totalquantity * p.RetailSellPrice;
        double stock = p.availablequantity - totalquantity;

        if (Application.platform != RuntimePlatform.IPhonePlayer)
        product.GetComponent<FindProducts>().TotalQuantity.transform.GetChild(0).GetChild(0).GetChild(1).GetComponent<Button>().onClick.AddListener(() =>
        {
            ProductionManager.instance.OpenProductionPage(p);
        });

        GameObject t = Instantiate(ProductPrefab2);
        t.transform.SetParent(ChildHolder2.transform, false);
        t.GetComponent<ProductShowEditingPage>().productNameShow.text = p.Name;
        t.GetComponent<ProductShowEditingPage>().pricingShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(p.RetailSellPrice);

        t.GetComponent<ProductShowEditingPage>().StockShow.text = (p.availablequantity - totalquantity).ToString() + "/" + p.availablequantity;
        t.GetComponent<ProductShowEditingPage>().product = p;
        t.GetComponent<ProductShowEditingPage>().productInfoChildHolder = productInfoChildHolder;
    }

    public void EditStockPage()
    {
        EditStockPanel.SetActive(true);
    }

    /// <summary>
    /// Destroys only the stock rows; the info rows under ChildHolder2 remain.
    /// </summary>
    public void Close()
    {
        for (int i = 0; i < ChildHolder.transform.childCount; i++)
        {
            Destroy(ChildHolder.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Toggles the search field's visibility on each press.
    /// </summary>
    public void SearchButton()
    {
        buttonpressed = !buttonpressed;
        SearchField.gameObject.SetActive(buttonpressed);
    }

    /// <summary>
    /// Shows a stock row when the search text is a case-insensitive substring of its displayed
    /// name, barcode or product description, and shows every row when the text is empty. This and
    /// the category filter both set row activity, so whichever runs last decides.
    /// </summary>
    public void SearchProduct()
    {
        if (SearchField.text != "")
        {
            for (int i = 0; i < ChildHolder.transform.childCount; i++)
            {
                FindProducts PrefabData = ChildHolder.transform.GetChild(i).GetComponent<FindProducts>();

                if (PrefabData.ProductName.text.Contains(SearchField.text, StringComparison.OrdinalIgnoreCase) || PrefabData.barcode.Contains(SearchField.text, StringComparison.OrdinalIgnoreCase) || PrefabData.product.Description.Contains(SearchField.text, StringComparison.OrdinalIgnoreCase))
                {
                    ChildHolder.transform.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    ChildHolder.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
        if (SearchField.text == "")
        {
            for (int i = 0; i < ChildHolder.transform.childCount; i++)
            {
                ChildHolder.transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Applies the same matching to the info rows, but takes the barcode from the product itself.
    /// </summary>
    public void SearchInfoProduct()
    {
        if (SearchField2.text != "")
        {
            for (int i = 0; i < ChildHolder2.transform.childCount; i++)
            {
                ProductShowEditingPage PrefabData2 = ChildHolder2.transform.GetChild(i).GetComponent<ProductShowEditingPage>();

                if (PrefabData2.productNameShow.text.Contains(SearchField2.text, StringComparison.OrdinalIgnoreCase) || PrefabData2.product.Barcode.Contains(SearchField2.text, StringComparison.OrdinalIgnoreCase) || PrefabData2.product.Description.Contains(SearchField2.text, StringComparison.OrdinalIgnoreCase))
                {
                    ChildHolder2.transform.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    ChildHolder2.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
        if (SearchField2.text == "")
        {
            for (int i = 0; i < ChildHolder2.transform.childCount; i++)
            {
                ChildHolder2.transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }

    [Serializable]
    public class BillDatainProduct
    {
        public string BillId;
        public string Qunatity;
        public string Productid;
    }

    /// <summary>
    /// Each new total is the entered count plus the previous total; for example, globaldamaged 3
    /// and "2" typed give "5". Non-numeric text makes int.Parse throw before any request. The JSON
    /// replaces the product's Deffective node via PUT.
    /// </summary>
    public void PostDeffectiveProducts()
    {
        DamagedProducts damaged = new DamagedProducts();

        int globaldamage = 0;
        int globalmiss = 0;

        if (DamagedField.text != string.Empty)
        {
            globaldamage = int.Parse(DamagedField.text) + globaldamaged;
        }
        else globaldamage = globaldamaged;

        if (MissingField.text != string.Empty)
        {
            globalmiss = int.Parse(MissingField.text) + globalmissing;
        }
        else globalmiss = globalmissing;

        damaged.Damaged = globaldamage.ToString();
        damaged.Missing = globalmiss.ToString();

        string jsonData = JsonConvert.SerializeObject(damaged);
        StartCoroutine(WriteDamagedProduct(DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + ProductNumber + "/Deffective.json", jsonData));
    }

    /// <summary>
    /// On failure it only logs, and the edit panel stays open. On success it subtracts the entered
    /// counts from TotalQuantity, adds them to the cached product's Deffective counts, and updates
    /// the row at childcount.
    /// </summary>
    public IEnumerator WriteDamagedProduct(string path, string jsonData)
    {
        string url = DatabaseManager.instance.databaseUrl + path;

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsonData))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                double quantity = TotalQuantity;
                int damagedvalue = 0;
                int missingvalue = 0;

                if (DamagedField.text != string.Empty)
                {
                    damagedvalue = int.Parse(DamagedField.text);
                }

                if (MissingField.text != string.Empty)
                {
                    missingvalue = int.Parse(MissingField.text);
                }


                // TotalQuantity is truncated to an int first; for example, 20.7 with 2 damaged and
                // 1 missing gives 17.
                int totalquantity = (int)quantity - damagedvalue - missingvalue;

                TotalQuantity = (int)totalquantity;

                for (int j = 0; j < AddProduct.instance.products.Count; j++)
                {
                    if (AddProduct.instance.products[j].ProductNumber == ProductNumber)
                    {
                        if (AddProduct.instance.products[j].Deffective != null)
                        {
                            int finaldamaged = int.Parse(AddProduct.instance.products[j].Deffective.Damaged) + damagedvalue;
                            int finalmissing = int.Parse(AddProduct.instance.products[j].Deffective.Missing) + missingvalue;
                            AddProduct.instance.products[j].Deffective.Damaged = finaldamaged.ToString();
                            AddProduct.instance.products[j].Deffective.Missing = finalmissing.ToString();
                            break;
                        }
                        else
                        {
                            // A product with no Deffective record gets one starting at zero, so
                            // the entered counts become its totals.
                            AddProduct.instance.products[j].Deffective = new FindProducts.DamagedProducts();
                            AddProduct.instance.products[j].Deffective.Damaged = 0.ToString();
                            AddProduct.instance.products[j].Deffective.Missing = 0.ToString();

                            int finaldamaged = int.Parse(AddProduct.instance.products[j].Deffective.Damaged) + damagedvalue;
                            int finalmissing = int.Parse(AddProduct.instance.products[j].Deffective.Missing) + missingvalue;
                            AddProduct.instance.products[j].Deffective.Damaged = finaldamaged.ToString();
                            AddProduct.instance.products[j].Deffective.Missing = finalmissing.ToString();
                            break;
                        }

                    }
                }

                // Adds the counts to the row's own totals as well, so the next edit on this row
                // starts from the new values.
                ChildHolder.transform.GetChild(childcount).gameObject.GetComponent<FindProducts>().TotalQuantity.text = "Available Qty:" + TotalQuantity.ToString();
                ChildHolder.transform.GetChild(childcount).gameObject.GetComponent<FindProducts>().globaldamaged += damagedvalue;
                ChildHolder.transform.GetChild(childcount).gameObject.GetComponent<FindProducts>().globalmissing += missingvalue;
                EditPanel.SetActive(false);

            }
        }
    }

    /// <summary>
    /// Sends availablequantity of the row's product plus the entered amount as a bare number; for
    /// example, 30 and "5" send "35". Empty input sends nothing.
    /// </summary>
    public void AddQuantityData()
    {
        if (AddQuantity.text != string.Empty)
        {
            quantityused += int.Parse(AddQuantity.text);
            double opening = ChildHolder.transform.GetChild(childcount).GetComponent<FindProducts>().product.availablequantity + int.Parse(AddQuantity.text);
            StartCoroutine(WriteQuantityData(DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + ProductNumber + "/availablequantity.json", opening.ToString()));
        }
    }

    /// <summary>
    /// On success it adds the entered amount to the cached product, TotalQuantity and the row's
    /// totalQuantity. It then rebuilds QuantityUsed as totalQuantity - Productused +
    /// totalProduction, so 35, 12 and 2 give 25.
    /// </summary>
    public IEnumerator WriteQuantityData(string path, string jsonData)
    {
        string url = DatabaseManager.instance.databaseUrl + path;

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsonData))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                for (int j = 0; j < AddProduct.instance.products.Count; j++)
                {
                    if (AddProduct.instance.products[j].ProductNumber == ProductNumber)
                    {
                        if (AddQuantity.text != string.Empty)
                        {
                            AddProduct.instance.products[j].availablequantity += int.Parse(AddQuantity.text);
                            break;
                        }
                        else
                        {
                            AddProduct.instance.products[j].availablequantity += 0;
                            break;
                        }

                    }
                }

                TotalQuantity += int.Parse(AddQuantity.text);
                ChildHolder.transform.GetChild(childcount).gameObject.GetComponent<FindProducts>().TotalQuantity.text = "Available Qty:" + TotalQuantity.ToString();
                ChildHolder.transform.GetChild(childcount).gameObject.GetComponent<FindProducts>().totalQuantity += int.Parse(AddQuantity.text);
                FindProducts row = ChildHolder.transform.GetChild(childcount).gameObject.GetComponent<FindProducts>();
                row.QuantityUsed.text = (row.totalQuantity - row.Productused + row.totalProduction).ToString() + AddProduct.instance.quantityTypeList[row.product.quantitytype].shortForm;
                addstockPanel.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Rounds to at most two decimals in the invariant culture, groups the integer part with the
    /// current culture's N0 format, and rejoins the decimals with '.'. For example, 1234567.891
    /// becomes "1,234,567.89" where the culture groups with commas, and -1234.5 becomes "-1,234.5".
    /// </summary>
    public string FormatCurrencyWithCommas(double amount)
    {
        // Split into integer and decimal parts
        string[] parts = amount.ToString("0.##", CultureInfo.InvariantCulture).Split('.');

        // Format integer part with commas
        string integerPart = double.Parse(parts[0], CultureInfo.InvariantCulture).ToString("N0");

        // If there are decimals, combine them back
        if (parts.Length > 1)
        {
            return integerPart + "." + parts[1];
        }

        return integerPart;
    }


    /// <summary>
    /// Rebuilds the category dropdown from ProductCategory in order. OnFilterChanged treats
    /// whatever ends up last as the create-category option.
    /// </summary>
    public void RefreshProductCategories()
    {
        CategoryDropdown.options.Clear();

        for(int i = 0; i < AddProduct.instance.ProductCategory.Count; i++)
        {
            TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData();
            data.text = AddProduct.instance.ProductCategory[i];
            CategoryDropdown.options.Add(data);
        }

        
        CategoryDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Choosing the last option opens the category creation panel and resets the selection to the
    /// first option; any other choice filters the rows.
    /// </summary>
    public void OnFilterChanged()
    {
        if(CategoryDropdown.value == CategoryDropdown.options.Count - 1)
        {
            CreateCategoryPanel.SetActive(true);
            CategoryDropdown.value = 0;
        }
        else StartCoroutine(OnFilterChangedAsync());
    }



    /// <summary>
    /// Shows only the stock rows whose product Category equals the selected text, yielding one
    /// frame after every 1000 rows.
    /// </summary>
    public IEnumerator OnFilterChangedAsync()
    {
        int i = 0;

        string category = CategoryDropdown.options[CategoryDropdown.value].text;
        for (int j = 0; j < ChildHolder.transform.childCount; j++)
        {
            if(ChildHolder.transform.GetChild(j).GetComponent<FindProducts>().product.Category == category)
            {
                ChildHolder.transform.GetChild(j).gameObject.SetActive(true);
            }
            else
            {
                ChildHolder.transform.GetChild(j).gameObject.SetActive(false);
            }

            i++;

            // Selecting "Default" overrides the match above, so every row is shown.
            if(category == "Default")
            {
                ChildHolder.transform.GetChild(j).gameObject.SetActive(true);
            }

            if (i == 1000)
            {
                yield return null;
                i = 0;
            }
        }
    }
}
