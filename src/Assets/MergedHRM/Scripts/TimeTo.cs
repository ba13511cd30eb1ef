/*
 * Copies the tapped time text into the to-time field, then hides the picker panel.
 */
using TMPro;
using UnityEngine;

public class TimeTo : MonoBehaviour
{
    public TMP_Text Time;
    public TMP_Text ToTimeText;
    public GameObject ToTimePanel;

    public void SelectTime()
    {
        ToTimeText.text = Time.text;
        ToTimePanel.SetActive(false);
    }
}
