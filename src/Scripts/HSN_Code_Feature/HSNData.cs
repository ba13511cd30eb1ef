/*
 * Result row for one HSN code. At start it resizes itself to fit its description text, and
 * GetHsnData copies its code into the linked input field.
 */
using TMPro;
using UnityEngine;

public class HSNData : MonoBehaviour
{
    public string HsnCode;
    public string Description;
    public TMP_Text HsnText;
    public TMP_Text DescriptionText;
    public RectTransform messageBubble;
    public float BubbleWidth = 530f;
    public TMP_InputField hsnfield;

    void Start()
    {
        messageBubble  = gameObject.GetComponent<RectTransform>();
        float textHeight = DescriptionText.preferredHeight;
        // Height becomes the text's preferred height plus 50; width is kept.
        messageBubble.sizeDelta = new Vector2(messageBubble.sizeDelta.x, textHeight+50);
    }

    public void GetHsnData()
    {
        hsnfield.text = HsnCode;
    }
}
