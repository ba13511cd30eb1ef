/*
 * Switches one assigned Image between two colors set in the inspector; SetNormal and SetActive
 * each apply one of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChageUIColorOnClick : MonoBehaviour
{
   public Color normalColor;
    public Color SelectedColor;

    public Image targetGraphic;

    public void SetNormal()
    {
        targetGraphic.color = normalColor;
    }

    public void SetActive()
    {
        targetGraphic.color = SelectedColor;
    }
}
