/*
 * Shows typed Devanagari text through a second text overlay instead of the input field's own text.
 * When the input contains any Devanagari character, EnglishText is made transparent and each
 * space-separated word is rebuilt with rich-text font tags. Devanagari words are passed through
 * UnicodeToKrutidev.UnicodeToKrutiDev in the assigned font, and the other words keep the field's
 * own font. Otherwise the overlay is hidden, and DetectLanguage makes that choice for the whole
 * string and for each word.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class KrutiDevInputFieldAssist : MonoBehaviour
{
    public TMP_InputField inputField;
    public TMP_Text EnglishText;
    public TMP_Text DevnagriText;
    public TMP_FontAsset englishFont;
    public TMP_FontAsset font;
    public Color normalColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1);
    public Color hiddenColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 0);
    public void check()
    {
        // Overwritten on every call with the field's current font, so an inspector value here is
        // replaced before use.
        englishFont = inputField.textComponent.font;
        if (DevnagriText == null)
        {
            // Runs only while no overlay exists, so the 1.2 size scaling is applied once;
            // SetParent with false keeps the clone's local layout inside the viewport.
            DevnagriText = Instantiate(EnglishText.gameObject).GetComponent<TMP_Text>();
            DevnagriText.transform.SetParent(inputField.textViewport, false);
            DevnagriText.fontSize = DevnagriText.fontSize * 1.2f;
        }
        string inputText = inputField.text;

        string[] words = inputText.Split(' ');
        string modifiedText = "";

        

        if (string.IsNullOrEmpty(inputText))
        {
            EnglishText.color = normalColor;
            DevnagriText.color = hiddenColor;
            return;
        }

        // Anything not classed English shows the overlay, including "Unknown" text such as "?!".
        if (DetectLanguage(inputText) != "English")
        {
            EnglishText.color = hiddenColor;
            DevnagriText.color = normalColor;

            foreach (string word in words)
            {
                // A word with no Devanagari character, letter or digit, such as "," or the empty
                // string between two spaces, is not English and goes through the converter.
                if (DetectLanguage(word) != "English")
                {
                    // Every word gets a trailing space, so the built text ends with one extra
                    // space.
                    modifiedText += "<font=\"" + font.name + "\">" + UnicodeToKrutidev.UnicodeToKrutiDev(word) + "</font> ";
                }
                else
                {
                    modifiedText += "<font=\"" + englishFont.name + "\">" + word + "</font> ";
                }
            }
            DevnagriText.text = modifiedText;
        }
        else
        {
            EnglishText.color = normalColor;
            DevnagriText.color = hiddenColor;
        }
    }




    /// <summary>
    /// Returns at the first match, and Devanagari is scanned first over the whole string, so "abc
    /// क" gives "Hindi/Marathi".
    /// </summary>
    public string DetectLanguage(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "Unknown";
        }

        // Check for Hindi or Marathi characters
        foreach (char c in text)
        {
            if (c >= 0x0900 && c <= 0x097F)
            {
                return "Hindi/Marathi";
            }
        }

        // Check for English characters
        foreach (char c in text)
        {
            // Digits count as English, so "2024" hides the overlay.
            if (c == '1' || c == '2' || c == '3' || c == '4' || c == '5' || c == '6' || c == '7' || c == '8' || c == '9' || c == '0')
            {
                return "English";
            }
            if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
            {
                return "English";
            }
        }

        return "Unknown";
    }
}
