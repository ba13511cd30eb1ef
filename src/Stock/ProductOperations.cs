/*
 * Builds a group of product variants from one shared form, saves them, and lists the saved groups.
 * Start waits for AddProduct, fills the tax and unit dropdowns from its tables, then loads the
 * groups. UpdateAttributesOptions turns the form into a template Product (via GetCurrentProduct),
 * expands the attribute options into every combination with GenerateCombinations, and adds one
 * editor row with its own copy of the product per combination. SaveStockGroupData collects the row
 * products and hands them to AppendProduct. AppendProduct posts them in bulk, then PUTs the group
 * record, retrying each step every five seconds until it succeeds, and finally clears the form and
 * reloads the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AddStockGroup : MonoBehaviour
{
    public GameObject StockGroupPage;
    /// <summary>
    /// Set in Start; a later copy destroys only its own component, not its GameObject.
    /// </summary>
    public static AddStockGroup instance;
    public TMP_InputField GroupNameInput;
    public TMP_InputField BrandNameInput;
    public TMP_InputField DescriptionInput;

    [Header("Pricing details")]
    public TMP_InputField purchasePriceInput;
    public TMP_InputField retailPriceInput;
    public TMP_InputField MRPInput;
    public TMP_InputField WholesalePriceInput;

    [Header("Tax details")]
    public TMP_InputField HSNCodeInput;
    public TMP_Dropdown GSTSaleDropdown;
    public TMP_Dropdown GSTPurchaseDropdown;


    public TMP_InputField LowStockAlertInput;
    public TMP_Dropdown UnitSelectDropdown;

    [Header("Attributes")]
    public GameObject VariationAttributeObject;
    public RectTransform VariantsHolder;
    public GameObject VariationAttributeEditorObject;
    public RectTransform VariationHolderEditor;
    public VerticalLayoutGroup formContentHolder;
    public GameObject LoadingBar;
    public Button SaveButton;

    [Header("StockGroup list")]
    public RectTransform StockGroupShowHolder;
    public GameObject StockGroupElement;

    /// <summary>
    /// Replaced as a whole on each successful load, and SpawnStockGroups redraws the list from it.
    /// </summary>
    public List<StockGroupData> stockGroups = new List<StockGroupData>();

    [System.Serializable]
    public class StockGroupData
    {
        public string groupid;
        public Product product;
        /// <summary>
        /// Maps a variation name to its option texts; Dictionary.Add throws if two variation rows
        /// share a name.
        /// </summary>
        public Dictionary<string, string[]> attributes = new Dictionary<string, string[]>();
        /// <summary>
        /// Key and value are both the row product's ProductNumber.
        /// </summary>
        public Dictionary<string, string> ProductIdsInGroup = new Dictionary<string, string>();

        /// <summary>
        /// Takes a snapshot of the form: a fresh timestamp id, a newly built product, and every
        /// variation row with at least one option. It also takes the product number of each editor
        /// row as it stands when the object is built.
        /// </summary>
        public StockGroupData(AddStockGroup grp)
        {
            groupid = ApplicationManager.instance.GetCurrentTimeStamp();
            product = grp.GetCurrentProduct();


            for (int i = 0; i < grp.VariantsHolder.childCount; i++)
            {
                if (grp.VariantsHolder.GetChild(i).GetComponent<VariationAttribute>() != null)
                {
                    VariationAttribute attribute = grp.VariantsHolder.GetChild(i).GetComponent<VariationAttribute>();

                    if (attribute.options != null && attribute.options.Length > 0)
                    {
                        attributes.Add(attribute.VariationName.text, attribute.options);
                    }
                }

            }
            for (int i = 0; i < grp.VariationHolderEditor.childCount; i++)
            {
                GameObject child = grp.VariationHolderEditor.GetChild(i).gameObject;

                if (child.GetComponent<StockGroupAttributeEditor>() != null)
                {
                    ProductIdsInGroup.Add(child.GetComponent<StockGroupAttributeEditor>().product.ProductNumber, child.GetComponent<StockGroupAttributeEditor>().product.ProductNumber);
                }
            }
        }

        /// <summary>
        /// Lets Newtonsoft create instances when LoadStockGroupsAsync deserializes saved groups.
        /// </summary>
        public StockGroupData()
        {

        }
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so it can wait until AddProduct.instance
    /// exists before reading gstDetails and quantityTypeList.
    /// </summary>
    public IEnumerator Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }

        yield return new WaitUntil(() => AddProduct.instance != null);

        //set gst details in gst dropdown
        AddProduct.GSTDetails[] gdetails = AddProduct.instance.gstDetails;
        // Options are rebuilt in table order, because GetCurrentProduct uses a dropdown value as
        // an index into gstDetails. For the same reason, quantitytype stores the unit dropdown's
        // index.
        GSTSaleDropdown.options.Clear();
        GSTPurchaseDropdown.options.Clear();

        foreach (var gst in gdetails)
        {
            // The same OptionData object goes into both GST dropdowns, so they always list the
            // same entries in the same order.
            TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData();
            data.text = gst.DropDownString;
            GSTSaleDropdown.options.Add(data);
            GSTPurchaseDropdown.options.Add(data);
        }

        AddProduct.QuantityType[] quantityTypes = AddProduct.instance.quantityTypeList;
        UnitSelectDropdown.options.Clear();

        foreach (var q in quantityTypes)
        {
            TMP_Dropdown.OptionData data = new TMP_Dropdown.OptionData();
            data.text = q.QuantityName;
            UnitSelectDropdown.options.Add(data);
        }
        // Without a refresh, the captions would keep showing text from before the options were
        // rebuilt.
        GSTSaleDropdown.RefreshShownValue();
        UnitSelectDropdown.RefreshShownValue();
        GSTPurchaseDropdown.RefreshShownValue();

        // Groups load only after the dropdowns are filled.
        LoadStockGroups();
    }

    /// <summary>
    /// After SetParent the new row is the last child. Index childCount - 2 moves it in front of the
    /// child that was last before. For example, with three children already present, the new row
    /// becomes index 3 and is then moved to index 2.
    /// </summary>
    public void AddVariationAttribute()
    {
        var attribute = Instantiate(VariationAttributeObject);
        attribute.transform.SetParent(VariantsHolder, false);
        attribute.transform.SetSiblingIndex(VariantsHolder.childCount - 2);
        ApplicationManager.instance.UpdateCanvases();
    }

    public void LoadStockGroups()
    {
        StartCoroutine(LoadStockGroupsAsync());
    }

    /// <summary>
    /// Waits until DatabaseManager exists and UserId is non-empty, since both form the request
    /// path.
    /// </summary>
    public IEnumerator LoadStockGroupsAsync()
    {
        yield return new WaitUntil(() => DatabaseManager.instance != null);
        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);
        var path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/ProductGroups.json";

        using (UnityWebRequest request = UnityWebRequest.Get(path))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                string jsondata = request.downloadHandler.text;

                // A body of "null" means no groups are stored yet; the existing list is then kept
                // and nothing is redrawn.
                if (jsondata != null && jsondata != "null")
                {
                    // The stored node is an object keyed by group id (AppendProduct writes each
                    // group under ProductGroups/{groupid}), so only the values are kept.
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, StockGroupData>>(jsondata);

                    stockGroups = data.Values.ToList();

                    SpawnStockGroups();
                }
            }
            else
            {
                // On failure the previous stockGroups and on-screen list stay as they were.
                ErrorHandler.LogError("Failed to load stock group please restart the application");
            }
        }
    }

    public void UpdateAttributesOptions()
    {
        /* generate a template of all product data first then clone this data and add variation attributes to all the clones */
        string grp = Newtonsoft.Json.JsonConvert.SerializeObject(GetCurrentProduct());
        Dictionary<string, string[]> attributes = new Dictionary<string, string[]>();

        for (int i = 0; i < VariantsHolder.childCount; i++)
        {
            if (VariantsHolder.GetChild(i).GetComponent<VariationAttribute>() != null)
            {
                VariationAttribute attribute = VariantsHolder.GetChild(i).GetComponent<VariationAttribute>();

                if (attribute.options != null && attribute.options.Length > 0)
                {
                    attributes.Add(attribute.VariationName.text, attribute.options);
                }
            }
        }

        // The first two children are kept. Destroy takes effect at the end of the frame, so
        // childCount does not shrink during this loop, and new rows are added after the ones being
        // removed.
        for (int i = 2; i < VariationHolderEditor.childCount; i++)
        {
            Destroy(VariationHolderEditor.GetChild(i).gameObject);
        }

        // Example: Size [S,M] and Color [Red,Blue] give "S-Red", "S-Blue", "M-Red", "M-Blue". If
        // no variation has options, the list is empty and no rows are made.
        List<string> combinations = GenerateCombinations(attributes);
        int index = 0;
        GameObject previousObject = this.gameObject;
        foreach (var combination in combinations)
        {
            GameObject element = Instantiate(VariationAttributeEditorObject);
            element.transform.SetParent(VariationHolderEditor, false);

            element.GetComponent<StockGroupAttributeEditor>().itemNameInput.text = GroupNameInput.text + "-" + combination;
            // Each row deserializes the template string again, so no two rows share a Product
            // instance.
            element.GetComponent<StockGroupAttributeEditor>().product = Newtonsoft.Json.JsonConvert.DeserializeObject<Product>(grp);
            element.GetComponent<StockGroupAttributeEditor>().product.Name = GroupNameInput.text + "-" + combination;

            // Adds the combination's position to the timestamp string, e.g. the third combination
            // gets timestamp + "2". IndexOf returns the first match, so identical combination
            // strings get the same suffix.
            element.GetComponent<StockGroupAttributeEditor>().product.ProductNumber = ApplicationManager.instance.GetCurrentTimeStamp() + combinations.IndexOf(combination.ToString());


            var keys = attributes.Keys.ToArray();
            // keys[i] pairs with values[i] because each combination joins one option per key, in
            // key order. This holds only while no option text contains a hyphen.
            var values = combination.Split("-");
            for (int i = 0; i < keys.Length; i++)
            {
                element.GetComponent<StockGroupAttributeEditor>().product.attributes.Add(keys[i], values[i]);
            }

            // Builds a keyboard chain: the first row's name field goes up to LowStockAlertInput.
            // Each later name field goes up to the previous row's opening stock, and that field
            // goes down to the new name field. Navigation is a struct, so it is copied, edited and
            // assigned back; an exception is only logged, and the loop continues.
            try
            {
                if (index == 0)
                {
                    var navigation = element.GetComponent<StockGroupAttributeEditor>().itemNameInput.navigation;
                    navigation.selectOnUp = LowStockAlertInput;
                    element.GetComponent<StockGroupAttributeEditor>().itemNameInput.navigation = navigation;
                }
                else
                {
                    var navigation = element.GetComponent<StockGroupAttributeEditor>().itemNameInput.navigation;

                    if (previousObject.GetComponent<StockGroupAttributeEditor>() != null)
                    {
                        navigation.selectOnUp = previousObject.GetComponent<StockGroupAttributeEditor>().OpeningStockInput;
                    }
                    element.GetComponent<StockGroupAttributeEditor>().itemNameInput.navigation = navigation;

                    navigation = previousObject.GetComponent<StockGroupAttributeEditor>().OpeningStockInput.navigation;
                    navigation.selectOnDown = element.GetComponent<StockGroupAttributeEditor>().itemNameInput;

                    previousObject.GetComponent<StockGroupAttributeEditor>().OpeningStockInput.navigation = navigation;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            previousObject = element;
            index++;
            ApplicationManager.instance.UpdateCanvases();
        }
    }
    /// <summary>
    /// Every dropdown returns to index 0, which selects the first gstDetails or quantity type
    /// entry.
    /// </summary>
    public void ClearPage()
    {
        GroupNameInput.text = string.Empty;
        BrandNameInput.text = string.Empty;
        DescriptionInput.text = string.Empty;

        purchasePriceInput.text = string.Empty;
        retailPriceInput.text = string.Empty;
        MRPInput.text = string.Empty;
        WholesalePriceInput.text = string.Empty;


        HSNCodeInput.text = string.Empty;
        GSTSaleDropdown.value = 0;
        GSTPurchaseDropdown.value = 0;
        GSTSaleDropdown.RefreshShownValue();
        GSTPurchaseDropdown.RefreshShownValue();

        LowStockAlertInput.text = string.Empty;
        UnitSelectDropdown.value = 0;
        UnitSelectDropdown.RefreshShownValue();


        // Only variation rows are destroyed; other children of VariantsHolder remain.
        for (int i = 0; i < VariantsHolder.childCount; i++)
        {
            if (VariantsHolder.GetChild(i).GetComponent<VariationAttribute>() != null)
                Destroy(VariantsHolder.GetChild(i).gameObject);
        }
        for (int i = 2; i < VariationHolderEditor.childCount; i++)
        {
            Destroy(VariationHolderEditor.GetChild(i).gameObject);
        }
    }
    /// <summary>
    /// Sale tax fields come from the GST sale dropdown and purchase tax from the purchase dropdown.
    /// Each price field has a dropdown as its first child; when it is 1, the typed amount is raised
    /// by tax through GetTaxedPrice. Text that fails to parse leaves the value at 0.
    /// </summary>
    public Product GetCurrentProduct()
    {
        Product product = new Product();

        product.Name = GroupNameInput.text;
        product.BrandName = BrandNameInput.text;
        product.Description = DescriptionInput.text;

        product.HSNCode = HSNCodeInput.text;
        product.gst = AddProduct.instance.gstDetails[GSTSaleDropdown.value].GST;
        product.sgst = AddProduct.instance.gstDetails[GSTSaleDropdown.value].SGST;
        product.cgst = AddProduct.instance.gstDetails[GSTSaleDropdown.value].CGST;
        product.igst = AddProduct.instance.gstDetails[GSTSaleDropdown.value].IGST;
        product.cess = AddProduct.instance.gstDetails[GSTSaleDropdown.value].CESS;

        product.purchaseGST = AddProduct.instance.gstDetails[GSTPurchaseDropdown.value].GST;
        product.purchaseCess = AddProduct.instance.gstDetails[GSTPurchaseDropdown.value].CESS;

        double.TryParse(retailPriceInput.text, out product.RetailSellPrice);
        if (retailPriceInput.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 1)
        {
            product.RetailSellPrice = GetTaxedPrice(product.RetailSellPrice, product.gst + product.cess);
        }

        double.TryParse(purchasePriceInput.text, out product.PurchasePrice);
        if (purchasePriceInput.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 1)
        {
            product.PurchasePrice = GetTaxedPrice(product.PurchasePrice, product.purchaseGST + product.purchaseCess);
        }


        double.TryParse(WholesalePriceInput.text, out product.WholeSalePrice);
        // An empty or zero wholesale price takes the final retail price and skips its own tax
        // toggle. Example: retail 100 with toggle 1, GST 18 and cess 0 gives 118, and an empty
        // wholesale field also gives 118.
        if (product.WholeSalePrice == 0)
        {
            product.WholeSalePrice = product.RetailSellPrice;
        }
        else if (WholesalePriceInput.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 1)
        {
            product.WholeSalePrice = GetTaxedPrice(product.WholeSalePrice, product.gst + product.cess);
        }


        double.TryParse(MRPInput.text, out product.MRP);
        // MRP follows the same fallback to the final retail price as wholesale.
        if (product.MRP == 0)
        {
            product.MRP = product.RetailSellPrice;
        }
        else if (MRPInput.transform.GetChild(0).GetComponent<TMP_Dropdown>().value == 1)
        {
            product.MRP = GetTaxedPrice(product.MRP, product.gst + product.cess);
        }

        double.TryParse(LowStockAlertInput.text, out product.lowStockAlert);
        product.quantitytype = UnitSelectDropdown.value;



        return product;
    }

    /// <summary>
    /// Adds tax as a percentage: price 100 and tax 18 give 100 + 18 = 118.
    /// </summary>
    public double GetTaxedPrice(double price, double tax)
    {
        return price + (price * tax / 100);
    }

    /// <summary>
    /// Forms the Cartesian product of the option arrays, joined with "-", with the first dictionary
    /// entry varying slowest. An empty dictionary returns an empty list, and so does any attribute
    /// with zero options, because its loop never recurses.
    /// </summary>
    public static List<string> GenerateCombinations(Dictionary<string, string[]> input)
    {
        List<string> result = new List<string>();

        // Backtracks on one shared list: each option is pushed, the next depth is explored, then
        // the option is popped. Recursion depth equals the number of attributes.
        void Recurse(List<string> currentCombinations, List<string[]> alllists, int index)
        {
            if (index == alllists.Count)
            {
                string combinedString = currentCombinations[0];
                for (int i = 1; i < currentCombinations.Count; i++)
                {
                    combinedString += "-" + currentCombinations[i];
                }
                result.Add(combinedString);
                return;
            }

            foreach (var item in alllists[index])
            {
                currentCombinations.Add(item);
                Recurse(currentCombinations, alllists, index + 1);
                currentCombinations.RemoveAt(currentCombinations.Count - 1);
            }
        }

        List<string[]> lists = input.Values.ToList();
        if (lists.Count == 0) return result;
        Recurse(new List<string>(), lists, 0);

        return result;
    }

    public void SaveStockGroupData()
    {
        // Built before the rows are finalized, so its ProductIdsInGroup reflects each row's
        // ProductNumber at this moment.
        var currentgrp = new StockGroupData(this);
        var products = new Dictionary<string, string>();

        List<Product> productList = new List<Product>();

        for (int i = 0; i < VariationHolderEditor.childCount; i++)
        {
            if (VariationHolderEditor.GetChild(i).GetComponent<StockGroupAttributeEditor>() != null)
            {
                VariationHolderEditor.GetChild(i).GetComponent<StockGroupAttributeEditor>().FinalizeProductData();

               

                Product product = VariationHolderEditor.GetChild(i).GetComponent<StockGroupAttributeEditor>().product;
                // Marks each variant as grouped and tags it with the new group id.
                product.isGrouped = true;
                product.GroupId = currentgrp.groupid;

                // Keys are database paths under the user, and values are the product JSON. A
                // repeated ProductNumber makes Dictionary.Add throw, and nothing is sent.
                products.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber, Newtonsoft.Json.JsonConvert.SerializeObject(product));
                productList.Add(product);
            }

        }

        string jsonProduct = Newtonsoft.Json.JsonConvert.SerializeObject(new ab<Dictionary<string, string>>(products));

        StartCoroutine(AppendProduct(jsonProduct, currentgrp, productList.ToArray()));
    }

    /// <summary>
    /// The save button stays disabled and the loading bar stays visible until both writes succeed.
    /// Each loop retries every five seconds with no limit.
    /// </summary>
    public IEnumerator AppendProduct(string jsonProduct, StockGroupData stockGroup, Product[] products)
    {
        SaveButton.interactable = false;
        LoadingBar.SetActive(true);
        string path = UrlManagement.instance.SaveBulkData;

        bool productsAdded = false;
        while (productsAdded == false)
        {
            using (UnityWebRequest request = new UnityWebRequest(path, "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonProduct);

                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();

                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.SendWebRequest();

                // Only after the bulk write succeeds does each product run calculate and get
                // appended to AddProduct's product list.
                if (request.result == UnityWebRequest.Result.Success)
                {
                    productsAdded = true;
                    Array.ForEach(products, p => p.calculate());
                    AddProduct.instance.products.AddRange(products);
                }
                else
                {
                    Debug.LogError(request.downloadHandler.text);
                }
            }
            if (productsAdded == true)
            {
                break;
            }
            yield return new WaitForSeconds(5);
        }
        // Writes to the same ProductGroups node that LoadStockGroupsAsync reads, so the reload at
        // the end shows the new group.
        string pathToStockGroup = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/ProductGroups/" + stockGroup.groupid + ".json";
        string stockGroupJson = Newtonsoft.Json.JsonConvert.SerializeObject(stockGroup);

        bool stockGroupUpdated = false;
        while (stockGroupUpdated == false)
        {
            using (UnityWebRequest request = UnityWebRequest.Put(pathToStockGroup, stockGroupJson))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    stockGroupUpdated = true;
                    // The form is cleared only after the group record is stored.
                    ClearPage();

                }
                else
                {
                    Debug.LogError(request.error);
                }
            }
            if (stockGroupUpdated == true)
            {
                break;
            }
            yield return new WaitForSeconds(5);
        }

        LoadingBar.SetActive(false);
        StockGroupPage.SetActive(false);
        SaveButton.interactable = true;
        LoadStockGroups();
    }

    /// <summary>
    /// Destroying first and then instantiating one element per group keeps the list from holding
    /// copies after a reload. Each element receives its StockGroupData object directly, not a copy.
    /// </summary>
    public void SpawnStockGroups()
    {
        for (int i = 0; i < StockGroupShowHolder.childCount; i++)
        {
            Destroy(StockGroupShowHolder.GetChild(i).gameObject);
        }

        foreach (StockGroupData grp in stockGroups)
        {
            GameObject stockGroup = Instantiate(StockGroupElement);
            stockGroup.transform.SetParent(StockGroupShowHolder, false);

            stockGroup.GetComponent<StockGroupElement>().data = grp;
        }
    }
}
