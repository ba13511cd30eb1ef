/*
 * Drives a product's detail screen. OpenProductPage fills the general, pricing and tax labels and
 * works out remaining stock per batch by subtracting usage records. It then builds batch rows,
 * production-history rows and usage rows from prefabs. The static instance lets batch rows and
 * other components read productNumber and product1. EditPage copies product1 into the edit form,
 * and AddBatchPage and PrintBarcode pass product1 to their panels. OpenProductPage does not assign
 * product1 itself.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using static AddProduct;
using static ProductDetailsPage;

public class ProductDetailsPage : MonoBehaviour
{
    public GameObject ProductInfoPage, InventoryPage;
    public Product product1;
    public static ProductDetailsPage instance;
    public TMP_Text productNameShow;
    public Barcodeprinting barcodePrinting;

    [Header("General Info")]
    public TMP_Text productNameShow2;
    public TMP_Text brandNameShow;
    public TMP_Text desctiptionShow;

    [Header("pricing info")]
    public TMP_Text purchasePriceShow;
    public TMP_Text retailPriceShow;
    public TMP_Text wholesalePriceShow;
    public TMP_Text MRPShow;

    [Header("Tax info")]
    public TMP_Text HSNCodeShow;
    public TMP_Text GSTShow;
    public TMP_Text cessShow;

    public string productNumber;
    public TMP_Text StockShow;

    public GameObject EditproductPage;
    public EdirProductDetails editproductpage;
    public TMP_Text GSTPurchaseShow, CessPurchaseShow;

    [Header("Batching details")]
    public GameObject batchShowObject;
    public RectTransform batchesHolder;
    public GameObject noBatchesPrompt;
    public AddNewBatchPanel addBatch;


    [Header("Production Detials")]
    public GameObject productionHistoryElement;
    public RectTransform productionDataHolder;
    [Header("Usage details")]
    public GameObject UsageElement;
    public RectTransform usageHolder;
    /// <summary>
    /// Registers the singleton in Start, so instance stays null until this component's first frame.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroy(this) removes only this duplicate component and leaves its GameObject in
            // place.
            Destroy(this);
        }
    }
    public void OpenProductPage(Product product)
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
        // and every old row is removed.
        for (int i = 0; i < batchesHolder.childCount; i++)
        {
            Destroy(batchesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < productionDataHolder.childCount; i++)
        {
            Destroy(productionDataHolder.GetChild(i).gameObject);
        }
        ProductInfoPage.SetActive(true);
        // On Android and iOS the inventory page is hidden while product info is shown. On other
        // platforms both stay active.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            InventoryPage.SetActive(false);
        }
        productNameShow.text      = product.Name;
        productNameShow2.text      = product.Name;
        brandNameShow.text = product.BrandName;
        desctiptionShow.text = product.Description;
        purchasePriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.PurchasePrice);
        retailPriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.RetailSellPrice);
        wholesalePriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.WholeSalePrice);
        MRPShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.MRP);
        HSNCodeShow.text = product.HSNCode;
        GSTShow.text = product.gst + "%";
        cessShow.text = product.cess + "%";
        GSTPurchaseShow.text = product.purchaseGST + "%";
        CessPurchaseShow.text = product.purchaseCess + "%";
        // Kept so batch rows can build their update URL from it.
        productNumber = product.ProductNumber;
        float usage = 0;
        if (product.Usage != null)
        {
            foreach (KeyValuePair<string, string> usages in product.Usage)
            {
                usage += float.Parse(usages.Value);
            }
        }
        // Stock left in the default batch starts at availablequantity. Each named batch starts at
        // its own Quantity, keyed by batchId.
        double totalQuantity = product.availablequantity;
        Dictionary<string, double> ModifiedBatches = new Dictionary<string, double>();
        if (product.batches != null)
        {
            foreach (KeyValuePair<string, BatchDetails> Batches in product.batches)
            {
                // batchId values must be unique, because Dictionary.Add throws on a repeated key.
                ModifiedBatches.Add(Batches.Value.batchId, Batches.Value.Quantity);
            }
        }
        if (product.usage != null)
        {
            foreach (ProductUsage usages in product.usage.Values)
            {
                // A usage with batch "0" draws from the default stock. Any other batch reduces
                // that batch's remaining amount, and a usage naming an unknown batch is ignored.
                if (usages.batch == "0")
                {
                    totalQuantity -= usages.Quantity;
                }
                else
                {
                    if (ModifiedBatches.ContainsKey(usages.batch))
                        ModifiedBatches[usages.batch] -= usages.Quantity;
                }
            }
        }
        // Example: availablequantity 10, batches A=5 and B=3, and usages of 2 on batch "0" and 1
        // on A. This gives default 8, A=4, B=3, so 15 is shown.
        double totalStockAvailable = totalQuantity;
        foreach (KeyValuePair<string, double> batches in ModifiedBatches)
        {
            totalStockAvailable += batches.Value;
        }
        StockShow.text = totalStockAvailable+"";
        // Batch rows appear only when named batches exist. The default row is added first, and
        // only if its remainder is nonzero.
        if (product.batches != null && product.batches.Count > 0)
        {
            noBatchesPrompt.SetActive(false);
            if (totalQuantity != 0)
            {
                GameObject default1 = Instantiate(batchShowObject);
                default1.transform.SetParent(batchesHolder, false);
                // The default row gets batchId "0" and no batchdetails.
                default1.GetComponent<BatchDetailsProductPage>().batchId = "0";
                default1.GetComponent<BatchDetailsProductPage>().BatchName.text = "Default";
                default1.GetComponent<BatchDetailsProductPage>().ExpiryDate.text = product.ExpiryDate;
                default1.GetComponent<BatchDetailsProductPage>().purchasePrice.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.PurchasePrice);
                default1.GetComponent<BatchDetailsProductPage>().price.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.RetailSellPrice);
                // Value is remaining quantity times retail price, for example 8 × 50 = 400.
                double defaultValue = totalQuantity * product.RetailSellPrice;
                default1.GetComponent<BatchDetailsProductPage>().Quantity.text = totalQuantity + " " + AddProduct.instance.quantityTypeList[product.quantitytype].shortForm;
                default1.GetComponent <BatchDetailsProductPage>().Value.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(defaultValue);
            }
            foreach (KeyValuePair<string, BatchDetails> batches in product.batches)
            {
                GameObject temp = Instantiate(batchShowObject);
                temp.transform.SetParent(batchesHolder, false);
                temp.GetComponent<BatchDetailsProductPage>().batchdetails = batches.Value;
                temp.GetComponent<BatchDetailsProductPage>().batchId = batches.Value.batchId;
                temp.GetComponent<BatchDetailsProductPage>().BatchName.text = batches.Value.batchName;
                temp.GetComponent<BatchDetailsProductPage>().ExpiryDate.text = batches.Value.expiryDate;
                temp.GetComponent<BatchDetailsProductPage>().purchasePrice.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(batches.Value.purchasePrice);
                temp.GetComponent<BatchDetailsProductPage>().price.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(batches.Value.price);
                // Lookup by batchId relies on each dictionary value's batchId, which is the key
                // added above.
                double value = ModifiedBatches[batches.Value.batchId] * batches.Value.price;
                temp.GetComponent<BatchDetailsProductPage>().Quantity.text = ModifiedBatches[batches.Value.batchId] + " " + AddProduct.instance.quantityTypeList[product.quantitytype].shortForm;
                temp.GetComponent<BatchDetailsProductPage>().Value.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(value);
            }
        }
        else
        {
            noBatchesPrompt.SetActive(true);
        }
        // Old usage rows are cleared here, separately from the batch and production holders
        // cleared at the top.
        for (int i = 0; i < usageHolder.childCount; i++)
        {
            Destroy(usageHolder.GetChild(i).gameObject);
        }
        if (product.usage != null)
        {
            foreach (KeyValuePair<string, ProductUsage> usage1 in product.usage)
            {
                // Usages whose id contains "Production" get a production-history row as well as
                // their usage row.
                if (usage1.Value.id.Contains("Production"))
                {
                    GameObject productionHistory = Instantiate(productionHistoryElement);
                    productionHistory.transform.SetParent(productionDataHolder, false);
                    productionHistory.GetComponent<ProductionHistoryElement>().productionId = usage1.Value.id;
                    productionHistory.GetComponent<ProductionHistoryElement>().productNumber = product.ProductNumber;
                }
                // Fields are set right after Instantiate. ProductUsageElement's Start, which reads
                // them, runs on a later frame.
                GameObject temp = Instantiate(UsageElement);
                temp.transform.SetParent(usageHolder, false);
                temp.GetComponent<ProductUsageElement>().usageId = usage1.Value.id;
                temp.GetComponent<ProductUsageElement>().usageType = usage1.Value.usageType;
                temp.GetComponent<ProductUsageElement>().Quantity = usage1.Value.Quantity;
                temp.GetComponent<ProductUsageElement>().productId = product.ProductNumber;
            }
        }
    }
    public void AddBatchPage()
    {
        addBatch.OpenEditBatchPage(product1);
    }
    public void PrintBarcode()
    {
        // Only a barcode equal to string.Empty stops here with an error.
        if (product1.Barcode == string.Empty)
        {
            ErrorHandler.LogError("Product doesn't have barcode assigned, please edit the product to add barcode");
            return;
        }
        barcodePrinting.OpenBarcodePrintingPage(product1);
    }
    public void EditPage()
    {
        editproductpage.product = product1;
        editproductpage.ProductName.text = product1.Name;
        editproductpage.BrandName.text = product1.BrandName;
        editproductpage.Barcode.text = product1.Barcode;
        editproductpage.ExpiryDate.text = product1.ExpiryDate;
        editproductpage.Description.text = product1.Description;
        editproductpage.PurchasePrice.text = product1.PurchasePrice + "";
        editproductpage.RetailSellPrice.text = product1.RetailSellPrice + "";
        editproductpage.WholeSalePrice.text = product1.WholeSalePrice + "";
        editproductpage.HSNInput.text = product1.HSNCode;
        // Each price input's unit dropdown, its second child, is reset to the first option.
        editproductpage.PurchasePrice.transform.GetChild(1).GetComponent<TMP_Dropdown>().value = 0;
        editproductpage.RetailSellPrice.transform.GetChild(1).GetComponent<TMP_Dropdown>().value = 0;
        editproductpage.WholeSalePrice.transform.GetChild(1).GetComponent<TMP_Dropdown>().value = 0;
        editproductpage.availablequantity.text = product1.availablequantity + "";
        if (product1.Location != null)
        {
            editproductpage.Location.text = product1.Location;
        }
        editproductpage.quantitytype.value = product1.quantitytype;

        // Selects the first GST entry whose GST and CESS both match the product. If none match,
        // the dropdown keeps its current value.
        for(int i=0; i < editproductpage.gstDetails.Length; i++)
        {
            if(editproductpage.gstDetails[i].GST == product1.gst && editproductpage.gstDetails[i].CESS == product1.cess)
            {
                Debug.Log("Working" + i);
                editproductpage.GSTDetailsDropDown.value = i;
                editproductpage.GSTDetailsDropDown.RefreshShownValue();
                break;
            }
        }
        if (product1.Conversion != null && product1.Conversion.Count > 0)
        {
            foreach (KeyValuePair<string, ConversionClass> Conversion in product1.Conversion)
            {
                // Builds one conversion row per stored conversion and adds each to
                // ConversionGameobjects.
                GameObject temp = Instantiate(editproductpage.ConversionGameobject);
                temp.transform.SetParent(editproductpage.ConversionParent, false);
                // Options follow quantityTypeList order, so a stored index selects the same unit.
                for (int i = 0; i < AddProduct.instance.quantityTypeList.Length; i++)
                {
                    TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                    option.text = AddProduct.instance.quantityTypeList[i].shortForm;
                    temp.GetComponent<ConversionData>().SecondQuantityUnit.options.Add(option);
                }
                // Each new row is inserted at sibling position 3, pushing earlier rows down, so
                // the last one added sits highest.
                temp.transform.SetSiblingIndex(3);
                temp.GetComponent<ConversionData>().FirstQuantityUnitText.text = AddProduct.instance.quantityTypeList[product1.quantitytype].shortForm;
                // LastUnit holds a dropdown index as text. int.Parse throws if it is not numeric.
                temp.GetComponent<ConversionData>().SecondQuantityUnit.value = int.Parse(Conversion.Value.LastUnit);
                temp.GetComponent<ConversionData>().ConversionValue.text = Conversion.Value.ConversionUnit;
                editproductpage.ConversionGameobjects.Add(temp);
            }
        }
    }
    /// <summary>
    /// Rounds to at most two decimals with "0.##" and splits on '.'. The whole part is then
    /// formatted with the current culture's group separators. Example: 12345.75 gives "12345.75",
    /// then "12,345" + ".75", so "12,345.75".
    /// </summary>
    public string FormatCurrencyWithCommas(float amount)
    {
        string[] parts = amount.ToString("0.##").Split('.');
        // int.Parse throws for whole parts outside the int range, above 2,147,483,647.
        string indianFormattedPart = int.Parse(parts[0]).ToString("N0");
        if (parts.Length > 1)
        {
            return indianFormattedPart + "." + parts[1];
        }
        else
        {
            return indianFormattedPart;
        }
    }
}
