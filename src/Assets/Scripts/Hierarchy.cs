/*
 * Handles Escape presses by closing panels registered in Panels. It tracks which of three pages is
 * open with three flags, and exactly one flag is set by each page-open method. Only the Inventory
 * page is handled: its highest-numbered panel is hidden and unregistered.
 */
using System.Collections.Generic;
using UnityEngine;

public class Hierarchy : MonoBehaviour
{
    public List<GameObject> Panels = new List<GameObject>();
    public bool InventoryOpen;
    public bool CustomerOpen;
    public bool MoreOpen;

    /// <summary>
    /// Shared instance, used by HierarchyAttatcherr to register panels.
    /// </summary>
    public static Hierarchy instance;
    // Start is called before the first frame update
    private void Start()
    {
        // The first instance to run Start becomes the shared one; later duplicates destroy this
        // component.
        if(instance==null)
        {
            instance = this;
        }
        else if(instance != null && instance != this)
        {
            Destroy(this);
        }
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            CheckHierarchy();
        }
    }

    /// <summary>
    /// Finds, among panels whose HierarchyNumber.WhichPanel is "Inventory", the one with the
    /// largest number, then hides it and removes it from Panels.
    /// </summary>
    public void CheckHierarchy()
    {
        
        // Starts at 0, so only panels numbered above 0 can be chosen.
        int presentMaxHierarchy=0;
        GameObject previousPanel = new GameObject();
        if (InventoryOpen)
        {
            foreach (GameObject panel in Panels)
            {
                if (panel.GetComponent<HierarchyNumber>().WhichPanel == "Inventory")
                {
                    // Ties keep the earlier panel in the list. For example, numbers 1, 3, 3 select
                    // the first panel numbered 3.
                    if (panel.GetComponent<HierarchyNumber>().number > presentMaxHierarchy)
                    {
                        presentMaxHierarchy = panel.GetComponent<HierarchyNumber>().number;
                        previousPanel = panel;
                    }
                }
            }
            previousPanel.SetActive(false);
            Panels.Remove(previousPanel);
        }
    }
    /// <summary>
    /// Each page-open method sets its own flag and clears the other two.
    /// </summary>
    public void InventoryPageOpen()
    {
        InventoryOpen = true;
        CustomerOpen = false;
        MoreOpen = false;
    }
    public void CustomerPageOpen()
    {
        CustomerOpen = true;
        InventoryOpen = false;
        MoreOpen = false;
    }
    public void MorePageOpen()
    {
        MoreOpen = true;
        InventoryOpen = false;
        CustomerOpen = false;
    }
}
