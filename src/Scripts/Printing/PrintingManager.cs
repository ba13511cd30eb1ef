/*
 * Builds shop bills as PDF files with iTextSharp and passes each finished file to PrintFiles. It
 * also offers a state-code lookup, an Android MediaStore save routine and a helper that fills a
 * shape with one rounded corner. The two bill methods share the `path` field: each call first sets
 * it to the Bills directory, then to the bill's file, and later calls overwrite it. Inside each
 * bill method the order is fixed: header, customer block, item table, totals row, payment lines,
 * greeting, then closing the document before printing.
 */
using SimpleFileBrowser;
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Windows;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Application = UnityEngine.Application;
using Font = iTextSharp.text.Font;
using Rectangle = iTextSharp.text.Rectangle;
public partial class PrintingManager : MonoBehaviour
{
    /// <summary>
    /// Scans placeOfSupplyData linearly and returns the StateName of the first entry whose code
    /// equals the argument. If no entry matches, the code itself comes back unchanged, so an
    /// unknown code such as "99" still prints as "99" instead of failing.
    /// </summary>
    public string findStateFromStateCode(string code)
    {
        for (int i = 0; i < SettingsPage.instance.placeOfSupplyData.Length; i++) {
            if (code == SettingsPage.instance.placeOfSupplyData[i].code)
            {
                return SettingsPage.instance.placeOfSupplyData[i].StateName;
            }
        }
        // Fallback for an unmatched code, which also covers an empty placeOfSupplyData array.
        return code;

    }
    /// <summary>
    /// Writes the given bytes as a PDF through Android's ContentResolver and MediaStore. On any
    /// other platform it logs an error and returns without writing anything.
    /// </summary>
    public static void SaveFile(byte[] data)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            Debug.LogError("This function is for Android only.");
            return;
        }

        // Every Java call below can throw through the JNI bridge. The catch logs the message
        // instead of letting it reach the caller, so the caller is never told whether the save
        // succeeded.
        try
        {
            // The ContentResolver is reached through UnityPlayer.currentActivity, so this needs a
            // running Unity Android activity.
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject contentResolver = unityPlayer
                .GetStatic<AndroidJavaObject>("currentActivity")
                .Call<AndroidJavaObject>("getContentResolver");

            // Create ContentValues
            AndroidJavaObject contentValues = new AndroidJavaObject("android.content.ContentValues");
            // "mime_type" and "relative_path" are MediaStore column names. They mark the entry as
            // a PDF and place it under the shared Download folder.
            contentValues.Call("put", "mime_type", "application/pdf");
            contentValues.Call("put", "relative_path", "Download/");

            // Get Uri for external media
            AndroidJavaClass mediaStoreClass = new AndroidJavaClass("android.provider.MediaStore$Files");
            // "external" selects the Files collection on primary external storage, which is the
            // table the new row is inserted into.
            AndroidJavaObject uri = mediaStoreClass.CallStatic<AndroidJavaObject>("getContentUri", "external");

            // Insert into MediaStore
            AndroidJavaObject pdfUri = contentResolver.Call<AndroidJavaObject>("insert", uri, contentValues);

            // insert returns null when the provider refuses the row. Without this check, opening a
            // stream on a null Uri would fail.
            if (pdfUri == null)
            {
                Debug.LogError("Failed to create file URI.");
                return;
            }

            // The whole byte array goes to the new entry in one write before the stream is closed.
            AndroidJavaObject outputStream = contentResolver.Call<AndroidJavaObject>("openOutputStream", pdfUri);
            outputStream.Call("write", data);
            outputStream.Call("close");
        }
        catch (Exception ex)
        {
            Debug.LogError("Error saving PDF: " + ex.Message);
        }
    }

    /// <summary>
    /// Ignores fileName and only logs a warning, so calling it opens nothing on any platform.
    /// </summary>
    public void OpenPDFInExternalViewer(string fileName)
    {
        Debug.LogWarning("This functionality is only available on Android devices.");
    }
    /// <summary>
    /// Traces one closed path and fills it with fillColor. Only the bottom-left corner is rounded,
    /// by a Bézier curve from (x+radius, y) to (x, y+radius). The top and right edges are pulled in
    /// by marginTop and marginRight. Example: x=0, y=0, width=100, height=50, radius=10 and both
    /// margins 5 give the points (10,0) to (0,10) along the curve, then (0,45), (95,45), (95,0) and
    /// back to (10,0).
    /// </summary>
    public static void DrawRectangleWithOneRoundedCorner(PdfContentByte canvas, float x, float y, float width, float height, float radius, BaseColor fillColor,float marginRight,float marginTop)
    {
        canvas.MoveTo(x + radius, y);
        canvas.SetColorFill(fillColor);
        // Bottom-left corner
        canvas.CurveTo(x + radius, y, x, y, x, y + radius);
        canvas.LineTo(x, y + height - marginTop);
        canvas.LineTo(x + width - marginRight, y + height - marginTop);
        canvas.LineTo(x + width - marginRight, y);
        // Closes the outline at the curve's start point so Fill covers one continuous region.
        canvas.LineTo(x+radius, y);
        canvas.Fill();
    }
    /// <summary>
    /// Renders a gray-accented bill into Bills/&lt;billNumber&gt;.pdf under persistentDataPath and
    /// then passes that file to PrintFiles.
    /// </summary>
    public void PrintA4SizeBill(string billNumber, BillData data, CustomerPersonalDetails customerDetails)
    {
        // `path` holds the directory at this point and is extended to the full file path below.
        path = Application.persistentDataPath + "/" + "Bills/";
        // create direcoty if it does not exist
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        // FileMode.Create replaces any existing file with the same bill number, so reprinting a
        // bill overwrites its earlier PDF.
        path = path + billNumber + ".pdf";
        using (System.IO.FileStream fs = new System.IO.FileStream(path, FileMode.Create, FileAccess.Write))
        {
            // Margins are passed as left, right, top and bottom, so the bottom margin is 0 and
            // content may run to the page's lower edge.
            Document doc = new Document(LETTER,20,20,20,0	);
            PdfWriter writer = PdfWriter.GetInstance(doc, fs);

            doc.Open();
            doc.NewPage();
            BaseFont. CreateFont("Times-Roman", "Cp1252", false);
            Font shopNameFont = FontFactory.GetFont("Helvetica", 28, Font.BOLD);
            Font shopAddressFont = FontFactory.GetFont("Helvetica", 18, Font.NORMAL);
            Font genericFont = FontFactory.GetFont("Helvetica", 12, Font.NORMAL);
            Paragraph titleParagraph = new Paragraph(shopName, shopNameFont);
            titleParagraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(titleParagraph);
            Paragraph addressParagraph = new Paragraph(ShopAddress,shopAddressFont);
            addressParagraph.Alignment = Element.ALIGN_CENTER;

            doc.Add(addressParagraph);
            Paragraph gstinParagraph = new Paragraph("GSTIN : " + GSTIN , genericFont);
            gstinParagraph.Alignment = Element.ALIGN_CENTER;

            doc.Add(gstinParagraph);
            // One blank paragraph is added twice, which produces two empty lines of vertical
            // space. The same spacer pattern recurs below.
            gstinParagraph = new Paragraph(" ", genericFont);

            doc.Add(gstinParagraph);
            doc.Add(gstinParagraph);

            Font normalFont = FontFactory.GetFont("Helvetica", 12, Font.NORMAL);

            // The two-column table fills its cells row by row. The rows are Date | Customer Name,
            // Bill Number | Phone, and blank | Customer GSTIN. With Border 0 on every cell, the
            // block shows no grid lines.
            PdfPTable firstLine = new PdfPTable(2);
            firstLine.WidthPercentage = 80;
            PdfPCell billDateCell = new PdfPCell(new Phrase("Date :" + data.Date, normalFont));
            billDateCell.Border = 0;
            PdfPCell customerIDCell = new PdfPCell(new Phrase("Customer Name :" + customerDetails.Name, normalFont));
            customerIDCell.Border=0;
            firstLine.AddCell(billDateCell);

            firstLine.AddCell(customerIDCell);

            PdfPCell billNumberCell =new PdfPCell(new Phrase("Bill Number :" + data.billID, normalFont));
            billNumberCell.Border = 0;
           
            PdfPCell phoneCell = new PdfPCell(new Phrase("Phone :" + customerDetails.phoneNumber , normalFont));
            phoneCell.Border=0;
            firstLine.AddCell(billNumberCell);
            firstLine.AddCell(phoneCell);

            // This empty cell takes the left slot of the third row so the customer GSTIN lines up
            // under the name and phone in the right column.
            PdfPCell DummyCell = new PdfPCell();
            DummyCell.Border = 0;
            firstLine.AddCell(DummyCell);

            PdfPCell customerGstinCell = new PdfPCell(new Phrase("Customer GSTIN :" +customerDetails.Gstin, normalFont));
            customerGstinCell.Border = 0;
            firstLine.AddCell(customerGstinCell);
          
            doc.Add(firstLine);

            gstinParagraph = new Paragraph(" ", genericFont);

            doc.Add(gstinParagraph);
            doc.Add(gstinParagraph);

            // With relative widths 2:1:1:1, the product column gets 2/5 of the page width (40%)
            // and each other column gets 20%.
            PdfPTable table = new PdfPTable(4);
            float[] relativeWidths = { 2f, 1f, 1f, 1f }; // Adjust these values as needed
            table.SetWidths(relativeWidths);
            table.WidthPercentage = 100;

            // The header row uses a light gray background. Only the first cell sets MinimumHeight,
            // but a row takes the height of its tallest cell, so the whole row is at least 23
            // points high.
            PdfPCell productPhrase = new PdfPCell(new Phrase("Product/Service", normalFont));
            productPhrase.MinimumHeight = 23f;
            productPhrase.BackgroundColor = BaseColor.LIGHT_GRAY;
            PdfPCell pricePhrase = new PdfPCell(new Phrase("Price", normalFont));
            pricePhrase.BackgroundColor = BaseColor.LIGHT_GRAY;
            PdfPCell quantityPhrase = new PdfPCell(new Phrase("Qty", normalFont));
            quantityPhrase.BackgroundColor = BaseColor.LIGHT_GRAY;
            PdfPCell totalPhrase = new PdfPCell(new Phrase("Total", normalFont));
            totalPhrase.BackgroundColor = BaseColor.LIGHT_GRAY;
            table.AddCell(productPhrase);
            table.AddCell(pricePhrase);
            table.AddCell(quantityPhrase);
            table.AddCell(totalPhrase);

            // Each item adds exactly four cells, one per column, so the rows stay aligned. Only
            // the outer cells carry a left or right border, which draws the item area as a box
            // with open inner columns. An empty billItems array goes straight from the header row
            // to the totals row.
            for (int i = 0; i < data.billItems.Length; i++)
            {
                PdfPCell name = new PdfPCell(new Phrase(data.billItems[i].productName , normalFont));
                name.Border = PdfPCell.LEFT_BORDER;
                name.BackgroundColor = BaseColor.WHITE;
                name.MinimumHeight = 23f;
                PdfPCell price = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].price), normalFont));
                price.Border = 0;
                PdfPCell quantity = new PdfPCell(new Phrase(data.billItems[i].Quantity.ToString(), normalFont));
                quantity.Border = 0;
                PdfPCell total = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].totalPrice), normalFont));
                total.Border= PdfPCell.RIGHT_BORDER;
                table.AddCell(name);
                table.AddCell(price);
                table.AddCell(quantity);
                table.AddCell(total);
            }
            // The totals row also has four cells. Top and bottom borders run along the whole row,
            // and the end cells add the left and right sides to close the box drawn by the item
            // rows.
            PdfPCell grandTotalLabel = new PdfPCell(new Phrase("Grand Total", normalFont));
            grandTotalLabel.BackgroundColor = BaseColor.LIGHT_GRAY;
            grandTotalLabel.MinimumHeight = 23f;
            grandTotalLabel.Border = PdfPCell.TOP_BORDER|PdfPCell.BOTTOM_BORDER|PdfPCell.LEFT_BORDER;
            PdfPCell grandTotalLabelTax = new PdfPCell(new Phrase("CGST:" + FormatCurrencyWithCommas(data.CGST) +"  SGST:" + FormatCurrencyWithCommas(data.SGST), normalFont));
            grandTotalLabelTax.BackgroundColor = BaseColor.LIGHT_GRAY;
            grandTotalLabelTax.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER;
            PdfPCell grandTotalLabelCess = new PdfPCell(new Phrase("CESS:" + FormatCurrencyWithCommas(data.CESS), normalFont));
            grandTotalLabelCess.BackgroundColor = BaseColor.LIGHT_GRAY;
            grandTotalLabelCess.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER;
            PdfPCell grandTotal = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.TotalAmount), normalFont));
            grandTotal.Border = PdfPCell.TOP_BORDER | PdfPCell.RIGHT_BORDER | PdfPCell.BOTTOM_BORDER;
            grandTotal.BackgroundColor=BaseColor.LIGHT_GRAY;
            table.AddCell(grandTotalLabel);
            table.AddCell(grandTotalLabelTax);
            table.AddCell(grandTotalLabelCess);
            table.AddCell(grandTotal);
            doc.Add(table);
            gstinParagraph = new Paragraph(" ", genericFont);

            doc.Add(gstinParagraph);
            doc.Add(gstinParagraph);
            // The paid amount is derived rather than stored. For example, TotalAmount 1000 with
            // netDue 250 prints "Payment Done :750" after currency formatting.
            gstinParagraph = new Paragraph("Payment Done :" + FormatCurrencyWithCommas(data.TotalAmount - data.netDue), genericFont);

            doc.Add(gstinParagraph);
            // No font is passed here, so this line uses iTextSharp's default font rather than
            // genericFont.
            gstinParagraph = new Paragraph("Due Amount :" + FormatCurrencyWithCommas(data.netDue));
            doc.Add(gstinParagraph);
            gstinParagraph = new Paragraph(" ", genericFont);

            doc.Add(gstinParagraph);
            doc.Add(gstinParagraph);
            // The greeting reuses the 18-point address font, centered.
            gstinParagraph = new Paragraph(greetingLine, shopAddressFont);

            gstinParagraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(gstinParagraph);
            PdfContentByte cb = writer.DirectContent;

            // Closing the document completes the PDF content before PrintFiles receives the path.
            // The FileStream itself is disposed only when the using block ends, after PrintFiles
            // returns.
            doc.Close();
            writer.Close();

            PrintFiles(path);
        }
    }
    /// <summary>
    /// Produces the same layout and file location as PrintA4SizeBill. The difference is one accent
    /// color used for the shop name text and as the background of the header and totals rows, where
    /// the text is bold white.
    /// </summary>
    public void PrintA4SizeBillMinimalRed(string billNumber, BillData data, CustomerPersonalDetails customerDetails)
    {
        path = Application.persistentDataPath + "/" + "Bills/";
        // create direcoty if it does not exist
        if (!System.IO.Directory.Exists(path))
        {
            System.IO.Directory.CreateDirectory(path);
        }
        path = path + billNumber + ".pdf";
        using (System.IO.FileStream fs = new System.IO.FileStream(path, FileMode.Create, FileAccess.Write))
        {
            // The page and margins match the plain variant, so both styles paginate the same way.
            Document doc = new Document(LETTER, 20, 20, 20, 0);
            PdfWriter writer = PdfWriter.GetInstance(doc, fs);

            doc.Open();
            doc.NewPage();
            BaseFont.CreateFont("Times-Roman", "Cp1252", false);
            // The shop name is drawn in the accent color. BaseColor's float constructor takes red,
            // green and blue components between 0 and 1.
            Font shopNameFont = FontFactory.GetFont("Helvetica", 28, Font.BOLD, new BaseColor(0.54901963f, 0.16470589f, 0.16470589f));
            Font shopAddressFont = FontFactory.GetFont("Helvetica", 18, Font.NORMAL);
            Font genericFont = FontFactory.GetFont("Helvetica", 12, Font.NORMAL);
            Paragraph titleParagraph = new Paragraph(shopName, shopNameFont);
            titleParagraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(titleParagraph);
            Paragraph addressParagraph = new Paragraph(ShopAddress, shopAddressFont);
            addressParagraph.Alignment = Element.ALIGN_CENTER;

            doc.Add(addressParagraph);
            Paragraph gstinParagraph = new Paragraph("GSTIN : " + GSTIN, genericFont);
            gstinParagraph.Alignment = Element.ALIGN_CENTER;

            doc.Add(gstinParagraph);
            gstinParagraph = new Paragraph(" ", genericFont);

            doc.Add(gstinParagraph);
            doc.Add(gstinParagraph);

            Font normalFont = FontFactory.GetFont("Helvetica", 12, Font.NORMAL);
            // Bold white text is used only on accent-colored cells so it stays readable. The item
            // rows keep normalFont on a white background.
            Font whiteFont = FontFactory.GetFont("Helvetica", 12, Font.BOLD, BaseColor.WHITE);
            PdfPTable firstLine = new PdfPTable(2);
            firstLine.WidthPercentage = 80;
            PdfPCell billDateCell = new PdfPCell(new Phrase("Date :" + data.Date, normalFont));
            billDateCell.Border = 0;
            PdfPCell customerIDCell = new PdfPCell(new Phrase("Customer Name :" + customerDetails.Name, normalFont));
            customerIDCell.Border = 0;
            firstLine.AddCell(billDateCell);

            firstLine.AddCell(customerIDCell);

            PdfPCell billNumberCell = new PdfPCell(new Phrase("Bill Number :" + data.billID, normalFont));
            billNumberCell.Border = 0;

            PdfPCell phoneCell = new PdfPCell(new Phrase("Phone :" + customerDetails.phoneNumber, normalFont));
            phoneCell.Border = 0;
            firstLine.AddCell(billNumberCell);
            firstLine.AddCell(phoneCell);

            // Same placeholder as in the plain variant, keeping the customer GSTIN in the right
            // column.
            PdfPCell DummyCell = new PdfPCell();
            DummyCell.Border = 0;
            firstLine.AddCell(DummyCell);

            PdfPCell customerGstinCell = new PdfPCell(new Phrase("Customer GSTIN :" + customerDetails.Gstin, normalFont));
            customerGstinCell.Border = 0;
            firstLine.AddCell(customerGstinCell);

            doc.Add(firstLine);

            gstinParagraph = new Paragraph(" ", genericFont);

            doc.Add(gstinParagraph);
            doc.Add(gstinParagraph);

            PdfPTable table = new PdfPTable(4);
            float[] relativeWidths = { 2f, 1f, 1f, 1f }; // Adjust these values as needed
            table.SetWidths(relativeWidths);
            table.WidthPercentage = 100;

            // The header cells use the accent background in place of light gray. Any change to the
            // column count must be matched here, in the item loop and in the totals row.
            PdfPCell productPhrase = new PdfPCell(new Phrase("Product/Service", whiteFont));
            productPhrase.MinimumHeight = 23f;
            productPhrase.BackgroundColor = new BaseColor(0.54901963f, 0.16470589f, 0.16470589f);
            PdfPCell pricePhrase = new PdfPCell(new Phrase("Price", whiteFont));
            pricePhrase.BackgroundColor = new BaseColor(0.54901963f, 0.16470589f, 0.16470589f);
            PdfPCell quantityPhrase = new PdfPCell(new Phrase("Qty", whiteFont));
            quantityPhrase.BackgroundColor = new BaseColor(0.54901963f, 0.16470589f, 0.16470589f);
            PdfPCell totalPhrase = new PdfPCell(new Phrase("Total", whiteFont));
            totalPhrase.BackgroundColor = new BaseColor(0.54901963f, 0.16470589f, 0.16470589f);
            table.AddCell(productPhrase);
            table.AddCell(pricePhrase);
            table.AddCell(quantityPhrase);
            table.AddCell(totalPhrase);

            // The item rows are identical to the plain variant: a left border on the name, a right
            // border on the total and none between.
            for (int i = 0; i < data.billItems.Length; i++)
            {
                PdfPCell name = new PdfPCell(new Phrase(data.billItems[i].productName, normalFont));
                name.Border = PdfPCell.LEFT_BORDER;
                name.BackgroundColor = BaseColor.WHITE;
                name.MinimumHeight = 23f;
                PdfPCell price = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].price), normalFont));
                price.Border = 0;
                PdfPCell quantity = new PdfPCell(new Phrase(data.billItems[i].Quantity.ToString(), normalFont));
                quantity.Border = 0;
                PdfPCell total = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].totalPrice), normalFont));
                total.Border = PdfPCell.RIGHT_BORDER;
                table.AddCell(name);
                table.AddCell(price);
                table.AddCell(quantity);
                table.AddCell(total);
            }
            // The totals row uses the same accent background and white bold text as the header, so
            // the table begins and ends with a matching colored band.
            PdfPCell grandTotalLabel = new PdfPCell(new Phrase("Grand Total", whiteFont));
            grandTotalLabel.BackgroundColor = new BaseColor(0.54901963f, 0.16470589f, 0.16470589f);
            grandTotalLabel.MinimumHeight = 23f;
            grandTotalLabel.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.LEFT_BORDER;
            PdfPCell grandTotalLabelTax = new PdfPCell(new Phrase("CGST:" + FormatCurrencyWithCommas(data.CGST) + "  SGST:" + FormatCurrencyWithCommas(data.SGST), whiteFont));
            grandTotalLabelTax.BackgroundColor = new BaseColor(0.54901963f, 0.16470589f, 0.16470589f);
            grandTotalLabelTax.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER;
            PdfPCell grandTotalLabelCess = new PdfPCell(new Phrase("CESS:" + FormatCurrencyWithCommas(data.CESS), whiteFont));
            grandTotalLabelCess.BackgroundColor = new BaseColor(0.54901963f, 0.16470589f, 0.16470589f);
            grandTotalLabelCess.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER;
            PdfPCell grandTotal = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.TotalAmount), whiteFont));
            grandTotal.Border = PdfPCell.TOP_BORDER | PdfPCell.RIGHT_BORDER | PdfPCell.BOTTOM_BORDER;
            grandTotal.BackgroundColor = new BaseColor(0.54901963f, 0.16470589f, 0.16470589f);
            table.AddCell(grandTotalLabel);
            table.AddCell(grandTotalLabelTax);
            table.AddCell(grandTotalLabelCess);
            table.AddCell(grandTotal);
            doc.Add(table);
            gstinParagraph = new Paragraph(" ", genericFont);

            doc.Add(gstinParagraph);
            doc.Add(gstinParagraph);
            // Payment Done is again derived as TotalAmount minus netDue.
            gstinParagraph = new Paragraph("Payment Done :" + FormatCurrencyWithCommas(data.TotalAmount - data.netDue), genericFont);

            doc.Add(gstinParagraph);
            // As in the plain variant, this paragraph falls back to the library's default font.
            gstinParagraph = new Paragraph("Due Amount :" + FormatCurrencyWithCommas(data.netDue));
            doc.Add(gstinParagraph);
            gstinParagraph = new Paragraph(" ", genericFont);

            doc.Add(gstinParagraph);
            doc.Add(gstinParagraph);
            gstinParagraph = new Paragraph(greetingLine, shopAddressFont);

            gstinParagraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(gstinParagraph);
            PdfContentByte cb = writer.DirectContent;

            // The document is closed before printing so PrintFiles gets the completed PDF at
            // `path`.
            doc.Close();
            writer.Close();

            PrintFiles(path);
        }
    }

}
