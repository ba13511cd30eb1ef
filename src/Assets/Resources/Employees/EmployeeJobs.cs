/*
 * Validates and saves a predefined job from three input fields. SendEmployeeJobs rejects a name
 * already in AddEmployee.instance's task dictionary, then an empty name, then an empty salary, and
 * only then starts PostEmployeeJobs. That coroutine PUTs the serialized task to a URL ending in
 * the task name and, only on success, adds it to the shared dictionary, creates a TaskPrefab row
 * under TaskChildholder, clears the inputs and hides this panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using System;
using Newtonsoft.Json;

public class EmployeeJobs : MonoBehaviour
{
    public TMP_InputField TaskName;
    public TMP_InputField TaskDescription;
    public TMP_InputField Salary;

    [Serializable]
    public class EmployeePredefinedTasks
    {
        public string TaskName;
        public string TaskDescription;
        public string Salary;
    }

    public void SendEmployeeJobs()
    {
        foreach (var item in AddEmployee.instance.employeepredefinedtaskdictionary)
        {
            // The match is exact and case-sensitive, so Cleaning and cleaning count as different
            // tasks.
            if (item.Value.TaskName == TaskName.text)
            {
                ErrorHandler.LogError("Task name Already exist");
                return;
            }
        }
        if (TaskName.text == string.Empty)
        {

            ErrorHandler.LogError("Enter the task name");
            return;

        }
        if (Salary.text == string.Empty)
        {
            ErrorHandler.LogError("Enter the salary");
            return;
        }
        StartCoroutine(PostEmployeeJobs());
    }
    IEnumerator PostEmployeeJobs()
    {
        // The task name is both the last URL segment and the dictionary key, so each name maps to
        // one remote record.
        string databaseUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/PredefinedJobs/" + TaskName.text + ".json";

        EmployeePredefinedTasks tasks = new EmployeePredefinedTasks();

        tasks.TaskName = TaskName.text;
        tasks.TaskDescription = TaskDescription.text;
        tasks.Salary = Salary.text;

        // Salary stays the raw input text, so it is serialized as a JSON string, not a number.
        string jsonData = JsonConvert.SerializeObject(tasks);
        using (UnityWebRequest www = UnityWebRequest.Put(databaseUrl, jsonData))
        {
            // Set the Content-Type header to application/json
            www.SetRequestHeader("Content-Type", "application/json");
            // Send the request and wait for a response
            yield return www.SendWebRequest();
        if (www.result != UnityWebRequest.Result.Success)
        {
            ErrorHandler.LogError("Task not saved");
        }
        else
        {
            ErrorHandler.Log("Task Saved");
            // Dictionary.Add throws on an existing key; the duplicate check in SendEmployeeJobs
            // runs before the request is sent, and its result is what keeps this key new.
            AddEmployee.instance.employeepredefinedtaskdictionary.Add(tasks.TaskName, tasks);
            foreach (var item in AddEmployee.instance.employeepredefinedtaskdictionary)
            {
                Debug.Log(item.Key);
            }
            GameObject task = Instantiate(AddEmployee.instance.TaskPrefab);
            task.transform.SetParent(AddEmployee.instance.TaskChildholder, false);
            task.GetComponent<TaskValues>().tasks = tasks;
            task.GetComponent<TaskValues>().TaskName.text = tasks.TaskName;
            task.GetComponent<TaskValues>().Salary.text = tasks.Salary;
            // Inputs are cleared before the panel is hidden, so the next time it is shown the form
            // starts empty.
            TaskName.text = string.Empty;
            TaskDescription.text = string.Empty;
            Salary.text = string.Empty;
            gameObject.SetActive(false);
        }
        }
    }
}
