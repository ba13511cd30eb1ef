/*
 * Fetches a JSON manifest from a configured URL and picks the 32- or 64-bit archive link from it.
 * It then downloads that archive, updating the size label, percent label and fill bar each frame.
 * Finally it saves the archive to the cache folder and extracts it into the install folder. Start
 * loads the saved install folder and architecture before starting the coroutine that reads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using System.IO.Compression;
public class DownloadHandler : MonoBehaviour
{
    public string DatabaseUrl;
    public string SoftwarePath;
    public string tempDownloadPath;
    public GameObject DownloadProgressShow;
    public GameObject UnzippingProgressShow;
    public TMP_Text totalSizeShow;
    public TMP_Text progressShow;
    public Image loadingBar;
    public GameObject SuccefulPop;
    public TMP_Text versionShow;
    public int architecture;
    private void Start()
    {
        // Saved settings replace the inspector values; when the file is absent, the inspector
        // values stay.
        string path = Application.persistentDataPath + "/path.txt";
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            pathData data = JsonUtility.FromJson<pathData>(json);
            SoftwarePath = data.softwarePath;
            architecture = data.architecture;
        }
        StartCoroutine(DownloadFileAsync());
    }
    IEnumerator DownloadFileAsync()
    {
        DownloadInfo downloadInfo = null;
        using (var webRequest = UnityWebRequest.Get(DatabaseUrl))
        {
            // On failure the coroutine logs and ends here, so later steps only run once the
            // manifest has parsed.
            yield return webRequest.SendWebRequest();
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                string jsonText = webRequest.downloadHandler.text;
                downloadInfo = JsonUtility.FromJson<DownloadInfo>(jsonText);
                versionShow.text = "Version "+ downloadInfo.version;
            }
            else
            {
                Debug.LogError("Error: " + webRequest.error);
                yield break;
            }
        }
        // Only 64 selects the 64-bit link; any other value, including the default 0, takes the
        // 32-bit one.
        string DownloadUrl = architecture == 64 ? downloadInfo.DownloadUrl64 : DownloadUrl = downloadInfo.DownloadUrl32;
        tempDownloadPath = Path.Combine(Application.temporaryCachePath, "HelpingTool.zip");
        using (var webRequest = UnityWebRequest.Get(DownloadUrl))
        {
            // This call is not yielded; the loop below polls isDone once per frame instead.
            webRequest.SendWebRequest();
            DownloadProgressShow.SetActive(true);
            while (!webRequest.isDone)
            {
                // Bytes received so far, in mebibytes: for example, 5,242,880 bytes shows "5.00
                // MB".
                totalSizeShow.text = (webRequest.downloadedBytes / (1024f * 1024f)).ToString("F2") + " MB" ;
                // A progress of 0.456 shows as "46%".
                progressShow.text = (webRequest.downloadProgress*100).ToString("F0")+"%";
                loadingBar.fillAmount = webRequest.downloadProgress;
                yield return null;
            }
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                // The whole archive is held in memory, written out, then extracted synchronously
                // on the main thread.
                File.WriteAllBytes(tempDownloadPath, webRequest.downloadHandler.data);
                DownloadProgressShow.SetActive(false);
                UnzipFile(tempDownloadPath, SoftwarePath);
                UnzippingProgressShow.SetActive(false);
                SuccefulPop.SetActive(true);
            }
            else
            {
                File.Delete(tempDownloadPath);
            }
        }
    }
    public void UnzipFile(string zipPath, string extractPath)
    {
        if (!Directory.Exists(extractPath))
        {
            Directory.CreateDirectory(extractPath);
        }
        // The true flag overwrites files already in the install folder.
        ZipFile.ExtractToDirectory(zipPath, extractPath, true);
    }
    public void Quit()
    {
        Application.Quit();
    }
}
