/*
 * Registers a new WhatsApp sender under a business account by POSTing a phone number and display
 * name as JSON to a REST endpoint. AddSender is a coroutine, so it must be run through
 * StartCoroutine. It sends the request with an App-scheme Authorization header and only logs the
 * outcome, returning nothing to the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public class AddNewPhoneNumber : MonoBehaviour
{
    private string apiKey = "YOUR_API_KEY"; // Replace with your API key
    private string businessAccountId = "YOUR_BUSINESS_ACCOUNT_ID"; // Replace with your Business Account ID
    private string baseUrl = "https://YOUR_SUBDOMAIN.api.infobip.com/whatsapp/1/embedded-signup/registrations/business-account/";

    // Method to add a new WhatsApp sender
    public IEnumerator AddSender(string phone, string displayName)
    {
        // The account ID is appended directly after baseUrl, which already ends in a slash, and is
        // followed by /senders.
        string url = $"{baseUrl}{businessAccountId}/senders";

        // Prepare the request body
        string jsonBody = JsonConvert.SerializeObject(new
        {
            phone = phone,
            displayName = displayName
        });

        Debug.Log($"Request URL: {url}");
        Debug.Log($"Request Body: {jsonBody}");

        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", "App " + apiKey);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            // Log the response
            Debug.Log($"HTTP Response Code: {request.responseCode}");
            Debug.Log($"Response: {request.downloadHandler.text}");

            // Any non-success result falls into the else branch, which logs the response body
            // alongside request.error.
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Sender Added Successfully: " + request.downloadHandler.text);
            }
            else
            {
                Debug.LogError("Error Adding Sender: " + request.error);
                Debug.LogError("Response: " + request.downloadHandler.text);
            }
        }
    }
}
