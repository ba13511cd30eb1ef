/*
 * Builds a payment receipt PDF for one transaction on the VerticalA6 page size and saves it under
 * a Transactions folder in the app's persistent data path, named by transaction ID.
 * PrintTransactionSlip reads business and invoice settings from SettingsPage, bank accounts from
 * BankingPage and currency formatting from ApplicationManager. It stacks tables for the header,
 * the party, the amount and the payment details, then strokes a border around the page. Most text
 * goes through GetFinalPhrase, which picks a Kruti Dev or Helvetica font for each word. The
 * document, writer and stream are closed in that order at the end.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO.Compression;
public partial class PrintingManager : MonoBehaviour
{
    public void PrintTransactionSlip(TransactionDetails data)
    {
        string directoryPath = Application.persistentDataPath + "/Transactions";
        // The FileStream opened below fails if the folder is absent, so the folder has to exist
        // first.
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        InvoiceSettings _invoiceSettings = SettingsPage.instance.invoiceSettings;
        BusinessDetails _businessDetails = SettingsPage.instance.businessDetails;

        // FileMode.Create truncates an existing file, so printing the same transaction again
        // replaces its earlier receipt.
        FileStream fileStream = new FileStream(Application.persistentDataPath + "/Transactions/" + data.TransactionID + ".pdf", FileMode.Create, FileAccess.Write);

        // Each margin is 10 points, and the border drawn at the end is placed from these same
        // margins.
        iTextSharp.text.Document doc = new Document(VerticalA6, 10f, 10f, 10f, 10f);
        iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fileStream);
        doc.Open();
        doc.NewPage();
        Paragraph invoiceGen = new Paragraph(GetFinalPhrase("Payment Receipt", 10, true, BaseColor.BLACK));
        invoiceGen.Alignment = Element.ALIGN_CENTER;
        doc.Add(invoiceGen);
        // A paragraph holding a single space acts as a vertical spacer between the title and the
        // header table.
        invoiceGen = new Paragraph(new Phrase(" "));
        invoiceGen.SetLeading(0, 1.0f);
        doc.Add(invoiceGen);

        // Widths are relative, so PdfPTable scales them to the full width. Without a logo, 0.5267
        // and 0.2633 come out near two thirds and one third.
        List<float> body = new List<float>();
        if (_invoiceSettings.includeLogo && _invoiceSettings.logoImage != string.Empty)
        {
            body.Add(0.21f);
        }
        body.Add(0.5267f);
        body.Add(0.2633f);
        PdfPTable t = new PdfPTable(body.ToArray());
        t.WidthPercentage = 100;
        PdfPCell body_celle_0;
        PdfPTable body_demo_table;

        bool partyGave = false;
        // This must test the same condition as the column setup above. The logo branch adds logo,
        // business and date cells for three columns, and the other branch adds business and date
        // cells for two.
        if (_invoiceSettings.includeLogo && _invoiceSettings.logoImage != string.Empty)
        {
            // The logo setting holds base64 text, which is decoded to image bytes here.
            iTextSharp.text.Image logoImg = iTextSharp.text.Image.GetInstance(Convert.FromBase64String(_invoiceSettings.logoImage));
            logoImg.Alignment = Element.ALIGN_CENTER;
            logoImg.ScaleToFit(50f, 50f);

            body_celle_0 = new PdfPCell();
            body_celle_0.VerticalAlignment = Element.ALIGN_CENTER;
            body_celle_0.AddElement(logoImg);
            // The logo cell has no right border and the name cell has no left border, so the two
            // cells read as one box.
            body_celle_0.Border = iTextSharp.text.Rectangle.TOP_BORDER | iTextSharp.text.Rectangle.LEFT_BORDER | iTextSharp.text.Rectangle.BOTTOM_BORDER;
            t.AddCell(body_celle_0);
            body_celle_0 = new PdfPCell();
            invoiceGen = new Paragraph(GetFinalPhrase(_businessDetails.BusinessName, 12, true, BaseColor.BLACK));
            body_celle_0.AddElement(invoiceGen);
            // Address parts are joined with commas as they are, so an empty part leaves two commas
            // side by side.
            invoiceGen = new Paragraph(GetFinalPhrase(_businessDetails.BillingAddress + "," + _businessDetails.City + "," + _invoiceSettings.placeOfSupply, 7, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            // Only an exactly empty GSTIN skips this line.
            if (_businessDetails.GSTIN != string.Empty)
            {
                invoiceGen = new Paragraph(GetFinalPhrase("GSTIN : " + _businessDetails.GSTIN, 7, false, BaseColor.BLACK));
                invoiceGen.SetLeading(0, 1.2f);
                body_celle_0.AddElement(invoiceGen);
            }
            body_celle_0.Border = iTextSharp.text.Rectangle.RIGHT_BORDER | iTextSharp.text.Rectangle.TOP_BORDER | iTextSharp.text.Rectangle.BOTTOM_BORDER;
            t.AddCell(body_celle_0);
        }
        else
        {
            body_celle_0 = new PdfPCell();
            invoiceGen = new Paragraph(GetFinalPhrase(_businessDetails.BusinessName, 12, true, BaseColor.BLACK));
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase(_businessDetails.BillingAddress + "," + _businessDetails.City + "," + _invoiceSettings.placeOfSupply, 7, false, BaseColor.BLACK));
            body_celle_0.AddElement(invoiceGen);
            invoiceGen.SetLeading(0, 1.0f);
            if (_businessDetails.GSTIN != string.Empty)
            {
                invoiceGen = new Paragraph(GetFinalPhrase("GSTIN : " + _businessDetails.GSTIN, 7, false, BaseColor.BLACK));
                invoiceGen.SetLeading(0, 1.2f);
                body_celle_0.AddElement(invoiceGen);
            }
            t.AddCell(body_celle_0);
        }
        body_celle_0 = new PdfPCell();
        body_celle_0.VerticalAlignment = Element.ALIGN_CENTER;
        body_celle_0.PaddingTop = 5f;
        invoiceGen = new Paragraph(GetFinalPhrase("Date : " + data.Date, 7, false, BaseColor.BLACK));
        invoiceGen.SetLeading(0, 1.0f);
        body_celle_0.AddElement(invoiceGen);
        // The literal "Transaction" is removed from the displayed ID, so "Transaction42" prints as
        // "42". The file name still uses the full ID.
        invoiceGen = new Paragraph(GetFinalPhrase("ID : " + data.TransactionID.Replace("Transaction", ""), 7, false, BaseColor.BLACK));
        invoiceGen.SetLeading(0, 1.0f);
        body_celle_0.AddElement(invoiceGen);
        t.AddCell(body_celle_0);
        doc.Add(t);

        body_demo_table = new PdfPTable(1);
        body_demo_table.WidthPercentage = 100;
        body_celle_0 = new PdfPCell();
        invoiceGen = new Paragraph(GetFinalPhrase("Party", 10, true, BaseColor.BLACK));
        body_celle_0.AddElement(invoiceGen);
        invoiceGen = new Paragraph(GetFinalPhrase(data.partyName, 10, false, BaseColor.BLACK));
        body_celle_0.AddElement(invoiceGen);
        invoiceGen = new Paragraph(GetFinalPhrase("Phone : " + data.partyPhone, 7, false, BaseColor.BLACK));
        invoiceGen.SetLeading(0, 1.0f);
        body_celle_0.AddElement(invoiceGen);
        body_celle_0.PaddingBottom = 6f;
        body_demo_table.AddCell(body_celle_0);
        doc.Add(body_demo_table);

        partyGave = false;
        body_demo_table = new PdfPTable(1);
        body_demo_table.WidthPercentage = 100;
        body_celle_0 = new PdfPCell();
        string mode = " ";
        // The sign picks the label. For example, 500 prints as 500 Cr and marks partyGave, while
        // -250 prints as 250 Dr. Zero also falls to Dr.
        double Amount = data.amount;
        if (data.amount > 0)
        {
            mode = "Cr";
            partyGave = true;
        }
        else
        {
            mode = "Dr";
            Amount = data.amount * -1;
        }
        invoiceGen = new Paragraph(GetFinalPhrase("Amount : " + ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(Amount) + " " + mode, 12, true, BaseColor.BLACK));
        body_celle_0.AddElement(invoiceGen);
        invoiceGen = new Paragraph(GetFinalPhrase("In Words", 10, true, BaseColor.BLACK));
        body_celle_0.AddElement(invoiceGen);
        // The words are built from the magnitude, so the Cr or Dr label is the only place the sign
        // shows.
        invoiceGen = new Paragraph(GetFinalPhrase(ConvertAmountToWords(Amount), 8, false, BaseColor.BLACK));
        invoiceGen.SetLeading(0, 1.0f);
        body_celle_0.AddElement(invoiceGen);
        body_celle_0.PaddingBottom = 8f;
        body_demo_table.AddCell(body_celle_0);
        doc.Add(body_demo_table);

        body_demo_table = new PdfPTable(1);
        body_demo_table.WidthPercentage = 100;
        body_celle_0 = new PdfPCell();
        // "Cash" in bankAccountId marks a cash payment. That branch gets one bordered cell and no
        // signature row.
        if (data.bankAccountId == "Cash")
        {
            invoiceGen = new Paragraph(GetFinalPhrase("Payment Info", 10, true, BaseColor.BLACK));
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("Source : " + "Cash", 10, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("Remarks : " + data.remarks, 10, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            body_demo_table.AddCell(body_celle_0);
        }
        else
        {
            // data.source is used as an index into this array, so it must be between 0 and 3.
            string[] sources = { "UPI", "RTGS/NEFT/IMPS", "Card", "Cheque" };
            // If no account ID matches, index stays 0 and the first account's details are printed.
            // An empty accounts list makes the lookups below throw.
            int index = 0;
            for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
            {
                if (BankingPage.instance.accounts[i].AccountDetails.accountID == data.bankAccountId)
                {
                    index = i;
                    break;
                }
            }
            // A positive amount means money went into the account, so the heading reads "to".
            // Otherwise it reads "from".
            string from = partyGave ? "to" : "from";
            invoiceGen = new Paragraph(GetFinalPhrase("Bank account " + from, 10, true, BaseColor.BLACK));
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("Bank account : " + BankingPage.instance.accounts[index].AccountDetails.AccountName, 10, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("Account number : " + BankingPage.instance.accounts[index].AccountDetails.AccountNumber, 10, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("IFSC code : " + BankingPage.instance.accounts[index].AccountDetails.IFSCCode, 10, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("Acocunt holder : " + BankingPage.instance.accounts[index].AccountDetails.AccountHolderName, 10, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("Payment Info", 10, true, BaseColor.BLACK));
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("Source : " + sources[data.source], 10, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            invoiceGen = new Paragraph(GetFinalPhrase("Remarks : " + data.remarks, 10, false, BaseColor.BLACK));
            invoiceGen.SetLeading(0, 1.0f);
            body_celle_0.AddElement(invoiceGen);
            // In the bank branch both cells are borderless, which leaves the page border as the
            // only frame.
            body_celle_0.Border = iTextSharp.text.Rectangle.NO_BORDER;
            body_demo_table.AddCell(body_celle_0);

            // The signature cell forms a second row. Its fixed 100-point height and bottom
            // alignment pin the signature low, and the 200-point left padding moves it to the
            // right.
            body_celle_0 = new PdfPCell();
            body_celle_0.Border = iTextSharp.text.Rectangle.NO_BORDER;
            body_celle_0.VerticalAlignment = Element.ALIGN_BOTTOM;
            body_celle_0.FixedHeight = 100f;
            body_celle_0.PaddingLeft = 200;
            body_celle_0.PaddingBottom = 8f;
            if (_invoiceSettings.includeSignature && _invoiceSettings.signatureImage != string.Empty)
            {
                iTextSharp.text.Image signature = iTextSharp.text.Image.GetInstance(Convert.FromBase64String(_invoiceSettings.signatureImage));
                signature.ScaleToFit(50, 100);
                signature.Alignment = Element.ALIGN_BOTTOM;
                body_celle_0.AddElement(signature);
                invoiceGen = new Paragraph(GetFinalPhrase("Authorized Signatory", 8, false, BaseColor.BLACK));
                invoiceGen.SetLeading(0, 1.0f);
                invoiceGen.Alignment = Element.ALIGN_BOTTOM;
                body_celle_0.AddElement(invoiceGen);
            }
            else
            {
                invoiceGen = new Paragraph(GetFinalPhrase("Authorized Signatory", 8, false, BaseColor.BLACK));
                invoiceGen.SetLeading(0, 1.0f);
                invoiceGen.Alignment = Element.ALIGN_BOTTOM;
                body_celle_0.AddElement(invoiceGen);
                body_celle_0.PaddingBottom = 8f;
            }
            body_demo_table.AddCell(body_celle_0);
        }
        doc.Add(body_demo_table);

        // DirectContent draws on the page itself, outside the flow of tables, so the border does
        // not move any content.
        var contentByte = writer.DirectContent;
        contentByte.SetLineWidth(1);
        contentByte.SetColorStroke(BaseColor.BLACK);
        float x = doc.LeftMargin; // Left X coordinate of the border
        float width = doc.PageSize.Width - doc.RightMargin; // Right X coordinate of the border
        float height = doc.PageSize.Height - doc.TopMargin; // Top Y coordinate of the border
        float bottomY = doc.BottomMargin;
        // Rectangle takes a corner plus a width and height. With 10-point margins the box is inset
        // 10 points from every page edge. The border is stroked only on the page that is current
        // at this point.
        contentByte.Rectangle(x, bottomY, width - x, height - bottomY);
        contentByte.Stroke();

        // Closing the document writes out the PDF before the writer and the file stream are
        // closed.
        doc.Close();
        writer.Close();
        fileStream.Close();
    }

    /// <summary>
    /// Returns an empty Phrase for null or empty text, so callers can pass optional fields without
    /// checking them.
    /// </summary>
    public Phrase GetFinalPhrase(string content, float fontSize, bool bold, BaseColor fontColor)
    {
        if(content == null || content.Length == 0)
        {
            return new Phrase();
        }

        // Kruti Dev text is drawn 1.2 times larger and the size is truncated to an int. For
        // example, 10 becomes 12, and 7 becomes 8 (8.4 truncated).
        int krutiDevFontSize = (int)(fontSize * 1.2f);
        // The font is loaded from a file in StreamingAssets with Identity-H encoding, and the true
        // flag embeds it in the PDF. Style 1 selects bold.
        iTextSharp.text.Font krutiDevFont = FontFactory.GetFont(Application.streamingAssetsPath + "/" + krutiDevFontName, "Identity-H", true, krutiDevFontSize, bold ? 1 : 0, fontColor);
        iTextSharp.text.Font helveticaFont = FontFactory.GetFont("Helvetica", fontSize, bold ? 1 : 0, fontColor);
        Phrase finalPhrase = new Phrase();
        // The capturing group keeps whitespace runs as their own items, so spacing survives. For
        // example, "Ram  Das" splits into "Ram", "  " and "Das".
        string[] words = System.Text.RegularExpressions.Regex.Split(content, @"(\s+)");
        foreach (string word in words)
        {
            // Regex.Split yields empty strings when the text starts or ends with whitespace. Those
            // are skipped so that no empty chunks are added.
            if (!string.IsNullOrEmpty(word))
            {
                string _word = word;
                // Each non-English word is converted to Kruti Dev encoding before it is added.
                if (ApplicationManager.instance.DetectLanguage(_word) != "English")
                {
                    _word = UnicodeToKrutidev.UnicodeToKrutiDev(_word);
                }
                // The font is chosen from the original word, which is the same input the
                // conversion check uses, so a converted word always gets the Kruti Dev font.
                iTextSharp.text.Font currentFontName = ApplicationManager.instance.DetectLanguage(word) != "English" ? krutiDevFont : helveticaFont;
                finalPhrase.Add(new Chunk(_word, currentFontName));
            }
        }
        return finalPhrase;
    }
}
