/*
 * Lets the user pick an image from the device gallery and shows it in a RawImage that fits within
 * 289 units. It then uploads the image as the employee's profile photo. PickImage exits if the
 * picker is busy. Otherwise the picker callback loads the file capped at 1024 pixels and encodes
 * it to PNG. The callback then starts two coroutines: the upload through CloudImagesManager, and
 * AddImage, which writes an "Exists" marker to ProfilePhoto.json under the employee's record and,
 * on success, sets ProfilePhoto to the same value.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using NativeGalleryNamespace;
using UnityEngine.UI;

public class GalleryPicker : MonoBehaviour
{
    public RawImage displayImage;

    public AttendenceProfileMobile employeeUIPanel;

    public void OpenGallery()
    {
        StartCoroutine(PickImage());
    }

    IEnumerator PickImage()
    {
        if (NativeGallery.IsMediaPickerBusy())
            yield break;


        NativeGallery.Permission permission = NativeGallery.GetImageFromGallery((path) =>
        {
            // A cancelled pick gives a null path and nothing happens.
            if (path != null)
            {
                Texture2D loadedTexture = NativeGallery.LoadImageAtPath(path, 1024);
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

                    displayImage.texture = loadedTexture;
                    byte[] bytes = loadedTexture.EncodeToPNG();



                    //Upload the Image to BMS Cloud
                    StartCoroutine(CloudImagesManager.instance.UploadEmployeeImage(bytes, employeeUIPanel.employeedetails.MobileNumber, BusinessManager.instance.userid, DatabaseManager.instance.UserId.Substring(DatabaseManager.instance.UserId.IndexOf("/"))));

                    StartCoroutine(AddImage());
                }
            }
        }, "", "image/*"); // MIME type for images

        // Log the permission status
        Debug.Log("Permission: " + permission);
    }



    IEnumerator AddImage()
    {
        string path = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/EmployeeData/" + employeeUIPanel.employeedetails.MobileNumber + "/ProfilePhoto.json";
        // Serialising a string adds JSON quotes, so the PUT body is the JSON string "Exists",
        // matching the Content-Type header.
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
                // Updated only after the server accepts the write, so the local record does not
                // claim a photo the database lacks.
                employeeUIPanel.employeedetails.ProfilePhoto = "Exists";
            }
        }
    }



}
