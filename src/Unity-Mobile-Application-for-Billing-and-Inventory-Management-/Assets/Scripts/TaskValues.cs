/*
 * Holds the UI references for one task: its name, salary input and task data.
 */
using TMPro;
using UnityEngine;

public class TaskValues : MonoBehaviour
{
    public TMP_Text TaskName;

    public TMP_InputField Salary;


    public EmployeeJobs.EmployeePredefinedTasks tasks;


}
