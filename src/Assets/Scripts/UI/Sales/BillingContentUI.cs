/*
 * Each frame sets the holder's height to spacing times the number of active children and keeps its
 * width; four active rows at a spacing of 30 give 120.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BillingContentUI : MonoBehaviour
{
    public RectTransform BillingContentHolder;
    public float spacing = 30f;

    private void Update()
    {
        int myCounter = 0;
        for (int i = 0; i < BillingContentHolder.childCount; i++)
        {
           if (BillingContentHolder.GetChild(i).gameObject.activeInHierarchy)
            {
                myCounter++;
            }
        }
        BillingContentHolder.sizeDelta = new Vector2(BillingContentHolder.sizeDelta.x, spacing* myCounter);

    }
}
