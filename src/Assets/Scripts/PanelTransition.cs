/*
 * Tracks whether this element is pressed. While it is, each frame it looks up the index of
 * PanelPoisiton in PanelPositions and stores the first touch.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PanelTransition : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public GameObject PanelParent;
    public bool Touched;

    public Touch touch;

    public GameObject[] PanelPositions;

    public PanelTranitionParent tranitionParent;

    public GameObject PanelPoisiton;


    public int Panelindex;

    public bool ThisPanelTouched;
    // Update is called once per frame
    void Update()
    {
        if (Touched)
        {
            // Stops at the first match. If nothing matches, Panelindex and ThisPanelTouched keep
            // their earlier values.
            for (int i = 0; i < PanelPositions.Length; i++)
            {
                if (PanelPositions[i] == PanelPoisiton)
                {
                    Panelindex = i;
                    ThisPanelTouched = true;
                    break;
                }
            }
            if (Panelindex != 0 || Panelindex != PanelPositions.Length)
            {
                if (Input.touchCount > 0)
                {
                    touch = Input.GetTouch(0);
                }
            }
        }
    }

    /// <summary>
    /// Pointer events from the EventSystem set and clear Touched.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        Touched = true;

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Touched = false;
    }
}
