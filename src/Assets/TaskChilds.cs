/*
 * Holds references to two TextMeshPro text elements, TaskName and TaskIndex, assigned in the
 * Inspector, and has no behaviour of its own.
 */
using TMPro;
using UnityEngine;

public class TaskChilds : MonoBehaviour
{
    public TMP_Text TaskName;
    public TMP_Text TaskIndex;
}
