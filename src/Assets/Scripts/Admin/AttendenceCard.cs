/*
 * Builds the per-day attendance grid for one employee and the month chosen in MonthDropdown and
 * YearDropdown, and totals that month's pay and status counts. LoadAttendenceDate and
 * LoadAttendenceOnTheBasisofCalender both work out a day rate from employeedetails. They then
 * fetch the month's date-to-status dictionary from employeedetails.Attendence by reflecting on a
 * YearAttendance field named after the month, and instantiate one DatesShow row per day. When the
 * selected month or year has no stored data, LoadAttendenceDate starts a coroutine that PUTs a
 * full month of default statuses to the remote database, builds the rows, and then mirrors that
 * month into employeedetails through AddNewMonthAttendance. Salary, UnitSalary, TotalSalary and
 * the six counters in chart.chartElements are the state these methods share.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static AddEmployee;
using Debug = UnityEngine.Debug;

public class AttendenceCard : MonoBehaviour
{
    public TMP_Text Employeename;
    public TMP_Text Role;
    /// <summary>
    /// Parent of the per-day rows; LoadAttendenceOnTheBasisofCalender empties it before rebuilding,
    /// the other paths only add to it.
    /// </summary>
    public Transform DatesChildHolder;
    public ScrollRect HorizontalScrollbar;

    /// <summary>
    /// Option text may carry a prefix before the month name; the code keeps the text from its first
    /// letter on, and that remainder must be a full English month name that also names a public
    /// field of YearAttendance.
    /// </summary>
    public TMP_Dropdown MonthDropdown;
    /// <summary>
    /// Option text must be a four-digit year: it is parsed with the format yyyy and also compared
    /// as a plain string with the keys of employeedetails.Attendence.
    /// </summary>
    public TMP_Dropdown YearDropdown;

    public string date;
    public string AttendenceValue;
    /// <summary>
    /// Employee key used as a segment of the database path and handed to each row as PhoneNumber.
    /// </summary>
    public string MobileNumber;

    /// <summary>
    /// Source of the salary settings, shift times and year-keyed attendance; AddNewMonthAttendance
    /// writes new months into its Attendence dictionary.
    /// </summary>
    public EmployeeDetails employeedetails;
    /// <summary>
    /// Prefab instantiated once per day; it must carry an AttendenceType component, whose fields
    /// and dropdown are set right after instantiation.
    /// </summary>
    public GameObject DatesShow;
    /// <summary>
    /// Supplies DefatultAttendenceDropdown, which picks the default status for a month of a new
    /// year, and is passed on to every row.
    /// </summary>
    public AddEmployee addEmployee;

    /// <summary>
    /// Six counters indexed 0 to 5, for P, A, OT, PL, UPL and OFF in that order.
    /// </summary>
    public HorizontalChart chart;




    /// <summary>
    /// Base pay parsed from employeedetails.Salary in LoadAttendenceDate; the calendar reload
    /// reuses it without parsing, so LoadAttendenceDate must have run first.
    /// </summary>
    public float Salary;
    /// <summary>
    /// Pay credited per paid day: a monthly share spread over the selected month's days, or for
    /// Hourly the rate times the shift length.
    /// </summary>
    public float UnitSalary;
    /// <summary>
    /// Sum of UnitSalary over the days marked P, OT, PL or OFF; days marked A, UPL or X add
    /// nothing.
    /// </summary>
    public float TotalSalary;
    void Start()
    {

    }

    /// <summary>
    /// First load of the selected month: computes UnitSalary, then either builds rows from stored
    /// data or starts a coroutine that creates the month. It neither zeroes the chart counters and
    /// TotalSalary nor clears DatesChildHolder, so its tallies add to whatever those already hold.
    /// </summary>
    public void LoadAttendenceDate()
    {
        // float.Parse reads the string in the current culture and throws FormatException if it is
        // not a number.
        Salary = float.Parse(employeedetails.Salary);
        // Index of the first letter in the month option text: for an option "03 March" the first
        // letter M is at index 3, so Substring(3) gives "March". With no letter at all, IndexOf
        // returns -1 and the Substring calls below throw.
        int IndexInMonth = MonthDropdown.options[MonthDropdown.value].text.IndexOf(MonthDropdown.options[MonthDropdown.value].text.FirstOrDefault(char.IsLetter));
        if (employeedetails.SalaryType == "Monthly")
        {
            // Monthly: the salary spread over the days of the selected month, e.g. 3000 over a
            // 30-day month gives 100 per day.
            UnitSalary = Salary / DateTime.DaysInMonth(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month);
        }
        if (employeedetails.SalaryType == "Yearly")
        {
            // Yearly: one twelfth of the salary spread over the month's days, e.g. 36000 / 12 =
            // 3000, over 30 days gives 100.
            UnitSalary = (Salary / 12) / DateTime.DaysInMonth(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month);
        }
        if (employeedetails.SalaryType == "Weekly")
        {
            // Weekly: four weeks of pay spread over the month's days, e.g. 700 * 4 = 2800 over a
            // 28-day month gives 100.
            UnitSalary = (Salary * 4) / DateTime.DaysInMonth(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month);
        }
        if (employeedetails.SalaryType == "Bi-Weekly")
        {
            // Bi-Weekly: two periods of pay over the month's days, e.g. 1500 * 2 = 3000 over 30
            // days gives 100. A SalaryType matching none of the five strings leaves UnitSalary at
            // its previous value.
            UnitSalary = (Salary * 2) / DateTime.DaysInMonth(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month);
        }
        if (employeedetails.SalaryType == "Hourly")
        {
            // Adding 24 and then taking modulo 24 keeps the span between 0 and 24 hours, also
            // across midnight: 22:00 to 06:00 gives -16 + 24 = 8, 09:00 to 17:00 gives 32 % 24 =
            // 8, and equal times give 0.
            UnitSalary = Salary * (float)(((DateTime.Parse(employeedetails.ToTime, CultureInfo.InvariantCulture) - DateTime.Parse(employeedetails.FromTime, CultureInfo.InvariantCulture)).TotalHours + 24) % 24); // the rate times the hours from FromTime to ToTime
        }

        // A null Attendence skips everything, so no rows are built and no coroutine starts.
        if (employeedetails.Attendence != null)
        {
            // Walks the year entries looking for the selected year and stops after handling it or
            // after starting the year-creation coroutine.
            foreach (KeyValuePair<string, YearAttendance> item in employeedetails.Attendence)
            {
                string monthname = MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth);
                // Finds the YearAttendance field whose name equals the month text; if no field has
                // that name, field is null and the GetValue call below throws.
                FieldInfo field = item.Value.GetType().GetField(monthname, BindingFlags.Public | BindingFlags.Instance);
                if (item.Key == YearDropdown.options[YearDropdown.value].text)
                {


                    Dictionary<string, string> dict;
                    // A month field that was never filled is null and is handled as an empty
                    // month.
                    if (field.GetValue(item.Value) != null)
                    {
                        dict = field.GetValue(item.Value) as Dictionary<string, string>;
                    }
                    else
                    {
                        dict = new Dictionary<string, string>();

                    }
                    // An empty month is created remotely, with every day present, by
                    // WriteEveryDayAttendence, which builds the rows only after its request
                    // succeeds.
                    if (dict.Count <= 0)

                    {
                        StartCoroutine(WriteEveryDayAttendence());
                    }
                    else
                    {
                        // One row per stored day in the dictionary's enumeration order; the status
                        // code picks the dropdown index, the chart counter and whether the day is
                        // paid.
                        foreach (var dates in dict)
                        {
                            GameObject obj = Instantiate(DatesShow, Vector3.zero, Quaternion.identity);
                            // Passing false keeps the prefab's local layout values under the
                            // holder instead of preserving its world position.
                            obj.transform.SetParent(DatesChildHolder.transform, false);
                            // Each row gets its date key, status, and the month, year and employee
                            // context it needs to address the same day later.
                            obj.GetComponent<AttendenceType>().date = dates.Key;
                            obj.GetComponent<AttendenceType>().AttendenceValue = dates.Value;
                            obj.GetComponent<AttendenceType>().PhoneNumber = MobileNumber;
                            obj.GetComponent<AttendenceType>().month = monthname;
                            obj.GetComponent<AttendenceType>().year = item.Key;
                            obj.GetComponent<AttendenceType>().chart = chart;
                            obj.GetComponent<AttendenceType>().addemployee = addEmployee;
                            obj.GetComponent<AttendenceType>().employeeDetails = employeedetails;
                            // X: dropdown index 0 and locked, with no pay and no counter.
                            if (dates.Value == "X")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 0;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 0;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                obj.GetComponent<AttendenceType>().dropdown.interactable = false;


                            }
                            // P: index 1, counted in chartElements[0] and paid one UnitSalary.
                            if (dates.Value == "P")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 1;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 1;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                TotalSalary = TotalSalary + UnitSalary;
                                chart.chartElements[0].value = chart.chartElements[0].value + 1;


                            }
                            // A: index 2, counted in chartElements[1], unpaid.
                            if (dates.Value == "A")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 2;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 2;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[1].value = chart.chartElements[1].value + 1;


                            }
                            // OT: index 3, counted in chartElements[2], paid one UnitSalary just
                            // like P.
                            if (dates.Value == "OT")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 3;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 3;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[2].value = chart.chartElements[2].value + 1;
                                TotalSalary = TotalSalary + UnitSalary;



                            }
                            // PL: index 4, counted in chartElements[3], paid.
                            if (dates.Value == "PL")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 4;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 4;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[3].value = chart.chartElements[3].value + 1;
                                TotalSalary = TotalSalary + UnitSalary;

                            }
                            // UPL: index 5, counted in chartElements[4], unpaid.
                            if (dates.Value == "UPL")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 5;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 5;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[4].value = chart.chartElements[4].value + 1;

                            }
                            // OFF: index 6, counted in chartElements[5], paid. A status other than
                            // these seven codes still gets a row, with its dropdown left as the
                            // prefab set it and no count.
                            if (dates.Value == "OFF")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 6;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 6;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[5].value = chart.chartElements[5].value + 1;
                                TotalSalary = TotalSalary + UnitSalary;
                            }


                        }
                    }


                    // Destroys the rows WriteEveryDayyearAttendence stored in BadAttendence; the
                    // list itself is not cleared, so it keeps references to the destroyed objects.
                    if (BadAttendence.Count > 0)
                    {
                        foreach (var item1 in BadAttendence)
                        {
                            Destroy(item1);
                        }
                    }

                    // Only one year entry can match the selected year, so the loop ends here.
                    break;
                }
                else if (!employeedetails.Attendence.ContainsKey(YearDropdown.options[YearDropdown.value].text))
                {
                    // Reached only when the selected year has no entry at all: the month is
                    // created remotely with the default chosen in addEmployee, and the break makes
                    // sure the coroutine starts once.
                    StartCoroutine(WriteEveryDayyearAttendence());
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Rows built by WriteEveryDayyearAttendence, destroyed by LoadAttendenceDate once the selected
    /// year is found in the data.
    /// </summary>
    public List<GameObject> BadAttendence = new List<GameObject>();

    /// <summary>
    /// Rebuilds the grid for a new month or year selection: zeroes the six counters, destroys the
    /// existing rows, recomputes UnitSalary from the already-parsed Salary, resets TotalSalary and
    /// builds one row per stored day. It never starts a creation coroutine, so a month or year
    /// without data leaves the grid empty.
    /// </summary>
    public void LoadAttendenceOnTheBasisofCalender()
    {
        chart.chartElements[0].value = 0;
        chart.chartElements[1].value = 0;
        chart.chartElements[2].value = 0;
        chart.chartElements[3].value = 0;
        chart.chartElements[4].value = 0;
        chart.chartElements[5].value = 0;






        // Destroy is deferred until the end of the frame, so childCount stays the same inside this
        // loop and every index from 0 upward remains valid.
        for (int i = 0; i < DatesChildHolder.transform.childCount; i++)
        {
            Destroy(DatesChildHolder.transform.GetChild(i).gameObject);
        }
        int IndexInMonth = MonthDropdown.options[MonthDropdown.value].text.IndexOf(MonthDropdown.options[MonthDropdown.value].text.FirstOrDefault(char.IsLetter));
        // Same five day-rate rules as in LoadAttendenceDate, recomputed so that the new month's
        // day count is used.
        if (employeedetails.SalaryType == "Monthly")
        {
            UnitSalary = Salary / DateTime.DaysInMonth(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month);
        }
        if (employeedetails.SalaryType == "Yearly")
        {
            UnitSalary = (Salary / 12) / DateTime.DaysInMonth(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month);
        }
        if (employeedetails.SalaryType == "Weekly")
        {
            UnitSalary = (Salary * 4) / DateTime.DaysInMonth(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month);
        }
        if (employeedetails.SalaryType == "Bi-Weekly")
        {
            UnitSalary = (Salary * 2) / DateTime.DaysInMonth(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month);
        }
        if (employeedetails.SalaryType == "Hourly")
        {
            UnitSalary = Salary * (float)(((DateTime.Parse(employeedetails.ToTime, CultureInfo.InvariantCulture) - DateTime.Parse(employeedetails.FromTime, CultureInfo.InvariantCulture)).TotalHours + 24) % 24); // the rate times the hours from FromTime to ToTime
        }




        // Reset after UnitSalary is known and before the per-day loop adds to it.
        TotalSalary = 0;
        Debug.Log(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth));
        if (employeedetails.Attendence != null)
        {
            foreach (KeyValuePair<string, YearAttendance> item in employeedetails.Attendence)
            {
                // Only the entry whose key equals the selected year text is used; other years are
                // skipped without ending the loop.
                if (item.Key == YearDropdown.options[YearDropdown.value].text)
                {
                    string monthname = MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth);
                    FieldInfo field = item.Value.GetType().GetField(monthname, BindingFlags.Public | BindingFlags.Instance);
                    Dictionary<string, string> dict;
                    if (field.GetValue(item.Value) != null)
                    {
                        dict = field.GetValue(item.Value) as Dictionary<string, string>;
                    }
                    else
                    {
                        dict = new Dictionary<string, string>();

                    }

                    // Enumerates the field again rather than dict; with Count above zero both are
                    // the same stored dictionary.
                    if (dict.Count > 0)
                    {
                        foreach (var dates in field.GetValue(item.Value) as Dictionary<string, string>)
                        {
                            GameObject obj = Instantiate(DatesShow, Vector3.zero, Quaternion.identity);
                            obj.transform.SetParent(DatesChildHolder.transform, false);
                            obj.GetComponent<AttendenceType>().date = dates.Key;
                            obj.GetComponent<AttendenceType>().AttendenceValue = dates.Value;
                            obj.GetComponent<AttendenceType>().PhoneNumber = MobileNumber;
                            obj.GetComponent<AttendenceType>().month = monthname;
                            obj.GetComponent<AttendenceType>().year = item.Key;
                            obj.GetComponent<AttendenceType>().addemployee = addEmployee;
                            // Unlike in LoadAttendenceDate, rows built here get a back reference
                            // to this card.
                            obj.GetComponent<AttendenceType>().card = this;
                            obj.GetComponent<AttendenceType>().chart = chart;
                            obj.GetComponent<AttendenceType>().employeeDetails = employeedetails;

                            // Same status mapping as LoadAttendenceDate: dropdown indices 0 to 6
                            // for X, P, A, OT, PL, UPL and OFF, counters 0 to 5 for P through OFF,
                            // and P, OT, PL and OFF each add one UnitSalary.
                            if (dates.Value == "X")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 0;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 0;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                obj.GetComponent<AttendenceType>().dropdown.interactable = false;


                            }
                            if (dates.Value == "P")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 1;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 1;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                TotalSalary = TotalSalary + UnitSalary;
                                chart.chartElements[0].value = chart.chartElements[0].value + 1;
                            }
                            if (dates.Value == "A")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 2;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 2;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[1].value = chart.chartElements[1].value + 1;
                            }
                            if (dates.Value == "OT")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 3;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 3;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[2].value = chart.chartElements[2].value + 1;
                                TotalSalary = TotalSalary + UnitSalary;
                            }
                            if (dates.Value == "PL")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 4;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 4;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[3].value = chart.chartElements[3].value + 1;
                                TotalSalary = TotalSalary + UnitSalary;
                            }
                            if (dates.Value == "UPL")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 5;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 5;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[4].value = chart.chartElements[4].value + 1;
                            }
                            if (dates.Value == "OFF")
                            {
                                obj.GetComponent<AttendenceType>().dropdown.value = 6;
                                obj.GetComponent<AttendenceType>().dropdownvalue = 6;
                                obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                                chart.chartElements[5].value = chart.chartElements[5].value + 1;
                                TotalSalary = TotalSalary + UnitSalary;
                            }
                        }


                    }
                    else
                    {
                        // An empty or missing month builds no rows and drops the
                        // HorizontalScrollbar reference.
                        HorizontalScrollbar = null;
                    }


                }

            }
        }
    }
    /// <summary>
    /// Creates a month with every day set to P: it PUTs the full day map to this employee's year
    /// and month path, and only on success builds the rows and mirrors the month into
    /// employeedetails. On failure it logs the error and leaves both the grid and the local data
    /// unchanged. The rows it builds add nothing to the chart counters or to TotalSalary.
    /// </summary>
    public IEnumerator WriteEveryDayAttendence()
    {
        int IndexInMonth = MonthDropdown.options[MonthDropdown.value].text.IndexOf(MonthDropdown.options[MonthDropdown.value].text.FirstOrDefault(char.IsLetter));
        // First day of the selected month, used for the day count and the path segments.
        DateTime selectedMonth = new DateTime(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month, 1);
        // The path ends with Attendence, then the year, then the month name with .json;
        // ToString("MMMM") here uses the current culture.
        string url = $"{DatabaseManager.instance.databaseUrl}{DatabaseManager.instance.UserId}" + $"/SoftwareDetails/EmployeeData/{MobileNumber}/Attendence/{(selectedMonth.Year.ToString() + "/")}{selectedMonth.ToString("MMMM")}.json";


        Dictionary<string, string> dates = new Dictionary<string, string>();


        // Keys pad the day to two digits but not the month: day 5 of month 3 becomes "05-3-"
        // followed by the year, the same format AddNewMonthAttendance produces with
        // ToString("00").
        for (int i = 1; i <= DateTime.DaysInMonth(selectedMonth.Year, selectedMonth.Month); i++)
        {
            string AttendenceValue = "P";
            if (i.ToString().Length == 1)
            {
                string date = "0" + i.ToString() + "-" + selectedMonth.Month.ToString() + "-" + selectedMonth.Year.ToString();
                dates.Add(date, AttendenceValue);

            }
            else
            {
                string date = i.ToString() + "-" + selectedMonth.Month.ToString() + "-" + selectedMonth.Year.ToString();
                dates.Add(date, AttendenceValue);

            }
        }





        // Serialized as a flat JSON object mapping each date key to its status code.
        string jsondata = JsonConvert.SerializeObject(dates);
        // A PUT replaces the month node with this complete map.
        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            // Suspends until the request completes; the coroutine resumes on a later frame, so the
            // rows appear after the calling method has already returned.
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                // Recreates the same keys as above so that each row matches a stored day.
                for (int i = 1; i <= DateTime.DaysInMonth(selectedMonth.Year, selectedMonth.Month); i++)
                {
                    string date;
                    if (i.ToString().Length == 1)
                    {
                        date = "0" + i.ToString() + "-" + selectedMonth.Month.ToString() + "-" + selectedMonth.Year.ToString();

                    }
                    else
                    {
                        date = i.ToString() + "-" + selectedMonth.Month.ToString() + "-" + selectedMonth.Year.ToString();

                    }
                    GameObject obj = Instantiate(DatesShow, Vector3.zero, Quaternion.identity);
                    obj.transform.SetParent(DatesChildHolder.transform, false);
                    obj.GetComponent<AttendenceType>().addemployee = addEmployee;
                    obj.GetComponent<AttendenceType>().date = date;
                    obj.GetComponent<AttendenceType>().AttendenceValue = "P";
                    obj.GetComponent<AttendenceType>().dropdown.value = 1;
                    // Read back from the dropdown just set, so both hold 1.
                    obj.GetComponent<AttendenceType>().dropdownvalue = obj.GetComponent<AttendenceType>().dropdown.value;
                    obj.GetComponent<AttendenceType>().card = this;
                    obj.GetComponent<AttendenceType>().chart = chart;
                    obj.GetComponent<AttendenceType>().employeeDetails = employeedetails;
                    obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                    obj.GetComponent<AttendenceType>().PhoneNumber = MobileNumber;
                    obj.GetComponent<AttendenceType>().month = selectedMonth.ToString("MMMM");
                    obj.GetComponent<AttendenceType>().year = selectedMonth.Year.ToString();





                }
                // Mirrors the written month into employeedetails so that later loads find it
                // locally without another request.
                AddNewMonthAttendance(selectedMonth, "P");

            }
        }
    }
    /// <summary>
    /// Works like WriteEveryDayAttendence but serves a year with no entry: the default status is P
    /// when addEmployee.DefatultAttendenceDropdown is at index 0 and A at any other index, and
    /// every row built is also stored in BadAttendence.
    /// </summary>
    public IEnumerator WriteEveryDayyearAttendence()
    {
        int IndexInMonth = MonthDropdown.options[MonthDropdown.value].text.IndexOf(MonthDropdown.options[MonthDropdown.value].text.FirstOrDefault(char.IsLetter));
        DateTime selectedMonth = new DateTime(DateTime.ParseExact(YearDropdown.options[YearDropdown.value].text, "yyyy", CultureInfo.InvariantCulture).Year, DateTime.ParseExact(MonthDropdown.options[MonthDropdown.value].text.Substring(IndexInMonth), "MMMM", CultureInfo.InvariantCulture).Month, 1);
        string url = $"{DatabaseManager.instance.databaseUrl}{DatabaseManager.instance.UserId}" + $"/SoftwareDetails/EmployeeData/{MobileNumber}/Attendence/{(selectedMonth.Year.ToString() + "/")}{selectedMonth.ToString("MMMM")}.json";


        Dictionary<string, string> dates = new Dictionary<string, string>();


        for (int i = 1; i <= DateTime.DaysInMonth(selectedMonth.Year, selectedMonth.Month); i++)
        {
            string AttendenceValue = "P";
            if (addEmployee.DefatultAttendenceDropdown.value == 0)
            {
                AttendenceValue = "P";
            }
            else
            {
                AttendenceValue = "A";
            }
            if (i.ToString().Length == 1)
            {
                string date = "0" + i.ToString() + "-" + selectedMonth.Month.ToString() + "-" + selectedMonth.Year.ToString();
                dates.Add(date, AttendenceValue);

            }
            else
            {
                string date = i.ToString() + "-" + selectedMonth.Month.ToString() + "-" + selectedMonth.Year.ToString();
                dates.Add(date, AttendenceValue);

            }
        }





        string jsondata = JsonConvert.SerializeObject(dates);
        using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);
            }
            else
            {
                Debug.Log("Data written successfully to Firebase.");
                for (int i = 1; i <= DateTime.DaysInMonth(selectedMonth.Year, selectedMonth.Month); i++)
                {
                    string date;
                    if (i.ToString().Length == 1)
                    {
                        date = "0" + i.ToString() + "-" + selectedMonth.Month.ToString() + "-" + selectedMonth.Year.ToString();

                    }
                    else
                    {
                        date = i.ToString() + "-" + selectedMonth.Month.ToString() + "-" + selectedMonth.Year.ToString();

                    }
                    GameObject obj = Instantiate(DatesShow, Vector3.zero, Quaternion.identity);
                    obj.transform.SetParent(DatesChildHolder.transform, false);
                    obj.GetComponent<AttendenceType>().date = date;
                    // Status read back from the map just sent, so the row and the stored data
                    // agree.
                    obj.GetComponent<AttendenceType>().AttendenceValue = dates[date];
                    // A maps to dropdown index 2 and any other status, here only P, to index 1.
                    obj.GetComponent<AttendenceType>().dropdown.value = dates[date] == "A" ? 2 : 1;
                    obj.GetComponent<AttendenceType>().dropdownvalue = obj.GetComponent<AttendenceType>().dropdown.value;
                    obj.GetComponent<AttendenceType>().card = this;
                    obj.GetComponent<AttendenceType>().chart = chart;
                    obj.GetComponent<AttendenceType>().employeeDetails = employeedetails;
                    obj.GetComponent<AttendenceType>().dropdown.RefreshShownValue();
                    obj.GetComponent<AttendenceType>().PhoneNumber = MobileNumber;
                    obj.GetComponent<AttendenceType>().month = selectedMonth.ToString("MMMM");
                    obj.GetComponent<AttendenceType>().year = selectedMonth.Year.ToString();
                    obj.GetComponent<AttendenceType>().addemployee = addEmployee;
                    // Tracked so that LoadAttendenceDate can destroy these rows later.
                    BadAttendence.Add(obj);


                }
                // Same default rule as in the loop above, passed on so the local copy receives the
                // same statuses.
                AddNewMonthAttendance(selectedMonth, addEmployee.DefatultAttendenceDropdown.value == 0 ? "P" : "A");

            }
        }

    }

    /// <summary>
    /// Fills the current month with P for each day not yet present, in memory only; nothing is sent
    /// to the database.
    /// </summary>
    public void AddNewMonthAttendance()
    {
        AddNewMonthAttendance(DateTime.Now, "P");
    }

    /// <summary>
    /// Makes sure employeedetails.Attendence has the year entry and month dictionary for the given
    /// date, then adds defaultValue for each missing day while days already present keep their
    /// status. The month is found by reflection on a YearAttendance field named after
    /// when.ToString("MMMM"); if no field has that name, it only logs an error.
    /// </summary>
    private void AddNewMonthAttendance(DateTime when, string defaultValue)
    {
        if (employeedetails.Attendence == null)
        {
            employeedetails.Attendence = new Dictionary<string, YearAttendance>();
        }

        string year = when.Year.ToString();
        string month = when.ToString("MMMM");

        // Creates the year entry on first use; an existing entry is kept, so months already loaded
        // survive.
        if (!employeedetails.Attendence.ContainsKey(year))
        {
            employeedetails.Attendence[year] = new YearAttendance();
        }

        YearAttendance yearAttendance = employeedetails.Attendence[year];
        FieldInfo field = typeof(YearAttendance).GetField(month, BindingFlags.Public | BindingFlags.Instance);

        if (field != null)
        {
            // A month field that was never set is null; the new dictionary is stored into the
            // field so that later reads see the same instance that is filled below.
            Dictionary<string, string> monthAttendance = field.GetValue(yearAttendance) as Dictionary<string, string>;
            if (monthAttendance == null)
            {
                monthAttendance = new Dictionary<string, string>();
                field.SetValue(yearAttendance, monthAttendance);
            }

            int daysInMonth = DateTime.DaysInMonth(when.Year, when.Month);
            for (int day = 1; day <= daysInMonth; day++)
            {
                // Key format matches the coroutines, e.g. day 7 of month 11 gives "07-11-"
                // followed by the year, so ContainsKey finds the days they wrote.
                string dateKey = day.ToString("00") + "-" + when.Month.ToString() + "-" + when.Year.ToString();
                if (!monthAttendance.ContainsKey(dateKey))
                {
                    monthAttendance[dateKey] = defaultValue; // Default value
                }
            }

            Debug.Log($"Attendance initialized for {month} {year}");
        }
        else
        {
            Debug.LogError($"Field {month} not found in YearAttendance class.");
        }
    }

}
