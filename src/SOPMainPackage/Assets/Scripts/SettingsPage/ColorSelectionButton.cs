/*
 * Sends the color of this button's target graphic to the settings page as the new color theme when
 * the button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
public class ColorSelectionButton : MonoBehaviour
{
    Button button;
    private void OnEnable()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() => OnClick());
    }

    private void OnDestroy()
    {
        button.onClick.RemoveAllListeners();
    }

    public void OnClick()
    {
        SettingsPage.instance.OnColorThemeChanged(button.targetGraphic.color);
    }
}
