/*
 * Defines a new employee role and saves it. Start fills both time dropdowns from one list of
 * half-hour labels. AddRoleData checks the entered name, copies the form's displayed values into a
 * RoleData, serializes it with Newtonsoft.Json and passes it to the AddRoleInformation coroutine.
 * That coroutine PUTs the JSON under the user's RoleData node. Only after the request succeeds
 * does it add the role to AddEmployee.instance.RoleDictionary and rebuild AddEmployee's Role
 * dropdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static AddEmployee;
using Debug = UnityEngine.Debug;

public class AddRole : MonoBehaviour
{
    public TMP_InputField RoleName;
    public TMP_Dropdown TimeFrom;
    public TMP_Dropdown TimeTo;
    public TMP_InputField Salary;
    public TMP_Dropdown Salarytype;
    public TMP_Dropdown SalaryDate;

    public TMP_InputField AllowedPaidLeaves;


    public GameObject FromTimeGameObject;
    public GameObject ToTimeGameObject;
    public TMP_Text FromTimeText;
    public TMP_Text ToTimeText;
    public GameObject FromTimeButton;
    public GameObject ToTimeButton;
    public Transform FromTimePanel;
    public Transform ToTimePanel;

    /// <summary>
    /// Both TimeFrom and TimeTo get this same list, so an index means the same time in either
    /// dropdown.
    /// </summary>
    public List<string> TimeList = new List<string>();
    /// <summary>
    /// Trace: the "am" pass gives "1:00 am" through "11:30 am", then "12:00 pm" and "12:30 pm". The
    /// "pm" pass gives "1:00 pm" through "11:30 pm", then "12:00 am" and "12:30 am". That is 48
    /// labels, with index 0 being "1:00 am".
    /// </summary>
    private void Start()
    {
        string typeoftime = "am";
        for (var i = 1; i <= 12; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                if (i != 12)
                {
                    if (j == 0)
                    {
                        TimeList.Add(i.ToString() + ":00 " + typeoftime);
                    }
                    if (j == 1)
                    {
                        TimeList.Add(i.ToString() + ":30 " + typeoftime);
                    }
                }
                else
                {
                    if (typeoftime == "am")
                    {
                        if (j == 0)
                        {
                            TimeList.Add(i.ToString() + ":00 pm");
                        }
                        if (j == 1)
                        {
                            TimeList.Add(i.ToString() + ":30 pm");
                        }
                    }
                    if (typeoftime == "pm")
                    {
                        if (j == 0)
                        {
                            TimeList.Add(i.ToString() + ":00 am");
                        }
                        if (j == 1)
                        {
                            TimeList.Add(i.ToString() + ":30 am");
                        }
                    }

                }
            }
            if (i == 12 && typeoftime == "am")
            {
                // With i reset to 0, the loop increment restarts the hours at 1 for the "pm" pass.
                // After the "pm" pass reaches 12, i becomes 13 and the loop ends.
                i = 0;
                typeoftime = "pm";
            }
        }

        // Add the options to the dropdown:

        TimeFrom.AddOptions(TimeList);
        TimeTo.AddOptions(TimeList);
    }
    /// <summary>
    /// The list moves in 30-minute steps, so index plus one is half an hour later. For example,
    /// "9:00 am" at index 16 makes TimeTo show "9:30 am" at index 17.
    /// </summary>
    public void FromTimeSelect()
    {
        int selectedtime = TimeFrom.value;
        TimeTo.value = selectedtime + 1;
        TimeTo.RefreshShownValue();
    }
    public void AddRoleData()
    {
        // Only an exactly empty name is rejected here.
        if (RoleName.text == string.Empty)
        {
            ErrorHandler.LogError("Enter Role Name");
            return;
        }
        // The duplicate test is an exact, case-sensitive match against the RoleName of every
        // stored role.
        foreach (var item in AddEmployee.instance.RoleDictionary)
        {
            if (item.Value.RoleName == RoleName.text)
            {
                ErrorHandler.LogError("Role already exists");
                return;
            }
        }
        RoleData roleData = new RoleData();
        roleData.RoleName = RoleName.text;
        int roleindex = SalaryDate.value;
        // The chosen option's text is stored, not its index.
        roleData.SalaryDate = SalaryDate.options[roleindex].text;


        roleData.TimeFrom = TimeFrom.options[TimeFrom.value].text;
        roleData.TimeTo = TimeTo.options[TimeTo.value].text;
        // Salary and allowed leaves are saved as typed text and are not parsed here.
        roleData.AllowedPaidLeaves = AllowedPaidLeaves.text;
        roleData.SalaryType = Salarytype.options[Salarytype.value].text;
        roleData.Salary = Salary.text;


        // Jsonify the role informaiton 
        string jsondata = JsonConvert.SerializeObject(roleData);
        StartCoroutine(AddRoleInformation(jsondata, roleData.RoleName, roleData));

    }

    /// <summary>
    /// Newtonsoft writes each public field under its own name, so these field names become the JSON
    /// keys in the database.
    /// </summary>
    [Serializable]
    public class RoleData
    {
        public string RoleName;
        public string TimeFrom;
        public string TimeTo;
        public string Salary;
        public string SalaryType;
        public string SalaryDate;
        public string AllowedPaidLeaves;
    }

    private IEnumerator AddRoleInformation(string jsondata, string RoleName, RoleData data)
    {
        // The escaped role name is one path segment and becomes the key of the role's node; a PUT
        // replaces whatever is stored there.
        string url = $"{DatabaseManager.instance.databaseUrl}{DatabaseManager.instance.UserId}" + $"/SoftwareDetails/RoleData/{Uri.EscapeDataString(RoleName)}.json";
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
                // The local dictionary and dropdown change only after a successful write, so a
                // failed request leaves them as they were.
                AddEmployee.instance.RoleDictionary.Add(data.RoleName, data);
                AddEmployee.instance.Role.options.Clear();
                AddEmployee.instance.Role.AddOptions(AddEmployee.instance.RoleDictionary.Keys.ToList());
            }
        }
    }
}
