/*
 * Drives a Unity product-entry form. Start fills the GST, unit and category dropdowns, waits for a
 * database user id, and loads category names over HTTP. Add then reads every field into a Product,
 * optionally adds tax to the prices, validates the unit conversions and passes the product to
 * DatabaseManager before resetting the form. Conversion, batch, pricing-option and raw-material
 * rows are instantiated under their holders and tracked in lists or a dictionary; Add reads these
 * and then empties them. Update runs every frame to keep panels, button states and the expiry
 * preview in step with the inputs, while separate entry points import CSV files, total stock value
 * and create categories remotely.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System.Net.NetworkInformation;
using System.IO;
using UnityEngine.UI;
using AnotherFileBrowser.Windows;
using System.Text;

public class AddProduct : MonoBehaviour
{
    public GameObject AddProductpage;
    string servers = "8.8.8.8";
    int timeout = 3000;
    /// <summary>
    /// Callback stored by OpenAddProductPage, receiving the product and a batch id string.
    /// </summary>
    public OnProductAdded onProductAdded;
    public delegate void OnProductAdded(Product product,string batchid);
    /// <summary>
    /// Product list that Start waits on before calling calculate on each entry; addProductionItem
    /// indexes into it by position, and CSV imports append to it.
    /// </summary>
    public List<Product> products = new List<Product>();
    public string csvFilePath = @"C:\Users\jdoe\OneDrive\Desktop\products.csv";
    /// <summary>
    /// Static hook fired at the end of every RefreshProductCategories; it needs at least one
    /// subscriber, since Invoke on a null delegate throws.
    /// </summary>
    public static Action onCategoryAdded;
    /// <summary>
    /// Set by selectProductDetailsOptionType to record which of the two detail tabs is highlighted.
    /// </summary>
    public bool basicDetils = true;

    
    


    /// <summary>
    /// Raw-material rows for the production recipe, read by Add when the product type is 1 and
    /// destroyed after each save.
    /// </summary>
    public List<ProductionItemUi> productionItems = new List<ProductionItemUi>();

    /// <summary>
    /// Shared reference claimed by the first AddProduct to run Start.
    /// </summary>
    public static AddProduct instance;
    public TMP_InputField ProductName;
    public TMP_InputField BrandName;
    public TMP_InputField Description;
    public TMP_InputField PurchasePrice;
    public TMP_InputField RetailSellPrice;
    public TMP_InputField MRPInput;
    public TMP_InputField WholeSalePrice;
    public TMP_Dropdown GSTDetailsDropDown;
    public TMP_Dropdown GSTPurchaseDropdown;
    public TMP_Dropdown ProductTypeDropdown;
    public TMP_InputField Location;
    /// <summary>
    /// Its options are rebuilt in Start from quantityTypeList, so its value is an index into that
    /// array and is saved as such in product.quantitytype.
    /// </summary>
    public TMP_Dropdown quantitytype;
    public TMP_Dropdown ConversionQuantity1;
    public TMP_Dropdown ConversionQuantity2;
    [System.Serializable]
    public struct QuantityType
    {
        public string QuantityName;
        public string shortForm;
    }
    /// <summary>
    /// The order of this array defines the unit indices stored in products and used by conversion
    /// rows, so reordering it changes what saved indices mean.
    /// </summary>
    public QuantityType[] quantityTypeList;
    public TMP_InputField availablequantity;
    public TMP_InputField LowStockAlert;
    public TMP_InputField Barcode;
    public TMP_InputField ExpiryDate;
    public CalenderInput expiryDate;
    public TMP_Text ExpiryDateShow;
    public TMP_InputField HSNInput;
    public DatabaseManager databaseManager;
    /// <summary>
    /// Counter bumped once per saved product and once per imported CSV row; the CSV import uses it
    /// as the product-number suffix and as its dictionary key.
    /// </summary>
    public int i = 0;
    public float time = 0;
    float t = 0;
    public GameObject loadingCircle;
    public Button AddProductButton;
    public GameObject LoadingBar;
    /// <summary>
    /// Result of GetStockDetails, rebuilt from zero on each call.
    /// </summary>
    public double TotalStockCost = 0.0;

    [Serializable]
    public struct GSTDetails
    {
        public string DropDownString;
        public float GST;
        public float SGST;
        public float CGST;
        public float IGST;
        public float CESS;

    }
    /// <summary>
    /// Each entry becomes an option at the same position in both GST dropdowns, so either
    /// dropdown's value indexes this array directly.
    /// </summary>
    public GSTDetails[] gstDetails;
    /// <summary>
    /// One stock batch, stored in batches under batchId; price and purchasePrice already include
    /// GST if the tax toggle was set when the batch was added.
    /// </summary>
    [Serializable]
    public struct BatchDetails
    {
        public string batchName;
        public string expiryDate;
        public float Quantity;
        public double price;
        public string batchId;
        public double purchasePrice;
        public string barcode;
    }

    public Button basicDetailsButton;
    public Button StockDetailsButton;
    public Color buttonHighlightedColor;

    /// <summary>
    /// Resets the core inputs. Unlike the reset at the end of Add, it leaves MRP, HSN, the price
    /// tax toggles and all dynamic rows untouched.
    /// </summary>
    public void ClearProductPage()
    {
        ProductName.text = string.Empty;
        BrandName.text = string.Empty;
        Description.text = string.Empty;
        PurchasePrice.text = string.Empty;
        RetailSellPrice.text = string.Empty;
        WholeSalePrice.text = string.Empty;
        Location.text = string.Empty;
        availablequantity.text = string.Empty;
        Barcode.text = string.Empty;
        ExpiryDate.text = string.Empty;
        GSTDetailsDropDown.value = 0;
        GSTPurchaseDropdown.value = 0;
        enableBatchingToggle.isOn= false;
    }
    /// <summary>
    /// Runs as a coroutine so setup can wait for the database manager, the HTTP response and the
    /// product list across frames.
    /// </summary>
    IEnumerator Start()
    {
        // The first component to start becomes the shared instance; a later one destroys only its
        // own component.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);

        }
        // Both GST dropdowns get the same option objects in the same order, which keeps their
        // indices aligned with each other and with gstDetails.
        GSTDetailsDropDown.options.Clear();
        GSTPurchaseDropdown.options.Clear();
        for (int i = 0; i < gstDetails.Length; i++)
        {
            TMP_Dropdown.OptionData tm = new TMP_Dropdown.OptionData();
            tm.text = gstDetails[i].DropDownString;
            GSTDetailsDropDown.options.Add(tm);
            GSTPurchaseDropdown.options.Add(tm);
        }
        GSTDetailsDropDown.RefreshShownValue();
        GSTPurchaseDropdown.RefreshShownValue();

        // These serializer settings become process-wide defaults for every later JsonConvert call,
        // not only the ones in this class.
        JsonConvert.DefaultSettings = () =>
{
    return new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.None,
        MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
        ConstructorHandling = ConstructorHandling.Default
    };
};
        // Labels read as Name(short), for example "Kilogram(kg)".
        quantitytype.options.Clear();
        for (int i = 0; i < quantityTypeList.Length; i++)
        {
            TMP_Dropdown.OptionData tm = new TMP_Dropdown.OptionData();
            tm.text = quantityTypeList[i].QuantityName+"("+quantityTypeList[i].shortForm+")";
            quantitytype.options.Add(tm);
        }




        // Both waits are needed: the URL below uses databaseUrl and UserId, and an empty UserId
        // would produce a path without a user segment.
        yield return new WaitUntil(() => DatabaseManager.instance!=null);     

        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);

        // The response is read as an object of string values whose keys are the category names;
        // for example {"Snacks":"Snacks"} yields Default, Snacks, Create category.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Lists/ProductCatagories.json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Dictionary<string, string> deserializedData = JsonConvert.DeserializeObject<Dictionary<string, string>>(request.downloadHandler.text);
                // "Default" always comes first and the create entry last. CreateCategory treats
                // the last index as the trigger, and CreateProductCatagory replaces that last
                // entry.
                ProductCategory.Add("Default");

                if (deserializedData != null)
                {
                    foreach (var item in deserializedData)
                    {
                        ProductCategory.Add(item.Key);
                    }
                }
                ProductCategory.Add("Create category");
            }
        }
        // Runs even if the request failed, in which case the dropdown is rebuilt from whatever the
        // list already holds.
        RefreshProductCategories();
        // Add this listener in Start()
        GSTDetailsDropDown.onValueChanged.AddListener((int a) =>
        {
            onSaleGSTValueChanged();
        });
        // Products are filled elsewhere; this loop waits until at least one exists and then calls
        // calculate on each.
        yield return new WaitUntil(() => products != null && products.Count > 0);

        int index = 0;
        foreach (Product p in products)
        {
            p.calculate();
            index++;
            // index reaches 100 only once, so the loop pauses for one frame after the first
            // hundred products and then handles the rest in the next frame.
            if (index == 100)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Copying the index works because both dropdowns were filled with identical options in Start.
    /// </summary>
    public void onSaleGSTValueChanged()
    {
        // Update the purchase dropdown with the new value
        GSTPurchaseDropdown.value = GSTDetailsDropDown.value;
        GSTPurchaseDropdown.RefreshShownValue();
    }

/// <summary>
/// Rebuilds the category dropdown from ProductCategory in list order, then notifies listeners
/// through onCategoryAdded.
/// </summary>
public void  RefreshProductCategories()
    {
        CategorySelect.options.Clear();
        for (int i = 0; i < ProductCategory.Count; i++)
        {
            TMP_Dropdown.OptionData tm = new TMP_Dropdown.OptionData();
            tm.text = ProductCategory[i];
            CategorySelect.options.Add(tm);
        }
        CategorySelect.RefreshShownValue();
        onCategoryAdded.Invoke();
    }
    /// <summary>
    /// When the base unit changes, relabels the first-unit text on every existing conversion row to
    /// the new unit's short form.
    /// </summary>
    public void ChangeFirstQuantity()
    {
        if (ConversionGameobjects.Count > 0)
        {
            foreach (GameObject o in ConversionGameobjects)
            {

                o.GetComponent<ConversionData>().FirstQuantityUnitText.text = quantityTypeList[quantitytype.value].shortForm;

            }
        }
    }
    /// <summary>
    /// Builds a Product from the form and writes it. On a failed conversion check it returns early
    /// and keeps the form contents; on success it clears everything, including the dynamic rows.
    /// </summary>
    public void Add()
    {
        // Name, purchase price and retail price are required. Otherwise nothing is saved and the
        // button is re-enabled.
        if (ProductName.text != "" && PurchasePrice.text != "" && RetailSellPrice.text != "")
        {
            AddProductButton.interactable = false;
            Product product = new Product();
            // Product number is a timestamp plus a random 1000–9998 suffix, because Unity's
            // integer Random.Range excludes the upper bound.
            product.ProductNumber = ApplicationManager.instance.GetCurrentTimeStamp() + UnityEngine.Random.Range(1000, 9999).ToString();
            product.Name = ProductName.text;
            product.BrandName = BrandName.text;
            product.Description = Description.text;
            // Child 0 of each price input is a tax dropdown. At 0 the price is stored as typed;
            // otherwise getTaxedPrice adds the purchase slab's tax, e.g. 100 with CGST 9 and SGST
            // 9 becomes 118.
            if (PurchasePrice.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 0)
            {
                product.PurchasePrice = double.Parse(PurchasePrice.text);
            }
            else
            {
                product.PurchasePrice = getTaxedPrice(double.Parse(PurchasePrice.text), gstDetails[GSTPurchaseDropdown.value]);
            }

            // Retail, wholesale and MRP prices are taxed with the sale slab, whereas purchase
            // price uses the purchase slab.
            if (RetailSellPrice.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 0)
            {
                product.RetailSellPrice = double.Parse(RetailSellPrice.text);
            }
            else
            {
                product.RetailSellPrice = getTaxedPrice(double.Parse(RetailSellPrice.text), gstDetails[GSTDetailsDropDown.value]);

            }
            // An empty wholesale price falls back to the final retail price, including any tax
            // already added to it.
            if (WholeSalePrice.text != "")
            {
                if (WholeSalePrice.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 0)
                {
                    product.WholeSalePrice = double.Parse(WholeSalePrice.text);
                }
                else
                {
                    product.WholeSalePrice = getTaxedPrice(double.Parse(WholeSalePrice.text), gstDetails[GSTDetailsDropDown.value]);

                }
            }
            else
            {
                product.WholeSalePrice = product.RetailSellPrice;
            }
            // An empty or unparsable MRP, or one of exactly 0, takes the final retail price. The
            // MRP tax toggle is applied after this fallback, so it also applies to the copied
            // value.
            double.TryParse(MRPInput.text,out product.MRP);
            if(product.MRP == 0)
            {
                product.MRP = product.RetailSellPrice;
            }
            if (MRPInput.transform.GetChild(0).GetComponent<TMP_Dropdown>().value != 0)
            {
                product.MRP = getTaxedPrice(product.MRP, gstDetails[GSTDetailsDropDown.value]);
            }
            // All five rates come from the sale slab, but only GST and CESS are stored for the
            // purchase slab.
            product.gst = gstDetails[GSTDetailsDropDown.value].GST;
            product.cgst = gstDetails[GSTDetailsDropDown.value].CGST;
            product.sgst = gstDetails[GSTDetailsDropDown.value].SGST;
            product.igst = gstDetails[GSTDetailsDropDown.value].IGST;
            product.cess = gstDetails[GSTDetailsDropDown.value].CESS;
            product.purchaseGST = gstDetails[GSTPurchaseDropdown.value].GST;
            product.purchaseCess = gstDetails[GSTPurchaseDropdown.value].CESS;
            product.Location = Location.text;
            product.quantitytype = quantitytype.value;
            // An empty quantity means 0; any other text must parse as a double or double.Parse
            // throws.
            if (availablequantity.text != string.Empty)
            {
                product.availablequantity = (double.Parse(availablequantity.text) );
            }
            else
            {
                product.availablequantity = 0;
            }

            // TryParse writes 0 on failure, so bad low-stock text is saved as 0.
            product.lowStockAlert = 0;
            double.TryParse(LowStockAlert.text,out product.lowStockAlert);
            product.Barcode = Barcode.text;
            // The saved expiry is the calendar widget's display text; without a widget or with an
            // empty display it is saved as an empty string.
            if (expiryDate != null && expiryDate.DateDisplay.text != string.Empty)
            {
                product.ExpiryDate = ExpiryDate.text;
                product.ExpiryDate = expiryDate.DateDisplay.text;

            }
            else
            {
                product.ExpiryDate = string.Empty;
            }
            // Each conversion row becomes a ConversionClass. Units are compared as dropdown index
            // strings, for example "2" against the product's quantitytype of 2.
            if (ConversionGameobjects.Count > 0)
            {
                foreach (GameObject o in ConversionGameobjects)
                {
                    ConversionClass conversion = new ConversionClass();
                    conversion.ConversionUnit = o.GetComponent<ConversionData>().ConversionValue.text;
                    conversion.LastUnit = o.GetComponent<ConversionData>().SecondQuantityUnit.value.ToString();
                    if (conversion.LastUnit == product.quantitytype.ToString())
                    {
                        ErrorHandler.LogError("Conversion Quantities cannot be same");
                        ConversionQuantities.Clear();
                        return;
                    }
                    if (conversion.ConversionUnit == string.Empty)
                    {
                        ErrorHandler.LogError("Conversion value cannot be empty");
                        ConversionQuantities.Clear();
                        return;
                    }
                    // ConversionQuantities tracks units already used in this save. Every failure
                    // clears it so the next attempt starts fresh; the rows stay, and Update
                    // re-enables the button on the next frame.
                    if (ConversionQuantities.Contains(conversion.LastUnit))
                    {
                        ErrorHandler.LogError("Quanity already exists");
                        ConversionQuantities.Clear();
                        return;
                    }
                    ConversionQuantities.Add(conversion.LastUnit);
                    // Key is a timestamp followed by the target unit index, e.g. a timestamp then
                    // "3".
                    product.Conversion.Add(ApplicationManager.instance.GetCurrentTimeStamp() + conversion.LastUnit, conversion);
                }
            }
            // Snapshot of the pricing options added so far; the list itself is cleared further
            // down.
            product.pricingOptions = pricingOptions.ToArray();

           

            product.HSNCode = HSNInput.text;
            product.productType = 0;
            product.productType = ProductTypeDropdown.value;

            // A recipe is stored only for product type 1 with at least one raw-material row. Empty
            // production quantity is set to "1", and each row's quantity must parse as a double.
            if (ProductTypeDropdown.value == 1 && productionItems != null && productionItems.Count != 0)
            {
                if (productionQuantityInput.text == string.Empty)
                {
                    productionQuantityInput.text = "1";
                }
                product.productionQuantity = double.Parse(productionQuantityInput.text);
                List<ProductionItem> tempProductionItems = new List<ProductionItem>();
                for (int i = 0; i < productionItems.Count; i++)
                {
                    ProductionItem tempProductionItem = new ProductionItem();
                    tempProductionItem.name = productionItems[i].productNameShow.text;
                    tempProductionItem.productNumber = productionItems[i].productNumber;
                    tempProductionItem.Quantity = double.Parse(productionItems[i].QuantityInput.text);
                    tempProductionItems.Add(tempProductionItem);
                }
                product.productionItems = tempProductionItems.ToArray();
            }
            
            // Stores the category's display text, not its index.
            product.Category = CategorySelect.options[CategorySelect.value].text;
            // Batches are kept only while batching is on. They are copied into a new dictionary,
            // so the batches.Clear below does not empty the product's copy.
            if (enableBatchingToggle.isOn)
            {
                if(batches.Count>0)
                product.batches = new Dictionary<string, BatchDetails>(batches);
            }
            databaseManager.WriteProductData(product.ProductNumber, product);
            i++;
            ProductName.text =string.Empty;
            BrandName.text = string.Empty;
            Description.text = string.Empty;
            PurchasePrice.text = string.Empty;
            RetailSellPrice.text = string.Empty;
            WholeSalePrice.text=string.Empty;
            Location.text = string.Empty;
            availablequantity.text = string.Empty;
            Barcode.text = string.Empty;
            ExpiryDate.text = string.Empty;
            GSTDetailsDropDown.value = 0;
            GSTDetailsDropDown.RefreshShownValue();
            MRPInput.text= string.Empty;
            GSTPurchaseDropdown.value=0;
            GSTPurchaseDropdown.RefreshShownValue();
            HSNInput .text = string.Empty;
            // Resets all four price tax toggles to "as typed" for the next product.
            PurchasePrice.transform.GetChild(0).GetComponent<TMP_Dropdown>().value = 0;
            WholeSalePrice.transform.GetChild(0).GetComponent<TMP_Dropdown>().value=0;
            RetailSellPrice.transform.GetChild(0).GetComponent<TMP_Dropdown>().value = 0;
            MRPInput.transform.GetChild(0).GetComponent<TMP_Dropdown>().value = 0;
            ConversionQuantities.Clear();
            foreach (GameObject o in ConversionGameobjects)
            {
                Destroy(o);
            }
            ConversionGameobjects.Clear();

            // Destroys each raw-material row's GameObject before the list is cleared.
            for(int i = 0; i < productionItems.Count; i++)
            {
                Destroy(productionItems[i].gameObject);
            }
            productionItems.Clear();
            pricingOptions.Clear();
            // New pricing options are inserted at sibling index 0, so the last two children are
            // the fixed elements and are kept. Destroy takes effect at frame end, so childCount
            // stays constant during the loop.
            for (int i = 0;i < pricingOptionHolder.childCount- 2; i++)
            {
                Destroy(pricingOptionHolder.GetChild(i).gameObject);
            }
            batches.Clear();
            // Destroy is deferred to frame end here too, so iterating by childCount reaches every
            // batch row.
            for (int i = 0; i < BatchesHolder.childCount; i++)
            {
                Destroy(BatchesHolder.GetChild(i).gameObject);
            }
            CategorySelect.value = 0;
            Cancel();
            return;
        }
        AddProductButton.interactable = true;

    }
    /// <summary>
    /// Destroys all conversion rows and empties their list; ConversionQuantities is left as it is.
    /// </summary>
    public void Cancel()
    {

        foreach (GameObject o in ConversionGameobjects)
        {
            Destroy(o);
        }
        ConversionGameobjects.Clear();
    }
    public GameObject ConversionPrefab;
    public Transform ConversionParent;
    public List<string> ConversionQuantities = new List<string>();
    public List<GameObject> ConversionGameobjects = new List<GameObject>();
    /// <summary>
    /// Adds a conversion row whose second dropdown lists unit short forms in quantityTypeList
    /// order, so its value is the unit index that Add compares and stores.
    /// </summary>
    public void AddConversion()
    {
        GameObject conversion = Instantiate(ConversionPrefab);
        conversion.transform.SetParent(ConversionParent, false);
        for (int i = 0; i < quantityTypeList.Length; i++)
        {
            TMP_Dropdown.OptionData tm = new TMP_Dropdown.OptionData();
            tm.text = quantityTypeList[i].shortForm;
            conversion.GetComponent<ConversionData>().SecondQuantityUnit.options.Add(tm);
        }
        conversion.GetComponent<ConversionData>().FirstQuantityUnitText.text = quantityTypeList[quantitytype.value].shortForm;
        ConversionGameobjects.Add(conversion);

        // Force layout rebuild to prevent overflow
        LayoutRebuilder.ForceRebuildLayoutImmediate(ConversionParent.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Batches entered for the current form, keyed by batchId; Add copies them and Update clears
    /// them when batching is switched off.
    /// </summary>
    public Dictionary<string,BatchDetails> batches = new Dictionary<string,BatchDetails>();
    [HeaderAttribute("BatchingDetails")]
    public GameObject AddBatchPanel;
    public GameObject BatchShowPanel;
    public GameObject batchDetailsUI;
    public Toggle enableBatchingToggle;
    public RectTransform BatchesHolder;
    public TMP_InputField batchNameInput;
    public TMP_InputField batchExpiryDateInput;
    public TMP_InputField batchPriceInput;
    public TMP_Dropdown batchPriceTaxInfo;
    public TMP_InputField batchQuantityInput;
    public TMP_InputField batchPurchasePriceInput;
    public TMP_Dropdown batchPurchasePriceTaxInfo;


    /// <summary>
    /// Creates a batch from the batch inputs, records it in batches and adds a display row under
    /// BatchesHolder.
    /// </summary>
    public void addBatch()
    {
        BatchDetails batchDetails = default(BatchDetails);
        batchDetails.batchName = batchNameInput.text;
        batchDetails.expiryDate = batchExpiryDateInput.text;
        double price = 0;
        double.TryParse(batchPriceInput.text, out price);
        double purchasePrice = 0;
        double.TryParse(batchPurchasePriceInput.text, out purchasePrice);
        // A toggle value of 1 adds the sale slab's GST field to the price, e.g. 200 at GST 12
        // gives 224. Both batch prices use the sale slab, and this path uses GST rather than the
        // CGST+SGST+CESS sum in getTaxedPrice.
        if(batchPriceTaxInfo.value==1)
        {
            price = price + ((gstDetails[GSTDetailsDropDown.value].GST * price) / 100);
        }
        if(batchPurchasePriceTaxInfo.value==1)
        {
            purchasePrice = purchasePrice + ( (gstDetails[GSTDetailsDropDown.value].GST * purchasePrice) / 100);
        }
        batchDetails.price = price;
        batchDetails.purchasePrice = purchasePrice;
        
        
        // Unparsable quantity text leaves Quantity at 0.
        float.TryParse(batchQuantityInput.text, out batchDetails.Quantity);

        // The timestamp is the dictionary key, so two batches must get different timestamps,
        // because Dictionary.Add throws on a repeated key.
        batchDetails.batchId = ApplicationManager.instance.GetCurrentTimeStamp();


        batches.Add(batchDetails.batchId, batchDetails);
        GameObject batchDetailsInt = Instantiate(batchDetailsUI);
        batchDetailsInt.transform.SetParent(BatchesHolder, false);
        batchDetailsInt.GetComponent<BatchDetailsUI>().BatchName.text = batchDetails.batchName;
        batchDetailsInt.GetComponent<BatchDetailsUI>().batchId = batchDetails.batchId;
        batchDetailsInt.GetComponent<BatchDetailsUI>().ExpiryDate.text = batchDetails.expiryDate;
        batchDetailsInt.GetComponent<BatchDetailsUI>().PriceShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(batchDetails.price);
        // The row shows the quantity with the currently selected unit's short form, e.g. "12kg".
        batchDetailsInt.GetComponent<BatchDetailsUI>().Qty.text = batchDetails.Quantity.ToString() + quantityTypeList[quantitytype.value].shortForm;
    }


    /// <summary>
    /// Re-derives the visible state every frame from the current inputs, so these settings cannot
    /// drift from the toggles and fields.
    /// </summary>
    void Update()
    {
        BatchShowPanel.SetActive(enableBatchingToggle.isOn);
        AddBatchPanel.SetActive(enableBatchingToggle.isOn);
        // Turning batching off discards every entered batch and its rows, not just hiding them.
        if (!enableBatchingToggle.isOn)
        {
            if (batches.Count>0)
            {
                batches.Clear();
                for (int i = 0; i < BatchesHolder.childCount; i++)
                {
                    Destroy(BatchesHolder.GetChild(i).gameObject);
                }
            }
        }
        if (productionButton.gameObject != null)
        {
            productionButton.gameObject.SetActive(ProductTypeDropdown.value == 1);
        }
        // The add-option button is enabled only when both the option name and the option price are
        // non-empty.
        if(addPricingOptionButton!=null)
        addPricingOptionButton.interactable = pricingOptionAddMenu.optionNameInput.text != string.Empty && pricingOptionAddMenu.optionPriceInput.text != string.Empty;

        // Recomputed every frame, which is what restores the button after Add disables it and then
        // returns early.
        if (ProductName.text != "" && PurchasePrice.text != "" && RetailSellPrice.text != "")
        {
            AddProductButton.interactable = true;
        }
        else
        {
            AddProductButton.interactable = false;
        }

        // Copies the raw expiry text into eight slots and shows it as two/two/four, e.g.
        // "25122030" becomes "25/12/2030"; slots past the text's length stay '\0'.
        string expiryText = ExpiryDate.text;
        char[] chars = new char[8];
        for (int i = 0; i < expiryText.Length; i++)
        {
            chars[i] = expiryText[i];
        }
        string temp = string.Concat(chars[0].ToString(), chars[1].ToString()) + "/" + chars[2].ToString() + chars[3].ToString() + "/" + chars[4].ToString() + chars[5].ToString() + chars[6].ToString() + chars[7].ToString();
        ExpiryDateShow.text = temp;
        // With batching on, stock quantity and location are blanked and locked every frame,
        // because stock is then entered per batch.
        if (enableBatchingToggle.isOn)
        {
            availablequantity.interactable = false;
            availablequantity.text = "";
            Location.interactable = false;
            Location.text = "";
        }
        else
        {
            availablequantity.interactable =true;
            Location.interactable = true;
        }

        

    }
    /// <summary>
    /// Adds CGST+SGST+CESS percent to the base price, e.g. 100 with 9+9+1 gives 100 + 19 = 119; the
    /// GST and IGST fields are not used here.
    /// </summary>
    public double getTaxedPrice(double basePrice, GSTDetails gstData)
    {
        double totalTaxPercent = gstData.CGST + gstData.SGST + gstData.CESS;
        double taxAmount = basePrice * (totalTaxPercent / 100);
        double finalPriceWithTax = basePrice + taxAmount;
        return finalPriceWithTax;
    }

    /// <summary>
    /// Sends the product name to the Gemini helper and shows the loading bar, which stays visible
    /// until returnInformationFromAI hides it.
    /// </summary>
    public void AskAIForProductGSTDetails()
    {
        GeminiAPI.instance.AskGeminiAboutGSTDetails(ProductName.text);
        LoadingBar.SetActive(true);

    }
    /// <summary>
    /// Fills HSN, brand, retail price and description from the reply. GSTPercent must parse as a
    /// float, and every matching slab is selected in turn, so the last match wins before Show opens
    /// the list.
    /// </summary>
    public void returnInformationFromAI(GSTData data)
    {
        HSNInput.text = data.HSNCode;
        BrandName.text = data.productBrandName;
        RetailSellPrice.text = data.retailSellPriceInINR;
        Description.text = data.productShortDescription;
        for(int i = 0; i < gstDetails.Length; i++)
        {
            if(gstDetails[i].GST ==float.Parse(data.GSTPercent))
            {
                GSTDetailsDropDown.value = i;
                GSTDetailsDropDown.Show();
            }
        }

        LoadingBar.SetActive(false);
    }



    /// <summary>
    /// Reads a CSV with a header row and at least ten columns in this order: name, brand,
    /// description, purchase, retail, HSN, GST, CGST, SGST, quantity. Shorter rows are skipped and
    /// numeric cells must parse.
    /// </summary>
    private void LoadCSVData(string csvFilePath)
    {
        if (!File.Exists(csvFilePath))
        {
            Debug.LogError("CSV file not found at path: " + csvFilePath);
            return;
        }

        // Read the lines from the file
        string[] lines = File.ReadAllLines(csvFilePath);

        // Skip the header line
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i];

            // Split the CSV line by commas
            string[] data = line.Split(',');

            // Skip lines that are not properly formatted
            if (data.Length < 10)
            {
                Debug.LogWarning("Skipping malformed line: " + line);
                continue;
            }

            // Extract product information from the CSV line
            Product newProduct = new Product
            {
                ProductNumber = ApplicationManager.instance.GetCurrentTimeStamp() + i.ToString(),
                Name = data[0],
                BrandName = data[1],
                Description = data[2],
                PurchasePrice = float.Parse(data[3]),
                RetailSellPrice = float.Parse(data[4]),
                HSNCode = data[5],
                gst = float.Parse(data[6]),
                cgst = float.Parse(data[7]),
                sgst = float.Parse(data[8]),
                availablequantity = int.Parse(data[9])
            };
            // Add the product to the list
            products.Add(newProduct);
        }

        // The count is the whole products list, which includes products loaded before this file.
        Debug.Log(string.Format("Loaded {0} products from the CSV file.", products.Count));
    }

    /// <summary>
    /// Opens a CSV file picker and imports the chosen file with the same column layout as
    /// LoadCSVData, filling the other fields with fixed defaults.
    /// </summary>
    public void ConvertCSVToJson()
    {

        BrowserProperties browserProperties = new BrowserProperties();
        browserProperties.filter = "csv files (*.csv)|*.csv";
        browserProperties.filterIndex = 0;

        new FileBrowser().OpenFileBrowser(browserProperties, result =>
        {
            string[] lines = File.ReadAllLines(result);
            string[] header = lines[0].Split(',');
            Dictionary<int, Product> importedProducts = new Dictionary<int, Product>();
            for (int lineIndex = 1; lineIndex < lines.Length; lineIndex++)
            {
                string[] data = lines[lineIndex].Split(',');
                // Text cells are trimmed; numeric cells must parse as float. quantitytype defaults
                // to unit index 1.
                Product newProduct = new Product
                {
                    ProductNumber = ApplicationManager.instance.GetCurrentTimeStamp() + i.ToString(),
                    Name = data[0].Trim(),
                    BrandName = data[1].Trim(),
                    Description = data[2].Trim(),
                    PurchasePrice = float.Parse(data[3]),
                    RetailSellPrice = float.Parse(data[4]),
                    WholeSalePrice = 0,
                    gst = float.Parse(data[6]),
                    cgst = float.Parse(data[7]),
                    sgst = float.Parse(data[8]),
                    igst = 0,
                    cess = 0,
                    Location = "Default Location",
                    quantitytype = 1,
                    availablequantity = float.Parse(data[9]),
                    Barcode = "Default Barcode",
                    ExpiryDate = "Default Expiry Date",
                    HSNCode = data[5].Trim()
                };
                // Keyed and numbered by the running counter i, so product numbers differ by
                // timestamp plus counter, e.g. a timestamp then "7".
                importedProducts.Add(i, newProduct);
                i++;
            }
            foreach (Product product in importedProducts.Values)
            {
                this.products.Add(product);
            }
            // Writes the entire products list, including products that were already present before
            // the import.
            databaseManager.WriteProductList(products
    );

        });
    }


    /// <summary>
    /// Stock value is the sum over products of (availablequantity - (usage total - batch total) -
    /// damaged - missing) × retail price, e.g. (50 - (10 - 4) - 2 - 1) × 20 = 820.
    /// </summary>
    public void GetStockDetails()
    {
        TotalStockCost = 0;
        foreach (Product product in products)
        {
            float total = 0;
            if (product.usage != null)
            {
                foreach (ProductUsage u in product.usage.Values)
                {
                    total += u.Quantity;
                }
            }
            if (product.batches != null)
            {
                foreach (BatchDetails b in product.batches.Values)
                {
                    total -= b.Quantity;
                }
            }
            float damagedQuantity = 0;
            float missingQuantity = 0;
            if (product.Deffective != null)
            {
                float.TryParse(product.Deffective.Damaged, out damagedQuantity);
                float.TryParse(product.Deffective.Missing, out missingQuantity);
            }
            TotalStockCost += (product.availablequantity - total - damagedQuantity - missingQuantity) * product.RetailSellPrice;
        }
    }
    [HeaderAttribute("Production Details")]
    public GameObject productionButton;
    public RectTransform rawMaterialHolder;
    public TMP_InputField productionQuantityInput;
    /// <summary>
    /// Highlights the chosen tab button and sets the other back to its normal colour.
    /// </summary>
    public void selectProductDetailsOptionType(bool basicDetails)
    {
        basicDetils = basicDetails;
        if (basicDetails)
        {
            basicDetailsButton.image.color = buttonHighlightedColor;
            StockDetailsButton.image.color = StockDetailsButton.colors.normalColor;
        }
        else
        {
            basicDetailsButton.image.color = basicDetailsButton.colors.normalColor;
            StockDetailsButton.image.color = buttonHighlightedColor;
        }
    }
    
    public GameObject RawMaterialShow;
    /// <summary>
    /// The price is stored as text and parsed only when displayed.
    /// </summary>
    [Serializable]
    public struct pricingOption
    {
        public string optionName;
        public string optionPrice;
    }

    /// <summary>
    /// Both counts are text; GetStockDetails treats any unparsable value as 0.
    /// </summary>
    [Serializable]
    public class DamagedProducts
    {
        public string Damaged;
        public string Missing;

    }

    /// <summary>
    /// GetStockDetails sums Quantity across all usage records of a product.
    /// </summary>
    [Serializable]
    public class ProductUsage
    {
        public string usageType;
        public string id;
        public float Quantity;
        public string batch;
        public string GodownId = "Default";
    }

    [Serializable]
    private class Wrapper
    {
        public string value;

        public Wrapper(string value)
        {
            this.value = value;
        }
    }

    public List<pricingOption> pricingOptions = new List<pricingOption>();

    [HeaderAttribute("Pricing options")]
    public RectTransform pricingOptionHolder;

    public GameObject newPricingOptionElement;
    public PricingOptionElement pricingOptionAddMenu;
    public Button addPricingOptionButton;

    /// <summary>
    /// Adds the option typed in the add menu to pricingOptions and as a display row, then clears
    /// the menu inputs.
    /// </summary>
    public void addNewPricingOption()
    {
        pricingOption newPricingOption;
        newPricingOption.optionName = pricingOptionAddMenu.optionNameInput.text;
        newPricingOption.optionPrice = pricingOptionAddMenu.optionPriceInput.text;
        GameObject tempPricingOption = Instantiate(newPricingOptionElement);
        tempPricingOption.transform.SetParent(pricingOptionHolder, false);
        // Placing the row first keeps the holder's two fixed trailing children last, which the
        // cleanup loop in Add relies on.
        tempPricingOption.transform.SetSiblingIndex(0);
        tempPricingOption.transform.GetComponent<PricingOptionElement>().optionNameShow.text = newPricingOption.optionName;
        // The price text must parse as a float for this display; Update only checks that it is
        // non-empty.
        tempPricingOption.transform.GetComponent<PricingOptionElement>().optionPriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(float.Parse(newPricingOption.optionPrice));
        tempPricingOption.transform.GetComponent<PricingOptionElement>().pricingOption = newPricingOption;
        pricingOptions.Add(newPricingOption);
        pricingOptionAddMenu.optionNameInput.text = string.Empty;
        pricingOptionAddMenu.optionPriceInput.text = string.Empty;
    }
    public void getRandomBarcode()
    {
        Barcode.text = BarcodeGenerator.GetUniqueBarcode();
    }

    /// <summary>
    /// productNumber is a position in products, not a ProductNumber. Picking the same product again
    /// adds 1 to its row's quantity instead of adding a second row.
    /// </summary>
    public void addProductionItem(int productNumber)
    {
        Product tempProduct = products[productNumber];
        for (int i = 0; i < productionItems.Count; i++)
        {
            if (productionItems[i].productNumber == tempProduct.ProductNumber)
            {
                float temp = float.Parse(productionItems[i].QuantityInput.text);
                temp++;
                productionItems[i].QuantityInput.text = temp.ToString();
                return;
            }
        }
        GameObject show = Instantiate(RawMaterialShow);
        show.transform.SetParent(rawMaterialHolder,false);
        ProductionItemUi productionItemUi = show.GetComponent<ProductionItemUi>();
        productionItemUi.productNumber = tempProduct.ProductNumber;
        productionItemUi.productNameShow.text = tempProduct.Name;
        productionItemUi.QuantityTypeShow.text = quantityTypeList[tempProduct.quantitytype].shortForm;
        productionItemUi.QuantityInput.text = "1";
        productionItems.Add(productionItemUi);
        ErrorHandler.Log(tempProduct.Name + " added");
    }

    /// <summary>
    /// Rejects an empty name, then creates the category remotely.
    /// </summary>
    public void addCategory()
    {
        if (productCategoryInput.text.Length == 0)
        {
            ErrorHandler.LogError("Enter category name");
            return;
        }
        StartCoroutine(CreateProductCatagory());

    }
    [HeaderAttribute("Product category")]
    public List<string> ProductCategory = new List<string>();
    public TMP_InputField productCategoryInput;
    public TMP_Dropdown CategorySelect;
    public GameObject CreateCatagoryPanel;
    /// <summary>
    /// Writes the category as a JSON string under its own name. On success the trailing create
    /// entry is replaced by the new name followed by a new create entry.
    /// </summary>
    public IEnumerator CreateProductCatagory()
    {
       

        string catagory = productCategoryInput.text;


        // The category name goes into the URL path unchanged, e.g. "Snacks" ends the path with
        // /ProductCatagories/Snacks.json.
        string u = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Lists/ProductCatagories/" + catagory + ".json";

        // Convert the JSON string to bytes
        byte[] data = System.Text.Encoding.UTF8.GetBytes("\"" + catagory + "\"");

        // Create the PUT request
        using (UnityWebRequest request = UnityWebRequest.Put(u, data))
        {
            // Send the request
            yield return request.SendWebRequest();

            // Check if the request was successful
            if (request.result == UnityWebRequest.Result.Success)
            {
                ProductCategory.RemoveAt(ProductCategory.Count - 1);
                ProductCategory.Add(catagory);
                ProductCategory.Add("Create Category");
                productCategoryInput.text = string.Empty;
                CreateCatagoryPanel.SetActive(false);
            }
            else
            {
                ErrorHandler.LogError("Failed to create category");
            }
        }
        // Runs whether or not the request succeeded, so listeners are notified either way.
        RefreshProductCategories();
    }
    /// <summary>
    /// Opens the create panel only when the last option, the create entry, is selected.
    /// </summary>
    public void CreateCategory()
    {
        if (CategorySelect.value == CategorySelect.options.Count-1)
        {
            CreateCatagoryPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the page and stores the callback for this session.
    /// </summary>
    public void OpenAddProductPage(OnProductAdded onProductAdded)
    {
        AddProductpage.SetActive(true);
        this.onProductAdded = onProductAdded;
    }

}
