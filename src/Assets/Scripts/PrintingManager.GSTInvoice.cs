/*
 * Renders a GST tax invoice for one bill as a PDF under the persistent data folder and hands the
 * file to PrintFiles. GenerateGSTInvoice lays the page out from top to bottom: a title, then a
 * two-column block with shop and customer details beside the invoice number, date and transport
 * details. A ten-column item table with a totals row follows, then amount-in-words and licence
 * rows, invoice terms and a signature row. Shop data comes from members of the partial class:
 * shopName, ShopAddress, GSTIN, License, InvoiceTerms and the place-of-supply fields. The shared
 * path field is left holding the written file's path.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using iTextSharp.text;
using iTextSharp.text.pdf;
using UnityEngine.Rendering;
using UnityEngine.Android;
#pragma warning disable
using Org.BouncyCastle.Utilities;
using PimDeWitte.UnityMainThreadDispatcher;
using Font = iTextSharp.text.Font;
public partial class PrintingManager : MonoBehaviour
{
    
    /// <summary>
    /// Takes the items and totals from data but only the Name from customerDetails; billthrough,
    /// VehicleNumber, EWayBillNo and stateCodeTo are printed exactly as given.
    /// </summary>
    public void GenerateGSTInvoice(string billNumber, BillData data, CustomerPersonalDetails customerDetails, string billthrough, string VehicleNumber, string EWayBillNo, string stateCodeTo)
    {
        // The path field is reused: it first holds the Bills folder and is then extended to the
        // full file name, so it has to be reset here on every call.
        path = Application.persistentDataPath + "/Bills/";

        // Check if the directory exists, and create it if it doesn't
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // Bill number "INV12" gives Bills/INV12GST_Invoice.pdf; FileMode.Create overwrites any
        // earlier invoice with the same bill number.
        path = path + billNumber + "GST_Invoice.pdf";
        using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            // Create a document with Letter size
            Document document = new Document(LETTER, 20, 20, 20, 00);

            // Get a PDF writer instance
            PdfWriter writer = PdfWriter.GetInstance(document, fileStream);

            // Open the document for writing
            document.Open();

            // Add a new page to the document
            document.NewPage();

            #region Fonts Declartaion

            // Define fonts
            BaseFont baseFont = BaseFont.CreateFont("Times-Roman", "Cp1252", false);
            Font headingFont = FontFactory.GetFont("Helvetica", 20, Font.BOLD);
            Font subHeadingFont = FontFactory.GetFont("Helvetica", 12, Font.BOLD);
            Font normalFont = FontFactory.GetFont("Helvetica", 10, Font.NORMAL);
            Font tableHeaderFont = FontFactory.GetFont("Helvetica", 10, Font.NORMAL);
            Font contentFont = FontFactory.GetFont("Helvetica", 10, Font.BOLD);
            // contentFont1 and contentFont2 (8 point, normal and bold) are the item table's body
            // and header fonts; normalFont carries most of the other text.
            Font contentFont1 = FontFactory.GetFont("Helvetica", 8, Font.NORMAL);
            Font contentFont2 = FontFactory.GetFont("Helvetica", 8, Font.BOLD);
            #endregion

            #region Heading

            // Add 'TAX Invoice' to the top center of the page
            Paragraph tax = new Paragraph("TAX Invoice", subHeadingFont)
            {
                Alignment = Element.ALIGN_CENTER
            };
            // The title uses the 12-point bold font. The one-space paragraph after it acts as a
            // blank spacer line.
            document.Add(tax);

            tax = new Paragraph(" ");
            document.Add(tax);

            #endregion

            #region Shop Info & Customer Detail
            // Create PdfPTable for first row
            PdfPTable firstRow = new PdfPTable(1);

            // Add shop details
            Paragraph para = new Paragraph();
            PdfPCell shopCell = new PdfPCell();
            // The empty paragraph is added first and gives the shop cell a blank leading line
            // above the shop name.
            shopCell.AddElement(para);

            // The current year is appended after a space, so the line reads as shopName followed
            // by the four-digit year.
            para = new Paragraph(shopName + " " + System.DateTime.Now.Year.ToString(), contentFont);
            shopCell.AddElement(para);

            para = new Paragraph(ShopAddress, normalFont);
            shopCell.AddElement(para);

            para = new Paragraph("GSTIN : " + GSTIN, normalFont);
            shopCell.AddElement(para);

            para = new Paragraph("Place of Supply : " + placeOfSupplyGoods + ", Code : " + supplyStateCode, normalFont);
            shopCell.AddElement(para);

            // MinimumHeight only sets a floor; a long address still makes the cell taller.
            shopCell.MinimumHeight = 80;
            firstRow.AddCell(shopCell);

            // Add customer details
            PdfPCell clientCell = new PdfPCell();
            // A 120-point minimum keeps empty space under the customer name and state code.
            clientCell.MinimumHeight = 120;
            para = new Paragraph("To : " + customerDetails.Name, normalFont);
            clientCell.AddElement(para);
            para = new Paragraph("State Code : " + stateCodeTo, normalFont);
            clientCell.AddElement(para);
            // firstRow is a one-column table, so the shop cell and the customer cell stack
            // vertically inside the left half of the header.
            firstRow.AddCell(clientCell);

            #endregion

            #region Bill ID & Date

            // Create a new PdfPTable for the right column
            PdfPTable sixthColumn = new PdfPTable(1);

            // Add invoice details
            PdfPCell clientCell1 = new PdfPCell();
            // Invoice number and date come from data, not from billNumber, which is used only in
            // the file name.
            para = new Paragraph("Invoice No : " + data.billID, normalFont);
            clientCell1.AddElement(para);
            para = new Paragraph("Invoice Date : " + data.Date, normalFont);
            clientCell1.AddElement(para);
            para = new Paragraph("Through : " + billthrough, normalFont);
            clientCell1.AddElement(para);
            para = new Paragraph("Vehicle No : " + VehicleNumber, normalFont);
            clientCell1.AddElement(para);
            para = new Paragraph("EWay Bill : " + EWayBillNo, normalFont);
            clientCell1.AddElement(para);
            sixthColumn.AddCell(clientCell1);

            // Create a new PdfPTable
            PdfPTable table = new PdfPTable(2);
            // The outer two-column table places the stacked shop/customer table on the left and
            // the invoice details on the right, across the full text width.
            table.WidthPercentage = 100;

            // Add the cells to the table
            PdfPCell cell1 = new PdfPCell(firstRow);
            // Border values are iTextSharp side flags added together (top 1, bottom 2, left 4,
            // right 8): 5 draws top and left, and 9 draws top and right.
            cell1.Border = 5;

            // The right cell is built from clientCell1 through the PdfPCell copy constructor and
            // takes its invoice lines.
            PdfPCell cell2 = new PdfPCell(clientCell1);
            cell2.Border = 9;
            table.AddCell(cell1);
            table.AddCell(cell2);

            // Add the table to the document
            document.Add(table);
            #endregion

            #region Billing Table

            // Create a new PdfPTable
            PdfPTable table1 = new PdfPTable(10);

            // Set the width percentage
            table1.WidthPercentage = 100;

            // Adjust the column widths as per your requirement
            float[] columnWidths1Row1to4 = { 0.3f, 1.5f, 1f, 1f, 0.8f, 0.8f, 0.8f, 0.8f, 0.8f, 1f };
            // Widths are relative and sum to 8.8, so the product name column gets 1.5/8.8 of the
            // table and the serial column 0.3/8.8.
            table1.SetWidths(columnWidths1Row1to4);

            // Add headers
            PdfPCell headerCell1 = new PdfPCell(new Phrase("Sr. No.", contentFont2));
            headerCell1.HorizontalAlignment = Element.ALIGN_CENTER;
            // A PdfPTable fills row by row, so the order of AddCell calls decides the column; the
            // header order here must match the order of the data cells below.
            table1.AddCell(headerCell1);

            PdfPCell headerCell2 = new PdfPCell(new Phrase("Product Name", contentFont2));
            headerCell2.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell2);

            PdfPCell headerCell3 = new PdfPCell(new Phrase("HSN/SAC", contentFont2));
            headerCell3.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell3);

            PdfPCell headerCell4 = new PdfPCell(new Phrase("Taxable Value", contentFont2));
            headerCell4.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell4);

            PdfPCell headerCell5 = new PdfPCell(new Phrase("IGST", contentFont2));
            headerCell5.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell5);

            PdfPCell headerCell6 = new PdfPCell(new Phrase("CGST", contentFont2));
            headerCell6.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell6);

            PdfPCell headerCell7 = new PdfPCell(new Phrase("SGST/UGST", contentFont2));
            headerCell7.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell7);

            PdfPCell headerCell8 = new PdfPCell(new Phrase("CESS", contentFont2));
            headerCell8.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell8);

            PdfPCell headerCell9 = new PdfPCell(new Phrase("Quantity", contentFont2));
            headerCell9.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell9);

            PdfPCell headerCell10 = new PdfPCell(new Phrase("Total amount(Incl Taxes)", contentFont2));
            headerCell10.HorizontalAlignment = Element.ALIGN_CENTER;
            table1.AddCell(headerCell10);

            // Add rows with values
            int count = 1;
            // The amount total sums price times Quantity, and each tax total multiplies the item's
            // tax by Quantity, while the item rows show the tax figures unmultiplied.
            double totalAmount = 0;

            double totalCGST = 0;
            double totalSGST = 0;
            double totalIGST = 0;
            double totalCESS = 0;
            for (int i = 0; i < data.billItems.Length; i++)
            {
                // Items with zero Quantity are skipped and use no serial number: quantities 2, 0,
                // 1 print two rows numbered 1 and 2.
                if (data.billItems[i].Quantity != 0)
                    
                {
                    PdfPCell cell11 = new PdfPCell(new Phrase(count.ToString(), contentFont1));
                    // Border 4 draws only the left edge, so item rows read as columns with no
                    // horizontal rules between them.
                    cell11.Border = 4;
                    table1.AddCell(cell11);

                    PdfPCell cell22 = new PdfPCell(new Phrase(data.billItems[i].productName, contentFont1));
                    cell22.Border = 4;
                    table1.AddCell(cell22);
                    PdfPCell cell23 = new PdfPCell(new Phrase(data.billItems[i].HSNCode, contentFont1));
                    cell23.Border = 4;
                    table1.AddCell(cell23);

                    // The taxable value is whatever getBaseRateWithoutTaxes returns for the item's
                    // four tax amounts and its price.
                    PdfPCell cell24 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(getBaseRateWithoutTaxes(data.billItems[i].SGST, data.billItems[i].CGST, data.billItems[i].IGST, data.billItems[i].CESS, data.billItems[i].price)), contentFont1));
                    cell24.Border = 4;
                    table1.AddCell(cell24);

                    PdfPCell cell25 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].IGST), contentFont1));
                    cell25.Border = 4;
                    table1.AddCell(cell25);

                    PdfPCell cell26 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].CGST), contentFont1));
                    cell26.Border = 4;
                    table1.AddCell(cell26);

                    PdfPCell cell27 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].SGST), contentFont1));

                    cell27.Border = 4;
                    table1.AddCell(cell27);

                    PdfPCell cell28 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].CESS), contentFont1));
                    cell28.Border = 4;
                    table1.AddCell(cell28);

                    PdfPCell cell210 = new PdfPCell(new Phrase(data.billItems[i].Quantity.ToString(), contentFont1));
                    cell210.Border = 4;
                    table1.AddCell(cell210);

                    // The line amount is price times Quantity, e.g. price 118 and Quantity 2 give
                    // 236. Border 12 draws left and right, which closes the table's right edge.
                    PdfPCell cell211 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(
                        data.billItems[i].price * data.billItems[i].Quantity), contentFont1));
                    cell211.Border = 12;
                    table1.AddCell(cell211);

                    totalAmount += data.billItems[i].price * data.billItems[i].Quantity;
                    totalCGST += data.billItems[i].CGST * data.billItems[i].Quantity;
                    totalSGST += data.billItems[i].SGST * data.billItems[i].Quantity;
                    totalIGST += data.billItems[i].IGST * data.billItems[i].Quantity;
                    totalCESS += data.billItems[i].CESS * data.billItems[i].Quantity;

                    count++;
                }
            }

            // The totals row supplies exactly ten cells to fill one row: blanks under serial, HSN,
            // taxable value and quantity, and the summed values under their headers.
            PdfPCell emptyCell = new PdfPCell(new Phrase(" "));
            PdfPCell cell31 = new PdfPCell(new Phrase("Total", contentFont2));
            table1.AddCell(emptyCell);
            table1.AddCell(cell31);
            table1.AddCell(emptyCell);
            table1.AddCell(emptyCell);
            PdfPCell cell33 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(totalIGST), contentFont2));
            table1.AddCell(cell33);

            PdfPCell cell34 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(totalCGST), contentFont2));
            table1.AddCell(cell34);

            PdfPCell cell35 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(totalSGST), contentFont2));
            table1.AddCell(cell35);

            PdfPCell cell36 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(totalCESS), contentFont2));
            table1.AddCell(cell36);

            table1.AddCell(emptyCell);
            // The grand total sits in the tenth column, under "Total amount(Incl Taxes)".
            PdfPCell cell38 = new PdfPCell(new Phrase(FormatCurrencyWithCommas(totalAmount), contentFont2));
            table1.AddCell(cell38);

            // Add the table to the document
            document.Add(table1);

            // Create a new PdfPTable with 3 columns
            PdfPTable table2 = new PdfPTable(3);

            // Set the width percentage
            table2.WidthPercentage = 100;

            // Adjust the column widths as per your requirement
            float[] columnWidths = { 1f, 8f, 1f };
            // The 1:8:1 ratio gives the middle column 80 percent of the width for the amount in
            // words and the licence text.
            table2.SetWidths(columnWidths);

            // Row 1 - Column 1
            PdfPCell cell111 = new PdfPCell(new Phrase("In-Words", normalFont));
            // Borders 5, 1, 9 on the first row and 6, 2, 10 on the second draw one box around both
            // rows, with no inner horizontal line.
            cell111.Border = 5;
            table2.AddCell(cell111);

            // Row 1 - Column 2
            PdfPCell cell22111 = new PdfPCell(new Phrase(": " + ConvertAmountToWords(data.TotalAmount) + " only", normalFont
            ));
            // The words are built from data.TotalAmount through ConvertAmountToWords, not from the
            // totalAmount summed in the loop.
            cell22111.Border = 1;
            table2.AddCell(cell22111);

            // Row 1 - Column 3
            PdfPCell cell13 = new PdfPCell(new Phrase("E& O.E.", normalFont));
            cell13.HorizontalAlignment = Element.ALIGN_RIGHT;
            cell13.Border = 9;
            table2.AddCell(cell13);

            // Row 2 - Column 1
            PdfPCell cell211111 = new PdfPCell(new Phrase("Licenses", normalFont));
            cell211111.Border = 6;
            table2.AddCell(cell211111);

            // Row 2 - Column 2
            PdfPCell cell22122 = new PdfPCell(new Phrase(": " + License, normalFont));
            cell22122.Border = 2;
            table2.AddCell(cell22122);

            // Row 2 - Column 3
            PdfPCell cell233 = new PdfPCell(new Phrase(" "));
            cell233.Border = 10;
            table2.AddCell(cell233);

            // Add the table to the document
            document.Add(table2);

            // Create a new PdfPTable with 2 columns
            PdfPTable table3 = new PdfPTable(2);

            // Set the width percentage
            table3.WidthPercentage = 100;

            // Adjust the column widths as per your requirement
            float[] columnWidths2 = { 1f, 9f };
            // With a 1:9 ratio the label gets a tenth of the row. Borders 6 and 10 draw left,
            // right and bottom but no top, so the terms row joins the box above it.
            table3.SetWidths(columnWidths2);
            // Row 1 - Column 1
            PdfPCell cell11222 = new PdfPCell(new Phrase("Invoice Terms", normalFont));
            cell11222.Border = 6;
            table3.AddCell(cell11222);

            // Row 1 - Column 2

            PdfPCell cell211122 = new PdfPCell(new Phrase(": " + InvoiceTerms, normalFont));
            cell211122.Border = 10;

            table3.AddCell(cell211122);

            // Add the table to the document
            document.Add(table3);

            PdfPTable table4 = new PdfPTable(2);
            table4.WidthPercentage = 100;
            PdfPCell cell21 = new PdfPCell(new Phrase("Receiver's Signature & Seal", normalFont));
            // Both signature cells align their text to the bottom, leaving blank space for a
            // signature. The row takes the taller 50-point minimum of its two cells.
            cell21.MinimumHeight = 50;
            cell21.VerticalAlignment = Element.ALIGN_BOTTOM;
            table4.AddCell(cell21);
            PdfPCell cell222 = new PdfPCell(new Phrase(shopName, normalFont));
            cell222.MinimumHeight = 35;
            cell222.VerticalAlignment = Element.ALIGN_BOTTOM;
            cell222.HorizontalAlignment = Element.ALIGN_CENTER;
            table4.AddCell(cell222);
            document.Add(table4);

            para = new Paragraph("This is a Computer Generated Invoice", normalFont);
            para.Alignment = Element.ALIGN_CENTER;
            document.Add(para);
            #endregion

            // Get the PDF writer's direct content
            PdfContentByte contentByte = writer.DirectContent;

            // Close the document
            document.Close();
            writer.Close();
            
            // PrintFiles receives the full invoice path after the document has been closed.
            PrintFiles(path);
        }
    }
}
