/*
 * Defines the serializable records for products, bill lines, customers, production and godown
 * stock, and converts between them. BillItemData builds one bill line from one of four sources: an
 * on-screen billing row, a stored Product with a batch and purchase price, an AI-read purchase
 * bill item, or a Tally inventory entry. Each source path fills prices, tax rates and a
 * ProductInfo snapshot of the product. Product and ProductInfo copy fields into each other, and
 * each has a deserialization hook that replaces -1 tax and MRP placeholders. Several constructors
 * read AddProduct.instance.quantityTypeList, so that instance must already be set when they run.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using static BillingManager;
using static JWTMethod;
using static FindProducts;
using static GenerateInference;
using static MainBillManager;
using static AIPurchaseBill;
[System.Serializable]
public class BillItemData
{
    public string productNumber;
    public string productName;
    public string brandName;
    public string ExpiryDate;
    public string HSNCode;
    public double Quantity;
    public double price;
    public double discountPrice;
    public double totalPrice;
    /// <summary>
    /// The constructors fill this differently: the UI path stores the list index as a string, the
    /// Product path stores the quantity type name, and the Tally path stores the unit text taken
    /// from the quantity string.
    /// </summary>
    public string QuantityType;
    public double taxableAmount;
    public double discountedAmount;
    public int QuantityUnitUsed;
    /// <summary>
    /// Defaults to "0" so that a line built without a batch still carries a batch key.
    /// </summary>
    public string batchId = "0";
    public bool customSerivce;
    public double GST;
    public double CGST;
    public double SGST;
    public double IGST;
    public double CESS;
    public ProductInfo product;
    public double finalPurchasePrice;
    public double ActualQuantityUsed;
    /// <summary>
    /// Reads numbers from the row's text fields, so double.Parse or float.Parse throws a
    /// FormatException if a field is empty or not numeric.
    /// </summary>
    public BillItemData(BillingItemUI item)
    {
        this.productNumber = item.productNumber;
        this.productName = item.productName.text;
        this.HSNCode = item.HSNCode.text;
        this.Quantity = float.Parse(item.Quantity.text);
        this.price = double.Parse(item.price.text);
        this.totalPrice = double.Parse(item.Total.text);
        this.brandName = item.product.BrandName;
        this.ExpiryDate = item.product.ExpiryDate;
        this.product = new ProductInfo(item.product);
        this.taxableAmount = item.taxableAmountperItem;
        this.discountedAmount = item.FinalDiscountAmount;
        this.product = new ProductInfo(item.product);
        this.batchId = item.batchId;
        // A row index of -1 is the only case that sets customSerivce here.
        if (item.index == -1)
        {
            customSerivce = true;
        }
        // Purchase rows take their rates from the product's purchase GST, split evenly into CGST
        // and SGST. For example, 18 gives CGST 9, SGST 9 and IGST 18.
        if (!item.purchase)
        {
            this.GST = item.GST;
            this.CGST = item.CGST;
            this.SGST = item.SGST;
            this.IGST = item.IGST;
            this.CESS = item.CESS;
        }
        else
        {
            this.GST = item.product.purchaseGST;
            this.CGST = item.product.purchaseGST/2;
            this.SGST = item.product.purchaseGST/2;
            this.IGST = item.product.purchaseGST;
            this.CESS = item.product.purchaseCess;
        }
        this.QuantityUnitUsed = item.QuantityUnitDropdown.value;
        // Converts the entered quantity back through the selected unit's conversion factor. For
        // example, 500 with a factor of 1000 gives 0.5.
        this.ActualQuantityUsed = Quantity / item.ConversionFactors[item.QuantityUnitDropdown.value];
        // Finds the first quantity type whose short form equals the dropdown's visible text. If
        // none matches, QuantityType stays null.
        for (int i = 0; i < AddProduct.instance.quantityTypeList.Length; i++)
        {
            if (AddProduct.instance.quantityTypeList[i].shortForm == item.QuantityUnitDropdown.options[item.QuantityUnitDropdown.value].text)
            {
                this.QuantityType = i.ToString();
                break;
            }
        }
        
    }

    /// <summary>
    /// Leaves every field at its default, apart from batchId, which keeps "0".
    /// </summary>
    public BillItemData()
    {

    }

    /// <summary>
    /// Builds a purchase line from a stored product; totalPrice is the unit price times the
    /// quantity, with no discount.
    /// </summary>
    public BillItemData(Product product,string batchId,double Quantity,double purchasePrice)
    {
        this.productNumber = product.ProductNumber;
        this.productName = product.Name;
        this.HSNCode = product.HSNCode;
        this.Quantity = Quantity;
        this.price = purchasePrice;
        this.totalPrice = price*Quantity;
        this.QuantityType = AddProduct.instance.quantityTypeList[product.quantitytype].QuantityName;
        this.brandName = product.BrandName;
        this.ExpiryDate = product.ExpiryDate;
        this.product = new ProductInfo(product);
        this.product.PurchasePrice = purchasePrice;
        // The purchase price is treated as tax-inclusive, and the tax is backed out. For example,
        // price 118 with GST 18 and cess 0 gives 118*100/118 = 100 taxable.
        float taxrate = product.purchaseCess + product.purchaseGST;
        double taxableAmount = (price*100)/(100+taxrate);
        this.taxableAmount = taxableAmount;
        this.discountedAmount = 0;
        this.batchId = batchId;
        this.GST = product.purchaseGST;
        this.CGST = product.purchaseGST / 2;
        this.SGST = product.purchaseGST / 2;
        this.IGST = product.purchaseGST;
        this.CESS = product.purchaseCess;
        this.customSerivce = false;
    }

    /// <summary>
    /// Works out per-unit figures from the bill's line totals. For example, taxable 200, tax 36 and
    /// quantity 2 give a unit price of 118 and 100 taxable.
    /// </summary>
    public BillItemData(AIBillItems item)
    {
        double totalamount = (item.taxable_value + item.tax)/item.quantity;
        taxableAmount = item.taxable_value/item.quantity;
        // Builds a temporary Product with number "-1" that carries the bill's rates as both sale
        // and purchase tax, so that the ProductInfo copy below has them.
        Product p = new Product();
        p.Name = item.item_name;
        p.ExpiryDate = item.ExpiryDate;
        p.PurchasePrice = totalamount;
        p.RetailSellPrice = totalamount;
        p.HSNCode = item.HSN_SAC_code;
        p.ProductNumber = "-1";
        p.purchaseGST = item.GST_percent;
        p.purchaseCess = item.CESS_percent;
        p.MRP = p.RetailSellPrice;
        p.gst = item.GST_percent;
        p.sgst = item.GST_percent / 2;
        p.cgst = item.GST_percent / 2;
        p.cess = item.CESS_percent;
        this.productNumber = "-1";
        this.productName = item.item_name;
        this.HSNCode = item.HSN_SAC_code;
        this.Quantity = item.quantity;
        this.price = totalamount;
        this.totalPrice = price * Quantity;
        this.ExpiryDate = item.ExpiryDate;
        this.product = new ProductInfo(p);
        this.product.PurchasePrice = totalamount;
        this.discountedAmount = 0;
        this.batchId = "0";
        // These read from the ProductInfo copy, whose purchaseGst and purchaseCESS came from the
        // temporary product's GST_percent and CESS_percent.
        this.GST = product.purchaseGst;
        this.CGST = product.purchaseGst/2;
        this.SGST = product.purchaseGst/2 ;
        this.IGST = product.purchaseGst;
        this.CESS = product.purchaseCESS;
        this.customSerivce = true;
    }

    /// <summary>
    /// Builds a line from a Tally entry whose quantity, rate and discount are strings that may
    /// include units. Each number is pulled out with parseTallyQuantity, and the unit with
    /// parseTallyQuantityType.
    /// </summary>
    public BillItemData(TallyBillFetcher.TallyInventoryItems item){
        this.productNumber = "-1";
        this.productName = item.productName;
        this.HSNCode = item.HSNCode;
        this.Quantity = parseTallyQuantity(item.Quantity);
        this.price = parseTallyQuantity(item.RATE);
        this.discountedAmount =parseTallyQuantity(item.DISCOUNT);
        this.QuantityType = parseTallyQuantityType(item.Quantity); ;
        this.customSerivce = true;
        ProductInfo prd = new ProductInfo();
        prd.ProductNumber = "-1";
        prd.Name = item.productName;
        // Starts as a single space, and each description line is appended followed by a space.
        prd.Description = " ";
        if(item.productDescription!=null && item.productDescription.productDescption != null && item.productDescription.productDescption.Count > 0)
        { 
            for(int i = 0; i < item.productDescription.productDescption.Count; i++)
            {
                prd.Description += item.productDescription.productDescption[i] + " ";
            }
        }
        prd.PurchasePrice = 0;
        prd.RetailSellPrice = this.price;
        if (item.gstDetails!= null)
        {
            // gstDetails is read by the positions of the TallyBillFetcher.GST values.
            // float.TryParse sets a rate to 0 when its text does not parse.
            float.TryParse(item.gstDetails[(int)TallyBillFetcher.GST.IGSTRATE].GSTRate, out prd.gst);
            float.TryParse(item.gstDetails[(int)TallyBillFetcher.GST.CGSTRATE].GSTRate, out prd.cgst);
            float.TryParse(item.gstDetails[(int)TallyBillFetcher.GST.SGSTRATE].GSTRate, out prd.sgst);
            float.TryParse(item.gstDetails[(int)TallyBillFetcher.GST.CESSRATE].GSTRate, out prd.cess);
        }
        prd.HSNCode = item.HSNCode;
        this.batchId = "0";
        // Each batch gets the id "batch" plus its position, so the keys are unique within the
        // dictionary. this.batchId ends up holding the last batch's id.
        if (item.Batches!=null && item.Batches.Count > 0)
        {
            for(int i = 0;i < item.Batches.Count; i++)
            {
                string _batchId = "batch" + i;
                string batchName = item.Batches[i].BATCHNAME;
                double quantity = parseTallyQuantity(item.Batches[i].BILLEDQTY);
                this.batchId = _batchId;
                AddProduct.BatchDetails batchdetail = new AddProduct.BatchDetails();
                batchdetail.batchId = _batchId;
                batchdetail.batchName = batchName;
                batchdetail.price = this.price;
                // Converts the double quantity to float by way of its string form.
                batchdetail.Quantity = float.Parse(quantity.ToString());
                prd.batches.Add(_batchId, batchdetail);
            }
        }

        this.product = prd;
        // IGST is left out of the rate. The discount is taken off the unit price before the tax is
        // backed out. For example, rate 100, discount 10, CGST 9 and SGST 9 give 90*100/118 ≈
        // 76.27 taxable per unit, and totalPrice is 90 times the quantity.
        float taxrate = product.cgst + product.sgst + product.cess;
        double quantityPrice = this.price - discountedAmount;

        double actualAmount = (quantityPrice * 100) / (100f + taxrate);
        taxableAmount = actualAmount;
        
        this.GST = product.gst;
        this.CGST = product.cgst;
        this.SGST = product.sgst;
        this.CESS = product.cess;
        this.IGST = product.gst;

        this.totalPrice = quantityPrice * Quantity;
    }

    /// <summary>
    /// Keeps every character that is not a digit or a dot, then trims the ends. For example, "12.5
    /// Nos" gives "Nos". Null input returns a single space.
    /// </summary>
    public string parseTallyQuantityType(string Quantity)
    {
        string result = " ";

        if (Quantity != null)
        {
            // Iterate through each character in the string
            for (int i = 0; i < Quantity.Length; i++)
            {
                double test = 0;
                if (!double.TryParse(Quantity[i].ToString(), out test) && Quantity[i] != '.')
                {
                    result += Quantity[i];
                }
            }
            result = result.Trim();
        }

       return result;
    }
    /// <summary>
    /// Concatenates "0" with every digit and dot found, then parses the result. For example, "12.5
    /// Nos" becomes "012.5", which gives 12.5, and "1,200.00" becomes "01200.00", which gives 1200.
    /// Null input gives 0, and text that does not parse also gives 0.
    /// </summary>
    public double parseTallyQuantity(string Quantity)
    {
        string result = "0";
        if (Quantity != null)
        {
            // Iterate through each character in the string
            for (int i = 0; i < Quantity.Length; i++)
            {
                double test = 0;
                if (double.TryParse(Quantity[i].ToString(), out test))
                {
                    result += test;
                }
                if (Quantity[i] == '.')
                {
                    result += ".";
                }
            }
        }
        double value = 0;
        double.TryParse(result,out value);
        return value;
    }
}

/// <summary>
/// Holds a customer's personal detail records together with a string-to-string map of bill ids.
/// </summary>
public class CustomerDetails
{
    public CustomerPersonalDetails[] personaldetails;
    public Dictionary<string,string> billids = new Dictionary <string,string>();

    public CustomerDetails()
    {

    }
}
[System.Serializable]
public class CustomerPersonalDetails
{
    public string Name;
    public string Gstin;
    public string Pannumber;
    public string phoneNumber;
    public string Username;
    public BillingManager.CustomerAddress address;
    public double LedgerAmount;
    public bool isSupplier;
    public Dictionary<string,string> CustomerAdditionalFields = new Dictionary<string, string>();
}
[System.Serializable]
public class PersonalDetails
{
    public string BusinessName;
    public string GstinNumber;
    public string Username;
    public string emailid;
}

[System.Serializable]
public class Product
{
    public string ProductNumber;
    public string DateOfAdded;
    public string Name;
    public string BrandName;
    public FindProducts.DamagedProducts Deffective;
    public string Description;
    public double PurchasePrice;
    public double RetailSellPrice;
    /// <summary>
    /// -1 marks an MRP that was never set. The deserialization hook replaces it with the retail
    /// price.
    /// </summary>
    public double MRP = -1;
    public double currentQuantity;
    /// <summary>
    /// Two separate members hold usage. calculate reads only the lowercase usage dictionary.
    /// </summary>
    public Dictionary<string,string> Usage;
    public Dictionary<string,AddProduct.ProductUsage> usage = new Dictionary<string, AddProduct.ProductUsage>();
    public double WholeSalePrice;
    public float gst;
    public float cgst;
    public float sgst;
    public float igst;
    public float cess;
    public string Location;
    public int quantitytype;
    public double availablequantity;
    public double productionQuantity = 1;
    public double lowStockAlert;
    public string Barcode;
    public string ExpiryDate;
    public string HSNCode;
    public string Category;
    public Dictionary<string, AddProduct.BatchDetails> batches = new Dictionary<string, AddProduct.BatchDetails>();
    public Dictionary<string, ProductionData> productionData = new Dictionary<string, ProductionData>();
    public int productType;
    /// <summary>
    /// -1 marks a purchase rate that was never set. The deserialization hook falls back to the sale
    /// gst and cess values.
    /// </summary>
    public float purchaseGST = -1;
    public float purchaseCess = -1;
    public AddProduct.pricingOption[] pricingOptions;
    public Dictionary<string, ConversionClass> Conversion = new Dictionary<string, ConversionClass>();
    public ProductionItem[] productionItems;
    public Dictionary<string, GodownQuanity> GodownWiseQuantity = new Dictionary<string, GodownQuanity>();
    public bool isGrouped;
    public string GroupId;
    public Dictionary<string, string> attributes = new Dictionary<string, string>();

    /// <summary>
    /// Copies the ProductInfo fields, but not batches, Conversion or the purchase rates. Those keep
    /// their initial values: empty dictionaries and -1.
    /// </summary>
    public Product(ProductInfo product)
    {
        this.ProductNumber = product.ProductNumber;
        this.Name = product.Name;
        this.BrandName = product.BrandName;
        this.Description = product.Description;
        this.PurchasePrice = product.PurchasePrice;
        this.RetailSellPrice = product.RetailSellPrice;
        this.WholeSalePrice = product.WholeSalePrice;
        this.gst = product.gst;
        this.cgst = product.cgst;
        this.sgst = product.sgst;
        this.igst = product.igst;
        this.cess = product.cess;
        this.Location = product.Location;
        this.quantitytype = product.quantitytype;
        this.availablequantity = product.availablequantity;
        this.Barcode = product.Barcode;
        this.ExpiryDate = product.ExpiryDate;
        this.HSNCode = product.HSNCode;
        this.productType = product.productType;
        this.pricingOptions = product.pricingOptions;
    }

    public Product()
    {

    }

    /// <summary>
    /// Runs after deserialization by serializers that honor OnDeserializedAttribute. Each of the -1
    /// placeholders is filled independently.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
    {
        Debug.Log("Deserialized");
        if(purchaseGST == -1)
        {
            purchaseGST = gst;
        }
        if(purchaseCess == -1)
        {
            purchaseCess = cess;
        }
        if(MRP == -1)
        {
            MRP = RetailSellPrice;
        }
    }

    /// <summary>
    /// Sets current stock to the available quantity plus every batch quantity, minus every usage
    /// quantity. For example, available 10, batches of 5 and 3, and usage of 4 give 14.
    /// </summary>
    public void calculate()
    {
        double usageQuantity = 0;
        if (usage != null)
        {
            foreach (KeyValuePair<string, AddProduct.ProductUsage> pair in usage)
            {
                usageQuantity += pair.Value.Quantity;
            }
        }
        double totalQuantity = availablequantity;
        if (batches!=null && batches.Count>0)
        {
            foreach(KeyValuePair<string,AddProduct.BatchDetails> pair in batches)
            {
                totalQuantity += pair.Value.Quantity;
            }
        }
        // The result is not clamped, so usage above the stock gives a negative currentQuantity.
        currentQuantity = totalQuantity - usageQuantity;
    }
}

[System.Serializable]
public class ProductionItem
{
    public string name;
    public string productNumber;
    public double Quantity;
}

public class ConversionClass
{
    public string ConversionUnit;
    public string LastUnit;
}

/// <summary>
/// Records one production run: its batch, the quantity produced, its cost, and a string map of
/// usage entries.
/// </summary>
[System.Serializable]
public class ProductionData
{
    public string batchId;
    public string productionId;
    public double productionQuantity;
    public Dictionary<string,string> usage = new Dictionary<string, string>();
    public string ProductionItemId;
    public string Date;
    public double productionCost;
}


/// <summary>
/// Holds the stock of one product in one godown, with opening quantities keyed by batch id.
/// </summary>
[System.Serializable]
public class GodownQuanity
{
    public string GodownId;
    public double Quantity;
    public Dictionary<string,double> batchOpeningQuantity = new Dictionary<string, double>();
}

/// <summary>
/// A reduced copy of Product that is embedded in bill lines. It keeps prices, tax rates, batches
/// and unit conversions, but not usage, production or godown data.
/// </summary>
[System.Serializable]
public class ProductInfo
{
    public string ProductNumber;
    public string Name;
    public string BrandName;
    public string Description;
    public double PurchasePrice;
    public double RetailSellPrice;
    public double WholeSalePrice;
    public float gst;
    public float cgst;
    public float sgst;
    public float igst;
    public float cess;
    public string Location;
    public int quantitytype;
    public double availablequantity;
    public string Barcode;
    public string ExpiryDate;
    public string HSNCode;
    public int productType;
    public AddProduct.pricingOption[] pricingOptions;
    public Dictionary<string, AddProduct.BatchDetails> batches = new Dictionary<string, AddProduct.BatchDetails>();
    public float purchaseGst = -1;
    public float purchaseCESS = -1;
    public Dictionary<string, ConversionClass> Conversion = new Dictionary<string, ConversionClass>();

    /// <summary>
    /// batches and Conversion are assigned by reference, so this snapshot shares those dictionaries
    /// with the source Product, and changes through either one show in both.
    /// </summary>
    public ProductInfo(Product product)
    {
        this.ProductNumber = product.ProductNumber;
        this.Name = product.Name;
        this.BrandName = product.BrandName;
        this.Description = product.Description;
        this.PurchasePrice = product.PurchasePrice;
        this.RetailSellPrice = product.RetailSellPrice;
        this.WholeSalePrice = product.WholeSalePrice;
        this.gst = product.gst;
        this.cgst = product.cgst;
        this.sgst = product.sgst;
        this.igst = product.igst;
        this.cess = product.cess;
        // Copies the purchase rates even when they are still -1. The deserialization hook below
        // only repairs that case after deserializing.
        purchaseCESS = product.purchaseCess;
        purchaseGst = product.purchaseGST;
        this.Location = product.Location;
        this.quantitytype = product.quantitytype;
        this.availablequantity = product.availablequantity;
        this.Barcode = product.Barcode;
        this.ExpiryDate = product.ExpiryDate;
        this.HSNCode = product.HSNCode;
        this.productType = product.productType;
        this.pricingOptions = product.pricingOptions;
        this.batches = product.batches;
        this.Conversion = product.Conversion;
    }

    public ProductInfo()
    {

    }
    /// <summary>
    /// Only purchaseGst is tested. When it is -1, both purchase fields are reset from gst and cess,
    /// so a set purchaseGst with purchaseCESS still at -1 stays unchanged.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
    {
        if (purchaseGst == -1)
        {
            purchaseGst = gst;
            purchaseCESS = cess;
        }
    }
}
