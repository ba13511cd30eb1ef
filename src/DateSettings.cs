using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DateSettings : MonoBehaviour
{
    public string Date;
    public string month;
    public string shortmonth;
    public string monthindex;
    public string year;
    public string fulldate;

    public TMP_Text MonthDropdownText;

    public TMP_Text YearDropdownText;

    public TMP_Text FullDate;

    public List<string> Dates = new List<string>();

    public Transform AttendenceChildHolder;

    // Start is called before the first frame update
    void Start()
    {
        monthindex = System.DateTime.Now.Month.ToString();
        month = System.DateTime.Now.ToString("MMMM");
        MonthDropdownText.text = month;
        shortmonth = month.Substring(0, 3);
        year = System.DateTime.Now.Year.ToString();
        YearDropdownText.text = year;
        Date = System.DateTime.Now.Day.ToString();

        if (Date.Length == 1)
        {
            Date = "0" + Date;

        }
        fulldate = Date + "-" + monthindex + "-" + year;
        string DateFulldd = Date + " " + shortmonth + " " + year;
        FullDate.text = DateFulldd;
        for (int i = 1; i <= System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month); i++)
        {
            if (i.ToString().Length == 1)
            {
                string dd = "0" + i.ToString() + "-" + monthindex + "-" + year;

                Dates.Add(dd);
            }
            else
            {
                string dd = i.ToString() + "-" + monthindex + "-" + year;

                Dates.Add(dd);
            }
        }
    }

  

    public void Restart()
    {
        Dates.Clear();
        Debug.Log("DateChange");
        monthindex = System.DateTime.Now.Month.ToString();
        month = System.DateTime.Now.ToString("MMMM");
        MonthDropdownText.text = month;
        shortmonth = month.Substring(0, 3);
        year = System.DateTime.Now.Year.ToString();
        Date = System.DateTime.Now.Day.ToString();
        if (Date.Length == 1)
        {
            Date = "0" + Date;
        }
        YearDropdownText.text = year;
        fulldate = Date + "-" + monthindex + "-" + year;
        string DateFulldd = Date + " " + shortmonth + " " + year;
        FullDate.text = DateFulldd;
        for (int i = 1; i <= System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month); i++)
        {
            if (i.ToString().Length == 1)
            {
                string dd = "0" + i.ToString() + "-" + monthindex + "-" + year;
                Dates.Add(dd);
            }
            else
            {
                string dd = i.ToString() + "-" + monthindex + "-" + year;
                Dates.Add(dd);
            }
        }
    }

    public void MonthChange()
    {
        Dates.Clear();
        if (Date.Length == 1)
        {
            Date = "0" + Date;

        }

        int DATE = int.Parse(Date);
        int _year = int.Parse(year);
        int month = int.Parse(monthindex);

        int dayofthemonth = System.DateTime.DaysInMonth(_year, month);
        if(DATE > dayofthemonth)
        {
            Date = dayofthemonth.ToString();
        }

        fulldate = Date + "-" + monthindex + "-" + year;
        string DateFulldd = Date + " " + shortmonth + " " + year;
        FullDate.text = DateFulldd;
        for (int i = 1; i <= System.DateTime.DaysInMonth(int.Parse(year), int.Parse(monthindex)); i++)
        {
            if (i.ToString().Length == 1)
            {
                string dd = "0" + i.ToString() + "-" + monthindex + "-" + year;
                Dates.Add(dd);
            }
            else
            {
                string dd = i.ToString() + "-" + monthindex + "-" + year;
                Dates.Add(dd);
            }
        }
        for (int i = 0; i < AttendenceChildHolder.childCount; i++)
        {
            AttendenceChildHolder.GetChild(i).gameObject.GetComponent<EmployeeMobileAttendence>().AttendenceOntheBasisofCalender();
        }
    }

    public void NextDate()
    {
        int index = 0;

        // Find the index of the current fulldate in the Dates list
        for (int i = 0; i < Dates.Count; i++)
        {
            if (Dates[i] == fulldate)
            {
                index = i;
            }
        }

        // If the current date is not the last one, get the next date
        if (index < Dates.Count - 1)
        {
            fulldate = Dates[index + 1];
        }
        else
        {
            // If it's the last date, loop back to the first date
            fulldate = Dates[0];
        }

        // Extract the day portion (before the first '-')
        int dayIndex = fulldate.IndexOf('-');
        Date = fulldate.Substring(0, dayIndex);  // Day part

        // Update the displayed full date
        FullDate.text = fulldate.Substring(0, dayIndex) + " " + shortmonth + " " + year;

        // Update each employee's attendance card with the new date
        for (int i = 0; i < AttendenceChildHolder.childCount; i++)
        {
            AttendenceChildHolder.GetChild(i).gameObject.GetComponent<EmployeeMobileAttendence>().ChangeDate();
        }
    }


    public void PrevDate()
    {
        int index = 0;

        // Find the index of the current fulldate in the Dates list
        for (int i = 0; i < Dates.Count; i++)
        {
            if (Dates[i] == fulldate)
            {
                index = i;
            }
        }

        // If the current date is not the first one, get the previous date
        if (index > 0)
        {
            fulldate = Dates[index - 1];
        }
        else
        {
            // If it's the first date, loop back to the last date
            fulldate = Dates[Dates.Count - 1];
        }

        // Extract the day portion (before the first '-')
        int dayIndex = fulldate.IndexOf('-');
        Date = fulldate.Substring(0, dayIndex);  // Day part

        // Update the displayed full date
        FullDate.text = fulldate.Substring(0, dayIndex) + " " + shortmonth + " " + year;

        // Update each employee's attendance card with the new date
        for (int i = 0; i < AttendenceChildHolder.childCount; i++)
        {
            AttendenceChildHolder.GetChild(i).gameObject.GetComponent<EmployeeMobileAttendence>().ChangeDate();
        }
    }


}
