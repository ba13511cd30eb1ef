using System;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

// Area F: GST returns, e-way bills and e-invoices, from bills saved through the app's own billing pages.
public class GstTests
{
    // A Pune business (GSTIN 27…) with rice (₹500 + 5 %, HSN 1006), milk (₹60, 0 %, HSN 0401) and a laptop (₹3,00,000 + 18 %, HSN 8471).
    static App Shop()
    {
        var app = new App();
        app.SignedInWithBusiness();
        // The GSTIN's 27 places the business in Maharashtra, which decides intra-state versus
        // inter-state tax in every bill below.
        app.Run("set SettingsPage.BillingAddressInput 14 Laxmi Road", "set SettingsPage.pinCodeInput 411001", "set SettingsPage.CityInput Pune",
            "set SettingsPage.GSTIN 27ABCDE1234F1Z5", "call SettingsPage.SaveBusinessDetailsData");
        // Products are later added by index: 0 rice, 1 milk, 2 laptop. A stock of 50 each covers
        // every bill.
        app.Run(Product("Basmati Rice 5kg", 400, 500, 1, "1006").Concat(Product("Fresh Milk 1L", 40, 60, 0, "0401"))
            .Concat(Product("Laptop Pro", 250000, 300000, 3, "8471")).ToArray());
        return app;
    }

    /// <summary>
    /// The same slab is set for sale and purchase, so input and output tax use one rate per
    /// product.
    /// </summary>
    static string[] Product(string name, double buy, double sell, int slab, string hsn) => new[] {
        "set AddProduct.ProductName " + name, $"set AddProduct.PurchasePrice {buy}", $"set AddProduct.RetailSellPrice {sell}",
        $"set AddProduct.GSTDetailsDropDown {slab}", $"set AddProduct.GSTPurchaseDropdown {slab}", "set AddProduct.availablequantity 50",
        "set AddProduct.HSNInput " + hsn, "call AddProduct.Add" };

    // A bill of this kind saved on its page: party, GSTIN ("" for none), state, then products by index.
    static void Bill(App app, string kind, string phone, string name, string gstin, string state, params string[] steps) =>
        app.Run(new[] {
            $"call ToolbarUI.OpenPage ToolbarUI.Pages[{(int)Enum.Parse<BillingManager.BillType>(kind)}]", $"call OldInvoicePage.Multi_{kind}.AddBill",
            "set BillingManager.customerMobileNumber " + phone, "call BillingManager.OnEndEdit", "set BillingManager.customerName " + name,
            "set BillingManager.CustomerGSTIN " + gstin, "set BillingManager.BillingStateDropdown " + state, "set BillingManager.shippingStateDropdown " + state }
            .Concat(steps).Concat(new[] { "frames 2", "call BillingManager.saveBill" }).ToArray());

    static string Add(int product) => $"call BillingManager.AddBillFromProductList {product} 0";
    const string Mh = "Maharashtra, Code:27", Ka = "Karnataka, Code:29", Gj = "Gujarat, Code:24";

    // The month's bills: B2B intra (invoice 1: 2 rice + milk) and inter (2: rice to Karnataka), B2CS (3: rice + milk),
    // B2CL (4: laptop to Gujarat), a credit note on invoice 1 (1 rice), purchases of a laptop from Gujarat and milk from a farmer.
    static void MonthOfBills(App app)
    {
        Bill(app, "SalesInvoice", "9822011111", "Patil Kirana", "27AAAPP1234C1Z5", Mh, Add(0), Add(0), Add(1));
        // Invoice 1's id is kept so the credit note can refer back to it.
        string first = app.Show("OldInvoicePage.billData.billID");
        Bill(app, "SalesInvoice", "9845012345", "Kaveri Stores", "29AAACK1234A1Z5", Ka, Add(0));
        Bill(app, "SalesInvoice", "9890099900", "Anita Joshi", "", Mh, Add(0), Add(1));
        Bill(app, "SalesInvoice", "9825000001", "Hetal Shah", "", Gj, Add(2));
        // OnInvoiceNumberChanged runs after the number is set, linking the note to invoice 1
        // before its line is added.
        Bill(app, "CreditNote", "9822011111", "Patil Kirana", "27AAAPP1234C1Z5", Mh,
            "set BillingManager.OriginalInvoiceNumber " + first, "call BillingManager.OnInvoiceNumberChanged", Add(0));
        Bill(app, "PurchaseBill", "9825000002", "Surat Computers", "24AAACS1234D1Z5", Gj, Add(2));
        // The farmer has no GSTIN, so this purchase counts as non-GST supply in GSTR-3B.
        Bill(app, "PurchaseBill", "9822000003", "Ganesh Dairy", "", Mh, Add(1));
    }

    /// <summary>
    /// The first line is the holder itself; each row after it is trimmed.
    /// </summary>
    static string[] Rows(App app, string holder) =>
        app.Show("GSTR1_Report." + holder).Split('\n').Skip(1).Select(l => l.Trim()).ToArray();

    static string Csv(App app, string report, string name)
    {
        // The export writes wherever FileBrowser.nextPath points, and the file is then read back.
        string file = Path.Combine(app.PersistentData, name);
        app.Run("set FileBrowser.nextPath " + file, $"call {report}.ExportToExcel");
        return File.ReadAllText(file);
    }

    // The text a PDF's pages draw (its content streams).
    static string PdfText(string file)
    {
        // Latin-1 maps every byte to one character, so raw content streams convert without loss.
        var reader = new iTextSharp.text.pdf.PdfReader(file);
        return string.Concat(Enumerable.Range(1, reader.NumberOfPages).Select(p => Encoding.Latin1.GetString(reader.GetPageContent(p))));
    }

    [Fact]
    public void Gstr1SortsTheBillsIntoItsTablesForEveryPeriod()
    {
        using var app = Shop();
        MonthOfBills(app);
        string today = DateTime.Now.ToString("dd/MM/yyyy");
        foreach (int period in new[] { 0, 1, 2, 4 }) // not this financial year: ~250 look-ups outrun Settle under load
        {
            app.Run("set GSTR1_Report.TimePeriodDropdown " + period, "call GSTR1_Report.ShowStatement");
            // Four sales invoices and the credit note; purchase bills are not counted.
            Assert.Equal(5, int.Parse(app.Show("GSTR1_Report.bills.Count")));
            Assert.EndsWith(" to " + today, app.Show("GSTR1_Report.DateRange"));
            // Invoice 1: 2 × 500 rice plus 5 % is 1,050, plus 60 of milk, gives 1110.00. Within
            // Maharashtra its tax splits into 25 CGST and 25 SGST. Invoice 2 goes to Karnataka, so
            // its 25 is IGST.
            Assert.Equal(new[] { "27AAAPP1234C1Z5", "1", today, "1110.00", "5", "1006", "1000.00", "25.00", "25.00", "0.00", "0.00", "027",
                "29AAACK1234A1Z5", "2", today, "525.00", "5", "1006", "500.00", "0.00", "0.00", "25.00", "0.00", "029" }, Rows(app, "OutwardSupplyToRegisteredHolder"));
            // An unregistered buyer in another state: 300,000 + 18 % = 354,000, all of the tax
            // IGST.
            Assert.Equal(new[] { "024", "4", today, "354000.00", "18", "8471", "300000.00", "54000.00", "0.00" }, Rows(app, "OutwardSupplyToUnregisteredInterStateSupplyHolder"));
            // 500 rice + 25 tax + 60 milk = 585.
            Assert.Equal(new[] { "3", today, "585.00", "5", "1006", "500.00", "12.50", "12.50", "0.00", "0.00", "027" }, Rows(app, "AllOtherUnregisteredHolder"));
            // One rice returned: 500 + 5 % = 525, with tax split 12.50 and 12.50.
            Assert.Equal(new[] { "27AAAPP1234C1Z5", "1", today, "27AAAPP1234C1Z5", "1", today, "525.00", "5", "1006", "500.00", "12.50", "12.50", "0.00", "0.00", "027" },
                Rows(app, "CreditNotesHolder"));
            // The 60 of milk on invoice 1 counts as registered, the 60 on invoice 3 as
            // unregistered. No milk went out of state.
            Assert.Equal("60.00", app.Show("GSTR1_Report.NilRatedIntraStateRegistered.nilRatedShow"));
            Assert.Equal("60.00", app.Show("GSTR1_Report.NilRatedIntraStateUnregistered.nilRatedShow"));
            Assert.Equal("0.00", app.Show("GSTR1_Report.NilRatedInterStateUnregistered.nilRatedShow"));
        }
        // Period 1 starts on Monday. (DayOfWeek + 6) % 7 is the number of days since Monday, so a
        // Wednesday (3) goes back 2 and a Sunday (0) goes back 6.
        Assert.StartsWith(DateTime.Now.AddDays(-(((int)DateTime.Now.DayOfWeek + 6) % 7)).ToString("dd/MM/yyyy") + " to",
            app.Run("set GSTR1_Report.TimePeriodDropdown 1", "call GSTR1_Report.ShowStatement", "show GSTR1_Report.DateRange"));
    }

    [Fact]
    public void Gstr1Csv()
    {
        using var app = Shop();
        MonthOfBills(app);
        app.Run("set GSTR1_Report.TimePeriodDropdown 2", "call GSTR1_Report.ShowStatement");
        string csv = Csv(app, "GSTR1_Report", "gstr1.csv");
        string today = DateTime.Now.ToString("dd/MM/yyyy");
        Assert.Contains("GSTIN:,27ABCDE1234F1Z5", csv);
        Assert.Contains($"27AAAPP1234C1Z5,1,{today},1110.00,5,1006,1000.00,25.00,25.00,0.00,0.00,027", csv);
        Assert.Contains($"024,4,{today},354000.00,18,8471,300000.00,54000.00,0.00", csv);
        Assert.Contains($"3,{today},585.00,5,1006,500.00,12.50,12.50,0.00,0.00,027", csv);
        Assert.Contains($"27AAAPP1234C1Z5,1,{today},27AAAPP1234C1Z5,1,{today},525.00", csv);
        Assert.Contains("Intra-state supplies to unregistered persons,60.00,0.00,0.00", csv);
    }

    [Fact]
    public void Gstr3BAndItsCsv()
    {
        using var app = Shop();
        MonthOfBills(app);
        app.Run("set GSTR_3B_Report.TimePeriodDropdown 2", "call GSTR_3B_Report.ShowStatement");
        // Outward: 1000 + 500 + 500 + 300000 less the 500 credit note; IGST 25 + 54000; CGST/SGST 25 + 12.5 − 12.5.
        Assert.Equal("301,500", app.Show("GSTR_3B_Report.OutwardTaxableSupplies.TaxableValueShow"));
        Assert.Equal("54,025", app.Show("GSTR_3B_Report.OutwardTaxableSupplies.IGSTShow"));
        Assert.Equal("25", app.Show("GSTR_3B_Report.OutwardTaxableSupplies.CGSTShow"));
        // Zero-rated here means the two 60 milk sales.
        Assert.Equal("120", app.Show("GSTR_3B_Report.ZeroRatedOutwardTaxableSupplies.TaxableValueShow"));
        // 18 % input tax on the 250,000 laptop purchase.
        Assert.Equal("45,000", app.Show("GSTR_3B_Report.AllOtherITCs.IGSTShow"));
        // The 40 of milk bought inside Maharashtra from the farmer, who has no GSTIN.
        Assert.Equal("40", app.Show("GSTR_3B_Report.nonGSTInwardSupplies.IntraStateShow"));
        Assert.Equal("0", app.Show("GSTR_3B_Report.nonGSTInwardSupplies.InterStateShow"));
        string csv = Csv(app, "GSTR_3B_Report", "gstr3b.csv");
        // The CSV carries plain numbers where the screen shows thousands separators.
        Assert.Contains("Outward taxable supplies (Other than zero rated or nil rated and exempted),301500,54025,25,25,0", csv);
        Assert.Contains("Import of goods,0,0,0,0,0", csv);
        Assert.Contains("All Other ITC,250000,45000,0,0,0", csv);
        Assert.Contains("Non GST supply,0,40", csv);
    }

    // Invoice 1 to Kaveri Stores, Bengaluru (billed in Karnataka, shipped to its Chennai branch): 2 rice and a laptop.
    static App BillToKaveri()
    {
        var app = Shop();
        // Billed in Karnataka but shipped to Tamil Nadu, so the billing and shipping state codes
        // differ: 29 and 33.
        Bill(app, "SalesInvoice", "9845012345", "Kaveri Stores", "29AAACK1234A1Z5", Ka, Add(0), Add(0), Add(2),
            "set BillingManager.billingAddressInput 8 Brigade Road", "set BillingManager.BillingPincodeInput 560001", "set BillingManager.BillingCityInput Bengaluru",
            "set BillingManager.shippingStateDropdown Tamil Nadu, Code:33", "set BillingManager.shippingAddressInput 2 Anna Salai",
            "set BillingManager.shippingPincodeInput 600001", "set BillingManager.shippingCityInput Chennai", "set BillingManager.shippingNameInput Kaveri Stores Chennai");
        return app;
    }

    /// <summary>
    /// Credentials are saved before the form opens. 1,200 km stays under the 4,000 km limit tested
    /// below.
    /// </summary>
    static readonly string[] EwayBillRoad = { "call SaveLoadSystem.SaveEwaybillCredentails sharma_ewb Secret@123", "call OldInvoicePage.EwayBill",
        "set EwayBillForm.VehicleNumber MH12AB1234", "set EwayBillForm.Distance 1200", "set EwayBillForm.TransportId 27AAACV1234F1Z5" };

    static JToken Saved(App app) => app.Db($"{app.Show("DatabaseManager.UserId")}/SoftwareDetails/BillingData/{app.Show("ApplicationManager.financialYear")}/Sales/SalesInvoice/{app.Show("OldInvoicePage.billData.billID")}");

    [Fact]
    public void EwayBillFormPrefilledShippedToAnotherStateAndUploaded()
    {
        using var app = BillToKaveri();
        app.Run(EwayBillRoad);
        Assert.Equal("27ABCDE1234F1Z5", app.Show("EwayBillForm.SupplierGstin"));
        Assert.Equal("411001", app.Show("EwayBillForm.SupplierPincode"));
        Assert.Equal("26 Karnataka, Code:29", app.Show("EwayBillForm.BuyerState"));
        // 2 × 500 + 300,000 = 301,000 assessable; IGST is 25 + 25 + 54,000 = 54,050.
        Assert.Equal("301000", app.Show("EwayBillForm.AssessableValue"));
        Assert.Equal("54050", app.Show("EwayBillForm.TotalIgst"));
        // Transaction type 1 is sent as 2 in the request. In the inward test, 2 goes out as 3.
        app.Run("set EwayBillForm.TransactionType 1");
        Assert.Equal("Kaveri Stores Chennai", app.Show("EwayBillForm.ShippingLegalName"));
        // The first three characters are dropped before comparing, as with the prefixed BuyerState
        // above.
        Assert.Equal("Tamil Nadu, Code:33", app.Show("EwayBillForm.ShippingState").Substring(3));
        // Job Work turns the document into a delivery challan, sent as subSupplyType 4 and docType
        // CHL.
        app.Run("set EwayBillForm.SupplySubType Job Work");
        Assert.Equal("0 Delivery Challan", app.Show("EwayBillForm.DocumentType"));
        app.Run("set EwayBillForm.ShippingGstin 33AAACK1234A1Z1", "call EwayBillForm.SendData");

        var ewaybill = Saved(app)["Ewaybill"];
        var request = JObject.Parse((string)ewaybill["request"]);
        Assert.Equal(((long)ewaybill["response"]["data"]["ewayBillNo"]).ToString(), app.Show("OldInvoicePage.billData.Ewaybill.response.data.ewayBillNo"));
        // toStateCode is the billing state and actToStateCode the shipping state.
        Assert.Equal((29, 33, 2, "27AAACV1234F1Z5"), ((int)request["toStateCode"], (int)request["actToStateCode"], (int)request["transactionType"], (string)request["transporterId"]));
        Assert.Equal(("4", "Job Work", "CHL"), ((string)request["subSupplyType"], (string)request["subSupplyDesc"], (string)request["docType"]));
        // One item per rate: rice at 5 and the laptop at 18, all IGST because the goods leave
        // Maharashtra.
        Assert.Equal(new[] { 5.0, 18.0 }, request["itemList"].Select(i => (double)i["igstRate"]));
        Assert.Contains("E-way bill generated: " + ewaybill["response"]["data"]["ewayBillNo"], app.Show("ApplicationManager.ErrorPanel"));
    }

    [Fact]
    public void InwardEwayBillDispatchedFromTheSuppliersWarehouseByRail()
    {
        using var app = Shop();
        // A purchase from Gujarat with a named warehouse, so the dispatch side of the form can be
        // prefilled.
        Bill(app, "PurchaseBill", "9825000002", "Surat Computers", "24AAACS1234D1Z5", Gj, Add(2), "set BillingManager.billingAddressInput 5 Ring Road",
            "set BillingManager.BillingPincodeInput 380001", "set BillingManager.BillingCityInput Ahmedabad", "set BillingManager.shippingAddressInput 9 Relief Road",
            "set BillingManager.shippingPincodeInput 380001", "set BillingManager.shippingCityInput Ahmedabad", "set BillingManager.shippingNameInput Surat Computers Warehouse");
        // Only the credentials step of EwayBillRoad is reused, so no vehicle number is set.
        // Supplytype 1 makes the e-way bill inward.
        app.Run(EwayBillRoad[0], "call OldInvoicePage.EwayBill", "set EwayBillForm.Supplytype 1", "set EwayBillForm.TransactionType 2");
        // On an inward bill, the supplier's GSTIN is the seller's and the business is the buyer.
        Assert.Equal(("24AAACS1234D1Z5", "27ABCDE1234F1Z5", "Surat Computers Warehouse"),
            (app.Show("EwayBillForm.SupplierGstin"), app.Show("EwayBillForm.BuyerGstin"), app.Show("EwayBillForm.DispatchLegalName")));
        // ModeOfTransport 1 goes out as transMode "2". The document number and date are sent as
        // transDocNo and transDocDate.
        app.Run("set EwayBillForm.DispatchGstin 24AAACS1234D1Z5", "set EwayBillForm.ModeOfTransport 1", "set EwayBillForm.DocNo RR-5521",
            "set EwayBillForm.DocDate " + DateTime.Now.ToString("dd/MM/yyyy"), "set EwayBillForm.Distance 520", "call EwayBillForm.SendData");
        var request = JObject.Parse(app.Show("OldInvoicePage.billData.Ewaybill.request"));
        Assert.Equal(("I", 3, "2", "RR-5521", DateTime.Now.ToString("dd/MM/yyyy"), "Surat Computers Warehouse"), ((string)request["supplyType"], (int)request["transactionType"],
            (string)request["transMode"], (string)request["transDocNo"], (string)request["transDocDate"], (string)request["dispatchFromTradeName"]));
        // The response is stored under Purchase, not Sales.
        Assert.NotNull(app.Db($"{app.Show("DatabaseManager.UserId")}/SoftwareDetails/BillingData/{app.Show("ApplicationManager.financialYear")}/Purchase/PurchaseBill/{app.Show("OldInvoicePage.billData.billID")}/Ewaybill/response"));
    }

    /// <summary>
    /// Each case has a form error. 411001 is a Pune pincode, not a Karnataka one. A 27 GSTIN does
    /// not match Karnataka's 29. 4500 is above the 4,000 km limit.
    /// </summary>
    [Theory]
    [InlineData("set EwayBillForm.VehicleNumber ", "No vehicle number entered")]
    [InlineData("set EwayBillForm.BuyerPincode 411001", "Buyer Pincode does not match with state code")]
    [InlineData("set EwayBillForm.BuyerGstin 27AAACK1234A1Z5", "Buyer Gstin does not match with Buyer state code")]
    [InlineData("set EwayBillForm.Distance 4500", "Distance cant be more than 4000 kms")]
    public void EwayBillMistakesAreShownAndNothingIsUploaded(string mistake, string toast)
    {
        using var app = BillToKaveri();
        app.Run(EwayBillRoad);
        app.Run(mistake, "call EwayBillForm.SendData");
        Assert.Contains(toast, app.Show("ApplicationManager.ErrorPanel"));
        // A refused form uploads nothing, so no Ewaybill is stored on the bill.
        Assert.Null(Saved(app)["Ewaybill"]);
    }

    [Fact]
    public void EwayBillPdfInBothStyles()
    {
        using var app = Shop();  // a bill to Delhi, whose state code is 07
        Bill(app, "SalesInvoice", "9811012345", "Chawla Traders", "07AAACC1234A1Z5", "Delhi, Code:07", Add(0), "set BillingManager.billingAddressInput 4 Janpath",
            "set BillingManager.BillingPincodeInput 110001", "set BillingManager.BillingCityInput New Delhi");
        app.Run(EwayBillRoad);
        app.Run("call EwayBillForm.SendData");
        string no = app.Show("OldInvoicePage.billData.Ewaybill.response.data.ewayBillNo"), pdf = Path.Combine(app.PersistentData, "Ewaybill" + no + ".pdf");
        foreach (var style in new[] { "0", "1" })
        {
            // The file is deleted first, so each style is checked against a freshly written file.
            File.Delete(pdf);
            app.Run("set SettingsPage.invoiceSettings.EwayBillStyle " + style, "call OldInvoicePage.openEwayBill");
            string text = PdfText(pdf);
            Assert.Contains(no, text);
            Assert.Contains("MH12AB1234", text);
            if (style == "0") Assert.Contains("(Delhi)", text);  // the buyer's state, found by its two-digit code
            // Spaces are removed so the image marker matches however the writer spaces its names.
            // Each style must embed an image.
            Assert.Contains("/Subtype/Image", Encoding.Latin1.GetString(File.ReadAllBytes(pdf)).Replace(" ", ""));
        }
    }

    static readonly string[] Einvoice = { "call SaveLoadSystem.SaveEinvoiceCredentials sharma_einv Secret@123", "call OldInvoicePage.Einvoice" };

    [Fact]
    public void EinvoiceFormPrefilledAndUploaded()
    {
        using var app = BillToKaveri();
        app.Run(Einvoice);
        Assert.Equal("0 Sales Invoice", app.Show("EinvoiceForm.DocumentType"));
        Assert.Equal("True", app.Show("EinvoiceForm.ShippingToggle"));
        Assert.Equal("Tamil Nadu, Code:33", app.Show("EinvoiceForm.ShippingState").Substring(3));
        app.Run("call EinvoiceForm.Senddata");
        var einvoice = Saved(app)["Einvoice"];
        // The IRN returned must be 64 characters long.
        Assert.Equal(64, ((string)einvoice["response"]["data"]["Irn"]).Length);
        Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), (string)einvoice["request"]["DocDtls"]["Dt"]);
        // The place of supply is the shipping state, 33. The total is 301,000 + 54,050 = 355,050.
        Assert.Equal(("33", 54050.0, 355050.0), ((string)einvoice["request"]["BuyerDtls"]["Pos"], (double)einvoice["request"]["ValDtls"]["IgstVal"], (double)einvoice["request"]["ValDtls"]["TotInvVal"]));
        Assert.Equal("True", app.Show("OldInvoicePage.ShowEinvoicebutton.activeSelf"));
    }

    /// <summary>
    /// Each case has a form error: Pune's pincode against Karnataka, a 29 GSTIN for a supplier in
    /// state 27, or road transport switched on with no vehicle number.
    /// </summary>
    [Theory]
    [InlineData("set EinvoiceForm.BuyerPincode 411001", "Buyer Pincode does not match with state code")]
    [InlineData("set EinvoiceForm.SupplierGstin 29ABCDE1234F1Z5", "Supplier Gstin does not match with supplier state code")]
    [InlineData("set EinvoiceForm.TrasnportToggle true", "Vehicle number should be entered if mode of transport is by road")]
    public void EinvoiceMistakesAreShownAndNothingIsUploaded(string mistake, string toast)
    {
        using var app = BillToKaveri();
        app.Run(Einvoice);
        app.Run(mistake, "call EinvoiceForm.Senddata");
        Assert.Contains(toast, app.Show("ApplicationManager.ErrorPanel"));
        Assert.Null(Saved(app)["Einvoice"]);
    }

    [Fact]
    public void EinvoicePdfAndCombinedWithTheEwayBill()
    {
        using var app = BillToKaveri();
        app.Run(EwayBillRoad);
        app.Run("call EwayBillForm.SendData");
        app.Run(Einvoice);
        app.Run("call EinvoiceForm.Senddata", "call OldInvoicePage.OpenEinvoice");
        string id = app.Show("OldInvoicePage.billData.billID"), pdf = Path.Combine(app.PersistentData, "Bills", id + "E_Invoice.pdf");
        string text = PdfText(pdf);
        // The PDF must show the IRN and acknowledgement number the upload returned.
        foreach (var part in new[] { "Irn", "AckNo" }) Assert.Contains(app.Show("OldInvoicePage.billData.Einvoice.response.data." + part), text);
        Assert.Contains(app.Show("OldInvoicePage.billData.Ewaybill.response.data.ewayBillNo"), text);
        Assert.Contains("/Subtype/Image", Encoding.Latin1.GetString(File.ReadAllBytes(pdf)).Replace(" ", ""));

        app.Run("call OldInvoicePage.OpenEInvoiceAndEwayBillCombined");
        var combined = new iTextSharp.text.pdf.PdfReader(Path.Combine(app.PersistentData, "Bills", id + "_Combined_EwayBill_EInvoice.pdf"));
        string eway = Path.Combine(app.PersistentData, "Ewaybill" + app.Show("OldInvoicePage.billData.Ewaybill.response.data.ewayBillNo") + ".pdf");
        // The combined file holds exactly the pages of both PDFs.
        Assert.Equal(new iTextSharp.text.pdf.PdfReader(pdf).NumberOfPages + new iTextSharp.text.pdf.PdfReader(eway).NumberOfPages, combined.NumberOfPages);
    }
}
