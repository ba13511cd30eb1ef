/*
 * Swipe-to-page control for a strip of panels. While a touch hits this object, horizontal drag
 * deltas move it. After release the drag delta decays, and the strip eases toward the nearest
 * entry in PanelPositions. A blue underline also moves and resizes to the matching tab button, and
 * that button is coloured blue. Scroll views are turned off while a swipe is mostly horizontal,
 * and turned back on when it isn't or when no touch remains.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class PanelTranitionParent : MonoBehaviour
{
    public GameObject[] PanelPositions;

    public int Panelindex;

    public Touch touch;
    public bool Touched;
    public float fadingspeed;
    public float BlueLineScaleSpeed;

    public GameObject PanelPosition;
    public bool isnear;
    float delta = 0;
    public float inertia;

    /// <summary>
    /// Panel index from the previous frame; a change of nearest panel forces a snap.
    /// </summary>
    private int lastPanelIndex;

    public GameObject BlueLine;
    /// <summary>
    /// Listed in reverse panel order: panel i maps to button Length-1-i. Example: with 3 buttons,
    /// panel 0 maps to button 2.
    /// </summary>
    public GameObject[] PanelButtons;
    public Color BlueColor;
    public float deltaminimumvalue;
    public ScrollRect[] scorllrects;
    public ScrollRect ExtraScrollRect;

    private void Start()
    {
        
        // Overrides any BlueColor set in the Inspector when Start runs.
        ColorUtility.TryParseHtmlString("#4C63EC", out BlueColor);
    }

    // Update is called once per frame
    void Update()
    {
        // Recomputed each frame from a raycast at the first touch, so values set through
        // onPointerDown/onPointerUp last only until the next Update.
        Touched = false;
        if (Input.touchCount > 0)
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            Touch touch = Input.GetTouch(0);
            pointerData.position = touch.position;
            List<RaycastResult> results = new List<RaycastResult>();


            EventSystem.current.RaycastAll(pointerData, results);

            foreach (RaycastResult result in results)
            {
                // Counts only a hit on this object itself, not on its children.
                if (result.gameObject == this.gameObject)
                {
                    Touched = true;
                }
            }
        }

        if (!Touched)
        {
            // Drag momentum decays toward 0 at inertia units per second.
            delta = Mathf.MoveTowards(delta, 0, inertia * Time.deltaTime);
            
            
            float distance = float.MaxValue;
            // Find the closest panel position
            for (int i = 0; i < PanelPositions.Length; i++)
            {
                // Picks the panel position nearest in world space; on a tie, the earlier index
                // wins.
                if (Vector3.Distance(this.gameObject.GetComponent<RectTransform>().position, PanelPositions[i].GetComponent<RectTransform>().position) < distance)
                {
                    Panelindex = i;
                    distance = Vector3.Distance(this.gameObject.GetComponent<RectTransform>().position, PanelPositions[i].GetComponent<RectTransform>().position);
                }
                
                
            }
            // Lerp the current object to the position of the closest panel
            if (delta == 0 || Panelindex != lastPanelIndex)
            {
                // Runs once momentum has ended or the nearest panel changes, then clears delta and
                // eases the strip toward that panel.
                delta = 0;
                this.gameObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(this.gameObject.GetComponent<RectTransform>().localPosition, PanelPositions[Panelindex].GetComponent<RectTransform>().localPosition, fadingspeed * Time.deltaTime);
                BlueLine.GetComponent<RectTransform>().position = Vector3.Lerp(BlueLine.GetComponent<RectTransform>().position, new Vector3(PanelButtons[PanelButtons.Length-1-Panelindex].GetComponent<RectTransform>().position.x, BlueLine.GetComponent<RectTransform>().position.y, BlueLine.GetComponent<RectTransform>().position.z), fadingspeed * Time.deltaTime);
                BlueLine.GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(BlueLine.GetComponent<RectTransform>().sizeDelta, new Vector2(PanelButtons[PanelButtons.Length-1-Panelindex].GetComponent<RectTransform>().sizeDelta.x, BlueLine.GetComponent<RectTransform>().sizeDelta.y), BlueLineScaleSpeed * Time.deltaTime);
                // Colours the matching button blue and all the other buttons black.
                for(int index=0;index < PanelButtons.Length;index++)
                {
                    if(PanelButtons.Length-1 - Panelindex == index)
                    {
                        PanelButtons[PanelButtons.Length-1-Panelindex].GetComponent<TMPro.TMP_Text>().color = BlueColor;
                    }
                    else
                    {
                        PanelButtons[index].GetComponent<TMPro.TMP_Text>().color = Color.black;
                    }
                }
            }
            // Any delta below 3, negative values included, is cleared after the snap check.
            if (delta < 3f)
            {
                delta = 0;
            }
        }
        else
        {
            isnear = false;
            PanelPosition = null;

            if (Input.touchCount > 0)
            {
                touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Moved)
                {
                    // Delta holds only the latest frame's horizontal movement.
                    delta = touch.deltaPosition.x;
                }
                // At the last panel, a rightward delta is replaced by deltaminimumvalue, and at
                // the first panel a leftward delta by its negative, to limit overscroll.
                if (delta > 0 && Panelindex == PanelPositions.Length - 1)
                {
                    delta = deltaminimumvalue;
                }
                if (delta < 0 && Panelindex == 0)
                {
                    delta = -deltaminimumvalue;
                }
            }

        }
        // Reads the stored touch field, which is updated only while touched, so after release it
        // keeps the last drag's delta.
        if (Mathf.Abs(touch.deltaPosition.x) > Mathf.Abs(touch.deltaPosition.y))
        {
            foreach (var item in scorllrects)
            {
                item.enabled = false;
            }
            if(ExtraScrollRect!= null)
                ExtraScrollRect.enabled = false;
            // Moves the strip in world space by delta.
            float x = this.gameObject.transform.position.x + delta;
            this.gameObject.GetComponent<RectTransform>().position = new Vector3(x, this.gameObject.GetComponent<RectTransform>().position.y, this.gameObject.GetComponent<RectTransform>().position.z);
        }
        else
        {
            foreach(var item in scorllrects)
            {
                item.enabled = true;
            }
            if(ExtraScrollRect != null)
                ExtraScrollRect.enabled = true;
        }
        lastPanelIndex = Panelindex;
        
        // With no touches, scroll views are always turned back on.
        if(Input.touchCount == 0)
        {
            foreach (var item in scorllrects)
            {
                item.enabled = true;
            }
            if(ExtraScrollRect != null)
                ExtraScrollRect.enabled = true;
        }
    }


    /// <summary>
    /// For event triggers; Update overwrites this value on the next frame.
    /// </summary>
    public void onPointerDown()
    {
        Touched = true;
    }
    public void onPointerUp()
    {
        Touched = false;
    }
}
