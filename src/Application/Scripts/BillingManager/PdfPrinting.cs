/*
 * Drives a print dialog for PDF files. It lists installed printers and configured paper sizes in
 * dropdowns, previews the PDF's pages through PdfRenderer, and hands the file to a bundled
 * SumatraPDF executable. While the dialog is open, Update keeps the orientation buttons and copy
 * count in step and rebuilds printerSettingsArguments every frame, and PrintPdf passes that string
 * on as the print settings. OpenPrintDialogue stores the path in pdfFilePath so orientation
 * changes and refreshes re-render the same file. printPdf saves the chosen printer index in
 * PlayerPrefs for the next opening.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using NativeGalleryNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class PdfPrinting : MonoBehaviour
{
    /// <summary>
    /// Static handle to the first PdfPrinting whose Start runs; any later one removes itself.
    /// </summary>
    public static PdfPrinting instance;
    public GameObject PrintingDialoue;


    public PdfRenderer pdfRenderer;

    [Header("Print priview")]
    public GameObject pdfPage;
    public RectTransform pagesHolder;

    [Header("Print settings")]
    public TMP_Dropdown PrinterListDropdown;
    public List<string> printers = new List<string>();

    public TMP_Dropdown PaperSizeDropdown;
    /// <summary>
    /// PaperSizeDropdown's value is used as an index into this array, so the two must keep the same
    /// order.
    /// </summary>
    public PageSizes[] pageSizes;
    public bool portraitOrientation;
    public TMP_Dropdown ScaleDropdown;

    public TMP_Dropdown colorDropdown;

    public TMP_InputField noOfCopiesInput;


    public string pdfFilePath;


    public Button PortraitButton;
    public Button LandscapeButton;
    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
        }
        UpdatePrinterList();
    }
    public void UpdatePrinterList()
    {
        // Get an array of installed printer names
        foreach (string printerName in PrinterSettings.InstalledPrinters)
        {
            printers.Add(printerName);
        }

        // The dropdown is rebuilt from the whole printers list, so option indices match list
        // indices.
        PrinterListDropdown.options.Clear();
        for (int i = 0; i < printers.Count; i++)
        {
            TMP_Dropdown.OptionData d = new TMP_Dropdown.OptionData();
            d.text = printers[i];
            PrinterListDropdown.options.Add(d);
        }
        PrinterListDropdown.RefreshShownValue();

        // Paper options take each size's sizeName in array order, which OpenPrintDialogue later
        // matches against a page-size enum name.
        PaperSizeDropdown.options.Clear();
        for (int i = 0; i < pageSizes.Length; i++)
        {
            TMP_Dropdown.OptionData d = new TMP_Dropdown.OptionData();
            d.text = pageSizes[i].sizeName;
            PaperSizeDropdown.options.Add(d);
        }



    }
    // Update is called once per frame
    void Update()
    {
        if (PrintingDialoue.activeInHierarchy)
        {
            if (portraitOrientation)
            {
                PortraitButton.image.color = PortraitButton.colors.highlightedColor;
                // Both buttons take their colors from PortraitButton's ColorBlock, and whichever
                // matches portraitOrientation gets the highlighted color.
                LandscapeButton.image.color = PortraitButton.colors.normalColor;
            }
            else
            {
                PortraitButton.image.color = PortraitButton.colors.normalColor;
                LandscapeButton.image.color = PortraitButton.colors.highlightedColor;
            }
            float answer;
            // Empty or non-numeric text becomes 1, and the next check turns zero or negative
            // counts into 1, so float.Parse never sees bad text.
            if (noOfCopiesInput.text == string.Empty || !float.TryParse(noOfCopiesInput.text, out answer))
            {
                noOfCopiesInput.text = "1";
            }
            if (float.Parse(noOfCopiesInput.text) <= 0)
            {
                noOfCopiesInput.text = "1";
            }
            // For copies 2, paper A4, portrait, scale index 0 and color index 0, this gives
            // 2x,paper=A4,portrait,fit,color; any nonzero color index gives monochrome.
            printerSettingsArguments = noOfCopiesInput.text + "x,paper=" + pageSizes[PaperSizeDropdown.value].sizeName + "," + getOrientation(portraitOrientation) + "," + getScaleMode().ToString().ToLower() + "," + (colorDropdown.value == 0 ? "color" : "monochrome");
        }

    }

    string getOrientation(bool portrait)
    {
        if (portrait)
        {
            return "portrait";
        }
        else
        {
            return "landscape";
        }
    }

    [System.Serializable]
    public struct PageSizes
    {
        public string sizeName;
        public float height;
        public float width;
    }

    /// <summary>
    /// Rebuilt by Update only while the dialog is open and read by PrintPdf; it keeps its last
    /// value once the dialog closes.
    /// </summary>
    public string printerSettingsArguments;

    void PrintPdf(string filePath, string printerName)
    {
         // If the executable is missing here, nothing is launched and the dialog stays open.
         string sumatraPath = Application.dataPath + "/PrintingManager/SumatraPDF.exe";

        if (File.Exists(sumatraPath))
        {
            // Double quotes are stripped so the printer name and path cannot end the quoted
            // argument they sit in; null becomes empty.
            string safePrinterName = (printerName ?? string.Empty).Replace("\"", string.Empty);
            string safeFilePath = (filePath ?? string.Empty).Replace("\"", string.Empty);
            // Create the command to print the PDF to the selected printer
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = sumatraPath,
                Arguments = "-print-to \"" + safePrinterName + "\" -print-settings \"" + printerSettingsArguments + "\" \"" + safeFilePath + "\"",
                CreateNoWindow = false,
                WindowStyle = ProcessWindowStyle.Normal
            };

            Debug.Log(info.Arguments);
            // The dialog closes whether or not the process starts; a failure is only logged and
            // reported through ErrorHandler.
            try
            {
                // Execute the command to print the PDF
                Process.Start(info);
                // Process.Start returns once the process is launched, so this does not confirm
                // that the job printed.
                Debug.Log("PDF sent to printer via SumatraPDF.");
                PrintingDialoue.SetActive(false);
            }
            catch (Exception e)
            {
                Debug.LogError("Error printing PDF: " + e.Message + "try reinstalling application");
                ErrorHandler.LogError("Could't initiate print: " + e.Message);
                PrintingDialoue.SetActive(false);
            }
        }
        else
        {
            ErrorHandler.LogError("Printing plugin not found : Reinstall application");
            Debug.LogError("Sumatra PDF not found.");
        }
    }

    public void OpenPrintDialogue(string pdfPath, PrintingSettings.PageSizes pageSize)
    {
        if (PlayerPrefs.HasKey("DefaultPrinter"))
        {
            PrinterListDropdown.value = PlayerPrefs.GetInt("DefaultPrinter");
        }
        // Selects the paper option whose text equals the enum value's name; with no match the
        // current selection stays.
        for (int i = 0; i < PaperSizeDropdown.options.Count; i++)
        {
            if (pageSize.ToString() == PaperSizeDropdown.options[i].text)
            {
                PaperSizeDropdown.value = i;
                PaperSizeDropdown.RefreshShownValue();
                break;
            }
        }
        // A missing file returns here after the dropdowns have already been changed.
        if (!File.Exists(pdfPath))
        {
            return;
        }
        pdfFilePath = pdfPath;
        PrintingDialoue.SetActive(true);
        Texture2D[] renderedPages = pdfRenderer.RenderPDF(pdfPath, (int)pageSizes[PaperSizeDropdown.value].width, (int)pageSizes[PaperSizeDropdown.value].height, portraitOrientation, getScaleMode(), 144);

        // Destroy is deferred to the end of the frame, so childCount does not shrink while this
        // loop runs.
        for (int i = 0; i < pagesHolder.childCount; i++)
        {
            Destroy(pagesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < renderedPages.Length; i++)
        {
            GameObject pdfPageObject = Instantiate(pdfPage);
            pdfPageObject.transform.SetParent(pagesHolder, false);
            // Pages wider than the holder shrink to its width and keep their aspect ratio: a 1190
            // by 1684 page in an 800-wide holder gets a ratio of about 0.672 and a size of 800 by
            // 1132. Narrower pages keep their pixel size.
            if (renderedPages[i].width > pagesHolder.sizeDelta.x)
            {
                float ratio = pagesHolder.sizeDelta.x / renderedPages[i].width;
                pdfPageObject.GetComponent<RectTransform>().sizeDelta = new Vector2(pagesHolder.sizeDelta.x, ratio * renderedPages[i].height);
            }
            else
            {
                pdfPageObject.GetComponent<RectTransform>().sizeDelta = new Vector2(renderedPages[i].width, renderedPages[i].height);
            }
            // The page prefab's first child must carry the RawImage that shows the texture.
            pdfPageObject.transform.GetChild(0).GetComponent<RawImage>().texture = renderedPages[i];
        }

    }
    public void OpenPrintDialogue(string pdfPath)
    {

        // The saved printer is restored only when the dialog isn't already showing, so a refresh
        // keeps the printer just picked.
        if (PlayerPrefs.HasKey("DefaultPrinter") && !PrintingDialoue.activeSelf)
        {
            PrinterListDropdown.value = PlayerPrefs.GetInt("DefaultPrinter");
        }

        if (!File.Exists(pdfPath))
        {
            return;
        }
        pdfFilePath = pdfPath;
        PrintingDialoue.SetActive(true);
        Texture2D[] renderedPages = pdfRenderer.RenderPDF(pdfPath, (int)pageSizes[PaperSizeDropdown.value].width, (int)pageSizes[PaperSizeDropdown.value].height, portraitOrientation, getScaleMode(), 144);

        for (int i = 0; i < pagesHolder.childCount; i++)
        {
            // Textures created at runtime are not freed with their GameObject, so each old page
            // texture is destroyed explicitly.
            RawImage oldImage = pagesHolder.GetChild(i).GetComponentInChildren<RawImage>();
            if (oldImage != null && oldImage.texture != null)
            {
                Destroy(oldImage.texture);
            }
            Destroy(pagesHolder.GetChild(i).gameObject);
        }
        for (int i = 0; i < renderedPages.Length; i++)
        {
            GameObject pdfPageObject = Instantiate(pdfPage);
            pdfPageObject.transform.SetParent(pagesHolder, false);
            if (renderedPages[i].width > pagesHolder.sizeDelta.x)
            {
                float ratio = pagesHolder.sizeDelta.x / renderedPages[i].width;
                pdfPageObject.GetComponent<RectTransform>().sizeDelta = new Vector2(pagesHolder.sizeDelta.x, ratio * renderedPages[i].height);
            }
            else
            {
                pdfPageObject.GetComponent<RectTransform>().sizeDelta = new Vector2(renderedPages[i].width, renderedPages[i].height);
            }
            pdfPageObject.transform.GetChild(0).GetComponent<RawImage>().texture = renderedPages[i];
        }

    }

    public void RefreshPdfPreview()
    {
        // Re-renders the stored file with the current paper, orientation and scale; a missing path
        // returns early.
        OpenPrintDialogue(pdfFilePath);
    }


    public void changeOrientation(bool portrait)
    {
        // Set before refreshing because rendering reads portraitOrientation.
        portraitOrientation = portrait;
        RefreshPdfPreview();
    }

    /// <summary>
    /// Maps scale indices 0, 1 and 2 to Fit, Shrink and NoScale; any other index falls back to Fit.
    /// </summary>
    public PdfRenderer.ScaleMode getScaleMode()
    {
        if (ScaleDropdown.value == 0)
        {
            return PdfRenderer.ScaleMode.Fit;
        }
        else if (ScaleDropdown.value == 1)
        {
            return PdfRenderer.ScaleMode.Shrink;
        }
        else if (ScaleDropdown.value == 2)
        {
            return PdfRenderer.ScaleMode.NoScale;
        }
        return PdfRenderer.ScaleMode.Fit;
    }

    public void printPdf()
    {

        // The printer is named by the selected option's text, and its index is saved as
        // DefaultPrinter after the attempt, whether it succeeded or not.
        PrintPdf(pdfFilePath, PrinterListDropdown.options[PrinterListDropdown.value].text);
        PlayerPrefs.SetInt("DefaultPrinter", PrinterListDropdown.value);
    }


}
