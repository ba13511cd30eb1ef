using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// JOBS.md B: products and inventory, run as the player runs them.
public class InventoryTests
{
    static App Open()
    {
        var app = new App();
        app.SignedInWithBusiness();
        return app;
    }

    static void Add(App app, string name, string purchase, string retail, string qty, params string[] more) =>
        app.Run(new[] { "set AddProduct.ProductName " + name, "set AddProduct.PurchasePrice " + purchase, "set AddProduct.RetailSellPrice " + retail,
            "set AddProduct.availablequantity " + qty }.Concat(more).Append("call AddProduct.Add").ToArray());

    static JObject Products(App app) => app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails/Products") as JObject ?? new JObject();
    static JToken Product(App app, string name) => Products(app).Properties().Select(p => p.Value).Single(p => (string)p["Name"] == name);
    static string Row(int i) => "InventoryManager.ChildHolder.transform.[" + i + "].FindProducts.";

    [Fact]
    public void AddProductWithTaxedPricesBatchesConversionPricingAndCategory()
    {
        using var app = Open();
        app.Run("set AddProduct.productCategoryInput Grains", "call AddProduct.addCategory", "set AddProduct.CategorySelect Grains",
            "set AddProduct.GSTDetailsDropDown 2", "set AddProduct.GSTPurchaseDropdown 1", "set AddProduct.PurchasePrice.transform.[0].TMP_Dropdown 1",
            "call AddProduct.getRandomBarcode", "call AddProduct.AddConversion",
            "set AddProduct.ConversionGameobjects.[0].ConversionData.SecondQuantityUnit 3", "set AddProduct.ConversionGameobjects.[0].ConversionData.ConversionValue 12",
            "set AddProduct.pricingOptionAddMenu.optionNameInput Dozen", "set AddProduct.pricingOptionAddMenu.optionPriceInput 300", "call AddProduct.addNewPricingOption",
            "set AddProduct.enableBatchingToggle true", "set AddProduct.batchNameInput B-1", "set AddProduct.batchPriceInput 100", "set AddProduct.batchPriceTaxInfo 1",
            "set AddProduct.batchQuantityInput 10", "call AddProduct.addBatch");
        Add(app, "Basmati Rice", "100", "120", "");
        var p = Product(app, "Basmati Rice");
        Assert.Equal(105.0, (double)p["PurchasePrice"]);  // grossed up with the 5% purchase slab
        Assert.Equal(12.0, (double)p["gst"]);
        Assert.Equal(13, ((string)p["Barcode"]).Length);
        Assert.Equal("Grains", (string)p["Category"]);
        Assert.Equal("3", (string)((JProperty)p["Conversion"].First).Value["LastUnit"]);
        Assert.Equal("300", (string)p["pricingOptions"][0]["optionPrice"]);
        Assert.Equal(112.0, (double)((JProperty)p["batches"].First).Value["price"]);
        Assert.Equal("Grains", (string)app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails/Lists/ProductCatagories/Grains"));
        Assert.Contains("Basmati Rice", app.Show("InventoryManager.ChildHolder"));
    }

    [Fact]
    public void ProductionProductKeepsItsRawMaterials()
    {
        using var app = Open();
        Add(app, "Wheat Flour", "30", "40", "100");
        Add(app, "Yeast", "10", "15", "20");
        app.Run("set AddProduct.ProductTypeDropdown 1", "call AddProduct.addProductionItem 0", "call AddProduct.addProductionItem 0",
            "call AddProduct.addProductionItem 1", "call AddProduct.productionItems.[1].Delete", "set AddProduct.productionQuantityInput 10");
        Add(app, "Bread", "20", "30", "0");
        var p = Product(app, "Bread");
        Assert.Equal(1, (int)p["productType"]);
        Assert.Equal(10.0, (double)p["productionQuantity"]);
        var item = Assert.Single(p["productionItems"]);
        Assert.Equal("Wheat Flour", (string)item["name"]);
        Assert.Equal(2.0, (double)item["Quantity"]);
    }

    [Theory]
    [InlineData("", "100", "120")]      // no name
    [InlineData("Salt", "100", "")]     // no retail price
    public void AddProductNeedsNameAndPrices(string name, string purchase, string retail)
    {
        using var app = Open();
        app.Run("set AddProduct.ProductName " + name, "set AddProduct.PurchasePrice " + purchase, "set AddProduct.RetailSellPrice " + retail, "call AddProduct.Add");
        Assert.Empty(Products(app));
    }

    [Fact]
    public void ConversionToTheProductsOwnUnitIsRefused()
    {
        using var app = Open();
        app.Run("call AddProduct.AddConversion", "set AddProduct.ConversionGameobjects.[0].ConversionData.SecondQuantityUnit 0",
            "set AddProduct.ConversionGameobjects.[0].ConversionData.ConversionValue 12");
        Add(app, "Salt", "10", "20", "5");
        Assert.Empty(Products(app));
    }

    [Fact]
    public void ImportProductsFromCsvKeepsProductNumberKeys()
    {
        using var app = Open();
        Add(app, "Wheat Flour", "30", "40", "100");
        string csv = Path.Combine(app.PersistentData, "products.csv");
        Directory.CreateDirectory(app.PersistentData);
        File.WriteAllText(csv, "name,brand,description,purchase price,retail price,HSN,gst,cgst,sgst,qty\nToor Dal,Tata,1kg,110,140,0713,5,2.5,2.5,40\nGreen Tea,Lipton,25 bags,150,199,0902,18,9,9,12\n");
        app.Run("set FileBrowser.nextPath " + csv, "call AddProduct.ConvertCSVToJson");
        var products = Products(app);
        Assert.Equal(3, products.Count);
        Assert.All(products.Properties(), p => Assert.Equal(p.Name, (string)p.Value["ProductNumber"]));
        Assert.Equal("0902", (string)Product(app, "Green Tea")["HSNCode"]);
        Assert.Equal("11,988", app.Show("InventoryManager.totalStockShow"));  // 4000 + 5600 + 2388
    }
}
