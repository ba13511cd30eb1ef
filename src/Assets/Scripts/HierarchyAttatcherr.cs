/*
 * Registers Panel with the shared Hierarchy so that Escape can close it.
 */
using UnityEngine;

public class HierarchyAttatcherr : MonoBehaviour
{
    public GameObject Panel;

    public void Attatcher()
    {
        Hierarchy.instance.Panels.Add(Panel);
    }
}
