/*
 * Data tag read by Hierarchy: number orders panels and WhichPanel groups them by page.
 */
using UnityEngine;

public class HierarchyNumber : MonoBehaviour
{
    public int number;
    public string WhichPanel;
}
