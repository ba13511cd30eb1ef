/*
 * Drives one pending-employee card. Accept and Reject each start several Firebase Realtime
 * Database REST coroutines at once, plus a watcher that destroys the card once the flags it needs
 * are true. Accept removes the owner's Request entry and writes the employee's PersonalDetails and
 * the owner's Employee entry. Each successful write then starts EmployeePermissions, which stores
 * all-false permissions. Reject deletes the employee's sign-in account through the Identity
 * Toolkit accounts:delete endpoint, along with the Request entry and the employee's Employees
 * node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.Networking;

public class Employee : MonoBehaviour
{
    public TMP_Text UsernameText;
    public string Username;
    public string OwnerUserId;
    public string EmployeeUserid;
    public string OwnerUsername;
    public string Employeeidtoken;
    /// <summary>
    /// The request coroutines set these flags to true and the two watchers poll them. A request
    /// that fails leaves its flag false, so the card stays.
    /// </summary>
    bool employdatasaved;
    bool requestdeleted;
    bool permissionset;
    bool emplyeedeleted;
    bool accountdeleted;
    public FirebaseAuthentication authentication;
  
   

 
    void Start()
    {
        UsernameText.text = Username;
    }
    /// <summary>
    /// The four coroutines run concurrently. DeleteGameObject waits for the save, request-delete
    /// and permission flags, in that order, before destroying the card.
    /// </summary>
    public void Accept()
    {       
        StartCoroutine(DeleteDataFromFirebase(OwnerUserId + "/Request/" + EmployeeUserid));
        StartCoroutine(SaveEmployeePersonalDetails());
        StartCoroutine(SaveEmployeeDetails());
        StartCoroutine(DeleteGameObject());
    }
    /// <summary>
    /// Both deletes set requestdeleted, so the first success is enough for
    /// RejectedDeleteGameobject. The card can therefore go before the Employees node is removed.
    /// </summary>
    public void Reject()
    {
        StartCoroutine(DeleteAccountCoroutine(Employeeidtoken));
        StartCoroutine(DeleteDataFromFirebase(OwnerUserId + "/Request/" + EmployeeUserid));
        StartCoroutine(DeleteDataFromFirebase("Employees/" + EmployeeUserid));
        StartCoroutine(RejectedDeleteGameobject());   
    }
    
    /// <summary>
    /// Writes the username into the owner's Employee map, keyed by the employee id; a PUT replaces
    /// whatever was at that path.
    /// </summary>
    public IEnumerator SaveEmployeeDetails() 
    {      
        string url = DatabaseManager.instance.databaseUrl + OwnerUserId  + "/Employee/" + EmployeeUserid + ".json";
        // Quoting the username makes the body a JSON string, so the node holds the bare name
        // rather than an object.
        string jsondata = "\"" + Username + "\"";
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
                StartCoroutine(EmployeePermissions());
                employdatasaved = true;

            }
        }
    }
    /// <summary>
    /// Stores the id token, owner id and username under the employee's own node, with the nested
    /// class field names as JSON keys. Both saves start EmployeePermissions on success, so Accept
    /// writes the same all-false permissions twice.
    /// </summary>
    IEnumerator SaveEmployeePersonalDetails()
    {
        string url = DatabaseManager.instance.databaseUrl + "Employees/" + EmployeeUserid + "/PersonalDetails.json";
        EmplyeePersonalDetails details =new EmplyeePersonalDetails();
        details.idtoken = Employeeidtoken;
        details.OwnerUserId= OwnerUserId;  
        details.EmployeeUsername= Username;

        string jsondata = JsonConvert.SerializeObject(details);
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
                Debug.Log("Employee personal details saved for " + EmployeeUserid);
                StartCoroutine(EmployeePermissions());
                employdatasaved = true;

            }
        }
    }
    /// <summary>
    /// Sets requestdeleted on any successful delete, whichever node the path names; the .json
    /// suffix addresses the node through the REST interface.
    /// </summary>
    IEnumerator DeleteDataFromFirebase(string nodeName)
    {
        string url = DatabaseManager.instance.databaseUrl + nodeName + ".json";

        UnityWebRequest request = UnityWebRequest.Delete(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully deleted.");
            requestdeleted = true;
        }
        else
        {
            Debug.LogError("Error deleting data: " + request.error);
        }
    }
    /// <summary>
    /// Overwrites the employee's Permissions node with each permission set to the string "false".
    /// This is the shape EmployeeManagement reads back into EPermissions.
    /// </summary>
    IEnumerator EmployeePermissions()
    {
         Debug.Log("this is  " + EmployeeUserid);
        var url = DatabaseManager.instance.databaseUrl + "Employees/"+EmployeeUserid+"/Permissions.json";
        Debug.Log(url);

        EPermissions data = new EPermissions();
        data.Billing = "false";        
        data.CustomerManagement ="false";
        data.InventoryManagement = "false";
        data.WhatsappMessaging = "false";


        string jsondata = JsonConvert.SerializeObject(data);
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
                permissionset = true;
                Debug.Log(jsondata);

            }
        }
    }
    /// <summary>
    /// Needs one of the two saves, a successful delete and the permission write before the card is
    /// removed.
    /// </summary>
    IEnumerator DeleteGameObject()
    {
        yield return new WaitUntil(() => employdatasaved == true);
        yield return new WaitUntil(() => requestdeleted == true);
        yield return new WaitUntil(() => permissionset == true);
        Destroy(gameObject);
    }

    /// <summary>
    /// Sends the employee's id token to accounts:delete with the key from authentication.apiKey. On
    /// failure it logs the response body alongside the error.
    /// </summary>
    IEnumerator DeleteAccountCoroutine(string idToken)
    {
        
            string deleteUrl = "https://identitytoolkit.googleapis.com/v1/accounts:delete?key=" + authentication.apiKey;
            string jsonBody = "{\"idToken\":\"" + idToken + "\"}";
            UnityWebRequest request = new UnityWebRequest(deleteUrl, "POST");
            byte[] bodyRawData = System.Text.Encoding.UTF8.GetBytes(jsonBody);
            request.uploadHandler = new UploadHandlerRaw(bodyRawData);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
            Debug.Log("Account deleted successfully.");           
             accountdeleted = true;
        }
            else
            {
            Debug.Log(request.downloadHandler.text);
            Debug.LogError("Error deleting account: " + request.error);
        }
        
        }
        /// <summary>
        /// Waits for the account deletion and either successful delete, then destroys the card.
        /// </summary>
        IEnumerator RejectedDeleteGameobject()
        {
          yield return new WaitUntil(() => accountdeleted == true);
          yield return new WaitUntil(() => requestdeleted == true);
            Destroy(gameObject);
       }
        
    [System.Serializable]
    public class EmplyeePersonalDetails
    {  
        public string EmployeeUsername;
        public string idtoken;
        public string OwnerUserId;
    }



    [System.Serializable]
    public class EPermissions
    {
        public string Billing;
        public string InventoryManagement;
        public string CustomerManagement;
        public string WhatsappMessaging;
    }

 
  

   
}
