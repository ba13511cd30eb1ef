/*
 * Writes the picked month's number and name into DateSettings, calls MonthChange, then closes the
 * month panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GetMonth : MonoBehaviour
{
    public TMP_Text MonthIndex;
    public TMP_Text MonthName;

    public GameObject MonthPanel;
    public DateSettings settings;


    public void SendMonth()
    {
        settings.month = MonthName.text;
        // Keeps the text before the first '.', so "4." becomes "4".
        int index = MonthIndex.text.IndexOf('.');
        settings.monthindex = MonthIndex.text.Substring(0, index);
        settings.shortmonth = MonthName.text.Substring(0, 3);
        settings.MonthDropdownText.text = MonthName.text;
        settings.MonthChange();
        MonthPanel.SetActive(false);
    }
}
