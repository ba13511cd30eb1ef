/*
 * Shows one user's name and eight permission toggles, loaded from and saved back to a Firebase
 * realtime database path under the current account. FetchUsername and FetchPermission are
 * coroutines that GET JSON and deserialize it. FetchPermission stores the result in permissions,
 * sets the toggles from it, then subscribes OntoggleChange, so later clicks rewrite the in-memory
 * flags. Nothing is written back until SendPermission PUTs the whole permissions object to the
 * same path.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static CreateUser;

public class UserProfile : MonoBehaviour
{
    /// <summary>
    /// Key of this user under the account's Users node; it is part of every request path here.
    /// </summary>
    public string Userid;
    public TMP_Text Username;
    /// <summary>
    /// Each flag is held as the string "True" or "False", not a bool.
    /// </summary>
    public CreateUser.Permission permissions;
    public Toggle SalesToggle;
    public Toggle InventoryToggle;
    public Toggle AccountingToggle;
    public Toggle CustomerToggle;
    public Toggle EmployeeToggle;
    public Toggle UserToggle;
    public Toggle MessagingToggle;
    public Toggle SettingsToggle;

    public void SetPermissions()
    {
        // Only the exact text "True" turns a toggle on; null, "False" or "true" leave it off.
        // Setting isOn fires onValueChanged if listeners are attached, which is why
        // FetchPermission detaches them first.
        InventoryToggle.isOn = permissions.InventoryManagement == "True";

        EmployeeToggle.isOn = permissions.Employees == "True";
        CustomerToggle.isOn = permissions.ManageParty == "True";
        SalesToggle.isOn = permissions.Billing == "True";
        AccountingToggle.isOn = permissions.Accounting == "True";
        SettingsToggle.isOn = permissions.Settings == "True";
        UserToggle.isOn = permissions.User == "True";
        MessagingToggle.isOn = permissions.Messaging == "True";
    }

    public IEnumerator FetchUsername()
    {

        // The path is databaseUrl, then the account's UserId, then
        // Users/{Userid}/UserDetails.json; the .json suffix is how the Firebase REST API addresses
        // a node.
        string path = $"{DatabaseManager.instance.databaseUrl}{DatabaseManager.instance.UserId}/Users/{Userid}/UserDetails.json";

        UnityWebRequest request = UnityWebRequest.Get(path);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
                var Details = JsonConvert.DeserializeObject<UserDetails>(request.downloadHandler.text);
                // Only the username is taken from the returned details.
                Username.text = Details.username;
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }

    public IEnumerator FetchPermission()
    {

        string path = $"{DatabaseManager.instance.databaseUrl}{DatabaseManager.instance.UserId}/Users/{Userid}/Permissions.json";

        UnityWebRequest request = UnityWebRequest.Get(path);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
                var Details = JsonConvert.DeserializeObject<Permission>(request.downloadHandler.text);

            permissions = Details;
            // Listeners are removed before SetPermissions so that setting isOn does not call
            // OntoggleChange for each toggle, and so repeated fetches do not stack duplicate
            // subscriptions.
            foreach (Toggle toggle in new[] { AccountingToggle, SalesToggle, InventoryToggle, CustomerToggle, SettingsToggle, MessagingToggle, UserToggle, EmployeeToggle }) toggle.onValueChanged.RemoveListener(OntoggleChange);
            SetPermissions();
            // Subscribed only after the toggles match the fetched data, so from here on user
            // clicks edit the fetched permissions object.
            AccountingToggle.onValueChanged.AddListener(OntoggleChange);
            SalesToggle.onValueChanged.AddListener(OntoggleChange);
            InventoryToggle.onValueChanged.AddListener(OntoggleChange);
            CustomerToggle.onValueChanged.AddListener(OntoggleChange);
            SettingsToggle.onValueChanged.AddListener(OntoggleChange);
            MessagingToggle.onValueChanged.AddListener(OntoggleChange);
            UserToggle.onValueChanged.AddListener(OntoggleChange);
            EmployeeToggle.onValueChanged.AddListener(OntoggleChange);

        }
        
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }

    /// <summary>
    /// The argument is ignored; every call recomputes all eight fields from the current toggle
    /// states, so it does not matter which toggle fired. Only the in-memory object changes;
    /// SendPermission must be called to store it.
    /// </summary>
    public void OntoggleChange(bool ison)
    {
        if(InventoryToggle.isOn)
        {
            permissions.InventoryManagement = "True";
        }else
        {
            permissions.InventoryManagement = "False";
        }
        if(EmployeeToggle.isOn)
        {
            permissions.Employees = "True";
        }
        else
        {
            permissions.Employees= "False";
        }
        if(CustomerToggle.isOn)
        {
            permissions.ManageParty= "True";
        }
        else
        {
            permissions.ManageParty= "False";
        }
        if(SalesToggle.isOn)
        {
            permissions.Billing= "True";
        }
        else
        {
            permissions.Billing= "False";
        }
        if (SettingsToggle.isOn)
        {
            permissions.Settings = "True";
        }
        else
        {
            permissions.Settings = "False";
        }
        if (MessagingToggle.isOn)
        {
            permissions.Messaging = "True";
        }
        else
        {
            permissions.Messaging = "False";
        }
        if (UserToggle.isOn)
        {
            permissions.User = "True";
        }
        else
        {
            permissions.User = "False";
        }
        if (AccountingToggle.isOn)
        {
            permissions.Accounting = "True";
        }
        else
        {
            permissions.Accounting = "False";
        }
    }

    /// <summary>
    /// Lets a UI button event, which cannot start a coroutine itself, trigger the save.
    /// </summary>
    public void SendPermissionsFunction()
    {
        StartCoroutine(SendPermission());
    }

    public IEnumerator SendPermission()
    {
        // The whole object is serialized, so the PUT replaces every field at Permissions.json with
        // the current in-memory values.
        string jsondata = JsonConvert.SerializeObject(permissions);
        // Construct the URL for writing to Firebase
        string path = $"{DatabaseManager.instance.databaseUrl}{DatabaseManager.instance.UserId}/Users/{Userid}/Permissions.json";


        // Create a UnityWebRequest PUT request
        using (UnityWebRequest www = UnityWebRequest.Put(path, jsondata))
        {
            // Set the Content-Type header to application/json
            www.SetRequestHeader("Content-Type", "application/json");

            // Send the request
            yield return www.SendWebRequest();

            // Check for errors
            if (www.result != UnityWebRequest.Result.Success)
            {
                // A failure is only logged; the unsent values stay in permissions.
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log(jsondata);
            }
        }
    }




}
