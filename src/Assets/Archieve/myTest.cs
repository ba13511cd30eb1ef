/*
 * Downloads an image from a fixed address when the component starts, storing it in a public field
 * or logging the error on failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class trial : MonoBehaviour
{
    public Texture2D texture;
    IEnumerator Start()
    {
        string url = "https://files.example/static/LedgerFloBills/Employees/USER_ID/SampleTraders/hello";
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            // Yielding suspends the coroutine until the request finishes, without blocking frames.
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                texture = DownloadHandlerTexture.GetContent(request);
            }
            else
            {
                Debug.LogError(request.error);
            }
        }
    }
}
