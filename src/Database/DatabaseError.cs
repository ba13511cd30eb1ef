/*
 * Drives a production screen. Opening it for a product builds one row per ingredient. Each frame
 * it keeps the batch panels and the ingredient quantities in step with the entered production
 * quantity. Saving posts a production record over HTTP. SaveProduction relies on the product and
 * items state that OpenProductionPage set up, so the page must be opened first. A new batch is
 * written by a separate PUT coroutine that runs alongside the production save, and after a
 * successful save, usage entries are added in memory to the produced product and to its ingredient
 * products.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class ProductionManager : MonoBehaviour
{
    /// <summary>
    /// Shared instance, set in Start by the first component that runs it.
    /// </summary>
    public static ProductionManager instance;
    public GameObject ProductionPage;
    public TMP_Text productNameShow;
    public GameObject ProductionItemShowObject;
    public RectTransform productionItemsHolder;
    public TMP_InputField ProductionQuantityInput;
    /// <summary>
    /// Product currently on screen; OpenProductionPage clears it first and assigns it only once the
    /// product passes the production-type check.
    /// </summary>
    public Product product;
    public GameObject LoadingBar;
    public CalenderInput ProductionDateSelect;

    [Header("Batching")]
    public TMP_Dropdown batchingType;
    public GameObject existingBatchingPanel;
    public GameObject NewBatchingPanel;
    public TMP_Dropdown ExistingBatchingDropdown;
    public TMP_InputField BatchNameInput;
    public TMP_InputField batchExpiryInput;
    public TMP_InputField batchRetailPriceInput;
    public TMP_Dropdown RetailPriceTaxInfoDropdown;
  

    // Start is called before the first frame update
    void Start()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            if(instance != this)
            {
                // Destroy(this) removes only this component, not its GameObject.
                Destroy(this);
            }
        }

    }

    /// <summary>
    /// Holds one row per entry of product.productionItems, in the same order; Update and
    /// SaveProduction index both lists with the same i.
    /// </summary>
    public List<ProductionItemUi> items = new List<ProductionItemUi>();

    void Update()
    {
        // Runs every frame, so only the panel matching the dropdown value stays visible.
        if(batchingType.value == 0)
        {
            existingBatchingPanel.SetActive(true);
            NewBatchingPanel.SetActive(false);
        }
        if(batchingType.value == 1)
        {
            existingBatchingPanel.SetActive(false);
            NewBatchingPanel.SetActive(true);
        }
        if(batchingType.value == 2)
        {
            existingBatchingPanel.SetActive(false);
            NewBatchingPanel.SetActive(false);
        }

        
       float quantity  = 0f;

        // Unparsable text is reset to 1 only while the field is not being edited, so the user can
        // clear it while typing.
        if(!float.TryParse(ProductionQuantityInput.text, out quantity))
        {
            if (!ProductionQuantityInput.isFocused)
            {
                ProductionQuantityInput.text = "1";
                quantity = 1f;
            }
          
        }
        if (ProductionQuantityInput.isFocused)
        {
            // Each row is rescaled from the recipe, for example an ingredient quantity of 4 for a
            // productionQuantity of 10, with 5 typed in, gives 4 * 5 / 10 = 2.
            if (float.TryParse(ProductionQuantityInput.text, out quantity))
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].QuantityInput.text = (product.productionItems[i].Quantity * quantity / product.productionQuantity).ToString();
                }
            }
        }
        else
        {
            // While the production quantity is not being edited, only rows whose text fails to
            // parse are refilled with the scaled value, so valid manual edits to a row are kept.
            for (int i = 0; i < items.Count; i++)
            {
                float itemQuantity = 0f;

                if (!float.TryParse(items[i].QuantityInput.text, out itemQuantity))
                {
                    if (!items[i].QuantityInput.isFocused)
                    {
                        items[i].QuantityInput.text = (product.productionItems[i].Quantity * quantity / product.productionQuantity).ToString();
                    }
                }
            }
        }
    }

    public void OpenProductionPage(Product product)
    {
        // The product and rows are cleared before the type check, so a rejected product leaves an
        // empty page rather than stale rows.
        this.product = null;
        items.Clear();
        // Destroy takes effect at the end of the frame, so childCount does not shrink while this
        // loop runs.
        for (int i = 0; i < productionItemsHolder.childCount; i++)
        {
            Destroy(productionItemsHolder.GetChild(i).gameObject);
        }
        if(product.productType != (int)ProductType.Production)
        {
            ErrorHandler.LogError(product.Name + " is not marked as production product");
            return;
        }
        ProductionPage.SetActive(true);
        this.product = product;
        if(product.productionItems != null && product.productionItems.Length > 0)
        {
            for (int i = 0; i < product.productionItems.Length; i++)
            {
                GameObject instance = Instantiate(ProductionItemShowObject);
                instance.transform.SetParent(productionItemsHolder, false);

                ProductionItemUi itemUi = instance.transform.GetComponent<ProductionItemUi>();
                itemUi.productNumber = product.productionItems[i].productNumber;
                // searchProduct returns a blank Product when no number matches, so a missing
                // ingredient shows that blank product's name.
                itemUi.productNameShow.text = searchProduct(product.productionItems[i].productNumber).Name;
                itemUi.QuantityInput.text = product.productionItems[i].Quantity.ToString();
                // The ingredient's quantitytype is used as an index into quantityTypeList to pick
                // the unit shown.
                itemUi.QuantityTypeShow.text = AddProduct.instance.quantityTypeList[searchProduct(product.productionItems[i].productNumber).quantitytype].shortForm;
                items.Add(itemUi);
            }
        }
        
        // Options are added in the enumeration order of product.batches, and SaveProduction maps
        // the selected index back by enumerating in that same order.
        ExistingBatchingDropdown.options.Clear();
        foreach(var batch in product.batches.Values)
        {
            TMP_Dropdown.OptionData o = new TMP_Dropdown.OptionData();
            o.text = batch.batchName.ToString();
            ExistingBatchingDropdown.options.Add(o);
        }
        ExistingBatchingDropdown.RefreshShownValue();
    }
    /// <summary>
    /// Linear scan of the loaded products by product number; a miss returns a new Product rather
    /// than null.
    /// </summary>
    public Product searchProduct(string productNumber)
    {
        foreach (var p in AddProduct.instance.products)
        {
            if(p.ProductNumber == productNumber)
            {
                return p;
            }
        }
        return new Product();
    }

    /// <summary>
    /// Body sent to the save-production endpoint, carrying the record together with the database
    /// paths it should be written under.
    /// </summary>
    public class productionRequestPayload
    {
        public ProductionData productionData;
        public string path;
        public string date;
        public string userPath;
        public string productionId;
    }
    public void SaveProduction()
    {
        LoadingBar.SetActive(true);
        string timeStamp = ApplicationManager.instance.GetCurrentTimeStamp();
       
        // The timestamp is the only unique part of the id, and the same id is used as the usage
        // key after saving.
        string productionId = "Production_" + timeStamp;

        ProductionData data = new ProductionData();
        data.productionId = productionId;
        // float.Parse expects numeric text, which Update keeps in the field by resetting it to 1
        // whenever it is unfocused and unparsable.
        data.productionQuantity = float.Parse(ProductionQuantityInput.text);
        data.batchId = "0";
        data.Date = ApplicationManager.instance.GetDateString(new DateTime(ProductionDateSelect.year, ProductionDateSelect.month, ProductionDateSelect.day));

        // Counts batches in the same order as the dropdown options, so d equals the option index
        // of the current batch.
        var d = 0;

        if (batchingType.value == 0)
        {
            foreach(var batch in product.batches.Values)
            {
                if(ExistingBatchingDropdown.value == d)
                {
                    // The name must also match, so the id is taken only when both position and
                    // text agree.
                    if(ExistingBatchingDropdown.options[ExistingBatchingDropdown.value].text == batch.batchName)
                    {
                        data.batchId = batch.batchId;
                    }
                }
                d++;
            }
        }
        if(batchingType.value == 1)
        {
            AddProduct.BatchDetails b = new AddProduct.BatchDetails();

            b.batchName = BatchNameInput.text;
            b.batchId = ApplicationManager.instance.GetCurrentTimeStamp();
            b.expiryDate = batchExpiryInput.text;
            // Unparsable price text leaves 0. With tax option 1, tax is added on top, for example
            // 100 with gst 18 becomes 118.
            double price = 0;
            double.TryParse(batchRetailPriceInput.text, out price);
            if(RetailPriceTaxInfoDropdown.value == 1)
            {
                price += (price * product.gst / 100);
            }
            b.price = price;

            // The batch upload runs concurrently with the production save, and the record uses the
            // locally generated batchId without waiting for the upload to finish.
            StartCoroutine(AddBatchAsync(b));

            data.batchId = b.batchId;
        }

        data.ProductionItemId = product.ProductNumber.ToString();

        for(int i = 0; i < items.Count; i++)
        {
            // Keys are "item" plus the ingredient's product number, and the values are the raw
            // text from the row.
            data.usage.Add("item"+ items[i].productNumber.ToString(), items[i].QuantityInput.text);
        }

        StartCoroutine(SaveProductionData(productionId, product.ProductNumber, data));
    }

    public IEnumerator SaveProductionData(string productionId, string productNumber, ProductionData data)
    {
        // The date field joins day, month and year as unpadded numbers with no separators.
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(new productionRequestPayload
        {
            productionId = productionId,
            productionData = data,
            userPath = DatabaseManager.instance.UserId + "/SoftwareDetails",
            path = DatabaseManager.instance.UserId + "/SoftwareDetails/Production/ProductionData/" + productionId,
            date = ProductionDateSelect.day.ToString() + ProductionDateSelect.month.ToString() + ProductionDateSelect.year.ToString(),
        });

        // Create a new UnityWebRequest
        using (UnityWebRequest request = new UnityWebRequest(UrlManagement.instance.saveProductionDataFunction, "POST"))
        {
            // Convert JSON string to byte array
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);

            // Attach the upload and download handlers
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            // Set the headers
            request.SetRequestHeader("Content-Type", "application/json");

            // Send the request and wait for a response
            yield return request.SendWebRequest();

            // Check for success
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Production saved");
                string respose = request.downloadHandler.text;
                try
                {
                    //add reference to product usage
                    AddProduct.ProductUsage usage = new AddProduct.ProductUsage();
                    usage.id = data.productionId;
                    usage.usageType = "Production";
                    // The produced product gets a negative quantity, while each ingredient below
                    // gets its consumed amount as a positive value.
                    usage.Quantity = -((float)data.productionQuantity);
                    usage.batch = data.batchId;
                    product.usage.Add(data.productionId, usage);

                    foreach (var item in data.usage)
                    {
                        string key = item.Key;
                        // Removes the "item" prefix to recover the product number used as the key
                        // in SaveProduction.
                        string index = item.Key.Replace("item", "");

                        AddProduct.ProductUsage use = new AddProduct.ProductUsage();
                        use.id = data.productionId;
                        use.usageType = "Production";
                        use.Quantity = float.Parse(item.Value);
                        use.batch = "0";

                        // Dictionary.Add throws if this production id is already present; the
                        // catch logs it, and the remaining ingredients are skipped.
                        searchProduct(index).usage.Add(data.productionId, use);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            else
            {
                Debug.LogError("Failed to save production :"+request.downloadHandler.text);
            }
        }
        // Runs after both success and failure, so the page closes whatever the outcome.
        LoadingBar.SetActive(false);
        ProductionPage.SetActive(false);
    }
    public IEnumerator AddBatchAsync(AddProduct.BatchDetails data)
    {
        // The batch is written directly under the product's batches node, keyed by its batchId.
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber + "/batches/" + data.batchId + ".json";

        // Convert the batch data to json
        string jsonProduct = Newtonsoft.Json.JsonConvert.SerializeObject(data);

        // Create UnityWebRequest object with PUT method
        using (UnityWebRequest request = UnityWebRequest.Put(path, jsonProduct))
        {
            request.SetRequestHeader("Content-Type", "application/json");

            // Send the request and wait for a response
            yield return request.SendWebRequest();

            // Check for success
            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Batch added successfully");
                // The in-memory batch list is updated only after the server accepts the batch, so
                // the dropdown shows it the next time the page is opened.
                product.batches.Add(data.batchId, data);
            }
            else
            {
                ErrorHandler.LogError("Failed to add batch try again or check your internet");
            }
        }
    }

}
