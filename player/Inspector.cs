// The inspector values the jobs need, in their plainest form (what the editor's scene would hold).
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using TMPro;
using UnityEngine.UI;

namespace Player
{
    static class Inspector
    {
        public static void Apply()
        {
            Billing();
            Shell();
            Gst();
        }

        // ---- billing (C): the seven bill pages with their tab bars and bill prefabs, tax rates, units, states ----
        static void Billing()
        {
            var add = (AddProduct)Engine.FindOrCreate(typeof(AddProduct));
            if (add.gstDetails.Length == 0)
                add.gstDetails = new[] { 0f, 5f, 12f, 18f, 28f }.Select(r => new AddProduct.GSTDetails { DropDownString = "GST " + r + "%", GST = r, CGST = r / 2, SGST = r / 2, IGST = r }).ToArray();
            if (add.quantityTypeList.Length == 0)
                add.quantityTypeList = new[] { ("Pieces", "pcs"), ("Box", "box"), ("Kilogram", "kg"), ("Gram", "g"), ("Litre", "ltr"), ("Metre", "m"), ("Dozen", "dz") }
                    .Select(q => new AddProduct.QuantityType { QuantityName = q.Item1, shortForm = q.Item2 }).ToArray();
            var settings = (SettingsPage)Engine.FindOrCreate(typeof(SettingsPage));
            if (settings.placeOfSupplyData.Length == 0)
                settings.placeOfSupplyData = ("Jammu and Kashmir 01,Himachal Pradesh 02,Punjab 03,Chandigarh 04,Uttarakhand 05,Haryana 06,Delhi 07,Rajasthan 08,Uttar Pradesh 09,"
                    + "Bihar 10,Sikkim 11,Arunachal Pradesh 12,Nagaland 13,Manipur 14,Mizoram 15,Tripura 16,Meghalaya 17,Assam 18,West Bengal 19,Jharkhand 20,Odisha 21,"
                    + "Chhattisgarh 22,Madhya Pradesh 23,Gujarat 24,Dadra and Nagar Haveli and Daman and Diu 26,Maharashtra 27,Karnataka 29,Goa 30,Lakshadweep 31,Kerala 32,"
                    + "Tamil Nadu 33,Puducherry 34,Andaman and Nicobar Islands 35,Telangana 36,Andhra Pradesh 37,Ladakh 38").Split(',')
                    .Select(s => new SettingsPage.PlaceOfSupplyData { StateName = s[..s.LastIndexOf(' ')], code = s[(s.LastIndexOf(' ') + 1)..] }).ToArray();
            if (settings.logoImageShow.Length == 0)
            {
                settings.logoImageShow = new[] { new GameObject("Logo").AddComponent<UnityEngine.UI.RawImage>() };
                settings.logoImageShow[0].transform.SetParent(settings.transform);
            }
            if (string.IsNullOrEmpty(settings.defaultInvoiceSettings.placeOfSupply)) settings.defaultInvoiceSettings.placeOfSupply = "Maharashtra, Code:27";

            // Prefabs sit under an inactive holder, as assets outside the scene: nothing of theirs runs until instantiated.
            var prefabs = new GameObject("Billing prefabs");
            prefabs.SetActive(false);
            var old = (OldInvoicePage)Engine.FindOrCreate(typeof(OldInvoicePage));
            var sidebar = (ToolbarUI)Engine.FindOrCreate(typeof(ToolbarUI));
            old.Sidebar = sidebar;
            var none = new GameObject("No payments").AddComponent<TMPro.TextMeshProUGUI>();
            none.text = "No payments on this bill";
            none.transform.SetParent(old.TransactionHolder);
            var pages = new System.Collections.Generic.List<GameObject>();
            foreach (BillingManager.BillType type in System.Enum.GetValues(typeof(BillingManager.BillType)))
            {
                // The page → its content → the tab strip → the tab bar (OldInvoicePage opens transform.parent.parent.parent).
                var page = new GameObject(type + " page");
                var bar = new GameObject("Tabs");
                bar.transform.SetParent(new GameObject("Tab strip").transform);
                bar.transform.parent.SetParent(new GameObject("Content").transform);
                bar.transform.parent.parent.SetParent(page.transform);
                var panel = bar.AddComponent<MultipleBillingPanel>();
                panel.BillPrefab = BillPrefab(type, prefabs.transform, false);
                typeof(OldInvoicePage).GetField("Multi_" + type).SetValue(old, panel);
                pages.Add(page);
            }
            sidebar.Pages = pages.ToArray();
            var home = (HomePage)Engine.FindOrCreate(typeof(HomePage));
            home.salesBill = BillPrefab(BillingManager.BillType.SalesInvoice, prefabs.transform, true);
            home.CreditNote = BillPrefab(BillingManager.BillType.CreditNote, prefabs.transform, true);
            home.BillQuotation = BillPrefab(BillingManager.BillType.Quotation, prefabs.transform, true);

            // The printing helper the installer puts beside the app (stand-in: prints with CUPS's lp).
            string sumatra = System.IO.Path.Combine(Application.dataPath, "PrintingManager", "SumatraPDF.exe");
            if (!System.IO.File.Exists(sumatra))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sumatra));
                System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "PrintingManager", "SumatraPDF.exe"), sumatra);
                System.IO.File.SetUnixFileMode(sumatra, (System.IO.UnixFileMode)0b111_101_101);
            }
            var printing = (PdfPrinting)Engine.FindOrCreate(typeof(PdfPrinting));
            printing.pageSizes = new[] { new PdfPrinting.PageSizes { sizeName = "A4", width = 595, height = 842 }, new PdfPrinting.PageSizes { sizeName = "A5", width = 420, height = 595 } };
            foreach (var s in new[] { "Fit", "Shrink", "No scale" }) printing.ScaleDropdown.options.Add(new TMP_Dropdown.OptionData(s));
        }

        // A bill of one kind: money comes in on sales-side bills and debit notes, goes out on credit notes and purchases.
        static GameObject BillPrefab(BillingManager.BillType type, Transform holder, bool onChild)
        {
            var root = new GameObject(type + " bill");
            root.transform.SetParent(holder);
            var go = root;
            if (onChild) { go = new GameObject("Bill"); go.transform.SetParent(root.transform); }
            var bill = go.AddComponent<BillingManager>();
            bill.currentBill = root;
            go.AddComponent<ProductSearchPage>().billingManager = bill;
            bill.billType = type;
            bill.paymentRecievable = type is BillingManager.BillType.SalesInvoice or BillingManager.BillType.Quotation
                or BillingManager.BillType.DeliveryChallan or BillingManager.BillType.DebitNote;
            // Its own pop-up calendars, closed.
            var popup = new GameObject("Calendars");
            popup.transform.SetParent(go.transform);
            popup.SetActive(false);
            bill.calender = new GameObject("Calendar").AddComponent<iCalender>();
            bill.calender.transform.SetParent(popup.transform);
            foreach (var m in System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.MonthNames[..12]) bill.calender.monthSelect.options.Add(new TMP_Dropdown.OptionData(m));
            bill.DueDateInput = new GameObject("Due date").AddComponent<CalenderInput>();
            bill.DueDateInput.transform.SetParent(popup.transform);
            bill.DueDateInput.calender = bill.calender;
            foreach (var s in new[] { "UPI", "NEFT/RTGS/IMPS", "Card", "Cheque" }) bill.paymentSourceDropdown.options.Add(new TMP_Dropdown.OptionData(s));
            return root;
        }

        // ---- gst (F): GSTR-1 and GSTR-3B pages (period options, own from/to calendars, GSTR-1 table rows in the CSV's
        // column order, the four nil-rated rows), the e-way bill and e-invoice forms' states and option lists ----
        static void Gst()
        {
            var prefabs = new GameObject("GST prefabs");
            prefabs.SetActive(false);
            string[] periods = { "Today", "This week", "This month", "This financial year", "Custom" };
            var r1 = (GSTR1_Report)Engine.FindOrCreate(typeof(GSTR1_Report));
            var r3 = (GSTR_3B_Report)Engine.FindOrCreate(typeof(GSTR_3B_Report));
            foreach (var (dropdown, from, to, owner) in new[] { (r1.TimePeriodDropdown, "dateFromInput", "dateToInput", (MonoBehaviour)r1), (r3.TimePeriodDropdown, "dateFromInput", "dateToInput", r3) })
            {
                foreach (var p in periods) dropdown.options.Add(new TMP_Dropdown.OptionData(p));
                foreach (var name in new[] { from, to })
                {
                    // Each date input with its own calendar popup, closed.
                    var popup = new GameObject(name + " calendar");
                    popup.transform.SetParent(owner.transform);
                    popup.SetActive(false);
                    var go = new GameObject(name);
                    go.SetActive(false);
                    var input = go.AddComponent<CalenderInput>();
                    input.calender = new GameObject("Calendar").AddComponent<iCalender>();
                    input.calender.transform.SetParent(popup.transform);
                    go.transform.SetParent(owner.transform);
                    go.SetActive(true);
                    owner.GetType().GetField(name).SetValue(owner, input);
                }
            }
            var spare = new GameObject("Unused row texts");
            spare.transform.SetParent(prefabs.transform);
            r1.OutwardSupplyToRegisteredElement = Gstr1Row(prefabs.transform, spare.transform, "GSTINShow", "InvoiceNumber", "Date", "Value", "GSTRate", "HSNCode", "TaxableValue", "CGST", "SGST", "IGST", "CESS", "POS");
            r1.OutwardSupplyToUnregisteredInterStateSupplyElement = Gstr1Row(prefabs.transform, spare.transform, "POS", "InvoiceNumber", "Date", "Value", "GSTRate", "HSNCode", "TaxableValue", "IGST", "CESS");
            r1.AllOtherUnregisteredElement = Gstr1Row(prefabs.transform, spare.transform, "InvoiceNumber", "Date", "Value", "GSTRate", "HSNCode", "TaxableValue", "CGST", "SGST", "IGST", "CESS", "POS");
            r1.CreditNoteElement = Gstr1Row(prefabs.transform, spare.transform, "OriginalGSTIN", "OriginalInvoiceNumber", "OriginalInvoiceDate", "GSTINShow", "InvoiceNumber", "Date", "Value", "GSTRate", "HSNCode", "TaxableValue", "CGST", "SGST", "IGST", "CESS", "POS");
            foreach (var (field, label) in new[] { ("NilRatedInterStateRegistered", "Inter-state supplies to registered persons"), ("NilRatedIntraStateRegistered", "Intra-state supplies to registered persons"),
                ("NilRatedInterStateUnregistered", "Inter-state supplies to unregistered persons"), ("NilRatedIntraStateUnregistered", "Intra-state supplies to unregistered persons") })
            {
                var row = new GameObject(label).AddComponent<GSTR1NilRatedElement>();
                row.transform.SetParent(r1.NilRatedSuppliesHolder);
                var description = new GameObject("Description").AddComponent<TextMeshProUGUI>();
                description.text = label;
                description.transform.SetParent(row.transform);
                description.transform.SetSiblingIndex(0);
                typeof(GSTR1_Report).GetField(field).SetValue(r1, row);
            }

            var settings = (SettingsPage)Engine.FindOrCreate(typeof(SettingsPage));
            var eway = (EwayBillForm)Engine.FindOrCreate(typeof(EwayBillForm));
            eway.placeOfSupplyData = settings.placeOfSupplyData.Select(s => new EwayBillForm.PlaceOfSupplyData { StateName = s.StateName, code = s.code }).ToArray();
            eway.OutwardData.AddRange(new[] { "Supply", "Export", "Job Work", "SKD/CKD/Lots", "Recipient Not Known", "For own use", "Exhibition or fairs", "Line Sales", "Others" });
            eway.InwardData.AddRange(new[] { "Supply", "Import", "SKD/CKD/Lots", "Job work returns", "Sales Return", "Exhibition or fairs", "For own use", "Recipient Not Known", "Others" });
            eway.SupplyOptionData.AddRange(new[] { "Tax Invoice", "Bill of Supply" });
            eway.JobWorkData.Add("Delivery Challan");
            eway.SKDData.AddRange(new[] { "Tax Invoice", "Bill of Supply", "Delivery Challan" });
            eway.OtherData.AddRange(new[] { "Delivery Challan", "Others" });
            eway.ImportOptions.Add("Bill of Entry");
            eway.InwardSKDOptions.AddRange(new[] { "Bill of Entry", "Tax Invoice", "Bill of Supply" });
            foreach (var o in new[] { "Outward", "Inward" }) eway.Supplytype.options.Add(new TMP_Dropdown.OptionData(o));
            foreach (var o in new[] { "Regular", "Bill To - Ship To", "Bill From - Dispatch From", "Combination of 2 and 3" }) eway.TransactionType.options.Add(new TMP_Dropdown.OptionData(o));
            eway.Supplytype.onValueChanged.AddListener(_ => eway.SupplyTypeVlaueChange());
            eway.SupplySubType.onValueChanged.AddListener(_ => eway.SubSupplyTypeChange());
            eway.TransactionType.onValueChanged.AddListener(_ => eway.ChangeTransactionType());
            var einvoice = (EinvoiceForm)Engine.FindOrCreate(typeof(EinvoiceForm));
            einvoice.placeOfSupplyData = settings.placeOfSupplyData.Select(s => new EinvoiceForm.PlaceOfSupplyData { StateName = s.StateName, code = s.code }).ToArray();
            foreach (var o in new[] { "Sales Invoice", "Credit Note", "Debit Note" }) einvoice.DocumentType.options.Add(new TMP_Dropdown.OptionData(o));
            einvoice.TrasnportToggle.onValueChanged.AddListener(_ => einvoice.TransporterToggleChange());
            einvoice.ShippingToggle.onValueChanged.AddListener(_ => einvoice.ChangeShippingToggle());
            foreach (var (mode, type) in new[] { (eway.ModeOfTransport, eway.VehicleType), (einvoice.ModeOfTransport, einvoice.VehicleType) })
                foreach (var o in new[] { "Road", "Rail", "Air", "Ship" }) mode.options.Add(new TMP_Dropdown.OptionData(o));
            foreach (var o in new[] { "Over Dimensional Cargo", "Regular" }) eway.VehicleType.options.Add(new TMP_Dropdown.OptionData(o));
            foreach (var o in new[] { "Regular", "Over Dimensional Cargo" }) einvoice.VehicleType.options.Add(new TMP_Dropdown.OptionData(o));
        }

        // A GSTR-1 table row: its texts in the CSV's column order; the element's other texts sit outside the row.
        static GameObject Gstr1Row(Transform holder, Transform spare, params string[] columns)
        {
            var row = new GameObject("GSTR-1 row");
            row.transform.SetParent(holder);
            var element = row.AddComponent<GSTR1_Element>();
            foreach (var f in typeof(GSTR1_Element).GetFields().Where(f => f.FieldType == typeof(TMP_Text)))
            {
                var text = (TMP_Text)f.GetValue(element);
                int column = System.Array.IndexOf(columns, f.Name);
                if (column < 0) text.transform.SetParent(spare);
            }
            for (int i = 0; i < columns.Length; i++) ((TMP_Text)typeof(GSTR1_Element).GetField(columns[i]).GetValue(element)).transform.SetSiblingIndex(i);
            return row;
        }

        // The self-updater scene (area shell): where it reads DownloadInfo {DownloadUrl32, DownloadUrl64, version}.
        public static void Updater(DownloadHandler handler)
        {
            handler.DatabaseUrl = "https://updates.example/LedgerFlo/DownloadInfo.json";
            handler.DownloadProgressShow.SetActive(false);
            handler.UnzippingProgressShow.SetActive(false);
            handler.SuccefulPop.SetActive(false);
        }

        static T Get<T>() where T : Component => (T)Engine.FindOrCreate(typeof(T));

        // ---- A. shell, settings (area shell) ----
        // The GST state codes (the first two digits of a GSTIN).
        public static readonly (string state, string code)[] States =
        {
            ("Jammu and Kashmir", "01"), ("Himachal Pradesh", "02"), ("Punjab", "03"), ("Chandigarh", "04"), ("Uttarakhand", "05"),
            ("Haryana", "06"), ("Delhi", "07"), ("Rajasthan", "08"), ("Uttar Pradesh", "09"), ("Bihar", "10"), ("Sikkim", "11"),
            ("Arunachal Pradesh", "12"), ("Nagaland", "13"), ("Manipur", "14"), ("Mizoram", "15"), ("Tripura", "16"), ("Meghalaya", "17"),
            ("Assam", "18"), ("West Bengal", "19"), ("Jharkhand", "20"), ("Odisha", "21"), ("Chhattisgarh", "22"), ("Madhya Pradesh", "23"),
            ("Gujarat", "24"), ("Dadra and Nagar Haveli and Daman and Diu", "26"), ("Maharashtra", "27"), ("Karnataka", "29"), ("Goa", "30"),
            ("Lakshadweep", "31"), ("Kerala", "32"), ("Tamil Nadu", "33"), ("Puducherry", "34"), ("Andaman and Nicobar Islands", "35"),
            ("Telangana", "36"), ("Andhra Pradesh", "37"), ("Ladakh", "38"), ("Other Territory", "97"),
        };

        static void Shell()
        {
            var app = Get<ApplicationManager>();
            app.UpdateAvailableCanvas.SetActive(false);
            app.UICanvases = new[] { new GameObject("MainCanvas").AddComponent<Canvas>() };
            app.UIScaleInput.text = "100";

            var settings = Get<SettingsPage>();
            settings.placeOfSupplyData = System.Array.ConvertAll(States, s => new SettingsPage.PlaceOfSupplyData { StateName = s.state, code = s.code });
            settings.logoImageShow = new[] { new GameObject("LogoImage").AddComponent<RawImage>() };
            settings.logoImageResolution = new Vector2(200, 200);
            var theme = new Color(0.2f, 0.4f, 0.8f);
            settings.defaultInvoiceSettings.ColorTheme = ColorJson.returnColorJson(Color.Lerp(theme, Color.white, 0.8f));
            settings.defaultInvoiceSettings.PrimaryFontColor = ColorJson.returnColorJson(Color.black);
            settings.defaultInvoiceSettings.SecondaryFontColor = ColorJson.returnColorJson(Color.Lerp(theme, Color.black, 0.5f));
            settings.defaultInvoiceSettings.placeOfSupply = "Maharashtra, Code:27";
            // The sample bill the invoice design preview prints.
            settings.DefaultBillData = Newtonsoft.Json.JsonConvert.DeserializeObject<BillData>(@"{""billID"": ""20250401103000000"", ""invoiceNumber"": ""1"",
                ""Date"": ""01/04/2025"", ""BillTime"": ""10:30"", ""BillType"": ""SalesInvoice"", ""TotalAmount"": 1180, ""CGST"": 90, ""SGST"": 90, ""originalInvoiceNumber"": """",
                ""additionalFields"": [], ""customerDetails"": {""Name"": ""Sample Customer"", ""phoneNumber"": ""9876543210"", ""Gstin"": """",
                    ""address"": {""BillingAddressLine1"": ""1 Station Road"", ""StateBilling"": ""Maharashtra, Code:27"", ""pincodeBilling"": ""411001"", ""BillingCity"": ""Pune"", ""ShippingSameAsBilling"": true}},
                ""billItems"": [{""productNumber"": ""1"", ""productName"": ""Sample Item"", ""HSNCode"": ""1006"", ""Quantity"": 2, ""price"": 354, ""totalPrice"": 708, ""taxableAmount"": 300, ""QuantityType"": ""0"", ""GST"": 18, ""CGST"": 9, ""SGST"": 9,
                        ""product"": {""ProductNumber"": ""1"", ""Name"": ""Sample Item"", ""Description"": ""Basmati rice 1 kg"", ""HSNCode"": ""1006"", ""gst"": 18, ""cgst"": 9, ""sgst"": 9}},
                    {""productNumber"": ""2"", ""productName"": ""Sample Service"", ""HSNCode"": ""9983"", ""Quantity"": 1, ""price"": 472, ""totalPrice"": 472, ""taxableAmount"": 400, ""QuantityType"": ""0"", ""GST"": 18, ""CGST"": 9, ""SGST"": 9, ""customSerivce"": true,
                        ""product"": {""ProductNumber"": ""2"", ""Name"": ""Sample Service"", ""Description"": ""Delivery"", ""HSNCode"": ""9983"", ""gst"": 18, ""cgst"": 9, ""sgst"": 9}}]}");
            settings.messageSettings.reminderMessageData = new MessageTemplateData { type = 0, variables = new[] { "CustomerName", "BusinessName", "InvoiceNumber", "Amount", "DueDate", "DaysPast" },
                message = "Dear {CustomerName}, your payment of {Amount} for invoice {InvoiceNumber} was due on {DueDate}. - {BusinessName}" };
            settings.messageSettings.documentMessageData = new MessageTemplateData { type = 1, variables = new[] { "CustomerName", "BusinessName", "InvoiceNumber", "Amount", "Date", "BillType" },
                message = "Dear {CustomerName}, please find your {BillType} {InvoiceNumber} of {Amount} dated {Date}. - {BusinessName}" };
        }
    }
}
