/*
 * Binds a date field to a pop-up calendar. OnEnable seeds today's date into both. SelectDate
 * pushes the current date into the calendar and opens it over this field. While the calendar is
 * hidden, Update copies its date back and fires onValueChanged when it differs from last frame's
 * values. Update also shows the padded date, or the placeholder until a date is chosen.
 */
using System;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

public class CalenderInput : MonoBehaviour
{
    public iCalender calender;
    public int day, month, year;
    public TMP_Text DateDisplay;
    public int lastDay, lastMonth, lastYear;

    public bool useDefaultDate = true;

    public EmployeeUIPanel EmployeeUIPanel;


    bool dateSelected = false;
    bool calenderOpened = false;

    public event Action onValueChanged;
    public string placeholder;

    private void OnEnable()
    {
        // With the default date, today's date shows at once; otherwise the placeholder stays until
        // a change follows an opened calendar.
        if (useDefaultDate)
        {
            dateSelected = true;
        }
        else
        {
            dateSelected = false;
            calenderOpened = false;
        }

        day = System.DateTime.Now.Day;
        month = System.DateTime.Now.Month;
        year = System.DateTime.Now.Year;

        calender.date = day;
        calender.month = month;
        calender.year = year;
        DateDisplay.text = day.ToString() + "/" + month.ToString() + "/" + year.ToString();

        if (EmployeeUIPanel != null)
        {
            onValueChanged += EmployeeUIPanel.RetrieveTasks;
        }
    }



    public void Update()
    {
        if (dateSelected)
        {
            DateDisplay.text = ApplicationManager.instance.GetDoubleDigitFromSingle(day.ToString()) + "/" + ApplicationManager.instance.GetDoubleDigitFromSingle(month.ToString()) + "/" + year.ToString();
        }
        else
        {
            DateDisplay.text = placeholder;
        }

        if (calender.gameObject.activeSelf) return; // months stepped through while it is open are no date picked

        day = calender.date;
        month = calender.month;
        year = calender.year;


        // The first frame after enabling also fires here unless the last values already equal
        // today's date.
        if (day != lastDay || month != lastMonth || year != lastYear)
        {
            onValueChanged?.Invoke();
            // Without this gate, that seeding change would mark a date as selected.
            if (calenderOpened)
            {
                dateSelected = true; // once the date has been changed, we can start showing the data
            }
        }

        lastDay = day;
        lastMonth = month;
        lastYear = year;
    }

    public void SelectDate()
    {
        calender.date = day;
        calender.month = month;
        calender.year = year;
        calender.OpenCalender();
        calender.gameObject.SetActive(true);
        calender.CalenderUI.position = GetComponent<RectTransform>().position;
        calenderOpened = true;
    }
}
