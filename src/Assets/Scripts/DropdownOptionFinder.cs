/*
 * Records typed keyboard text into findingString while enabled, shows it in typedText, and shows
 * the placeholder only while the string is empty.
 */
using UnityEngine;
using TMPro;

public class DropdownOptionFinder : MonoBehaviour
{
    public string findingString;
    public GameObject placeHolder;
    public TMP_Text typedText;
    private void OnEnable()
    {
        // Clears the search string each time the object is enabled.
        findingString = "";
    }
    // Update is called once per frame
    void Update()
    {
        if (findingString == string.Empty)
        {
            placeHolder.SetActive(true);
        }
        else
        {
            placeHolder.SetActive(false);
        }
        // While Backspace is held, no typed characters are added that frame.
        if (!Input.GetKey(KeyCode.Backspace))
        {
            findingString += Input.inputString;
        }
        // Each Backspace press removes one character. An empty string is left unchanged.
        if(Input.GetKeyDown(KeyCode.Backspace))
        {
            if(findingString.Length>0)
            findingString = findingString.Substring(0, findingString.Length - 1);
        }
        typedText.text = findingString;
    }
}
