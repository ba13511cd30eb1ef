/*
 * Keeps a per-user product, bill and customer store in a remote database in sync over HTTP, and
 * fills the app's inventory and customer screens from it. Every request URL is databaseUrl plus a
 * path under UserId, sent with UnityWebRequest inside a coroutine. On startup, Start waits for
 * UserId, loads the product catalogue through ReadFromFirebase, and hands it to InventoryManager
 * once the Read flag is set. Bill writes first ask a counter service for the next invoice number,
 * then store the bill. When the host cannot be resolved, bill writes fall back to SaveLoadSystem's
 * local save. Customer reads rebuild the search list under SearchChild one row per frame and then
 * set OpenCustomerPage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using TMPro;
using Unity.VisualScripting;

using BillingManager_CountResponse = BillingManager.countResponse;
using BillingManager_Datewise = BillingManager.Datewise;
using BillingManager_CustomerBill = BillingManager.CustomerBill;

/// <summary>
/// MonoBehaviour singleton reached through instance; the read coroutines write into its public
/// fields and flags, which other components poll.
/// </summary>
public class DatabaseManager : MonoBehaviour
{
    /// <summary>
    /// Written to streamingAssets/token.txt by WriteAuthTokenAsync once it is no longer empty.
    /// </summary>
    [SerializeField] public string idToken;
    [SerializeField] public string Name;
    [SerializeField] public string gstin;
    [SerializeField] public string panno;
    [SerializeField] public double LedgerAmount;
    [SerializeField] public BillingManager.CustomerAddress CustomerAddress;
    /// <summary>
    /// Public string maps; no method here reads or writes BillInformation.
    /// </summary>
    public Dictionary<string,string> BillInformation = new Dictionary<string, string>();
    /// <summary>
    /// Filled by ReadDueBills, which merges each response into what is already there rather than
    /// replacing it.
    /// </summary>
    public Dictionary<string, string> DueBills = new Dictionary<string, string>();
    public static DatabaseManager instance;
    public int Prody;

    [SerializeField]public CustomerPersonalDetails[] CustomerPersonalDetails;
    [SerializeField]public string[] billsIds;
    [SerializeField]public string[] CostumerBillIds;
    [SerializeField]public string[] Customerbillids;
    [SerializeField]public InventoryManager InventoryManager;
    [SerializeField] public BillData[] loadedBillsData;
    /// <summary>
    /// Set true only at the end of a successful ReadFromFirebase; CheckAuthAsync waits on it before
    /// loading inventory.
    /// </summary>
    [SerializeField]public bool Read;
    [SerializeField]public bool DataRead;
    [SerializeField] public bool DataNotRead;
    /// <summary>
    /// Base address for every request; the path is appended as is, so callers either include
    /// ".json" in the path or have it appended, as DeleteDataFromFirebase and the date-wise methods
    /// do.
    /// </summary>
    public string databaseUrl = "https://records-store.example/";
    /// <summary>
    /// Root segment of every database path this class builds; startup work waits until it is
    /// non-empty.
    /// </summary>
    [SerializeField]public string UserId;
    [SerializeField]public FirebaseAuthentication firebaseauthentication;
    public AddProduct addproducts;
    /// <summary>
    /// Working copy used only while ReadFromFirebase parses the catalogue; it is cleared at the end
    /// of that read, so the loaded products live on in addproducts.products.
    /// </summary>
    public Dictionary<string,Product> products = new Dictionary<string, Product>();
    private string authToken = "";
    private int lastcountnumber;
    /// <summary>
    /// Reset to false when ReadPersonalDetails starts and set true only after the fields are
    /// copied, so a caller can wait on it for that read.
    /// </summary>
    public bool PersonalDataRead;
    public Transform SearchChild;
    public Transform SearchPanelSearchChild;
    public GameObject SerachCustomerDetails;
    public GameObject CustomerDetailsHolder;
    /// <summary>
    /// Filter text used by SearchCustomerBillsFunction; an empty string shows every row.
    /// </summary>
    public string CustomerSearchText;
    /// <summary>
    /// Set true after a customer read has created all rows; a failed read leaves it unchanged.
    /// </summary>
    public bool OpenCustomerPage;
    public GameObject LoadingCanvas;
    [Header("Customer Mobile")]
    public TMP_InputField CustomerPaymentIn;
    public TMP_InputField CustomerPaymentOut;
    // Start is called before the first frame update
    void Start()
    {
        // First instance wins; a later one removes only this component, not its GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
        
         // Both coroutines run side by side, each blocking on its own field until login fills it.
         StartCoroutine(CheckAuthAsync());
         StartCoroutine(WriteAuthTokenAsync());
    }

    public IEnumerator WriteAuthTokenAsync()
    {
        // Waits frame by frame until the token is set, then overwrites the file with the latest
        // value.
        yield return new WaitUntil(((() => idToken != string.Empty)));
        File.WriteAllText(Application.streamingAssetsPath+"/token.txt", idToken);
    }
    private IEnumerator CheckAuthAsync()
    {
        // Product loading cannot start before UserId is known, because every path is rooted at it.
        yield return new WaitUntil((() => UserId != string.Empty));
        ReadProductData(UserId + "/SoftwareDetails/Products.json");
        // Read is set only on a successful read, so after a failed request this coroutine keeps
        // waiting and LoadProducts is not called.
        yield return new WaitUntil(() => Read);
        InventoryManager.instance.LoadProducts();
    }

    /// <summary>
    /// Stores one product under Products/&lt;ProductName&gt;.json with PUT; local lists and the UI
    /// are updated only after the server accepts it, in PostToFirebase.
    /// </summary>
    public void WriteProductData(string ProductName, Product product)
    {
        string json = JsonConvert.SerializeObject(product);
        Debug.Log(json);
        StartCoroutine(PostToFirebase(UserId+"/SoftwareDetails/Products/"+ProductName+".json", json,product));
    }
    
    public void WritePersonalDetails(string UserPath,PersonalDetails details)
    {
        // Serialized with Unity's JsonUtility, which writes only fields Unity can serialize, while
        // the employee overload below uses Newtonsoft.
        string json = JsonUtility.ToJson(details);
        StartCoroutine(PostPersonalDetails(UserPath,json));
    }
    
    public void WriteEmployeePesronalDetails(string UserPath,FirebaseAuthentication.EmployeeDetails employeeDetails)
    {
        string json = JsonConvert.SerializeObject(employeeDetails);
        StartCoroutine(PostPersonalDetails(UserPath,json));
    }

    public void WriteProductList(List<Product> products)
    {
        // Builds one object keyed by each ProductNumber; two products with the same number make
        // ToDictionary throw before any request is sent.
        string json = JsonConvert.SerializeObject(products.ToDictionary(p => p.ProductNumber));
        StartCoroutine(WriteWholeList(UserId +"/SoftwareDetails/Products.json", json));
    }

    public void ReadProductData(string Productpath)
    {
        StartCoroutine(ReadFromFirebase(Productpath));
    }

    public void DeleteData(string path)
    {
        StartCoroutine(DeleteDataFromFirebase(path));
    }

    public void WriteBillData(string Billnumber,BillData data,BillingManager billManager,string BillType)
    {
        string json = JsonConvert.SerializeObject(data);

        // The counter path is built from data.BillType, while the write path below uses the
        // BillType argument.
        string databasePath = $"{instance.UserId}/SoftwareDetails/BillingData/Sales/{data.BillType}";
        StartCoroutine(PostBillData(UserId +"/SoftwareDetails/BillingData/Sales/"+BillType+"/"+Billnumber+".json", json,billManager, data,databasePath));
    }

    public void WriteBillDataPurchase(string Billnumber, BillData data, BillingManager billManager)
    {
        string json = JsonConvert.SerializeObject(data);
        
        // Both the counter path and the write path here use data.BillType, so purchase bills are
        // grouped by the bill's own type.
        string databasePath = $"{instance.UserId}/SoftwareDetails/BillingData/Purchase/{data.BillType}";
        StartCoroutine(PostBillData(UserId +"/SoftwareDetails/BillingData/Purchase/"+data.BillType
                                                        +"/"+Billnumber+".json", json,billManager,data,databasePath));
    }

    private IEnumerator DeleteDataFromFirebase(string nodeName)
    {
        // Adds ".json" itself, so nodeName is passed without it.
        string url = databaseUrl + nodeName + ".json";

        UnityWebRequest request = UnityWebRequest.Delete(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully deleted.");
        }
        else
        {
            Debug.LogError("Error deleting data: " + request.error);
        }
    }

    /// <summary>
    /// Sends the product with PUT and then updates AddProduct and InventoryManager on the main
    /// thread once the response arrives.
    /// </summary>
    IEnumerator PostToFirebase(string path, string jsonData,Product product)
    {
        string url = databaseUrl + path;

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsonData))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                // On failure the loading circle is hidden and the button re-enabled so the user
                // can retry; no local list changes.
                AddProduct.instance.loadingCircle.SetActive(false);
                AddProduct.instance.AddProductButton.interactable = true;
                ErrorHandler.LogError("Failed to write data to firebase");
            }
            else
            {
                // The product enters the AddProduct list and the inventory only after the server
                // has stored it.
                AddProduct.instance.products.Add(product);
                AddProduct.instance.loadingCircle.SetActive(false);
                AddProduct.instance.AddProductButton.interactable = true;
                ErrorHandler.Log("Product Added successfully");
                InventoryManager.instance.AddSingleProduct(product);
                // The onProductAdded callback fires once for this product and is then cleared, so
                // a later add does not reuse it; the add page closes only in this case.
                if(AddProduct.instance.onProductAdded !=null)
                {
                    AddProduct.instance.onProductAdded(product, "0");
                    AddProduct.instance.onProductAdded = null;
                    AddProduct.instance.AddProductpage.SetActive(false);
                }
            }
        }
    }

    IEnumerator PostPersonalDetails(string path, string jsondata)
    {
        string url = databaseUrl + path;

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
            }
        }
    }
    /// <summary>
    /// Loads the whole product catalogue, normalises it, and pushes it into AddProduct; the
    /// response may be a JSON object or a JSON array, so both shapes are tried.
    /// </summary>
    IEnumerator ReadFromFirebase(string path)
    {
        string url = databaseUrl + path;

        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            try
            {
                // Object form: keys become dictionary keys; a JSON null gives an empty map. If the
                // text is an array this throws, the error is logged, and products keeps its
                // earlier contents.
                products = JsonConvert.DeserializeObject<Dictionary<string, Product>>(responseText) ?? new Dictionary<string, Product>();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }
            try
            {
                // Array form: for an object this throws and is logged. For an array such as [null,
                // A, B] the entries get keys "0", "1" and "2" from their positions before being
                // merged into products.
                List<Product> productsList = JsonConvert.DeserializeObject<List<Product>>(responseText);

                if (productsList != null && productsList.Count > 0)
                {
                    Dictionary<string, Product> additionalProducts = productsList
                        .Select((value, index) => new { index, value })
                        .ToDictionary(x => x.index.ToString(), x => x.value);

                    products.AddRange(additionalProducts);
                }
            }

            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
            }

            if (products != null)
            {
                // The list is copied before null entries are filtered, so it can still hold nulls
                // from array gaps; the backward loop below removes them.
                addproducts.products = products.Values.ToList();
                products = products.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value);

                // Walks from the end so RemoveAt does not shift entries not yet checked; for
                // [null, A, B] it removes index 0 and leaves [A, B].
                for (int i = addproducts.products.Count - 1; i >= 0; i--)
                {
                    
                    if (addproducts.products[i] == null)
                    {
                        addproducts.products.RemoveAt(i);
                    }
                }
                // Saves AddProduct.instance.products locally, not the addproducts list built
                // above.
                SaveLoadSystem.SaveProductData(AddProduct.instance.products);
                foreach (Product product in products.Values)
                {
                    // A purchaseGST of -1 is replaced by the sale gst and cess, so the purchase
                    // rates fall back to the sale rates.
                    if (product.purchaseGST == -1)
                    {
                        product.purchaseGST = product.gst;
                        product.purchaseCess = product.cess;
                    }
            
            
                    // igst is overwritten with gst on every load, whatever the server held.
                    product.igst = product.gst;

                    // An MRP of -1 falls back to RetailSellPrice.
                    if (product.MRP == -1)
                    {
                        product.MRP = product.RetailSellPrice;
                    }
                }

            }

            if (addproducts.products.Count > 0)
            {
                addproducts.i = products.Count;

                foreach (Product product in products.Values)
                {
                    if (product.productionData != null && product.productionData.Count > 0)
                    {
                        foreach (var data in product.productionData)
                        {
                            if (data.Value.usage != null && data.Value.usage.Count > 0)
                            {
                                
                                // The usage map is copied first because a dictionary cannot be
                                // changed while it is being enumerated.
                                var tempUsage = new Dictionary<string, string>();

                                tempUsage.AddRange(data.Value.usage);
                                
                                // After clearing, only keys containing "item" are put back, with
                                // their first four characters cut, so "item3" becomes "3" and any
                                // other key is dropped.
                                data.Value.usage.Clear();
                                
                                foreach (var kvp in tempUsage)
                                {
                                    if (kvp.Key.Contains("item"))
                                    {
                                        string newKey = kvp.Key.Remove(0,4);
                                        data.Value.usage.Add(newKey,kvp.Value);
                                    }
                                }
                            }
                        }
                    }
                }

                // Ends one past the list size, so five loaded products give i = 6.
                addproducts.i = addproducts.products.Count + 1;
            }
            
            addproducts.GetStockDetails();
            // The dictionary is emptied once the data is in addproducts; Read is raised last so
            // waiters see the finished list.
            products.Clear();
            Read = true;
            
            
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }
    
    /// <summary>
    /// GETs path, appended to databaseUrl unchanged, and parses the response as a string-to-string
    /// map.
    /// </summary>
    public IEnumerator ReadProductUsage(string path, string prody)
    {
        string url = databaseUrl + path;

        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string responseText = request.downloadHandler.text;
            Dictionary<string,string> tempData = new Dictionary<string, string>();
            tempData = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseText);
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }
    
    /// <summary>
    /// Sends the product map with PATCH instead of PUT; on success the inventory is reloaded from
    /// the store.
    /// </summary>
    IEnumerator WriteWholeList(string path, string jsondata)
    {
        string url = databaseUrl + path;

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            // The request is built with Put and then switched to PATCH, and the upload handler is
            // replaced with the UTF-8 bytes of the same JSON.
            www.method = "PATCH";
            www.SetRequestHeader("Content-Type", "application/json");
        
            byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsondata); 
        
            www.uploadHandler = new UploadHandlerRaw(jsonBytes);

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                InventoryManager.instance.LoadProducts();
            }
        }
    }

    /// <summary>
    /// Two-step bill save: a POST to the counter service returns the next invoice number for
    /// databasePath, then the bill is PUT at path. The invoice number is written into data before
    /// the bill is stored.
    /// </summary>
    public IEnumerator PostBillData(string path, string jsondata,BillingManager billManager,BillData data,string databasePath)
    {
        string getProductCountUrl = "https://element-counter.example";

// For a JSON payload
        var payload = new { path = databasePath };
        string jsonPayload = JsonConvert.SerializeObject(payload);
        Debug.Log(jsonPayload);
        UnityWebRequest request = new UnityWebRequest(getProductCountUrl, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonPayload);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Response: " + request.downloadHandler.text);
            
            // The response is parsed as countResponse; its count becomes data.invoiceNumber and
            // the bill JSON is rebuilt, so the caller's jsondata is replaced.
            var billNumber = JsonConvert.DeserializeObject<BillingManager_CountResponse>(request.downloadHandler.text);

            var number = billNumber.count;
            
            data.invoiceNumber = number;

            jsondata = JsonConvert.SerializeObject(data);
            
                        
        }
        else
        {
            // If the counter request fails, this waits one frame and goes on to store the bill
            // with the JSON the caller passed in.
            yield return null;
        }
        

        
        string url = databaseUrl + path;

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
                // Only this exact error text sends the bill to local storage through
                // SaveLoadSystem; any other failure just re-enables the button and reports.
                if (www.error == "Cannot resolve destination host")
                {
                    SaveLoadSystem.SaveBillData(billManager.billSaveData);
                }
                
                if (billManager != null)
                {
                    billManager.saveBillButton.interactable = true;
                    ErrorHandler.LogError("Failed To save bill");
                }
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                if (billManager != null)
                {
                    billManager.saveBillButton.interactable = true;
                    ErrorHandler.Log("Saved Bill succesfully");
                    
                    // On success the stored bill is shown in OldInvoicePage, the editor is
                    // discarded, and the manager is marked as showing an old bill, in that order.
                    OldInvoicePage.instance.OpenBill(data);
                    billManager.DiscardBill();
                    billManager.oldBill = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Records a bill id under DatewiseBills/&lt;date&gt;/&lt;billId&gt;; the value is the bill
    /// type as a JSON string, so "Sales" is sent as "\"Sales\"".
    /// </summary>
    public IEnumerator postDateWiseBillIds(string billId,string date,BillingManager billManager,string billType)
    {
        string path = UserId+"/SoftwareDetails/DatewiseBills/"+date+"/"+billId;
        string url = databaseUrl + path + ".json";
        string jsondata = "\""+billType+"\"";

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
                
                if (www.error == "Cannot resolve destination host")
                {
                    // The local fallback keeps only the date and bill id, not the bill type.
                    SaveLoadSystem.SaveDateWiseBills(new BillingManager_Datewise(){billdate = date, billid = billId});
                }
                
                if (billManager != null)
                {
                    ErrorHandler.LogError("Failed to save bill");
                }
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                Debug.Log(jsondata);
            }
        }
    }
    
    /// <summary>
    /// Same request as postDateWiseBillIds; the only difference is the success message shown when
    /// billManager is given.
    /// </summary>
    public IEnumerator postDateWiseBillIdsPurchase(string billId,string date,BillingManager billManager,string BillType)
    {
        string path = UserId+"/SoftwareDetails/DatewiseBills/"+date+"/"+billId;
        string url = databaseUrl + path +".json";
        string jsondata = "\""+BillType+"\"";

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
                
                if (www.error == "Cannot resolve destination host")
                {
                    SaveLoadSystem.SaveDateWiseBills(new BillingManager_Datewise(){billdate = date, billid = billId});
                }
                
                if (billManager != null)
                {
                    ErrorHandler.LogError("Failed to save bill");
                }
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                if (billManager != null)
                {
                    ErrorHandler.Log("Bill Saved succesfully");
                }
                Debug.Log(jsondata);
            }
        }
    }
    
    /// <summary>
    /// Stores the bill type as a JSON string at path. On a host-resolution failure, the bill id and
    /// phone number are saved locally so the link can be restored.
    /// </summary>
    public IEnumerator PostCostumerBillDetails(string path,string billid,string phonenumber,string billType)
    {
        string url = databaseUrl + path;
        string jsondata = "\""+billType+"\"";

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
                
                if (www.error == "Cannot resolve destination host")
                {
                    SaveLoadSystem.SaveCustomerBills( new BillingManager_CustomerBill(){billid = billid,phonenumber = phonenumber});
                }

                Debug.Log(jsondata);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
            }
        }
    }
    
    /// <summary>
    /// PUTs the caller's JSON at path unchanged; on failure only logs, with no local fallback.
    /// </summary>
    public IEnumerator PostCustomerPersonalDetails(string path, string jsondata)
    {
        string url = databaseUrl + path;

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
                Debug.Log(jsondata);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
            }
        }
    }

    #region Read Operations
    
    /// <summary>
    /// Reads the user's personal details and copies name, GSTIN, PAN, address and ledger amount
    /// into this object's fields.
    /// </summary>
    public IEnumerator ReadPersonalDetails(string path)
    {
        PersonalDataRead = false;
        string url = databaseUrl + path;

        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string responseText = request.downloadHandler.text;
            Debug.Log("Raw JSON: " + responseText);
            CustomerPersonalDetails personalDetails = new CustomerPersonalDetails();
            personalDetails =
                JsonConvert.DeserializeObject<CustomerPersonalDetails>(responseText);
            Name = personalDetails.Name;
            gstin = personalDetails.Gstin;
            panno = personalDetails.Pannumber;
            CustomerAddress = personalDetails.address;
            LedgerAmount = personalDetails.LedgerAmount;
            PersonalDataRead = true;


        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }
    
    /// <summary>
    /// Both overloads read the whole CustomerData node; the second also opens the bill view for one
    /// phone number.
    /// </summary>
    public void ReadCustomerData()
    {
        StartCoroutine(ReadCustomerBills(UserId + "/SoftwareDetails/CustomerData.json"));
    }
    public void ReadCustomerData(string mobileNumber)
    {
        StartCoroutine(ReadCustomerBills(UserId + "/SoftwareDetails/CustomerData.json",mobileNumber));
    }

    /// <summary>
    /// Rebuilds the customer search list from the whole CustomerData node, one row per entry.
    /// </summary>
    public IEnumerator ReadCustomerBills(string path)
    {
        string url = databaseUrl + path;

        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string responseText = request.downloadHandler.text;
            Dictionary<string, PhoneNumberData> data = JsonConvert.DeserializeObject<Dictionary<string, PhoneNumberData>>(responseText) ?? new Dictionary<string, PhoneNumberData>();

            // Destroy takes effect at the end of the frame, so childCount stays the same while
            // this loop runs and every old row is removed.
            for (int i = 0; i < SearchChild.childCount; i++)
            {
                Destroy(SearchChild.GetChild(i).gameObject);
            }

            foreach (var entry in data)
            {
                PhoneNumberData phoneData = entry.Value;

                SearchCustomerId searchCustomer = Instantiate(SerachCustomerDetails, Vector3.zero, Quaternion.identity).GetComponent<SearchCustomerId>();
                
                
                
                // worldPositionStays false makes the row take its layout from the parent instead
                // of keeping its spawn position.
                searchCustomer.transform.SetParent(SearchChild.transform, false);
                
                // Payment fields are passed on only when CustomerPaymentIn is assigned; otherwise
                // the row keeps its own references.
                if (CustomerPaymentIn != null)
                {
                    searchCustomer.CustomerPaymentIn = CustomerPaymentIn;
                    searchCustomer.CustomerPaymentOut = CustomerPaymentOut;
                }

                searchCustomer.CustomerName.text = phoneData.PersonalDetails.Name;
                searchCustomer.MobileNumber.text = phoneData.PersonalDetails.phoneNumber;
                searchCustomer.customerPersonalDetails = phoneData;
                
                
                if (phoneData.Bills != null)
                {
                    // The row gets the bill map's values as an array plus the full key-value map.
                    searchCustomer.Billids = phoneData.Bills.Values.ToArray(); 
                    searchCustomer.billIdsDictionary.AddRange(phoneData.Bills);
                }
                
                searchCustomer.Customerdetailholder = CustomerDetailsHolder;
                // The page object is taken three levels above SearchChild, so this depends on that
                // exact hierarchy.
                searchCustomer.CustomerManagerPage = SearchChild.parent.parent.parent.gameObject;
                
                if (phoneData.DueBills != null && phoneData.DueBills.Count>0)
                {
                    searchCustomer.DueBills.AddRange(phoneData.DueBills);
                }


                // Yields once per customer, so rows appear over several frames; OpenCustomerPage
                // is set only after the last one.
                yield return new WaitForEndOfFrame();
          
            }

            OpenCustomerPage = true;
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }
    
    /// <summary>
    /// Same rebuild as the one-argument overload, plus opening the bill view of the row whose phone
    /// number matches mobileNumber.
    /// </summary>
    public IEnumerator ReadCustomerBills(string path, string mobileNumber)
    {
        string url = databaseUrl + path;

        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string jsonResponse = request.downloadHandler.text;
            Dictionary<string,PhoneNumberData> data = JsonConvert.DeserializeObject<Dictionary<string,PhoneNumberData>>(jsonResponse) ?? new Dictionary<string,PhoneNumberData>();

            for (int i = 0; i < SearchChild.childCount; i++)
            {
                Destroy(SearchChild.GetChild(i).gameObject);
            }

            foreach (var entry in data)
            {
                PhoneNumberData phoneData = entry.Value;
                var searchCustomer = Instantiate(SerachCustomerDetails, Vector3.zero, Quaternion.identity)
                    .GetComponent<SearchCustomerId>();
                searchCustomer.transform.SetParent(SearchChild.transform, false);
                
                if (CustomerPaymentIn != null)
                {
                    searchCustomer.CustomerPaymentIn = CustomerPaymentIn;
                    searchCustomer.CustomerPaymentOut = CustomerPaymentOut;
                }

                searchCustomer.CustomerName.text = phoneData.PersonalDetails.Name;
                searchCustomer.MobileNumber.text = phoneData.PersonalDetails.phoneNumber;
                searchCustomer.customerPersonalDetails = phoneData;

                if (phoneData.Bills != null)
                {
                    searchCustomer.Billids = phoneData.Bills.Values.ToArray();
                    searchCustomer.billIdsDictionary.AddRange(phoneData.Bills);
                }

                searchCustomer.Customerdetailholder = CustomerDetailsHolder;
                searchCustomer.CustomerManagerPage = SearchChild.parent.parent.parent.gameObject;

                if (phoneData.DueBills != null && phoneData.DueBills.Count > 0)
                {
                    searchCustomer.DueBills.AddRange(phoneData.DueBills);
                }

                // Exact, case-sensitive string match; if several entries share the number,
                // OpenBill runs on each.
                if (phoneData.PersonalDetails.phoneNumber == mobileNumber)
                {
                    searchCustomer.OpenBill();
                }

                yield return new WaitForEndOfFrame();
            }

            OpenCustomerPage = true;

            Debug.Log("Raw JSON: " + jsonResponse);
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }

    #endregion
    
    /// <summary>
    /// Filters existing rows without a new request: the mobile number must contain the text as
    /// typed, while the name match ignores case, so "ra" shows a customer named "Ravi".
    /// </summary>
    public void SearchCustomerBillsFunction()
    {
        if (CustomerSearchText != "")
        {
            for (int i = 0; i < SearchChild.childCount; i++)
            {
                SearchCustomerId searchcustomer = SearchChild.GetChild(i).GetComponent<SearchCustomerId>();

                // Rows with a null name or number text keep whatever visibility they already had.
                if (searchcustomer.MobileNumber.text != null && searchcustomer.CustomerName.text != null)
                {
                    if (searchcustomer.MobileNumber.text.Contains(CustomerSearchText) ||
                        searchcustomer.CustomerName.text.Contains(CustomerSearchText, StringComparison.OrdinalIgnoreCase))
                    {
                        SearchChild.GetChild(i).gameObject.SetActive(true);
                    }
                    else
                    {
                        SearchChild.GetChild(i).gameObject.SetActive(false);
                    }
                }

            }

        }

        // An empty filter makes every row visible again, undoing earlier filtering.
        if (CustomerSearchText == "")
        {
            for (int i = 0; i < SearchChild.childCount; i++)
            {
                SearchChild.GetChild(i).gameObject.SetActive(true);     
            }
            
        }
    }
    
    public void WriteDueBills(string path, string value)
    {
        StartCoroutine(UpdateDueBills(path,value));
    }
    
    
    /// <summary>
    /// Stores value as a JSON string at path; only connection and protocol errors are logged as
    /// failures.
    /// </summary>
    public IEnumerator UpdateDueBills(string path, string value)
    {
        string url = databaseUrl + path;
        string jsondata = "\""+value+"\"";
        UnityWebRequest request = UnityWebRequest.Put(url, jsondata);
        request.SetRequestHeader("Content-Type", "application/json");

        // Send the request
        yield return request.SendWebRequest();

        // Check for errors
        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(request.error);
        }
        else
        {
            Debug.Log("Data stored successfully: " + request.downloadHandler.text);
        }
    }
    
    /// <summary>
    /// Reads a string-to-string map from path and merges it into DueBills, so repeated reads add to
    /// the same map.
    /// </summary>
    public IEnumerator ReadDueBills(string path)
    {
        string url = databaseUrl + path;
        UnityWebRequest request = UnityWebRequest.Get(url);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError ||
            request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("Error retrieving data: " + request.error);
        }
        else
        {
            string jsonData = request.downloadHandler.text;
            Debug.Log("Data retrieved: " + jsonData);
            var temp = JsonConvert.DeserializeObject<Dictionary<string,string>>(jsonData);
            DueBills.AddRange(temp);
        }
    }
    
    /// <summary>
    /// Shape of one customer node in CustomerData: bill map, due-bill map and personal details,
    /// read by Newtonsoft in the customer read coroutines.
    /// </summary>
    [Serializable]
    public class PhoneNumberData
    {
        public Dictionary<string, string> Bills;
        public Dictionary<string, string> DueBills;

        public CustomerPersonalDetails PersonalDetails;
    }
}
