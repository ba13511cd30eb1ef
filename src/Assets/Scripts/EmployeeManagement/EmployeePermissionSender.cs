/*
 * Saves an employee's four permission toggles. PostPermission starts SendPermission, which reads
 * each toggle, stores it as a string and PUTs the set as JSON to that employee's Permissions node.
 * UserId must be set first, which EmployeeCard.Permission does when it opens the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.UI;

public class EmployeePermissionSender : MonoBehaviour
{
    public Toggle BillingToggle;
    public Toggle InventoryToggle;
    public Toggle CustomerToggle;
    public Toggle MessagingToggle;
    public string UserId;

    public void PostPermission()
    {
        StartCoroutine(SendPermission());
    }
    public IEnumerator SendPermission()
    {
        var url = DatabaseManager.instance.databaseUrl + "Employees/" + UserId + "/Permissions.json";

        Employee.EPermissions data = new Employee.EPermissions();
        // bool.ToString gives True or False, which matches the text EmployeeCard compares against,
        // ignoring case.
        data.Billing = BillingToggle.isOn.ToString();
        data.CustomerManagement = CustomerToggle.isOn.ToString();
        data.InventoryManagement = InventoryToggle.isOn.ToString();
        data.WhatsappMessaging = MessagingToggle.isOn.ToString();


        string jsondata = JsonConvert.SerializeObject(data);
        // The body sent is the serialized EPermissions object, and the header marks it as JSON.
        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {

            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {

                Debug.LogError("Failed to write data to Firebase: " + www.error);
                if (www.error == "Cannot resolve destination host")
                {

                }
            }
            else
            {
                Debug.Log(jsondata);

            }
        }
    }



}
