/*
 * Builds an offer message live from several input fields and shows it in a bubble sized to fit the
 * text. It can then send that same text to each stored customer. Update rebuilds the preview every
 * frame, so BroadcastMessage sends the text the preview last showed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static CreateJobs;

public class BroadcastOffers : MonoBehaviour
{
    public TMP_InputField occasionInput;
    public TMP_InputField offerDesciptionInput;
    public TMP_InputField productNameInput;
    public TMP_InputField DateFromInput;
    public TMP_InputField DateToInput;
    public TMP_InputField shopNameInput;
    public TMP_Text messageShow;
    public RectTransform messageBubble;
    public float bubbleWidth = 211;
    private void Update()
    {
        string messageText = "This " + occasionInput.text + " we are offering " + offerDesciptionInput.text + " on all our " + productNameInput.text + " from " + DateFromInput.text + " To " + DateToInput.text + ". Come and grab your " + productNameInput.text + " before offers ends. Regards," + shopNameInput.text;
        messageShow.text = messageText;
        // Only the height changes: it is the text's preferred height measured at the bubble width
        // minus 30, so with the default 211 the text wraps at 181.
        messageBubble.sizeDelta = new Vector2(messageBubble.sizeDelta.x, messageShow.GetPreferredValues(bubbleWidth - 30, Mathf.Infinity).y);
        messageShow.GetComponent<RectTransform>().sizeDelta = messageBubble.sizeDelta;
    }
    // Sends the previewed offer to every customer of the business on WhatsApp, as the reminders are sent.
    public void BroadcastMessage()
    {
        foreach (string phoneNumber in CustomerListManager.instance.customerList.Keys)
        {
            // Each send runs as a coroutine on the WhatsappWebAPI instance, so it is tied to that
            // object's lifetime rather than this one's.
            WhatsappWebAPI.instance.StartCoroutine(WhatsappWebAPI.instance.Send(phoneNumber, messageShow.text, null, null, null));
        }
    }
}
