/*
 * Holds three amounts, for nil-rated, exempted and non-GST supplies, and shows each in its own
 * text field with two decimals. resetData zeroes them and redraws; RefreshValue redraws after the
 * public amounts have been changed.
 */
using UnityEngine;
using TMPro;

public class GSTR1NilRatedElement : MonoBehaviour
{
    public double nilRated;
    public double Exempted;
    public double NonGST;

    public TMP_Text nilRatedShow;
    public TMP_Text ExemptedShow;
    public TMP_Text NonGSTShow;

    public void resetData()
    {
        nilRated = 0;
        Exempted = 0;
        NonGST = 0;

        // The "0.00" format rounds to two places, so 1234.567 shows as 1234.57.
        nilRatedShow.text = nilRated.ToString("0.00");
        ExemptedShow.text = Exempted.ToString("0.00");
        NonGSTShow.text = NonGST.ToString("0.00");


    }

    public void RefreshValue()
    {
        nilRatedShow.text = nilRated.ToString("0.00");
        ExemptedShow.text = Exempted.ToString("0.00");
        NonGSTShow.text = NonGST.ToString("0.00");
    }
}
