/*
 * Fetches the user's due payments and lists each one whose value is "SalesInvoice" as a spawned
 * element, refreshing every time the object is enabled. Reminding all calls Remind on each listed
 * element, then polls frame by frame until each one reports Reminded. A placeholder shows whenever
 * the holder has no children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;

public class CustomerDuesPage : MonoBehaviour
{
    public TMP_Dropdown filter;
    public GameObject customerDueElement;
    public RectTransform customerHolder;
    public GameObject NoAlertsObject;

    private void FixedUpdate()
    {
        if (NoAlertsObject != null)
        {
            // Checked every physics step, so it also tracks elements spawned after the download
            // finishes.
            NoAlertsObject.SetActive(customerHolder.childCount == 0);
        }
    }
    private void OnEnable()
    {
        ShowDueBills();   
    }

    public void ShowDueBills()
    {
        StartCoroutine(ShowDueBillsAsync());
    }

    public void RemindAll()
    {
        StartCoroutine(RemindAllAsync());
    }

    public IEnumerator RemindAllAsync()
    {
        for(int i = 0; i < customerHolder.childCount; i++)
        {
            if(customerHolder.GetChild(i).GetComponent<CustomerDueElemnt>() != null)
            {
                customerHolder.GetChild(i).GetComponent<CustomerDueElemnt>().Remind();
            }
        }

        bool remindedAll = false;

        // Each pass rescans the elements and starts again on the next frame at the first one not
        // yet Reminded; the coroutine ends only when a full scan finds none pending.
        while (!remindedAll)
        {
            bool tempBool = true;
            for(int i = 0; i < customerHolder.childCount; i++)
            {
                if (customerHolder.GetChild(i).GetComponent<CustomerDueElemnt>() != null)
                {
                    if (!customerHolder.GetChild(i).GetComponent<CustomerDueElemnt>().Reminded)
                    {
                        tempBool = false;
                        break;
                    }
                }
                yield return null;
            }

            if (tempBool)
            {
                remindedAll = true;
                break;
            }
            yield return null;
        }
    }

    public IEnumerator ShowDueBillsAsync()
    {
        // The URL is built from the user id, so the fetch waits until the manager exists and has
        // one.
        yield return new WaitUntil(() => DatabaseManager.instance != null);
        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);
        // Destroy is deferred to frame end, so the child count stays fixed and this index loop
        // reaches every old element.
        for (int i = 0; i < customerHolder.childCount; i++)
        {
            Destroy(customerHolder.GetChild(i).gameObject);
        }
        string Url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/" + "DuePayments.json";

        using (UnityWebRequest request = UnityWebRequest.Get(Url))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                string Data = request.downloadHandler.text;
                // A missing node arrives as the literal text "null" and is treated as no dues.
                if (Data != null && Data != "null")
                {

                    // Keys are bill ids and values bill types, e.g. {"INV12":"SalesInvoice"}
                    // spawns one element with billId "INV12".
                    Dictionary<string, string> Bills = JsonConvert.DeserializeObject<Dictionary<string, string>>(Data);
                    if (Bills != null && Bills.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> Entry in Bills)
                        {
                            if(Entry.Value == "SalesInvoice")
                            {
                                GameObject tempnewDue = Instantiate(customerDueElement);
                                // Passing false keeps the prefab's local layout rather than its
                                // world position.
                                tempnewDue.transform.SetParent(customerHolder.transform, false);
                                tempnewDue.GetComponent<CustomerDueElemnt>().billId = Entry.Key;
                                tempnewDue.GetComponent<CustomerDueElemnt>().billType = Entry.Value;
                            } 
                        }
                    }
                }
            }
        }
    }

}
