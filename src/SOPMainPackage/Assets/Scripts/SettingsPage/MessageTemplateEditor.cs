/*
 * Edits a message template. OpenTemplate stores the template in data, builds one button per
 * variable and fills the input, so it must run before saving. Each button inserts its placeholder
 * at the cursor, and OnValueChanged copies the text into two previews. SaveTemplate stores the
 * result on the settings page by type and PUTs its JSON to the user's messaging settings.
 */
using Newtonsoft.Json;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MessageTemplateEditor : MonoBehaviour
{
    public string[] variables;

    public GameObject VariableObject;

    public TMP_InputField MessageInput;
    public TMP_Text FinalMessageShow1, FinalMessageShow2;

    public RectTransform variablesHolder;

    MessageTemplateData data;
    public void OpenTemplate(MessageTemplateData template)
    {
        data = template;
        variables = template.variables;
        // Destroy is deferred to the end of the frame, so childCount and GetChild(i) stay valid
        // through the loop.
        for (int i = 0; i < variablesHolder.childCount; i++)
        {
            Destroy(variablesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < variables.Length; i++)
        {
            // A copy made on each pass, so each button's lambda inserts its own variable rather
            // than reading i after the loop ends.
            var variable = variables[i];
            var obj = Instantiate(VariableObject);
            // false keeps the prefab's local layout instead of its world position.
            obj.transform.SetParent(variablesHolder,false);
            obj.transform.GetChild(0).GetComponent<TMP_Text>().text = variables[i];
            obj.transform.GetComponent<Button>().onClick.AddListener(() => InsertPlaceholder(variable));
        }

        MessageInput.text = template.message;
    }

    public void OnValueChanged()
    {
        FinalMessageShow1.text = MessageInput.text;
        FinalMessageShow2.text = FinalMessageShow1.text;
    }

    public void SaveTemplate()
    {
        data.message = MessageInput.text;
        // Type 0 saves as reminderMessageData and type 1 as documentMessageData; any other type
        // only changes data in memory.
        if(data.type == 0)
        {
            SettingsPage.instance.messageSettings.reminderMessageData = data;
            var json = JsonConvert.SerializeObject(data);
            StartCoroutine(SaveSettingsAsync("reminderMessageData", json));
        }
        if (data.type == 1)
        {
            SettingsPage.instance.messageSettings.documentMessageData = data;
            var json = JsonConvert.SerializeObject(data);
            StartCoroutine(SaveSettingsAsync("documentMessageData", json));
        }
    }

    public IEnumerator SaveSettingsAsync(string settingName, string jsonData)
    {
        var url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/MessagingSettings/" + settingName+".json";
        using (UnityWebRequest request = UnityWebRequest.Put(url, jsonData))
        {
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.SendWebRequest();

            // The result is only logged; the settings page already holds the new template even if
            // this request fails.
            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Template saved successfully");
            }
            else
            {
                ErrorHandler.LogError("Failed to save template please try again");
            }
        }
    }

    public void InsertPlaceholder(string placeholder)
    {
        string newText = "{" + placeholder + "}";
        // Example: text "Hi ", position 3 and placeholder "name" give "Hi {name}", with the caret
        // and a collapsed selection at 3 + 6 = 9.
        int currentPosition = MessageInput.stringPosition;
        string originalText = MessageInput.text;
        MessageInput.text = originalText.Insert(currentPosition, newText);
        MessageInput.ActivateInputField();
        MessageInput.caretPosition = currentPosition + newText.Length;
        MessageInput.selectionAnchorPosition = MessageInput.caretPosition;
        MessageInput.selectionFocusPosition = MessageInput.caretPosition;
    }
}
