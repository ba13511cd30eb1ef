using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class NativaCamreaCapture : MonoBehaviour
{
    public RawImage displayImage;

    public AttendenceProfileMobile employeeUIPanel;

    public void OpenCamera()
    {
        StartCoroutine(TakePicture());
    }

    IEnumerator TakePicture()
    {
        if (NativeCamera.IsCameraBusy())
            yield break;

        // Wait for the end of the frame to ensure the camera preview is properly set up
        yield return new WaitForEndOfFrame();



        // Attempt to take a picture with the specified preferred camera and show default camera UI
        NativeCamera.Permission permission = NativeCamera.TakePicture((path) =>
        {
            if (path != null)
            {
                // Load the image from the received path with the specified max size
                Texture2D loadedTexture = NativeCamera.LoadImageAtPath(path, 1024);
                if (loadedTexture != null)
                {
                    // Set the image mode


                    if (loadedTexture.width >= loadedTexture.height)
                    {
                        // Image is in landscape mode
                        float newHeight = (loadedTexture.height * 289f / loadedTexture.width);
                        displayImage.GetComponent<RectTransform>().sizeDelta = new Vector2(289, newHeight);
                    }
                    else
                    {
                        // Image is in portrait mode
                        float newWidth = (loadedTexture.width * 289f / loadedTexture.height);
                        displayImage.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, 289);
                    }


                    // Assign the loaded texture to the displayImage
                    displayImage.texture = loadedTexture;

                    // Convert the texture to PNG and log the size of the image in bytes
                    byte[] bytes = loadedTexture.EncodeToPNG();

                    //Upload the Image to BMS Cloud
                    StartCoroutine(CloudImagesManager.instance.UploadEmployeeImage(bytes, employeeUIPanel.employeedetails.MobileNumber, BusinessManager.instance.userid, DatabaseManager.instance.UserId.Substring(DatabaseManager.instance.UserId.IndexOf("/"))));

                    StartCoroutine(AddImage());

                    Debug.Log ("Image byte size: " + bytes.Length);
                }
                else
                {
                    Debug.LogError("Failed to load image from path.");
                }
            }

        }, -1, true, NativeCamera.PreferredCamera.Default);

        // Log the permission status
        Debug.Log("Permission: " + permission);
    }

    IEnumerator AddImage()
    {

        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + employeeUIPanel.employeedetails.MobileNumber + "/ProfilePhoto.json";
        string Data = JsonConvert.SerializeObject("Exists");
        using (UnityWebRequest www = UnityWebRequest.Put(path, Data))
        {
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("job not saved");
            }
            else
            {
                Debug.Log("Photo Done");
                employeeUIPanel.employeedetails.ProfilePhoto = "Exists";
            }
        }
    }

}
