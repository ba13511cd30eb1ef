// The inspector values of area C (billing), in their plainest form.
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using TMPro;

namespace Player
{
    static partial class Inspector
    {
        // ---- billing (C): the seven bill pages with their tab bars and bill prefabs, states ----
        static void Billing()
        {
            var settings = (SettingsPage)Engine.FindOrCreate(typeof(SettingsPage));
            // The place of supply is filled in only when it is empty, so a value already set is
            // kept.
            if (string.IsNullOrEmpty(settings.defaultInvoiceSettings.placeOfSupply)) settings.defaultInvoiceSettings.placeOfSupply = "Maharashtra, Code:27";

            // Prefabs sit under an inactive holder, as assets outside the scene: nothing of theirs runs until instantiated.
            var prefabs = new GameObject("Billing prefabs");
            // Because the holder is inactive, bill prefabs parented under it are inactive in the
            // hierarchy.
            prefabs.SetActive(false);
            var old = (OldInvoicePage)Engine.FindOrCreate(typeof(OldInvoicePage));
            var sidebar = (ToolbarUI)Engine.FindOrCreate(typeof(ToolbarUI));
            // The old invoice page's Sidebar is the toolbar whose Pages array is filled after the
            // loop.
            old.Sidebar = sidebar;
            // This text is a child of TransactionHolder on the old invoice page.
            var none = new GameObject("No payments").AddComponent<TMPro.TextMeshProUGUI>();
            none.text = "No payments on this bill";
            none.transform.SetParent(old.TransactionHolder);
            var pages = new System.Collections.Generic.List<GameObject>();
            // One page is built for each BillType value, in the order Enum.GetValues returns. The
            // pages list follows that order, so sidebar.Pages lines up with the bill types.
            foreach (BillingManager.BillType type in System.Enum.GetValues(typeof(BillingManager.BillType)))
            {
                // The page → its content → the tab strip → the tab bar (OldInvoicePage opens transform.parent.parent.parent).
                var page = new GameObject(type + " page");
                var bar = new GameObject("Tabs");
                bar.transform.SetParent(new GameObject("Tab strip").transform);
                bar.transform.parent.SetParent(new GameObject("Content").transform);
                bar.transform.parent.parent.SetParent(page.transform);
                // The tab panel sits on the Tabs object, three levels below its page, and gets a
                // bill prefab with its manager on the prefab's root.
                var panel = bar.AddComponent<MultipleBillingPanel>();
                panel.BillPrefab = BillPrefab(type, prefabs.transform, false);
                // The panel is stored in the public OldInvoicePage field named "Multi_" plus the
                // type's name, e.g. Multi_SalesInvoice. If no such field exists, GetField returns
                // null and the call throws.
                typeof(OldInvoicePage).GetField("Multi_" + type).SetValue(old, panel);
                pages.Add(page);
            }
            sidebar.Pages = pages.ToArray();
            var home = (HomePage)Engine.FindOrCreate(typeof(HomePage));
            // The home page's three prefabs are built with onChild true, so their manager sits on
            // a child named Bill rather than on the root.
            home.salesBill = BillPrefab(BillingManager.BillType.SalesInvoice, prefabs.transform, true);
            home.CreditNote = BillPrefab(BillingManager.BillType.CreditNote, prefabs.transform, true);
            home.BillQuotation = BillPrefab(BillingManager.BillType.Quotation, prefabs.transform, true);

            // Bill history (today, this week, this month, a custom range) and the dashboard's recent bills.
            var history = (BillHistoryPanel)Engine.FindOrCreate(typeof(BillHistoryPanel));
            // These options are appended to whatever the dropdowns hold. The filter lists "All"
            // first, so filter index k from 1 up is the enum name at k−1.
            foreach (var o in new[] { "Today", "This week", "This month", "Custom" }) history.TimePeriodDropdown.options.Add(new TMP_Dropdown.OptionData(o));
            foreach (var o in new[] { "All" }.Concat(System.Enum.GetNames(typeof(BillingManager.BillType)))) history.Filter.options.Add(new TMP_Dropdown.OptionData(o));
            var dashboard = (DashboardUI)Engine.FindOrCreate(typeof(DashboardUI));
            // The dashboard's filter is filled only when it is empty, so running this again does
            // not duplicate its options.
            if (dashboard.transactionFilterDropdown.options.Count == 0)
                foreach (var o in new[] { "Today", "This week", "This month" }) dashboard.transactionFilterDropdown.options.Add(new TMP_Dropdown.OptionData(o));

            var search = (BillSearchPage)Engine.FindOrCreate(typeof(BillSearchPage));
            // MonthNames has thirteen entries, the last one empty; [..12] keeps January to
            // December, with index 0 as January.
            foreach (var m in System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.MonthNames[..12]) search.monthSelect.options.Add(new TMP_Dropdown.OptionData(m));

            var printing = (PdfPrinting)Engine.FindOrCreate(typeof(PdfPrinting));
            // Sizes are in points of 1/72 inch: A4 is 210×297 mm, which gives 595×842.
            printing.pageSizes = new[] { new PdfPrinting.PageSizes { sizeName = "A4", width = 595, height = 842 }, new PdfPrinting.PageSizes { sizeName = "A5", width = 420, height = 595 },
                new PdfPrinting.PageSizes { sizeName = "A6", width = 298, height = 420 } }; // A6: transaction slips
            foreach (var s in new[] { "Fit", "Shrink", "No scale" }) printing.ScaleDropdown.options.Add(new TMP_Dropdown.OptionData(s));
            foreach (var s in new[] { "Color", "Monochrome" }) printing.colorDropdown.options.Add(new TMP_Dropdown.OptionData(s));
            printing.portraitOrientation = true;
        }

        // A bill of one kind: money comes in on sales-side bills and debit notes, goes out on credit notes and purchases.
        static GameObject BillPrefab(BillingManager.BillType type, Transform holder, bool onChild)
        {
            // The root is parented to the holder and returned. currentBill always points at the
            // root, even when the manager sits on a child.
            var root = new GameObject(type + " bill");
            root.transform.SetParent(holder);
            var go = root;
            if (onChild) { go = new GameObject("Bill"); go.transform.SetParent(root.transform); }
            var bill = go.AddComponent<BillingManager>();
            bill.currentBill = root;
            // The product search page is added beside the manager and given a reference to it.
            go.AddComponent<ProductSearchPage>().billingManager = bill;
            bill.billType = type;
            // Payment is receivable only for sales invoices, quotations, delivery challans and
            // debit notes; every other bill type gets false.
            bill.paymentRecievable = type is BillingManager.BillType.SalesInvoice or BillingManager.BillType.Quotation
                or BillingManager.BillType.DeliveryChallan or BillingManager.BillType.DebitNote;
            // Index 1 here reads NEFT/RTGS/IMPS, while the other pages' mode lists put RTGS first.
            foreach (var s in new[] { "UPI", "NEFT/RTGS/IMPS", "Card", "Cheque" }) bill.paymentSourceDropdown.options.Add(new TMP_Dropdown.OptionData(s));
            return root;
        }
    }
}
