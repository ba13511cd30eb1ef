/*
 * Drives the job-creation and job-listing screens: it collects form input, keeps pending tasks and
 * image paths in memory, and writes a new job to a Firebase-style REST database before building a
 * card for it. A saved job is stored under JobData by a timestamp id, and that id is then written
 * into a per-day DatewiseJobs index keyed by a yyyyMMdd string. Listing works in the other
 * direction: one or more day indexes are read, and each id found starts its own request for the
 * full job record. The record's JobStatus then decides which holder the new card is placed in.
 * LoadStates must run before GetCustomerData can select a state, and the in-memory task and image
 * collections stay live until a save succeeds or Cancel clears them.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UI.BreadCrumbs;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System;
using TMPro;
using UnityEngine.UI;
using AnotherFileBrowser.Windows;
using System.IO;
using UnityEngine.EventSystems;
using Unity.VisualScripting;



/// <summary>
/// Scene-level controller that other scripts reach through the static instance. It owns the
/// create-job form and the three status lists, and it builds JobCardDetails cards from JobDetails
/// records.
/// </summary>
public class CreateJobs : MonoBehaviour
{
    //Create Job Panel GameObjects;
    public static CreateJobs instance;
    /// <summary>
    /// Tasks added through AddTasks before the job is saved, keyed by the timestamp taken when each
    /// was added. PostJobs copies these entries into the saved job, and both a successful save and
    /// Cancel clear them.
    /// </summary>
    public Dictionary<string,TaskDetails> taskdetails = new Dictionary<string, TaskDetails>();
    public GameObject CreatejobPanel;
    public TMP_InputField PartyPhoneNumber;
    public TMP_InputField PartyName;
    public TMP_Dropdown PartyState;
    public TMP_InputField BillingAddress;
    public TMP_InputField Pincode;
    public TMP_InputField JobTitle;
    public TMP_InputField JobDescription;
    public TMP_InputField ServiceItem;
    public TMP_InputField ReferenceNumber;
    public TMP_Dropdown JobUrgency;
    public TMP_Text Calender;
    public GameObject TaskGameobject;
    public Transform TaskChildHolder;
    public  TMP_InputField TaskName;
    public TMP_InputField TaskDescription;
    /// <summary>
    /// Count of tasks added so far. It only feeds the 1-based number shown on each task row.
    /// </summary>
    public int taskindex=0;
    public GameObject JobPrefab;
    public Transform JobChild;
    public GameObject JobPanel;
    public GameObject AddSubTaskPanel;
    [Space(10)] [Header("ImageDetails")]
    public GameObject ImagePrefab;
    public Transform ImageHolder;
    public Dictionary<String,JobDetails> JobData = new Dictionary<string, JobDetails>();
    /// <summary>
    /// Images picked for the pending job, mapping the imageindex string at pick time to the local
    /// file path. PostJobs uploads each one and then clears the map.
    /// </summary>
    public Dictionary<string, string> ImageDetails = new Dictionary<string, string>();
    public List<GameObject> ImageGameobjects = new List<GameObject>(); // To Destroy the objects
    public List<GameObject> TaskGameobjects = new List<GameObject>(); // To Destroy the objects
    /// <summary>
    /// Next key for ImageDetails. It advances only when the picked file exists, and it goes back to
    /// 0 after a save or Cancel.
    /// </summary>
    public int imageindex = 0;
    public Canvas Canvas;
    public GameObject jobpanel;
    public EventSystem eventsystem;
    public GraphicRaycaster raycaster;
    public GameObject ToDoPanel;
    public GameObject PendingPanel;
    public GameObject CompletedPanel;
    public GameObject LoadingBar;
    /// <summary>
    /// Filter for RetrieveJobOntheBasisofCalender: option 0 means today, 1 means this week back to
    /// Monday, and 2 means this month up to today.
    /// </summary>
    public TMP_Dropdown DateInput;
    /// <summary>
    /// yyyyMMdd keys that RetrieveJobOntheBasisofCalender requests. The list is cleared at the
    /// start of each fetch, so it holds only the last range.
    /// </summary>
    public List<string> dates = new List<string>();
    /// <summary>
    /// Sets the singleton in Start rather than Awake, so CreateJobs.instance stays null for any
    /// script that reads it earlier in the same frame.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != null && instance != this)
        { 
            // Only this duplicate component is destroyed; its GameObject and any other components
            // on it remain in the scene.
            Destroy(this);
        }
    }

    /// <summary>
    /// Rebuilds the state dropdown from SettingsPage's placeOfSupplyData. This must happen before
    /// GetCustomerData runs, because that method matches the stored billing state against these
    /// option strings.
    /// </summary>
    public void LoadStates()
    {
        PartyState.options.Clear();  // Clear existing options

        // Loop through placeOfSupplyData and add each StateName as an option
        for (int i = 0; i < SettingsPage.instance.placeOfSupplyData.Length; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            // Each option text is the state name, then ", Code:", then its code. Any stored state
            // string must equal this whole text to be matched later.
            option.text = SettingsPage.instance.placeOfSupplyData[i].StateName +", Code:" + SettingsPage.instance.placeOfSupplyData[i].code;
            PartyState.options.Add(option);
        }

    }

    /// <summary>
    /// UI entry point for saving. All the work happens in the PostJobs coroutine, which runs across
    /// frames.
    /// </summary>
    public void CreateJob()
    {
        StartCoroutine(PostJobs());
    }

    public void LoadCustomerData()
    {
        StartCoroutine(GetCustomerData());
    }

    /// <summary>
    /// Adds one row to the visible task list and one TaskDetails to the pending dictionary. Neither
    /// input field is cleared, so the same text can be added again.
    /// </summary>
    public void AddTasks()
    {
        // SetParent with worldPositionStays false keeps the prefab's local layout values under the
        // holder, instead of keeping the zero world position given here.
        GameObject go = Instantiate(TaskGameobject, Vector3.zero, Quaternion.identity);
        go.transform.SetParent(TaskChildHolder, false);
        go.GetComponent<TaskChilds>().TaskName.text = TaskName.text;
        // The shown number is 1-based: after two tasks have been added, the third row reads "3".
        go.GetComponent<TaskChilds>().TaskIndex.text = (taskindex + 1).ToString();
        TaskGameobjects.Add(go);
        TaskDetails t = new TaskDetails();
        t.TaskName = TaskName.text;
        t.TaskDescription = TaskDescription.text;
        // The key is a timestamp, and Dictionary.Add throws if the same key already exists. Two
        // adds that get the same timestamp would fail here after the row has already been created.
        taskdetails.Add(ApplicationManager.instance.GetCurrentTimeStamp(), t); taskindex++;
    }
   /// <summary>
   /// Looks up a saved customer by the phone number typed in the form and fills in the name, state,
   /// billing address and pincode. It reads from CustomerData/&lt;phone&gt;/PersonalDetails.json
   /// under the user's node.
   /// </summary>
   IEnumerator GetCustomerData()
    {

        // The phone text goes into the path exactly as typed, so spaces or a country prefix lead
        // to a different node.
        string storedfilepath = (DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + PartyPhoneNumber.text + "/PersonalDetails.json");
        // Make a GET request to your Firebase endpoint
        using (UnityWebRequest request = UnityWebRequest.Get(storedfilepath))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Data successfully retrieved from Firebase");

                // Retrieve the data from the response
                string jsonData = request.downloadHandler.text;
                // If the phone number is not stored, the request can still succeed with a JSON
                // null body, and Newtonsoft then returns null.
                CustomerPersonalDetails personaldetails = JsonConvert.DeserializeObject<CustomerPersonalDetails>(jsonData);
                PartyName.text = personaldetails.Name;

                int index = 0;
                foreach (TMP_Dropdown.OptionData option in PartyState.options)
                {
                    // The loop does not break on a match, so if several options equal the stored
                    // state, the last one wins. If none match, the dropdown keeps its current
                    // value.
                    if (option.text == personaldetails.address.StateBilling)
                    {
                        PartyState.value = index;
                        PartyState.RefreshShownValue();
                    }
                    index++;
                }

                BillingAddress.text = personaldetails.address.BillingAddressLine1;
                Pincode.text = personaldetails.address.pincodeBilling;


            }
            else
            {
                Debug.LogError("Error retrieving data from Firebase: " + request.error);
            }
        }
    }
    /// <summary>
    /// Opens a native file dialog filtered to .png files, and on selection adds a row to the image
    /// list and records the path.
    /// </summary>
    public void AddImage()
    {
        BrowserProperties Images = new BrowserProperties();
        // The filter string uses the Windows dialog form, a description followed by a pattern
        // separated by a pipe. filterIndex 0 selects that one entry.
        Images.filter = "png files (*.png)|*.png";
        Images.filterIndex = 0;
        new FileBrowser().OpenFileBrowser(Images, (string result) =>
        {
            string filepath = result;
            // The row is created before the file check. A path that no longer exists therefore
            // still gets a row, but it gets no ImageDetails entry and does not advance imageindex,
            // so the next pick reuses the same index.
            GameObject go = Instantiate(ImagePrefab, Vector3.zero, Quaternion.identity);
            go.transform.SetParent(ImageHolder.transform, false);
            go.GetComponent<AddedImageDetails>().ImageLocationShow.text = filepath;
            go.GetComponent<AddedImageDetails>().imageindex = imageindex;
            ImageGameobjects.Add(go);
            // Check if the file exists and load the image
            if (File.Exists(filepath))
            {
                // A 2x2 texture is a placeholder size; LoadImage resizes it to match the decoded
                // PNG.
                Texture2D imageTexture = new Texture2D(2, 2);
                byte[] fileData = File.ReadAllBytes(filepath);
                // Only the path is kept for upload, not the decoded texture. If LoadImage fails
                // just below, the path stays recorded and only a warning is logged.
                ImageDetails.Add(imageindex.ToString(), filepath);
                if (!ImageConversion.LoadImage(imageTexture, fileData))
                {
                    Debug.LogWarning("Failed to load image from file.");
                }
                
                // Update the image list and UI accordingly
                imageindex++;
            }
            else
            {
                Debug.LogWarning("File not found: " + filepath);
            }
        });
    }


    /// <summary>
    /// Builds a JobDetails from the form, uploads the picked images, and PUTs the job as JSON to
    /// JobData/&lt;id&gt;.json. On success it writes the day index, adds a card to the to-do list
    /// and resets the form. On failure it hides the loading bar and leaves the form as it was.
    /// </summary>
    IEnumerator PostJobs()
    {
        // This single timestamp serves as the job id, the JobData file name, the DatewiseJobs
        // entry, and the prefix of every image name.
        string uniquenumber = ApplicationManager.instance.GetCurrentTimeStamp();
      
        string storedfilepath = (DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/" + uniquenumber + ".json");
        JobDetails jobdetails = new JobDetails();
        jobdetails.PartyPhoneNumber = PartyPhoneNumber.text;
        jobdetails.PartyName = PartyName.text;
        // Reads the selected option text, so the saved state string matches the LoadStates format.
        // This throws if the dropdown has no options.
        jobdetails.PartyState = PartyState.options[PartyState.value].text;
        jobdetails.Pincode = Pincode.text;
        jobdetails.BillingAddress = BillingAddress.text;
        jobdetails.JobTitle= JobTitle.text;
        jobdetails.JobDescription= JobDescription.text;
        jobdetails.Serviceitem= ServiceItem.text;
        jobdetails.ReferenceNumber= ReferenceNumber.text;
        jobdetails.CalenderDate= Calender.text;
        jobdetails.Urgency= JobUrgency.options[JobUrgency.value].text;
        jobdetails.TaskDetails = new Dictionary<string, TaskDetails>();
        // New jobs always start as "Started", which GetCalenderData places in JobChild together
        // with null or empty statuses.
        jobdetails.JobStatus = "Started";
        jobdetails.Images= new Dictionary<string, string>();
        // The bar is hidden on both the failure and the success branch of the PUT below.
        LoadingBar.SetActive(true);
        foreach(KeyValuePair<string, string> image in ImageDetails)
        {
               // Images are named <id>_<index>, and the same name is stored as both key and value
               // in Images. With id T and two images, the keys are T_0 and T_1.
               CloudImagesManager.instance.UploadImage(image.Value, uniquenumber+"_"+image.Key);
               jobdetails.Images.Add(uniquenumber + "_" + image.Key,uniquenumber+"_"+image.Key);
        }

        // Copies the pending tasks into the job before serialization. Employees is never set in
        // this method, so a new job is saved with a null Employees.
        jobdetails.TaskDetails.AddRange(taskdetails);
        jobdetails.JobId = uniquenumber;
        // Serialize the data to JSON
        string jsonData = JsonConvert.SerializeObject(jobdetails);

        // Make a PUT request to your Firebase endpoint
        using (UnityWebRequest www = UnityWebRequest.Put(storedfilepath, jsonData))
        {
            // UnityWebRequest.Put sends the string as a UTF-8 body; this header marks it as JSON.
            www.SetRequestHeader("Content-Type", "application/json");

            // Send the request and wait for a response
            yield return www.SendWebRequest();
              
            // On failure, yield break skips the form reset below, so the entered data, tasks and
            // images stay in place for another try.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("job not saved");
                LoadingBar.SetActive(false);
                yield break;
            }
            else
            {
                LoadingBar.SetActive(false);
                Debug.Log("Job Saved");
                // Started only after the job record saves. If this index write then fails, the job
                // exists under JobData but is not found by the date-based fetchers.
                StartCoroutine(PostDateWiseJobs(uniquenumber));
                // This card is built from the local jobdetails and not re-read from the server. It
                // always goes into JobChild because the status is "Started".
                GameObject job = Instantiate(JobPrefab, Vector3.zero, Quaternion.identity);
                job.transform.SetParent(JobChild,false);
                job.GetComponent<JobCardDetails>().jobdetails = jobdetails;
                job.GetComponent<JobCardDetails>().JobName.text = jobdetails.JobTitle;
                job.GetComponent<JobCardDetails>().JobDescription.text = jobdetails.JobDescription;
                job.GetComponent<JobCardDetails>().JobDateShow.text = jobdetails.CalenderDate;
                job.GetComponent<JobCardDetails>().JobPanel = JobPanel;
                job.GetComponent<JobCardDetails>().canvas = Canvas;
                job.GetComponent<JobCardDetails>().AddSubTaskPanel = AddSubTaskPanel;
                job.GetComponent<JobCardDetails>().Createjobpanel = jobpanel;
                job.GetComponent<JobCardDetails>().raycaster = raycaster;
                job.GetComponent<JobCardDetails>().eventSystem = eventsystem;
                job.GetComponent<JobCardDetails>().ToDoPanel = ToDoPanel;
                job.GetComponent<JobCardDetails>().PendingPanel = PendingPanel;
                job.GetComponent<JobCardDetails>().CompletedPanel = CompletedPanel;
                // Passes the null Employees from the new job on to the card.
                job.GetComponent<JobCardDetails>().Employees = jobdetails.Employees;
                // The four urgency branches match exact option strings. An urgency text outside
                // these four leaves the card's Urgency label and colours as the prefab set them.
                Color newcolor = new Color();
                if (jobdetails.Urgency == "Normal")
                {
                    job.GetComponent<JobCardDetails>().Urgency.text = "Normal";
                    // You can also use the HTML color code  
                    if (ColorUtility.TryParseHtmlString("#47B200", out newcolor))
                    {
                        job.GetComponent<JobCardDetails>().NewImage.color = newcolor;
                        // The card background takes the urgency hue at 0.4 alpha, while the label
                        // below uses the full opaque colour.
                        job.GetComponent<JobCardDetails>().NewImage.color = new Color(job.GetComponent<JobCardDetails>().NewImage.color.r, job.GetComponent<JobCardDetails>().NewImage.color.g, job.GetComponent<JobCardDetails>().NewImage.color.b, 0.4f);
                        job.GetComponent<JobCardDetails>().Urgency.color = newcolor;
                    }
                }
                if (jobdetails.Urgency == "Moderate")
                {
                    job.GetComponent<JobCardDetails>().Urgency.text = "Moderate";
                    // You can also use the HTML color code  
                    if (ColorUtility.TryParseHtmlString("#FF7F00", out newcolor))
                    {
                        job.GetComponent<JobCardDetails>().NewImage.color = newcolor;
                        job.GetComponent<JobCardDetails>().NewImage.color = new Color(job.GetComponent<JobCardDetails>().NewImage.color.r, job.GetComponent<JobCardDetails>().NewImage.color.g, job.GetComponent<JobCardDetails>().NewImage.color.b, 0.4f);
                        job.GetComponent<JobCardDetails>().Urgency.color = newcolor;
                    }
                }
                if (jobdetails.Urgency == "Urgent")
                {
                    job.GetComponent<JobCardDetails>().Urgency.text = "Urgent";
                    // You can also use the HTML color code  
                    if (ColorUtility.TryParseHtmlString("#FF0000", out newcolor))
                    {
                        job.GetComponent<JobCardDetails>().NewImage.color = newcolor;
                        job.GetComponent<JobCardDetails>().NewImage.color = new Color(job.GetComponent<JobCardDetails>().NewImage.color.r, job.GetComponent<JobCardDetails>().NewImage.color.g, job.GetComponent<JobCardDetails>().NewImage.color.b, 0.4f);
                        job.GetComponent<JobCardDetails>().Urgency.color = newcolor;
                    }
                }
                if (jobdetails.Urgency == "Not Fixed")
                {
                    job.GetComponent<JobCardDetails>().Urgency.text = "Not Fixed";
                    // You can also use the HTML color code  
                    if (ColorUtility.TryParseHtmlString("#0010FF", out newcolor))
                    {
                        job.GetComponent<JobCardDetails>().NewImage.color = newcolor;
                        job.GetComponent<JobCardDetails>().NewImage.color = new Color(job.GetComponent<JobCardDetails>().NewImage.color.r, job.GetComponent<JobCardDetails>().NewImage.color.g, job.GetComponent<JobCardDetails>().NewImage.color.b, 0.4f);
                        job.GetComponent<JobCardDetails>().Urgency.color = newcolor;
                    }
                }
            }
            // Reached only after a successful save, because the failure branch breaks out first.
            // The steps match Cancel, and then the panel is closed.
            PartyPhoneNumber.text = string.Empty;
            PartyName.text = string.Empty; 
            PartyState.value = 0;
            PartyState.RefreshShownValue();
            Pincode.text = string.Empty;
            BillingAddress.text = string.Empty;
            JobTitle.text = string.Empty;
            JobDescription.text = string.Empty;
            ServiceItem.text = string.Empty;
            ReferenceNumber.text = string.Empty;
            Calender.text = string.Empty;
            JobUrgency.value = 0;
            JobUrgency.RefreshShownValue();
            ImageDetails.Clear();
            taskdetails.Clear();
            imageindex = 0;
            foreach (GameObject images in ImageGameobjects)
            {
                Destroy(images);
            }
            foreach (GameObject tasks in TaskGameobjects)
            {
                Destroy(tasks);
            }
            ImageGameobjects.Clear();
            TaskGameobjects.Clear();
            ErrorHandler.Log("Job Saved Successfully");
            CreatejobPanel.SetActive(false);
        }
    }


    /// <summary>
    /// Resets every form field and throws away the pending tasks and images along with their rows.
    /// It does not touch the server or the job lists.
    /// </summary>
    public void Cancel()
    {
        PartyPhoneNumber.text = string.Empty;
        PartyName.text = string.Empty;
        PartyState.value = 0;
        PartyState.RefreshShownValue();
        Pincode.text = string.Empty;
        BillingAddress.text = string.Empty;
        JobTitle.text = string.Empty;
        JobDescription.text = string.Empty;
        ServiceItem.text = string.Empty;
        ReferenceNumber.text = string.Empty;
        Calender.text = string.Empty;
        JobUrgency.value = 0;
        JobUrgency.RefreshShownValue();
        ImageDetails.Clear();
        taskdetails.Clear();
        imageindex = 0;
        foreach (GameObject images in ImageGameobjects)
        {
            Destroy(images);
        }
        foreach (GameObject tasks in TaskGameobjects)
        {
            Destroy(tasks);
        }
        ImageGameobjects.Clear();
        TaskGameobjects.Clear();
    }

    /// <summary>
    /// Records the job id under the day the save happens, taken from the local clock and not from
    /// the job's CalenderDate field. This is the index that the fetch methods read.
    /// </summary>
    IEnumerator PostDateWiseJobs(string uniquenumber)
    {
        // DateTime.Now is read three times, so a save that crosses midnight between reads could
        // mix two days' parts.
        string year = System.DateTime.Now.Year.ToString();
        string month = System.DateTime.Now.Month.ToString();
        string day = System.DateTime.Now.Day.ToString();

        // Pads to two digits: month 3 becomes "03" and day 9 becomes "09", so the key is the year
        // followed by four digits and sorts by date.
        if (month.Length <= 1)
        {
            month = "0" + month;
        }
        if (day.Length <= 1)
        {
            day = "0" + day;
        }

        // Each job is a child node named by its id under the day node. Reading the day node back
        // therefore gives an object that maps each id to itself.
        string storedfilepath = (DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/DatewiseJobs/" + year + month + day + "/" + uniquenumber + ".json");
        // The quotes make the body a JSON string literal rather than bare text, so Firebase stores
        // the id as a string value.
        string jobId = ("\"" + uniquenumber + "\"");
        // Make a PUT request to your Firebase endpoint
        using (UnityWebRequest www = UnityWebRequest.Put(storedfilepath, jobId))
        {
            www.SetRequestHeader("Content-Type", "application/json");

            // Send the request and wait for a response
            yield return www.SendWebRequest();

            // A failure here is only logged; the card and the form reset in PostJobs have already
            // gone ahead.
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
    /// <summary>
    /// Empties the to-do, pending and completed holders, and then loads today's jobs again from the
    /// server.
    /// </summary>
    public void FetchJobs()
    {
        dates.Clear();
        for (int i = 0; i < JobChild.transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount and GetChild(i) stay
            // stable while the loop walks forward.
            Destroy(JobChild.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < PendingPanel.GetComponent<PanelScript>().ChildHolder.transform.childCount; i++)
        {
            Destroy(PendingPanel.GetComponent<PanelScript>().ChildHolder.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < CompletedPanel.GetComponent<PanelScript>().ChildHolder.transform.childCount; i++)
        {
            Destroy(CompletedPanel.GetComponent<PanelScript>().ChildHolder.transform.GetChild(i).gameObject);
        }
        // The new cards arrive in later frames, after the destroyed ones are gone.
        StartCoroutine(GetjobData());
    }
    /// <summary>
    /// Reads today's DatewiseJobs node and starts one GetCalenderData request for each job id
    /// listed there.
    /// </summary>
    IEnumerator GetjobData()
    {
        string year = System.DateTime.Now.Year.ToString();
        string month = System.DateTime.Now.Month.ToString();
        string day = System.DateTime.Now.Day.ToString();

        if (month.Length <= 1)
        {
            month = "0" + month;
        }
        if (day.Length <= 1)
        {
            day = "0" + day;
        }
        string storedfilepath = (DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/DatewiseJobs/"+ year + month + day +".json");
        // Make a GET request to your Firebase endpoint
        using (UnityWebRequest request = UnityWebRequest.Get(storedfilepath))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Data successfully retrieved from Firebase");

                // Retrieve the data from the response
                string jsonData = request.downloadHandler.text;
                // A day with no jobs comes back as a JSON null, which deserializes to null, so the
                // check below skips it.
                Dictionary<string, string> jobIds = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
                 if(jobIds != null)
                 {
                     foreach(KeyValuePair<string, string> keyvalue in jobIds)
                     {
                        // These requests run at the same time, so cards appear in the order their
                        // responses arrive and not in the order of the ids.
                        StartCoroutine(GetCalenderData(keyvalue.Value));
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
    /// Clears the three job holders and loads jobs for the range chosen in DateInput. For a
    /// DateInput value outside 0 to 2, the holders are only cleared.
    /// </summary>
    public void RetrieveJobOntheBasisofCalender()
    {
        dates.Clear();
        for (int i = 0; i < JobChild.transform.childCount; i++)
        {
            Destroy(JobChild.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < PendingPanel.GetComponent<PanelScript>().ChildHolder.transform.childCount; i++)
        {
            Destroy(PendingPanel.GetComponent<PanelScript>().ChildHolder.transform.GetChild(i).gameObject);
        }
        for (int i = 0; i < CompletedPanel.GetComponent<PanelScript>().ChildHolder.transform.childCount; i++)
        {
            Destroy(CompletedPanel.GetComponent<PanelScript>().ChildHolder.transform.GetChild(i).gameObject);
        }
        // Today only, using the same path as FetchJobs.
        if (DateInput.value == 0)
        {
            StartCoroutine(GetjobData());
        }
        // The current week, from Monday up to today.
        if (DateInput.value == 1)
        {
            DateTime todaysdate = DateTime.Now;
            // On a Monday the week is just today, so the single-day fetch is used instead.
            if (todaysdate.DayOfWeek == DayOfWeek.Monday)
            {
                 StartCoroutine(GetjobData());
            }
            else
            {
                // Get the current date
                DateTime today = DateTime.Now;
                // Iterate backwards until finding Monday
                while (today.DayOfWeek != DayOfWeek.Monday)
                {
                    // AddDays handles month and year boundaries, and each key is formatted from
                    // that day's own year and month. On a Thursday the loop adds Thursday,
                    // Wednesday and Tuesday.
                    string year = today.Year.ToString();
                    string month = today.Month.ToString();
                    string day = today.Day.ToString();
                    if (month.Length <= 1)
                    {
                        month = "0" + month;
                    }
                    if (day.Length <= 1)
                    {
                        day = "0" + day;
                    }
                    dates.Add(today.Year.ToString() + month + day);
                    today = today.AddDays(-1);
                }
                // This is always true once the while loop ends; it adds the Monday itself, so a
                // Thursday yields four keys.
                if (today.DayOfWeek == DayOfWeek.Monday)
                {
                    string year = today.Year.ToString();
                    string month = today.Month.ToString();
                    string day = today.Day.ToString();
                    if (month.Length <= 1)
                    {
                        month = "0" + month;
                    }
                    if (day.Length <= 1)
                    {
                        day = "0" + day;
                    }
                    dates.Add(today.Year.ToString() + month + day);
                }

                // One index request per day, all running at once.
                foreach (string date in dates)
                {
                    StartCoroutine(GetJobDataOntheBasisofCalender(date));
                }
            }
        }
        // Every day of the current month from the 1st to today: on day 12 this builds 12 keys and
        // starts 12 requests.
        if(DateInput.value == 2)
        {
            for(int i = 1; i <= System.DateTime.Now.Day; i++)
            {
                string year = System.DateTime.Now.Year.ToString();
                string month = System.DateTime.Now.Month.ToString();
                string day = i.ToString();
                if (month.Length <= 1)
                {
                    month = "0" + month;
                }
                if (day.Length <= 1)
                {
                    day = "0" + day;
                }
                dates.Add(year + month +day);
            }
            foreach (string date in dates)
            {
                StartCoroutine(GetJobDataOntheBasisofCalender(date));
            }
        }
    }
    /// <summary>
    /// Same as GetjobData, but for the day key passed in, which must be in yyyyMMdd form to match
    /// what PostDateWiseJobs writes.
    /// </summary>
    IEnumerator GetJobDataOntheBasisofCalender(string date)
    {
        string storedfilepath = (DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/DatewiseJobs/" + date + ".json");
        // Make a GET request to your Firebase endpoint
        using (UnityWebRequest request = UnityWebRequest.Get(storedfilepath))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Data successfully retrieved from Firebase");

                // Retrieve the data from the response
                string jsonData = request.downloadHandler.text;
                // Days with no saved jobs return JSON null and are skipped by the check below.
                Dictionary<string, string> jobIds = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
                if (jobIds != null)
                {
                    foreach (KeyValuePair<string, string> keyvalue in jobIds)
                    {
                        StartCoroutine(GetCalenderData(keyvalue.Value));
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
    /// Fetches one full job record by id, builds its card, and places it in a holder by status.
    /// Every list-loading path ends here.
    /// </summary>
    IEnumerator GetCalenderData(string uniquenumber)
    {
        string storedfilepath = (DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/" + uniquenumber + ".json");
        // Make a GET request to your Firebase endpoint
        using (UnityWebRequest request = UnityWebRequest.Get(storedfilepath))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Data successfully retrieved from Firebase");

                // Retrieve the data from the response
                string jsonData = request.downloadHandler.text;
                // A missing record deserializes to null, and then no card is created.
                JobDetails details = JsonConvert.DeserializeObject<JobDetails>(jsonData);
                if (details != null)
                {
                    // The card is instantiated at the scene root and only moved into a holder by
                    // the status checks at the end.
                    GameObject job = Instantiate(JobPrefab, Vector3.zero, Quaternion.identity);
                    job.GetComponent<JobCardDetails>().jobdetails = details;
                    job.GetComponent<JobCardDetails>().JobName.text = details.JobTitle;
                    job.GetComponent<JobCardDetails>().JobDescription.text = details.JobDescription;
                    job.GetComponent<JobCardDetails>().JobDateShow.text = details.CalenderDate;
                    job.GetComponent<JobCardDetails>().JobPanel = JobPanel;
                    job.GetComponent<JobCardDetails>().canvas = Canvas;
                    job.GetComponent<JobCardDetails>().Createjobpanel = jobpanel;
                    job.GetComponent<JobCardDetails>().AddSubTaskPanel = AddSubTaskPanel;
                    job.GetComponent<JobCardDetails>().raycaster = raycaster;
                    job.GetComponent<JobCardDetails>().eventSystem = eventsystem;
                    job.GetComponent<JobCardDetails>().ToDoPanel = ToDoPanel;
                    job.GetComponent<JobCardDetails>().PendingPanel = PendingPanel;
                    job.GetComponent<JobCardDetails>().CompletedPanel = CompletedPanel;
                    job.GetComponent<JobCardDetails>().Employees = details.Employees;
                    // The urgency colours match the ones PostJobs uses, so a job looks the same
                    // whether it was just created or reloaded.
                    Color newcolor = new Color();
                    if (details.Urgency == "Normal")
                    {
                        job.GetComponent<JobCardDetails>().Urgency.text = "Normal";
                        // You can also use the HTML color code  
                        if (ColorUtility.TryParseHtmlString("#47B200", out newcolor))
                        {
                            job.GetComponent<JobCardDetails>().NewImage.color = newcolor;
                            job.GetComponent<JobCardDetails>().NewImage.color =new Color (job.GetComponent<JobCardDetails>().NewImage.color.r, job.GetComponent<JobCardDetails>().NewImage.color.g, job.GetComponent<JobCardDetails>().NewImage.color.b, 0.4f);
                            job.GetComponent<JobCardDetails>().Urgency.color = newcolor;
                        }
                    }
                    if (details.Urgency == "Moderate")
                    {
                        job.GetComponent<JobCardDetails>().Urgency.text = "Moderate";
                        // You can also use the HTML color code  
                        if (ColorUtility.TryParseHtmlString("#FF7F00", out newcolor))
                        {
                            job.GetComponent<JobCardDetails>().NewImage.color = newcolor;
                            job.GetComponent<JobCardDetails>().NewImage.color = new Color(job.GetComponent<JobCardDetails>().NewImage.color.r, job.GetComponent<JobCardDetails>().NewImage.color.g, job.GetComponent<JobCardDetails>().NewImage.color.b, 0.4f);
                            job.GetComponent<JobCardDetails>().Urgency.color = newcolor;
                        }
                    }
                    if (details.Urgency == "Urgent")
                    {
                        job.GetComponent<JobCardDetails>().Urgency.text = "Urgent";
                        // You can also use the HTML color code  
                        if (ColorUtility.TryParseHtmlString("#FF0000", out newcolor))
                        {
                            job.GetComponent<JobCardDetails>().NewImage.color = newcolor;
                            job.GetComponent<JobCardDetails>().NewImage.color = new Color(job.GetComponent<JobCardDetails>().NewImage.color.r, job.GetComponent<JobCardDetails>().NewImage.color.g, job.GetComponent<JobCardDetails>().NewImage.color.b, 0.4f);
                            job.GetComponent<JobCardDetails>().Urgency.color = newcolor;
                        }
                    }
                    if (details.Urgency == "Not Fixed")
                    {
                        job.GetComponent<JobCardDetails>().Urgency.text = "Not Fixed";
                        // You can also use the HTML color code  
                        if (ColorUtility.TryParseHtmlString("#0010FF", out newcolor))
                        {
                            job.GetComponent<JobCardDetails>().NewImage.color = newcolor;
                            job.GetComponent<JobCardDetails>().NewImage.color = new Color(job.GetComponent<JobCardDetails>().NewImage.color.r, job.GetComponent<JobCardDetails>().NewImage.color.g, job.GetComponent<JobCardDetails>().NewImage.color.b, 0.4f);
                            job.GetComponent<JobCardDetails>().Urgency.color = newcolor;
                        }
                    }
                    // Null or empty status is treated like "Started" and goes to the to-do holder.
                    if(details.JobStatus == null || details.JobStatus == string.Empty || details.JobStatus == "Started")
                    {
                        job.transform.SetParent(JobChild, false);

                    }
                    // "Pending" and "Completed" go into the ChildHolder of the matching
                    // PanelScript, the same holders FetchJobs clears.
                    if (details.JobStatus == "Pending")
                    {
                        job.transform.SetParent(PendingPanel.GetComponent<PanelScript>().ChildHolder.transform, false);

                    }
                    if (details.JobStatus == "Completed")
                    {
                        job.transform.SetParent(CompletedPanel.GetComponent<PanelScript>().ChildHolder.transform, false);

                    }
                }
            }
            else
            {
                Debug.LogError("Error retrieving data from Firebase: " + request.error);
            }
        }
    }

    public void SearchJobs()
    {
        for (int i = 0; i < JobChild.childCount; i++)
        {

        }
    }
    /// <summary>
    /// Record stored at JobData/&lt;id&gt;.json. Newtonsoft uses these member names as the JSON
    /// keys, so renaming a field stops it from reading existing records.
    /// </summary>
    [Serializable]

    public class JobDetails
    {
        /// <summary>
        /// Keyed by the timestamps taken in AddTasks.
        /// </summary>
        public Dictionary<string, TaskDetails> TaskDetails;
        /// <summary>
        /// PostJobs never fills this, so it is null for jobs created here; it is only passed on to
        /// the cards.
        /// </summary>
        public Dictionary<string,string> Employees;
        public string PartyPhoneNumber;
        public string PartyName;
        public string PartyState;
        public string BillingAddress;
        public string Pincode;
        public string JobId;
        public string JobTitle;
        public string JobDescription;
        public string Serviceitem;
        public string ReferenceNumber;
        public string CalenderDate;
        public string Urgency;
        /// <summary>
        /// GetCalenderData handles "Started", "Pending", "Completed", null and empty.
        /// </summary>
        public string JobStatus;
        /// <summary>
        /// Maps each image name to itself, in the &lt;id&gt;_&lt;index&gt; form used for the
        /// upload.
        /// </summary>
        public Dictionary<string,string> Images;
    }
    /// <summary>
    /// One task of a job. AddTasks leaves SubTasks unset, so a new task is saved with a null
    /// SubTasks.
    /// </summary>
    [Serializable]
    public class TaskDetails
    {
        public string TaskName;
        public string TaskDescription;
        /// <summary>
        /// Left unset in this class and only read or filled elsewhere.
        /// </summary>
        public Dictionary<string, SubTasks> SubTasks;
    }
    /// <summary>
    /// Nested entry stored under a task's SubTasks, keyed by the string key of that dictionary.
    /// </summary>
    [Serializable]
    public class SubTasks
    {
        public string SubTaskName;
        public string SubTaskDescription;
        public string EmployeeMobileNumber;
        /// <summary>
        /// Kept as free text, with no status values checked in the code shown.
        /// </summary>
        public string SubTaskStatus;
        public string EstimatedTime;
    }

}
