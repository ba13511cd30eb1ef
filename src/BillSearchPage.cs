using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class BillSearchPage : MonoBehaviour
{
    [Header("External Ref")]
    public bool loadingBills = false;

    [Header("Inputs")]
    public string dateToSearch;

    public TMP_Dropdown yearSelect, monthSelect, daySelect;

    public TMP_InputField searchBar;

    public GameObject BillSearchElement;

    public string[] billIds;

    public List<BillData> loadedBills;

    public RectTransform billElementsHolder;

    string databaseUrl = "https://YOUR_PROJECT_ID-default-rtdb.firebaseio.com/";

    public Button searchButton;

    private void Start()
    {
        List<string> years = new();
        List<string> days = new();
        int startingYear = 2023;

        while (startingYear <= DateTime.Now.Year)
        {
            years.Add(startingYear.ToString());
            startingYear++;
        }

        for (int i = 1; i <= 31; i++)
        {
            days.Add(i.ToString());
        }

        yearSelect.AddOptions(years);

        daySelect.AddOptions(days);
    }

    private void OnEnable()
    {
        Debug.Log("loading bills");

        string day = DateTime.Now.Day.ToString();

        string month = DateTime.Now.Month.ToString();

        string year = DateTime.Now.Year.ToString();
    }

    private void Update()
    {
        dateToSearch = (daySelect.value + 1).ToString() + (monthSelect.value + 1).ToString() + yearSelect.captionText.text;
    }

    public void ClosePage()
    {
        billIds = null;

        // Clear list of loaded bills

        loadedBills.Clear();

        for (int i = 0; i < billElementsHolder.childCount; i++)
        {
            Destroy(billElementsHolder.GetChild(i).gameObject);
        }

        gameObject.SetActive(false);

        searchButton.interactable = true;
    }

    public void loadBillsOnDate()
    {
        searchButton.interactable = false;

        for (int i = 0; i < billElementsHolder.childCount; i++)
        {
            Destroy(billElementsHolder.GetChild(i).gameObject);
        }

        StartCoroutine(ReadDatewiseBillsFromFirebase(DatabaseManager.instance.UserId + "/SoftwareDetails/DatewiseBills/" + dateToSearch + ".json"));
    }

    public void SearchBills()
    {
        for (int i = 0; i < billElementsHolder.childCount; i++)
        {
            if (billElementsHolder.GetChild(i).GetComponent<SearchBillElement>().billNumber.Contains(searchBar.text, StringComparison.OrdinalIgnoreCase))
            {
                billElementsHolder.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                billElementsHolder.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    public IEnumerator LoadAllBillsAsync()
    {
        loadingBills = true;

        billIds = null;

        // Clear list of loaded bills

        loadedBills.Clear();

        yield return new WaitUntil(() => billIds != null);
    }

    private IEnumerator LoadBillData(string billId)
    {
        // Construct the JSON file path for the specific bill
        string jsonFilePath = DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + billId + ".json";

        // Construct the full Firebase database URL for the specific bill
        string databaseFileUrl = databaseUrl + jsonFilePath;

        Debug.Log(databaseFileUrl);

        // Create a UnityWebRequest for the specific bill
        UnityWebRequest request = UnityWebRequest.Get(databaseFileUrl);

        // Send the request and wait for the response
        yield return request.SendWebRequest();

        // Check for errors
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("loading bill");

            // Get the JSON data as a string
            string jsonData = request.downloadHandler.text;

            Debug.Log(jsonData);

            // Deserialize the JSON data

            BillData loadedBill = JsonConvert.DeserializeObject<BillData>(jsonData);

            // Add it to the list of loaded bills

            loadedBills.Add(loadedBill);
        }
    }

    private IEnumerator ReadDatewiseBillsFromFirebase(string path)
    {
        // Construct the full Firebase database URL for the specified path
        string databaseFileUrl = databaseUrl + path;

        // Create a UnityWebRequest to get the datewise data from Firebase
        UnityWebRequest request = UnityWebRequest.Get(databaseFileUrl);

        Debug.LogError(databaseFileUrl);

        // Send the request and wait for the response
        yield return request.SendWebRequest();

        // Check for errors
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");

            // Get the raw JSON data as a string
            string jsonData = request.downloadHandler.text;



            if (jsonData != null || jsonData == string.Empty)
            {
                // Log the raw JSON data with clear indication
                Debug.Log("Raw JSON: " + jsonData);

                // Deserialize the JSON data into a Dictionary<string, string>
                Dictionary<string, string> billNumberHolder = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);

                if (billNumberHolder == null || billNumberHolder.Count == 0)
                {
                    searchButton.interactable = true;
                }
                else
                {
                    // The day's index maps bill id -> bill type: the sales invoices of the day
                    billIds = billNumberHolder.Where(pair => pair.Value == "SalesInvoice").Select(pair => pair.Key).ToArray();

                    for (int i = 0; i < billIds.Length; i++)
                    {
                        GameObject temp = Instantiate(BillSearchElement);
                        temp.transform.SetParent(billElementsHolder, false);
                        temp.GetComponent<SearchBillElement>().billNumber = billIds[i];
                        temp.GetComponent<SearchBillElement>().billType = "SalesInvoice";
                        temp.GetComponent<SearchBillElement>().BillNumberShow.text = billIds[i];
                    }

                    searchButton.interactable = true;

                    loadingBills = false;

                    Debug.Log("Raw JSON: " + jsonData);
                }
            }
            else
            {
                loadingBills = false;

                searchButton.interactable = true;
            }
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);

            loadingBills = false;

            searchButton.interactable = true;
        }
    }

    public void Today()
    {
        daySelect.value = DateTime.Now.Day - 1;
        monthSelect.value = DateTime.Now.Month - 1;

        for (int i = 0; i < yearSelect.options.Count; i++)
        {
            if (yearSelect.options[i].text == DateTime.Now.Year.ToString())
            {
                yearSelect.value = i;
            }
        }
    }
}
