/*
 * Manages employee records for the signed-in user in a Firebase Realtime Database REST tree under
 * databaseUrl + UserId + "/SoftwareDetails". It reads roles, predefined jobs and employee records,
 * writes new employees and per-day attendance with PUT requests, and builds the desktop and mobile
 * card lists from what it reads. Start must run first, because it fills the time and year
 * dropdowns that RoleSelect, AddEmployeeData and GetEmployeeData index into. Records are cached in
 * employeedata keyed by mobile number, which is also the path segment each record is stored under.
 * Attendance edits wait in two public dictionaries keyed by request URL, and SendAttendenceEnum
 * reloads everything once all of them are written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using PimDeWitte.UnityMainThreadDispatcher;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Scene component whose public fields are wired in the Inspector. It keeps one static instance,
/// and every request coroutine runs on this component.
/// </summary>
public class AddEmployee : MonoBehaviour
{
    /// <summary>
    /// Forty-eight half-hour labels built in Start. They run from "1:00 am" through "11:30 pm" and
    /// end with "12:00 am" and "12:30 am". Both time dropdowns get this list in this order, so an
    /// option index means the same label in either dropdown.
    /// </summary>
    public List<string> TimeList = new List<string>();

    public TMP_InputField LegalName;

    public TMP_InputField MobileNumber;

    public TMP_Dropdown Role;

    /// <summary>
    /// Its options are TimeList, and FromTimeSelect relies on that order.
    /// </summary>
    public TMP_Dropdown FromTime;

    public TMP_Dropdown ToTime;

    public TMP_InputField Salary;

    /// <summary>
    /// ChangeSalaryType reacts to option index 5. Other code compares the chosen text with "Job
    /// Based".
    /// </summary>
    public TMP_Dropdown SalaryType;

    public TMP_Dropdown SalaryDate;

    public TMP_InputField AllowedPaidLeaves;

    public TMP_InputField OpeningBalance;

    public TMP_InputField EmployeeId;

    public TMP_InputField Department;

    public TMP_InputField BankAccountNumber;

    public TMP_InputField IFSCCode;

    public TMP_InputField UANNumber;

    public TMP_InputField PanNumber;

    public TMP_InputField DateOfJoining;

    public TMP_InputField AdhaarCardNumber;

    public TMP_InputField ProfitFundAccountNumber;

    public TMP_Dropdown OpeningBalnceType;

    public GameObject EmployeeDetailspanel;

    public GameObject ShowAttendenceButton;

    public GameObject EmployeeCards;

    public GameObject AttendanceCard;

    public GameObject DatesShow;

    public List<EmployeeData> Employees = new List<EmployeeData>();

    public GameObject EmployeeProfileCards;

    /// <summary>
    /// Parent of the desktop employee cards, which ReadEmployeeData empties before rebuilding them.
    /// </summary>
    public Transform childholder;

    public Transform EmployeeProfileChildHolder;

    /// <summary>
    /// Parent of the desktop attendance cards, which ReadEmployeeData empties before rebuilding
    /// them.
    /// </summary>
    public Transform EmployeeAttendenceChildHolder;

    /// <summary>
    /// Roles keyed by role name, as read from RoleData.json. The keys are also the Role dropdown
    /// options, so RoleSelect can find a role from the selected text.
    /// </summary>
    public Dictionary<string, AddRole.RoleData> RoleDictionary =
        new Dictionary<string, AddRole.RoleData>();

    /// <summary>
    /// Employee records keyed by the database key, which AddEmployeeInformation sets to the mobile
    /// number. AddEmployeeData searches it for duplicate numbers before writing.
    /// </summary>
    public Dictionary<string, EmployeeDetails> employeedata =
        new Dictionary<string, EmployeeDetails>();

    /// <summary>
    /// One desktop attendance card per employee, keyed like employeedata. Dictionary.Add throws on
    /// a key that is already present, so the dictionary is cleared before every reload.
    /// </summary>
    public Dictionary<string, GameObject> employeegameobjectdictionary =
        new Dictionary<string, GameObject>();

    public List<GameObject> employeedateshow = new List<GameObject>();

    /// <summary>
    /// Shared by every desktop attendance card, which each get this scrollbar assigned.
    /// </summary>
    public Scrollbar HorizontalScrollBar;

    /// <summary>
    /// Desktop attendance cards that ReadAttendenceontheBasisofCalender walks. Each one must carry
    /// an AttendenceCard component.
    /// </summary>
    public List<GameObject> AttendenceGameObject = new List<GameObject>();

    /// <summary>
    /// Pending desktop attendance writes. Each key is the full request URL passed to
    /// SendAttendenceEnum. Each value holds the code to write and the type component whose chart
    /// SendAttendence adjusts.
    /// </summary>
    public Dictionary<string, AttendenceType.AttendenceData> Attendencetobesend = new Dictionary<
        string,
        AttendenceType.AttendenceData
    >();

    /// <summary>
    /// Pending mobile attendance writes, keyed by request URL like Attendencetobesend. Its count is
    /// added to that dictionary's count when SendAttendenceEnum decides whether all writes are
    /// done.
    /// </summary>
    public Dictionary<string, EmployeeMobileAttendence.AttendenceData> AttendencetobesendMobile =
        new Dictionary<string, EmployeeMobileAttendence.AttendenceData>();

    /// <summary>
    /// Shared with the desktop attendance cards. GetEmployeeData sets it to the current month.
    /// </summary>
    public TMP_Dropdown MonthDropdown;

    /// <summary>
    /// Start fills it with 101 years, newest first.
    /// </summary>
    public TMP_Dropdown YearDropDown;

    public GameObject Employeeprofile;

    public EmployeeUIPanel EmployeeUIPanel;

    /// <summary>
    /// Set by the first AddEmployee whose Start runs. A later one removes only its own component,
    /// not its GameObject.
    /// </summary>
    public static AddEmployee instance;

    /// <summary>
    /// Counts successful attendance writes since the last reload. SendAttendenceEnum compares it
    /// with the combined size of both pending dictionaries and resets it to zero after reloading.
    /// </summary>
    public int attendencecount =
        0;

    bool attendenceread;

    /// <summary>
    /// At index 0, AddEmployeeInformation seeds today and the rest of the month with "P". At any
    /// other index it seeds them with "A".
    /// </summary>
    public TMP_Dropdown DefatultAttendenceDropdown;

    [Header("Mobile Data")]
    public Transform YearChildHolder;

    public GameObject YearPrefab;

    public GameObject MobileMonthDropdown;

    public GameObject MobileYearDropdown;

    public GameObject MobileEmployeePrefab;

    public GameObject MobileEmployeeAttendencePrefab;

    public Transform EmployeeProfileChildHolderMobile;

    public Transform EmployeeAttendenceChildHolderMobile;

    /// <summary>
    /// Predefined jobs read from PredefinedJobs.json, keyed as they are stored. ReadTaskData
    /// replaces this with an empty dictionary when the path holds nothing.
    /// </summary>
    public Dictionary<
        string,
        EmployeeJobs.EmployeePredefinedTasks
    > employeepredefinedtaskdictionary = new Dictionary<
        string,
        EmployeeJobs.EmployeePredefinedTasks
    >();

    /// <summary>
    /// Every mobile attendance card gets this same object. GetEmployeeDataMobile restarts it before
    /// building those cards.
    /// </summary>
    public DateSettings settings;

    public GameObject YearPanel;

    public AttendenceProfileMobile attendenceprofile;

    public GameObject AttendenceProfilePage;

    public GameObject FromTimeButton;

    public Transform FromTimePanel;

    public GameObject ToTimeButton;

    public Transform ToTimePanel;

    public TMP_Text FromTimeText;

    public TMP_Text ToTimeText;

    public GameObject FromTimeGameObject;

    public GameObject ToTimeGameObject;

    public GameObject AttendenceMobilePanel;

    /// <summary>
    /// Holds one TaskValues entry per predefined job. AddEmployeeData reads each entry's name and
    /// salary inputs into the new employee's PredefinedTasks.
    /// </summary>
    [Header("Jobs")]
    public Transform TaskChildholder;

    public GameObject TaskPrefab;

    public GameObject AddTaskButton;

    public GameObject SalaryGameObject;

    /// <summary>
    /// Registers the singleton, then fills TimeList, the year dropdown and both time dropdowns.
    /// These options must exist before any method reads FromTime, ToTime or YearDropDown by index.
    /// </summary>
    private void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }

        // Generate 24-hour interval with 30-minute gaps
        string time = "am";

        // The "am" pass runs i from 1 to 11, then 12, whose two labels switch to "pm". Resetting i
        // to 0 starts a second pass with "pm", where 12 switches to "am", and the loop ends at i =
        // 13. Example: index 22 is "12:00 pm", index 24 is "1:00 pm" and index 47 is "12:30 am".
        for (int i = 1; i <= 12; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                if (i != 12)
                {
                    if (j == 0)
                    {
                        TimeList.Add(i + ":00 " + time);
                    }

                    if (j == 1)
                    {
                        TimeList.Add(i + ":30 " + time);
                    }
                }
                else
                {
                    if (time == "am")
                    {
                        if (j == 0)
                        {
                            TimeList.Add(i + ":00 " + "pm");
                        }

                        if (j == 1)
                        {
                            TimeList.Add(i + ":30 " + "pm");
                        }
                    }

                    if (time == "pm")
                    {
                        if (j == 0)
                        {
                            TimeList.Add(i + ":00 " + "am");
                        }

                        if (j == 1)
                        {
                            TimeList.Add(i + ":30 " + "am");
                        }
                    }
                }
            }

            // After the "am" pass, i is set to 0 so the loop increment brings it back to 1. The
            // time check keeps this from running again after the "pm" pass.
            if (i == 12 && time == "am")
            {
                i = 0;

                time = "pm";
            }
        }

        //For Year
        //First we fill the year
        YearDropDown.options.Clear();
        List<TMP_Dropdown.OptionData> items = new List<TMP_Dropdown.OptionData>();

        // Adds 101 years newest first, so index 0 is the current year and index 100 is a century
        // earlier.
        for (int i = DateTime.Now.Year; i >= DateTime.Now.Year - 100; i--)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();

            option.text = i.ToString();

            items.Add(option);

            YearDropDown.options.Add(option);
        }

        // The options were added to the list directly, so the caption is set by hand to match the
        // current value.
        YearDropDown.captionText.text = YearDropDown.options[YearDropDown.value].text;

        // AddOptions appends, so both dropdowns hold exactly TimeList only if they start empty.
        FromTime.AddOptions(TimeList);
        ToTime.AddOptions(TimeList);
    }

    //Read Role Data from Firebase
    public IEnumerator ReadRoleData()
    {
        RoleDictionary.Clear();

        Role.options.Clear();

        string url =
            DatabaseManager.instance.databaseUrl
            + DatabaseManager.instance.UserId
            + "/SoftwareDetails/RoleData.json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string json = request.downloadHandler.text;

                // The REST API returns the text null for a path with no data. In that case the
                // Role dropdown stays without options.
                if (json != "null")
                {
                    Dictionary<string, AddRole.RoleData> data = JsonConvert.DeserializeObject<
                        Dictionary<string, AddRole.RoleData>
                    >(json);

                    RoleDictionary.AddRange(data);

                    // The dropdown options follow the dictionary's key order, and RoleSelect
                    // matches on the same names.
                    Role.AddOptions(data.Keys.ToList());
                }
            }
            else
            {
                Debug.LogError("Error retrieving data from Firebase: " + request.error);
            }
        }
    }

    //Select the role connected with salary
    public void RoleSelect()
    {
        foreach (var item in RoleDictionary)
        {
            if (item.Key == Role.options[Role.value].text)
            {
                Salary.text = item.Value.Salary;

                Debug.Log(item.Value.Salary);

                for (int i = 0; i < ToTime.options.Count; i++)
                {
                    if (item.Value.TimeTo == ToTime.options[i].text)
                    {
                        ToTime.value = i;

                        ToTime.RefreshShownValue();
                    }
                }

                for (int i = 0; i < FromTime.options.Count; i++)
                {
                    if (item.Value.TimeFrom == FromTime.options[i].text)
                    {
                        FromTime.value = i;

                        FromTime.RefreshShownValue();
                    }
                }

                for (int i = 0; i < SalaryType.options.Count; i++)
                {
                    if (item.Value.SalaryType == SalaryType.options[i].text)
                    {
                        SalaryType.value = i;

                        SalaryType.RefreshShownValue();
                    }
                }

                for (int i = 0; i < SalaryDate.options.Count; i++)
                {
                    if (item.Value.SalaryDate == SalaryDate.options[i].text)
                    {
                        SalaryDate.value = i;

                        SalaryDate.RefreshShownValue();
                    }
                }

                AllowedPaidLeaves.text = item.Value.AllowedPaidLeaves;
            }
        }
    }

    /// <summary>
    /// Moves the end time one option past the start, which is thirty minutes later in TimeList
    /// order. For example, start index 23 ("12:30 pm") gives end index 24 ("1:00 pm").
    /// </summary>
    public void FromTimeSelect()
    {
        int value = FromTime.value;

        ToTime.value = value + 1;
        ToTime.RefreshShownValue();
    }

    /// <summary>
    /// Checks the mobile number, builds an EmployeeDetails from the form and starts
    /// AddEmployeeInformation with its JSON. All other fields are taken as typed, without checks.
    /// </summary>
    public void AddEmployeeData()
    {
        // The mobile number is required because it becomes the record's key in the database path.
        if (MobileNumber.text == string.Empty)
        {
            ErrorHandler.LogError("Please Enter Mobile Number");

            return;
        }

        // Duplicates are found only among employees already in employeedata. The check therefore
        // depends on an earlier ReadEmployeeData, or on adds made since then.
        foreach (var item in employeedata)
    {
        if (item.Value.MobileNumber == MobileNumber.text)
        {
            ErrorHandler.LogError("Mobile Number Already Exists");

            return;
        }
    }

        EmployeeDetails data = new EmployeeDetails();

        data.LegalName = LegalName.text;

        data.Salary = Salary.text;

        data.MobileNumber = MobileNumber.text;

        // With no roles loaded the Role dropdown is empty, so the role is stored as an empty
        // string rather than indexing an empty list.
        data.Role = Role.options.Count > 0 ? Role.options[Role.value].text : "";

        int SalaryValue = SalaryType.value;

        data.SalaryType = SalaryType.options[SalaryValue].text;

        Dictionary<string, EmployeeJobs.EmployeePredefinedTasks> TaskNamesDictionary =
            new Dictionary<string, EmployeeJobs.EmployeePredefinedTasks>();

        // Each child must carry TaskValues. The name and salary come from its input fields and the
        // description from its stored task. Task names become the dictionary keys, so two entries
        // with the same name make Add throw.
        for (int i = 0; i < TaskChildholder.transform.childCount; i++)
        {
            EmployeeJobs.EmployeePredefinedTasks NewInfinityTask =
                new EmployeeJobs.EmployeePredefinedTasks();

            NewInfinityTask.TaskName = TaskChildholder
                .transform.GetChild(i)
                .gameObject.GetComponent<TaskValues>()
                .TaskName.text;

            NewInfinityTask.TaskDescription = TaskChildholder
                .transform.GetChild(i)
                .gameObject.GetComponent<TaskValues>()
                .tasks.TaskDescription;

            NewInfinityTask.Salary = TaskChildholder
                .transform.GetChild(i)
                .gameObject.GetComponent<TaskValues>()
                .Salary.text;

            TaskNamesDictionary.Add(
                TaskChildholder
                    .transform.GetChild(i)
                    .gameObject.GetComponent<TaskValues>()
                    .TaskName.text,
                NewInfinityTask
            );
        }

        // Every new employee gets a PredefinedTasks map, which is empty when the holder has no
        // children.
        data.PredefinedTasks = new Dictionary<string, EmployeeJobs.EmployeePredefinedTasks>();

        data.PredefinedTasks.AddRange(TaskNamesDictionary);

        //Data assigned
        int Fromtime = FromTime.value;

        data.FromTime = FromTime.options[Fromtime].text;

        int Totime = ToTime.value;

        data.ToTime = ToTime.options[Totime].text;

        data.PaidLeaves = AllowedPaidLeaves.text;

        data.OpeningBalance = OpeningBalance.text;

        data.OpeningBalanceType = OpeningBalnceType.options[OpeningBalnceType.value].text;

        // Stored as the one-based option index, not the option text, so the third option gives
        // "3". RoleSelect, by contrast, matches a role's SalaryDate against option texts.
        data.SalaryDate = (SalaryDate.value + 1).ToString();

        data.EmployeeId = EmployeeId.text;

        data.Department = Department.text;

        data.BankAccountNumber = BankAccountNumber.text;

        data.IFSCCode = IFSCCode.text;

        data.UANNumber = UANNumber.text;

        data.PanNumber = PanNumber.text;

        data.DateOfJoining = DateOfJoining.text;

        data.AdhaarCardNumber = AdhaarCardNumber.text;

        data.ProfitFundAccountNumber = ProfitFundAccountNumber.text;

        // The JSON is taken before any attendance exists, so the PUT carries no attendance days.
        // Those are written one day at a time after the record is stored.
        string jsondata = JsonConvert.SerializeObject(data);

        StartCoroutine(AddEmployeeInformation(jsondata, data.MobileNumber, data));
    }

    /// <summary>
    /// Writes the record with PUT, which replaces whatever is at the mobile-number path. Only on
    /// success does it seed the current month's attendance, cache the record and build its cards.
    /// On failure it logs the error and leaves the form and caches unchanged.
    /// </summary>
    IEnumerator AddEmployeeInformation(string jsondata, string PhoneNumber, EmployeeDetails data)
    {
        string url =
            DatabaseManager.instance.databaseUrl
            + DatabaseManager.instance.UserId
            + "/SoftwareDetails/EmployeeData/"
            + PhoneNumber
            + ".json";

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
                // Resets each task's salary input to the job's stored salary, so amounts edited
                // for this employee do not carry over to the next one.
                for (int i = 0; i < TaskChildholder.transform.childCount; i++)
                {
                    TaskChildholder
                        .transform.GetChild(i)
                        .gameObject.GetComponent<TaskValues>()
                        .Salary.text = TaskChildholder
                        .transform.GetChild(i)
                        .gameObject.GetComponent<TaskValues>()
                        .tasks.Salary;
                }

                ErrorHandler.Log("Employee added Successfully");

                //Instantiate the attendence card
                GameObject attendencecard = data.SalaryType != "Job Based" ? Instantiate(
                    AttendanceCard,
                    Vector3.zero,
                    Quaternion.identity
                ) : null;

                // Job-based employees get no attendance card, so later steps check for null or for
                // the salary type before using it. Add also throws if this number already has a
                // card.
                if (attendencecard != null)
                    employeegameobjectdictionary.Add(data.MobileNumber, attendencecard);

                // Only the current month is built. DateTime.Now.ToString("MMMM") follows the
                // current culture, and the result must equal a YearAttendance field name for
                // AssignDictionary to fill it.
                YearAttendance TemporalYearAttendence = new YearAttendance();

                string MonthName = DateTime.Now.ToString("MMMM");

                Dictionary<string, string> attendence = new Dictionary<string, string>();

                // One entry per day of the current month. Days before today get "X", and today and
                // later days get the default from DefatultAttendenceDropdown. Each day starts its
                // own PUT at once, so a 31-day month issues 31 concurrent requests whose results
                // are not awaited here.
                for (int j = 1; j <= DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month); j++)
                {
                    string TemporalAttendenceValue = "P";

                    if (DefatultAttendenceDropdown.value == 0)
                    {
                        TemporalAttendenceValue = "P";
                    }
                    else
                    {
                        TemporalAttendenceValue = "A";
                    }

                    if (j < DateTime.Now.Day)
                    {
                        Debug.Log("attendence working");

                        TemporalAttendenceValue = "X";
                    }

                    // Single-digit days are zero-padded but months are not. Day 5 of March gives a
                    // key starting "05-3-" followed by the year, and day 12 gives "12-3-" and the
                    // year. The same key is used in the request path and in the local dictionary.
                    if (j.ToString().Length == 1)
                    {
                        string Date =
                            "0" + j + "-" + DateTime.Now.Month + "-" + DateTime.Now.Year;

                        StartCoroutine(
                            WriteEvredayAttendence(
                                data.MobileNumber,
                                DateTime.Now.Year.ToString(),
                                DateTime.Now.ToString("MMMM"),
                                Date,
                                TemporalAttendenceValue
                            )
                        );

                        attendence.Add(Date, TemporalAttendenceValue);
                    }
                    else
                    {
                        string Date = j + "-" + DateTime.Now.Month + "-" + DateTime.Now.Year;

                        StartCoroutine(
                            WriteEvredayAttendence(
                                data.MobileNumber,
                                DateTime.Now.Year.ToString(),
                                DateTime.Now.ToString("MMMM"),
                                Date,
                                TemporalAttendenceValue
                            )
                        );

                        attendence.Add(Date, TemporalAttendenceValue);
                    }
                }

                // Sets the field named after the month on the new YearAttendance through
                // reflection. The other months stay null.
                AssignDictionary(TemporalYearAttendence, MonthName, attendence);

                data.Attendence = new Dictionary<string, YearAttendance>();

                // Keyed by the year as text, matching the year segment of the per-day request
                // paths.
                data.Attendence.Add(DateTime.Now.Year.ToString(), TemporalYearAttendence);

                // The record is cached only after a successful write. From here on,
                // AddEmployeeData's duplicate check sees this number.
                employeedata.Add(data.MobileNumber, data);

                //Assign Data
                if (data.SalaryType != "Job Based")
                {
                    // Connects the card to the shared scrollbar, the month and year dropdowns,
                    // DatesShow and this component, then loads its attendance for the selected
                    // calendar month.
                    attendencecard.transform.SetParent(EmployeeAttendenceChildHolder, false);

                    attendencecard.GetComponent<AttendenceCard>().Employeename.text = data.LegalName;

                    attendencecard.GetComponent<AttendenceCard>().MobileNumber = data.MobileNumber;

                    attendencecard.GetComponent<AttendenceCard>().Role.text = data.Role;

                    attendencecard.GetComponent<AttendenceCard>().HorizontalScrollbar.horizontalScrollbar =
                        HorizontalScrollBar;

                    attendencecard.GetComponent<AttendenceCard>().employeedetails = data;

                    attendencecard.GetComponent<AttendenceCard>().DatesShow = DatesShow;

                    attendencecard.GetComponent<AttendenceCard>().MonthDropdown = MonthDropdown;

                    attendencecard.GetComponent<AttendenceCard>().YearDropdown = YearDropDown;

                    attendencecard.GetComponent<AttendenceCard>().addEmployee = this;

                    attendencecard
                        .GetComponent<AttendenceCard>()
                        .LoadAttendenceOnTheBasisofCalender();
                }

                //Assign Employee Data

                GameObject card = Instantiate(EmployeeCards, Vector3.zero, Quaternion.identity);

                // Unlike ReadEmployeeData, this adds no entry under EmployeeProfileChildHolder.
                // Only the employee card and, when present, the attendance card are created.
                card.transform.SetParent(childholder, false);

                card.GetComponent<EmployeeCardDetails>().EmployeeName.text = data.LegalName;

                card.GetComponent<EmployeeCardDetails>().Role.text = data.Role;

                card.GetComponent<EmployeeCardDetails>().details = new EmployeeDetails();

                card.GetComponent<EmployeeCardDetails>().details = data;

                card.GetComponent<EmployeeCardDetails>().Employeeprofile = Employeeprofile;

                card.GetComponent<
                    EmployeeCardDetails
                >().EmployeeUIPanel = this.EmployeeUIPanel;

                card.GetComponent<EmployeeCardDetails>().ShowAttendenceButton =
                    ShowAttendenceButton;

                card.GetComponent<EmployeeCardDetails>().EmployeeDetailspanel =
                    EmployeeDetailspanel;

                // Registered here so that later calendar reloads include the new card.
                if (attendencecard != null)
                    AttendenceGameObject.Add(attendencecard);
            }
        }
    }

    /// <summary>
    /// Sets a public instance field, named at runtime, to a dictionary. It logs an error and
    /// returns when the field is missing or is not a dictionary. The compatibility check compares
    /// only the number of generic arguments, so a Dictionary&lt;string,string&gt; for a
    /// Dictionary&lt;string,string&gt; field passes with 2 against 2.
    /// </summary>
    private void AssignDictionary(object targetObject, string fieldName, object dictionaryValue)
    {
        // Get the type of the target object
        Type targetType = targetObject.GetType();

        Debug.Log($"Looking for field '{fieldName}' in '{targetType.Name}'...");

        // Get the field info
        FieldInfo field = targetType.GetField(
            fieldName,
            BindingFlags.Instance | BindingFlags.Public
        );

        if (field == null)
        {
            Debug.LogError($"Field '{fieldName}' not found in '{targetType.Name}'.");

            return;
        }

        Debug.Log($"Found field '{fieldName}' of type '{field.FieldType.Name}'.");

        // Ensure the field is a dictionary
        Type fieldType = field.FieldType;

        if (typeof(System.Collections.IDictionary).IsAssignableFrom(fieldType))
        {
            Debug.Log($"Field '{fieldName}' is a dictionary.");

            // Validate dictionary types
            if (
                fieldType.IsGenericType
                && dictionaryValue.GetType().IsGenericType
                && fieldType.GetGenericArguments().Length
                    == dictionaryValue.GetType().GetGenericArguments().Length
            )
            {
                // Set the dictionary value
                field.SetValue(targetObject, dictionaryValue);

                Debug.Log($"Successfully assigned dictionary to '{fieldName}'.");
            }
            else
            {
                Debug.LogError(
                    $"Type mismatch: Cannot assign {dictionaryValue.GetType()} to {fieldType}."
                );
            }
        }
        else
        {
            Debug.LogError($"Field '{fieldName}' is not a dictionary.");
        }
    }

    //Set the date for setting Attendence
    public void DateChange()
    {
        AttendenceMobilePanel.SetActive(true);

        for (int i = 0; i < EmployeeAttendenceChildHolderMobile.childCount; i++)
        {
            Debug.Log("date chainging");

            EmployeeAttendenceChildHolderMobile
                .GetChild(i)
                .gameObject.GetComponent<EmployeeMobileAttendence>()
                .ChangeDate();
        }
    }

    /// <summary>
    /// Points the year and month dropdowns at today, then starts three independent reads. Their
    /// responses can arrive in any order.
    /// </summary>
    public void GetEmployeeData()
    {
        YearDropDown.captionText.text = YearDropDown.options[YearDropDown.value].text;

        // Start lists the current year first, so this usually picks index 0. Searching by text
        // still finds the right index if the list starts at another year.
        for (int i = 0; i < YearDropDown.options.Count; i++)
        {
            if (YearDropDown.options[i].text == DateTime.Now.Year.ToString())
            {
                YearDropDown.value = i;

                break;
            }
        }

        // Assumes the month options run January to December from index 0, so March is index 2.
        MonthDropdown.value = DateTime.Now.Month - 1;
        MonthDropdown.RefreshShownValue();

        YearDropDown.RefreshShownValue();

        StartCoroutine(ReadEmployeeData());

        StartCoroutine(ReadRoleData());

        StartCoroutine(ReadTaskData());
    }

    /// <summary>
    /// Replaces the predefined job list and rebuilds one TaskPrefab entry per job. If the request
    /// fails, nothing changes and no error is logged.
    /// </summary>
    public IEnumerator ReadTaskData()
    {
        string url =
            DatabaseManager.instance.databaseUrl
            + DatabaseManager.instance.UserId
            + "/SoftwareDetails/PredefinedJobs.json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string json = request.downloadHandler.text;

                // A missing path deserializes to null, which becomes an empty dictionary, so the
                // loop below builds nothing.
                employeepredefinedtaskdictionary = JsonConvert.DeserializeObject<
                    Dictionary<string, EmployeeJobs.EmployeePredefinedTasks>
                >(json) ?? new Dictionary<string, EmployeeJobs.EmployeePredefinedTasks>();

                // Destroy takes effect at the end of the frame, so childCount and the indices stay
                // stable while this loop runs. Until then, the old entries still sit beside the
                // new ones.
                for (int i = 0; i < TaskChildholder.childCount; i++)
                {
                    Destroy(TaskChildholder.GetChild(i).gameObject);
                }

                foreach (var item in employeepredefinedtaskdictionary)
                {
                    GameObject EmployeeProfile =
                        Instantiate(TaskPrefab);

                    EmployeeProfile.transform.SetParent(TaskChildholder, false);

                    EmployeeProfile.GetComponent<TaskValues>().tasks = item.Value;

                    EmployeeProfile
                        .GetComponent<TaskValues>()
                        .TaskName.text = item.Value.TaskName;

                    EmployeeProfile.GetComponent<TaskValues>().Salary.text = item.Value.Salary;
                }
            }
        }
    }

    /// <summary>
    /// Clears every desktop cache and card list, then rebuilds them from one GET of all employee
    /// records. It also clears RoleDictionary and the Role options; GetEmployeeData refills those
    /// by starting ReadRoleData right after.
    /// </summary>
    IEnumerator ReadEmployeeData()
    {
        employeedata.Clear();

        employeegameobjectdictionary.Clear();

        RoleDictionary.Clear();

        Role.options.Clear();

        AttendenceGameObject.Clear();

        for (int i = 0; i < childholder.transform.childCount; i++)
        {
            Destroy(childholder.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < EmployeeAttendenceChildHolder.transform.childCount; i++)
        {
            Destroy(EmployeeAttendenceChildHolder.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < EmployeeProfileChildHolder.transform.childCount; i++)
        {
            Destroy(EmployeeProfileChildHolder.transform.GetChild(i).gameObject);
        }

        string url =
            DatabaseManager.instance.databaseUrl
            + DatabaseManager.instance.UserId
            + "/SoftwareDetails/EmployeeData.json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string json = request.downloadHandler.text;

                // Default settings are used. A missing path yields null, and then nothing is
                // built.
                JsonSerializerSettings settings = new JsonSerializerSettings();

                Dictionary<
                    string,
                    EmployeeDetails
                > data = JsonConvert.DeserializeObject<Dictionary<string, EmployeeDetails>>(
                    json,
                    settings
                );

                if (data != null)
                {
                    employeedata.AddRange(data);

                    // Each employee gets an employee card and a profile entry. Only non-job-based
                    // employees get an attendance card, which loads through LoadAttendenceDate and
                    // is registered in both AttendenceGameObject and employeegameobjectdictionary
                    // under the record's key.
                    foreach (var item in data)
                    {
                        GameObject EmployeeCard = Instantiate(
                            EmployeeCards,
                            Vector3.zero,
                            Quaternion.identity
                        );

                        EmployeeCard.transform.SetParent(childholder, false);

                        EmployeeCard
                            .GetComponent<EmployeeCardDetails>()
                            .EmployeeName.text = item.Value.LegalName;

                        EmployeeCard.GetComponent<EmployeeCardDetails>().Role.text =
                            item.Value.Role;

                        EmployeeCard
                            .GetComponent<EmployeeCardDetails>()
                            .details = new EmployeeDetails();

                        EmployeeCard
                            .GetComponent<EmployeeCardDetails>()
                            .details = item.Value;

                        EmployeeCard
                            .GetComponent<EmployeeCardDetails>()
                            .Employeeprofile = Employeeprofile;

                        EmployeeCard
                            .GetComponent<
                                EmployeeCardDetails
                            >().EmployeeUIPanel = this.EmployeeUIPanel;

                        EmployeeCard
                            .GetComponent<EmployeeCardDetails>()
                            .ShowAttendenceButton = ShowAttendenceButton;

                        EmployeeCard
                            .GetComponent<EmployeeCardDetails>()
                            .EmployeeDetailspanel = EmployeeDetailspanel;

                        if (item.Value.SalaryType != "Job Based")
                        {
                            GameObject attendencecard = Instantiate(
                                AttendanceCard,
                                Vector3.zero,
                                Quaternion.identity
                            );

                            attendencecard.transform.SetParent(
                                EmployeeAttendenceChildHolder,
                                false
                            );

                            attendencecard.GetComponent<AttendenceCard>().Employeename.text =
                                item.Value.LegalName;

                            attendencecard.GetComponent<AttendenceCard>().Role.text =
                                item.Value.Role;
                            attendencecard.GetComponent<AttendenceCard>().HorizontalScrollbar.horizontalScrollbar =
                                HorizontalScrollBar;

                            attendencecard.GetComponent<AttendenceCard>().MobileNumber =
                                item.Value.MobileNumber;

                            attendencecard.GetComponent<AttendenceCard>().employeedetails =
                                new EmployeeDetails();

                            attendencecard.GetComponent<AttendenceCard>().employeedetails =
                                item.Value;

                            attendencecard.GetComponent<AttendenceCard>().MonthDropdown =
                                MonthDropdown;

                            attendencecard.GetComponent<AttendenceCard>().YearDropdown =
                                YearDropDown;

                            attendencecard.GetComponent<AttendenceCard>().DatesShow = DatesShow;

                            attendencecard.GetComponent<AttendenceCard>().addEmployee = this;

                            attendencecard.GetComponent<AttendenceCard>().LoadAttendenceDate();

                            AttendenceGameObject.Add(attendencecard);

                            employeegameobjectdictionary.Add(item.Key, attendencecard);
                        }

                        GameObject EmployeeProfile = Instantiate(
                            EmployeeProfileCards,
                            Vector3.zero,
                            Quaternion.identity
                        );

                        EmployeeProfile.transform.SetParent(EmployeeProfileChildHolder, false);

                        EmployeeProfile
                            .GetComponent<EmployeeListProfile>()
                            .details = new EmployeeDetails();

                        EmployeeProfile
                            .GetComponent<EmployeeListProfile>()
                            .details = item.Value;

                        EmployeeProfile
                            .GetComponent<EmployeeListProfile>()
                            .EmployeeName
                            .text = item.Value.LegalName;

                        EmployeeProfile.GetComponent<EmployeeListProfile>().Role.text =
                            item.Value.Role;

                        EmployeeProfile
                            .GetComponent<EmployeeListProfile>()
                            .MobileNumber
                            .text = item.Value.MobileNumber;

                        EmployeeProfile
                            .GetComponent<EmployeeListProfile>()
                            .Employeeprofile = Employeeprofile;

                        EmployeeProfile
                            .GetComponent<
                                EmployeeListProfile
                            >().EmployeeUIPanel = this.EmployeeUIPanel;
                    }
                }
            }
            else
            {
                Debug.LogError("Error retrieving data from Firebase: " + request.error);
            }
        }
    }

    /// <summary>
    /// Mobile counterpart of GetEmployeeData. It leaves the dropdowns as they are and starts the
    /// mobile employee read and the role read.
    /// </summary>
    public void ReadEmployeeDataMobile()
    {
        StartCoroutine(GetEmployeeDataMobile());

        StartCoroutine(ReadRoleData());
    }

    /// <summary>
    /// Rebuilds the mobile lists from one GET of all employee records. Unlike ReadEmployeeData, it
    /// does not clear roles, and every employee gets an attendance card whatever the salary type.
    /// These cards are not added to AttendenceGameObject or employeegameobjectdictionary.
    /// </summary>
    IEnumerator GetEmployeeDataMobile()
    {
        employeedata.Clear();

        employeegameobjectdictionary.Clear();

        AttendenceGameObject.Clear();

        AttendenceGameObject.Clear();

        for (int i = 0; i < EmployeeAttendenceChildHolderMobile.childCount; i++)
        {
            Destroy(EmployeeAttendenceChildHolderMobile.GetChild(i).gameObject);
        }

        for (int i = 0; i < EmployeeProfileChildHolderMobile.childCount; i++)
        {
            Destroy(EmployeeProfileChildHolderMobile.GetChild(i).gameObject);
        }

        string url =
            DatabaseManager.instance.databaseUrl
            + DatabaseManager.instance.UserId
            + "/SoftwareDetails/EmployeeData.json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string json = request.downloadHandler.text;

                Debug.Log("Firebase Response: " + json);

                // Restarted before any card is built, because every new card receives this same
                // settings object.
                settings.Restart();

                JsonSerializerSettings jsonSettings = new JsonSerializerSettings();

                Dictionary<
                    string,
                    EmployeeDetails
                > data = JsonConvert.DeserializeObject<Dictionary<string, EmployeeDetails>>(
                    json,
                    jsonSettings
                );

                if (data != null)
                {
                    employeedata.AddRange(data);

                    foreach (var item in data)
                    {
                        GameObject EmployeeProfile = Instantiate(
                            MobileEmployeePrefab,
                            Vector3.zero,
                            Quaternion.identity
                        );

                        EmployeeProfile.transform.SetParent(EmployeeProfileChildHolderMobile, false);

                        EmployeeProfile
                            .GetComponent<EmployeeMobileData>()
                            .EmployeeName.text = item.Value.LegalName;

                        EmployeeProfile
                            .GetComponent<EmployeeMobileData>()
                            .EmployeeRole.text = item.Value.Role;

                        EmployeeProfile
                            .GetComponent<EmployeeMobileData>()
                            .details = item.Value;

                        EmployeeProfile
                            .GetComponent<EmployeeMobileData>()
                            .attendenceprofile = attendenceprofile;

                        EmployeeProfile
                            .GetComponent<EmployeeMobileData>()
                            .AttendenceProfilePage = AttendenceProfilePage;

                        // CalculateDays is called only after details and the profile references
                        // have been assigned.
                        EmployeeProfile
                            .GetComponent<EmployeeMobileData>()
                            .CalculateDays();

                        GameObject attendencecard = Instantiate(
                            MobileEmployeeAttendencePrefab,
                            Vector3.zero,
                            Quaternion.identity
                        );

                        attendencecard.transform.SetParent(
                            EmployeeAttendenceChildHolderMobile,
                            false
                        );

                        attendencecard
                            .GetComponent<EmployeeMobileAttendence>()
                            .Employeename.text = item.Value.LegalName;

                        attendencecard
                            .GetComponent<EmployeeMobileAttendence>()
                            .Role.text = item.Value.Role;

                        attendencecard
                            .GetComponent<EmployeeMobileAttendence>()
                            .addEmployee = this;

                        attendencecard
                            .GetComponent<EmployeeMobileAttendence>()
                            .employeedetails = item.Value;

                        attendencecard
                            .GetComponent<EmployeeMobileAttendence>()
                            .datesettings = settings;

                        attendencecard
                            .GetComponent<EmployeeMobileAttendence>()
                            .attendenceprofile = attendenceprofile;

                        attendencecard
                            .GetComponent<EmployeeMobileAttendence>()
                            .AttendenceProfilePage = AttendenceProfilePage;

                        attendencecard
                            .GetComponent<EmployeeMobileAttendence>()
                            .attendencemobilepanel = AttendenceMobilePanel;

                        // LoadAttendence is called last, after the record, settings, panels and
                        // this component are assigned.
                        attendencecard.GetComponent<EmployeeMobileAttendence>().LoadAttendence();
                    }
                }
            }
            else
            {
                Debug.LogError("Error retrieving data from Firebase: " + request.error);
            }
        }
    }

    //Get Attendence

    public void ReadAttendenceontheBasisofCalender()
    {
        // Asks every desktop attendance card to reload by calendar. Each object in the list must
        // carry AttendenceCard.
        if (AttendenceGameObject.Count > 0)
        {
            foreach (var gameobject in AttendenceGameObject)
            {
                gameobject
                    .GetComponent<AttendenceCard>()
                    .LoadAttendenceOnTheBasisofCalender();
            }
        }
    }

    /// <summary>
    /// PUTs one day's code to EmployeeData/{phone}/Attendence/{year}/{month}/{date}.json. Each day
    /// is its own node, so this write leaves the rest of the record untouched.
    /// </summary>
    IEnumerator WriteEvredayAttendence(
        string PhoneNumber,
        string year,
        string month,
        string date,
        string attendence
    )
    {
        string url =
            DatabaseManager.instance.databaseUrl
            + DatabaseManager.instance.UserId
            + "/SoftwareDetails/EmployeeData/"
            + PhoneNumber
            + "/Attendence/"
            + year
            + "/"
            + month
            + "/"
            + date
            + ".json";

        // The body must be JSON, so the code is wrapped in quotes: P is sent as "P" with the quote
        // marks included. No escaping is done, so a code must not contain a quote or a backslash.
        string jsonString = "\"" + attendence + "\"";

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsonString))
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

                attendenceread = true;
            }
        }
    }

    //send Attendence data

    public void SendAttendence()
    {
        // Starts one write per pending desktop entry and moves that entry's chart count straight
        // away, before the server answers. The stored dropdownvalue is one-based. With a stored 2
        // and the dropdown now at 3, chartElements[1] drops by one and chartElements[2] gains one.
        // Both values must therefore be at least 1.
        foreach (var item in Attendencetobesend)
        {
            StartCoroutine(SendAttendenceEnum(item.Key, item.Value.attendence));

            item.Value.type.chart.chartElements[item.Value.type.dropdownvalue - 1].value--;

            item.Value.type.dropdownvalue = item.Value.type.dropdown.value;

            item.Value.type.chart.chartElements[item.Value.type.dropdownvalue - 1].value++;
        }
    }

    /// <summary>
    /// PUTs a quoted attendance code to the given URL. Failed writes are logged and not counted.
    /// When the success count reaches the combined size of both pending dictionaries, it clears
    /// them and the caches, reloads through GetEmployeeData and resets the counter. If any write
    /// fails, or only one of the two dictionaries has been sent, that total is not reached and the
    /// entries stay queued.
    /// </summary>
    public IEnumerator SendAttendenceEnum(string url, string attendence)
    {
        Debug.Log("Called");
        string jsonString = "\"" + attendence + "\"";

        using (UnityWebRequest www = UnityWebRequest.Put(url, jsonString))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to write data to Firebase: " + www.error);

                ErrorHandler.Log("failed to  updated Attendence");
            }
            else
            {
                ErrorHandler.Log("Attendence updated successfully");

                Debug.Log("Data written successfully to Firebase.");

                attendenceread = true;

                attendencecount++;

                if (attendencecount == Attendencetobesend.Count + AttendencetobesendMobile.Count)
                {
                    Attendencetobesend.Clear();

                    AttendencetobesendMobile.Clear();

                    employeedata.Clear();

                    employeegameobjectdictionary.Clear();

                    AttendenceGameObject.Clear();

                    // Resets the dropdowns to today and rebuilds the desktop lists, so the cards
                    // show what was just written.
                    GetEmployeeData();

                    attendencecount = 0;
                }
            }
        }
    }

    public void SendAttendenceMobile()
    {
        // Starts one write per pending mobile entry. Unlike SendAttendence, it changes no chart.
        foreach (var item in AttendencetobesendMobile)
        {
            StartCoroutine(SendAttendenceEnum(item.Key, item.Value.attendence));
        }
    }

    /// <summary>
    /// Option index 5 switches the form to task entry, showing the add-task button and hiding the
    /// salary field. Any other option does the reverse.
    /// </summary>
    public void ChangeSalaryType()
    {
        if (SalaryType.value == 5)
        {
            AddTaskButton.SetActive(true);

            SalaryGameObject.SetActive(false);
        }
        else
        {
            AddTaskButton.SetActive(false);

            SalaryGameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Flat employee record with string fields only; the Employees list holds these.
    /// </summary>
    [Serializable]
    public class EmployeeData
    {
        public string LegalName;

        public string MobileNumber;

        public string Role;

        public string FromTime;

        public string ToTime;

        public string Salary;

        public string SalaryDate;

        public string SalaryType;

        public string PaidLeaves;

        public string OpeningBalance;

        public string OpeningBalanceType;
    }

    /// <summary>
    /// Shape of one record under EmployeeData/{mobile number}. JsonConvert maps fields by name, so
    /// renaming a field changes the key it is stored under. All scalar values are strings,
    /// including amounts and counts.
    /// </summary>
    [Serializable]
    public class EmployeeDetails
    {
        public string FromTime;

        public string LegalName;

        public string MobileNumber;

        public string OpeningBalance;

        public string OpeningBalanceDate;

        public string PaidLeaves;

        public string Role;

        public string Salary;

        public string SalaryDate;

        public string SalaryType;

        public string ToTime;

        public string OpeningBalanceType;

        /// <summary>
        /// Maps the year as text to that year's months. Each month maps a date key, such as "05-3-"
        /// plus the year, to a code like "P", "A" or "X".
        /// </summary>
        public Dictionary<string, YearAttendance> Attendence;

        public Dictionary<string, PayslipInformation> PaySlip;

        public Dictionary<
            string,
            EmployeeJobs.EmployeePredefinedTasks
        > PredefinedTasks;

        public Dictionary<string, Taskinformation> Tasks;

        public string EmployeeId;

        public string Department;

        public string BankAccountNumber;

        public string IFSCCode;

        public string UANNumber;

        public string PanNumber;

        public string DateOfJoining;

        public string AdhaarCardNumber;

        public string ProfitFundAccountNumber;

        public string ProfilePhoto;
    }

    /// <summary>
    /// Payslip amounts and references, all kept as strings and keyed in EmployeeDetails.PaySlip.
    /// </summary>
    [Serializable]
    public class PayslipInformation
    {
        public string Bonuses;

        public string HRA;

        public string ConveyanceAllowance;

        public string FixedAllowance;

        public string ProvidentFunds;

        public string EmployeeStateInsurance;

        public string ProfessionalTax;

        public string TDS;

        public string LoanDeduction;

        public string LoanReference;

        public string FixedDeduction;
    }

    /// <summary>
    /// One dictionary per month. The field names must match the month names AddEmployeeInformation
    /// produces, because AssignDictionary finds them by name and JSON uses them as keys. Months
    /// with no data stay null.
    /// </summary>
    [Serializable]
    public class YearAttendance
    {
        public Dictionary<string, string> January;

        public Dictionary<string, string> February;

        public Dictionary<string, string> March;

        public Dictionary<string, string> April;

        public Dictionary<string, string> May;

        public Dictionary<string, string> June;

        public Dictionary<string, string> July;

        public Dictionary<string, string> August;

        public Dictionary<string, string> September;

        public Dictionary<string, string> October;

        public Dictionary<string, string> November;

        public Dictionary<string, string> December;
    }

    /// <summary>
    /// Dates starts as an empty dictionary, unlike the month fields of YearAttendance.
    /// </summary>
    [Serializable]
    public class MonthAttendance
    {
        public Dictionary<string, string> Dates = new Dictionary<string, string>();
    }

    /// <summary>
    /// Task entry with string fields only, stored in EmployeeDetails.Tasks.
    /// </summary>
    [Serializable]
    public class Taskinformation
    {
        public string TaskName;

        public string NumberOfTasks;

        public string Salary;
    }
}
