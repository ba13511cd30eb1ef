/*
 * Sizes a UI panel to fill its parent RectTransform minus per-side padding, on width, height or
 * both. Start fills in a missing parent from the transform's parent, subscribes AdjustPanel to
 * ApplicationManager.OnScreenResized and applies it once, and OnDisable and OnDestroy unsubscribe.
 * With RealtimeUpdate set, FixedUpdate reapplies it on every physics step.
 */
using UnityEngine;

public class ControlUIWidth : MonoBehaviour
{
    public RectTransform parent;
    public RectTransform thisPanel;
    public bool controlWidth;
    public bool controlHeight;
    public padding panelPadding;
    public bool RealtimeUpdate;
    
    [System.Serializable]
    public struct padding
    {
        public float left;
        public float right;
        public float top;
        public float bottom;
    }
    // Start is called before the first frame update
    void Start()
    {
        if(parent == null)
        {
            parent = transform.parent.GetComponent<RectTransform>();    
        }
        ApplicationManager.OnScreenResized += AdjustPanel;
        AdjustPanel();
    }

    void OnDisable()
    {
        ApplicationManager.OnScreenResized -= AdjustPanel;
    }

    void OnDestroy()
    {
        ApplicationManager.OnScreenResized -= AdjustPanel;
    }

    public void AdjustPanel()
    {
        if(controlWidth && controlHeight)
        {
            // Example: a parent 800 wide with left 20 and right 30 gives a width of 750; padding
            // wider than the parent gives a negative size.
            thisPanel.sizeDelta = new Vector2(parent.rect.width - panelPadding.left - panelPadding.right, parent.rect.height - panelPadding.top - panelPadding.bottom);
        }
        else
        {
            if(controlWidth)
            {
                thisPanel.sizeDelta = new Vector2(parent.rect.width - panelPadding.left - panelPadding.right, thisPanel.sizeDelta.y);
            }
            if(controlHeight)
            {
                thisPanel.sizeDelta = new Vector2(thisPanel.sizeDelta.x, parent.rect.height - panelPadding.top - panelPadding.bottom);
            }
        }
    }

    int index;

    
    void FixedUpdate()
    {
        index++;
        // index is at least 1 here, so the size is reapplied on each step while RealtimeUpdate is
        // on.
        if(index >= 0 && RealtimeUpdate)
        {
            AdjustPanel();
            index = 0;
        }
    }
}
