/*
 * Lets the user drag a details panel sideways with a touch, then finishes the motion after
 * release. After release the panel either slides off to Screen.width or returns to x = 0. Pointer
 * down turns the Animator off so that dragging controls the position. Once the panel is nearly off
 * screen, the Animator is turned back on, the inventory panel is shown and PanelToShut is hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IphoneSwipe : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Vector2 startTouchPosition;
    public GameObject InventoryPanel;
    public GameObject InventoryDetails;
    public GameObject PanelToShut;

    public Vector2 endTouchPosition;
    
    public Vector2 MousePresentPosition;
    public bool Touched;
    public float PresentPosition;
    public Touch touch;
    public Vector2 TouchPosition;
    public float FadingSpeed;
    /// <summary>
    /// The panel's starting local y, captured in Start and kept fixed during every move.
    /// </summary>
    public float PanelStartPosition;
    public float OffDifference;
    /// <summary>
    /// The negated last horizontal touch delta. After release it eases toward FadingSpeed and
    /// chooses between snapping back and sliding off.
    /// </summary>
    private float lerpAmount;
    public Animator PanelAnimator;
    private void OnEnable()
    {
        PanelAnimator.enabled = true;
    }

    // Start is called before the first frame update
    void Start()
    {
        PanelStartPosition = InventoryDetails.GetComponent<RectTransform>().localPosition.y;
        // When no panel to close is set, the dragged panel itself is hidden when it leaves.
        if (PanelToShut == null)
        {
            PanelToShut = InventoryDetails;
        }
    }

    // Update is called once per frame
    void Update()
    {
        {
            if (Touched)
            {
                if (Input.touchCount > 0)
                {
                    touch = Input.GetTouch(0);
                    lerpAmount = -touch.deltaPosition.x;
                    if (touch.phase == TouchPhase.Moved)
                    {
                        TouchPosition = touch.position;
                        float width = touch.deltaPosition.x;
                        Vector3 newPosition = InventoryDetails.GetComponent<RectTransform>().localPosition + new Vector3(width, PanelStartPosition, 0);
                        // Keeps x at 0 or above, so the panel can only be dragged to the right of
                        // its resting place.
                        newPosition = new Vector3(Mathf.Clamp(newPosition.x, 0, newPosition.x), PanelStartPosition, 0);
                        InventoryDetails.GetComponent<RectTransform>().localPosition = newPosition;
                    }
                }
            }
            else
            {
                // Eases lerpAmount toward FadingSpeed at a rate of intertia per second.
                lerpAmount = Mathf.Lerp(lerpAmount, FadingSpeed, intertia * Time.deltaTime);
                // Past half the screen width, the panel always slides off to the right.
                if (InventoryDetails.GetComponent<RectTransform>().localPosition.x > Screen.width / 2)
                {
                    InventoryDetails.GetComponent<RectTransform>().localPosition = Vector3.Lerp(InventoryDetails.GetComponent<RectTransform>().localPosition, new Vector3(Screen.width, PanelStartPosition, 0), FadingSpeed * Time.deltaTime);

                }
                else if (lerpAmount > 0)
                {
                    // A leftward last swipe makes lerpAmount positive, so the panel returns to x =
                    // 0.
                    InventoryDetails.GetComponent<RectTransform>().localPosition = Vector3.Lerp(InventoryDetails.GetComponent<RectTransform>().localPosition, new Vector3(0, PanelStartPosition, 0), FadingSpeed * Time.deltaTime);

                }                
                else
                {
                    // Otherwise it slides off at a speed set by how fast the last swipe was.
                    InventoryDetails.GetComponent<RectTransform>().localPosition = Vector3.Lerp(InventoryDetails.GetComponent<RectTransform>().localPosition, new Vector3(Screen.width, PanelStartPosition, 0), Mathf.Abs(lerpAmount) * Time.deltaTime);
                    
                }
                // The Animator check makes this run once after a drag, because only OnPointerDown
                // turns the Animator off.
                if (Mathf.Abs(Screen.width - InventoryDetails.GetComponent<RectTransform>().localPosition.x) < OffDifference &&  PanelAnimator.enabled==false)
                {
                    if(InventoryPanel!=null)
                    InventoryPanel.SetActive(true);
                    PanelAnimator.enabled = true;
                    PanelToShut.SetActive(false);
                }
            }
        }
    }
    public float intertia = 10;
    public void OnPointerDown(PointerEventData eventData)
    {        
        Touched = true;
        PanelAnimator.enabled = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Touched = false;
    }

}
