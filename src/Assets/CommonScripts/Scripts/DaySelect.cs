/*
 * Stores one calendar cell's date and hands it to iCalender on click.
 */
using TMPro;
using UnityEngine;

public class DaySelect : MonoBehaviour
{

    public int day, month, year;
    public TMP_Text dayShow;
    public iCalender calender;


    public void SelectDate()
    {
        calender.SelectDate(day, month, year);
    }
}
