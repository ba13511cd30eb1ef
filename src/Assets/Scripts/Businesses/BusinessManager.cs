/*
 * Holds a user's business names and builds their UI. GetBusinesses instantiates one
 * BusinessesButton per name, followed by a single add-business button. AddBusinessButton checks
 * the input fields and starts a coroutine that PUTs the details as JSON. On success the coroutine
 * replaces the trailing add button so it stays last, adds the new business button, records the
 * name in Businesses and hides the add panel. Both paths share Businesses and go1.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class BusinessManager : MonoBehaviour
{
    public static BusinessManager instance;
    public string userid;
    [Header("New Business Fields")]
    public TMP_InputField BusinessName;
    public TMP_InputField GstinNumber;
    public TMP_InputField Address;
    public GameObject BusinessPrefab;
    public GameObject AddBusinessButtonPrefab;
    public GameObject AddBusinessPanel;
    public GameObject ShowBusinessPanel;
    public Transform BusinessParent;
    public List<string> Businesses = new List<string>();
    public List<string> BusinessNames;
    /// <summary>
    /// The add-business button currently at the end of BusinessParent; it is destroyed and
    /// recreated whenever a business is added, so it always follows the business buttons.
    /// </summary>
    public GameObject go1;
    private void Start()
    {
        // The first instance to run Start becomes the shared instance; a later duplicate removes
        // only this component, not its GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != null && instance != this)
        {
            Destroy(this);
        }
    }
    public void GetBusinesses()
    {
        foreach (string Business in Businesses)
        {
            GameObject go = Instantiate(BusinessPrefab, Vector3.zero, Quaternion.identity);
            go.transform.SetParent(BusinessParent, false);
            go.GetComponent<BusinessesButton>().userid = userid;
            go.GetComponent<BusinessesButton>().BusinessName = Business;
        }
        go1 = Instantiate(AddBusinessButtonPrefab, Vector3.zero, Quaternion.identity);
        go1.transform.SetParent(BusinessParent, false);
        go1.GetComponent<AddBusinessButton>().BusinessPage = AddBusinessPanel;
    }
    public void AddBusinessButton()
    {
        // Empty names and names already in Businesses are rejected silently, and no request is
        // sent.
        if (BusinessName.text == string.Empty)
        {
            return;
        }
        foreach (string business in Businesses)
        {
            if (business == BusinessName.text)
            {
                return;
            }
        }
        BusinessDetails businessDetails = new BusinessDetails();
        businessDetails.BusinessName = BusinessName.text;
        businessDetails.GSTIN = GstinNumber.text;
        businessDetails.BillingAddress = Address.text;

        StartCoroutine(SaveBusinessDetilsDataAsync(businessDetails));
    }
    public IEnumerator SaveBusinessDetilsDataAsync(BusinessDetails data)
    {
        string json = JsonConvert.SerializeObject(data);
        // The path is userid, business name, then Settings/BusinessDetails.json; for example,
        // userid u1 and name Shop append u1/Shop/Settings/BusinessDetails.json to databaseUrl.
        string url = DatabaseManager.instance.databaseUrl + userid + "/" + data.BusinessName + "/Settings/BusinessDetails.json";
        using (UnityWebRequest request = UnityWebRequest.Put(url, json))
        {
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Destroy(go1);
                ErrorHandler.Log("Business details Saved Succesfully");
                GameObject go = Instantiate(BusinessPrefab, Vector3.zero, Quaternion.identity);
                go.transform.SetParent(BusinessParent, false);
                go.GetComponent<BusinessesButton>().userid = userid;
                go.GetComponent<BusinessesButton>().BusinessName = BusinessName.text;
                go1 = Instantiate(AddBusinessButtonPrefab, Vector3.zero, Quaternion.identity);
                go1.transform.SetParent(BusinessParent, false);
                go1.GetComponent<AddBusinessButton>().BusinessPage = AddBusinessPanel;
                Businesses.Add(BusinessName.text);
                AddBusinessPanel.SetActive(false);
            }
            else
            {
                // On failure, neither Businesses nor the buttons change, and the add panel stays
                // open.
                ErrorHandler.LogError("Failed to save business details:" + request.error);
            }
        }
    }
}
