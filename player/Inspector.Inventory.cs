// The inspector values of area B (inventory), in their plainest form.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    static partial class Inspector
    {
        // Inventory (area B): GST slabs, units, and the "without/with tax" dropdown beside each price.
        static void Inventory()
        {
            var add = (AddProduct)Engine.FindOrCreate(typeof(AddProduct));
            add.gstDetails = new[] { Slab("0%", 0, 0), Slab("5%", 5, 0), Slab("12%", 12, 0), Slab("18%", 18, 0), Slab("28%", 28, 0), Slab("28% + 12% Cess", 28, 12) };
            add.quantityTypeList = new[] { Unit("Numbers", "Nos"), Unit("Kilogram", "Kg"), Unit("Liter", "Ltr"), Unit("Box", "Box"), Unit("Piece", "Pcs") }; // the names Tally's units map to
            foreach (var price in new[] { add.PurchasePrice, add.RetailSellPrice, add.WholeSalePrice, add.MRPInput })
                TaxFlag(price.transform.GetChild(0).GetComponent<TMP_Dropdown>());
            add.ProductTypeDropdown.AddOptions(new List<string> { "Regular", "Production" });
            TaxFlag(add.batchPriceTaxInfo);
            TaxFlag(add.batchPurchasePriceTaxInfo);
            var edit = (EdirProductDetails)Engine.FindOrCreate(typeof(EdirProductDetails));
            edit.gstDetails = System.Array.ConvertAll(add.gstDetails, g => new EdirProductDetails.GSTDetails { DropDownString = g.DropDownString, GST = g.GST, CGST = g.CGST, SGST = g.SGST, IGST = g.IGST, CESS = g.CESS });
            edit.quantityTypeList = System.Array.ConvertAll(add.quantityTypeList, q => new EdirProductDetails.QuantityType { QuantityName = q.QuantityName, shortForm = q.shortForm });
            foreach (var price in new[] { edit.PurchasePrice, edit.RetailSellPrice, edit.WholeSalePrice })
                TaxFlag(price.transform.GetChild(1).GetComponent<TMP_Dropdown>());
            ((EditProduct)Engine.FindOrCreate(typeof(EditProduct))).QuantityDropdown.AddOptions(new List<string> { "Add stock", "Remove stock", "Missing", "Damaged" });
            // The settings page's start, which the godowns wait for, needs its logo image, and the godown form its states
            // (the shell area sets both in full; these stand only where it has not).
            var settings = (SettingsPage)Engine.FindOrCreate(typeof(SettingsPage));
            var batch = (AddNewBatchPanel)Engine.FindOrCreate(typeof(AddNewBatchPanel));
            TaxFlag(batch.purchasePriceTaxInfo);
            TaxFlag(batch.sellPriceTaxInfo);
            // Stock group prefabs, under an inactive holder as assets outside the scene.
            var prefabs = new GameObject("Inventory prefabs");
            prefabs.SetActive(false);
            GameObject Prefab<T>() where T : Component { var g = new GameObject(typeof(T).Name); g.transform.SetParent(prefabs.transform); g.AddComponent<T>(); return g; }
            var group = (AddStockGroup)Engine.FindOrCreate(typeof(AddStockGroup));
            group.VariationAttributeObject = Prefab<VariationAttribute>();
            group.VariationAttributeEditorObject = Prefab<StockGroupAttributeEditor>();
            group.StockGroupElement = Prefab<StockGroupElement>();
            foreach (var price in new[] { group.purchasePriceInput, group.retailPriceInput, group.MRPInput, group.WholesalePriceInput })
                TaxFlag(price.transform.GetChild(0).GetComponent<TMP_Dropdown>());
            // The rows that the code keeps: the variant editor's two header rows, the pricing options' add menu and button below them.
            foreach (var holder in new[] { group.VariationHolderEditor, add.pricingOptionHolder })
                for (int i = 0; i < 2; i++) Engine.AsBuilt(new GameObject("Fixed row " + i)).transform.SetParent(holder);
            var hsn = (HSNDataLoader)Engine.FindOrCreate(typeof(HSNDataLoader));
            hsn.ExcelFilePath = System.IO.Path.Combine(Application.streamingAssetsPath, "HSN.csv");
            ((SearchHSNData)Engine.FindOrCreate(typeof(SearchHSNData))).HsnField = add.HSNInput;
            var production = (ProductionManager)Engine.FindOrCreate(typeof(ProductionManager));
            production.batchingType.AddOptions(new List<string> { "Existing batch", "New batch", "No batch" });
            TaxFlag(production.RetailPriceTaxInfoDropdown);
        }

        static void TaxFlag(TMP_Dropdown d) => d.AddOptions(new List<string> { "Without tax", "With tax" });
        static AddProduct.GSTDetails Slab(string text, float gst, float cess) =>
            new AddProduct.GSTDetails { DropDownString = text, GST = gst, CGST = gst / 2, SGST = gst / 2, IGST = gst, CESS = cess };
        static AddProduct.QuantityType Unit(string name, string shortForm) => new AddProduct.QuantityType { QuantityName = name, shortForm = shortForm };
    }
}
