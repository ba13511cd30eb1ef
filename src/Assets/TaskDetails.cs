/*
 * Shows one task's subtasks by instantiating a row prefab for each entry in the subTasks
 * dictionary and wiring each row's IDs, toggle and employee name. Start builds the rows once, so
 * subTasks must already be filled by then. Each row's employee name is fetched asynchronously by
 * mobile number. AddSubTaskAssign opens the add-subtask panel and hands it this task's state.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static CreateJobs;
using Newtonsoft.Json;
using UnityEngine.Networking;

public class TaskDetails : MonoBehaviour
{
    public string TaskId;
    public JobDetails jobDetails;
    public TMP_Text TaskName;
    public TMP_Text TaskDeadline;
    public Button AddSubTaskButton;
    public GameObject AddSubTaskPanel;
    public AddSubTaskPanelManager AddSubTaskPanelManager;
    public GameObject SubTaskGameObject;
    public Transform SubtaskChildHolder;
   


    public Dictionary<string, SubTasks> subTasks=new Dictionary<string, SubTasks>();
    private void Start()
    {
        
        GetSubTasks();
        
    }
    public void GetSubTasks()
    {
        if(subTasks != null)
        {
            foreach(KeyValuePair<string, SubTasks> keypair in subTasks) {

                GameObject gameObject =Instantiate(SubTaskGameObject,Vector3.zero,Quaternion.identity);
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position under the new parent.
                gameObject.transform.SetParent(SubtaskChildHolder, false);
                gameObject.GetComponent<SubTaskDetails>().SubTaskName.text = keypair.Value.SubTaskName;
                gameObject.GetComponent<SubTaskDetails>().TaskId = TaskId;
                gameObject.GetComponent<SubTaskDetails>().JobId = jobDetails.JobId;
                gameObject.GetComponent<SubTaskDetails>().SubTaskId = keypair.Key;
                // A status other than "True" or "False", or a null one, leaves the toggle at the
                // prefab's default state.
                if (keypair.Value.SubTaskStatus!=null)
                {
                    if(keypair.Value.SubTaskStatus == "True")
                    {
                        gameObject.GetComponent<SubTaskDetails>().StatusToggle.isOn=true;
                    }
                    if (keypair.Value.SubTaskStatus == "False")
                    {
                        gameObject.GetComponent<SubTaskDetails>().StatusToggle.isOn = false;
                    }
                }
                // The listener is added only after isOn is set, so restoring the stored state does
                // not fire ChangeTask and PUT the same value back.
                gameObject.GetComponent<SubTaskDetails>().StatusToggle.onValueChanged.AddListener(gameObject.GetComponent<SubTaskDetails>().ChangeTask);
                StartCoroutine(GetEmployeeName(keypair.Value.EmployeeMobileNumber, gameObject.GetComponent<SubTaskDetails>()));
            }
        }
    }
    /// <summary>
    /// Reads the employee's legal name from EmployeeData/&lt;mobile number&gt;/LegalName.json. The
    /// response is a JSON string, so it is deserialized to strip the quotes before being written to
    /// the row's label.
    /// </summary>
    IEnumerator GetEmployeeName(string mobilenumber, SubTaskDetails taskdetails) {

        string url=DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/"+ mobilenumber + "/LegalName.json";
        UnityWebRequest request = UnityWebRequest.Get(url);

        // Send the request and wait for a response
        yield return request.SendWebRequest();

        // Check if the request was successful
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string jsonData = request.downloadHandler.text;
            taskdetails.EmployeeName.text= JsonConvert.DeserializeObject<string>(jsonData);

        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }

    }

    public void AddSubTaskAssign()
    {
        AddSubTaskPanel.SetActive(true);
        AddSubTaskPanelManager =AddSubTaskPanel.GetComponent<AddSubTaskPanelManager>();
        AddSubTaskPanelManager.TaskId = TaskId;
        // The panel gets the same dictionary reference, so any changes the panel makes to SubTasks
        // are made to this task's dictionary as well.
        AddSubTaskPanelManager.SubTasks=subTasks;
        AddSubTaskPanelManager.JobDetails=jobDetails;
        AddSubTaskPanelManager.SubTasksGameObject = SubTaskGameObject;
        AddSubTaskPanelManager.SubtaskChildHolder= SubtaskChildHolder;
    }
}
