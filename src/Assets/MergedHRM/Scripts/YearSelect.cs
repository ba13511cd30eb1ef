/*
 * Stores the chosen year in DateSettings and its dropdown label, calls MonthChange, then hides the
 * year panel.
 */
using TMPro;
using UnityEngine;

public class YearSelect : MonoBehaviour
{
    public TMP_Text year;
    public DateSettings dateSettings;

    public GameObject YearPanel;

    public void SendYear()
    {
        dateSettings.year = year.text;
        dateSettings.YearDropdownText.text = year.text;
        dateSettings.MonthChange();
        YearPanel.SetActive(false);
    }
}
