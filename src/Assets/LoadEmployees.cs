/*
 * Loads the current user's employee entries from a Firebase Realtime Database REST path into a
 * dictionary. Start waits for DatabaseManager and its UserId before it launches the request. With
 * shallow=true, the response holds only the child keys, each with true as its value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Linq;
using static CreateJobs;

public class LoadEmployees : MonoBehaviour
{
    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return new WaitUntil(() => DatabaseManager.instance != null);
        // The URL is built from UserId, so the read waits until it differs from the empty string.
        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);
        StartCoroutine(ReadEmployeeData());
    }

    /// <summary>
    /// Replaced wholesale after a successful read and left unchanged when the read fails.
    /// </summary>
    public Dictionary<string, object> Employees = new Dictionary<string, object>();

    public IEnumerator ReadEmployeeData()
    {
        string url = DatabaseManager.instance.databaseUrl +DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/.json?shallow=true";
        UnityWebRequest request = UnityWebRequest.Get(url);

        // Send the request and wait for a response
        yield return request.SendWebRequest();

        // Check if the request was successful
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string jsonData = request.downloadHandler.text;
            // An empty path returns the JSON literal null, which deserializes to null, so the
            // fallback keeps Employees non-null.
            Employees = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonData) ?? new Dictionary<string, object>();

            foreach (KeyValuePair<string, object> kvp in Employees)
            {
                Debug.Log($"{kvp.Key}: {kvp.Value?.ToString()}");
            }
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }
}
