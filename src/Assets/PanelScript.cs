/*
 * Exposes a single Inspector-assigned Transform field, ChildHolder, and has no behaviour of its
 * own.
 */
using UnityEngine;

public class PanelScript : MonoBehaviour
{
    public Transform ChildHolder;
}
