/*
 * Hands a tab change to ButtonManager. Touched copies this button's panel index and the transition
 * parent's panel and button arrays into the manager and starts its animation. It also disables the
 * transition parent until the manager re-enables it on arrival.
 */
using TMPro;
using UnityEngine;

public class ButtonPanelChange : MonoBehaviour
{
    public bool Touch;
    public GameObject Blueline;
    public Color BlueColor;
    public float fadingspeed;
    public int Panelindex;
    public PanelTranitionParent tranitionParent;
    public GameObject TransitionParent;
    public GameObject[] PanelPositions;
    public GameObject[] PanelButtons;
    public float BlueLineScaleSpeed;




    public ButtonManager ButtonManager;


    void Start()
    {

        ColorUtility.TryParseHtmlString("#4C63EC", out BlueColor);

    }

    public void Touched()
    {
        ButtonManager.Panelindex = Panelindex;
        ButtonManager.Touch = true;
        ButtonManager.PanelPositions = tranitionParent.PanelPositions;
        ButtonManager.PanelButtons = tranitionParent.PanelButtons;
        PanelButtons = tranitionParent.PanelButtons;
        tranitionParent.enabled = false;
    }
}
