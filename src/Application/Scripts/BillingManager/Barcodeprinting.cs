/*
 * Builds a one-label PDF for the current product from the page's paper size and toggles, saves it
 * as Barcode.pdf in persistentDataPath, renders its first page into the preview and fits the
 * preview's parent to it. PrintLabel does not rebuild anything: it sends that same saved file to
 * the chosen installed printer through a SumatraPDF executable, then stores the page's choices in
 * PlayerPrefs. OpenBarcodePrintingPage reads those choices back with the change listeners removed,
 * re-adds them, and builds the preview once. GetFinalPhrase is shared by every text line; it picks
 * a font per word.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;
using NativeGalleryNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Phrase = iTextSharp.text.Phrase;
using Font = iTextSharp.text.Font;
using Debug = UnityEngine.Debug;

public class Barcodeprinting : MonoBehaviour
{
    /// <summary>
    /// Set by OpenBarcodePrintingPage; UpdatePreview reads its Barcode, Name, RetailSellPrice and
    /// attributes.
    /// </summary>
    public Product product;
    public TMP_Dropdown PrinterTypeSelect;
    public Toggle includeBrandNameToggle;
    public Toggle ShowBarcodeTextToggle;
    public Toggle IncludeProductNameToggle;
    public Toggle ShowRetailPriceToggle;
    public RawImage printPreview;
    public TMP_InputField PaperWidthInput;
    public TMP_InputField PaperHeightInput;
    public TMP_InputField NoOfCopiesInput;
    /// <summary>
    /// File name under streamingAssetsPath for the font GetFinalPhrase uses on words not detected
    /// as English.
    /// </summary>
    public string krutiDevFontName = "";
    public GameObject BarcodePrintingPage;

    /// <summary>
    /// Filled by PrintLabel as the copy count followed by "x", then passed as the -print-settings
    /// value.
    /// </summary>
    public string printerSettingsArguments;

    public TMP_Dropdown PrinterListDropdown;

    public void UpdatePreview()
    {
        // PrintLabel prints this same path, so whatever the last preview wrote is what gets
        // printed.
        string filePath = Application.persistentDataPath + "/Barcode.pdf";
        // Set the path and filename
        FileStream outputPdfFile = new FileStream(filePath, FileMode.Create);

        // float.TryParse sets the out value to 0 on failure, so each failed parse is put back to
        // its default: "abc" by 30 gives a 50 by 30 mm label. Any value that parses, including 0
        // or a negative one, is used as it is.
        float paperWidth = 50;
        float paperHeight = 30;
        if (!float.TryParse(PaperWidthInput.text, out paperWidth))
        {
            paperWidth = 50;
        }
        if (!float.TryParse(PaperHeightInput.text, out paperHeight))
        {
            paperHeight = 30;
        }
        // Create a Document object with the paper size in millimetres
        Document document = new Document(new iTextSharp.text.Rectangle(paperWidth * 2.83465f, paperHeight * 2.83465f), 5, 5, 5, 5);
        //fonts Size
        float FontSize_BarcodeNumber = (paperWidth + paperHeight) / 2 * 2.83465f / 12;
        float FontSize_ProductName = (paperWidth + paperHeight) / 2 * 2.83465f / 15.67f;
        float FontSize_Brand = Mathf.Clamp(FontSize_ProductName - 2f, 1, float.MaxValue);
        // Create a PdfWriter instance to write to the file
        PdfWriter writer = PdfWriter.GetInstance(document, outputPdfFile);

        // Open the document
        document.Open();

        // Create content for the page
        document.NewPage();

        Paragraph paragraph = null;

        // One bordered cell holds every element. Its minimum height is the page height less the 5
        // pt top and bottom margins, so the border frames the whole label: 30 mm gives 85.04 - 10
        // = 75.04 pt.
        PdfPTable table = new PdfPTable(1);
        table.WidthPercentage = 100;
        PdfPCell cell = new PdfPCell();
        cell.BorderWidth = 1.5f;
        cell.VerticalAlignment = Element.ALIGN_CENTER;
        cell.Padding = 1;
        cell.MinimumHeight = document.PageSize.Height - document.BottomMargin - document.TopMargin;


        if (includeBrandNameToggle.isOn)
        {
            // The brand line uses FontSize_BarcodeNumber in bold; SetLeading(0, 1) sets the line
            // spacing to one times the font size.
            paragraph = new Paragraph(GetFinalPhrase(SettingsPage.instance.businessDetails.BusinessName, FontSize_BarcodeNumber, true, BaseColor.BLACK));
            paragraph.SetLeading(0, 1);
            paragraph.Alignment = Element.ALIGN_CENTER;// Align text to center
            cell.AddElement(paragraph);
        }


        //Barcode
        var barcodeTextureads = BarcodeGenerator.GenerateBarcodeImage(product.Barcode, Mathf.RoundToInt(paperWidth * 2.83465f- 14)*3, 75);

        var imageBarode = iTextSharp.text.Image.GetInstance(barcodeTextureads.EncodeToPNG());
        // ScaleToFit keeps the aspect ratio within the box. For 50 by 30 mm the box is 127.73 by
        // RoundToInt(85.04) - 60 = 25, so the 384 by 75 image scales by about 0.333 to 127.7 by
        // 25.
        imageBarode.ScaleToFit(paperWidth * 2.83465f-14,Mathf.RoundToInt(paperHeight*2.83465f)-50-10);

        imageBarode.Alignment = Element.ALIGN_CENTER;// Align text to center
        cell.AddElement(imageBarode);


        //Barcode Text
        if (ShowBarcodeTextToggle.isOn)
        {
            // The barcode digits are drawn at FontSize_Brand.
            paragraph = new Paragraph(GetFinalPhrase(product.Barcode, FontSize_Brand, false, BaseColor.BLACK));
            paragraph.Alignment = Element.ALIGN_CENTER;
            paragraph.SetLeading(0, 1f);
            cell.AddElement(paragraph);
        }

        //Name and prices
        if (IncludeProductNameToggle.isOn && ShowRetailPriceToggle.isOn || (IncludeProductNameToggle.isOn && !ShowRetailPriceToggle.isOn) || (ShowRetailPriceToggle.isOn && !IncludeProductNameToggle.isOn))
        {
            // One relative width of 1 per shown item, so two items each take half the row.
            List<float> pageRelativeWidths = new List<float>();
            if (IncludeProductNameToggle.isOn)
            {
                pageRelativeWidths.Add(1);
            }
            if (ShowRetailPriceToggle.isOn)
            {
                pageRelativeWidths.Add(1);
            }

            PdfPTable nameandpriceTable = new PdfPTable(pageRelativeWidths.ToArray());
            nameandpriceTable.WidthPercentage = 100;

            PdfPCell productnameCell = null;
            if (IncludeProductNameToggle.isOn)
            {
                productnameCell = new PdfPCell(GetFinalPhrase(product.Name, FontSize_ProductName, false, BaseColor.BLACK));
                productnameCell.HorizontalAlignment = Element.ALIGN_CENTER;
                productnameCell.Border = 0;
                productnameCell.Padding = 0;
                nameandpriceTable.AddCell(productnameCell);
            }
            if (ShowRetailPriceToggle.isOn)
            {
                //Retail Price
                PdfPCell priceCell = new PdfPCell(GetFinalPhrase("Price :" + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(product.RetailSellPrice) + "/-", FontSize_ProductName, false, BaseColor.BLACK));
                priceCell.HorizontalAlignment = Element.ALIGN_CENTER;
                priceCell.Border = 0;
                priceCell.Padding = 0;

                nameandpriceTable.AddCell(priceCell);
            }


            cell.AddElement(nameandpriceTable);
        }

        // The attribute rows are added only when the entered width equals the entered height,
        // after the fallbacks above.
        if (paperWidth == paperHeight)
        {

            //Additional Product attributes
            if (product.attributes != null && product.attributes.Count > 0)
            {
                // Only attributes with a non-empty value count, and that count becomes the column
                // count. The key row and the value row then each fill exactly one table row; a
                // count of zero skips the table.
                int valueCount = 0;
                foreach(KeyValuePair<string, string> pair in product.attributes)
                {
                    if (pair.Value != null && pair.Value != string.Empty)
                    {
                        valueCount++;
                    }
                }
                Debug.Log(valueCount);
                if (valueCount > 0)
                {
                    // A blank line at product-name size adds space above the attribute table.
                    paragraph = new Paragraph(GetFinalPhrase(" ", FontSize_ProductName, false, BaseColor.BLACK));
                    paragraph.SetLeading(0, 1);
                    cell.AddElement(paragraph);

                    PdfPTable attributeTable = new PdfPTable(valueCount);
                    attributeTable.WidthPercentage = 100;
                    // Both passes apply the same filter to the same collection, so each key sits
                    // above its value as long as it enumerates in the same order both times.
                    foreach (var pair in product.attributes)
                    {
                        if (pair.Value != null && pair.Value != string.Empty)
                        {
                            PdfPCell keyCell = new PdfPCell();
                            // Keys are one point smaller than the values, and the values are bold.
                            paragraph = new Paragraph(GetFinalPhrase(pair.Key, FontSize_ProductName - 1, false, BaseColor.BLACK));
                            paragraph.SetLeading(0, 1);
                            keyCell.AddElement(paragraph);
                            attributeTable.AddCell(keyCell);
                        }
                    }
                    foreach (var pair in product.attributes)
                    {
                        if (pair.Value != null && pair.Value != string.Empty)
                        {
                            PdfPCell valueCell = new PdfPCell();
                            paragraph = new Paragraph(GetFinalPhrase(pair.Value, FontSize_ProductName, true, BaseColor.BLACK));
                            paragraph.SetLeading(0, 1);
                            valueCell.AddElement(paragraph);
                            attributeTable.AddCell(valueCell);
                        }
                    }
                    cell.AddElement(attributeTable);
                }
            }
        }



        table.AddCell(cell);
        document.Add(table);




        // Close the document
        document.Close();
        writer.Close();
        outputPdfFile.Close();
        printPreview.texture = PdfRenderer.RenderPageToTexture(filePath, 0, 196);
        FitPrintPreview();

    }

    /// <summary>
    /// Makes the longer side of the preview parent 340 units and scales the other side by the
    /// texture's ratio. A 500 by 300 texture gives 340 by 204; a square one takes the else branch
    /// and gives 340 by 340.
    /// </summary>
    public void FitPrintPreview()
    {
        var previewTexture = printPreview.texture;
        // Get the aspect ratio of the preview texture
        if (previewTexture.width > previewTexture.height)
        {
            // Landscape orientation
            float aspectRatio = (float)previewTexture.height / previewTexture.width;
            float newHeight = 340 * aspectRatio;

            // Adjust the width and height of the printPreview RawImage
            printPreview.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(340, newHeight);
        }
        else
        {
            // Portrait orientation
            float aspectRatio = (float)previewTexture.width / previewTexture.height;
            float newWidth = 340 * aspectRatio;

            // Adjust the width and height of the printPreview RawImage
            printPreview.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, 340);
        }
    }

    /// <summary>
    /// Wires each toggle and size field to rebuild the preview, then lists the installed printers.
    /// OpenBarcodePrintingPage clears and re-adds these same listeners, so only one set is active.
    /// </summary>
    private void Start()
    {
        includeBrandNameToggle.onValueChanged.AddListener((bool a) => { UpdatePreview(); });
        ShowBarcodeTextToggle.onValueChanged.AddListener((bool a) => { UpdatePreview(); });
        IncludeProductNameToggle.onValueChanged.AddListener((bool a) => { UpdatePreview(); });
        ShowRetailPriceToggle.onValueChanged.AddListener((bool a) => { UpdatePreview(); });
        PaperWidthInput.onEndEdit.AddListener((string a) => { UpdatePreview(); });
        PaperHeightInput.onEndEdit.AddListener((string a) => { UpdatePreview(); });

        List<string> printers = new List<string>();
        // Get an array of installed printer names
        foreach (string printerName in PrinterSettings.InstalledPrinters)
        {
            printers.Add(printerName);
        }

        // The options are cleared first so each dropdown index matches the printer's position in
        // the list; PrintLabel looks the name up by that index.
        PrinterListDropdown.options.Clear();
        for (int i = 0; i < printers.Count; i++)
        {
            TMP_Dropdown.OptionData d = new TMP_Dropdown.OptionData();
            d.text = printers[i];
            PrinterListDropdown.options.Add(d);
        }
        PrinterListDropdown.RefreshShownValue();


    }

    /// <summary>
    /// Null or empty content returns an empty Phrase. Otherwise the content is split with a
    /// capturing group, so runs of whitespace stay as their own pieces: "Red Shirt" gives "Red", "
    /// ", "Shirt". Empty pieces at the ends are skipped. Pieces detected as English get Helvetica;
    /// the others are converted with UnicodeToKrutiDev and get the streaming-assets font.
    /// </summary>
    public Phrase GetFinalPhrase(string content, float fontSize, bool bold, BaseColor fontColor)
    {

        if (content == null || content.Length == 0)
        {
            Phrase p = new Phrase(""); ;
            return p;
        }
        // The custom font is 1.2 times the size, truncated to an int: 7.24 gives 8.69, which
        // becomes 8.
        int multiplyFactor = (int)((fontSize) * 1.2f);
        Font nepaliFront = iTextSharp.text.FontFactory.GetFont(Application.streamingAssetsPath + "/" + krutiDevFontName, "Identity-H", true, multiplyFactor, bold ? iTextSharp.text.Font.BOLD : iTextSharp.text.Font.NORMAL, fontColor); ;
        Font font = iTextSharp.text.FontFactory.GetFont("Helvetica", fontSize - 0f, bold ? iTextSharp.text.Font.BOLD : iTextSharp.text.Font.NORMAL, fontColor); ;

        // Add text with different fonts to the Phrase
        Phrase phrase = new Phrase();


        string[] words = Regex.Split(content, @"(\s+)");




        foreach (string item in words)
        {
            if (!string.IsNullOrEmpty(item))
            {
                string finalWord = item;
                if (ApplicationManager.instance.DetectLanguage(finalWord) != "English")
                {
                    finalWord = UnicodeToKrutidev.UnicodeToKrutiDev(finalWord);
                }
                // Detection runs on the unconverted piece, the same input as the check above, so
                // the font matches the conversion choice.
                Font finalfont = ApplicationManager.instance.DetectLanguage(item) == "English" ? font : nepaliFront;
                phrase.Add(new Chunk(finalWord, finalfont));

            }

        }



        return phrase;
    }

    /// <summary>
    /// int.TryParse leaves 0 on failure, so empty or bad input and values of 0 or less all become
    /// one copy: "3" gives "3x", "" gives "1x".
    /// </summary>
    public void PrintLabel()
    {
        int noOfLabels = 1;
        int.TryParse(NoOfCopiesInput.text, out noOfLabels);
        if (noOfLabels <= 0)
        {
            noOfLabels = 1;
        }
        printerSettingsArguments = noOfLabels + "x";

        // The printer is chosen by the dropdown's current index, and the file is the one
        // UpdatePreview last wrote.
        PrintPdf(Application.persistentDataPath + "/Barcode.pdf",PrinterListDropdown.options[PrinterListDropdown.value].text);
        // These keys are read back by OpenBarcodePrintingPage. The printer is stored by its
        // position in the dropdown, not by name.
        PlayerPrefs.SetInt("BP_PrinterType",PrinterTypeSelect.value);
        PlayerPrefs.SetInt("BP_Printer",PrinterListDropdown.value);
        PlayerPrefs.SetString("BP_PaperWidth",PaperWidthInput.text);
        PlayerPrefs.SetString("BP_PaperHeight",PaperHeightInput.text);
        PlayerPrefs.SetString("BP_brandName",includeBrandNameToggle.isOn.ToString());
        PlayerPrefs.SetString("BP_barcodeText",ShowBarcodeTextToggle.isOn.ToString());
        PlayerPrefs.SetString("BP_ProductName",IncludeProductNameToggle.isOn.ToString());
        PlayerPrefs.SetString("BP_RetailPrice",ShowRetailPriceToggle.isOn.ToString());




    }
    /// <summary>
    /// Looks for SumatraPDF.exe under dataPath/PrintingManager. Double quotes are removed from the
    /// printer name and the path because each is wrapped in quotes on the command line, for example
    /// -print-to "Printer" -print-settings "3x" "path/Barcode.pdf".
    /// </summary>
    void PrintPdf(string filePath,string printerName)
    {
         string sumatraPath = Application.dataPath + "/PrintingManager/SumatraPDF.exe";

        if (File.Exists(sumatraPath))
        {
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
            try
            {
                // Execute the command to print the PDF
                Process.Start(info);
                Debug.Log("PDF sent to printer via SumatraPDF.");
            }
            catch (Exception e)
            {
                Debug.LogError("Error printing PDF: " + e.Message + "try reinstalling application");
                ErrorHandler.LogError("Could't initiate print: "+e.Message);
            }
        }
        else
        {
            ErrorHandler.LogError("Printing plugin not found : Reinstall application");
            Debug.LogError("Sumatra PDF not found.");
        }
    }
    /// <summary>
    /// Listeners are removed before the saved values are applied, so restoring four toggles and two
    /// fields does not rebuild the PDF once per change; the single rebuild comes at the end.
    /// </summary>
    public void OpenBarcodePrintingPage(Product product)
    {
        this.product = product;
        BarcodePrintingPage.SetActive(true);

        includeBrandNameToggle.onValueChanged.RemoveAllListeners();
        ShowBarcodeTextToggle.onValueChanged.RemoveAllListeners();
        IncludeProductNameToggle.onValueChanged.RemoveAllListeners();
        ShowRetailPriceToggle.onValueChanged.RemoveAllListeners();
        PaperWidthInput.onEndEdit.RemoveAllListeners();
        PaperHeightInput.onEndEdit.RemoveAllListeners();

        PrinterTypeSelect.value =PlayerPrefs.GetInt("BP_PrinterType",PrinterTypeSelect.value);
        PrinterListDropdown.value = PlayerPrefs.GetInt("BP_Printer",PrinterListDropdown.value);
        PaperWidthInput.text = PlayerPrefs.GetString("BP_PaperWidth",PaperWidthInput.text);
        PaperHeightInput.text = PlayerPrefs.GetString("BP_PaperHeight",PaperHeightInput.text);

        // The flags are stored as "True" or "False" by bool.ToString, which bool.Parse reads back.
        includeBrandNameToggle.isOn = bool.Parse(PlayerPrefs.GetString("BP_brandName",includeBrandNameToggle.isOn.ToString()));
        ShowBarcodeTextToggle.isOn =  bool.Parse(PlayerPrefs.GetString("BP_barcodeText",ShowBarcodeTextToggle.isOn.ToString()));
        IncludeProductNameToggle.isOn = bool.Parse(PlayerPrefs.GetString("BP_ProductName",IncludeProductNameToggle.isOn.ToString()));
        ShowRetailPriceToggle.isOn = bool.Parse(PlayerPrefs.GetString("BP_RetailPrice",ShowRetailPriceToggle.isOn.ToString()));

        includeBrandNameToggle.onValueChanged.AddListener((bool a) => { UpdatePreview(); });
        ShowBarcodeTextToggle.onValueChanged.AddListener((bool a) => { UpdatePreview(); });
        IncludeProductNameToggle.onValueChanged.AddListener((bool a) => { UpdatePreview(); });
        ShowRetailPriceToggle.onValueChanged.AddListener((bool a) => { UpdatePreview(); });
        PaperWidthInput.onEndEdit.AddListener((string a) => { UpdatePreview(); });
        PaperHeightInput.onEndEdit.AddListener((string a) => { UpdatePreview(); });
        UpdatePreview();
    }
}
