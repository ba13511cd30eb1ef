/*
 * Integration tests for products, stock, godowns, production, stock groups, HSN search and barcode
 * labels. Each test drives the app through the text commands a player's actions would trigger.
 * Most tests open a signed-in business, add products through the AddProduct form with Add, then
 * read the stored JSON under SoftwareDetails or the text the UI shows. Row builds the command path
 * to the FindProducts component of an inventory list row, by its position in the list. Products
 * and Product read the database after each action, so every assertion sees what was saved, not
 * only what is in memory.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// Area B: products and inventory, run as the player runs them.
public class InventoryTests
{
    /// <summary>
    /// Every test that stores products needs a signed-in business, because the database paths hang
    /// off its user id.
    /// </summary>
    static App Open()
    {
        var app = new App();
        app.SignedInWithBusiness();
        return app;
    }

    /// <summary>
    /// Sets name, purchase price, retail price and quantity, then runs any extra commands, then
    /// calls Add last. Extra fields or batches therefore take effect in the same save.
    /// </summary>
    static void Add(App app, string name, string purchase, string retail, string qty, params string[] more) =>
        app.Run(new[] { "set AddProduct.ProductName " + name, "set AddProduct.PurchasePrice " + purchase, "set AddProduct.RetailSellPrice " + retail,
            "set AddProduct.availablequantity " + qty }.Concat(more).Append("call AddProduct.Add").ToArray());

    /// <summary>
    /// Falls back to an empty object when nothing is stored yet, so tests that expect no products
    /// can assert Empty instead of handling null.
    /// </summary>
    static JObject Products(App app) => app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails/Products") as JObject ?? new JObject();
    /// <summary>
    /// Single fails if no product or more than one product has this name, so it also guards against
    /// duplicate saves.
    /// </summary>
    static JToken Product(App app, string name) => Products(app).Properties().Select(p => p.Value).Single(p => (string)p["Name"] == name);
    /// <summary>
    /// The trailing dot lets callers add a member name, for example Row(0) + "QuantityUsed".
    /// </summary>
    static string Row(int i) => "InventoryManager.ChildHolder.transform.[" + i + "].gameObject.FindProducts.";

    [Fact]
    public void AddProductWithTaxedPricesBatchesConversionPricingAndCategory()
    {
        using var app = Open();
        // Sale slab 2 is 12%, and both tax dropdowns set to 1 mark the purchase price and the MRP
        // as tax-exclusive. The conversion goes to unit 3 at 12 per unit, and batch B-1 at 100 is
        // also marked tax-exclusive.
        app.Run("set AddProduct.productCategoryInput Grains", "call AddProduct.addCategory", "set AddProduct.CategorySelect Grains",
            "set AddProduct.GSTDetailsDropDown 2", "set AddProduct.PurchasePrice.transform.[0].gameObject.TMP_Dropdown 1", "set AddProduct.MRPInput.transform.[0].gameObject.TMP_Dropdown 1",
            "call AddProduct.getRandomBarcode", "call AddProduct.AddConversion",
            "set AddProduct.ConversionGameobjects.[0].ConversionData.SecondQuantityUnit 3", "set AddProduct.ConversionGameobjects.[0].ConversionData.ConversionValue 12",
            "set AddProduct.pricingOptionAddMenu.optionNameInput Dozen", "set AddProduct.pricingOptionAddMenu.optionPriceInput 300", "call AddProduct.addNewPricingOption",
            "set AddProduct.enableBatchingToggle true", "set AddProduct.batchNameInput B-1", "set AddProduct.batchPriceInput 100", "set AddProduct.batchPriceTaxInfo 1",
            "set AddProduct.batchQuantityInput 10", "call AddProduct.addBatch");
        Add(app, "Basmati Rice", "100", "120", "");
        var p = Product(app, "Basmati Rice");
        Assert.Equal(112.0, (double)p["PurchasePrice"]);  // grossed up with the purchase slab, which follows the sale slab (12%) on a new business's first product
        // The MRP is the 120 retail price grossed up by 12%: 120 × 1.12 = 134.4.
        Assert.Equal((12.0, 134.4), ((double)p["gst"], (double)p["MRP"]));
        // The random barcode is 13 digits long.
        Assert.Equal(13, ((string)p["Barcode"]).Length);
        Assert.Equal("Grains", (string)p["Category"]);
        // The conversion row stores the second unit index chosen in the form as LastUnit.
        Assert.Equal("3", (string)((JProperty)p["Conversion"].First).Value["LastUnit"]);
        // The pricing option named Dozen keeps its price of 300 as text.
        Assert.Equal("300", (string)p["pricingOptions"][0]["optionPrice"]);
        // The batch price of 100, marked tax-exclusive, is stored as 100 × 1.12 = 112.
        Assert.Equal(112.0, (double)((JProperty)p["batches"].First).Value["price"]);
        // A category is also stored under Lists/ProductCatagories, keyed by its own name.
        Assert.Equal("Grains", (string)app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails/Lists/ProductCatagories/Grains"));
        Assert.Contains("Basmati Rice", app.Show("InventoryManager.ChildHolder"));
        Assert.Equal("10Nos", app.Show(Row(0) + "QuantityUsed"));  // the batch kept in memory after the form is cleared
        Assert.Equal("2", app.Show("AddProduct.pricingOptionHolder.childCount"));  // the option's row cleared, the add menu's two rows kept
        Add(app, "Toor Dal", "100", "112", "5", "set AddProduct.GSTDetailsDropDown 2");
        Assert.Equal(112.0, (double)Product(app, "Toor Dal")["MRP"]);  // no MRP given: the retail price, not taxed again
    }

    [Fact]
    public void ProductionProductKeepsItsRawMaterials()
    {
        using var app = Open();
        Add(app, "Wheat Flour", "30", "40", "100");
        Add(app, "Yeast", "10", "15", "20");
        // Type 1 is a production product. Adding product 0 twice leaves one Wheat Flour row of
        // quantity 2, and deleting row 1 removes the Yeast row.
        app.Run("set AddProduct.ProductTypeDropdown 1", "call AddProduct.addProductionItem 0", "call AddProduct.addProductionItem 0",
            "call AddProduct.addProductionItem 1", "call AddProduct.productionItems.[1].Delete", "set AddProduct.productionQuantityInput 10");
        Add(app, "Bread", "20", "30", "0");
        var p = Product(app, "Bread");
        // The production fields are saved only because the type dropdown was set to 1.
        Assert.Equal(1, (int)p["productType"]);
        Assert.Equal(10.0, (double)p["productionQuantity"]);
        var item = Assert.Single(p["productionItems"]);
        Assert.Equal("Wheat Flour", (string)item["name"]);
        // The quantity 2 comes from the two adds of the same raw material.
        Assert.Equal(2.0, (double)item["Quantity"]);
    }

    [Theory]
    [InlineData("", "100", "120")]      // no name
    [InlineData("Salt", "100", "")]     // no retail price
    public void AddProductNeedsNameAndPrices(string name, string purchase, string retail)
    {
        using var app = Open();
        // Empty fields are passed on as they are, so this checks the form's own validation.
        app.Run("set AddProduct.ProductName " + name, "set AddProduct.PurchasePrice " + purchase, "set AddProduct.RetailSellPrice " + retail, "call AddProduct.Add");
        // A refused save writes nothing to the database.
        Assert.Empty(Products(app));
    }

    [Fact]
    public void ConversionToTheProductsOwnUnitIsRefused()
    {
        using var app = Open();
        // Unit 0 is the product's own base unit, so converting to it is invalid.
        app.Run("call AddProduct.AddConversion", "set AddProduct.ConversionGameobjects.[0].ConversionData.SecondQuantityUnit 0",
            "set AddProduct.ConversionGameobjects.[0].ConversionData.ConversionValue 12");
        Add(app, "Salt", "10", "20", "5");
        // One bad conversion row blocks the whole product, not just that row.
        Assert.Empty(Products(app));
    }

    [Fact]
    public void ImportProductsFromCsvKeepsProductNumberKeys()
    {
        using var app = Open();
        Add(app, "Wheat Flour", "30", "40", "100");
        string csv = Path.Combine(app.PersistentData, "products.csv");
        Directory.CreateDirectory(app.PersistentData);
        // The header order fixes the column mapping. HSN codes with a leading zero must stay text.
        File.WriteAllText(csv, "name,brand,description,purchase price,retail price,HSN,gst,cgst,sgst,qty\nToor Dal,Tata,1kg,110,140,0713,5,2.5,2.5,40\nGreen Tea,Lipton,25 bags,150,199,0902,18,9,9,12\n");
        app.Run("set FileBrowser.nextPath " + csv, "call AddProduct.ConvertCSVToJson");
        var products = Products(app);
        // The two CSV rows are added next to the product already typed in, not in place of it.
        Assert.Equal(3, products.Count);
        // CSV products get the same ProductNumber keys as products added through the form.
        Assert.All(products.Properties(), p => Assert.Equal(p.Name, (string)p.Value["ProductNumber"]));
        Assert.Equal("0902", (string)Product(app, "Green Tea")["HSNCode"]);
        // Stock value is quantity × retail price: 100 × 40, plus 40 × 140, plus 12 × 199.
        Assert.EndsWith("11,988", app.Show("InventoryManager.totalStockShow"));  // 4000 + 5600 + 2388
    }

    [Fact]
    public void EditProductStoresBrandUnitAndConversionAndReopensThePage()
    {
        using var app = Open();
        Add(app, "Basmati Rice", "100", "120", "50", "set AddProduct.HSNInput 1006");
        Add(app, "Haldi", "80", "100", "20", "set AddProduct.HSNInput 091030");
        // Haldi, the second row, is edited and saved with its retail price marked by the tax
        // dropdown.
        app.Run("call " + Row(1) + "ShowProductInformation", "call ProductDetailsPage.EditPage", "set EdirProductDetails.RetailSellPrice.transform.[1].gameObject.TMP_Dropdown 1",
            "call EdirProductDetails.SaveButton");
        // The edit page is re-activated before rice is edited, so it reopens with rice's data and
        // not Haldi's.
        app.Run("call " + Row(0) + "ShowProductInformation", "call EdirProductDetails.gameObject.SetActive true", "call ProductDetailsPage.EditPage", "set EdirProductDetails.BrandName Daawat",
            "set EdirProductDetails.RetailSellPrice 130", "set EdirProductDetails.GSTDetailsDropDown 1", "set EdirProductDetails.quantitytype 1",
            "call EdirProductDetails.AddConversion", "set EdirProductDetails.ConversionGameobjects.[0].ConversionData.SecondQuantityUnit 3",
            "set EdirProductDetails.ConversionGameobjects.[0].ConversionData.ConversionValue 25", "call EdirProductDetails.SaveButton");
        var p = Product(app, "Basmati Rice");
        Assert.Equal("Daawat", (string)p["BrandName"]);
        Assert.Equal(1, (int)p["quantitytype"]);
        Assert.Equal(130.0, (double)p["RetailSellPrice"]);  // the price flag of Haldi's edit not carried over
        // GST slab 1 sets both gst and igst to 5. The HSN entered at creation survives the edit.
        Assert.Equal((5.0, 5.0, "1006"), ((double)p["gst"], (double)p["igst"], (string)p["HSNCode"]));
        Assert.Equal("25", (string)((JProperty)p["Conversion"].First).Value["ConversionUnit"]);
        // After saving, the product details page shows the new brand.
        Assert.Equal("Daawat", app.Show("ProductDetailsPage.brandNameShow"));
        app.Run("call ProductDetailsPage.EditPage", "set EdirProductDetails.Description Long grain", "call EdirProductDetails.SaveButton");
        Assert.Equal("Long grain", (string)Product(app, "Basmati Rice")["Description"]);  // a second save with its conversion row
    }

    [Fact]
    public void AddAndEditABatchOnTheProductPage()
    {
        using var app = Open();
        Add(app, "Basmati Rice", "100", "120", "50", "set AddProduct.GSTDetailsDropDown 1");
        app.Run("call " + Row(0) + "ShowProductInformation", "call ProductDetailsPage.AddBatchPage", "set AddNewBatchPanel.BatchName LOT-7",
            "set AddNewBatchPanel.QuantityInput 20", "set AddNewBatchPanel.RetailSellPrice 100", "set AddNewBatchPanel.sellPriceTaxInfo 1", "call AddNewBatchPanel.addBatch");
        var batch = (JProperty)Product(app, "Basmati Rice")["batches"].First;
        // The batch price of 100 is marked tax-exclusive on a 5% product, so it is stored as 105.
        Assert.Equal(105.0, (double)batch.Value["price"]);
        // Stock is the product's own 50 plus the batch's 20.
        Assert.Equal("70", app.Show("ProductDetailsPage.StockShow"));
        string row = "ProductDetailsPage.batchesHolder.[1].gameObject.BatchDetailsProductPage.";
        // The batch's row sits at index 1 of batchesHolder. Name and price are edited in place on
        // that row.
        app.Run("call " + row + "EditButton", "set " + row + "BatchNameEdit LOT-7A", "set " + row + "PriceEdit 140", "call " + row + "Savebatch");
        batch = (JProperty)Product(app, "Basmati Rice")["batches"].First;
        Assert.Equal("LOT-7A", (string)batch.Value["batchName"]);
        Assert.Equal(140.0, (double)batch.Value["price"]);
        // Editing the name and price leaves the batch quantity at 20.
        Assert.Equal(20.0, (double)batch.Value["Quantity"]);

        // GetBatchDetails must run before EditBatch, so that the edit page has batch rows to
        // change.
        app.Run("call ProductDetailsPage.EditPage", "call EdirProductDetails.GetBatchDetails", "set EdirProductDetails.BatchesGameObjects.[0].BatchEditPrefab.PriceShow 150",
            "set EdirProductDetails.BatchesGameObjects.[0].BatchEditPrefab.Qty 25", "call EdirProductDetails.EditBatch");
        batch = (JProperty)Product(app, "Basmati Rice")["batches"].First;
        Assert.Equal((150.0, "LOT-7A"), ((double)batch.Value["price"], (string)batch.Value["batchName"]));
        // Stock is the product's 50 plus the batch quantity, now 25.
        Assert.Equal("75", app.Show("ProductDetailsPage.StockShow"));
    }

    [Fact]
    public void StockUsageEntriesDamagedTotalsAddedQuantityAndDelete()
    {
        using var app = Open();
        Add(app, "Basmati Rice", "100", "120", "50");
        Add(app, "Sugar", "40", "45", "30");
        app.Run("call " + Row(0) + "EditpanelActive");
        // Dropdown types: 0 adds stock, 1 takes stock out, 2 marks it missing and 3 marks it
        // damaged. Each entry is added separately.
        foreach (var (type, qty) in new[] { (0, 10), (1, 5), (2, 2), (3, 3) })
            app.Run("set EditProduct.QuantityDropdown " + type, "set EditProduct.InputField " + qty, "call EditProduct.AddStock");
        Assert.Equal("50Nos", app.Show(Row(0) + "QuantityUsed"));  // 50 + 10 - 5 - 2 - 3
        var usage = Product(app, "Basmati Rice")["usage"].Values().ToList();
        // Both the add and the removal entries are recorded as EditStock; missing and damaged get
        // their own types.
        Assert.Equal(new[] { "EditStock", "EditStock", "MissingStock", "DamagedStock" }, usage.Select(u => (string)u["usageType"]));

        // Sugar is the second row. The damaged and missing counts are posted under its Deffective
        // node.
        app.Run("call " + Row(1) + "ActivateEditPanel", "set InventoryManager.DamagedField 2", "set InventoryManager.MissingField 1", "call InventoryManager.PostDeffectiveProducts");
        Assert.Equal("2", (string)Product(app, "Sugar")["Deffective"]["Damaged"]);
        app.Run("call " + Row(1) + "ActivateAddQuantityPanel", "set InventoryManager.AddQuantity 20", "call InventoryManager.AddQuantityData");
        // AddQuantityData adds to the stored quantity: 30 + 20 = 50.
        Assert.Equal(50.0, (double)Product(app, "Sugar")["availablequantity"]);
        Assert.Equal("50Nos", app.Show(Row(1) + "QuantityUsed"));

        // Deleting a row removes the product both from the database and from the in-memory list
        // that AddProduct keeps.
        app.Run("call " + Row(1) + "DeleteProduct");
        Assert.Equal(new[] { "Basmati Rice" }, Products(app).Properties().Select(p => (string)p.Value["Name"]));
        Assert.Equal(1, int.Parse(app.Show("AddProduct.products.Count")));
    }

    [Fact]
    public void InventoryListSearchCategoryFilterAndStockValue()
    {
        using var app = Open();
        app.Run("set AddProduct.productCategoryInput Grains", "call AddProduct.addCategory");
        Add(app, "Basmati Rice", "100", "120", "50", "set AddProduct.CategorySelect Grains");
        Add(app, "Sugar", "40", "45", "30");
        // Stock value: 50 × 120 + 30 × 45 = 6000 + 1350 = 7350, shown with a thousands separator.
        Assert.EndsWith("7,350", app.Show("InventoryManager.totalStockShow"));
        app.Run("set InventoryManager.SearchField rice", "call InventoryManager.SearchProduct");
        Assert.DoesNotContain("Sugar", app.Show("InventoryManager.ChildHolder"));
        // The search must be cleared before the category filter, otherwise the filter would apply
        // on top of the earlier search result.
        app.Run("set InventoryManager.SearchField ", "call InventoryManager.SearchProduct", "set InventoryManager.CategoryDropdown Grains", "call InventoryManager.OnFilterChanged");
        var list = app.Show("InventoryManager.ChildHolder");
        Assert.Contains("Basmati Rice", list);
        Assert.DoesNotContain("Sugar", list);
    }

    [Fact]
    public void GodownsListDefaultAndCreateFeedsTheInventory()
    {
        using var app = Open();
        // A new business starts with only the default godown, at index 0.
        Assert.Equal("0 Default Godown", app.Show("InventoryManager.GodownSelectDropdown"));
        Add(app, "Sugar", "40", "45", "30");
        app.Run("set GodownManager.GodownNameInput Bhiwandi Store", "set GodownManager.PhoneNumberInput 9822012345", "set GodownManager.AddressInput MIDC",
            "set GodownManager.PincodeInput 421302", "set GodownManager.CityInput Bhiwandi", "call GodownManager.SaveGodown");
        var godowns = (JObject)app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails/Godowns");
        Assert.Equal("Bhiwandi", (string)godowns.Properties().Single().Value["GodownCity"]);
        // The saved godown is added to the dropdown at index 1 and becomes the current choice.
        Assert.Equal("1 Bhiwandi Store", app.Show("InventoryManager.GodownSelectDropdown"));
        app.Run("call InventoryManager.UpdateGodownQuantity");
        // Sugar was stocked before this godown existed, so its quantity there is 0.
        Assert.Equal("0Nos", app.Show(Row(0) + "QuantityUsed"));
        app.Run("set InventoryManager.GodownSelectDropdown 0", "call InventoryManager.UpdateGodownQuantity");
        // Switching back to the default godown shows Sugar's 30 again.
        Assert.Equal("30Nos", app.Show(Row(0) + "QuantityUsed"));
    }

    [Fact]
    public void ProductionRunHistoryAndDelete()
    {
        using var app = Open();
        Add(app, "Wheat Flour", "30", "40", "100");
        Add(app, "Yeast", "10", "15", "20");
        app.Run("set AddProduct.ProductTypeDropdown 1", "call AddProduct.addProductionItem 0", "call AddProduct.addProductionItem 1", "set AddProduct.productionQuantityInput 10");
        Add(app, "Bread", "20", "30", "0");
        // The production page opens from a nested button in the third row, which is where Bread is
        // listed.
        string open = "call " + Row(2) + "TotalQuantity.transform.[0].[0].[1].gameObject.Button.onClick.Invoke";
        // This run produces 20 units using 2 of the first raw material, and stores them in a new
        // batch at a retail price of 32.
        app.Run(open, "set ProductionManager.ProductionQuantityInput 20", "set ProductionManager.productionItemsHolder.[0].gameObject.ProductionItemUi.QuantityInput 2",
            "set ProductionManager.batchingType 1", "set ProductionManager.BatchNameInput BR-01", "set ProductionManager.batchRetailPriceInput 32", "call ProductionManager.SaveProduction");
        var bread = Product(app, "Bread");
        Assert.Equal("BR-01", (string)((JProperty)bread["batches"].First).Value["batchName"]);
        // The produced product's usage holds the output as a negative quantity, so Stock adds it
        // back.
        Assert.Equal(-20.0, (double)bread["usage"].First.First["Quantity"]);
        // The raw material's usage holds the 2 consumed.
        Assert.Equal(2.0, (double)Product(app, "Wheat Flour")["usage"].First.First["Quantity"]);
        Assert.Contains("Production", app.Show("AddProduct.products.[0].usage"));  // recorded in memory too

        app.Run("call " + Row(2) + "ShowProductInformation");
        // The 20 produced are the whole stock of Bread, which was added with 0.
        Assert.Equal("20", app.Show("ProductDetailsPage.StockShow"));
        Assert.Contains("BR-01", app.Show("ProductDetailsPage.productionDataHolder"));
        Assert.Contains("Production_", app.Show("ProductDetailsPage.usageHolder"));  // the usage row, dated from the production record
        // Deleting asks for confirmation, and only the confirmation button runs the delete.
        app.Run("call ProductDetailsPage.productionDataHolder.[0].gameObject.ProductionHistoryElement.DeleteProduction", "call ApplicationManager.ConfirmationButton.onClick.Invoke");
        // The delete removes the usage entries of both the output and its raw materials.
        Assert.Null(Product(app, "Bread")["usage"]);
        Assert.Null(Product(app, "Wheat Flour")["usage"]);
        Assert.Null(app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails/Production/ProductionData"));
        // The in-memory copy is emptied to {} and not removed, unlike the stored node.
        Assert.Equal("{}", app.Show("AddProduct.products.[0].usage"));
    }

    [Fact]
    public void ProductionPageRefusesARegularProduct()
    {
        using var app = Open();
        Add(app, "Sugar", "40", "45", "30");
        app.Run("call " + Row(0) + "TotalQuantity.transform.[0].[0].[1].gameObject.Button.onClick.Invoke");
        // A regular product never gets set on the production manager, so no production can be
        // saved for it.
        Assert.Equal("null", app.Show("ProductionManager.product"));
    }

    [Fact]
    public void StockGroupWithVariantsAndItsPage()
    {
        using var app = Open();
        // The retail price of 350 is marked tax-exclusive under sale slab 1, which is 5%. Two
        // attribute rows are added.
        app.Run("set AddStockGroup.GroupNameInput T-Shirt", "set AddStockGroup.retailPriceInput 350", "set AddStockGroup.retailPriceInput.transform.[0].gameObject.TMP_Dropdown 1", "set AddStockGroup.GSTSaleDropdown 1",
            "set AddStockGroup.WholesalePriceInput.transform.[0].gameObject.TMP_Dropdown 1",  // no wholesale price, marked with tax
            "call AddStockGroup.AddVariationAttribute", "call AddStockGroup.AddVariationAttribute");
        // attr fills in an attribute row under VariantsHolder; item fills in a variant row under
        // VariationHolderEditor.
        string attr = "set AddStockGroup.VariantsHolder.[{0}].gameObject.VariationAttribute.", item = "AddStockGroup.VariationHolderEditor.[{0}].gameObject.StockGroupAttributeEditor.";
        // The options are set, then updated again after a size is added. Each update needs two
        // frames before it so the options are read. Variant rows list sizes first and colours
        // inside them, so row 2 is S-Red and row 3 is S-Blue.
        app.Run(string.Format(attr, 0) + "VariationName Size", string.Format(attr, 0) + "VariationOptions S",
            string.Format(attr, 1) + "VariationName Colour", string.Format(attr, 1) + "VariationOptions Red,Blue,Black", "frames 2",
            "call AddStockGroup.UpdateAttributesOptions", string.Format(attr, 0) + "VariationOptions S,M", "frames 2", "call AddStockGroup.UpdateAttributesOptions",
            "call " + string.Format(item, 2) + "GetBarcode",  // the variants' rows follow the editor's two header rows
            "set " + string.Format(item, 2) + "OpeningStockInput 5", "set " + string.Format(item, 3) + "RetailPriceInput 375", "call AddStockGroup.SaveStockGroupData");
        var products = Products(app).Properties().Select(p => p.Value).ToList();
        // Two sizes times three colours gives six products.
        Assert.Equal(6, products.Count);
        Assert.Equal((5.0, 367.5, 367.5), ((double)Product(app, "T-Shirt-S-Red")["availablequantity"], (double)Product(app, "T-Shirt-S-Red")["RetailSellPrice"], (double)Product(app, "T-Shirt-S-Red")["WholeSalePrice"]));  // 350 with 5% tax, once
        Assert.Equal(13, ((string)Product(app, "T-Shirt-S-Red")["Barcode"]).Length);
        Assert.Equal(375.0, (double)Product(app, "T-Shirt-S-Blue")["RetailSellPrice"]);
        Assert.Equal("Black", (string)Product(app, "T-Shirt-M-Black")["attributes"]["Colour"]);
        var group = ((JObject)app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails/ProductGroups")).Properties().Single().Value;
        // The group lists all six product ids, and each product points back with GroupId.
        Assert.Equal(6, ((JObject)group["ProductIdsInGroup"]).Count);
        Assert.All(products, p => Assert.Equal((string)group["groupid"], (string)p["GroupId"]));

        app.Run("call AddStockGroup.StockGroupShowHolder.[0].gameObject.StockGroupElement.OnClick");
        Assert.Equal("T-Shirt", app.Show("StockGroupInfoShowPage.GroupNameShowTitle"));
        Assert.Contains("T-Shirt-M-Black", app.Show("StockGroupInfoShowPage.ItemHolder"));

        // The second group's variant rows also start at index 2, so index 3 is its second size, 8.
        app.Run("set AddStockGroup.GroupNameInput Mojari", "set AddStockGroup.retailPriceInput 1200", "set AddStockGroup.GSTSaleDropdown 2", "call AddStockGroup.AddVariationAttribute",
            string.Format(attr, 0) + "VariationName Size", string.Format(attr, 0) + "VariationOptions 7", "frames 2", "call AddStockGroup.UpdateAttributesOptions",
            string.Format(attr, 0) + "VariationOptions 7,8", "frames 2", "call AddStockGroup.UpdateAttributesOptions",
            "set " + string.Format(item, 3) + "OpeningStockInput 7", "call AddStockGroup.SaveStockGroupData");  // a second group
        // The second group adds two sizes to the six earlier products, making 8.
        Assert.Equal(8, Products(app).Count);
        // Each group keeps its own slab: 5 for slab 1 and 12 for slab 2.
        Assert.Equal((5.0, 12.0), ((double)Product(app, "T-Shirt-S-Red")["igst"], (double)Product(app, "Mojari-8")["igst"]));
        app.Run("call AddStockGroup.StockGroupShowHolder.[1].gameObject.StockGroupElement.OnClick");
        Assert.Equal("Mojari", app.Show("StockGroupInfoShowPage.GroupNameShowTitle"));
        Assert.Contains("7Nos", app.Show("StockGroupInfoShowPage.ItemHolder"));  // its opening stock, in the session it was saved in
    }

    [Fact]
    public void VariantsWithoutAttributesAreNone()
    {
        using var app = Open();
        // With no attributes, the update must run without error and create no variant rows.
        Assert.DoesNotContain("error", app.Run("call AddStockGroup.UpdateAttributesOptions") ?? "");
        Assert.Equal(2, int.Parse(app.Show("AddStockGroup.VariationHolderEditor.childCount")));  // its two header rows only
    }

    [Theory]
    [InlineData("bread", "1905")]
    [InlineData("Rice", "1006")]
    public void HsnSearchCopiesTheCodeIntoTheProductForm(string text, string code)
    {
        using var app = new App();
        // Opening the first search result copies its HSN code into the AddProduct form.
        app.Run("set SearchHSNData.SearchField " + text, "call SearchHSNData.Search", "call SearchHSNData.childholder.transform.[0].gameObject.HSNData.GetHsnData");
        Assert.Equal(code, app.Show("AddProduct.HSNInput"));
    }

    [Fact]
    public void HsnSearchNeedsThreeLetters()
    {
        using var app = new App();
        // A search with two characters produces no result rows.
        app.Run("set SearchHSNData.SearchField ri", "call SearchHSNData.Search");
        Assert.Equal(0, int.Parse(app.Show("SearchHSNData.childholder.transform.childCount")));
    }

    [Fact]
    public void BarcodeLabelPdfAndPreview()
    {
        using var app = Open();
        Add(app, "Basmati Rice", "100", "120", "50", "call AddProduct.getRandomBarcode");
        app.Run("call " + Row(0) + "ShowProductInformation", "call ProductDetailsPage.PrintBarcode",
            "set Barcodeprinting.IncludeProductNameToggle true", "set Barcodeprinting.ShowRetailPriceToggle true", "set Barcodeprinting.PaperWidthInput 60", "call Barcodeprinting.UpdatePreview");
        var pdf = File.ReadAllBytes(Path.Combine(app.PersistentData, "Barcode.pdf"));
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        // The page height, 85.04 pt, is 30 mm.
        Assert.Contains("/MediaBox[0 0 170.08 85.04]", System.Text.Encoding.ASCII.GetString(pdf));  // 60 mm wide
        // The preview texture is read straight from the live Barcodeprinting component.
        var preview = (UnityEngine.Texture2D)UnityEngine.StandIn.Engine.AllComponents().OfType<Barcodeprinting>().First().printPreview.texture;
        var rgb = preview.GetPixels32().SelectMany(p => new[] { p.r, p.g, p.b }).ToArray();
        // The texture is decoded as RGB24, only as CODE_128, with TryHarder set.
        var read = new ZXing.BarcodeReaderGeneric { Options = { PossibleFormats = new[] { ZXing.BarcodeFormat.CODE_128 }, TryHarder = true } }
            .Decode(new ZXing.RGBLuminanceSource(rgb, preview.width, preview.height, ZXing.RGBLuminanceSource.BitmapFormat.RGB24));
        Assert.Equal((string)Product(app, "Basmati Rice")["Barcode"], read?.Text);  // the label's barcode scans as the product's

        app.Run("set Barcodeprinting.NoOfCopiesInput 3", "set Barcodeprinting.PrinterListDropdown Office_Printer", "call Barcodeprinting.PrintLabel");
        string jobs = Path.Combine(System.Environment.GetEnvironmentVariable("UNITY_DATA_PATH"), "PrintingManager", "Printed", "jobs.txt");
        // Printing finishes on its own, so the test polls for the jobs file for up to 100 × 50 ms.
        for (int i = 0; i < 100 && !File.Exists(jobs); i++) System.Threading.Thread.Sleep(50);
        // The job line records the printer, the copy count, the source file and the spooled job
        // file.
        Assert.Equal("Office_Printer|3x|Barcode.pdf|job0.pdf", File.ReadAllText(jobs).Trim());
        // The chosen paper width is saved under BP_PaperWidth in PlayerPrefs.
        Assert.Equal("60", app.Run("call PlayerPrefs.GetString BP_PaperWidth"));
    }

    [Fact]
    public void BarcodeLabelNeedsABarcode()
    {
        using var app = Open();
        Add(app, "Basmati Rice", "100", "120", "50");
        app.Run("call " + Row(0) + "ShowProductInformation", "call ProductDetailsPage.PrintBarcode");
        // Without a barcode, no label PDF is written.
        Assert.False(File.Exists(Path.Combine(app.PersistentData, "Barcode.pdf")));
    }

    [Fact]
    public void ProductsLoadWhenTheBusinessOpensAgain()
    {
        using var app = Open();
        Add(app, "Basmati Rice", "100", "120", "50", "set AddProduct.enableBatchingToggle true", "set AddProduct.batchNameInput B-1",
            "set AddProduct.batchPriceInput 100", "set AddProduct.batchQuantityInput 10", "call AddProduct.addBatch");
        app.Run("call " + Row(0) + "EditpanelActive", "set EditProduct.QuantityDropdown 1", "set EditProduct.InputField 5", "call EditProduct.AddStock");
        // Logging out and signing back in reloads products, batches and usage from the database.
        app.Run("call ApplicationManager.LogOut", "set FirebaseAuthentication.Email owner@sharma.in", "set FirebaseAuthentication.Password secret1",
            "call FirebaseAuthentication.SignIn", "call BusinessesButton.SetUserId");
        Assert.Contains("Basmati Rice", app.Show("InventoryManager.ChildHolder"));
        Assert.Equal("5Nos", app.Show(Row(0) + "QuantityUsed"));          // 0 opening + 10 in the batch - 5 used
        // Worked: 5 in stock × 120 retail = 600.
        Assert.Equal("600", app.Show("AddProduct.TotalStockCost"));       // those 5 at the retail price
        app.Run("call AddProduct.GetStockDetails");
        Assert.Equal("600", app.Show("AddProduct.TotalStockCost"));       // not added again
    }

    [Fact]
    public void ProductPageListsABillsUsageAndOpensTheBill()
    {
        using var app = Open();
        Add(app, "Basmati Rice", "100", "120", "50");
        // Opens the sales page, starts a bill, looks up the customer by mobile number, adds
        // product 0 and saves the bill.
        app.Run("call ToolbarUI.OpenPage ToolbarUI.Pages[0]", "call OldInvoicePage.Multi_SalesInvoice.AddBill", "set BillingManager.customerMobileNumber 9876543210",
            "call BillingManager.OnEndEdit", "set BillingManager.customerName Ramesh Kumar", "call BillingManager.AddBillFromProductList 0 0", "call BillingManager.saveBill");
        app.Run("call " + Row(0) + "ShowProductInformation");
        // The one unit sold leaves 49 of the 50.
        Assert.Equal("49", app.Show("ProductDetailsPage.StockShow"));
        Assert.Contains("SalesInvoice", app.Show("ProductDetailsPage.usageHolder"));  // dated from the bill it GETs
        // Clicking the usage row opens the bill that recorded it on the old-invoice page.
        app.Run("call ProductDetailsPage.usageHolder.[0].gameObject.Button.onClick.Invoke");
        Assert.Equal("Ramesh Kumar", app.Show("OldInvoicePage.billData.customerDetails.Name"));
    }
}
