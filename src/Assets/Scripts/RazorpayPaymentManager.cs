/*
 * Creates a payment order by posting an amount to a server, opens that order's payment page in the
 * browser, then polls a status endpoint until it reports the payment done. CreateOrder starts
 * CheckPaymentStatus only after an order request succeeds, so polling always has an order id.
 * Requests go out as JSON through UnityWebRequest inside coroutines, so each wait yields instead
 * of blocking the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using Newtonsoft.Json;

public class RazorpayPaymentManager : MonoBehaviour
{
    public string createOrderUrl = "http://203.0.113.10:3000/create-order";
    public string checkPaymentStausUrl = "http://203.0.113.10:3000/check-payment-status";

    void Start()
    {
    }

    [System.Serializable]
    public class OrderRequest
    {
        public int amount;
        public string userId;
    }

    [System.Serializable]
    public class OrderResponse
    {
        public string id;
        public int amount;
        public string currency;
        public string status;
    }

    public class paymentStatusRequest
    {
        public string order_id;
    }

    public class varifyPaymentResponse
    {
        public bool success;
        public bool paid;
    }

    /// <summary>
    /// Serialises the amount and user id with JsonUtility, sends them as a raw UTF-8 JSON body, and
    /// on success reads the order id from the reply to open the payment page and begin polling.
    /// </summary>
    IEnumerator CreateOrder(int amount)
    {
        OrderRequest requestData = new OrderRequest
        {
            amount = amount,
            userId = "USER_ID_PLACEHOLDER"
        };

        string jsonData = JsonUtility.ToJson(requestData);

        UnityWebRequest request = new UnityWebRequest(createOrderUrl, "POST");
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        // Suspends the coroutine until the request finishes; the result is checked only after
        // this.
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            string jsonResponse = request.downloadHandler.text;
            Debug.Log("Order Response: " + jsonResponse);

            // Fields absent from the reply keep their defaults, so a reply without an id leaves
            // orderId null and the page opens with an empty order_id.
            OrderResponse orderResponse = JsonUtility.FromJson<OrderResponse>(jsonResponse);
            string orderId = orderResponse.id;
            Debug.Log("Order ID: " + orderId);
            Application.OpenURL("http://payments.example/payments/paymentpage.html?order_id=" + orderId);
            StartCoroutine(CheckPaymentStatus(orderId));
        }
        else
        {
            Debug.LogError("Error creating order: " + request.error);
        }
    }
    /// <summary>
    /// Sends up to 100 status requests, one per loop pass, and stops early only when a reply has
    /// both paid and success true; failed requests and empty bodies still use up an attempt.
    /// </summary>
    IEnumerator CheckPaymentStatus(string orderId)
    {
        int attempts = 0;

        while (attempts < 100)
        {
            string url = checkPaymentStausUrl + "?order_id=" + orderId;
            Debug.Log(url);
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string jsonResponse = request.downloadHandler.text;
                if (jsonResponse != string.Empty)
                {
                    // Newtonsoft leaves missing booleans false, so a reply lacking paid or success
                    // keeps the loop going.
                    varifyPaymentResponse response = JsonConvert.DeserializeObject<varifyPaymentResponse>(jsonResponse);

                    if (response.paid && response.success)
                    {
                        Debug.Log("Payment successful");
                        break; // Exit the loop if payment is successful
                    }
                }
            }
            else
            {
                Debug.LogError("Failed to check payment status: " + request.error);
            }

            attempts++;
            // Waits one frame before the next request, so each poll is spaced by the request time
            // plus a frame; after 100 attempts the coroutine ends without reporting anything.
            yield return null;
        }
    }
}
