// The inspector values of area Dues, in their plainest form.
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Player
{
    static partial class Inspector
    {
        // ---- D. Customers and dues ----
        static void Dues()
        {
            T Of<T>() where T : Component => (T)Engine.FindOrCreate(typeof(T));
            GameObject Under(Transform parent, string name) { var g = new GameObject(name); g.transform.SetParent(parent); return g; }
            var settings = Of<SettingsPage>();
            // The customers page: the search page's list (three levels down, as DatabaseManager reads it) and the
            // customer page beside it, whose bill holder is the details holder the list rows open.
            var search = Of<CustomerSearchPage>();
            var page = Of<CustomerPageManager>();
            var db = Of<DatabaseManager>();
            var list = Under(Under(Under(search.transform, "Scroll").transform, "Viewport").transform, "Content").transform;
            search.childholder = list.gameObject;
            db.SearchChild = list;
            page.CustomerListHolder = (RectTransform)list;
            page.CusttomerManager = search.gameObject;
            db.CustomerDetailsHolder = page.childholder;
            foreach (var mode in new[] { "UPI", "RTGS/NEFT/IMPS", "Card", "Cheque" })
            {
                page.PaymentSourceDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(mode));
                page.OPaymentSourceDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(mode));
            }
            // The due list and the payment-alerts page (closed until opened), each with its row prefab;
            // prefabs are kept under an inactive holder, as assets that never run in the scene.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            foreach (var alerts in new[] { false, true })
            {
                var duesPage = new GameObject(alerts ? "PaymentAlertsPage" : "CustomerDuesPage");
                duesPage.SetActive(false);
                var row = Under(prefabs.transform, "CustomerDueElement");
                row.AddComponent<CustomerDueElemnt>().onAlertPage = alerts;
                duesPage.AddComponent<CustomerDuesPage>().customerDueElement = row;
            }
            // The customer page's payment row, with an icon per payment mode.
            var payment = Under(prefabs.transform, "TransactionElement").AddComponent<TransactionElement>();
            payment.paymentTypeIcon = System.Array.ConvertAll(payment.modes, m => Under(payment.transform, m + " icon"));
            page.TransactionShowPrefab = payment.gameObject;
            // The default payment reminder template (type 0) with the variables it offers.
            if (string.IsNullOrEmpty(settings.messageSettings.reminderMessageData.message))
                settings.messageSettings.reminderMessageData = new MessageTemplateData { type = 0, variables = new[] { "CustomerName", "Amount", "DueDate", "DaysPast", "InvoiceNumber", "BusinessName" },
                    message = "Dear {CustomerName}, your payment of Rs. {Amount} to {BusinessName} is due ({DueDate}). Please pay at the earliest." };
        }
    }
}
