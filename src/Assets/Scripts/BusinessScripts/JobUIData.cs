/*
 * Drives a job detail screen: it loads employee names into a dropdown, loads and pages through the
 * job's images, uploads a new image and adds tasks, with every path keyed by the database user id
 * and JobDetails.JobId. GetEmployees starts two independent coroutines, one per data set. Image
 * upload runs in a fixed order: UploadLogo picks a file and stores its path and texture,
 * UploadToFirebase names it, the FTP upload sends the bytes, and only on FTP success does the
 * database record get written and a display object get added. Images and ImageDetails are shared
 * by loading, paging and uploading, and their counts decide the next image name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using AnotherFileBrowser.Windows;

public class JobUIData : MonoBehaviour
{
    public static JobUIData Instance;
    /// <summary>
    /// Keys are the employee ids returned by the shallow query; the values are not read.
    /// </summary>
    public Dictionary<string, object> Employees = new Dictionary<string, object>();
    /// <summary>
    /// Maps each employee id to its legal name, filled as each name request completes.
    /// </summary>
    public Dictionary<string, string> EmployeedData = new Dictionary<string, string>();
    /// <summary>
    /// Image key to stored name; its Count picks the suffix of the next uploaded image.
    /// </summary>
    public Dictionary<string, string> ImageDetails = new Dictionary<string, string>();
    /// <summary>
    /// Image key to its on-screen object; paging relies on this dictionary's value order staying
    /// the same between calls.
    /// </summary>
    public Dictionary<string, GameObject> Images = new Dictionary<string, GameObject >();
    /// <summary>
    /// Must be assigned before any loading or uploading, since JobId is part of every request path.
    /// </summary>
    public CreateJobs.JobDetails JobDetails;
    public TMP_Text PartyName;
    public TMP_Text PartyMobileNumber;
    public TMP_Text PartyAddress;
    public TMP_Text MainJobName;
    public TMP_Text JobName;
    public TMP_Text JobDescription;
    public TMP_Text ServiceItem;
    public TMP_Text ReferenceNumber;
    public TMP_Text Deadline;
    public TMP_Dropdown EmployeeDropdown;
    public TMP_Dropdown.OptionData OptionData;

    public GameObject TaskGameObject;
    public Transform TaskChildHolder;

    [Header("Image Settings")]
    public TMP_Text logoLocationText;
    public Image logoDisplayImage;
    public RawImage UploadDisplayImage;
    public GameObject DisplayImage;
    public Transform ReferenceImage;
    /// <summary>
    /// Index into Images.Values of the image currently shown by the arrow buttons.
    /// </summary>
    public int imageindex;
    /// <summary>
    /// Texture from the last file picked in UploadLogo, reused when the uploaded image is added to
    /// the gallery.
    /// </summary>
    public Texture2D Imagetexture;


    public TMP_InputField TaskName;
    public TMP_InputField TaskDescription;

    // Start is called before the first frame update
    void Start()
    {
        // The first instance to start claims Instance and stops here; any later one removes only
        // this component, not its GameObject.
        if (Instance == null)
        {
            Instance = this;
            return;
        }

        if (Instance != null && Instance != this)
        {
            Destroy(this);
        }
    }

    public void GetEmployees()
    {
        // State is cleared first so that a repeat call does not pile duplicate options into the
        // dropdown.
        Employees.Clear();
        EmployeedData.Clear();
        EmployeeDropdown.options.Clear();
        StartCoroutine(LoadEmployees());
        StartCoroutine(GetImages());
    }

    public IEnumerator GetImages()
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/" +JobDetails.JobId + "/Images.json";
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string jsonData = request.downloadHandler.text;
            // A job with no images returns JSON null, which deserializes to null and is replaced
            // by an empty dictionary below.
            ImageDetails = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonData);
            if (ImageDetails != null)
            {
                Debug.Log("not null");
                if (ImageDetails.Count > 0)
                {
                    foreach(KeyValuePair<string,string> imageData in ImageDetails)
                    {
                        StartCoroutine(CloudImagesManager.instance.DownloadImageFromFTP(imageData.Key, logoDisplayImage, DisplayImage, ReferenceImage));
                    }
                }
            }
            else
            {
                ImageDetails = new Dictionary<string, string>();
            }

            // Images is filled outside this method; this only waits until it holds as many entries
            // as ImageDetails before showing one.
            yield return new WaitUntil(() => Images.Count == ImageDetails.Count);

            if(Images != null)
            {
                // Activates only the first entry in Images; the imageindex field is not changed
                // here.
                int imageindex = 0;
                foreach (KeyValuePair<string, GameObject> imageobject in Images)
                {
                    if(imageindex == 0)
                    {
                        imageobject.Value.SetActive(true);
                        break;
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }

    public void ChangeImageLeft()
    {
        // Copies the values each call so they can be indexed; with 3 images and imageindex 0, the
        // decrement gives -1, which wraps to 2.
        var scripts = new List<GameObject>(Images.Values);
        imageindex--;
        if( imageindex < 0)
        {
            imageindex = scripts.Count - 1;
        }
        // Every image except the selected one is hidden, so exactly one stays visible.
        for (int i = 0; i < scripts.Count; i++)
        {
            if (i != imageindex)
            {
                scripts[i].SetActive(false);
            }
            else
            {
                scripts[i].SetActive(true);
            }
        }
    }

    public void ChangeImageRight()
    {
        var scripts = new List<GameObject>(Images.Values);
        imageindex++;
        // Wraps past the last image back to 0: with 3 images, index 2 plus one becomes 3, which is
        // greater than 2, so it resets.
        if (imageindex > Images.Count - 1)
        {
            imageindex = 0;
        }
        for (int i = 0; i < scripts.Count; i++)
        {
            if (i != imageindex)
            {
                scripts[i].SetActive(false);
            }
            else
            {
                scripts[i].SetActive(true);
            }
        }
    }

    public IEnumerator LoadEmployees()
    {
        // shallow=true makes the database return only the child keys of EmployeeData, one key per
        // employee.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/.json?shallow=true";
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");
            string jsonData = request.downloadHandler.text;
            Employees = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonData);
            foreach (KeyValuePair<string, object> pair in Employees)
            {
                // One request per employee runs in parallel, so names reach the dropdown in
                // completion order, not key order.
                StartCoroutine(GetEmployeeNames(pair.Key));
            }
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }

    public IEnumerator GetEmployeeNames(string EmployeeMobileNumber)
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" +EmployeeMobileNumber + "/LegalName.json";
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string jsonData = request.downloadHandler.text;
            // The response body is a JSON string, so it deserializes straight to the name text.
            string LegalName = JsonConvert.DeserializeObject<string>(jsonData);
            EmployeedData.Add(EmployeeMobileNumber, LegalName);
            TMP_Dropdown.OptionData optiondata = new TMP_Dropdown.OptionData();
            optiondata.text = LegalName;
            EmployeeDropdown.options.Add(optiondata);
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }

    public void UploadLogo()
    {
        BrowserProperties bp = new();
        // Limits the picker to PNG files; the callback receives the chosen path.
        bp.filter = "png files (*.png)|*.png";
        bp.filterIndex = 0;

        new FileBrowser().OpenFileBrowser(bp, result => {
            string path = result;
            if (System.IO.File.Exists(path))
            {
                // The 2x2 size is a placeholder; LoadImage replaces it with the decoded image's
                // real size.
                Texture2D texture = new Texture2D(2, 2);
                byte[] fileData = System.IO.File.ReadAllBytes(path);
                if (texture.LoadImage(fileData))
                {
                    Imagetexture = texture;
                    // The path is kept in this label because the later upload reads the file back
                    // from logoLocationText.text.
                    logoLocationText.text = path;
                    if (texture.width > texture.height)
                    {
                        // Fits the longer side to 576: a 1152x768 image gets height 768*576/1152 =
                        // 384. A square image matches neither branch and keeps the previous size.
                        float height = ((float)texture.height * 576) / texture.width;
                        UploadDisplayImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(576, height);
                    }
                    if (texture.height > texture.width)
                    {
                        float width = ((float)texture.width * 576) / texture.height;
                        UploadDisplayImage.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 576);
                    }

                    UploadDisplayImage.texture = texture;
                }
                else
                {
                    Debug.LogWarning("Failed to load image from file.");
                }
            }
            else
            {
                Debug.LogWarning("File not found: " + path);
            }
        });
    }

    public void UploadToFirebase()
    {
        // The suffix is the current image count, so a job with 2 images gets its next upload named
        // JobId_2.
        int imagecount = 0;
        if(ImageDetails != null && ImageDetails.Count > 0)
        {
            imagecount = ImageDetails.Count;
        }
        // Passes the picked file's path; it must be a real file, since the FTP upload reads it
        // from disk.
        UploadImage(logoLocationText.text, JobDetails.JobId + "_" + imagecount.ToString());
    }

    /// <summary>
    /// Runs only after a successful FTP upload and recomputes the same JobId_count name from
    /// ImageDetails, which has not changed in between.
    /// </summary>
    private IEnumerator UploadImage()
    {
        int imagecount = 0;
        if (ImageDetails != null && ImageDetails.Count > 0)
        {
            imagecount = ImageDetails.Count;
        }
        string postUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/" +JobDetails.JobId  + "/Images/" + JobDetails.JobId + "_" + imagecount + ".json";
        // The stored value is the JSON string of the image name, matching the
        // Dictionary<string,string> shape GetImages reads back.
        string jsonData = "\"" + JobDetails.JobId + "_" + imagecount + "\"";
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
                Debug.Log("Job Saved");
                CloudImagesManager.instance.UploadImage(logoLocationText.text, JobDetails.JobId + "_" + imagecount);
                GameObject newObj = Instantiate(DisplayImage, Vector3.zero, Quaternion.identity);
                newObj.transform.SetParent(ReferenceImage, false);
                // Same 576 fit as UploadLogo, but >= sends a square image to this branch, giving
                // 576x576.
                if (Imagetexture.width >= Imagetexture.height)
                {
                    float height = ((float)Imagetexture.height * 576) / Imagetexture.width;
                    newObj.GetComponent<RectTransform>().sizeDelta = new Vector2(576, height);
                }
                else
                {
                    float width = ((float)Imagetexture.width * 576) / Imagetexture.height;
                    newObj.GetComponent<RectTransform>().sizeDelta = new Vector2(width, 576);
                }
                newObj.GetComponent<RawImage>().texture = Imagetexture;
                // Adding to both dictionaries raises the count, so the next upload gets the next
                // suffix.
                Images.Add(JobDetails.JobId + "_" + imagecount, newObj);
                ImageDetails.Add(JobDetails.JobId + "_" + imagecount, JobDetails.JobId + "_" + imagecount);
            }
        }
    }

    public void UploadImage(string localImagePath, string remoteImageName)
    {
        string uploadUrl = "ftp://ftpuser@ftp.storage.example/" + CloudImagesManager.instance.remoteFolder + "/" + DatabaseManager.instance.UserId+ "/" + remoteImageName;

        try
        {
            // The request methods used here are synchronous, so the calling frame waits until the
            // transfer ends.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uploadUrl);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(CloudImagesManager.instance.ftpUser, CloudImagesManager.instance.ftpPass);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;

            byte[] fileData = System.IO.File.ReadAllBytes(localImagePath);

            // Compress the image data
            byte[] compressedData = CloudImagesManager.instance.CompressImage(fileData);

            request.ContentLength = compressedData.Length;

            using (System.IO.Stream stream = request.GetRequestStream())
            {
                stream.Write(compressedData, 0, compressedData.Length);
            }

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                Debug.Log("Upload Complete, Status: " + response.StatusDescription);
                // The database record and the gallery entry are created only after the server has
                // answered the upload.
                StartCoroutine(UploadImage());
            }
        }
        catch (Exception ex)
        {
            // Check if the error is due to the folder not existing
            if (ex.Message.Contains("No such file or directory"))
            {
                CreateFtpFolder(localImagePath, remoteImageName);
            }

            Debug.LogError("Error: " + ex.Message);
        }
    }

    public void CreateFtpFolder(string localImagePAth,string remoteImageName)
    {
        // The folder path stops at the user id, which is the level the upload path needs to exist.
        string folderUrl = "ftp://ftpuser@ftp.storage.example/" + CloudImagesManager.instance.remoteFolder + "/" + DatabaseManager.instance.UserId;

        try
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(folderUrl);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = new NetworkCredential(CloudImagesManager.instance.ftpUser, CloudImagesManager.instance.ftpPass);
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = false;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                Debug.Log("Folder Created Successfully, Status: " + response.StatusDescription);
                // After the folder exists, the same file and name go through UploadImage again.
                UploadImage(localImagePAth, remoteImageName);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Error creating folder: " + ex.Message);
        }
    }


    public void CreateTasks()
    {
        StartCoroutine(AddTasks());
    }

    private IEnumerator AddTasks()
    {
        // The timestamp is the task's key in the database and its TaskId on screen.
        string uniquenumber = ApplicationManager.instance.GetCurrentTimeStamp();
        string postUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Jobs/JobData/" + JobDetails.JobId + "/TaskDetails/" + uniquenumber + ".json";
        // Only the typed name and description are saved; the task node is written under this job's
        // TaskDetails.
        string jsonData = JsonConvert.SerializeObject(new CreateJobs.TaskDetails { TaskName = TaskName.text, TaskDescription = TaskDescription.text });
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
                Debug.Log("Job Saved");
                // The prefab and parent come from the shared Instance, not from this component's
                // own fields.
                GameObject newobj = Instantiate(JobUIData.Instance.TaskGameObject, Vector3.zero, Quaternion.identity);
                newobj.transform.SetParent(JobUIData.Instance.TaskChildHolder, false);
                newobj.GetComponent<TaskDetails>().TaskName.text = TaskName.text;
                newobj.GetComponent<TaskDetails>().TaskId = uniquenumber;
                // Each new task gets the shared sub-task panel and this job's details, so its
                // button can open the panel for the right job.
                newobj.GetComponent<TaskDetails>().AddSubTaskPanel = CreateJobs.instance.AddSubTaskPanel;
                newobj.GetComponent<TaskDetails>().jobDetails = JobDetails;
                newobj.GetComponent<TaskDetails>().AddSubTaskButton.onClick.AddListener(newobj.GetComponent<TaskDetails>().AddSubTaskAssign);
            }
        }
    }
}
