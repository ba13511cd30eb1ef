/*
 * Escape closes the most recently opened bottom panel, the last entry of listOfPanels, through its
 * BottomPanelSwipe.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackButton : MonoBehaviour
{
    public static BackButton instance;

    // Open bottom panels, the last opened last.
    public List<GameObject> listOfPanels = new List<GameObject>();

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // A second copy removes only this component, not its GameObject.
            Destroy(this);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && listOfPanels.Count > 0)
        {
            // Only one panel closes per key press. Each entry must carry a BottomPanelSwipe.
            listOfPanels[listOfPanels.Count - 1].GetComponent<BottomPanelSwipe>().Close();
        }
    }
}
