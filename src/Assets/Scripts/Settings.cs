/*
 * Hides a bill-style button at startup when it is a custom style not listed in styles.txt under
 * StreamingAssets. On click it sets its StyleId as the settings page's selected style and
 * refreshes the invoice preview.
 */
using System.Drawing.Imaging;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static AddProduct;
using static FullSaleUIManager;
using static GenerateEinvoicing;
using static GenerateEwayBill;
using static JWTMethod;

public class BillStyleSelect : MonoBehaviour
{
    /// <summary>
    /// The int StyleId is what gets selected, while the string styleId is only matched against
    /// lines of styles.txt.
    /// </summary>
    public int StyleId;
    public bool isCustomBillStyle;
    public string styleId;

    private void Start()
    {
        if (isCustomBillStyle)
        {
            string path = Application.streamingAssetsPath + "/styles.txt";
            if (!File.Exists(path))
            {
                gameObject.SetActive(false);
                return;
            }

            // A match requires a whole line to equal styleId exactly, including any spaces.
            string[] lines = File.ReadAllLines(path);
            bool found = false;      
            for (int i = 0; i < lines.Length; i++)
            {
                if (styleId == lines[i])
                {
                    found = true;
                }
            }

            if (!found)
            {
                gameObject.SetActive(false);
            }

        }

    }

    public void OnClick()
    {
        // UpdateInvoicePreview is called after the assignment so it reads the new style.
        SettingsPage.instance.selectedBillStyle = StyleId;
        SettingsPage.instance.UpdateInvoicePreview();
    }
}
