/*
 * Drives a bottom sheet on a RectTransform. On enable it slides up to the open position. After
 * that it follows vertical touch drags, keeps gliding with decaying momentum after release, then
 * settles open or closed, and deactivates itself once closed. While active, its GameObject is kept
 * as the last entry of BackButton.instance.listOfPanels, and it is removed again on disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BottomPanelSwipe : MonoBehaviour
{

    public Vector3 openPosition;
    public Vector3 closedPosition;
    public RectTransform thisPanel;
    public float errorDistance;
    /// <summary>
    /// Set by Close; once the panel has settled, Update slides it to closedPosition no matter which
    /// end is nearer.
    /// </summary>
    public bool close;

    public float fadeSmoothness = 10.0f;
    public float inertia = 5.0f;
    private Vector2 delta;
    /// <summary>
    /// Gates touch dragging; it starts true and is switched by onPointerEnter and onPointerExit.
    /// </summary>
    public bool isHovering = true;
    public bool panelIsOpening; // Flag to track if the panel is opening


    void Start()
    {
        
    }
    public void onPointerEnter()
    {
        isHovering = true;
    }
    public void onPointerExit()
    {
        isHovering = false;
    }
    private void OnEnable()
    {
        // Every enable restarts the slide-up and clears any pending close, so drags are ignored
        // until the panel reaches the open position.
        panelIsOpening = true;
        close = false;

        // Removing before adding moves this panel to the end of the list, so a re-enabled panel is
        // the latest entry and appears only once.
        if (BackButton.instance.listOfPanels.Count > 0)
        {
            if (BackButton.instance.listOfPanels.Contains(gameObject))
            {
                BackButton.instance.listOfPanels.Remove(gameObject);
            }
        }
        BackButton.instance.listOfPanels.Add(gameObject);

    }
    public void OnDisable()
    {
        if (BackButton.instance.listOfPanels.Contains(gameObject))
        {
            BackButton.instance.listOfPanels.Remove(gameObject);
        }
        // Resetting here makes the next enable always animate up from the closed position.
        thisPanel.anchoredPosition = closedPosition;
        if (GetComponent<Animator>()!=null)
        {
            GetComponent<Animator>().enabled = false;
        }
    }
    private void Update()
    {
        Vector3 currentOpenPosition = openPosition;
        // Caps the target at the panel's own height. For example, openPosition.y 800 with rect
        // height 600 gives a target y of 600, which matches the drag clamp.
        if (openPosition.y > thisPanel.rect.height)
        {
            currentOpenPosition.y = thisPanel.rect.height;
        }


        if (!panelIsOpening)
        {
            if (Input.touchCount > 0 && isHovering)
            {
                Touch touch = Input.GetTouch(0);

                // Only vertical motion is used; the last touch delta stays in delta, so movement
                // continues after the finger lifts.
                delta = touch.deltaPosition;
                delta.x = 0;

                Vector2 newPosY = thisPanel.anchoredPosition;
                newPosY.y += delta.y;
                newPosY.y = Mathf.Clamp(newPosY.y, 0, thisPanel.rect.height);

                thisPanel.anchoredPosition = newPosY;
            }
            else
            {
                // Momentum decay: with inertia 5 and a 0.02 s frame, t is 0.1, so delta.y 10
                // becomes 9, then 8.1, until it drops under 0.01.
                delta.y = Mathf.Lerp(delta.y, 0, inertia * Time.deltaTime);

                if (Mathf.Abs(delta.y) < 0.01f)
                {
                    if (!close)
                    {
                        float distanceOpen = Vector2.Distance(thisPanel.anchoredPosition, currentOpenPosition);
                        float distanceClosed = Vector2.Distance(thisPanel.anchoredPosition, closedPosition);

                        // Snapping happens only below the open height; a panel resting at or above
                        // it stays where it is.
                        if (thisPanel.anchoredPosition.y < currentOpenPosition.y)
                        {

                            if (distanceClosed < distanceOpen)
                            {
                                thisPanel.anchoredPosition = Vector2.Lerp(thisPanel.anchoredPosition, closedPosition, fadeSmoothness * Time.deltaTime);
                            }
                            else
                            {
                                thisPanel.anchoredPosition = Vector2.Lerp(thisPanel.anchoredPosition, currentOpenPosition, fadeSmoothness * Time.deltaTime);
                            }
                        }
                        // Deactivating triggers OnDisable, which snaps the panel to closedPosition
                        // and removes it from the back-button list.
                        if (distanceClosed < errorDistance)
                        {
                            thisPanel.anchoredPosition = closedPosition;
                            thisPanel.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // The distance is measured before this frame's lerp, so the snap to closed
                        // uses the previous frame's position.
                        float distanceClosed = Vector2.Distance(thisPanel.anchoredPosition, closedPosition);
                        thisPanel.anchoredPosition = Vector2.Lerp(thisPanel.anchoredPosition, closedPosition, fadeSmoothness * Time.deltaTime);

                        if (distanceClosed < errorDistance)
                        {
                            thisPanel.anchoredPosition = closedPosition;
                            thisPanel.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {              
                    Vector2 newPosD = thisPanel.anchoredPosition;             
                    newPosD.y += delta.y;
                    newPosD.y = Mathf.Clamp(newPosD.y, 0, thisPanel.rect.height);
                    thisPanel.anchoredPosition = newPosD;

                }
            }
        }
        else
        {
            // Touch input and Close are not handled until this slide brings the panel within
            // errorDistance of the open position.
            thisPanel.anchoredPosition = Vector2.Lerp(thisPanel.anchoredPosition, currentOpenPosition, fadeSmoothness * Time.deltaTime);

            if (Vector2.Distance(thisPanel.anchoredPosition, currentOpenPosition) < errorDistance)
            {
                panelIsOpening = false;
            }
        }
    }

    /// <summary>
    /// This takes effect only after the opening slide finishes, no hovered touch is active and
    /// leftover momentum has died out.
    /// </summary>
    public void Close()
    {
        close = true;
    }
}
