/*
 * A month-view date picker built from a month dropdown, a year dropdown and a grid of instantiated
 * day buttons. OpenCalender fills the year list from 2000 to three years past the current year and
 * selects the entries matching the month and year fields. It then calls UpdateCalender, which
 * rebuilds the grid. nextMonth and previousMonth step the month dropdown with wraparound and
 * rebuild the grid. A clicked DaySelect calls SelectDate, which stores the date, hides the
 * calendar and raises onDateChanged. CalenderInput polls the public date fields.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class iCalender : MonoBehaviour
{
    public Action onDateChanged;
    public TMP_Dropdown monthSelect;
    public TMP_Dropdown YearSelect;
    public int date;
    public int month;
    public int year;
    public GameObject DayButton;
    public RectTransform DaysHolder;
    public RectTransform CalenderUI;
    // Start is called before the first frame update
    void Start()
    {
        YearSelect.options.Clear();
        int maxyear = System.DateTime.Now.Year + 3;
        int startyear = 2000;

        for (int i = startyear; i <= maxyear; i++)
        {
            TMP_Dropdown.OptionData newYear = new();
            newYear.text = i.ToString();
            YearSelect.options.Add(newYear);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Dropdown index 0 maps to month 1, so index 11 gives 12.
        month = monthSelect.value + 1;
    }

    public void nextMonth()
    {
        // Wraps from the last option to the first without touching the year dropdown, so the year
        // stays the same.
        if (monthSelect.value == monthSelect.options.Count - 1)
        {
            monthSelect.value = 0;
        }
        else
        {
            monthSelect.value += 1;
        }
        UpdateCalender();
    }

    public void previousMonth()
    {
        if (monthSelect.value == 0)
        {
            monthSelect.value = monthSelect.options.Count - 1;
        }
        else
        {
            monthSelect.value -= 1;
        }
        UpdateCalender();
    }

    public void UpdateCalender()
    {
        //clear up the days child object

        for (int i = 0; i < DaysHolder.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays fixed during this
            // loop and every old button is covered.
            Destroy(DaysHolder.GetChild(i).gameObject);
        }

        // The year comes from the selected dropdown text, not the year field; Start and
        // OpenCalender fill that list with plain numbers, so int.Parse receives digits.
        int year = int.Parse(YearSelect.options[YearSelect.value].text);
        int month = monthSelect.value + 1; // dropdown index starts at 0
        int daysInMonth = DateTime.DaysInMonth(year, month);

        // DayOfWeek numbers Sunday 0, so a month starting on a Wednesday gets 3 blank cells and
        // day 1 lands in the fourth column.
        int gapDays = GetDayIndex(new DateTime(year, month, 1).DayOfWeek.ToString());

        //Create Missing Days to mantain alignment
        if (gapDays > 0)
        {
            for (int i = 0; i < gapDays; i++)
            {
                GameObject dayButton = Instantiate(DayButton);
                dayButton.transform.SetParent(DaysHolder, false);
                dayButton.GetComponent<Button>().interactable = false;
                // Blank cells are non-interactive with a fully transparent label, keeping
                // alignment without showing numbers.
                dayButton.GetComponent<DaySelect>().dayShow.color = new Color(0f, 0f, 0f, 0f);
            }
        }

        for (int i = 0; i < daysInMonth; i++)
        {
            GameObject dayButton = Instantiate(DayButton);
            dayButton.name = (i + 1).ToString() + "/" + month.ToString() + "/" + year.ToString();
            dayButton.transform.SetParent(DaysHolder, false);
            dayButton.GetComponent<DaySelect>().year = year;
            dayButton.GetComponent<DaySelect>().month = month;
            dayButton.GetComponent<DaySelect>().day = i + 1;
            dayButton.GetComponent<DaySelect>().dayShow.text = (i + 1).ToString();
            dayButton.GetComponent<DaySelect>().calender = this;
        }

        if (onDateChanged != null)
        {
            onDateChanged();
        }
    }

    /// <summary>
    /// Parses a day name case-insensitively to Sunday 0 through Saturday 6, or -1, which makes
    /// UpdateCalender add no blank cells.
    /// </summary>
    public int GetDayIndex(string dayName)
    {
        // Attempt to parse the input string to a DayOfWeek enum
        if (Enum.TryParse(dayName, true, out DayOfWeek dayOfWeek))
        {
            return (int)dayOfWeek;
        }
        else
        {
            // Return an error value if parsing fails
            return -1;
        }
    }
    public void SelectDate(int day, int month, int year)
    {
        date = day;
        this.month = month;
        this.year = year;
        gameObject.SetActive(false);
        if (onDateChanged != null)
        {
            onDateChanged();
        }
    }

    public void OpenCalender()
    {
        YearSelect.options.Clear();
        int maxyear = System.DateTime.Now.Year + 3;
        int startyear = 2000;

        for (int i = startyear; i <= maxyear; i++)
        {
            TMP_Dropdown.OptionData newYear = new();
            newYear.text = i.ToString();
            YearSelect.options.Add(newYear);
        }


        // The month field is 1-based and the dropdown 0-based.
        monthSelect.value = month - 1;


        for (int i = 0; i < YearSelect.options.Count; i++)
        {
            // If year is outside the listed range, no option matches and YearSelect.value is left
            // as it was.
            if (YearSelect.options[i].text == year.ToString())
            {
                Debug.Log("Found Year");
                YearSelect.value = i;
            }
        }

        UpdateCalender();
    }
}
