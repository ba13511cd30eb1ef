/*
 * Builds an attendance sheet header of one labelled column per day for the month and year picked
 * in two dropdowns. Start fills the year list, selects the current month and draws the first
 * header. UpdateAttendanceSheet reads both dropdowns, clears the old columns and adds one per day.
 */
using TMPro;
using UnityEngine;

public class AttendanceSheetUI : MonoBehaviour
{
    public static AttendanceSheetUI instance;

    public TMP_Dropdown MonthSelect, YearSelect;

    public int numberOfDaysInMonth;

    [Header("UI Management")]
    public GameObject DateHeaderPrefab;
    public RectTransform DateHolder;

    /// <summary>
    /// Keeps one shared instance; a second copy removes only this component.
    /// </summary>
    void Start()
    {
        if(instance == null)
        {
            instance = this;
        }
        else if(instance != this)
        {
            Destroy(this);
        }

        YearSelect.options.Clear();

        // Adds 101 years, newest first, so option index 0 is the current year.
        for (int i = System.DateTime.Now.Year; i >= System.DateTime.Now.Year - 100; i--)
        {
            TMP_Dropdown.OptionData YearOption = new TMP_Dropdown.OptionData();
            YearOption.text = i.ToString();
            YearSelect.options.Add(YearOption);
        }

        // Caption is set by hand because the options list was replaced after the dropdown was set
        // up.
        YearSelect.captionText.text = YearSelect.options[YearSelect.value].text;

        // Dropdown index is zero-based, so January is 0.
        MonthSelect.value = System.DateTime.Now.Month - 1 ;
        MonthSelect.RefreshShownValue();

        UpdateAttendanceSheet();
    }

    public void UpdateAttendanceSheet()
    {
        int month = MonthSelect.value + 1;
        // Year comes from the option text, since index 0 is the newest year rather than a fixed
        // year.
        int year = int.Parse(YearSelect.options[YearSelect.value].text);

        numberOfDaysInMonth = System.DateTime.DaysInMonth(year, month);

        // Destroy takes effect at frame end, so childCount stays the same while this loop runs.
        for(int i = 0; i < DateHolder.childCount; i++)
        {
            Destroy(DateHolder.GetChild(i).gameObject);
        }

        for(int i = 0; i < numberOfDaysInMonth; i++)
        {
            GameObject DateHeader = Instantiate(DateHeaderPrefab);
            DateHeader.transform.SetParent(DateHolder.transform, false);

            System.DateTime dateTime = new System.DateTime(year, month, i + 1);
            string day = dateTime.DayOfWeek.ToString();

            // Day 5 falling on a Monday shows as "5 (Mon)".
            DateHeader.GetComponent<TMP_Text>().text = (i + 1).ToString() + " (" + day.Substring(0, 3) + ")";
        }
    }
}
