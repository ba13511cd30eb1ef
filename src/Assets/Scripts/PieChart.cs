/*
 * Draws a pie chart from filled Image slices, one for each entry in chartInfo. Each slice's fill
 * is its share of the total, and each is rotated to begin where the previous slice ends. When the
 * child count differs from the list, the slices are rebuilt from the prefab; otherwise only fill
 * and rotation are updated each frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PieChart : MonoBehaviour
{
    /// <summary>
    /// Uses the same entry type as HorizontalChart: a name, value and colour.
    /// </summary>
    public List<HorizontalChart.ChartElementInfo> chartInfo = new List<HorizontalChart.ChartElementInfo>();

    public GameObject pieChartObject;

    private RectTransform thisPanel;

    // Start is called before the first frame update
    private void Start()
    {
        thisPanel = GetComponent<RectTransform>();
    }
    // Update is called once per frame
    private void Update()
    {
        double TotalValue = 0;
        for (int i = 0; i < chartInfo.Count; i++)
        {
            TotalValue = TotalValue + chartInfo[i].value;
        }
        // Unity's Destroy is deferred to the end of the frame, so old slices stay countable until
        // the next Update.
        if (thisPanel.childCount != chartInfo.Count)
        {
            for (int i = 0; i < thisPanel.childCount; i++)
            {
                Destroy(thisPanel.GetChild(i).gameObject);
            }
            for (int i = 0; i < chartInfo.Count; i++)
            {
                GameObject myelement = Instantiate(pieChartObject);
                myelement.transform.SetParent(this.transform, false);
                myelement.GetComponent<Image>().color = chartInfo[i].color;
                myelement.GetComponent<Image>().enabled = true;
                // Every slice is sized to the panel, so all slices overlap around the same centre.
                myelement.GetComponent<RectTransform>().sizeDelta = this.GetComponent<RectTransform>().sizeDelta;
            }
        }

        // When the total is zero, the fills and angles from the last frame are kept.
        if (TotalValue != 0)
        {
            for (int i = 0; i < chartInfo.Count; i++)
            {
                // Example: values 25 and 75 give fills of 0.25 and 0.75.
                double tempvalue = chartInfo[i].value / TotalValue;
                thisPanel.GetChild(i).GetComponent<Image>().fillAmount = float.Parse(tempvalue.ToString());
                if (i > 0)
                {
                    // Slice i is rotated by the previous slice's angle minus that slice's sweep.
                    // In the example, slice 1 is set to 0 − 0.25·360 = −90 degrees.
                    float angle = thisPanel.GetChild(i-1).GetComponent<RectTransform>().eulerAngles.z - (thisPanel.GetChild(i-1).GetComponent<Image>().fillAmount * 360);                    
                    thisPanel.GetChild(i).GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, angle);
                }
            }
        }
    }
}
