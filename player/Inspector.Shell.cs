// The inspector values of area A (shell, settings), in their plainest form.
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Player
{
    static partial class Inspector
    {
        // The self-updater scene (area shell): where it reads DownloadInfo {DownloadUrl32, DownloadUrl64, version}.
        public static void Updater(DownloadHandler handler)
        {
            // The address of the download info file this updater scene reads. The three pop-ups
            // below start hidden, so the scene opens on its base view.
            handler.DatabaseUrl = "https://updates.example/LedgerFlo/DownloadInfo.json";
            handler.DownloadProgressShow.SetActive(false);
            handler.UnzippingProgressShow.SetActive(false);
            handler.SuccefulPop.SetActive(false);
        }

        /// <summary>
        /// Wraps Engine.FindOrCreate with a cast to T, so each area can ask for a manager by its
        /// type alone. The explicit cast throws if the returned object is not a T.
        /// </summary>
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

        /// <summary>
        /// Apply calls this first, before Inventory and the other areas. The SettingsPage it fills,
        /// with its logo image and state list, is therefore ready before later areas ask for the
        /// same page.
        /// </summary>
        static void Shell()
        {
            // The application manager starts with the update prompt hidden. Its canvas list holds
            // one new Canvas on a GameObject of its own, so code that walks UICanvases has exactly
            // one to act on.
            var app = Get<ApplicationManager>();
            app.UpdateAvailableCanvas.SetActive(false);
            app.UICanvases = new[] { new GameObject("MainCanvas").AddComponent<Canvas>() };
            app.UIScaleInput.text = "100";

            // The add-business panel starts closed.
            Get<BusinessManager>().AddBusinessPanel.SetActive(false);

            var settings = Get<SettingsPage>();
            // ConvertAll keeps the order of States, so entry n here is state n there. The code
            // stays a string so its leading zero is kept, as in "01" rather than 1.
            settings.placeOfSupplyData = System.Array.ConvertAll(States, s => new SettingsPage.PlaceOfSupplyData { StateName = s.state, code = s.code });
            // InvoiceSettings(SettingsPage) reads logoImageShow[0] and encodes its texture as PNG,
            // so this array needs an element at index 0.
            settings.logoImageShow = new[] { new GameObject("LogoImage").AddComponent<RawImage>() };
            // The logo is sized to 200 by 200.
            settings.logoImageResolution = new Vector2(200, 200);
            // The theme colour is mid blue (0.2, 0.4, 0.8). The defaults below are derived from
            // it.
            var theme = new Color(0.2f, 0.4f, 0.8f);
            // Lerp 0.8 of the way toward white: r is 0.2 + 0.8 × 0.8 = 0.84, g is 0.4 + 0.6 × 0.8
            // = 0.88, b is 0.8 + 0.2 × 0.8 = 0.96. The result is a pale tint. ColorJson keeps only
            // r, g and b.
            settings.defaultInvoiceSettings.ColorTheme = ColorJson.returnColorJson(Color.Lerp(theme, Color.white, 0.8f));
            settings.defaultInvoiceSettings.PrimaryFontColor = ColorJson.returnColorJson(Color.black);
            // Lerp halfway toward black halves each channel, giving (0.1, 0.2, 0.4), a dark blue.
            settings.defaultInvoiceSettings.SecondaryFontColor = ColorJson.returnColorJson(Color.Lerp(theme, Color.black, 0.5f));
            // The colour swatches show the theme, as choosing it on the page sets them.
            settings.ThemeColorShow.color = theme;
            // The theme swatch above shows the full theme colour, not the pale tint stored in
            // ColorTheme. The font swatches match the stored defaults exactly.
            settings.PrimaryFontColorShow.color = Color.black;
            settings.SecondaryFontColorShow.color = Color.Lerp(theme, Color.black, 0.5f);
            // Enum.GetNames lists InvoiceStyle's names sorted by their values. InvoiceSettings
            // stores only the chosen index, so index n means the n-th name here.
            settings.EWayBillStyle.AddOptions(new System.Collections.Generic.List<string>(System.Enum.GetNames(typeof(InvoiceStyle))));
            // The text form is "state, Code:NN", the same form the sample bill's billing state
            // uses. 27 is Maharashtra's code in States.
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
            // The reminder template, type 0. Each {Name} in the message is one of the listed
            // variables; this message uses five of the six and leaves out DaysPast.
            settings.messageSettings.reminderMessageData = new MessageTemplateData { type = 0, variables = new[] { "CustomerName", "BusinessName", "InvoiceNumber", "Amount", "DueDate", "DaysPast" },
                message = "Dear {CustomerName}, your payment of {Amount} for invoice {InvoiceNumber} was due on {DueDate}. - {BusinessName}" };
            // The document template, type 1, uses all six of its variables, Date and BillType
            // among them.
            settings.messageSettings.documentMessageData = new MessageTemplateData { type = 1, variables = new[] { "CustomerName", "BusinessName", "InvoiceNumber", "Amount", "Date", "BillType" },
                message = "Dear {CustomerName}, please find your {BillType} {InvoiceNumber} of {Amount} dated {Date}. - {BusinessName}" };
        }
    }
}
