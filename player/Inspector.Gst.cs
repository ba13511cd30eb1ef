// The inspector values of area F (GST), in their plainest form.
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using TMPro;
using UnityEngine.UI;

namespace Player
{
    static partial class Inspector
    {
        // ---- gst (F): GSTR-1 and GSTR-3B pages (period options, own from/to calendars, GSTR-1 table rows in the CSV's
        // column order, the four nil-rated rows), the e-way bill and e-invoice forms' states and option lists ----
        static void Gst()
        {
            var prefabs = new GameObject("GST prefabs");
            // The holder is inactive, so row prefabs and spare texts parented under it are
            // inactive in the hierarchy.
            prefabs.SetActive(false);
            // Both reports get the same five period options, appended in this order, so index 3 is
            // This financial year on each.
            string[] periods = { "Today", "This week", "This month", "This financial year", "Custom" };
            var r1 = (GSTR1_Report)Engine.FindOrCreate(typeof(GSTR1_Report));
            var r3 = (GSTR_3B_Report)Engine.FindOrCreate(typeof(GSTR_3B_Report));
            foreach (var dropdown in new[] { r1.TimePeriodDropdown, r3.TimePeriodDropdown })
                foreach (var p in periods) dropdown.options.Add(new TMP_Dropdown.OptionData(p));
            // Texts that are not a row's columns are moved here, off the row but still under the
            // inactive holder.
            var spare = new GameObject("Unused row texts");
            spare.transform.SetParent(prefabs.transform);
            // Each table gets its own column list, and the column set differs by table. The
            // unregistered inter-state row, for example, carries IGST and CESS but no CGST or
            // SGST, and credit notes lead with the original invoice's GSTIN, number and date.
            r1.OutwardSupplyToRegisteredElement = Gstr1Row(prefabs.transform, spare.transform, "GSTINShow", "InvoiceNumber", "Date", "Value", "GSTRate", "HSNCode", "TaxableValue", "CGST", "SGST", "IGST", "CESS", "POS");
            r1.OutwardSupplyToUnregisteredInterStateSupplyElement = Gstr1Row(prefabs.transform, spare.transform, "POS", "InvoiceNumber", "Date", "Value", "GSTRate", "HSNCode", "TaxableValue", "IGST", "CESS");
            r1.AllOtherUnregisteredElement = Gstr1Row(prefabs.transform, spare.transform, "InvoiceNumber", "Date", "Value", "GSTRate", "HSNCode", "TaxableValue", "CGST", "SGST", "IGST", "CESS", "POS");
            r1.CreditNoteElement = Gstr1Row(prefabs.transform, spare.transform, "OriginalGSTIN", "OriginalInvoiceNumber", "OriginalInvoiceDate", "GSTINShow", "InvoiceNumber", "Date", "Value", "GSTRate", "HSNCode", "TaxableValue", "CGST", "SGST", "IGST", "CESS", "POS");
            foreach (var (field, label) in new[] { ("NilRatedInterStateRegistered", "Inter-state supplies to registered persons"), ("NilRatedIntraStateRegistered", "Intra-state supplies to registered persons"),
                ("NilRatedInterStateUnregistered", "Inter-state supplies to unregistered persons"), ("NilRatedIntraStateUnregistered", "Intra-state supplies to unregistered persons") })
            {
                // Each nil-rated row goes under NilRatedSuppliesHolder with its label text as
                // first child. The row is then stored in the public GSTR1_Report field of the
                // paired name.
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
            // Each form gets its own copies of the settings' place-of-supply entries, keeping
            // state name and code and in the same order.
            eway.placeOfSupplyData = settings.placeOfSupplyData.Select(s => new EwayBillForm.PlaceOfSupplyData { StateName = s.StateName, code = s.code }).ToArray();
            // These lists are appended to whatever the form already holds, one list per supply
            // type and sub-type.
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
            // Supply type, sub-type and transaction type changes each call their own form method;
            // the listeners ignore the new index.
            eway.Supplytype.onValueChanged.AddListener(_ => eway.SupplyTypeVlaueChange());
            eway.SupplySubType.onValueChanged.AddListener(_ => eway.SubSupplyTypeChange());
            eway.TransactionType.onValueChanged.AddListener(_ => eway.ChangeTransactionType());
            var einvoice = (EinvoiceForm)Engine.FindOrCreate(typeof(EinvoiceForm));
            einvoice.placeOfSupplyData = settings.placeOfSupplyData.Select(s => new EinvoiceForm.PlaceOfSupplyData { StateName = s.StateName, code = s.code }).ToArray();
            foreach (var o in new[] { "Sales Invoice", "Credit Note", "Debit Note" }) einvoice.DocumentType.options.Add(new TMP_Dropdown.OptionData(o));
            // The e-invoice form's two toggles rerun their page methods on every change.
            einvoice.TrasnportToggle.onValueChanged.AddListener(_ => einvoice.TransporterToggleChange());
            einvoice.ShippingToggle.onValueChanged.AddListener(_ => einvoice.ChangeShippingToggle());
            // Both forms get the same four transport modes, in the same order.
            foreach (var (mode, type) in new[] { (eway.ModeOfTransport, eway.VehicleType), (einvoice.ModeOfTransport, einvoice.VehicleType) })
                foreach (var o in new[] { "Road", "Rail", "Air", "Ship" }) mode.options.Add(new TMP_Dropdown.OptionData(o));
            // The two vehicle type lists are in opposite orders: index 0 is Over Dimensional Cargo
            // on the e-way bill but Regular on the e-invoice.
            foreach (var o in new[] { "Over Dimensional Cargo", "Regular" }) eway.VehicleType.options.Add(new TMP_Dropdown.OptionData(o));
            foreach (var o in new[] { "Regular", "Over Dimensional Cargo" }) einvoice.VehicleType.options.Add(new TMP_Dropdown.OptionData(o));
        }

        // A GSTR-1 table row: its texts in the CSV's column order; the element's other texts sit outside the row.
        static GameObject Gstr1Row(Transform holder, Transform spare, params string[] columns)
        {
            // The row is parented to the holder, and a GSTR1_Element is added to it, whose
            // TMP_Text fields the loop below reads.
            var row = new GameObject("GSTR-1 row");
            row.transform.SetParent(holder);
            var element = row.AddComponent<GSTR1_Element>();
            // Each public TMP_Text field of the element whose name is not a listed column has its
            // text moved under the spare holder.
            foreach (var f in typeof(GSTR1_Element).GetFields().Where(f => f.FieldType == typeof(TMP_Text)))
            {
                var text = (TMP_Text)f.GetValue(element);
                int column = System.Array.IndexOf(columns, f.Name);
                if (column < 0) text.transform.SetParent(spare);
            }
            // Listed texts are placed by column position. For example, in the unregistered
            // inter-state row POS gets sibling index 0 and InvoiceNumber gets 1. A column name the
            // element lacks makes GetField return null and the call throw.
            for (int i = 0; i < columns.Length; i++) ((TMP_Text)typeof(GSTR1_Element).GetField(columns[i]).GetValue(element)).transform.SetSiblingIndex(i);
            return row;
        }
    }
}
