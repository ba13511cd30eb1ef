/*
 * Tints a dropdown's label, and a faint background, with the chosen option's colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AttendenceUIDropdown : MonoBehaviour
{
    public TMP_Text DropdownLable;
    public Image dropdownUI;
    public TMP_Dropdown dropdown;

    public void UpdateDropdown()
    {
        Color col = dropdown.options[dropdown.value].color;
        DropdownLable.color = dropdown.options[dropdown.value].color;
        // Background uses 20% opacity; the label keeps full colour.
        col.a = 0.2f;
        dropdownUI.color = col;       
    }
}
