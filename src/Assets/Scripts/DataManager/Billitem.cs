/*
 * Drives one line of a bill and recomputes it from its input fields every frame. The line shows a
 * product's name, HSN code, quantity, unit, price, discount, taxable amount, tax and total. An
 * AddBillItem overload or LoadBillItem fills the row from a product or a saved item, keeps a
 * private Product copy, reads the tax rates, and builds the unit dropdown with a matching
 * ConversionFactors list. Update then takes the entered price as tax-inclusive or adds GST and
 * cess to it, applies the discount, backs the tax out to get the taxable value, and writes the
 * per-unit tax components. The purchase flag is set for purchase bills, purchase orders and debit
 * notes, and switches these steps to purchase prices and rates.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BillingItemUI : MonoBehaviour
{
    /// <summary>
    /// Read from application settings in Start. When true, the price field already includes GST and
    /// cess; otherwise Update adds them.
    /// </summary>
    public bool ratePerItemIncludeTax;
    public bool purchase;
    public Product product;
    public string productNumber;
    public int index;
    public TMP_Text productName;
    public TMP_InputField HSNCode;
    public TMP_InputField Quantity;
    /// <summary>
    /// Kept parallel to the dropdown options: entry i is the divisor UpdateQuantityUnit applies
    /// when option i is chosen. The fill methods append the base unit last with factor 1.
    /// </summary>
    public List<double> ConversionFactors = new List<double>();
    public TMP_Dropdown QuantityUnitDropdown;
    /// <summary>
    /// Taxable value of one unit after the discount, in the same money units as the price field.
    /// </summary>
    public double taxableAmountperItem;
    public TMP_Text TaxableAmount;
    public TMP_InputField price;
    public TMP_Text Taxes;
    public TMP_InputField DiscountPercent;
    public TMP_InputField DiscountAmount;
    /// <summary>
    /// Discount per unit, parsed from DiscountAmount every frame; it is 0 when that field is empty.
    /// </summary>
    public double FinalDiscountAmount;
    public TMP_Text Total;
    public int billingIndex;
    public BillingManager billingManager;
    /// <summary>
    /// "0" means no batch. Any other id that exists in product.batches makes that batch's price
    /// replace the product price.
    /// </summary>
    public string batchId = "0";
    bool completeBillItem = false;
    public TMP_Text QuantityTypeShow;
    bool itemRemoved = false;
    /// <summary>
    /// Percent rates. For sales they come from the product when the row is filled; for purchases
    /// Update overwrites them from purchaseGST and purchaseCess every frame.
    /// </summary>
    public float GST;
    public float CGST;
    public float SGST;
    public float IGST;
    public float CESS;
    /// <summary>
    /// Tax on one unit's taxable value, not multiplied by the quantity.
    /// </summary>
    public double CGSTAmount;
    public double SGSTAmount;
    public double IGSTAmount;
    public double CESSAmount;

    private void Start()
    {
        ratePerItemIncludeTax = SettingsPage.instance.applicationSettings.ratePerItemIncludeTax;
    }

    public void UpdateCanvas()
    {
        StartCoroutine(UpdateCanvasAsync());
    }

    /// <summary>
    /// Waits one frame so that layout changes made this frame are in place before the canvases are
    /// rebuilt.
    /// </summary>
    public IEnumerator UpdateCanvasAsync()
    {
        yield return null;
        Canvas.ForceUpdateCanvases();
        Debug.Log("Updated"); 

    }

    private void Update()
    {
                    // Copies the HSN field into the row's private product copy every frame, so
                    // edits stay on that copy.
                    product.HSNCode = HSNCode.text;
        double cost = 0;
        // Here the price field is taken as already including tax. For sales the parsed value is
        // written back to RetailSellPrice unchanged.
        if (ratePerItemIncludeTax)
        {
            if (purchase == false)
            {
                // TryParse stores 0 when the text does not parse, so a blank price field gives a
                // cost of 0.
                double.TryParse(price.text, out product.RetailSellPrice);
                cost = product.RetailSellPrice;
                product.RetailSellPrice = cost;
            }
            else
            {
                double.TryParse(price.text, out product.PurchasePrice);
                cost = product.PurchasePrice;
            }

        }
        else
        {
            if (purchase == false)
            {
                double.TryParse(price.text, out product.RetailSellPrice);
                cost = product.RetailSellPrice;
                // Adds the GST and cess percentages to the entered price: 100 with gst 18 and cess
                // 0 gives 118, and that tax-inclusive figure is stored as the product price.
                cost+=cost*(product.gst+product.cess)/100f;
                product.RetailSellPrice = cost;
            }
            else
            {
                double.TryParse(price.text, out product.PurchasePrice);
                cost = product.PurchasePrice; 
                cost =cost+ cost*(product.purchaseGST+product.purchaseCess)/100f;
                product.PurchasePrice = cost;
            }
        }
        
        
        // A known batch overrides the cost with its own price. That price is converted to
        // tax-inclusive in the same way and written into the batch entry.
        if (batchId != "0" && product.batches.ContainsKey(batchId))
        {
            if(purchase == false)
            {
                double cost1 = 0;
                double.TryParse(price.text, out cost1);
                AddProduct.BatchDetails tmp = (product.batches[batchId]);

                if (ratePerItemIncludeTax==false)
                {
                                        cost1 =cost1+ cost1*(product.gst+product.cess)/100f;

                }
                // The batch entry is read, changed and assigned back, so the dictionary holds the
                // new price.
                tmp.price = cost1;
                product.batches[batchId]=tmp;
                cost = product.batches[batchId].price;
            }
            else
            {
                double cost1 = 0;
                double.TryParse(price.text, out cost1);
                AddProduct.BatchDetails tmp = (product.batches[batchId]);
                 if (ratePerItemIncludeTax==false)
                {
                                        cost1 =cost1+ cost1*(product.purchaseGST+product.purchaseCess)/100f;

                }
                tmp.purchasePrice = cost1;
                product.batches[batchId]=tmp;
                cost = product.batches[batchId].purchasePrice;
 
 
            }
        }

        // An empty quantity is reset to 1 so the float and double parses below have text to read.
        if (Quantity.text == string.Empty)
        {
            Quantity.text = "1";
        }

        // Whichever discount field has focus drives the other. At a cost of 118, entering 10
        // percent gives an amount of 11.8, and entering 11.8 as the amount gives back 10 percent.
        if (DiscountPercent.isFocused)
        {
            double a = 0;
            double.TryParse(DiscountPercent.text, out a);
            if (a == 0)
            {
                DiscountAmount.text = string.Empty;
            }
            DiscountAmount.text = (cost * a / 100f).ToString();
        }

        if (DiscountAmount.isFocused)
        {
            double a = 0;
            double.TryParse(DiscountAmount.text, out a);
            if (a == 0)
            {
                DiscountPercent.text = string.Empty;
            }
            DiscountPercent.text = (a / cost * 100f).ToString();
        }

        // FinalDiscountAmount is per unit and is read only from the amount field, so a percent
        // entry takes effect through the amount it produced.
        if (DiscountAmount.text == string.Empty)
        {
            FinalDiscountAmount= 0;
        }
        else
        {
            double.TryParse(DiscountAmount.text, out FinalDiscountAmount);
        }


        
        // Backs the tax out of the discounted tax-inclusive cost. For example, cost 118, no
        // discount, gst 18 and cess 0 gives 100 × 118 / 118 = 100.
        if(purchase==false)
        taxableAmountperItem = 100f * (cost - FinalDiscountAmount) / (100f + product.gst+product.cess);
        else
        taxableAmountperItem = 100f * (cost - FinalDiscountAmount) / (100f + product.purchaseGST+product.purchaseCess);
        
        // Row figures scale with quantity. With quantity 2, the example gives a taxable amount of
        // 200, a total of 236 and taxes of 36, which is total minus taxable.
        TaxableAmount.text = ApplicationManager.instance.FormatCurrencyWithCommas(taxableAmountperItem * float.Parse(Quantity.text));

        Total.text = ApplicationManager.instance.FormatCurrencyWithCommas((cost - FinalDiscountAmount) * double.Parse(Quantity.text));

        Taxes.text = ApplicationManager.instance.FormatCurrencyWithCommas((cost - FinalDiscountAmount) * double.Parse(Quantity.text) - (taxableAmountperItem * float.Parse(Quantity.text)));

        
        // Sales use the rates stored when the row was filled. Purchases use half of purchaseGST
        // for CGST and SGST and all of it for IGST, so 18 gives 9, 9 and 18, and the rate fields
        // are overwritten to match.
        if (purchase == false)
        {
            CGSTAmount = calculateTax(taxableAmountperItem, CGST);
            SGSTAmount = calculateTax(taxableAmountperItem, SGST);
            IGSTAmount = calculateTax(taxableAmountperItem, IGST);
            CESSAmount = calculateTax(taxableAmountperItem, CESS);
            
        }
        else
        {
            CGSTAmount = calculateTax(taxableAmountperItem, (product.purchaseGST / 2));
            SGSTAmount = calculateTax(taxableAmountperItem, (product.purchaseGST / 2));
            IGSTAmount = calculateTax(taxableAmountperItem, (product.purchaseGST));
            CESSAmount = calculateTax(taxableAmountperItem, (product.purchaseCess));
            GST = product.purchaseGST;
            CGST = product.purchaseGST/2;
            SGST = product.purchaseGST/2;
            IGST = product.purchaseGST;
            CESS = product.purchaseCess;
        }
    }

    /// <summary>
    /// Recomputes the amount from the stored product price, not from the price field text: 10
    /// percent of a 250 price gives 25.
    /// </summary>
    public void UpdateDiscount()
    {
        float a = 0;
        float.TryParse(DiscountPercent.text, out a);
        if (a == 0)
        {
            DiscountAmount.text = string.Empty;
        }
        DiscountAmount.text = ((purchase ? product.PurchasePrice : product.RetailSellPrice) * a / 100f).ToString();
        
    }

    /// <summary>
    /// Fills the row from a catalogue product. The three purchase bill types set purchase, the
    /// quantity starts at 1, and the batch price replaces the retail price when batchId names an
    /// existing batch.
    /// </summary>
    public void AddBillItem(Product product)
    {

        if (billingManager.billType == BillingManager.BillType.PurchaseBill || billingManager.billType == BillingManager.BillType.PurchaseOrder
            || billingManager.billType == BillingManager.BillType.DebitNote)
        {
            purchase = true;
        }

        double cost = product.RetailSellPrice;
        if (batchId != "0" && product.batches.ContainsKey(batchId))
        {
            cost = product.batches[batchId].price;
        }

        Quantity.text = "1";

        productName.text = product.Name;

        HSNCode.text = product.HSNCode;

        double tempCost = 0f;
        productNumber = product.ProductNumber;
        // The first taxable value uses gst and cess. On the next frame, Update replaces it using
        // the rates that match the purchase flag.
        tempCost = (100f * cost / (100f + product.gst+product.cess));

        taxableAmountperItem = tempCost;
        TaxableAmount.text = (tempCost).ToString();
        Taxes.text = ((cost - tempCost)).ToString();

        // Purchases show PurchasePrice in the field. cost, which is the retail or batch price, is
        // still used for the taxable, tax and total texts set here.
        if(purchase==false)
        price.text = ApplicationManager.instance.FormatCurrencyWithCommas(cost);
        else
        price.text = ApplicationManager.instance.FormatCurrencyWithCommas(product.PurchasePrice);

        Total.text = (cost).ToString();

        // Serializing and deserializing gives the row its own Product instance, so later edits in
        // Update do not change the object passed in.
        string jsonString = JsonConvert.SerializeObject(product);
        this.product = JsonConvert.DeserializeObject<Product>(jsonString);

        GST = product.gst;
        CGST = product.cgst;
        SGST = product.sgst;
        IGST = product.igst;
        CESS = product.cess;
        CGSTAmount = calculateTax(tempCost, CGST);
        SGSTAmount = calculateTax(tempCost, SGST);
        IGSTAmount = calculateTax(tempCost, IGST);
        CESSAmount = calculateTax(tempCost, CESS);

        // Each conversion adds its factor, plus the short name of its LastUnit entry in
        // quantityTypeList. The product's own unit is appended last with factor 1 and selected, so
        // the dropdown starts on the base unit.
        QuantityUnitDropdown.options.Clear();
        if (product.Conversion != null)
            foreach (KeyValuePair<string, ConversionClass> c in product.Conversion)
            {
                // int.Parse and double.Parse throw on non-numeric LastUnit or ConversionUnit text.
                int lastIndex = int.Parse(c.Value.LastUnit);
                double conversionFactor = double.Parse(c.Value.ConversionUnit);
                ConversionFactors.Add(conversionFactor);
                QuantityUnitDropdown.options.Add(new TMP_Dropdown.OptionData(AddProduct.instance.quantityTypeList[lastIndex].shortForm));
            }
        QuantityUnitDropdown.options.Add(new TMP_Dropdown.OptionData(AddProduct.instance.quantityTypeList[product.quantitytype].shortForm));
        ConversionFactors.Add(1f);

        QuantityUnitDropdown.value = QuantityUnitDropdown.options.Count - 1;
        QuantityUnitDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Rebuilds a row from a saved bill item. Quantity, price and batch come from the item; the tax
    /// rates and unit list come from item.product.
    /// </summary>
    public void AddBillItem(BillItemData item)
    {
        if (billingManager.billType == BillingManager.BillType.PurchaseBill || billingManager.billType == BillingManager.BillType.PurchaseOrder
            || billingManager.billType == BillingManager.BillType.DebitNote)
        {
            purchase = true;
        }

        double cost = item.price;
        batchId = item.batchId;
        Quantity.text = "1";

      

        Quantity.text = (item.Quantity).ToString();
        
        productName.text = item.product.Name;

        HSNCode.text = item.product.HSNCode;

        double tempCost = 0f;
        productNumber = item.product.ProductNumber;
        tempCost = (100f * cost / (100f + product.purchaseGST + product.purchaseCess)); 
        taxableAmountperItem = tempCost;
        TaxableAmount.text = (tempCost).ToString();
        // Here taxes and total cover the whole quantity, while TaxableAmount stays per unit, until
        // Update rewrites all three.
        Taxes.text = ((cost * item.Quantity - tempCost * item.Quantity)).ToString();
        
        if(purchase==false)
        price.text = ApplicationManager.instance.FormatCurrencyWithCommas(cost);
        else
        price.text = ApplicationManager.instance.FormatCurrencyWithCommas(item.product.PurchasePrice);

        Total.text = (item.price * item.Quantity).ToString();

        string jsonString = JsonConvert.SerializeObject(item.product);
        this.product = JsonConvert.DeserializeObject<Product>(jsonString);

        GST = item.product.gst;
        CGST = item.product.cgst;
        SGST = item.product.sgst;
        IGST = item.product.igst;
        CESS = item.product.cess;
        CGSTAmount = calculateTax(tempCost, CGST);
        SGSTAmount = calculateTax(tempCost, SGST);
        IGSTAmount = calculateTax(tempCost, IGST);
        CESSAmount = calculateTax(tempCost, CESS);
        

        QuantityUnitDropdown.options.Clear();
        if (product.Conversion != null)
            foreach (KeyValuePair<string, ConversionClass> c in product.Conversion)
            {
                int lastIndex = int.Parse(c.Value.LastUnit);
                double conversionFactor = double.Parse(c.Value.ConversionUnit);
                ConversionFactors.Add(conversionFactor);
                QuantityUnitDropdown.options.Add(new TMP_Dropdown.OptionData(AddProduct.instance.quantityTypeList[lastIndex].shortForm));
            }
        QuantityUnitDropdown.options.Add(new TMP_Dropdown.OptionData(AddProduct.instance.quantityTypeList[product.quantitytype].shortForm));
        ConversionFactors.Add(1f);

        
        QuantityUnitDropdown.value = QuantityUnitDropdown.options.Count - 1;
        QuantityUnitDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Repeats the steps of the BillItemData overload of AddBillItem for a saved item.
    /// </summary>
    public void LoadBillItem(BillItemData item)
    {
        if (billingManager.billType == BillingManager.BillType.PurchaseBill || billingManager.billType == BillingManager.BillType.PurchaseOrder
            || billingManager.billType == BillingManager.BillType.DebitNote)
        {
            purchase = true;
        }


        double cost = item.price;
        batchId = item.batchId;
        Quantity.text = "1";
        Quantity.text = (item.Quantity).ToString();
        productName.text = item.product.Name;
        HSNCode.text = item.product.HSNCode;

        double tempCost = 0f;
        productNumber = item.product.ProductNumber;
        tempCost = (100f * cost / (100f + product.purchaseGST +product.purchaseCess)); 
        taxableAmountperItem = tempCost;
        TaxableAmount.text = (tempCost).ToString();
        Taxes.text = ((cost * item.Quantity - tempCost * item.Quantity)).ToString();
        
        if(purchase==false)
        price.text = ApplicationManager.instance.FormatCurrencyWithCommas(cost);
        else
        price.text = ApplicationManager.instance.FormatCurrencyWithCommas(item.product.PurchasePrice);

        Total.text = (item.price * item.Quantity).ToString();

        string jsonString = JsonConvert.SerializeObject(item.product);
        this.product = JsonConvert.DeserializeObject<Product>(jsonString);

        GST = item.product.gst;
        CGST = item.product.cgst;
        SGST = item.product.sgst;
        IGST = item.product.igst;
        CESS = item.product.cess;
        CGSTAmount = calculateTax(tempCost, CGST);
        SGSTAmount = calculateTax(tempCost, SGST);
        IGSTAmount = calculateTax(tempCost, IGST);
        CESSAmount = calculateTax(tempCost, CESS);

        QuantityUnitDropdown.options.Clear();
        if (product.Conversion != null)
            foreach (KeyValuePair<string, ConversionClass> c in product.Conversion)
            {
                int lastIndex = int.Parse(c.Value.LastUnit);
                double conversionFactor = double.Parse(c.Value.ConversionUnit);
                ConversionFactors.Add(conversionFactor);
                QuantityUnitDropdown.options.Add(new TMP_Dropdown.OptionData(AddProduct.instance.quantityTypeList[lastIndex].shortForm));
            }
        QuantityUnitDropdown.options.Add(new TMP_Dropdown.OptionData(AddProduct.instance.quantityTypeList[product.quantitytype].shortForm));
        ConversionFactors.Add(1f);

        
        QuantityUnitDropdown.value = QuantityUnitDropdown.options.Count - 1;
        QuantityUnitDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Stores the price field into the product price, then divides it by the chosen unit's factor.
    /// A price of 120 with factor 12 shows 10; the base unit divides by 1 and leaves the price
    /// unchanged.
    /// </summary>
    public void UpdateQuantityUnit()
    {
        double conversionFactor = ConversionFactors[QuantityUnitDropdown.value];
        double cost = product.RetailSellPrice;
        if(purchase==false)
        double.TryParse(price.text, out product.RetailSellPrice);
        else
        double.TryParse(price.text, out product.PurchasePrice);
        
        
        if (purchase == false)
        {
            cost = product.RetailSellPrice;
        }
        else
        {
            cost = product.PurchasePrice;
        }
        
        cost = cost / conversionFactor;
        price.text = cost.ToString();
    }



    /// <summary>
    /// Tax for a percentage of a taxable amount: 100 at 9 percent gives 9.
    /// </summary>
    public double calculateTax(double taxableAmount, float taxPercentage)
    {
        return taxableAmount * taxPercentage / 100d;
    }

  /// <summary>
  /// Adds one to the quantity; float.Parse throws if the field holds non-numeric text.
  /// </summary>
  public void add()
    {
        float quantity = float.Parse(Quantity.text);
        quantity = quantity + 1;
        Quantity.text = quantity.ToString();
    }
    /// <summary>
    /// A quantity of exactly 1 is left alone. Other values drop by one and are clamped at 0, so 0.5
    /// becomes 0.
    /// </summary>
    public void reduce()
    {
        float quantity = float.Parse(Quantity.text);
        if (float.Parse(Quantity.text) != 1)
        {
            quantity = quantity - 1;
            quantity = Mathf.Clamp(quantity, 0, float.MaxValue);
            Quantity.text = quantity.ToString();
        }
    }
    /// <summary>
    /// Removes the row from the manager's list before destroying it. Unity defers Destroy to the
    /// end of the frame, so the flag below is still set.
    /// </summary>
    public void DeleteItem()
    {
        billingManager.billItems.Remove(this);
        Destroy(this.gameObject);
        itemRemoved = true;
    }

}
