/*
 * Loads the signed-in user's godowns from a remote JSON database, shows one UI element per godown,
 * and lets the user add new ones from a form. Start fills the state dropdown once SettingsPage has
 * its place-of-supply list, then LoadGodownsAsync fetches the Godowns map and adds a "Default"
 * godown built from business settings when none has that id. SaveGodown builds a record from the
 * form and SaveGodownAsync writes it under its own id. After a load and after each successful
 * save, the Godowns dictionary, the UI list and the OnGodownsLoaded listeners are updated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static ApplicationManager;

public class GodownManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Start; a later instance destroys only its own component,
    /// not its GameObject.
    /// </summary>
    public static GodownManager instance;
    public bool enableGodowns;
    public GameObject NoGodownsPrompt;
    public TMP_InputField GodownNameInput;
    public TMP_InputField PhoneNumberInput;
    public TMP_InputField AddressInput;
    public TMP_InputField PincodeInput;
    public TMP_InputField CityInput;
    public TMP_Dropdown StateSelectDropdown;
    public Button saveButton;
    public GameObject GodownCreatingPanel;
    [Header("Front End")]
    public GameObject godownElement;
    public RectTransform GodownsHolder;

    public IEnumerator Start()
    {
        // Singleton property of GodownManager
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }

        //clear placeofsupply dropdown options
        StateSelectDropdown.ClearOptions();

        // The dropdown was cleared first, so option i matches placeOfSupplyData[i], and SaveGodown
        // reads the chosen option's text.
        yield return new WaitUntil(() => SettingsPage.instance != null && SettingsPage.instance.placeOfSupplyData != null);
        // Add place of Supply data to the dropdown options
        for (int i = 0; i < SettingsPage.instance.placeOfSupplyData.Length; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = SettingsPage.instance.placeOfSupplyData[i].StateName;
            StateSelectDropdown.options.Add(option);

        }
        // Options added in code do not update the caption by themselves, so the first state is
        // only shown after this refresh.
        StateSelectDropdown.RefreshShownValue();
        LoadGodowns();

    }
    public void LoadGodowns()
    {
        StartCoroutine(LoadGodownsAsync());
    }
    public IEnumerator LoadGodownsAsync()
    {
        // UserId forms part of the path, so the request waits for it; with a UserId of "abc" the
        // path ends "abc/SoftwareDetails/Godowns.json".
        yield return new WaitUntil(() => DatabaseManager.instance != null && DatabaseManager.instance.UserId != string.Empty);
        yield return new WaitUntil(() => SettingsPage.instance.SettingsLoaded);
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails" + "/Godowns.json";
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                if (request.result == UnityWebRequest.Result.Success)
                {
                    // The body is a JSON object keyed by godown id. An empty node returns the text
                    // "null", which deserializes to null and is replaced by an empty dictionary.
                    Godowns = JsonConvert.DeserializeObject<Dictionary<string, GodownData>>(request.downloadHandler.text) ?? new Dictionary<string, GodownData>();
                    if (Godowns.Count > 0)
                    {
                        NoGodownsPrompt.SetActive(false);
                    }
                    bool hasDefault = false;
                    foreach (var item in Godowns)
                    {
                        // The default is recognised by its GodownId field, not by its dictionary
                        // key.
                        if (item.Value.GodownId == "Default")
                        {
                            hasDefault = true;
                        }
                        var godownObj = Instantiate(godownElement, GodownsHolder);
                        godownObj.GetComponent<GodownElement>().godownData = item.Value;
                    }

                    // This default is added only to the local dictionary and UI, from business and
                    // invoice settings; no request stores it.
                    if (!hasDefault)
                    {
                        GodownData godownData = new GodownData();
                        godownData.GodownId = "Default";
                        godownData.GodownName = "Default Godown";
                        godownData.GodownAddress = SettingsPage.instance.businessDetails.BillingAddress;
                        godownData.GodownCity = SettingsPage.instance.businessDetails.City;
                        godownData.GodownState = SettingsPage.instance.invoiceSettings.placeOfSupply;
                        godownData.GodownPincode = SettingsPage.instance.businessDetails.pinCode;
                        godownData.PhoneNumber = SettingsPage.instance.businessDetails.phoneNumber;
                        Godowns.Add("Default", godownData);
                        var godownObj = Instantiate(godownElement, GodownsHolder);
                        godownObj.GetComponent<GodownElement>().godownData = godownData;
                    }
                    // Listeners receive this same dictionary instance, not a copy.
                    OnGodownsLoaded?.Invoke(Godowns);
                }
                else
                {
                    NoGodownsPrompt.SetActive(true);
                }
            }
            else
            {
                ErrorHandler.LogError("Failed to fetch godowns, Please check internet connection");
            }
        }
    }
    /// <summary>
    /// Keeps the save button locked while a request runs; OnDisable clears it because a coroutine
    /// stopped by deactivation never reaches its own reset.
    /// </summary>
    private bool isSaving;
    private void OnDisable()
    {
        isSaving = false;
    }
    private void Update()
    {
        // Checked every frame: all five text fields must be non-empty. The state dropdown is not
        // checked because it always has a selected option.
        saveButton.interactable = !isSaving &&
            GodownNameInput.text.Length > 0 &&
            PhoneNumberInput.text.Length > 0 &&
            AddressInput.text.Length > 0 &&
            PincodeInput.text.Length > 0 &&
            CityInput.text.Length > 0;
    }

    /// <summary>
    /// Static so subscribers need no reference to the manager; it is raised after a load and after
    /// each successful save, always with the full dictionary.
    /// </summary>
    public static Action<Dictionary<string, GodownData>> OnGodownsLoaded;
    public Dictionary<string, GodownData> Godowns = new Dictionary<string, GodownData>();
    public void SaveGodown()
    {
        GodownData godownData = new GodownData();
        godownData.GodownName = GodownNameInput.text;
        godownData.GodownAddress = AddressInput.text;
        godownData.GodownCity = CityInput.text;
        // Stores the state name, not the index, so the saved value holds even if the option order
        // changes.
        godownData.GodownState = StateSelectDropdown.options[StateSelectDropdown.value].text;
        godownData.GodownPincode = PincodeInput.text;
        godownData.PhoneNumber = PhoneNumberInput.text;
        // The timestamp-based id is the record's database key and its key in Godowns.
        godownData.GodownId = ApplicationManager.instance.GetCurrentTimeStamp() + "_Godown";
        StartCoroutine(SaveGodownAsync(godownData));
    }
    public IEnumerator SaveGodownAsync(GodownData data)
    {
        isSaving = true;
        saveButton.interactable = false;
        // A PUT to the record's own path writes only that entry of the Godowns map and leaves the
        // other godowns unchanged.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails" + "/Godowns/" + data.GodownId + ".json";
        using (UnityWebRequest request = UnityWebRequest.Put(url, JsonConvert.SerializeObject(data)))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Godown created successfully");
                // ClearData also hides the creation panel, so the form closes only when the save
                // succeeds.
                ClearData();
                Godowns.Add(data.GodownId, data);
                var godownObj = Instantiate(godownElement, GodownsHolder);
                godownObj.GetComponent<GodownElement>().godownData = data;
                OnGodownsLoaded?.Invoke(Godowns);
            }
            else
            {
                ErrorHandler.LogError("Failed to create godown, Please check internet connection");
            }
        }
        // Reached after success and after failure, so the button unlocks either way.
        isSaving = false;
        saveButton.interactable = true;
    }
    public void ClearData()
    {
        GodownNameInput.text = "";
        PhoneNumberInput.text = "";
        AddressInput.text = "";
        PincodeInput.text = "";
        CityInput.text = "";
        StateSelectDropdown.value = 0;
        StateSelectDropdown.RefreshShownValue();
        GodownCreatingPanel.SetActive(false);
    }

}
/// <summary>
/// Serialized by Newtonsoft with each field name as a JSON key, in the same shape that
/// LoadGodownsAsync reads back.
/// </summary>
public class GodownData
{
    public string GodownName;
    public string GodownAddress;
    public string GodownCity;
    public string GodownState;
    public string GodownPincode;
    public string PhoneNumber;
    public string GodownId;
}
