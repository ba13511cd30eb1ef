/*
 * Shows and edits one employee's attendance status for the day chosen in datesettings, using a
 * dropdown backed by a map of year to YearAttendance, whose month fields hold day-key to
 * status-code dictionaries. LoadAttendence and AttendenceOntheBasisofCalender find the selected
 * month's field by reflection, copy its entries into MonthDictionary and set the dropdown from the
 * day's code. ChangeDate then reads only that cached copy. When the year or month has no data,
 * WriteEveryDayAttendence PUTs a current month filled with "P" to the database, and
 * AddNewMonthAttendance mirrors it locally. Edits made in the dropdown are not sent here;
 * ChangeAttendence queues them on addEmployee, keyed by URL.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System;
using UnityEngine.UI;
using Unity.VisualScripting;

/// <summary>
/// Card for one employee in the mobile attendance list; employeedetails, datesettings and
/// addEmployee must be assigned before any load or change method runs, since all of them read these
/// without checks.
/// </summary>
public class EmployeeMobileAttendence : MonoBehaviour
{
    public TMP_Text Employeename;
    public TMP_Text Role;

    public Transform DatesChildHolder;

    public ScrollRect HorizontalScrollbar;

    public TMP_Dropdown AttendenceDropdown;

    public string date;

    public string AttendenceValue;

    /// <summary>
    /// Objects destroyed once LoadAttendence has handled the selected year.
    /// </summary>
    public List<GameObject> BadAttendence = new List<GameObject>();
    /// <summary>
    /// Cached day-key to status-code entries for the month last loaded; ChangeDate reads only this,
    /// so it must be filled before a date change within the month.
    /// </summary>
    public Dictionary<string, string> MonthDictionary = new Dictionary<string, string>();

    /// <summary>
    /// Used only by WriteEveryDayyearAttendence to build its URL; the other methods use
    /// employeedetails.MobileNumber.
    /// </summary>
    public string MobileNumber;

    public AddEmployee.EmployeeDetails employeedetails;

    public GameObject DatesShow;

    public AddEmployee addEmployee;

    public DateSettings datesettings;

    public AttendenceProfileMobile attendenceprofile;

    public GameObject AttendenceProfilePage;

    /// <summary>
    /// WriteEveryDayAttendence waits until this panel is active before it writes.
    /// </summary>
    public GameObject attendencemobilepanel;

   /// <summary>
   /// Shows the selected day's status on first load and attaches the change listener only at the
   /// end, so values set here are not queued as user edits.
   /// </summary>
   public void LoadAttendence()
   {
        if (employeedetails.Attendence != null)
        {
            // A year with no entry at all gets a fresh current month written, even though the loop
            // below then finds nothing for that year.
            if (!employeedetails.Attendence.ContainsKey(datesettings.year))
            {
                StartCoroutine(WriteEveryDayAttendence());
            }
            foreach (KeyValuePair<string, AddEmployee.YearAttendance> entry in employeedetails.Attendence)
            {
                string monthName = datesettings.month;
                // The month's dictionary lives in a public field of YearAttendance named exactly
                // as datesettings.month, so the month string must match a field name.
                var monthField = entry.Value.GetType().GetField(monthName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (entry.Key == datesettings.year)
                {
                    Dictionary<string, string> monthAttendance;
                    if (monthField.GetValue(entry.Value) != null)
                    {
                        monthAttendance = monthField.GetValue(entry.Value) as Dictionary<string, string>;
                        // Entries are merged into the cache before the day lookup, so ChangeDate
                        // can later switch days within this month without another read.
                        MonthDictionary.AddRange(monthAttendance);
                    }
                    else
                    {
                        monthAttendance = new Dictionary<string, string>();
                    }

                    // An empty or absent month is treated like a missing year: a full month of "P"
                    // is written and then added locally.
                    if(monthAttendance.Count <= 0)
                    {
                        Debug.Log("Month 0" + employeedetails.LegalName);
                        StartCoroutine(WriteEveryDayAttendence());
                     
                    }
                    else
                    {
                        foreach (KeyValuePair<string, string> dayEntry in monthAttendance)
                        {
                            if (dayEntry.Key == datesettings.fulldate)
                            {

                                // Status codes map to dropdown indices: X is 0, P 1, A 2, OT 3, PL
                                // 4, UPL 5, OFF 6; only X also locks the dropdown. An unknown code
                                // leaves the dropdown as it was.
                                if (dayEntry.Value == "X")
                                {
                                    AttendenceDropdown.value = 0;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = false;
                                }
                                if (dayEntry.Value == "P")
                                {
                                    // Mark employee as present
                                    AttendenceDropdown.value = 1;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;

                                }
                                if (dayEntry.Value == "A")
                                {
                                    // Mark employee as absent
                                    AttendenceDropdown.value = 2;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                if (dayEntry.Value == "OT")
                                {
                                    AttendenceDropdown.value = 3;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                if (dayEntry.Value == "PL")
                                {
                                    AttendenceDropdown.value = 4;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                if (dayEntry.Value == "UPL")
                                {
                                    AttendenceDropdown.value = 5;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                if (dayEntry.Value == "OFF")
                                {
                                    AttendenceDropdown.value = 6;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                // Day keys are unique in a dictionary, so the first match is the
                                // only one.
                                break;
                            }
                        }
                    }
                   
                    if (BadAttendence.Count > 0)
                    {
                        foreach (GameObject obj in BadAttendence)
                        {
                            Destroy(obj);
                        }
                    }
                    // Only the first entry matching the selected year is handled.
                    break;
                }
            }
        }
        AttendenceDropdown.onValueChanged.AddListener(ChangeAttendence);
   }

    /// <summary>
    /// Switches the shown day within the cached month; the listener is removed first because
    /// assigning value raises onValueChanged, which would otherwise queue the shown value as an
    /// edit. If the day is not in MonthDictionary, the dropdown keeps its previous value.
    /// </summary>
    public void ChangeDate()
    {
        AttendenceDropdown.onValueChanged.RemoveListener(ChangeAttendence);

        foreach (KeyValuePair<string, string> day in MonthDictionary)
        {
            if(datesettings.fulldate == day.Key)
            {
                // Same code-to-index mapping as in LoadAttendence.
                if (day.Value == "X")
                {
                    AttendenceDropdown.value = 0;
                    AttendenceDropdown.RefreshShownValue();
                    AttendenceDropdown.interactable = false;
                }
                if (day.Value == "P")
                {
                    // Mark employee as present
                    AttendenceDropdown.value = 1;
                    AttendenceDropdown.RefreshShownValue();
                    AttendenceDropdown.interactable = true;

                }
                if (day.Value == "A")
                {
                    // Mark employee as absent
                    AttendenceDropdown.value = 2;
                    AttendenceDropdown.RefreshShownValue();
                    AttendenceDropdown.interactable = true;
                }
                if (day.Value == "OT")
                {
                    AttendenceDropdown.value = 3;
                    AttendenceDropdown.RefreshShownValue();
                    AttendenceDropdown.interactable = true;
                }
                if (day.Value == "PL")
                {
                    AttendenceDropdown.value = 4;
                    AttendenceDropdown.RefreshShownValue();
                    AttendenceDropdown.interactable = true;
                }
                if (day.Value == "UPL")
                {
                    AttendenceDropdown.value = 5;
                    AttendenceDropdown.RefreshShownValue();
                    AttendenceDropdown.interactable = true;
                }
                if (day.Value == "OFF")
                {
                    AttendenceDropdown.value = 6;
                    AttendenceDropdown.RefreshShownValue();
                    AttendenceDropdown.interactable = true;
                }

                break;
            }
        }
        AttendenceDropdown.onValueChanged.AddListener(ChangeAttendence);
    }

    /// <summary>
    /// Reloads the cache and the dropdown after the calendar selection changes, with the listener
    /// detached for the same reason as in ChangeDate. Unlike LoadAttendence, it never writes
    /// missing data and instead shows index 0 with the dropdown locked.
    /// </summary>
    public void AttendenceOntheBasisofCalender()
    {
        // Clearing first keeps days from a previously selected month out of the cache.
        MonthDictionary.Clear();
        AttendenceDropdown.onValueChanged.RemoveListener(ChangeAttendence);

        if (employeedetails.Attendence != null)
        {
            Debug.Log(datesettings.fulldate);
            foreach (KeyValuePair<string, AddEmployee.YearAttendance> entry in employeedetails.Attendence)
            {
                if (entry.Key == datesettings.year)
                {

                    string monthName = datesettings.month;
                    var monthField = entry.Value.GetType().GetField(monthName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    Dictionary<string, string> monthAttendance;
                    if (monthField.GetValue(entry.Value) != null)
                    {
                        monthAttendance = monthField.GetValue(entry.Value) as Dictionary<string, string>;
                        MonthDictionary.AddRange(monthAttendance);
                    }
                    else
                    {
                        monthAttendance = new Dictionary<string, string>();
                    }

                    // A month with entries shows the day's code; a day key not found leaves the
                    // dropdown unchanged.
                    if (monthAttendance.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> dayEntry in monthAttendance)
                        {
                            if (dayEntry.Key == datesettings.fulldate)
                            {
                                
                                // Same code-to-index mapping as in LoadAttendence.
                                if (dayEntry.Value == "X")
                                {
                                    Debug.Log("I am Updating");
                                    AttendenceDropdown.value = 0;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = false;
                                }
                                if (dayEntry.Value == "P")
                                {
                                    // Mark employee as present
                                    AttendenceDropdown.value = 1;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;

                                }
                                if (dayEntry.Value == "A")
                                {
                                    // Mark employee as absent
                                    AttendenceDropdown.value = 2;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                if (dayEntry.Value == "OT")
                                {
                                    AttendenceDropdown.value = 3;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                if (dayEntry.Value == "PL")
                                {
                                    AttendenceDropdown.value = 4;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                if (dayEntry.Value == "UPL")
                                {
                                    AttendenceDropdown.value = 5;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                if (dayEntry.Value == "OFF")
                                {
                                    AttendenceDropdown.value = 6;
                                    AttendenceDropdown.RefreshShownValue();
                                    AttendenceDropdown.interactable = true;
                                }
                                break;
                            }
                        }
                   
                    }
                    else
                    {
                        // An empty month shows index 0, locked, so nothing can be queued for it.
                        AttendenceDropdown.value = 0;
                        AttendenceDropdown.RefreshShownValue();
                        AttendenceDropdown.interactable = false;
                    }
                    break;
                }
                else
                {
                    // Each entry of another year resets to index 0, locked; a later entry matching
                    // the year overwrites this, so the reset sticks only when no year matches.
                    AttendenceDropdown.value = 0;
                    AttendenceDropdown.RefreshShownValue();
                    AttendenceDropdown.interactable = false;
                }
            }
        }

        AttendenceDropdown.onValueChanged.AddListener(ChangeAttendence);

    }

    /// <summary>
    /// Writes a default month for the current date (DateTime.Now), not for the date in
    /// datesettings, and does so only after the panel becomes visible.
    /// </summary>
    public IEnumerator WriteEveryDayAttendence()
    {
        yield return new WaitUntil(() => attendencemobilepanel.activeSelf == true);

        // The path ends in year/MonthName.json; the month name comes from "MMMM" in the current
        // culture, so it only lines up with YearAttendance fields when that culture gives the same
        // names.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + employeedetails.MobileNumber + "/Attendence/" + System.DateTime.Now.Year.ToString() + "/" + System.DateTime.Now.ToString("MMMM") + ".json";

        Dictionary<string, string> MyMonthDictionary = new Dictionary<string, string>();

        // One entry per day of the current month, for example 1 through 30 for a 30-day month, all
        // set to "P".
        for (int i = 1; i <= System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month); i++)
        {
            string value = "P";
            // Days 1 to 9 get a leading zero and the month gets none: day 7 of month 9 gives
            // "07-9-" followed by the year, day 12 gives "12-9-" and the year.
            if (i.ToString().Length == 1)
            {
                string key = "0" + i.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Year.ToString();
                MyMonthDictionary.Add(key, value);
            }
            else
            {
                string key = i.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Year.ToString();
                MyMonthDictionary.Add(key, value);


            }


        }

        // The JSON body is a flat object of day keys to codes, and a PUT replaces whatever was
        // stored at that month path.
        string json = JsonConvert.SerializeObject(MyMonthDictionary);

        // Use UnityWebRequest for the PUT request
        using (UnityWebRequest www = UnityWebRequest.Put(url, json))
        {
            www.SetRequestHeader("Content-Type", "application/json"); // Set the content type

            // Send the request and wait for the response
            yield return www.SendWebRequest();

            // Check if the request was successful
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                // After a successful write the dropdown shows index 1 (P), matching the written
                // default.
                AttendenceDropdown.value = 1;
                AttendenceDropdown.RefreshShownValue();

                // Mirrors the written month into employeedetails and MonthDictionary, so the local
                // data agrees with the database without another read.
                AddNewMonthAttendance();
            }
        }

    }

    /// <summary>
    /// Same write as WriteEveryDayAttendence, but it starts at once without waiting for the panel
    /// and takes the phone number from the MobileNumber field.
    /// </summary>
    public IEnumerator WriteEveryDayyearAttendence()
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + MobileNumber + "/Attendence/" + System.DateTime.Now.Year.ToString() + "/" + System.DateTime.Now.ToString("MMMM") + ".json";

        Dictionary<string, string> MyMonthDictionary = new Dictionary<string, string>();

        for (int i = 1; i <= System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month); i++)
        {
            string value = "P";
            if (i.ToString().Length == 1)
            {
                string key = "0" + i.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Year.ToString();
                MyMonthDictionary.Add(key, value);
            }
            else
            {
                string key = i.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Year.ToString();
                MyMonthDictionary.Add(key, value);
            }
        }

        string json = JsonConvert.SerializeObject(MyMonthDictionary);

        // Use UnityWebRequest for the PUT request
        using (UnityWebRequest www = UnityWebRequest.Put(url, json))
        {
            www.SetRequestHeader("Content-Type", "application/json"); // Set the content type

            // Send the request and wait for the response
            yield return www.SendWebRequest();

            // Check if the request was successful
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                AttendenceDropdown.value = 1;
                AttendenceDropdown.RefreshShownValue();

                AddNewMonthAttendance();
            }
        }

    }

    /// <summary>
    /// Makes sure employeedetails has the current year and month, creating the dictionary, year
    /// entry and month dictionary as needed. Days already present keep their codes and only missing
    /// days get "P", so calling it again is harmless to existing data.
    /// </summary>
    public void AddNewMonthAttendance()
    {
        if (employeedetails.Attendence == null)
        {
            employeedetails.Attendence = new Dictionary<string, AddEmployee.YearAttendance>();
        }

        string year = System.DateTime.Now.Year.ToString();
        string month = System.DateTime.Now.ToString("MMMM"); // Get the month name dynamically

        if (!employeedetails.Attendence.ContainsKey(year))
        {
            employeedetails.Attendence[year] = new AddEmployee.YearAttendance();
        }

        AddEmployee.YearAttendance yearAttendance = employeedetails.Attendence[year];

        // Get the FieldInfo for the month field in YearAttendance
        System.Reflection.FieldInfo monthField = typeof(AddEmployee.YearAttendance).GetField(month, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

        if(monthField != null)
        {
            Dictionary<string, string> monthAttendance = monthField.GetValue(yearAttendance) as Dictionary<string, string>;
            if (monthAttendance == null)
            {
                monthAttendance = new Dictionary<string, string>();
                // A newly created dictionary is stored back into the field so the filled days
                // persist in yearAttendance.
                monthField.SetValue(yearAttendance, monthAttendance);
            }

            // Add entries for each day of the month
            int daysInMonth = System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month);
            for (int day = 1; day <= daysInMonth; day++)
            {
                // Format "00" gives the same keys as the write coroutines, so local and stored
                // keys match; for example day 3 becomes "03".
                string key = day.ToString("00") + "-" + System.DateTime.Now.Month + "-" + System.DateTime.Now.Year; // the day's key, as the lookups use it (dd-M-yyyy)
                if (!monthAttendance.ContainsKey(key))
                {
                    // If the entry does not exist, assign default status "P" (present)
                    monthAttendance[key] = "P";
                }
            }

            // Log message after adding attendance data
            Debug.Log("Attendance initialized for " + month + " " + year);
            // Adds the current month to the cache used by ChangeDate.
            MonthDictionary.AddRange(monthAttendance);
        }
        else
        {
            Debug.LogError("Field " + month + " not found in YearAttendance class.");
        }
    }


    /// <summary>
    /// A queued edit: the status text chosen and the card that produced it, stored in
    /// addEmployee.AttendencetobesendMobile.
    /// </summary>
    public class AttendenceData
    {
        public string attendence;
        public EmployeeMobileAttendence card;
    }

    /// <summary>
    /// Queues the dropdown's current status for the selected day instead of sending it. The path is
    /// year/month/day-key.json, so one key identifies one employee-day, and replacing an existing
    /// key keeps only the latest choice. The int argument is ignored; the text comes from the
    /// option at AttendenceDropdown.value.
    /// </summary>
    public void ChangeAttendence(int x)
    {
        Debug.Log("Changing");
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + employeedetails.MobileNumber + "/Attendence/" + datesettings.year + "/" + datesettings.month + "/" + datesettings.fulldate + ".json";

        AttendenceData data = new AttendenceData();
        // Stores the option's display text, so the option labels must read exactly as the status
        // codes the loaders compare against.
        data.attendence = AttendenceDropdown.options[AttendenceDropdown.value].text;
        data.card = this;

        if (!addEmployee.AttendencetobesendMobile.ContainsKey(url))
        {
            addEmployee.AttendencetobesendMobile.Add(url, data);
        }
        else
        {
            addEmployee.AttendencetobesendMobile.Remove(url);
            addEmployee.AttendencetobesendMobile.Add(url, data);

        }
    }

    /// <summary>
    /// Opens the profile page and copies this employee's details into it. The photo is downloaded
    /// only when ProfilePhoto is set, otherwise the old texture is cleared so another employee's
    /// image is not shown.
    /// </summary>
    public void SendInformation()
    {
        AttendenceProfilePage.SetActive(true);
        attendenceprofile.EmployeeName.text = employeedetails.LegalName;
        attendenceprofile.RoleText.text = employeedetails.Role;
        attendenceprofile.SalaryText.text = employeedetails.Salary;
        attendenceprofile.PhoneNumberText.text = employeedetails.MobileNumber;
        attendenceprofile.FromTimeText.text = employeedetails.FromTime;
        attendenceprofile.ToTimeText.text = employeedetails.ToTime;
        attendenceprofile.SalaryCycleTExt.text = employeedetails.SalaryDate;
        attendenceprofile.AllowedPaidLeavesText.text = employeedetails.PaidLeaves;
        attendenceprofile.employeedetails = employeedetails;

        if (attendenceprofile.employeedetails.ProfilePhoto != null)
        {
            StartCoroutine(attendenceprofile.DownloadImageFromFTP());
        }
        else
        {
            attendenceprofile.EmployeeProfileImage.texture = null;
        }

        // Runs after employeedetails is assigned to the profile, since CalculateDays works from
        // that record.
        attendenceprofile.CalculateDays();

    }
}
