/*
 * Sends a product name to a web script endpoint as a prompt asking for GST details in JSON, then
 * takes the first brace-delimited block of the reply and deserializes it into GSTData. The result
 * is kept in data and passed to AddProduct.instance.returnInformationFromAI. On request failure
 * the error is logged and the loading bar is hidden. A static instance gives other code access,
 * and later copies remove their own component on Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class OpenAIResponse
{
    [System.Serializable]
    public class Choice
    {
        public Message message;
    }

    [System.Serializable]
    public class Message
    {
        public string role;
        public string content;
    }

    public Choice[] choices;
}

public class GeminiAPI : MonoBehaviour
{
    public static GeminiAPI instance;
    public GSTData data;
    public string productName;
    void Start()
    {
        // The first component to run Start keeps the static slot; Destroy(this) removes only a
        // later component, not its GameObject.
        if (instance == null)
        {
            // Assign the instance
            instance = this;
        }
        else if (instance != this)
        {
            // Destroy duplicate instances
            Destroy(this);
        }

    }
    private string apiUrl = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec"; // Replace with your actual URL

    public void AskGeminiAboutGSTDetails(string productName)
    {
        // The prompt names the same fields GSTData declares, so the reply's keys can map onto
        // those fields when deserialized.
        string param = "Answer in Json txt format ( string productBrandName = \"\",string productShortDescription = \"\",string retailSellPriceInINR = \"\",float GSTPercent = \"\" , float CGSTPercent = \" \" , float SGSTPercent = \"\",float CESSPercent = \"\", string HSNCode = \"\") for " + productName;
        StartCoroutine(AskGeminiForGSTDetailsAsync(param));
    }

    IEnumerator AskGeminiForGSTDetailsAsync(string parameter)
    {
        // Construct the form with the parameter
        WWWForm form = new WWWForm();
        form.AddField("parameter", parameter);


        using (UnityWebRequest request = UnityWebRequest.Post(apiUrl, form))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                // Parse JSON response to get parameters
                string jsonResponse = request.downloadHandler.text;
                // Copying starts at a '{' and stops after the first '}' that follows, so a reply
                // like text {"HSNCode":"1234"} more yields {"HSNCode":"1234"}. If the reply has no
                // '{', jsonString stays empty.
                string jsonString = "";
                // Extract the JSON data between the curly braces
                bool startRecording = false;
                for (int i = 0; i < jsonResponse.Length; i++)
                {
                    if (jsonResponse[i] == '{')
                    {
                        startRecording = true;
                        jsonString += "{";
                    }
                    else
                    {
                        if (startRecording)
                        {
                            jsonString += jsonResponse[i];
                        }

                        if (startRecording && jsonResponse[i] == '}')
                        {
                            break;
                        }
                    }
                }

                Debug.Log(jsonString);
                // The same string is deserialized twice: one copy goes to AddProduct and the other
                // is kept in data.
                GSTData gstData = Newtonsoft.Json.JsonConvert.DeserializeObject<GSTData>(jsonString);
                data = Newtonsoft.Json.JsonConvert.DeserializeObject<GSTData>(jsonString);
                AddProduct.instance.returnInformationFromAI(gstData);


            }
            else
            {
                Debug.LogError("Error calling Google Script: " + request.error);
                ErrorHandler.LogError("Could not get the GST details: " + request.error);
                AddProduct.instance.LoadingBar.SetActive(false);
            }
        }
    }


}
/// <summary>
/// Every field is a string, so the values arrive as text.
/// </summary>
[System.Serializable]
public class GSTData
{
    public string productBrandName;
    public string productShortDescription;
    public string retailSellPriceInINR;
    public string GSTPercent;
    public string CGSTPercent;
    public string SGSTPercent;
    public string CESSPercent;
    public string HSNCode;
}
