/*
 * Represents one subtask row whose toggle writes its completion state to a REST database path
 * built from the job, task and subtask IDs. ChangeTask is the toggle's handler and starts the PUT
 * coroutine. JobId, TaskId and SubTaskId must be set before the toggle changes, or the URL will be
 * wrong.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static CreateJobs;

public class SubTaskDetails : MonoBehaviour
{
    public TMP_Text SubTaskName;
    public TMP_Text EmployeeName;
    public Toggle StatusToggle;
    public string JobId;
    public string TaskId;
    public string SubTaskId;
    public void ChangeTask(bool x)
    {
        StartCoroutine(PostSubtaskStatus(x));
    }

    IEnumerator PostSubtaskStatus(bool x)
    {
        string url= DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/"
            + JobId +"/TaskDetails/"+TaskId + "/SubTasks/"+SubTaskId + "/SubTaskStatus.json";
        string status = "Blah";
        if (x == true)
        {
            status="True";
        }
        else {
            status = "False";

        }
        // Serializing the string wraps it in JSON quotes, so the body is "True" or "False" as a
        // JSON string, matching the values TaskDetails compares against.
        status = JsonConvert.SerializeObject(status);

        using (UnityWebRequest www = UnityWebRequest.Put(url, status)) {

            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("job not saved");
            }
            else
            {
                Debug.Log("Job Saved");
               
            }
        }

    }

}
