using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Newtonsoft.Json;
using TMPro;

public class AddSubTaskPanelManager : MonoBehaviour
{
    public string TaskId;
    public TMP_InputField SubTaskName;
    public TMP_InputField SubTaskDescription;
    public TMP_Dropdown Employees;
    public TMP_InputField EstimatedTime;
    public Dictionary<string, CreateJobs.SubTasks> SubTasks = new Dictionary<string, CreateJobs.SubTasks>();

    public CreateJobs.SubTasks subtasks;
    public CreateJobs.JobDetails JobDetails;
    public GameObject SubTasksGameObject;
    public Transform SubtaskChildHolder;
    public Toggle TaskSaveToggle;
    public TMP_Dropdown PredefinedTaskDropdown;
    public Dictionary<string, PredefinedTasks> PredefindTaskDictionary = new Dictionary<string, PredefinedTasks>();

    [System.Serializable]
    public class PredefinedTasks
    {
        public string TaskName;
        public string TaskDescription;
        public string EstimatedTime;
    }

    // Start is called before the first frame update
    void Start()
    {
        PredefinedTaskDropdown.ClearOptions();
        StartCoroutine(GetPredifenedTasks());

    }
    IEnumerator GetPredifenedTasks()
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/PredefinedTasks.json";
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string retrievedJson = request.downloadHandler.text;

            // A body of null, as for a path with no data, deserializes to null; the fallback keeps
            // the dictionary usable.
            PredefindTaskDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, PredefinedTasks>>(retrievedJson) ?? new Dictionary<string, PredefinedTasks>();

            List<TMP_Dropdown.OptionData> fetcheddata = new List<TMP_Dropdown.OptionData>();
            // A blank first entry means selecting option 0 matches no fetched key and leaves the
            // input fields as they are.
            fetcheddata.Add(new TMP_Dropdown.OptionData(""));
            foreach (var item in PredefindTaskDictionary)
            {
                fetcheddata.Add(new TMP_Dropdown.OptionData(item.Key));
            }
            PredefinedTaskDropdown.AddOptions(fetcheddata);


        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }
    public void SelectPredefinedTasks()
    {
        foreach (var item in PredefindTaskDictionary)
        {
            // Matches on the option label, so the dropdown labels must stay identical to the
            // dictionary keys.
            if (item.Key == PredefinedTaskDropdown.options[PredefinedTaskDropdown.value].text)
            {
                SubTaskName.text = item.Value.TaskName;
                SubTaskDescription.text = item.Value.TaskDescription;
                EstimatedTime.text = item.Value.EstimatedTime;
            }
        }
    }
    public void CreateSubTask()
    {
        StartCoroutine(PostSubTasks());
    }

    IEnumerator PostSubTasks()
    {
        // The timestamp is the subtask's key in the path; two subtasks created with the same
        // timestamp would overwrite each other, because the request is a PUT.
        string uniquenumber = ApplicationManager.instance.GetCurrentTimeStamp();
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/" + JobDetails.JobId + "/TaskDetails/" + TaskId + "/SubTasks/" + uniquenumber + ".json";

        subtasks = new CreateJobs.SubTasks();
        subtasks.SubTaskName = SubTaskName.text;
        subtasks.SubTaskDescription = SubTaskDescription.text;
        subtasks.EstimatedTime = EstimatedTime.text;
        // Status is stored as the string "False", not as a JSON boolean.
        subtasks.SubTaskStatus = "False";

        // The employee comes from JobUIData's dropdown. Its label is a name, mapped back to the
        // number key, and the first match wins. With no match, EmployeeMobileNumber stays unset.
        if (JobUIData.Instance.EmployeedData != null)
        {
            foreach (var employee in JobUIData.Instance.EmployeedData)
            {
                if (employee.Value == JobUIData.Instance.EmployeeDropdown.options[JobUIData.Instance.EmployeeDropdown.value].text)
                {
                    subtasks.EmployeeMobileNumber = employee.Key;
                    break;
                }
            }
        }


        string json = Newtonsoft.Json.JsonConvert.SerializeObject(subtasks);
        using (UnityWebRequest www = UnityWebRequest.Put(url, json))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("job not saved");
            }
            else
            {
                Debug.Log("Job Saved");
                // The row is created only after the save succeeds, so the list shows only stored
                // subtasks.
                GameObject SubtasksObject = Instantiate(SubTasksGameObject, Vector3.zero, Quaternion.identity);
                SubtasksObject.transform.SetParent(SubtaskChildHolder, false);
                SubtasksObject.GetComponent<SubTaskDetails>().SubTaskName.text = subtasks.SubTaskName;
                SubtasksObject.GetComponent<SubTaskDetails>().StatusToggle.onValueChanged.AddListener(SubtasksObject.GetComponent<SubTaskDetails>().ChangeTask);
                SubtasksObject.GetComponent<SubTaskDetails>().TaskId = TaskId;
                SubtasksObject.GetComponent<SubTaskDetails>().JobId = JobDetails.JobId;
                SubtasksObject.GetComponent<SubTaskDetails>().SubTaskId = uniquenumber;

                // This can run with an unset number; PostEmployeesName then returns without
                // writing.
                StartCoroutine(GetEmployeeName(subtasks.EmployeeMobileNumber, SubtasksObject.GetComponent<SubTaskDetails>()));

                if (TaskSaveToggle.isOn)
                {
                    // This reads the input fields again, not the subtasks object, so edits made
                    // while the first request runs are saved here.
                    StartCoroutine(PredefinedSubTaskSave());
                }
            }

        }
    }
    IEnumerator PredefinedSubTaskSave()
    {
        // The task name is the key in the path, so saving a name that already exists replaces that
        // predefined task.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/PredefinedTasks/" + SubTaskName.text + ".json";
        PredefinedTasks tasks = new PredefinedTasks();
        tasks.TaskName = SubTaskName.text;
        tasks.TaskDescription = SubTaskDescription.text;
        tasks.EstimatedTime = EstimatedTime.text;

        string json = Newtonsoft.Json.JsonConvert.SerializeObject(tasks);
        using (UnityWebRequest www = UnityWebRequest.Put(url, json))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("job not saved");
            }
            else
            {
                Debug.Log("Job Saved");
                // The indexer replaces an existing entry instead of throwing on a duplicate name.
                PredefindTaskDictionary[SubTaskName.text] = tasks;
                // This rebuilds the list with the same blank first entry, so option indices line
                // up as they do after loading.
                PredefinedTaskDropdown.ClearOptions();
                List<TMP_Dropdown.OptionData> fetcheddata = new List<TMP_Dropdown.OptionData>();
                fetcheddata.Add(new TMP_Dropdown.OptionData(""));
                foreach (var item in PredefindTaskDictionary)
                {
                    fetcheddata.Add(new TMP_Dropdown.OptionData(item.Key));
                }
                PredefinedTaskDropdown.AddOptions(fetcheddata);
            }

        }
    }

    IEnumerator GetEmployeeName(string mobilenumber, SubTaskDetails taskdetails)
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + mobilenumber + "/LegalName.json";
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string retrievedJson = request.downloadHandler.text;
            // The body is a JSON string literal; deserializing it removes the surrounding quotes.
            taskdetails.EmployeeName.text = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(retrievedJson);
            StartCoroutine(PostEmployeesName(mobilenumber, Newtonsoft.Json.JsonConvert.DeserializeObject<string>(retrievedJson)));

        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }
    IEnumerator PostEmployeesName(string MobileNumber, string EmployeeName)
    {
        // No number means there is no key to write under.
        if (string.IsNullOrEmpty(MobileNumber))
        {
            yield break;
        }
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/" + JobDetails.JobId + "/Employees/" + MobileNumber + ".json";

        // The quotes make the body a JSON string, so the node holds the name directly.
        string json = "\"" + EmployeeName + "\"";
        using (UnityWebRequest www = UnityWebRequest.Put(url, json))
        {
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
