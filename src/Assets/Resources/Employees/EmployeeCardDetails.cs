/*
 * Shows one employee's card with counts for the current month's attendance. When the card's
 * profile action is used, it fills a shared EmployeeUIPanel with that employee's profile. Start
 * finds the attendance entry keyed by the current year and reads, by reflection, the field named
 * after the current month. It tallies the status codes into four counters shown on the card.
 * SendProfile rebuilds the panel's task rows and resets its year and month dropdowns. It then
 * wires those dropdowns to either attendance reading or task checking, depending on SalaryType.
 */
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

public class EmployeeCardDetails : MonoBehaviour
{
    public TMP_Text EmployeeName;
    public TMP_Text Role;
    public TMP_Text PresentText;
    public TMP_Text AbsentText;
    public TMP_Text LeavesText;
    public TMP_Text OvertimeText;
    public AddEmployee.EmployeeDetails details;
    public GameObject EmployeeDetailspanel;
    public GameObject ShowAttendenceButton;
    public GameObject Employeeprofile;
    public EmployeeUIPanel EmployeeUIPanel;
    int Presentnumber;
    int absentnumber;
    int leaves;
    int overtime;
    public float UnitSalary;
    public float TotalSalary;
    public float CalculatedSalary;
    /// <summary>
    /// Collects the current month's entries, each a key mapped to a status code string; the
    /// counters below are computed from it.
    /// </summary>
    public Dictionary<string, string> datedictionary = new Dictionary<string, string>();

    private void Start()
    {


        foreach (var item in details.Attendence)
        {

            if (item.Key == System.DateTime.Now.Year.ToString())
            {
                // "MMMM" with the invariant culture gives English month names such as "March". The
                // lookup needs a public instance field with exactly that name on the year's value
                // object.
                var monthname = System.DateTime.Now.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture);
                var propertyInfo = item.Value.GetType().GetField(monthname, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                var monthdata = propertyInfo.GetValue(item.Value) as Dictionary<string, string>;
                // Only month data that exists and is a string dictionary is merged; otherwise the
                // counters stay at zero.
                if (monthdata != null) datedictionary.AddRange(monthdata);
                // Each value lands in at most one counter, and unrecognised codes are ignored. For
                // example, the values P, P, A, PL and OT give present 2, absent 1, leaves 1 and
                // overtime 1.
                foreach (var property in datedictionary)
                {
                    if (property.Value == "P")
                    {
                        Presentnumber += 1;
                    }
                    if (property.Value == "A")
                    {
                        absentnumber += 1;
                    }

                    if (property.Value == "UPL" || property.Value == "PL" || property.Value == "X")
                    {
                        leaves += 1;
                    }
                    if (property.Value == "OT")
                    {
                        overtime += 1;
                    }
                }
            }

        }
        PresentText.text = Presentnumber.ToString();
        AbsentText.text = absentnumber.ToString();
        LeavesText.text = leaves.ToString();
        OvertimeText.text = overtime.ToString();
    }

    public void SendProfile()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed during this loop
        // and every old task row is removed.
        for (int i = 0; i < EmployeeUIPanel.TasksChilHolder.childCount; i++)
        {
            Destroy(EmployeeUIPanel.TasksChilHolder.GetChild(i).gameObject);
        }

        EmployeeDetailspanel.SetActive(false);
        ShowAttendenceButton.SetActive(false);
        Employeeprofile.SetActive(true);
        EmployeeUIPanel.EmployeeDetails = details;
        EmployeeUIPanel.EmployeeName.text = details.LegalName;
        EmployeeUIPanel.Employeetitle.text = details.LegalName;
        EmployeeUIPanel.Role.text = details.Role;
        EmployeeUIPanel.AllowedPaidLeaves.text = details.PaidLeaves;
        EmployeeUIPanel.MobileNumber.text = details.MobileNumber;
        EmployeeUIPanel.Salary.text = details.Salary;
        string timing = details.FromTime + " To " + details.ToTime;
        EmployeeUIPanel.Time.text = timing;
        EmployeeUIPanel.SalaryCycle.text = details.SalaryDate;
        if (details.PredefinedTasks != null)
        {
            foreach (var task in details.PredefinedTasks)
            {
                GameObject taskobj = Instantiate(EmployeeUIPanel.EmployeeTasks, Vector3.zero, Quaternion.identity);
                // Passing false keeps the prefab's local layout, so the row is positioned relative
                // to the holder.
                taskobj.transform.SetParent(EmployeeUIPanel.TasksChilHolder, false);
                taskobj.GetComponent<UiTasks>().TaskName.text = task.Value.TaskName;
                taskobj.GetComponent<UiTasks>().TaskQuantity.text = "0";
                taskobj.GetComponent<UiTasks>().Salary.text = "0";
                taskobj.GetComponent<UiTasks>().taskinformation = task.Value;
            }
        }

        // The panel is shared by all cards. Clearing its listeners first stops handlers from
        // earlier profile openings stacking up.
        EmployeeUIPanel.year.onValueChanged.RemoveAllListeners();
        EmployeeUIPanel.month.onValueChanged.RemoveAllListeners();
        EmployeeUIPanel.year.options.Clear();
        List<TMP_Dropdown.OptionData> yearList = new List<TMP_Dropdown.OptionData>();
        // Builds 101 year options, with index 0 as the current year and index 100 as the year a
        // century earlier.
        for (int i = System.DateTime.Now.Year; i >= System.DateTime.Now.Year - 100; i--)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = i.ToString();
            yearList.Add(option);
            EmployeeUIPanel.year.options.Add(option);
        }

        int presentmonth = System.DateTime.Now.Month;
        // Dropdown indices are zero-based, so month 3 selects index 2.
        EmployeeUIPanel.month.value = presentmonth - 1;
        EmployeeUIPanel.month.RefreshShownValue();
        // Any SalaryType other than exactly "Job Based" takes the attendance path and hides the
        // task-editing controls.
        if (details.SalaryType != "Job Based")
        {
            EmployeeUIPanel.ScrollView.SetActive(false);
            EmployeeUIPanel.SaveButton.SetActive(false);
            EmployeeUIPanel.CalenderGameobject.SetActive(false);
            EmployeeUIPanel.DateText.SetActive(false);
            EmployeeUIPanel.year.onValueChanged.AddListener(EmployeeUIPanel.ReadAttendenceOntheBasisofCalender);
            EmployeeUIPanel.month.onValueChanged.AddListener(EmployeeUIPanel.ReadAttendenceOntheBasisofCalender);
            // Called once directly so the panel shows data before the user changes either
            // dropdown.
            EmployeeUIPanel.ReadAttendenceOntheBasisofCalender(3);
            EmployeeUIPanel.CheckPayslip();
        }
        else
        {
            EmployeeUIPanel.ScrollView.SetActive(true);
            EmployeeUIPanel.SaveButton.SetActive(true);
            EmployeeUIPanel.CalenderGameobject.SetActive(true);
            EmployeeUIPanel.DateText.SetActive(true);
            // Tasks are retrieved before CheckTasks is wired and called.
            EmployeeUIPanel.RetrieveTasks();
            EmployeeUIPanel.year.onValueChanged.AddListener(EmployeeUIPanel.CheckTasks);
            EmployeeUIPanel.month.onValueChanged.AddListener(EmployeeUIPanel.CheckTasks);
            EmployeeUIPanel.CheckTasks(3);
            EmployeeUIPanel.CheckPayslip();
        }

        // The earliest year and month holding data are stored on the panel for its own later use.
        var firstdataentry = EmployeeUIPanel.GetFirstNonNullMonthOfFirstYear(details);
        var year = firstdataentry.year;
        var month = firstdataentry.month;
        EmployeeUIPanel.firstyear = year;
        EmployeeUIPanel.firstmonth = month;
    }
}
