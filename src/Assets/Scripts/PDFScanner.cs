/*
 * Asks Android's media scanner, through Unity's Java bridge and the current Unity activity, to
 * index one file so other apps can see it.
 */
using UnityEngine;

public class PDFScanner
{
    public static void ScanFile(string filePath)
    {
        AndroidJavaClass mediaScanner = new AndroidJavaClass("android.media.MediaScannerConnection");
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        // The two nulls pass no MIME types and no completion callback.
        mediaScanner.CallStatic("scanFile", currentActivity, new string[] { filePath }, null, null);
        Debug.Log("MediaScanner updated: " + filePath);
    }
}
