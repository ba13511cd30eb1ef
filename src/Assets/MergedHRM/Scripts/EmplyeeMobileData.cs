/*
 * Shows one employee's attendance summary on mobile and opens that employee's profile page.
 * CalculateDays counts this month's "P" marks from the details record and shows them beside the
 * month's length. SendInformation copies the same record into the profile page and has the page
 * load the photo and count days itself. The details field must be set before either method runs.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EmployeeMobileData : MonoBehaviour
{
    public TMP_Text EmployeeName;
    public TMP_Text EmployeeRole;
    public TMP_Text TotalDays;
    public TMP_Text PresentText;
    public int presentdays;
    public AddEmployee.EmployeeDetails details;

    public AttendenceProfileMobile attendenceprofile;
    public GameObject AttendenceProfilePage;
    public void CalculateDays()
    {
        if (details.Attendence != null)
        {
            foreach (var key in details.Attendence)
            {
                // The invariant culture always gives the English full month name, such as "March",
                // which must match a public field on the year entry's type.
                var monthName = System.DateTime.Now.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture);

                var ss = key.Value.GetType().GetField(monthName, BindingFlags.Public | BindingFlags.Instance);
                // Attendence keys are year strings, so only the entry for the current year is
                // read.
                if (key.Key == System.DateTime.Now.Year.ToString())
                {
                    Dictionary<string, string> dateWisedata;
                    if (ss.GetValue(key.Value) != null)
                    {
                        dateWisedata = ss.GetValue(key.Value) as Dictionary<string, string>;

                    }
                    else
                    {
                        dateWisedata = new Dictionary<string, string>();
                    }
                    if (dateWisedata.Count > 0)
                    {
                        foreach (var value in dateWisedata)
                        {
                            // Only values exactly "P" count, and they add onto whatever
                            // presentdays already holds.
                            if (value.Value == "P")
                            {
                                presentdays++;
                            }
                        }

                        PresentText.text = presentdays.ToString();
                        // This shows the calendar length of the current month (28 to 31). Both
                        // labels change only when this month has at least one entry.
                        TotalDays.text = System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month).ToString();
                    }
                }
            }
        }

    }

    public void SendInformation()
    {
        AttendenceProfilePage.SetActive(true);
        attendenceprofile.EmployeeName.text = details.LegalName;
        attendenceprofile.RoleText.text = details.Role;
        attendenceprofile.SalaryText.text = details.Salary;
        attendenceprofile.PhoneNumberText.text = details.MobileNumber;
        attendenceprofile.FromTimeText.text = details.FromTime;
        attendenceprofile.ToTimeText.text = details.ToTime;
        attendenceprofile.SalaryCycleTExt.text = details.SalaryDate;
        attendenceprofile.AllowedPaidLeavesText.text = details.PaidLeaves;
        attendenceprofile.employeedetails = details;
        if (attendenceprofile.employeedetails.ProfilePhoto != null)
        {
            // The download coroutine runs on this component rather than on the profile page.
            StartCoroutine(attendenceprofile.DownloadImageFromFTP());
        }
        else
        {
            attendenceprofile.EmployeeProfileImage.texture = null;
        }


        attendenceprofile.CalculateDays();

    }
}
