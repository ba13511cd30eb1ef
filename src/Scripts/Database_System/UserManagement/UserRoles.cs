/*
 * Builds a named user role from eight on-screen toggles and stores it as JSON under the current
 * user's UserRoles node in the database. MakeRole starts the CreateRole coroutine. CreateRole
 * copies each toggle into the shared permissions object, checks the role name, then sends a PUT
 * request and logs the result. The permissions object keeps the last toggle state between calls.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static CreateUser;
using Newtonsoft.Json;

public class UserRoles : MonoBehaviour
{
    public Toggle SalesToggle;
    public Toggle InventoryToggle;
    public Toggle AccountingToggle;
    public Toggle CustomerToggle;
    public Toggle EmployeeToggle;
    public Toggle UserToggle;
    public Toggle MessagingToggle;
    public Toggle SettingsToggle;
    public TMP_InputField RoleName;
    /// <summary>
    /// CreateRole fills this with the strings "True" or "False", not booleans, and the names do not
    /// match the toggles: CustomerToggle sets ManageParty and SalesToggle sets Billing.
    /// </summary>
    public Permission permissions;

    public void MakeRole()
    {
        // This runs as a coroutine because the web request is awaited with yield across frames.
        StartCoroutine(CreateRole());
    }

    public IEnumerator CreateRole()
    {

        if (InventoryToggle.isOn)
        {
            permissions.InventoryManagement = "True";
        }
        else
        {
            permissions.InventoryManagement = "False";
        }
        if (EmployeeToggle.isOn)
        {
            permissions.Employees = "True";
        }
        else
        {
            permissions.Employees = "False";
        }
        if (CustomerToggle.isOn)
        {
            permissions.ManageParty = "True";
        }
        else
        {
            permissions.ManageParty = "False";
        }
        if (SalesToggle.isOn)
        {
            permissions.Billing = "True";
        }
        else
        {
            permissions.Billing = "False";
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

        // The check runs after the toggles are copied, so a rejected name still leaves permissions
        // updated. A name is rejected if it is blank or contains any listed character, e.g. "a.b"
        // or "x/y".
        if (string.IsNullOrWhiteSpace(RoleName.text) || RoleName.text.IndexOfAny(new[] { '/', '\\', '.', '#', '$', '[', ']' }) >= 0)
        {
            Debug.LogError("Role name is empty or contains invalid characters");
            yield break;
        }

        // For example, the name "Store Manager" becomes .../UserRoles/Store%20Manager.json, and
        // the PUT replaces any role already stored under that name.
        string path = $"{DatabaseManager.instance.databaseUrl}{DatabaseManager.instance.UserId}/UserRoles/{System.Uri.EscapeDataString(RoleName.text)}.json";


        string jsondata = JsonConvert.SerializeObject(permissions);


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
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log(jsondata);
            }
        }
    }
}
