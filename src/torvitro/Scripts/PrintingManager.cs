/*
 * Builds bill PDFs with iTextSharp and passes each finished file to PrintFiles. One method lays
 * out a short letter-size bill, and the other lays out a landscape "GST Cash Sales" invoice with
 * per-item batch, expiry and pre-tax rate columns. Both create a Bills folder under
 * Application.persistentDataPath and store the full output path in the shared path field. They
 * write through a FileStream opened with FileMode.Create, so running again for the same bill
 * number replaces the earlier file. Each layout runs top to bottom: heading text, then PdfPTable
 * blocks whose cells fill left to right and wrap into rows, then footer text.
 */
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using TMPro;
using System;
using System.Runtime.InteropServices;
using Font = iTextSharp.text.Font;

public partial class PrintingManager : MonoBehaviour
{
    /// <summary>
    /// Writes the short bill for billNumber and prints it. The file name comes from billNumber,
    /// while the printed "Bill Number" comes from data.billID, so callers must keep the two
    /// consistent themselves. The line items use each item's own totalPrice rather than recomputing
    /// price times quantity. Every item in data.billItems is printed, including items with zero
    /// quantity.
    /// </summary>
    public void PrintA4SizeBillSuperMinimal(string billNumber, BillData data, CustomerPersonalDetails customerDetails)
    {
        // The path field is reassigned on every call, so after this method returns it holds the
        // last generated file path.
        path = Application.persistentDataPath + "/Bills/";
        // Directory.CreateDirectory also succeeds when the folder already exists; the check only
        // skips that call.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // For billNumber "B12" this yields ".../Bills/B12.pdf", which is distinct from the
        // "B12GST_Invoice.pdf" name used by the GST invoice, so both files can exist side by side.
        path = path + billNumber + ".pdf";

        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            // Margins are left, right, top and bottom in points; the zero bottom margin lets
            // content run to the page edge.
            Document doc = new Document(LETTER, 20, 20, 20, 0);

            PdfWriter writer = PdfWriter.GetInstance(doc, fs);
            // The document must be opened before any element is added, and every Add call below
            // depends on that order.
            doc.Open();

            // Add a new page
            doc.NewPage();

            var baseFont = BaseFont.CreateFont("Times-Roman", BaseFont.CP1252, false);
            // The same RGB 140,42,42 is reused below as the background of the table header and the
            // grand total row, so the shop name matches those bars.
            Font customLargeFont = FontFactory.GetFont(FontFactory.HELVETICA, 28, Font.BOLD, new BaseColor(140, 42, 42, 255));
            Font customMidFont = FontFactory.GetFont(FontFactory.HELVETICA, 18, Font.NORMAL);
            Font customSmallFont = FontFactory.GetFont(FontFactory.HELVETICA, 12, Font.NORMAL);

            Paragraph paragraph = new Paragraph(shopName, customLargeFont);
            paragraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(paragraph);
            Paragraph largeHeadingParagraph = new Paragraph(ShopAddress, customMidFont);
            largeHeadingParagraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(largeHeadingParagraph);
            Paragraph smallHeadingParagraph = new Paragraph("GSTIN : " + GSTIN, customSmallFont);
            smallHeadingParagraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(smallHeadingParagraph);
            // One blank paragraph object is added twice, which gives two empty lines of spacing
            // before the info table.
            paragraph = new Paragraph(" ", customSmallFont);
            doc.Add(paragraph);
            doc.Add(paragraph);

            Font customItemNameFont = FontFactory.GetFont(FontFactory.HELVETICA, 12, Font.NORMAL);
            Font billHeadFont = FontFactory.GetFont(FontFactory.HELVETICA, 12, Font.BOLD, BaseColor.WHITE);
            // With two columns, the six cells below wrap into three rows: Date beside Customer
            // Name, Bill Number beside Phone, and an empty cell beside Customer GSTIN. The empty
            // cell keeps the GSTIN in the right column.
            PdfPTable infoTable = new PdfPTable(2);
            infoTable.WidthPercentage = 80; // Set table width as a percentage
            PdfPCell dateCell = new PdfPCell(new Phrase("Date :" + data.Date, customItemNameFont));
            dateCell.Border = Rectangle.NO_BORDER;
            PdfPCell customerNameCell = new PdfPCell(new Phrase("Customer Name :" + customerDetails.Name, customItemNameFont));
            customerNameCell.Border = Rectangle.NO_BORDER;
            infoTable.AddCell(dateCell);
            infoTable.AddCell(customerNameCell);
            PdfPCell billNumberCell = new PdfPCell(new Phrase("Bill Number :" + data.billID, customItemNameFont));
            billNumberCell.Border = Rectangle.NO_BORDER;
            PdfPCell phoneCell = new PdfPCell(new Phrase("Phone :" + customerDetails.phoneNumber, customItemNameFont));
            phoneCell.Border = Rectangle.NO_BORDER;
            infoTable.AddCell(billNumberCell);
            infoTable.AddCell(phoneCell);
            PdfPCell billBlank = new PdfPCell();
            billBlank.Border = Rectangle.NO_BORDER;
            PdfPCell gstinECell = new PdfPCell(new Phrase("Customer GSTIN :" + customerDetails.Gstin, customItemNameFont));
            gstinECell.Border = Rectangle.NO_BORDER;
            infoTable.AddCell(billBlank);
            infoTable.AddCell(gstinECell);

            doc.Add(infoTable);

            paragraph = new Paragraph(" ", customSmallFont);
            doc.Add(paragraph);
            doc.Add(paragraph);

            // Add TableItselft for Items
            var billTable = new PdfPTable(4);
            // Relative widths: 2 of a total of 5, so the product column takes 40% of the table and
            // price, quantity and total take 20% each.
            float[] tableHeaderwidths = { 2f, 1f, 1f, 1f };
            billTable.SetWidths(tableHeaderwidths);
            billTable.WidthPercentage = 100;
            PdfPCell billServiceNameHeader = new PdfPCell(new Phrase("Product/Service", billHeadFont));
            billServiceNameHeader.Border = Rectangle.NO_BORDER;
            // Only this header cell sets a minimum height, but a row is as tall as its tallest
            // cell, so the whole header row is at least 23 points.
            billServiceNameHeader.MinimumHeight = 23;
            billServiceNameHeader.BackgroundColor = new BaseColor(140, 42, 42, 255);
            PdfPCell billPriceHeader = new PdfPCell(new Phrase("Price", billHeadFont));
            billPriceHeader.BackgroundColor = new BaseColor(140, 42, 42, 255);
            billPriceHeader.Border = Rectangle.NO_BORDER;
            PdfPCell billQtyHeader = new PdfPCell(new Phrase("Qty", billHeadFont));
            billQtyHeader.BackgroundColor = new BaseColor(140, 42, 42, 255);
            billQtyHeader.Border = Rectangle.NO_BORDER;
            PdfPCell billTotalHeader = new PdfPCell(new Phrase("Total", billHeadFont));
            billTotalHeader.BackgroundColor = new BaseColor(140, 42, 42, 255);
            billTotalHeader.Border = Rectangle.NO_BORDER;
            billTable.AddCell(billServiceNameHeader);
            billTable.AddCell(billPriceHeader);
            billTable.AddCell(billQtyHeader);
            billTable.AddCell(billTotalHeader);

            // Add data to the table
            for (int i = 0; i < data.billItems.Length; i++)
            {
                // Each pass adds exactly four cells, one row per item, so the column alignment
                // with the header never shifts. An empty billItems array leaves only the header
                // and the grand total rows, but billItems itself must not be null.
                PdfPCell itemNameCell = new PdfPCell(new Phrase(data.billItems[i].productName, customItemNameFont));
                itemNameCell.Border = Rectangle.NO_BORDER;
                itemNameCell.BackgroundColor = BaseColor.WHITE;
                itemNameCell.MinimumHeight = 23;
                PdfPCell itemRateCell = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].price), customItemNameFont));
                itemRateCell.Border = Rectangle.NO_BORDER;
                PdfPCell itemQuantityCell = new PdfPCell(new Phrase(data.billItems[i].Quantity.ToString(), customItemNameFont));
                itemQuantityCell.Border = Rectangle.NO_BORDER;
                PdfPCell itemTotalCell = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].totalPrice), customItemNameFont));
                itemTotalCell.Border = Rectangle.NO_BORDER;
                billTable.AddCell(itemNameCell);
                billTable.AddCell(itemRateCell);
                billTable.AddCell(itemQuantityCell);
                billTable.AddCell(itemTotalCell);
            }

            // Add tax info
            PdfPCell taxInfo = new PdfPCell(new Phrase("Grand Total", billHeadFont));
            // The closing row puts "Grand Total" under the product column, CGST and SGST under
            // Price, CESS under Qty, and data.TotalAmount under Total, all in white bold text on
            // the header color.
            taxInfo.BackgroundColor = new BaseColor(140, 42, 42, 255);
            taxInfo.MinimumHeight = 23;
            taxInfo.Border = Rectangle.NO_BORDER;
            PdfPCell cgstAndSgst = new PdfPCell(new Phrase("CGST:" + FormatCurrencyWithCommas(data.CGST) + "  SGST:" + FormatCurrencyWithCommas(data.SGST), billHeadFont));
            cgstAndSgst.BackgroundColor = new BaseColor(140, 42, 42, 255);
            cgstAndSgst.Border = Rectangle.NO_BORDER;
            PdfPCell cessTaxInfo = new PdfPCell(new Phrase("CESS:" + FormatCurrencyWithCommas(data.CESS), billHeadFont));
            cessTaxInfo.BackgroundColor = new BaseColor(140, 42, 42, 255);
            cessTaxInfo.Border = Rectangle.NO_BORDER;
            PdfPCell UTGSTTaxInfo = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.TotalAmount), billHeadFont));
            UTGSTTaxInfo.Border = Rectangle.NO_BORDER;
            UTGSTTaxInfo.BackgroundColor = new BaseColor(140, 42, 42, 255);
            billTable.AddCell(taxInfo);
            billTable.AddCell(cgstAndSgst);
            billTable.AddCell(cessTaxInfo);
            billTable.AddCell(UTGSTTaxInfo);
            doc.Add(billTable);

            paragraph = new Paragraph(" ", customSmallFont);
            doc.Add(paragraph);
            doc.Add(paragraph);

            // Payment is derived as total minus what is still owed; for example, TotalAmount 1,000
            // with netDue 250 prints 750 as paid and 250 as due.
            paragraph = new Paragraph("Payment Done :" + FormatCurrencyWithCommas((data.TotalAmount - data.netDue)), customSmallFont);
            doc.Add(paragraph);
            paragraph = new Paragraph("Due Amount :" + FormatCurrencyWithCommas(data.netDue));
            doc.Add(paragraph);

            paragraph = new Paragraph(" ", customSmallFont);
            doc.Add(paragraph);

            doc.Add(paragraph);

            // Two blank lines separate the payment lines from the centered greeting that ends the
            // bill.
            paragraph = new Paragraph(greetingLine, customMidFont);
            paragraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(paragraph);

            PdfContentByte cb = writer.DirectContent;
            // Closing the document writes out the finished PDF structure; PrintFiles is then given
            // the same path string that the stream was opened on.
            doc.Close();
            writer.Close();
            PrintFiles(path);
        }
    }

    /// <summary>
    /// Writes the landscape GST invoice and prints it. It consists of a title bar, a three-part
    /// info row (seller, invoice and transport details, buyer), a nine-column item table with a
    /// subtotal row, an in-words and license box, invoice terms, signature boxes and a jurisdiction
    /// line. billthrough, VehicleNumber, EWayBillNo and stateCodeTo are printed as given.
    /// </summary>
    public void GenerateGSTBillAgri(string billNumber, BillData data, CustomerPersonalDetails customerDetails, string billthrough, string VehicleNumber, string EWayBillNo, string stateCodeTo)
    {
        path = Application.persistentDataPath + "/Bills/";
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // The suffix keeps this file apart from the short bill: for billNumber "B12" the file is
        // "B12GST_Invoice.pdf" in the same Bills folder.
        path = path + billNumber + "GST_Invoice.pdf";
        using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            // HorizontalA4Size is the page rectangle used for this invoice. The margins are 20
            // points on the left, right and top, and 0 at the bottom.
            Document doc = new Document(HorizontalA4Size, 20, 20, 20, 0);

            PdfWriter writer = PdfWriter.GetInstance(doc, fs);
            doc.Open();

            // Add a new page
            doc.NewPage();

            var baseFont = BaseFont.CreateFont("Times-Roman", BaseFont.CP1252, false);
            Font customLargeFont = FontFactory.GetFont(FontFactory.HELVETICA, 28, Font.BOLD);
            Font customMidFont = FontFactory.GetFont(FontFactory.HELVETICA, 16, Font.BOLD);
            Font customSmallFont = FontFactory.GetFont(FontFactory.HELVETICA, 12, Font.NORMAL);
            Font customItemNameFont = FontFactory.GetFont(FontFactory.HELVETICA, 12, Font.NORMAL);
            Font billHeadFont = FontFactory.GetFont(FontFactory.HELVETICA, 12, Font.BOLD);

            //Header
            PdfPTable headerTable = new PdfPTable(1);
            // A one-column table at full width draws a bordered title bar across the page, which a
            // plain paragraph would not.
            headerTable.WidthPercentage = 100;
            PdfPCell gstCell = new PdfPCell(new Phrase("GST Cash Sales", customMidFont));
            gstCell.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            gstCell.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            headerTable.AddCell(gstCell);
            doc.Add(headerTable);


            // Relative widths 1.2, 0.8 and 0.9 sum to 2.9, so the seller block gets about 41% of
            // the width, the invoice block about 28% and the buyer block about 31%.
            PdfPTable infoTable = new PdfPTable(3);
            infoTable.WidthPercentage = 100;
            float[] infoTableWidths = { 1.2f, 0.8f, 0.9f };
            infoTable.SetWidths(infoTableWidths);
            Paragraph paragraph = new Paragraph();
            PdfPCell toCell = new PdfPCell();
            // Cells filled with AddElement lay out each added paragraph as its own line, which
            // stacks name, address and place of supply inside one cell.
            toCell.AddElement(paragraph);
            // The year comes from the machine clock when the PDF is generated, not from data.Date.
            paragraph = new Paragraph(shopName + " " + DateTime.Now.Year.ToString(), customMidFont);
            toCell.AddElement(paragraph);
            paragraph = new Paragraph(ShopAddress, customSmallFont);
            toCell.AddElement(paragraph);
            paragraph = new Paragraph("Place of Supply : " + placeOfSupplyGoods + ",    Code : " + supplyStateCode, customSmallFont);
            toCell.AddElement(paragraph);
            infoTable.AddCell(toCell);

            PdfPCell billCell = new PdfPCell();
            paragraph = new Paragraph("Invoice No : " + data.billID, customSmallFont);
            billCell.AddElement(paragraph);
            paragraph = new Paragraph("Invoice Date : " + data.Date, customSmallFont);
            billCell.AddElement(paragraph);
            paragraph = new Paragraph("Through : " + billthrough);
            billCell.AddElement(paragraph);

            paragraph = new Paragraph("Vehicle No : " + VehicleNumber, customSmallFont);
            billCell.AddElement(paragraph);
            paragraph = new Paragraph("EWay Bill : " + EWayBillNo, customSmallFont);
            billCell.AddElement(paragraph);
            infoTable.AddCell(billCell);

            PdfPCell serviceByCell = new PdfPCell();
            paragraph = new Paragraph("To : " + customerDetails.Name, customSmallFont);
            serviceByCell.AddElement(paragraph);
            paragraph = new Paragraph("State Code : " + stateCodeTo);
            serviceByCell.AddElement(paragraph);
            infoTable.AddCell(serviceByCell);
            doc.Add(infoTable);

            //BillTable
            PdfPTable billTable = new PdfPTable(9);
            billTable.WidthPercentage = 100;
            // The widths sum to 5.5, so Description takes about 27% of the table and Sr. about 4%.
            // Batch No. gets 0.8 for longer batch names, and each remaining column gets 0.5, about
            // 9%.
            float[] billTableWidths = { 0.2f, 1.5f, 0.5f, 0.5f, 0.8f, 0.5f, 0.5f, 0.5f, 0.5f };
            billTable.SetWidths(billTableWidths);

            PdfPCell srHead = new PdfPCell(new Phrase("Sr.", billHeadFont));
            srHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(srHead);
            PdfPCell desHead = new PdfPCell(new Phrase("Description of Goods", billHeadFont));
            desHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(desHead);
            PdfPCell companyHead = new PdfPCell(new Phrase("Company", billHeadFont));
            companyHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(companyHead);
            PdfPCell quanHead = new PdfPCell(new Phrase("Quantity", billHeadFont));
            quanHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(quanHead);
            PdfPCell batchHead = new PdfPCell(new Phrase("Batch No.", billHeadFont));
            batchHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(batchHead);
            PdfPCell expHead = new PdfPCell(new Phrase("Expiry", billHeadFont));
            expHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(expHead);
            PdfPCell nRate = new PdfPCell(new Phrase("N.Rate", billHeadFont));
            nRate.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(nRate);
            PdfPCell rateHead = new PdfPCell(new Phrase("Rate", billHeadFont));
            rateHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(rateHead);
            PdfPCell amountHead = new PdfPCell(new Phrase("Amount", billHeadFont));
            amountHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(amountHead);

            // Add data to the table
            int srno = 1;
            // Serial numbers only advance for printed rows, so items with quantities 3, 0 and 2
            // are numbered "1." and "2." with no gap.
            double AmountBeforeTaxes = 0;
            for (int i = 0; i < data.billItems.Length; i++)
            {
                // Items with zero quantity are left out entirely, both from the table and from the
                // subtotal.
                if (data.billItems[i].Quantity != 0)
                {
                    PdfPCell srCell = new PdfPCell(new Phrase(srno.ToString() + ".", customItemNameFont));
                    // Item cells draw only a left border, so the columns are separated by vertical
                    // lines with no rules between items. The last cell adds a right border to
                    // close the table edge.
                    srCell.Border = PdfPCell.LEFT_BORDER;
                    billTable.AddCell(srCell);
                    PdfPCell itemNameCell = new PdfPCell(new Phrase(data.billItems[i].productName, customItemNameFont));
                    itemNameCell.Border = PdfPCell.LEFT_BORDER;
                    billTable.AddCell(itemNameCell);
                    PdfPCell brandCell = new PdfPCell(new Phrase(data.billItems[i].brandName, customItemNameFont));
                    brandCell.Border = PdfPCell.LEFT_BORDER;
                    billTable.AddCell(brandCell);
                    PdfPCell itemQuantityCell = new PdfPCell(new Phrase(data.billItems[i].Quantity.ToString(), customItemNameFont));
                    itemQuantityCell.Border = PdfPCell.LEFT_BORDER;
                    billTable.AddCell(itemQuantityCell);

                    // Shows the batch name only when the product has a batches dictionary
                    // containing this item's batchId; otherwise it prints "-". The product itself
                    // must not be null for any printed item.
                    PdfPCell itemHSNCell = new PdfPCell(new Phrase(data.billItems[i].product.batches != null && data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId) ? data.billItems[i].product.batches[data.billItems[i].batchId].batchName : "-", customItemNameFont));
                    itemHSNCell.Border = PdfPCell.LEFT_BORDER;
                    billTable.AddCell(itemHSNCell);
                    PdfPCell itemExpCell = new PdfPCell(new Phrase(formatExpiryDate(data.billItems[i].product.ExpiryDate), customItemNameFont));
                    itemExpCell.Border = PdfPCell.LEFT_BORDER;
                    billTable.AddCell(itemExpCell);
                    // N.Rate is the value getBaseRateWithoutTaxes returns from the item's SGST,
                    // CGST, IGST and CESS and its price. Rate is the price itself.
                    PdfPCell itemBaseRateCell = new PdfPCell(new Phrase(FormatCurrencyWithCommas(getBaseRateWithoutTaxes(data.billItems[i].SGST, data.billItems[i].CGST, data.billItems[i].IGST, data.billItems[i].CESS, data.billItems[i].price)), customItemNameFont));
                    itemBaseRateCell.Border = PdfPCell.LEFT_BORDER;
                    billTable.AddCell(itemBaseRateCell);
                    PdfPCell itemRateCell = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].price), customItemNameFont));
                    itemRateCell.Border = PdfPCell.LEFT_BORDER;
                    billTable.AddCell(itemRateCell);
                    // Amount is recomputed as price times quantity rather than read from the item.
                    // The same product feeds AmountBeforeTaxes two lines below.
                    PdfPCell itemTotalCell = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].price * data.billItems[i].Quantity), customItemNameFont));
                    itemTotalCell.Border = PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
                    billTable.AddCell(itemTotalCell);
                    // Running subtotal of the printed rows; for example, price 50 × 3 plus price
                    // 20 × 2 gives 190.
                    AmountBeforeTaxes += (data.billItems[i].price * data.billItems[i].Quantity);
                    srno += 1;
                }
            }
            // Add tax info

            PdfPCell srTotal = new PdfPCell(new Phrase(" ", customItemNameFont));
            srHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            // The subtotal row needs nine cells. The same blank cell is added eight times to fill
            // the first eight columns, so the subtotal lands under Amount in bold.
            billTable.AddCell(srTotal);
            PdfPCell desTotal = new PdfPCell(new Phrase(" ", customItemNameFont));
            desHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(srTotal);
            PdfPCell companyTotal = new PdfPCell(new Phrase(" ", customItemNameFont));
            companyHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(srTotal);
            PdfPCell quanTotal = new PdfPCell(new Phrase(" ", customItemNameFont));
            quanHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(srTotal);
            PdfPCell batchTotal = new PdfPCell(new Phrase(" ", customItemNameFont));
            batchHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(srTotal);
            PdfPCell expTotal = new PdfPCell(new Phrase(" ", customItemNameFont));
            expHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(srTotal);
            PdfPCell nTotal = new PdfPCell(new Phrase(" ", customItemNameFont));
            nRate.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(srTotal);
            PdfPCell rateTotal = new PdfPCell(new Phrase(" ", customItemNameFont));
            rateHead.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            billTable.AddCell(srTotal);
            PdfPCell amountCell = new PdfPCell(new Phrase(FormatCurrencyWithCommas(AmountBeforeTaxes), billHeadFont));
            billTable.AddCell(amountCell);
            // Add the table to the document
            doc.Add(billTable);


            // Widths 1, 8 and 1 give 10%, 80% and 10%. The six cells form two rows: In-Words, the
            // amount in words and "E& O.E." in the first; Licenses, the license text and a blank
            // cell in the second.
            PdfPTable taxesTable = new PdfPTable(3);
            taxesTable.WidthPercentage = 100;
            float[] taxesTableWidths = { 1f, 8f, 1f };
            taxesTable.SetWidths(taxesTableWidths);
            PdfPCell inWordsCell = new PdfPCell(new Phrase("In-Words", customItemNameFont));
            // Top borders on the first row, bottom borders on the second, and left and right
            // borders on the outer columns together draw one box around the block with no inner
            // lines.
            inWordsCell.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER;
            taxesTable.AddCell(inWordsCell);
            // The words are built from data.TotalAmount, not from the pre-tax subtotal shown in
            // the item table.
            PdfPCell inWordsCell2 = new PdfPCell(new Phrase(": " + ConvertAmountToWords(data.TotalAmount) + " only", customItemNameFont));
            inWordsCell2.Border = PdfPCell.TOP_BORDER;
            taxesTable.AddCell(inWordsCell2);
            PdfPCell InvoiceEOECell = new PdfPCell(new Phrase("E& O.E.", customItemNameFont));
            InvoiceEOECell.HorizontalAlignment = PdfPCell.ALIGN_RIGHT;
            InvoiceEOECell.Border = PdfPCell.TOP_BORDER | PdfPCell.RIGHT_BORDER;
            taxesTable.AddCell(InvoiceEOECell);
            PdfPCell liCell = new PdfPCell(new Phrase("Licenses", customItemNameFont));
            liCell.Border = PdfPCell.BOTTOM_BORDER | PdfPCell.LEFT_BORDER;
            taxesTable.AddCell(liCell);
            PdfPCell liCell2 = new PdfPCell(new Phrase(": " + License, customItemNameFont));
            liCell2.Border = PdfPCell.BOTTOM_BORDER;
            taxesTable.AddCell(liCell2);
            PdfPCell InvoiceSignatureCell = new PdfPCell(new Phrase(" "));
            InvoiceSignatureCell.Border = PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
            taxesTable.AddCell(InvoiceSignatureCell);

            doc.Add(taxesTable);

            PdfPTable invoiceTermsTable = new PdfPTable(2);
            invoiceTermsTable.WidthPercentage = 100;
            // Widths 1 and 9 give the label 10% and the terms text 90% of the row.
            float[] invoiceTermsTableWidths = { 1f, 9f };
            invoiceTermsTable.SetWidths(invoiceTermsTableWidths);
            PdfPCell invoiceTermsCell = new PdfPCell(new Phrase("Invoice Terms", customItemNameFont));
            invoiceTermsCell.Border = PdfPCell.BOTTOM_BORDER | PdfPCell.LEFT_BORDER;
            invoiceTermsTable.AddCell(invoiceTermsCell);
            PdfPCell invoiceTermsCell2 = new PdfPCell(new Phrase(": " + InvoiceTerms, customItemNameFont));
            invoiceTermsCell2.Border = PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
            invoiceTermsTable.AddCell(invoiceTermsCell2);
            doc.Add(invoiceTermsTable);

            // Create a PdfPTable for the signatures
            PdfPTable signatureTable = new PdfPTable(2);
            // With no widths set, the two signature cells share the row equally.
            signatureTable.WidthPercentage = 100;

            // Receiver's signature and seal cell, aligned to the left, and taking 50% width
            PdfPCell receiverCell = new PdfPCell(new Phrase("Receiver's Signature & Seal", customItemNameFont));
            // A row takes the height of its tallest cell, so this 50-point minimum also sets the
            // row height over the shop cell's 35-point minimum. Bottom alignment leaves empty
            // space above the text for a signature.
            receiverCell.MinimumHeight = 50;
            receiverCell.VerticalAlignment = Element.ALIGN_BOTTOM; // Align text to the bottom
            signatureTable.AddCell(receiverCell);

            // For shopName cell, aligned to the right, and taking 50% width
            PdfPCell shopCell = new PdfPCell(new Phrase(shopName, customItemNameFont));
            shopCell.MinimumHeight = 35;
            shopCell.VerticalAlignment = Element.ALIGN_BOTTOM; // Align text to the bottom
            shopCell.HorizontalAlignment = PdfPCell.ALIGN_CENTER; // Center the text horizontally
            signatureTable.AddCell(shopCell);
            doc.Add(signatureTable);

            // The centered line names the jurisdiction from the JurisdictionName field and is the
            // last element before the document is closed.
            paragraph = new Paragraph("SUBJECT TO " + JurisdictionName, billHeadFont);
            paragraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(paragraph);
            PdfContentByte cb = writer.DirectContent;
            // The document is closed before PrintFiles is called with the path.
            doc.Close();
            writer.Close();
            PrintFiles(path);
        }
    }
}
