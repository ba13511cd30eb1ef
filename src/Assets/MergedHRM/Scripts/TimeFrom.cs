/*
 * Copies the tapped time text into the from-time field, then hides the picker panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimeFrom : MonoBehaviour
{
    public TMP_Text Time;
    public TMP_Text FromTimeText;

    public GameObject FromTimePanel;

    public void SelectTime()
    {
        FromTimeText.text = Time.text;
        FromTimePanel.SetActive(false);
    }
}
