// The inspector values the jobs need, in their plainest form (what the editor's scene would hold).
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Player
{
    static class Inspector
    {
        public static void Apply()
        {
            Shell();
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
            settings.messageSettings.reminderMessageData = new MessageTemplateData { type = 0, variables = new[] { "CustomerName", "BusinessName", "InvoiceNumber", "Amount", "DueDate", "DaysPast" },
                message = "Dear {CustomerName}, your payment of {Amount} for invoice {InvoiceNumber} was due on {DueDate}. - {BusinessName}" };
            settings.messageSettings.documentMessageData = new MessageTemplateData { type = 1, variables = new[] { "CustomerName", "BusinessName", "InvoiceNumber", "Amount", "Date", "BillType" },
                message = "Dear {CustomerName}, please find your {BillType} {InvoiceNumber} of {Amount} dated {Date}. - {BusinessName}" };
        }
    }
}
