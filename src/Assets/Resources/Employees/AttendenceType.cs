/*
 * Queues and writes one day's attendance for one employee, keyed by a REST URL built from the
 * database base URL, user id, PhoneNumber, year, month and date. The Start coroutine waits until
 * addemployee is set, clears its shared Attendencetobesend map and only then hooks the dropdown,
 * so no change is queued before that map exists. Each later dropdown change stores an
 * AttendenceData under that URL. WriteAttendence PUTs the chosen text to the same URL, and
 * AddNewMonthAttendance fills the current month of employeeDetails with defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class AttendenceType : MonoBehaviour
{
    public TMP_Dropdown dropdown;
    public string date;
    public string AttendenceValue;
    public string PhoneNumber;
    public string year;
    public string month;
    public int dropdownvalue;
    public AddEmployee addemployee;
    public HorizontalChart chart;
    public AttendenceCard card;
    public AddEmployee.EmployeeDetails employeeDetails;
    
    public class AttendenceData
    {
        public string attendence;
        public AttendenceCard card;
        public AttendenceType type;
    }

    
    IEnumerator Start()
    {
        yield return new WaitUntil(() => addemployee != null);
        // The map belongs to addemployee, so this clear also drops entries queued by any other
        // AttendenceType that shares it.
        addemployee.Attendencetobesend.Clear();
        dropdown.onValueChanged.AddListener(UpdateAtendence);

    }
    /// <summary>
    /// The URL is the key, so repeated changes to the same day keep only the latest choice: picking
    /// A and then P for day 5 leaves one entry holding P.
    /// </summary>
    public void UpdateAtendence(int x)
    {
        var databaseUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + PhoneNumber + "/Attendence/" + year + "/" + month + "/" + date + ".json";

        AttendenceData data = new AttendenceData();
        // The option's display text is stored, not its index, so the label text is the value that
        // travels on.
        data.attendence = dropdown.options[dropdown.value].text;
        data.card = card;
        data.type = this;
        if (!addemployee.Attendencetobesend.ContainsKey(databaseUrl))
        {
            addemployee.Attendencetobesend.Add(databaseUrl, data);
        }
        else
        {
            addemployee.Attendencetobesend.Remove(databaseUrl);
            addemployee.Attendencetobesend.Add(databaseUrl, data);
        }
    }

    IEnumerator WriteAttendence()
    {
        AttendenceValue = dropdown.options[dropdown.value].text;

        var databaseUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + PhoneNumber + "/Attendence/" + year + "/" + month + "/" + date + ".json";

        // Quoting turns the body into a JSON string literal, e.g. P becomes "P", which the
        // Content-Type below declares as JSON.
        string data = "\"" + AttendenceValue + "\"";

        using (UnityWebRequest www = UnityWebRequest.Put(databaseUrl, data))
        {
            // Set the Content-Type header to application/json
            www.SetRequestHeader("Content-Type", "application/json");

            // Send the request and wait for a response
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                // Only on success is the dropdown redrawn and the employee data reloaded; a
                // failure logs and leaves both as they were.
                dropdown.RefreshShownValue();
                addemployee.GetEmployeeData();
            }
        }
        
    }

    public void AddNewMonthAttendance(string attendence, string date)
    {
        // Initialize if null
        if (employeeDetails.Attendence == null)
        {
            employeeDetails.Attendence = new Dictionary<string, AddEmployee.YearAttendance>();
        }

        string currentYear = DateTime.Now.Year.ToString();
        // MMMM yields the full month name in the current culture, e.g. March, and that exact text
        // is the field name looked up below; a name with no matching public instance field lands
        // in the error branch.
        string currentMonth = DateTime.Now.ToString("MMMM");

        // Ensure year exists
        if (!employeeDetails.Attendence.ContainsKey(currentYear))
        {
            employeeDetails.Attendence[currentYear] = new AddEmployee.YearAttendance();
        }

        var yearAttendance = employeeDetails.Attendence[currentYear];

        // Get the field for current month using reflection
        var monthField = typeof(AddEmployee.YearAttendance).GetField(currentMonth, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        if (monthField != null)
        {
            var monthDict = monthField.GetValue(yearAttendance) as Dictionary<string, string>;
            // A month with no dictionary yet gets a new one, stored back in the field so the days
            // added below are not held only by a local.
            if (monthDict == null)
            {
                // Initialize the month dictionary
                monthDict = new Dictionary<string, string>();
                monthField.SetValue(yearAttendance, monthDict);
            }

            // Get number of days in the current month
            int daysInMonth = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);

            // Only missing days are added and existing entries are kept; in February 2024 this
            // covers keys 1 to 29.
            for (int day = 1; day <= daysInMonth; day++)
            {
                string dayKey = day.ToString(); // "1", "2", ..., "31"
                if (!monthDict.ContainsKey(dayKey))
                {
                    monthDict[dayKey] = "P"; // Set as Present by default
                }
            }

            Debug.Log("Attendance initialized for " + currentMonth + " " + currentYear);
        }
        else
        {
            Debug.LogError("Field " + currentMonth + " not found in YearAttendance class.");
        }
    }
}
