/*
 * Counts an employee's attendance marks and sums task quantities and earnings for the period
 * picked in the month and year dropdowns or the calendar. It also shows or hides the payslip
 * button. The period text is the year plus the month, with the day added for a calendar date, and
 * it is matched against task keys as a prefix. Month names come from the invariant culture and
 * select YearAttendance fields by reflection.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

// The employee detail panel, filled by EmployeeCardDetails.SendProfile: attendance counts of the chosen
// month and year, or for a job based employee the recorded tasks of the chosen month or calendar day.
// Tasks are kept under EmployeeDetails.Tasks with timestamp keys (yyyyMMdd...), payslips under PaySlip by yyyyMM.
public class EmployeeUIPanel : MonoBehaviour
{
    public AddEmployee.EmployeeDetails EmployeeDetails;

    public TMP_Text EmployeeName;
    public TMP_Text Employeetitle;
    public TMP_Text Role;
    public TMP_Text AllowedPaidLeaves;
    public TMP_Text MobileNumber;
    public TMP_Text Salary;
    public TMP_Text Time;
    public TMP_Text SalaryCycle;

    public TMP_Dropdown month;
    public TMP_Dropdown year;
    public int firstyear;
    public int firstmonth;

    [Header("Attendance")]
    public TMP_Text PresentText;
    public TMP_Text AbsentText;
    public TMP_Text LeavesText;
    public TMP_Text OvertimeText;

    [Header("Tasks")]
    public GameObject ScrollView;
    public GameObject SaveButton;
    public GameObject CalenderGameobject;
    public GameObject DateText;
    public GameObject EmployeeTasks;
    public Transform TasksChilHolder;

    [Header("Payslip")]
    public GameObject PayslipButton;

    public void ReadAttendenceOntheBasisofCalender(int index)
    {
        Dictionary<string, string> days = null;

        // The year key is the selected option's text. A year with no entry leaves days null, so
        // every count shows 0.
        if (EmployeeDetails.Attendence != null && EmployeeDetails.Attendence.TryGetValue(year.options[year.value].text, out AddEmployee.YearAttendance yearAttendance))
        {
            // Dropdown index 0 becomes month 1, whose name "January" is read as a field of
            // YearAttendance. A month never recorded gives null, so its counts show 0.
            days = typeof(AddEmployee.YearAttendance).GetField(MonthName(month.value + 1)).GetValue(yearAttendance) as Dictionary<string, string>;
        }

        List<string> values = days != null ? days.Values.ToList() : new List<string>();

        PresentText.text = values.Count(value => value == "P").ToString();
        AbsentText.text = values.Count(value => value == "A").ToString();
        // Paid and unpaid leave are counted together.
        LeavesText.text = values.Count(value => value == "PL" || value == "UPL").ToString();
        OvertimeText.text = values.Count(value => value == "OT").ToString();
    }

    public void RetrieveTasks()
    {
        CalenderInput date = CalenderGameobject.GetComponent<CalenderInput>();

        // A day's period is the year followed by the month and day, each passed through
        // GetDoubleDigitFromSingle. It is longer than SelectedPeriod's text, so it matches only
        // that day's task keys.
        ShowTasks(date.year + ApplicationManager.instance.GetDoubleDigitFromSingle(date.month.ToString()) + ApplicationManager.instance.GetDoubleDigitFromSingle(date.day.ToString()));
    }

    /// <summary>
    /// The index from the dropdown event is not used; the period is read fresh from both dropdowns.
    /// </summary>
    public void CheckTasks(int index)
    {
        ShowTasks(SelectedPeriod());
    }

    public void CheckPayslip()
    {
        // Shown only when a payslip is stored under exactly the selected year-and-month key.
        PayslipButton.SetActive(EmployeeDetails.PaySlip != null && EmployeeDetails.PaySlip.ContainsKey(SelectedPeriod()));
    }

    public (int year, int month) GetFirstNonNullMonthOfFirstYear(AddEmployee.EmployeeDetails details)
    {
        if (details.Attendence != null && details.Attendence.Count > 0)
        {
            // Keys are ordered as numbers, so a key that is not an integer throws here.
            string firstYear = details.Attendence.Keys.OrderBy(int.Parse).First();

            for (int i = 1; i <= 12; i++)
            {
                if (typeof(AddEmployee.YearAttendance).GetField(MonthName(i)).GetValue(details.Attendence[firstYear]) != null)
                {
                    // Gives the earliest year and its first month that has a day dictionary. (0,
                    // 0) means nothing was found in that year or there is no attendance at all.
                    return (int.Parse(firstYear), i);
                }
            }
        }

        return (0, 0);
    }

    // Quantity and earnings of each task row, summed over the task records whose key starts with the period
    void ShowTasks(string period)
    {
        // Each child of TasksChilHolder is one task row, and its totals are rebuilt from all
        // records.
        for (int i = 0; i < TasksChilHolder.childCount; i++)
        {
            UiTasks task = TasksChilHolder.GetChild(i).GetComponent<UiTasks>();
            double quantity = 0;
            double salary = 0;

            if (EmployeeDetails.Tasks != null)
            {
                foreach (var record in EmployeeDetails.Tasks)
                {
                    // With period "yyyyMM", every key starting with that month adds in. A record
                    // counts only if its TaskName equals the row's.
                    if (record.Key.StartsWith(period) && record.Value.TaskName == task.taskinformation.TaskName)
                    {
                        quantity += double.Parse(record.Value.NumberOfTasks);
                        salary += double.Parse(record.Value.Salary);
                    }
                }
            }

            // A row with no matching records shows 0 for both values.
            task.TaskQuantity.text = quantity.ToString();
            task.Salary.text = salary.ToString();
        }
    }

    string SelectedPeriod()
    {
        // Month index 2 gives "3", passed through GetDoubleDigitFromSingle and appended to the
        // year text.
        return year.options[year.value].text + ApplicationManager.instance.GetDoubleDigitFromSingle((month.value + 1).ToString());
    }

    static string MonthName(int monthNumber)
    {
        // English month names from the invariant culture, used as YearAttendance field names
        // whatever the user's culture.
        return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(monthNumber);
    }
}
