/*
 * Moves images between the app and a remote server. Local images are downscaled to JPEG and pushed
 * by FTP, and job images are pulled over HTTPS into UI prefabs. Uploads build an FTP URL from a
 * folder field, the DatabaseManager user id and a file name. When the server reports a missing
 * directory, the folder methods issue MKD and then call the upload or the next folder step again,
 * so a nested path is built one level at a time. Failed uploads are appended to uploadRequests,
 * and one live instance is exposed through the static instance field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Net;
using NativeGalleryNamespace;

public class CloudImagesManager : MonoBehaviour
{
    public string ftpHost = "ftp.yourhostingerdomain.com";
    public string ftpUser = "your_ftp_username";
    public string ftpPass = "your_ftp_password";

    /// <summary>
    /// Base folder for the job-image upload paths. It differs only by case from remotefolder, the
    /// base for employee-image paths, so check which one a path needs before editing either.
    /// </summary>
    public string remoteFolder = "LedgerFloImages"; // Your desired folder on Hostinger
    public string remotefolder = "Employees";
    /// <summary>
    /// Upper limit in pixels for the longer side of an uploaded image; CompressImage returns images
    /// at or under this size unchanged.
    /// </summary>
    public int compressRes = 1080;

    /// <summary>
    /// Uploads that threw are appended here with their uncompressed bytes and target name; this
    /// class only ever adds to the list.
    /// </summary>
    public List<UploadRequest> uploadRequests = new List<UploadRequest>();

    public static CloudImagesManager instance;

    private void Start()
    {
        // Assigned in Start rather than Awake, so other scripts see null here until this
        // component's Start has run.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroy(this) removes only the duplicate component, leaving its GameObject and that
            // object's other components in place.
            Destroy(this);
        }
    }
    private void Update()
    {

    }

    /// <summary>
    /// Record of a failed upload: the image bytes and the file name they were meant to be stored
    /// under.
    /// </summary>
    public struct UploadRequest
    {
        public byte[] localImage;
        public string remoteImageName;
    }
    /// <summary>
    /// Reads a file from disk, downscales it and stores it at remoteFolder/UserId/remoteImageName.
    /// If the directory is missing, CreateFtpFolder makes the user folder and calls this method
    /// again; the entry queued by the first failure stays in the list even if the second try
    /// succeeds.
    /// </summary>
    public void UploadImage(string localImagePath, string remoteImageName)
    {
        string remotePath = "ftp://your_ftp_username@ftp.imagehost.example/" + remoteFolder + "/" + DatabaseManager.instance.UserId + "/" + remoteImageName;


        try
        {
            // Create FTP request
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(remotePath);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(ftpUser, ftpPass);
            // Binary mode sends the image bytes unaltered, passive mode has the client open the
            // data connection, and KeepAlive false closes the control connection after this one
            // request.
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;

            // Upload file
            byte[] fileContents = File.ReadAllBytes(localImagePath);
            byte[] compressedContents = CompressImage(fileContents);
            // The length must be that of the compressed bytes, because those are what get written
            // below.
            request.ContentLength = compressedContents.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(compressedContents, 0, compressedContents.Length);
            }

            // GetResponse finishes the transfer and turns server errors into exceptions, which the
            // catch below handles.
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                Debug.Log("Upload Complete, Status: " + response.StatusDescription);
            }
        }
        catch (Exception ex)
        {
            UploadRequest request2 = new UploadRequest();
            // Re-reads the file, so the queued entry holds the original uncompressed bytes; if the
            // file cannot be read, this throws out of the catch.
            request2.localImage = File.ReadAllBytes(localImagePath);
            request2.remoteImageName = remoteImageName;
            uploadRequests.Add(request2);
            // The check matches the exception message text, so folder creation runs only when the
            // server's error wording contains this phrase.
            if (ex.Message.Contains("No such file or directory"))
            {
                CreateFtpFolder(localImagePath, remoteImageName);
            }

            Debug.LogError("Error: " + ex.Message);
        }
    }
    /// <summary>
    /// Makes remoteFolder/UserId with MKD and, on success, restarts UploadImage with the same file;
    /// a failure here is only logged, which ends the chain.
    /// </summary>
    public void CreateFtpFolder(string localImagePAth, string remoteImageName)
    {
        string folder = "ftp://your_ftp_username@ftp.imagehost.example/" + remoteFolder + "/" + DatabaseManager.instance.UserId;

        try
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(folder);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = new NetworkCredential(ftpUser, ftpPass);
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = false;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                Debug.Log("Folder Created Successfully, Status: " + response.StatusDescription);
                UploadImage(localImagePAth, remoteImageName);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error creating folder: " + ex.Message);
        }
    }
    /// <summary>
    /// Makes remotefolder/UserId and, on success, runs EmployeeUploadImage again with the same
    /// bytes.
    /// </summary>
    public void CreateEmployeeFtpFolder(byte[] localImagePAth, string remoteImageName)
    {
        string folder = "ftp://your_ftp_username@ftp.imagehost.example/" + remotefolder + "/" + DatabaseManager.instance.UserId;

        try
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(folder);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = new NetworkCredential(ftpUser, ftpPass);
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = false;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                Debug.Log("Folder Created Successfully, Status: " + response.StatusDescription);
                EmployeeUploadImage(localImagePAth, remoteImageName);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error creating folder: " + ex.Message);
            if (ex.Message.Contains("No such file or directory"))
            {
                // When the parent is missing as well, this creates the part of UserId before its
                // first '/'. For example, UserId "acme/42" first creates Employees/acme, then this
                // method runs again to make Employees/acme/42, and then the upload follows. UserId
                // is expected to contain a '/'.
                CreateNewFtpFolder(localImagePAth, remoteImageName, DatabaseManager.instance.UserId.Substring(0, DatabaseManager.instance.UserId.IndexOf("/")));
            }
        }
    }
    /// <summary>
    /// Makes remotefolder/remotefoldername and then hands back to CreateEmployeeFtpFolder to create
    /// the child folder and upload; if this level also fails, the chain stops after logging.
    /// </summary>
    public void CreateNewFtpFolder(byte[] localImagePAth, string remoteImageName, string remotefoldername)
    {
        string folder = "ftp://your_ftp_username@ftp.imagehost.example/" + remotefolder + "/" + remotefoldername;

        try
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(folder);
            request.Method = WebRequestMethods.Ftp.MakeDirectory;
            request.Credentials = new NetworkCredential(ftpUser, ftpPass);
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = false;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                Debug.Log("Folder Created Successfully, Status: " + response.StatusDescription);
                CreateEmployeeFtpFolder(localImagePAth, remoteImageName);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error creating folder: " + ex.Message);
            if (ex.Message.Contains("No such file or directory"))
            {
                Debug.Log(DatabaseManager.instance.UserId.Substring(0, DatabaseManager.instance.UserId.IndexOf("/")));
            }
        }
    }
    /// <summary>
    /// Coroutine that fetches a texture from the job-image path under UserId, clones ImageReference
    /// under Reference, and sizes the clone so its longer side is 576. The clone is then hidden and
    /// registered in JobUIData.Instance.Images. On a failed request nothing is instantiated.
    /// </summary>
    public IEnumerator DownloadImageFromFTP(string remoteImageName, Image TargetImage, GameObject ImageReference, Transform Reference)
    {
        // The parameter is overwritten with the full URL, which is also the key the clone is
        // stored under later.
        remoteImageName = "https://imagehost.example/static/LedgerFloBills/LedgerFloJobs/" + DatabaseManager.instance.UserId + "/" + remoteImageName;
        Debug.Log(remoteImageName);
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(remoteImageName))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error downloading image: " + request.error);
                yield break;
            }
            else
            {
                Texture2D downloadedTexture = DownloadHandlerTexture.GetContent(request);
                GameObject image = Instantiate(ImageReference, Vector3.zero, Quaternion.identity);
                // With worldPositionStays set to false, the clone takes its placement from
                // Reference instead of keeping its spawn position.
                image.transform.SetParent(Reference, false);

                // Wide and square images fix the width: 1920x1080 gives 576x324. Tall images fix
                // the height: 1080x1920 gives 324x576.
                if (downloadedTexture.width >= downloadedTexture.height)
                {
                    float newHeight = ((float)downloadedTexture.height * 576) / (float)downloadedTexture.width;
                    image.GetComponent<RectTransform>().sizeDelta = new Vector2(576, newHeight);
                }
                else
                {
                    float newWidth = ((float)downloadedTexture.width * 576) / (float)downloadedTexture.height;
                    image.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, 576);
                }

                image.GetComponent<RawImage>().texture = downloadedTexture;
                // The clone stays inactive until other code activates it.
                image.SetActive(false);

                JobUIData.Instance.Images.Add(remoteImageName, image);
                Debug.Log("Image successfully downloaded and applied.");
            }
        }
    }
    /// <summary>
    /// Decodes the bytes into a texture; LoadImage replaces the 2x2 starting size. If either side
    /// exceeds compressRes, the image is scaled down with its aspect kept, using a GPU blit and
    /// readback, and then encoded as JPEG. Images within the limit come back as the same array in
    /// their original format.
    /// </summary>
    public byte[] CompressImage(byte[] image)
    {
        Texture2D originalTexture = new Texture2D(2, 2);
        originalTexture.LoadImage(image);
        originalTexture.Apply();

        int newWidth = originalTexture.width;
        int newHeight = originalTexture.height;

        if (originalTexture.width > compressRes || originalTexture.height > compressRes)
        {
            // With compressRes 1080, 4000x3000 gives a ratio of 0.75 and a size of 1080x810, while
            // 3000x4000 gives 810x1080. Square images take the else branch and become compressRes
            // on each side.
            if (originalTexture.width > originalTexture.height)
            {
                float ratio = (float)originalTexture.height / (float)originalTexture.width;
                newWidth = compressRes;
                newHeight = Mathf.CeilToInt((float)compressRes * ratio);
            }
            else
            {
                float ratio = (float)originalTexture.width / (float)originalTexture.height;
                newHeight = compressRes;
                newWidth = Mathf.CeilToInt((float)compressRes * ratio);
            }
        }
        else
        {
            Destroy(originalTexture);
            return image; // No need to compress
        }

        // Resize texture
        RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
        // ReadPixels copies from the active render target, so rt has to be active before the read
        // below.
        RenderTexture.active = rt;
        Graphics.Blit(originalTexture, rt);

        Texture2D resizedTexture = new Texture2D(newWidth, newHeight, originalTexture.format, false);
        resizedTexture.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        resizedTexture.Apply();

        // Release temporary RenderTexture
        RenderTexture.ReleaseTemporary(rt);

        // Encode resized texture to JPG format
        byte[] encoded = resizedTexture.EncodeToJPG();
        Destroy(originalTexture);
        Destroy(resizedTexture);
        return encoded;
    }
    /// <summary>
    /// Stores the bytes directly at remoteFolder/remoteImageName, with no user folder and no
    /// folder-creation retry; on failure the bytes as passed in are queued.
    /// </summary>
    public void UploadImage(byte[] localImage, string remoteImageName)
    {
        string remotePath = "ftp://your_ftp_username@ftp.imagehost.example/" + remoteFolder + "/" + remoteImageName;

        try
        {
            // Create FTP request
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(remotePath);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(ftpUser, ftpPass);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;

            // Upload file
            byte[] fileContents = CompressImage(localImage);
            request.ContentLength = fileContents.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(fileContents, 0, fileContents.Length);
            }

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                Debug.Log("Upload Complete, Status: " + response.StatusDescription);
            }
        }
        catch (Exception ex)
        {
            UploadRequest request2 = new UploadRequest();
            request2.localImage = localImage;
            request2.remoteImageName = remoteImageName;
            uploadRequests.Add(request2);
            Debug.LogError("Error: " + ex.Message);
        }
    }
    /// <summary>
    /// Uploads to remotefolder/UserId/remoteImageName. On a missing directory it calls
    /// CreateEmployeeFtpFolder, which calls back here once the folder exists, so every failed pass
    /// along the way adds its own queued entry.
    /// </summary>
    public void EmployeeUploadImage(byte[] localImage, string remoteImageName)
    {
        Debug.Log("calling");
        string remotePath = "ftp://your_ftp_username@ftp.imagehost.example/" + remotefolder + "/" + DatabaseManager.instance.UserId + "/" + remoteImageName;

        try
        {
            // Create FTP request
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(remotePath);
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.Credentials = new NetworkCredential(ftpUser, ftpPass);
            request.UseBinary = true;
            request.UsePassive = true;
            request.KeepAlive = false;

            // Upload file
            byte[] fileContents = CompressImage(localImage);
            request.ContentLength = fileContents.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(fileContents, 0, fileContents.Length);
            }

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            {
                Debug.Log("Upload Complete, Status: " + response.StatusDescription);
            }
        }
        catch (Exception ex)
        {
            UploadRequest request2 = new UploadRequest();
            request2.localImage = localImage;
            request2.remoteImageName = remoteImageName;
            uploadRequests.Add(request2);
            if (ex.Message.Contains("No such file or directory"))
            {
                CreateEmployeeFtpFolder(localImage, remoteImageName);
            }
            Debug.LogError("Error: " + ex.Message);
        }
    }
    /// <summary>
    /// Coroutine that posts a multipart form with the file, userId and company to an HTTP upload
    /// script and only logs the result. The bytes are labelled image/png whatever their real format
    /// and are not passed through CompressImage.
    /// </summary>
    public IEnumerator UploadEmployeeImage(byte[] imageBytes, string fileName, string userId, string companyName)
    {
        WWWForm form = new WWWForm();
        form.AddBinaryData("file", imageBytes, fileName, "image/png");
        form.AddField("userId", userId);
        form.AddField("company", companyName);

        UnityWebRequest request = UnityWebRequest.Post("https://imagehost.example/static/upload.php", form);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✅ Upload success: " + request.downloadHandler.text);
        }
        else
        {
            Debug.LogError("❌ Upload failed: " + request.error);
        }
    }
}
