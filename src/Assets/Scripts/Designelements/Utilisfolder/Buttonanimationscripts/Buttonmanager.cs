/*
 * Animates a tab switch started by ButtonPanelChange. While Touch is set, each frame moves the
 * panel holder toward the chosen panel and slides and resizes a blue underline to the matching
 * button. It also colours that button's text blue and the rest black. Once the holder is within 2
 * units of its target, it clears Touch and re-enables the transition parent and every button's
 * ButtonPanelChange.
 */
using TMPro;
using UnityEngine;

public class ButtonManager : MonoBehaviour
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




    void Start()
    {
        // Overwrites BlueColor at start from a fixed hex value, replacing any colour set in the
        // inspector.
        ColorUtility.TryParseHtmlString("#4C63EC", out BlueColor);
    }


    // Update is called once per frame
    void Update()
    {

        if (PanelPositions != null && PanelPositions.Length != 0)
            if (Vector3.Distance(tranitionParent.GetComponent<RectTransform>().localPosition, PanelPositions[Panelindex].GetComponent<RectTransform>().localPosition) < 2f)

            {
                Touch = false;
                tranitionParent.enabled = true;
                for (int i = 0; i < PanelButtons.Length; i++)
                {
                    PanelButtons[i].GetComponent<ButtonPanelChange>().enabled = true;

                }


            }

        if (Touch)
        {

            // Buttons are indexed in reverse order of panels: with three buttons, Panelindex 0
            // targets button 2.
            Blueline.GetComponent<RectTransform>().position = Vector3.Lerp(Blueline.GetComponent<RectTransform>().position, new Vector3(PanelButtons[PanelButtons.Length - 1 - Panelindex].GetComponent<RectTransform>().position.x,
            Blueline.GetComponent<RectTransform>().position.y,
            Blueline.GetComponent<RectTransform>().position.z),
            fadingspeed * Time.deltaTime);

            tranitionParent.gameObject.GetComponent<RectTransform>().localPosition = Vector3.Lerp(tranitionParent.GetComponent<RectTransform>().localPosition, PanelPositions[Panelindex].GetComponent<RectTransform>().localPosition,
            fadingspeed * Time.deltaTime);


            Blueline.GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(Blueline.GetComponent<RectTransform>().sizeDelta, new Vector2(PanelButtons[PanelButtons.Length - 1 - Panelindex].GetComponent<RectTransform>().sizeDelta.x,
            Blueline.GetComponent<RectTransform>().sizeDelta.y), BlueLineScaleSpeed * Time.deltaTime);

            for (int i = 0; i < PanelButtons.Length; i++)
            {

                if (PanelButtons.Length - 1 - Panelindex == i)
                {
                    PanelButtons[PanelButtons.Length - 1 - Panelindex].GetComponent<TMP_Text>().color = BlueColor;
                }
                else
                {
                    PanelButtons[i].GetComponent<TMP_Text>().color = Color.black;
                }

            }
        }
    }
}
