/*
 * Lays out a horizontal bar whose child segments have widths proportional to the values in
 * chartElements. Every frame Update sums the values. When the number of children differs from the
 * list it rebuilds the segments from the prefab. Otherwise it resizes, positions and relabels each
 * existing child in list order. Child i is always matched to chartElements[i], so the panel should
 * hold no other children.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class HorizontalChart : MonoBehaviour
{
    /// <summary>
    /// Each entry becomes one child segment; entries are matched to children by index.
    /// </summary>
    public List<ChartElementInfo> chartElements = new List<ChartElementInfo>();

    [System.Serializable]
    public class ChartElementInfo
    {
        public string name;
        public double value;
        public Color color;

    }

    /// <summary>
    /// The prefab must have an Image on its root and, under its first child, two TMP_Text children:
    /// a name label and a value label.
    /// </summary>
    public GameObject chartElement;

    
    /// <summary>
    /// Filled in Start from this object's RectTransform; Update reads it without a null check, so
    /// Start must run first.
    /// </summary>
    private RectTransform thisPanel;

    // Start is called before the first frame update
    void Start()
    {
        if (thisPanel == null)
        thisPanel = GetComponent<RectTransform>();

    }
    // Update is called once per frame
    void Update()
    {
        double TotalValue=0;
        for(int i=0;i<chartElements.Count;i++)
        {
            TotalValue = TotalValue + chartElements[i].value;
        }
        // A change in count triggers a full rebuild. Unity's Destroy takes effect only after the
        // current frame, so for one frame old and new children exist together. Sizing happens on
        // the next frame, once the counts match.
        if (chartElements.Count != thisPanel.childCount)
        {
            for (int i = 0; i < thisPanel.childCount; i++)
            {
                Destroy(thisPanel.GetChild(i).gameObject);
            }
            for (int i = 0; i < chartElements.Count; i++)
            {
                GameObject myelement = Instantiate(chartElement);
                myelement.transform.SetParent(thisPanel, false);
                myelement.transform.GetChild(0).GetChild(0).GetComponent<TMP_Text>().text = chartElements[i].name;
                myelement.transform.GetChild(0).GetChild(1).GetComponent<TMP_Text>().text =  chartElements[i].value.ToString();
                myelement.transform.GetComponent<Image>().color = chartElements[i].color;

            }
        }
        else
        {
            for (int i = 0; i < chartElements.Count; i++)
            {
                // Example: values 30 and 70 on a 500-wide panel give fractions 0.3 and 0.7, so
                // widths of 150 and 350.
                double tempvalue = chartElements[i].value/TotalValue;
                thisPanel.GetChild(i).GetComponent<RectTransform>().sizeDelta = new Vector2(float.Parse((thisPanel.rect.width*tempvalue).ToString()), thisPanel.GetChild(i).GetComponent<RectTransform>().sizeDelta.y); ;
                if (i > 0)
                {
                    // Each segment starts where the previous one ends. In the example above, the
                    // second segment's x is the first segment's x plus 150.
                    thisPanel.GetChild(i).GetComponent<RectTransform>().anchoredPosition = new Vector2( thisPanel.GetChild(i-1).GetComponent<RectTransform>().anchoredPosition.x+ thisPanel.GetChild(i - 1).GetComponent<RectTransform>().sizeDelta.x, 0);
                }
                // The label block of every segment is moved to the mouse position each frame.
                thisPanel.GetChild(i).GetChild(0).GetComponent<RectTransform>().position = Input.mousePosition;
                // Replaces the raw ToString value set at creation with the currency-formatted
                // text.
                thisPanel.transform.GetChild(i).GetChild(0).GetChild(1).GetComponent<TMP_Text>().text = ApplicationManager.instance.FormatCurrencyWithCommas(chartElements[i].value);
            }
        }
    }
}
