/*
 * Builds two landscape A4 PDF reports with iTextSharp, an account statement and a loan report,
 * writes each to the given path and then opens the finished file through the system. Both report
 * methods follow the same sequence: create the file stream, attach a PdfWriter, open the document,
 * add heading paragraphs, build a PdfPTable cell by cell, add it, close the document and writer,
 * and finally call PrintFiles. Text that ApplicationManager.instance.DetectLanguage does not
 * report as English is drawn with the KrutiDev font file named by krutiDevFontName after
 * conversion by UnicodeToKrutidev; other text uses Helvetica. The class also carries its own comma
 * formatter, an Indian-style amount-to-words converter and a formatter for eight-character date
 * strings.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Linq;
using static iTextSharp.text.pdf.AcroFields;
using Font = iTextSharp.text.Font;

public partial class PrintingManager : MonoBehaviour
{
    public partial class PdfBackgroundImageHelper : PdfPageEventHelper
    {
        iTextSharp.text.Image backgroundImage;

    }


    #region PDF_CREATION


    /// <summary>
    /// Page sizes are in PDF points (1/72 inch). HorizontalA4Size swaps the A4 width and height to
    /// give a landscape page and is the size both reports use; LETTER holds the same 595 by 842
    /// size as VerticalA4.
    /// </summary>
    public static Rectangle LETTER = new RectangleReadOnly(595, 842);
    public static Rectangle HorizontalA4Size = new RectangleReadOnly(842, 595);
    public static Rectangle VerticalA4 = new RectangleReadOnly(595, 842);
    public static Rectangle VerticalA6 = new RectangleReadOnly(298, 420);
    public static Rectangle VerticalA5 = new RectangleReadOnly(420, 595);
    /// <summary>
    /// Writes a one-page-wide statement: a title, account details, the period and the opening
    /// balance, then a six-column table with one row per entry of data.transactionDetails.
    /// data.reference is indexed in step with transactionDetails, so it needs at least as many
    /// entries. The PDF is opened for the user once it is written.
    /// </summary>
    public void PrintAccountStatement(AccountStatementData data, string path)
    {


        // FileMode.Create replaces any existing file at path, so a re-print overwrites the earlier
        // PDF.
        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            // Create a new document
            Document document = new Document(PrintingManager.HorizontalA4Size, 20, 20, 20, 0);


            // Create a PdfWriter and associate it with the document and file stream
            PdfWriter writer = PdfWriter.GetInstance(document, fs);

            // Open the document for writing
            document.Open();



            // Start the content stream
            document.NewPage();
            Font titleFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16, Font.NORMAL);
            Font headingFont = FontFactory.GetFont(FontFactory.HELVETICA, 12);
            Font textFont = FontFactory.GetFont(FontFactory.HELVETICA, 10);
            Font tableFont = FontFactory.GetFont(FontFactory.HELVETICA, 10);
            // The KrutiDev font is loaded from StreamingAssets with Identity-H encoding and
            // embedded (the true argument), so the converted glyphs render without the font being
            // installed where the PDF is viewed.
            Font textFontK = FontFactory.GetFont((Application.streamingAssetsPath + "/" + krutiDevFontName), BaseFont.IDENTITY_H, true, 10);
            Font tableFontK = FontFactory.GetFont((Application.streamingAssetsPath + "/" + krutiDevFontName), BaseFont.IDENTITY_H, true, 8);
            Paragraph paragraph = new Paragraph(new Phrase("Account Statement", titleFont));
            document.Add(paragraph);

            paragraph = new Paragraph(new Phrase("Bank account : ", tableFont));
            // Names not detected as English go through the KrutiDev conversion and font; otherwise
            // Helvetica is used.
            if (ApplicationManager.instance.DetectLanguage(data.accountName) != "English")
            {
                paragraph.Add(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(data.accountName), textFontK));
            }
            else
            {
                paragraph.Add(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(data.accountName), textFont));
            }
            document.Add(paragraph);

            // The "Cash" and "All" pseudo-accounts have no account number or holder, so those two
            // lines are left out for them.
            if (data.accountName != "Cash" && data.accountName != "All")
            {
                paragraph = new Paragraph(new Phrase("Account number : ", tableFont));
                paragraph.Add(new Phrase(data.accountNumber, textFont));
                document.Add(paragraph);

                paragraph = new Paragraph(new Phrase("Account holder : ", tableFont));
                if (ApplicationManager.instance.DetectLanguage(data.accountHolderName) != "English")
                {
                    paragraph.Add(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(data.accountHolderName), textFontK));
                }
                else
                {
                    paragraph.Add(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(data.accountHolderName), textFont));
                }
                document.Add(paragraph);
            }

            paragraph = new Paragraph(new Phrase("Period : ", tableFont));
            paragraph.Add(new Phrase(data.dateFrom + " to " + data.dateTo, textFont));
            document.Add(paragraph);

            paragraph = new Paragraph(new Phrase("Opening balance : ", tableFont));
            // The sign is moved into a suffix: the absolute value is formatted and "Dr" is
            // appended for a negative balance, "Cr" otherwise. For example -1500 prints as the
            // formatted 1500 followed by Dr, and zero gets Cr.
            paragraph.Add(new Phrase(ApplicationManager.instance.FormatCurrencyWithCommas(Math.Abs(data.openingBalance)) + (data.openingBalance < 0 ? "Dr" : "Cr"), textFont));
            document.Add(paragraph);

            // Adding the one-space paragraph twice leaves two blank lines between the header block
            // and the table.
            paragraph = new Paragraph(" ", textFont);
            document.Add(paragraph);
            document.Add(paragraph);

            // These are relative widths summing to about 1, so each is roughly the column's share
            // of the table; WidthPercentage 100 stretches the table across the space between the
            // margins.
            float[] tableCellWidths = { 0.0876285f, 0.1947429f, 0.1782032f, 0.1600881f, 0.1569377f, 0.2217251f };
            PdfPTable table = new PdfPTable(tableCellWidths);
            table.WidthPercentage = 100;
            PdfPCell cell;

            // Header cells have no border and a 70% grey background; data cells below keep their
            // borders, drawn in the same grey.
            cell = new PdfPCell(new Phrase("Date", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Narration", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Reference", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Deposit", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Withdrawal", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Closing balance", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            // Each transaction adds exactly six cells, matching the six columns, so rows stay
            // aligned; an empty transactionDetails array yields a table holding only the header
            // row.
            for (int i = 0; i < data.transactionDetails.Length; i++)
            {
                cell = new PdfPCell(new Phrase(data.transactionDetails[i].Date, textFont));
                cell.BackgroundColor = BaseColor.WHITE;
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;
                cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);
                table.AddCell(cell);

                if (ApplicationManager.instance.DetectLanguage(data.transactionDetails[i].partyName) != "English")
                {
                    cell = new PdfPCell(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(data.transactionDetails[i].partyName), textFontK));
                }
                else
                {
                    cell = new PdfPCell(new Phrase(data.transactionDetails[i].partyName, textFont));
                }
                cell.BackgroundColor = BaseColor.WHITE;
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;
                cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);
                table.AddCell(cell);

                cell = new PdfPCell(new Phrase(data.reference[i], textFont));
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;
                cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);
                table.AddCell(cell);

                // The amount's sign picks the column: a positive amount fills Deposit, a negative
                // one fills Withdrawal, and the other column gets a one-space cell. An amount of
                // zero leaves both blank; for example -250 fills only Withdrawal.
                if (data.transactionDetails[i].amount > 0)
                {
                    cell = new PdfPCell(new Phrase(ApplicationManager.instance.FormatCurrencyWithCommas(data.transactionDetails[i].amount), textFont));
                }
                else
                {
                    cell = new PdfPCell(new Phrase(" ", textFont));
                }
                cell.BackgroundColor = BaseColor.WHITE;
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;
                cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);
                table.AddCell(cell);

                if (data.transactionDetails[i].amount < 0)
                {
                    cell = new PdfPCell(new Phrase(ApplicationManager.instance.FormatCurrencyWithCommas(data.transactionDetails[i].amount), textFont));
                }
                else
                {
                    cell = new PdfPCell(new Phrase(" ", textFont));
                }
                cell.BackgroundColor = BaseColor.WHITE;
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;
                cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);
                table.AddCell(cell);

                // The closing balance is printed as stored on each transaction; it is not
                // recomputed from the opening balance here.
                cell = new PdfPCell(new Phrase(ApplicationManager.instance.FormatCurrencyWithCommas(data.transactionDetails[i].closingBalance), textFont));
                cell.BackgroundColor = BaseColor.WHITE;
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;
                cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);
                table.AddCell(cell);
            }

            document.Add(table);

            PdfContentByte cb = writer.DirectContent;

            // Close the document
            document.Close();

            // The document is closed before PrintFiles is called, so the file handed to the system
            // already holds the complete PDF.
            writer.Close();
            PrintFiles(path);
        }
    }

    /// <summary>
    /// Rounds to at most two decimals with the "0.##" pattern, which also drops trailing zeros,
    /// then splits on '.' and re-formats the whole part with "N0" group separators from the current
    /// culture. For example 1234567.5 becomes "1234567.5", then "1,234,567" plus ".5", giving
    /// "1,234,567.5"; 42.0 gives just "42".
    /// </summary>
    public string FormatCurrencyWithCommas(double amount)
    {
        string[] parts = amount.ToString("0.##").Split('.');
        string integralPart = long.Parse(parts[0]).ToString("N0"); // Format the integral part with commas
        if (parts.Length > 1)
        {
            return integralPart + "." + parts[1]; // Append the decimal part if there is one
        }
        else
        {
            return integralPart; // Only integral part
        }
    }

    // Function to convert an amount to words

    private static readonly string[] UnitsMap = { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
    /// <summary>
    /// Indices 0 and 1 are empty because numbers below 20 are spelled from UnitsMap and never reach
    /// TensMap.
    /// </summary>
    private static readonly string[] TensMap = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

    /// <summary>
    /// Spells a number with Indian grouping by recursion: below 20 from UnitsMap, tens from
    /// TensMap, hundreds with "and" before the remainder, then Thousand up to 99,999, Lakh up to
    /// 9,999,999 and Crore above that. For example 12345678 gives "One Crore" plus 2345678, which
    /// gives "Twenty Three Lakh" plus "Forty Five Thousand Six Hundred and Thirty Four" for
    /// 45678... precisely "Forty Five Thousand Six Hundred and Seventy Eight".
    /// </summary>
    private static string ConvertIntToWords(int number)
    {
        if (number == 0) return "Zero";
        if (number < 20) return UnitsMap[number];
        if (number < 100) return TensMap[number / 10] + ((number % 10 > 0) ? " " + UnitsMap[number % 10] : "");
        if (number < 1000) return UnitsMap[number / 100] + " Hundred" + ((number % 100 > 0) ? " and " + ConvertIntToWords(number % 100) : "");
        if (number < 100000) return ConvertIntToWords(number / 1000) + " Thousand" + ((number % 1000 > 0) ? " " + ConvertIntToWords(number % 1000) : "");
        if (number < 10000000) return ConvertIntToWords(number / 100000) + " Lakh" + ((number % 100000 > 0) ? " " + ConvertIntToWords(number % 100000) : "");
        return ConvertIntToWords(number / 10000000) + " Crore" + ((number % 10000000 > 0) ? " " + ConvertIntToWords(number % 10000000) : "");
    }

    /// <summary>
    /// Splits the amount into whole rupees by flooring and paise by rounding the fractional part
    /// times 100. Math.Round uses round-half-to-even by default. For example 1234.5 gives 1234 and
    /// 50, producing "One Thousand Two Hundred and Thirty Four Rupees and Fifty Paise".
    /// </summary>
    public static string ConvertAmountToWords(double amount)
    {
        int rupees = (int)Math.Floor(amount);
        int paise = (int)Math.Round((amount - rupees) * 100);

        System.Text.StringBuilder words = new System.Text.StringBuilder();
        words.Append(ConvertIntToWords(rupees));
        words.Append(" Rupees");

        // With zero paise the paise clause is left off, so 500 reads "Five Hundred Rupees".
        if (paise > 0)
        {
            words.Append(" and ");
            words.Append(ConvertIntToWords(paise));
            words.Append(" Paise");
        }

        return words.ToString();
    }



    /// <summary>
    /// Writes a nine-column loan table: a header row, a second header row whose last cell carries
    /// the repayment sub-headings, then one row per loan with its repayments nested in the last
    /// column. It follows the same open, fill, close and PrintFiles sequence as
    /// PrintAccountStatement.
    /// </summary>
    public void PrintLoanReport(LoanReportData data, string path)
    {


        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            // Create a new document
            Document document = new Document(PrintingManager.HorizontalA4Size, 20, 20, 20, 0);


            // Create a PdfWriter and associate it with the document and file stream
            PdfWriter writer = PdfWriter.GetInstance(document, fs);

            // Open the document for writing
            document.Open();



            // Start the content stream
            document.NewPage();
            Font titleFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16, Font.NORMAL);
            Font headingFont = FontFactory.GetFont(FontFactory.HELVETICA, 12);
            // These table fonts are smaller than the statement's because nine columns share the
            // page width.
            Font textFont = FontFactory.GetFont(FontFactory.HELVETICA, 8);
            Font tableFont = FontFactory.GetFont(FontFactory.HELVETICA, 6);
            Font textFontK = FontFactory.GetFont((Application.streamingAssetsPath + "/" + krutiDevFontName), BaseFont.IDENTITY_H, true, 10);
            Font tableFontK = FontFactory.GetFont((Application.streamingAssetsPath + "/" + krutiDevFontName), BaseFont.IDENTITY_H, true, 8);
            Paragraph paragraph = new Paragraph(new Phrase("Loan Report", titleFont));
            document.Add(paragraph);

            paragraph = new Paragraph(new Phrase(" ", titleFont));
            document.Add(paragraph);


            // Relative widths summing to 16.9; the repayment column's 5 gives it about 30% of the
            // table width, room for its nested four-column table.
            float[] tableCellWidths = { 0.5f, 1, 2, 2, 1.2f, 2, 1.2f, 2, 5f };
            PdfPTable table = new PdfPTable(tableCellWidths);
            table.WidthPercentage = 100;
            PdfPCell cell;


            cell = new PdfPCell(new Phrase("SrNo", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Date", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Address", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Customer Name", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Phone", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Middle Man", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Phone_M", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Loan Amount", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            cell = new PdfPCell(new Phrase("Repayment History", textFont));
            cell.Border = 0;
            cell.BackgroundColor = new BaseColor(0.7f, 0.7f, 0.7f);
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            table.AddCell(cell);

            // The same blank cell is added eight times to fill columns one to eight of the second
            // header row, so the sub-heading cell added next falls in the ninth column under
            // "Repayment History".
            cell = new PdfPCell(new Phrase(" ", textFont));
            cell.BackgroundColor = BaseColor.WHITE;
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);

            table.AddCell(cell);
            table.AddCell(cell);
            table.AddCell(cell);
            table.AddCell(cell);
            table.AddCell(cell);
            table.AddCell(cell);
            table.AddCell(cell);
            table.AddCell(cell);

            // Four sub-headings matching the four cells each repayment contributes below: amount
            // received, receiver, amount still due, and date.
            PdfPTable texttable = new PdfPTable(4);
            texttable.WidthPercentage = 100;
            cell = new PdfPCell(new Phrase("Received", textFont));
            cell.BackgroundColor = BaseColor.WHITE;
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);

            texttable.AddCell(cell);
            cell = new PdfPCell(new Phrase("Receiver", textFont));
            cell.BackgroundColor = BaseColor.WHITE;
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);

            texttable.AddCell(cell); cell = new PdfPCell(new Phrase("Due", textFont));
            cell.BackgroundColor = BaseColor.WHITE;
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);

            texttable.AddCell(cell);
            cell = new PdfPCell(new Phrase("Date", textFont));
            cell.BackgroundColor = BaseColor.WHITE;
            cell.MinimumHeight = 18;
            cell.PaddingLeft = 5f;
            cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);

            texttable.AddCell(cell);

            // Calling AddElement puts an iTextSharp cell into composite mode, where the phrase
            // given to the constructor is dropped and only the nested table is shown; Padding 0
            // lets that table fill the cell edge to edge.
            cell = new PdfPCell(new Phrase(" ", textFont));
            cell.AddElement(texttable);
            cell.BackgroundColor = BaseColor.WHITE;
            cell.MinimumHeight = 18;
            cell.Padding = 0;
            cell.BorderColor = new BaseColor(0.7f, 0.7f, 0.7f);

            table.AddCell(cell);

            // Each loan adds eight plain cells plus one cell holding its repayment table, nine in
            // all, keeping the outer table aligned.
            for (int i = 0; i < data.loanData.Count; i++)
            {
                cell = new PdfPCell(new Phrase((i + 1).ToString(), textFont));
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f, 1);
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;

                table.AddCell(cell);
                // The date is joined from its parts without zero padding, so day 5 and month 3
                // print as "5/3/" followed by the year.
                cell = new PdfPCell(new Phrase(data.loanData[i].loanDay.ToString() + "/" + data.loanData[i].loanMonth.ToString() + "/" + data.loanData[i].loanYear.ToString(), textFont));
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f, 1);
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;

                table.AddCell(cell);
                // The language test runs separately for address, customer name and middle man, so
                // each field can use a different font in the same row.
                if (ApplicationManager.instance.DetectLanguage(data.loanData[i].partyAddress) == "English")
                {
                    cell = new PdfPCell(new Phrase(data.loanData[i].partyAddress, textFont));
                }
                else
                {
                    cell = new PdfPCell(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(data.loanData[i].partyAddress), textFontK));
                }
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f, 1);
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;

                table.AddCell(cell);
                if (ApplicationManager.instance.DetectLanguage(data.loanData[i].partyName) == "English")
                {
                    cell = new PdfPCell(new Phrase(data.loanData[i].partyName, textFont));
                }
                else
                {
                    cell = new PdfPCell(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(data.loanData[i].partyName), textFontK));
                }
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f, 1);
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;

                table.AddCell(cell);
                cell = new PdfPCell(new Phrase(data.loanData[i].partyPhone, textFont));
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f, 1);
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;

                table.AddCell(cell);
                if (ApplicationManager.instance.DetectLanguage(data.loanData[i].guarantorName) == "English")
                {
                    cell = new PdfPCell(new Phrase(data.loanData[i].guarantorName, textFont));
                }
                else
                {
                    cell = new PdfPCell(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(data.loanData[i].guarantorName), textFontK));
                }
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f, 1);
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;

                table.AddCell(cell);
                cell = new PdfPCell(new Phrase(data.loanData[i].guarantorPhone, textFont));
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f, 1);
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;

                table.AddCell(cell);
                cell = new PdfPCell(new Phrase(ApplicationManager.instance.FormatCurrencyWithCommas(data.loanData[i].loanAmount), textFont));
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f, 1);
                cell.MinimumHeight = 18;
                cell.PaddingLeft = 5f;

                table.AddCell(cell);
                
                cell = new PdfPCell(new Phrase(" ", textFont));
                cell.BorderColor = new iTextSharp.text.BaseColor(0.7f, 0.7f, 0.7f,1);
                cell.MinimumHeight = 18;
                cell.Padding = 0;
                // interim is the running amount due; it starts at the full loan amount and falls
                // as repayments are processed.
                double interim = data.loanData[i].loanAmount;

                PdfPTable texttableRepayment = new PdfPTable(4);
                texttableRepayment.WidthPercentage = 100;
                int numberOfRepayments = data.loanData[i].repayments.Count;
                int count = 0;
                // Repayments are listed in the enumeration order of the repayments collection, and
                // interim depends on that order. A loan with no repayments gets an empty nested
                // table.
                foreach (KeyValuePair<string, RepaymentData> pair in data.loanData[i].repayments)
                {
                    float cellHeight = 18;
                    count++;
                    // Only principalPaid reduces the due amount, while the Received cell shows
                    // repaymentAmount. The subtraction comes before the due cell is written, so
                    // the cell shows the balance after this repayment: a 10000 loan with principal
                    // payments of 2000 and then 3000 shows 8000 and then 5000.
                    interim -= pair.Value.principalPaid;

                    PdfPCell repaymentCell = new PdfPCell(new Phrase(ApplicationManager.instance.FormatCurrencyWithCommas(pair.Value.repaymentAmount), textFont));
                    repaymentCell.BackgroundColor = BaseColor.WHITE;
                    repaymentCell.MinimumHeight = cellHeight;
                    repaymentCell.PaddingLeft = 5f;
                    // Repayment cells are borderless so the nested rows sit inside the outer
                    // cell's single grey border.
                    repaymentCell.Border = 0;
                    texttableRepayment.AddCell(repaymentCell);

                    // A null, empty or whitespace receiver name gets a one-space cell and is never
                    // passed to DetectLanguage or the KrutiDev conversion.
                    if (!string.IsNullOrWhiteSpace(pair.Value.reveiverName))
                    {
                        if (ApplicationManager.instance.DetectLanguage(pair.Value.reveiverName) == "English")
                        {
                            repaymentCell = new PdfPCell(new Phrase(pair.Value.reveiverName, textFont));
                        }
                        else
                        {
                            repaymentCell = new PdfPCell(new Phrase(UnicodeToKrutidev.UnicodeToKrutiDev(pair.Value.reveiverName), textFontK));
                        }
                    }
                    else
                    {
                        repaymentCell = new PdfPCell(new Phrase(" ", textFont));
                    }
                    repaymentCell.BackgroundColor = BaseColor.WHITE;
                    repaymentCell.MinimumHeight = cellHeight;
                    repaymentCell.PaddingLeft = 5f;
                    repaymentCell.Border = 0;
                    texttableRepayment.AddCell(repaymentCell);

                    repaymentCell = new PdfPCell(new Phrase(ApplicationManager.instance.FormatCurrencyWithCommas(interim), textFont));
                    repaymentCell.BackgroundColor = BaseColor.WHITE;
                    repaymentCell.MinimumHeight = cellHeight;
                    repaymentCell.PaddingLeft = 5f;
                    repaymentCell.Border = 0;
                    texttableRepayment.AddCell(repaymentCell);

                    repaymentCell = new PdfPCell(new Phrase(pair.Value.day.ToString() + "/" + pair.Value.month.ToString() + "/" + pair.Value.year.ToString(), textFont));
                    repaymentCell.BackgroundColor = BaseColor.WHITE;
                    repaymentCell.MinimumHeight = cellHeight;
                    repaymentCell.PaddingLeft = 5f;
                    repaymentCell.Border = 0;
                    texttableRepayment.AddCell(repaymentCell);
                }

                cell.AddElement(texttableRepayment);
                table.AddCell(cell);


            }

            document.Add(table);

            PdfContentByte cb = writer.DirectContent;

            // Close the document
            document.Close();

            writer.Close();
            PrintFiles(path);

        }
    }
    #endregion
    /// <summary>
    /// Opens the written PDF by passing its path to Application.OpenURL, which leaves it to the
    /// system's default handler; if no file exists at path, nothing happens.
    /// </summary>
    void PrintFiles(string path)
    {
        if (File.Exists(path))
        {
            Application.OpenURL(path);
        }
    }
    /// <summary>
    /// Inserts slashes into an eight-character string in a 2/2/4 layout by copying it into an
    /// eight-char buffer and joining the pieces, so "11223344" becomes "11/22/3344". Null or empty
    /// input returns an empty string.
    /// </summary>
    public string formatExpiryDate(string inputDate)
    {
        if (inputDate != null && inputDate != string.Empty)
        {
            char[] _formattedDate = new char[8];
            for (int i = 0; i < inputDate.Length; i++)
            {
                _formattedDate[i] = inputDate[i];
            }
            return _formattedDate[0] + "" + _formattedDate[1] + "/" + _formattedDate[2] + "" + _formattedDate[3] + "/" + _formattedDate[4] + "" + _formattedDate[5] + "" + _formattedDate[6] + "" + _formattedDate[7];
        }
        else
        {
            return "";
        }
    }
    /// <summary>
    /// The report methods append this name to Application.streamingAssetsPath to load the KrutiDev
    /// font, so the file must exist under StreamingAssets with this name.
    /// </summary>
    public string krutiDevFontName = "/KRDEV010.TTF";
}
