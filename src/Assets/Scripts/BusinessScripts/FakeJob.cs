/*
 * Holds the text and image references that display one job's name, description, date, urgency and
 * picture.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FakeJob : MonoBehaviour
{
    public TMP_Text JobName;
    public TMP_Text JobDescription;
    public TMP_Text JobDate;
    public TMP_Text JobUrgency;
    public Image JobImage;
}
