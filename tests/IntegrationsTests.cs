/*
 * Integration tests that drive the running app through text commands (`Run`, `Show`, `Db`) and
 * check the results in the app's database, its UI state, its log, or the test server's fake
 * services. The Tally tests put a company's XML in a temporary file, named by an environment
 * variable, before the app starts. The AI tests do the same with an HSN table in a CSV file.
 * Service sends plain HTTP to the scene server's base URL and picks the fake service with the
 * X-Forwarded-Host header. That is how the tests read the WhatsApp outbox, the Tally stock export
 * and uploaded images. Each test builds its own App and disposes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

// Area H: Tally import and export, AI GST lookup and chat, WhatsApp sender and broadcast, cloud images.
public class IntegrationsTests
{
    /// <summary>
    /// Four GST duty heads for one line or item: IGST 5, CGST 2.5, SGST/UTGST 2.5 and Cess 0. These
    /// are the figures the import assertions expect as gst 5 and CGST/SGST 2.5 each.
    /// </summary>
    const string Rates = "<RATEDETAILS.LIST><GSTRATEDUTYHEAD>IGST</GSTRATEDUTYHEAD><GSTRATE>5</GSTRATE></RATEDETAILS.LIST>" +
        "<RATEDETAILS.LIST><GSTRATEDUTYHEAD>CGST</GSTRATEDUTYHEAD><GSTRATE>2.5</GSTRATE></RATEDETAILS.LIST>" +
        "<RATEDETAILS.LIST><GSTRATEDUTYHEAD>SGST/UTGST</GSTRATEDUTYHEAD><GSTRATE>2.5</GSTRATE></RATEDETAILS.LIST>" +
        "<RATEDETAILS.LIST><GSTRATEDUTYHEAD>Cess</GSTRATEDUTYHEAD><GSTRATE>0</GSTRATE></RATEDETAILS.LIST>";

    /// <summary>
    /// Builds one voucher with a single inventory line for a fixed item, HSN and rate. The amount
    /// is the quantity text followed by "0.00", so a quantity of "10" gives an AMOUNT of "100.00"
    /// and a BILLEDQTY of " 10 Kg".
    /// </summary>
    static string Voucher(string type, string date, string number, string party, string qty) =>
        $"<VOUCHER VCHTYPE=\"{type}\"><DATE>{date}</DATE><VOUCHERNUMBER>{number}</VOUCHERNUMBER><PARTYNAME>{party}</PARTYNAME>" +
        $"<PLACEOFSUPPLY>Maharashtra</PLACEOFSUPPLY><ALLINVENTORYENTRIES.LIST><STOCKITEMNAME>Basmati Rice</STOCKITEMNAME><GSTHSNNAME>1006</GSTHSNNAME>" +
        $"<RATE>50.00/Kg</RATE><AMOUNT>{qty}0.00</AMOUNT><BILLEDQTY> {qty} Kg</BILLEDQTY>{Rates}</ALLINVENTORYENTRIES.LIST></VOUCHER>";

    // The app started with a Tally company holding this data (TALLY_DATA_FILE), signed in with a business.
    static App WithTally(string data)
    {
        // A new GUID per call gives each test its own file, so tests running side by side do not
        // overwrite each other's Tally data.
        string file = Path.Combine(Path.GetTempPath(), "tally-" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(file, "<TALLYDATA>" + data + "</TALLYDATA>");
        // The variable must be set before the App is built, because construction and sign-in are
        // the only code that runs while the file exists.
        Environment.SetEnvironmentVariable("TALLY_DATA_FILE", file);
        // The finally block clears the variable and deletes the file as soon as sign-in returns.
        // Any later Tally read in a test uses whatever the app loaded or cached, not this file.
        try { var app = new App(); app.SignedInWithBusiness(); return app; }
        finally { Environment.SetEnvironmentVariable("TALLY_DATA_FILE", null); File.Delete(file); }
    }

    /// <summary>
    /// Returns the raw response body as a string, whatever the status code. Callers parse it
    /// themselves as XML, JSON or bytes.
    /// </summary>
    static string Service(string host, string path, string xml = null)
    {
        using var http = new HttpClient();
        // With no body the request is a GET; with an XML body it is a POST, which is how Tally
        // export requests are sent.
        var request = new HttpRequestMessage(xml == null ? HttpMethod.Get : HttpMethod.Post, Player.Scene.Server.BaseUrl + path);
        // The test server uses this header to decide which fake host answers, so one base URL
        // serves Tally, WhatsApp and the upload store.
        request.Headers.Add("X-Forwarded-Host", host);
        if (xml != null) request.Content = new StringContent(xml);
        // Sends synchronously and blocks on the body read, so the test thread waits until the
        // service has answered.
        return http.Send(request).Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Reads the signed-in user's SoftwareDetails node, which is where uploaded bills and imported
    /// products end up.
    /// </summary>
    static JToken Software(App app) => app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails");

    [Fact]
    public void ImportsChosenVoucherTypesOfTheDateRangeAndUploadsThemAsBills()
    {
        // Three vouchers fall inside the date range picked below and one sales voucher falls
        // outside it. Only the sales and purchase types are then chosen for import.
        using var app = WithTally(Voucher("Sales", "20250510", "S-1", "Gupta Stores", "10") + Voucher("Purchase", "20250512", "P-7", "Mehta Mills", "100")
            + Voucher("Credit Note", "20250520", "CN-1", "Gupta Stores", "1") + Voucher("Sales", "20250701", "S-2", "Late Party", "2"));
        // The date range and the type flags must be set before ImportData, which applies both to
        // decide what it counts and keeps.
        app.Run("call TallyBillFetcher.dateFrom.calender.SelectDate 1 5 2025", "call TallyBillFetcher.dateTo.calender.SelectDate 31 5 2025",
            "set TallyBillFetcher.importVouchers true", "set TallyBillFetcher.import_SI true", "set TallyBillFetcher.import_PB true",
            "call TallyBillFetcher.ImportData");
        // Show returns the object's active state, then its value indented on the next line. Here
        // the total counts the credit note as well (3), even though credit notes were not chosen.
        Assert.Equal("active\n  3", app.Show("TallyBillFetcher.TotalVouchersShow"));
        Assert.Equal("active\n  1", app.Show("TallyBillFetcher.SalesInvoiceShow"));
        // The credit-note counter is hidden because that type was left out of the import.
        Assert.StartsWith("inactive", app.Show("TallyBillFetcher.CreditNotes"));

        app.Run("call TallyBillFetcher.UploadData");
        // Bills are filed under a financial-year key; the voucher month falls in the 2025-26 year.
        var bills = Software(app)["BillingData"]["2025-26"];
        // Single also proves that the out-of-range sales voucher was dropped and only one sales
        // invoice was uploaded.
        var sale = ((JObject)bills["Sales"]["SalesInvoice"]).Properties().Single().Value;
        Assert.Equal("Gupta Stores", (string)sale["customerDetails"]["Name"]);
        // The Tally date YYYYMMDD is stored as dd/MM/yyyy.
        Assert.Equal("10/05/2025", (string)sale["Date"]);
        // billItems may come back as a keyed object or as an array. Turning properties into their
        // values lets the check work in both cases.
        var line = sale["billItems"].Children().Select(t => t is JProperty p ? p.Value : t).Single();
        // These are the IGST, CGST and SGST rates from the voucher's rate list, in that order.
        Assert.Equal(new[] { 5.0, 2.5, 2.5 }, new[] { (double)line["GST"], (double)line["CGST"], (double)line["SGST"] });
        Assert.Single((JObject)bills["Purchase"]["PurchaseBill"]);
        // The credit note was counted but not uploaded, because its type was not chosen.
        Assert.Null(bills["Sales"]["CreditNote"]);

        // a range without vouchers: nothing counted, nothing left to upload
        app.Run("call TallyBillFetcher.dateFrom.calender.SelectDate 1 1 2024", "call TallyBillFetcher.dateTo.calender.SelectDate 31 1 2024",
            "call TallyBillFetcher.ImportData");
        // An empty range resets the count to 0 instead of keeping the earlier 3.
        Assert.Equal("active\n  0", app.Show("TallyBillFetcher.TotalVouchersShow"));
        // The pending bill list is cleared as well, so a later upload would send nothing.
        Assert.Equal("0", app.Show("TallyBillFetcher.allLedgerFloBills.Count"));
    }

    [Fact]
    public void ImportsStockItemsOnceWithUnitsHsnGstAndBatchesAtTheirClosingStock()
    {
        // Rice carries two opening batches, its HSN inside a details list and state-wise GST
        // rates. The other two items carry their HSN and opening stock directly. The sales voucher
        // adds 10 Kg of rice usage.
        using var app = WithTally("<UNIT NAME=\"Kg\"/><STOCKITEM NAME=\"Basmati Rice\"><BASEUNITS>Kg</BASEUNITS><HSNDETAILS.LIST><HSNCODE>1006</HSNCODE></HSNDETAILS.LIST>" +
            "<BATCHALLOCATIONS.LIST><BATCHNAME>R-101</BATCHNAME><OPENINGBALANCE>40 Kg</OPENINGBALANCE><OPENINGRATE>90/Kg</OPENINGRATE></BATCHALLOCATIONS.LIST>" +
            "<BATCHALLOCATIONS.LIST><BATCHNAME>R-102</BATCHNAME><OPENINGBALANCE>60 Kg</OPENINGBALANCE><OPENINGRATE>95/Kg</OPENINGRATE></BATCHALLOCATIONS.LIST>" +
            "<GSTDETAILS.LIST><STATEWISEDETAILS.LIST>" + Rates + "</STATEWISEDETAILS.LIST></GSTDETAILS.LIST></STOCKITEM>" +
            "<STOCKITEM NAME=\"Steel Tumbler\"><BASEUNITS>Nos</BASEUNITS><HSNCODE>7323</HSNCODE><OPENINGBALANCE>25 Nos</OPENINGBALANCE><OPENINGRATE>120/Nos</OPENINGRATE></STOCKITEM>" +
            "<STOCKITEM NAME=\"Mustard Oil\"><BASEUNITS>Ltr</BASEUNITS><HSNCODE>1514</HSNCODE><OPENINGBALANCE>12 Ltr</OPENINGBALANCE><OPENINGRATE>150/Ltr</OPENINGRATE></STOCKITEM>" +
            Voucher("Sales", "20250510", "S-1", "Gupta Stores", "10"));
        // Units and items are imported, an item is sent to Tally, then they are imported again.
        // The products checked below must show no duplicates from the second import.
        app.Run("call ReadInventoryFromTally.GetUnits", "call WriteInventory.SendStockItemToTally \"Brass Lota\" \"\" Kg 7418 6 15 300", "call ReadInventoryFromTally.GetUnits");

        var products = ((JObject)Software(app)["Products"]).Properties().ToList();  // the second import brings only the item added since
        // The names are sorted before comparing, so the order in which the database stores them
        // does not matter.
        Assert.Equal(new[] { "Basmati Rice", "Brass Lota", "Mustard Oil", "Steel Tumbler", "Test Item 2" }, products.Select(p => (string)p.Value["Name"]).OrderBy(n => n));
        // Each product is stored under its own ProductNumber, so the key and the field must match.
        Assert.All(products, p => Assert.Equal(p.Name, (string)p.Value["ProductNumber"]));
        var rice = products.Single(p => (string)p.Value["Name"] == "Basmati Rice").Value;
        // HSN comes from the HSN details list and gst from the IGST head. The highest batch price,
        // 95, is the opening rate of batch R-102.
        Assert.Equal(("1006", 5.0, 95.0), ((string)rice["HSNCode"], (double)rice["gst"], (double)rice["batches"].Children<JProperty>().Max(b => (double)b.Value["price"])));
        // quantitytype is an index into the app's unit list; looking it up must give back Tally's
        // unit names for rice and oil.
        Assert.Equal(("Kg", "Ltr"), (app.Show($"AddProduct.quantityTypeList[{rice["quantitytype"]}].shortForm"),
            app.Show($"AddProduct.quantityTypeList[{products.Single(p => (string)p.Value["Name"] == "Mustard Oil").Value["quantitytype"]}].shortForm")));  // Tally's units by name
        Assert.All(rice["batches"].Children<JProperty>(), b => Assert.Equal(b.Name, (string)b.Value["batchId"]));
        // Stock is the sum of batch quantities minus the sum of usage quantities, as recorded in
        // the database.
        double Stock(JToken p) => p["batches"].Children<JProperty>().Sum(b => (double)b.Value["Quantity"]) - p["usage"].Children<JProperty>().Sum(u => (double)u.Value["Quantity"]);
        // Worked: batches of 40 and 60 make 100, less the 10 Kg sold on the voucher, gives 90.
        Assert.Equal(90, Stock(rice));
        // The helper reads only batches and usage, so 25 here means the tumbler's opening balance
        // was recorded as its batch stock.
        Assert.Equal(25, Stock(products.Single(p => (string)p.Value["Name"] == "Steel Tumbler").Value));
    }

    [Fact]
    public void SendsTheStockItemToTallyWhenLoaded()
    {
        using var app = WithTally("");
        // Showing the component and running 100 frames lets its startup code run before the
        // explicit send.
        app.Run("show WriteInventory.enabled", "frames 100", "call WriteInventory.SendStockItemToTally \"\" \"\" Nos 1 1 1 1");
        // An Export request for the stock-items collection, addressed to the fake Tally host,
        // returns what Tally now holds.
        string items = Service("localhost:9000", "/", "<ENVELOPE><HEADER><TALLYREQUEST>Export</TALLYREQUEST><ID>StockItemsColl</ID></HEADER></ENVELOPE>");
        // Only one STOCKITEM exists, even though the app sent on load and then once more by call.
        Assert.Single(System.Xml.Linq.XDocument.Parse(items).Descendants("STOCKITEM"));
        Assert.Contains("<STOCKITEM NAME=\"Test Item 2\"", items);
        var batch = System.Xml.Linq.XDocument.Parse(items).Descendants("BATCHALLOCATIONS.LIST").Single();  // Start's item: 50 at 1000
        // Tally's quantity and rate strings carry a leading space and a unit suffix, and these
        // exact formats are compared.
        Assert.Equal((" 50 Nos", "1000.00/Nos"), (batch.Element("OPENINGBALANCE").Value, batch.Element("OPENINGRATE").Value));
        // At least one logged line carries an IGNORED count of 1 from a Tally response.
        Assert.Contains(app.Log, l => l.Contains("<IGNORED>1</IGNORED>"));
    }

    [Fact]
    public void AskingAiFillsHsnBrandAndDescriptionOrEndsTheLoadingBar()
    {
        string table = Path.Combine(Path.GetTempPath(), "hsn-" + Guid.NewGuid().ToString("N") + ".csv");
        // The Soap description has a "$" inside it. The assertion below expects it to come out as
        // ", " in the description field.
        File.WriteAllText(table, "HSN Code,Description\n1006,Rice\n3401,Soap$ organic surface-active products used as soap\n");
        Environment.SetEnvironmentVariable("HSN_TABLE_FILE", table);
        try
        {
            using var app = new App();
            // The AI lookup reads the product name already typed into the form, so the name must
            // be set first.
            app.Run("set AddProduct.ProductName Lux Soap Bar", "call AddProduct.AskAIForProductGSTDetails");
            // A match fills the HSN and the brand and hides the loading bar.
            Assert.Equal(("3401", "Lux", "inactive"), (app.Show("AddProduct.HSNInput"), app.Show("AddProduct.BrandName"), app.Show("AddProduct.LoadingBar")));
            Assert.StartsWith("Soap, organic", app.Show("AddProduct.Description"));

            // A name that matches nothing leaves the earlier HSN as it was, but the loading bar
            // must still be hidden.
            app.Run("set AddProduct.ProductName Zxqv", "call AddProduct.AskAIForProductGSTDetails");
            Assert.Equal(("3401", "inactive"), (app.Show("AddProduct.HSNInput"), app.Show("AddProduct.LoadingBar")));
        }
        finally { Environment.SetEnvironmentVariable("HSN_TABLE_FILE", null); File.Delete(table); }
    }

    /// <summary>
    /// Polls while the stop button is active: two frames and a 10 ms sleep per pass, for at most
    /// 300 passes, so roughly 3 s of wall time plus frame time.
    /// </summary>
    static void UntilStreamEnds(App app)
    {
        for (int i = 0; i < 300 && app.Show("ChatbotManager.StopChatButton").StartsWith("active"); i++) { app.Run("frames 2"); Thread.Sleep(10); }
    }

    [Fact]
    public void ChatStreamsTheAnswerIntoABubbleAndStops()
    {
        string table = Path.Combine(Path.GetTempPath(), "hsn-" + Guid.NewGuid().ToString("N") + ".csv");
        // The table holds only rice, so the chat answer for rice can be checked word for word.
        File.WriteAllText(table, "HSN Code,Description\n1006,Rice\n");
        Environment.SetEnvironmentVariable("HSN_TABLE_FILE", table);
        try
        {
            using var app = new App();
            app.Run("set ChatbotManager.ChatInput What is the GST on rice", "call ChatbotManager.SendPrompt");
            UntilStreamEnds(app);
            // The messages holder ends with the user's prompt and then the streamed answer, with
            // its bold tags kept as markup.
            Assert.EndsWith("\n  What is the GST on rice\n  <b>Rice</b> falls under HSN <b>1006</b>. GST is <b>5%</b>: CGST 2.5% + SGST 2.5% within a state, or IGST 5% between states.",
                app.Show("ChatbotManager.MessagesHolder"));

            // Stopping right after sending must bring the buttons back to their idle state without
            // waiting for the stream.
            app.Run("set ChatbotManager.ChatInput And on brown rice", "call ChatbotManager.SendPrompt", "call ChatbotManager.StopGeneration");
            Assert.Equal(("active", "inactive"), (app.Show("ChatbotManager.SendChatButton"), app.Show("ChatbotManager.StopChatButton")));
        }
        finally { Environment.SetEnvironmentVariable("HSN_TABLE_FILE", null); File.Delete(table); }
    }

    [Fact]
    public void RegistersAWhatsAppSenderAndRefusesANumberWithoutCountryCode()
    {
        using var app = new App();
        // The first number carries the 91 country code; the 5-digit one has none and must not be
        // sent.
        app.Run("call AddNewPhoneNumber.AddSender 919876543210 \"Sharma Traders\"", "call AddNewPhoneNumber.AddSender 12345 \"Sharma Traders\"");
        var sent = JArray.Parse(Service("whatsapp-api.example", "/outbox"));
        // The outbox holds exactly one registration message, for the valid number.
        Assert.Equal("sender-registration 919876543210", string.Join(",", sent.Select(m => m["kind"] + " " + m["to"])));
        // The refused number is reported only through the log.
        Assert.Contains(app.Log, l => l.StartsWith("Error Adding Sender"));
    }

    [Fact]
    public void BroadcastsThePreviewedOfferToEveryCustomer()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        // Three customers are added, and the last one has a 5-digit phone number.
        foreach (var (name, phone) in new[] { ("Gupta Stores", "9876543210"), ("Mehta Mills", "9123456780"), ("Bad Phone", "12345") })
            app.Run("set CustomerPageManager.CustomerNameInput " + name, "set CustomerPageManager.CustomerPhoneInput " + phone, "call CustomerPageManager.AddCustomer");
        // Logging out and signing back in reloads the business, so the broadcast runs on customers
        // read back from the database.
        app.Run("call ApplicationManager.LogOut", "set FirebaseAuthentication.Email owner@sharma.in", "set FirebaseAuthentication.Password secret1",
            "call FirebaseAuthentication.SignIn", "call BusinessesButton.SetUserId",
            "set BroadcastOffers.occasionInput Diwali", "set BroadcastOffers.offerDesciptionInput 20% off", "set BroadcastOffers.productNameInput sarees",
            "set BroadcastOffers.DateFromInput 20 Oct", "set BroadcastOffers.DateToInput 5 Nov", "set BroadcastOffers.shopNameInput Sharma Traders",
            "call BroadcastOffers.BroadcastMessage");
        // The expected text, spelling included, is the template filled with the six inputs set
        // above.
        string offer = "This Diwali we are offering 20% off on all our sarees from 20 Oct To 5 Nov. Come and grab your sarees before offers ends. Regards,Sharma Traders";
        var sent = JArray.Parse(Service("whatsapp-api.example", "/outbox"));
        // Only the two 10-digit numbers receive messages, each with the 91 prefix; the 5-digit
        // phone gets none.
        Assert.Equal(new[] { "919123456780", "919876543210" }, sent.Select(m => (string)m["to"]).OrderBy(t => t));
        Assert.All(sent, m => Assert.Equal(offer, (string)m["text"]));
    }

    [Fact]
    public void UploadsAnEmployeePhotoAndDownloadsJobImagesOverHttp()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        string userId = app.Show("DatabaseManager.UserId"), photo = Path.Combine(app.PersistentData, "photo.png");
        var image = new UnityEngine.Texture2D(40, 30);
        File.WriteAllBytes(photo, image.EncodeToPNG());
        // The mobile number must be set before the gallery opens, because the upload path ends
        // with it.
        app.Run("set GalleryPicker.employeeUIPanel.employeedetails.MobileNumber 9876543210", "set NativeGallery.nextPath " + photo, "call GalleryPicker.OpenGallery");
        // The PNG signature's first byte is not valid UTF-8, so it reads back as the replacement
        // character followed by PNG.
        Assert.StartsWith("\uFFFDPNG", Service("uploads.example", "/static/uploads/employees/" + userId + "/9876543210"));

        // The job image is placed directly in the server's files folder, under the user's id, so
        // the download finds it by name.
        string job = Path.Combine(Player.Scene.Server.FilesDir, "LedgerFloJobs", userId, "JOB7_0");
        Directory.CreateDirectory(Path.GetDirectoryName(job));
        File.WriteAllBytes(job, image.EncodeToPNG());
        const string args = " JobUIData.logoDisplayImage JobUIData.DisplayImage JobUIData.ReferenceImage";
        // The same three target images are used for an existing job file and a missing one.
        app.Run("call CloudImagesManager.DownloadImageFromFTP JOB7_0" + args, "call CloudImagesManager.DownloadImageFromFTP JOB7_9" + args);
        // Only the successful download adds a child under the reference image.
        Assert.Equal("1", app.Show("JobUIData.ReferenceImage.childCount"));
        // The missing file's 404 is logged with the HTTP status line and nothing more.
        Assert.Contains(app.Log, l => l == "Error downloading image: HTTP/1.1 404 Not Found");
    }
}
