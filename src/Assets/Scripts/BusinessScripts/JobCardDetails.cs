using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using static CreateJobs;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System;

public class JobCardDetails : MonoBehaviour
{
    /// <summary>
    /// Keys are used as employee mobile numbers in request paths; the values are not read here.
    /// </summary>
    public Dictionary<string, string> Employees = new Dictionary<string, string>();
    public TMP_Text JobName;
    public TMP_Text JobDescription;
    public TMP_Text JobDateShow;
    public TMP_Text Urgency;
    public Image NewImage;
    public CustomerPersonalDetails customerdetails;
    public CreateJobs.JobDetails jobdetails;

    public GameObject JobPanel;
    public GameObject AddSubTaskPanel;
    public bool Selected;

    public Canvas canvas;
    /// <summary>
    /// The drag copy, which exists from Changeposition until LeavePosition destroys it; Update
    /// moves it only while it is non-null.
    /// </summary>
    private GameObject go;
    public GameObject Clone;
    public GameObject Createjobpanel;
    public GraphicRaycaster raycaster;
    public EventSystem eventSystem;
    /// <summary>
    /// The status panel currently under the pointer, or null; Update rewrites it every frame of a
    /// drag.
    /// </summary>
    public GameObject listObject;

    public GameObject ToDoPanel;
    public GameObject PendingPanel;
    public GameObject CompletedPanel;

    public Transform EmployeeHolder;
    public GameObject EmployeePrefab;

    /// <summary>
    /// Spawns one EmployeePrefab per Employees entry; only the count matters, as no employee data
    /// is assigned to the spawned objects.
    /// </summary>
    void Start()
    {
        if(Employees != null && Employees.Count > 0)
        {
            foreach(KeyValuePair<string, string> Employee in Employees)
            {
                GameObject newObj = Instantiate(EmployeePrefab, Vector3.zero, Quaternion.identity);
                newObj.transform.SetParent(EmployeeHolder,false);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Built every frame, even when no drag is active.
        PointerEventData pointerEventData = new PointerEventData(eventSystem);
        pointerEventData.position = Input.mousePosition;
        if (go != null && Selected)
        {
            Vector2 localPos;
            // A null camera matches a Screen Space Overlay canvas; the point is converted into the
            // canvas's local space so anchoredPosition follows the cursor.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    canvas.transform as RectTransform, Input.mousePosition, null, out localPos);

            go.GetComponent<RectTransform>().anchoredPosition = localPos;

            // Raycast using the Graphics Raycaster and mouse click position
            List<RaycastResult> results = new List<RaycastResult>();
            raycaster.Raycast(pointerEventData, results);
            // Cleared before raycasting so that leaving all three panels drops the target; the
            // first matching hit returns and leaves it set.
            listObject = null;
            foreach (RaycastResult res in results)
            {
                if (results.Count > 0)
                {
                    if (res.gameObject == ToDoPanel || res.gameObject == PendingPanel || res.gameObject == CompletedPanel)
                    {
                        listObject = res.gameObject;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the previous job's task rows and images from the singleton panel before filling it
    /// with this job.
    /// </summary>
    public void SendData()
    {
        // Destroy is deferred to the end of the frame, so childCount and the child indices stay
        // stable while this loop runs.
        for (int i = 0; i < JobUIData.Instance.TaskChildHolder.childCount; i++)
        {
            Destroy(JobUIData.Instance.TaskChildHolder.GetChild(i).gameObject);
        }

        if (JobUIData.Instance.Images.Count > 0)
        {
            foreach(var image in JobUIData.Instance.Images)
            {
                Destroy(image.Value);
            }
        }

        JobUIData.Instance.imageindex = 0;

        JobUIData.Instance.ImageDetails = new Dictionary<string, string>();

        JobUIData.Instance.Images.Clear();

        JobUIData.Instance.JobDetails = jobdetails;

        JobUIData.Instance.PartyName.text = jobdetails.PartyName;
        JobUIData.Instance.PartyMobileNumber.text = jobdetails.PartyPhoneNumber;
        JobUIData.Instance.PartyAddress.text = jobdetails.BillingAddress;
        JobUIData.Instance.JobName.text = jobdetails.JobTitle;
        JobUIData.Instance.MainJobName.text = jobdetails.JobTitle;
        JobUIData.Instance.JobDescription.text = jobdetails.JobDescription;
        JobUIData.Instance.Deadline.text = jobdetails.CalenderDate;
        JobUIData.Instance.ReferenceNumber.text = jobdetails.ReferenceNumber;
        JobUIData.Instance.ServiceItem.text = jobdetails.Serviceitem;
        // Replaces the empty dictionary from above with the job's own Images dictionary, so the
        // panel and this job refer to the same object.
        JobUIData.Instance.ImageDetails = jobdetails.Images;
        JobUIData.Instance.GetEmployees();

        if (jobdetails.TaskDetails != null && jobdetails.TaskDetails.Count > 0)
        {
            // Creates one row per task; the dictionary key becomes TaskId, and every row gets this
            // job and the shared AddSubTaskPanel.
            foreach(KeyValuePair<string,CreateJobs.TaskDetails> taskdetails in jobdetails.TaskDetails)
            {
                TMP_Dropdown.OptionData optiondata = new TMP_Dropdown.OptionData();
                optiondata.text = taskdetails.Value.TaskName;
                GameObject newobj = Instantiate(JobUIData.Instance.TaskGameObject, Vector3.zero, Quaternion.identity);
                newobj.transform.SetParent(JobUIData.Instance.TaskChildHolder,false);
                newobj.GetComponent<TaskDetails>().TaskName.text = taskdetails.Value.TaskName;
                newobj.GetComponent<TaskDetails>().TaskId = taskdetails.Key;
                newobj.GetComponent<TaskDetails>().AddSubTaskPanel = AddSubTaskPanel;
                newobj.GetComponent<TaskDetails>().jobDetails = jobdetails;
                newobj.GetComponent<TaskDetails>().AddSubTaskButton.onClick.AddListener(newobj.GetComponent<TaskDetails>().AddSubTaskAssign);
                newobj.GetComponent<TaskDetails>().subTasks = taskdetails.Value.SubTasks;
            }
        }

        JobPanel.SetActive(true);
    }

    public void Changeposition()
    {
        // The copy is what the user drags; this card stays in its panel until a status save
        // succeeds.
        go = Instantiate(Clone, Vector3.zero, Quaternion.identity);
        // Fixes the width at 447 units and keeps the prefab's height.
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(447, go.GetComponent<RectTransform>().sizeDelta.y);
        go.GetComponent<FakeJob>().JobName.text = jobdetails.JobTitle;
        go.GetComponent<FakeJob>().JobDescription.text = jobdetails.JobDescription;
        go.GetComponent<FakeJob>().JobImage.color = NewImage.color;
        go.GetComponent<FakeJob>().JobUrgency.color = Urgency.color;
        go.GetComponent<FakeJob>().JobUrgency.text = jobdetails.Urgency;
        go.GetComponent<FakeJob>().JobDate.text = jobdetails.CalenderDate;
        go.transform.SetParent(Createjobpanel.transform, false);
        // Lets Update start tracking the pointer and raycasting.
        Selected = true;
    }

    public void LeavePosition()
    {
        if (go != null)
        {
            if (listObject == ToDoPanel || listObject == PendingPanel || listObject == CompletedPanel)
            {
                if (listObject == ToDoPanel)
                {
                   StartCoroutine(PostJobs("Started"));
                }
                if (listObject == PendingPanel)
                {
                   StartCoroutine(PostJobs("Pending"));
                }
                if (listObject == CompletedPanel)
                {
                   StartCoroutine(PostJobs("Completed"));
                }
            }
            Destroy(go);
        }
        // This is safe to clear right away because StartCoroutine runs PostJobs up to its first
        // yield, and PostJobs has already copied listObject by then.
        listObject = null;
    }

    private IEnumerator PostJobs(string Status)
    {
        // Captured before the request yields, because LeavePosition nulls listObject while the
        // request is still in flight.
        GameObject targetPanel = listObject;
        string postUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/" + jobdetails.JobId + "/JobStatus.json";
        // Quoting makes the body a JSON string, so Status "Completed" is sent as "\"Completed\"".
        string jsonData = "\"" + Status + "\"";
        using (UnityWebRequest www = UnityWebRequest.Put(postUrl, jsonData))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            // On failure the card stays in its old panel and no employee records are touched.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("job not saved");
            }
            else
            {
                Debug.Log("Status Saved");
                // Moves this card itself, not the drag copy, into the target panel's ChildHolder;
                // false keeps its local layout.
                transform.SetParent(targetPanel.GetComponent<PanelScript>().ChildHolder.transform, false);
                // Completed adds the job under every employee; any other status deletes that
                // entry. Each employee gets its own concurrent coroutine.
                if (Status == "Completed")
                {
                    if (Employees != null && Employees.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> employeemobilenumber in Employees)
                        {
                            StartCoroutine(PostEmployee(employeemobilenumber.Key));
                        }
                    } 
                }

                else
                {
                    if (Employees != null && Employees.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> employeemobilenumber in Employees)
                        {
                            StartCoroutine(DeleteEmployee(employeemobilenumber.Key));
                        }
                    }
                }
            }
        }
    }

    private IEnumerator PostEmployee(string employeemobilenumber)
    {
        // Uses the same path as DeleteEmployee, with the job id as both the key and the JSON
        // string value.
        string postUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + employeemobilenumber + "/Jobs/" + jobdetails.JobId + ".json";
        string jsonData = "\"" + jobdetails.JobId + "\"";
        using (UnityWebRequest www = UnityWebRequest.Put(postUrl, jsonData))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("job not saved");
            }
            else
            {
                Debug.Log("Status Saved");
                // Reparents only if listObject is set when the response arrives; after a drop
                // LeavePosition has cleared it.
                if (listObject != null)
                {
                    transform.SetParent(listObject.GetComponent<PanelScript>().ChildHolder.transform, false);
                }
            }
        }
    }

    private IEnumerator DeleteEmployee(string employeemobilenumber)
    {
        // Removes the entry that PostEmployee creates for this employee and job.
        string postUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + employeemobilenumber + "/Jobs/" + jobdetails.JobId + ".json";
        using (UnityWebRequest www = UnityWebRequest.Delete(postUrl))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("job not saved");
            }
            else
            {
                Debug.Log("Status Saved");
                if (listObject != null)
                {
                    transform.SetParent(listObject.GetComponent<PanelScript>().ChildHolder.transform, false);
                }
            }
        }
    }
}
