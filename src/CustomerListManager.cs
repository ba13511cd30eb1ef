/*
 * Loads the user's customer records from the Realtime Database at startup and builds a
 * phone-to-name lookup. Start claims the static instance, waits until DatabaseManager exists with
 * a UserId, then fetches CustomerData.json. Parsed records stay in customers, and customerList
 * gets one entry per non-blank phone number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class customerDetailsList
{
    public CustomerPersonalDetails PersonalDetails;
}

public class CustomerListManager : MonoBehaviour
{
    public static CustomerListManager instance;

    public Dictionary<string, customerDetailsList> customers = new();

    public Dictionary<string, string> customerList = new();//key phone no, value: customer name

    private IEnumerator Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroy(this) removes only this component and leaves its GameObject alive.
            Destroy(this);
        }

        yield return new WaitUntil(() => DatabaseManager.instance != null);

        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);

        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData.json";
        using UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string dataAsJson = request.downloadHandler.text;
            // The case-insensitive check skips a body holding the JSON literal null.
            if (dataAsJson != string.Empty && !string.Equals(dataAsJson, "Null", StringComparison.OrdinalIgnoreCase) && dataAsJson != null)
            {
                customers = JsonConvert.DeserializeObject<Dictionary<string, customerDetailsList>>(dataAsJson);

                int index = 0;

                foreach (var customer in customers.Values)
                {

                    if (customer.PersonalDetails.phoneNumber != string.Empty && !string.IsNullOrWhiteSpace(customer.PersonalDetails.phoneNumber))
                    {
                        // Add throws on a phone number already present, which ends the coroutine
                        // with the list only partly filled.
                        customerList.Add(customer.PersonalDetails.phoneNumber, customer.PersonalDetails.Name);
                    }

                    index++;

                    // Yielding after every ten customers spreads the work over frames, so 25
                    // customers take three frames.
                    if (index == 10)
                    {
                        yield return null;
                        index = 0;
                    }
                }
            }
        }
    }
}
