/*
 * Lets the user pick a color as HSV, with a hue slider plus a saturation/value square whose dot
 * sets s and v. On enable it reads the current color from outColorShow and places the slider and
 * dot. Each frame the dot follows a held mouse inside the square, and the resulting color is
 * written back to outColorShow. onHueChanged repaints the square for the slider's hue, and a click
 * outside the picker hides it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColorPicker : MonoBehaviour
{
    public TMP_Text outColorShow;

    public Color color;

    public RawImage HueImage, SVImage;
    public Slider HueSlider;
    public RectTransform colorDot;

    float h, s, v;

    Texture2D svTexture;

    public bool mouseInsideSvImage;

    IEnumerator Start()
    {
        mouseInsideSvImage = false;
        yield return new WaitUntil(() => SettingsPage.instance != null);
        yield return new WaitUntil(() => SettingsPage.instance.HueImage != null);
       
        Color.RGBToHSV(color, out h, out s, out v);
        
        HueSlider.value = h;
        HueImage.texture = SettingsPage.instance.HueImage;
        onHueChanged();
    }

    private void OnEnable()
    {
        color = outColorShow.color;
        Color.RGBToHSV(color, out h, out s, out v);

        HueSlider.value = h;
        // The dot offset is s and v scaled by the square's size, the inverse of the division in
        // Update.
        colorDot.anchoredPosition = new Vector2(s * SVImage.GetComponent<RectTransform>().sizeDelta.x, v * SVImage.GetComponent<RectTransform>().sizeDelta.y);

        onHueChanged();
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.Mouse0) && mouseInsideSvImage)
        {
            var pos = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(SVImage.GetComponent<RectTransform>(), Input.mousePosition, Camera.main, out pos);
            // Clamping keeps the dot inside the square, so s and v stay within 0..1.
            pos = new Vector2(Mathf.Clamp(pos.x, 0, SVImage.GetComponent<RectTransform>().sizeDelta.x), Mathf.Clamp(pos.y, 0, SVImage.GetComponent<RectTransform>().sizeDelta.y));
            colorDot.anchoredPosition = pos;
        }

        h = HueSlider.value;

        // For example, a 200-wide square with the dot at x=50 gives s=0.25.
        s = Mathf.Abs(colorDot.anchoredPosition.x / SVImage.GetComponent<RectTransform>().sizeDelta.x);
        v = Mathf.Abs(colorDot.anchoredPosition.y / SVImage.GetComponent<RectTransform>().sizeDelta.y);

        color = Color.HSVToRGB(h, s, v);
        outColorShow.color = color;

        // GetKeyDown fires only on the press frame, so a fresh click outside closes the picker but
        // dragging out of the square does not.
        if (!RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition, Camera.main))
        {
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void onHueChanged()
    {
        if (svTexture == null) svTexture = new Texture2D(128, 128);
        var t = svTexture;

        for (var x = 0; x < t.width; x++)
        {
            var xp = (float)1 / t.width;
            for (var y = 0; y < t.height; y++)
            {
                var yp = (float)1 / t.height;
                // Column x sets saturation and row y sets value, each x/128, so column 64 has
                // saturation 0.5 and the top row stops at 127/128.
                var c = Color.HSVToRGB(HueSlider.value, xp * x, yp * y);
                t.SetPixel(x, y, c);

            }
        }
        t.Apply();
        SVImage.texture = t;
    }

    public void onPointerEnter()
    {
        mouseInsideSvImage = true;
    }
    public void onPointerExit()
    {
        mouseInsideSvImage = false;
    }

    private void OnDisable()
    {
        // Clearing the flag stops an old drag from resuming when the picker is shown again.
        mouseInsideSvImage = false;
    }
}
