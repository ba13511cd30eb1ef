/*
 * Highlights one bottom-bar button. ChangeColor switches every other entry in Buttons to its
 * normal image with black text, and shows this one's highlighted image with blue text.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BottomPanelUI : MonoBehaviour
{
    public GameObject[] Buttons;

    public GameObject ButtonSelected;

    public Color BlueColor;

    public bool MyButton;

    public GameObject HighlightedImage;

    public GameObject NormalImage;

    public TMPro.TMP_Text ButtonText;

    private void Start()
    {
        ColorUtility.TryParseHtmlString("#4C63EC", out BlueColor);
    }

    public void ChangeColor()
    {
        for (int i = 0; i < Buttons.Length; i++)
        {
            // Each other entry must have a BottomPanelUI with both images and its text assigned,
            // or these lines throw.
            if (Buttons[i] != gameObject)
            {

                Buttons[i].GetComponent<BottomPanelUI>().NormalImage.SetActive(true);
                Buttons[i].GetComponent<BottomPanelUI>().HighlightedImage.SetActive(false);
                Buttons[i].GetComponent<BottomPanelUI>().ButtonText.color = Color.black;
            }
        }
        HighlightedImage.SetActive(true);
        NormalImage.SetActive(false);
        ButtonText.color = BlueColor;
    }

}
