/*
 * Renders one bill as an A4-style PDF file in the app's persistent Bills folder, using iTextSharp
 * for layout. PrintStylishBill takes the bill, the customer and the invoice settings, and reads
 * business details and the logo display size from the SettingsPage singleton. It reads the
 * financial year and currency symbol from ApplicationManager. It then builds the page top to
 * bottom: a coloured corner block and a separator line, a header with business and invoice
 * details, party and shipping blocks, the item table with a totals row, and a summary with terms,
 * tax breakdown and amounts in words. Helpers such as GetFinalPhrase, FormatCurrencyWithCommas and
 * ConvertAmountToWords are members of the class and are not defined here. The file is finished
 * only when the document, writer and stream are closed in the last three steps.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;
using System.Linq;

using iTextSharp.text.pdf;
using iTextSharp.text;
using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;

public partial class PrintingManager : MonoBehaviour
{

    /// <summary>
    /// Writes the bill to Bills/&lt;billID&gt;.pdf, replacing any earlier file with that name, and
    /// stores the full file path in the class's path member. Several parts of the layout change
    /// with the settings flags (logo, place of supply, batch, HSN, expiry, signature, jurisdiction)
    /// and with data.BillType. The BillType values also decide the wording and which amount rows
    /// are shown.
    /// </summary>
    public void PrintStylishBill(BillData data, CustomerPersonalDetails customerDetails, InvoiceSettings invoiceSettings)
    {
        InvoiceSettings localInvoiceSettings = invoiceSettings;
        // Business name, GSTIN, address and licences come from the settings page singleton, not
        // from the bill, so every bill shows the current business details.
        BusinessDetails mybusiness = SettingsPage.instance.businessDetails;
        //Create Document Object
        path = Application.persistentDataPath + "/Bills/";
        // Creates the Bills folder under Application.persistentDataPath the first time a bill is
        // printed, so the FileStream below has a folder to write into.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        // The file name is the bill ID, so printing the same bill again targets the same file and
        // replaces it.
        path = path + data.billID + ".pdf";

        //delete existing file
        if (File.Exists(path))
        {
            // Removes a previous PDF for this bill so the new one is written from scratch.
            File.Delete(path);
        }



        //stream io
        FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
        // Uses the page size held in VerticalA4 with a 10-point margin on every side. These
        // margins are also passed to the corner-block drawing and the separator line below.
        Document document = new Document(VerticalA4, 10f, 10f, 10f, 10f);
        // The writer links the document to the file stream. Content added to the document is
        // written to the file only between Open and Close.
        PdfWriter writer = PdfWriter.GetInstance(document, fileStream);
        document.Open();
        document.NewPage();

        // The theme, secondary and primary colours are rebuilt from the settings' r, g and b
        // channels with alpha fixed at 1, so any transparency in the settings is dropped.
        BaseColor colorTheme = new BaseColor(localInvoiceSettings.ColorTheme.r, localInvoiceSettings.ColorTheme.g, localInvoiceSettings.ColorTheme.b, 1f);
        BaseColor textBodyColor = new BaseColor(localInvoiceSettings.SecondaryFontColor.r, localInvoiceSettings.SecondaryFontColor.g, localInvoiceSettings.SecondaryFontColor.b, 1f);
        BaseColor textPrimaryColor = new BaseColor(localInvoiceSettings.PrimaryFontColor.r, localInvoiceSettings.PrimaryFontColor.g, localInvoiceSettings.PrimaryFontColor.b, 1f);
        float colorPlus = 0.35f;
        // The helper colour is a lighter form of the primary font colour: each channel is raised
        // by 0.35 and capped at 1. For example, a primary colour of (0.2, 0.5, 0.9) becomes (0.55,
        // 0.85, 1.0). It is used for the 8-point helper text and item descriptions.
        BaseColor textHelperColor = new BaseColor(Mathf.Min(localInvoiceSettings.PrimaryFontColor.r + colorPlus, 1f), Mathf.Min(localInvoiceSettings.PrimaryFontColor.g + colorPlus, 1f), Mathf.Min(localInvoiceSettings.PrimaryFontColor.b + colorPlus, 1f), 1f);

        // Body text and headings use the primary colour. The big bill title and the table headers
        // use the secondary (textBodyColor) colour so they stand out against the theme-coloured
        // backgrounds.
        Font boldTitleText = FontFactory.GetFont("Helvetica-Bold", 12, textPrimaryColor);
        Font normalSmallText = FontFactory.GetFont("Helvetica", 10, textPrimaryColor);
        Font helperText = FontFactory.GetFont("Helvetica", 8, textHelperColor);
        Font titleText = FontFactory.GetFont("Helvetica", 12, textPrimaryColor);
        Font BillTitleText = FontFactory.GetFont("Helvetica-Bold", 20, textBodyColor);
        Font tableHeadersText = FontFactory.GetFont("Helvetica", 10, textBodyColor);

        // Direct content draws shapes at absolute page coordinates, apart from the flowing tables
        // and paragraphs.
        PdfContentByte g = writer.DirectContent;

        // Define the dimensions of the colored area
        Vector2 backgroundRectSize = new Vector2(248, 130);
        // Puts the coloured block flush with the page's top-right corner. For example, on a page
        // 595 points wide and 842 high, the 248 by 130 block starts at x = 347, y = 712.
        float rectX = document.PageSize.Width - backgroundRectSize.x;
        float rectY = document.PageSize.Height - backgroundRectSize.y;
        float rectWidth = backgroundRectSize.x;
        float rectHeight = backgroundRectSize.y;
        float roundCorner = 45;
        // Draws the theme-coloured block with a 45-point rounded corner. The page margins are
        // passed on to the helper as well.
        DrawRectangleWithOneRoundedCorner(g, rectX, rectY, rectWidth, rectHeight, roundCorner, colorTheme, document.RightMargin, document.TopMargin);

        // The separator line uses the secondary colour.
        g.SetColorStroke(textBodyColor);
        //draw separator line
        g.MoveTo(document.LeftMargin, document.PageSize.Height - 138);
        g.LineTo(document.PageSize.Width - document.RightMargin, document.PageSize.Height - 138);
        g.Stroke();

        //User and Business Details
        PdfPTable header = new PdfPTable(new[] { 3f, 2f });
        header.WidthPercentage = 95;

        PdfPCell headerCell = new PdfPCell();
        // Fixes the left header cell at 135 points tall, so the header keeps the same height
        // however many business or licence lines are added.
        headerCell.FixedHeight = 135; // Set the fixed height for the cell
        headerCell.Border = 0;




        //logo and info
        List<float> widths = new List<float>();
        // The inner table has a narrow logo column (width 1) only when a logo is enabled and its
        // string is not empty. The details column (width 3) is always present. With both columns,
        // the logo takes a quarter of the width.
        if (localInvoiceSettings.includeLogo && localInvoiceSettings.logoImage != string.Empty)
        {
            widths.Add(1f); // Set the fixed width for column 1
        }



        widths.Add(3f);

        PdfPTable innerTable = new PdfPTable(widths.ToArray());
        innerTable.WidthPercentage = 100;


        PdfPCell innerCell2;

        // The same condition as above. A cell must be added here whenever the logo column exists,
        // or the inner table's row would be incomplete.
        if (localInvoiceSettings.includeLogo && localInvoiceSettings.logoImage != string.Empty)
        {
            try
            {
                PdfPCell innerCell = new PdfPCell();
                innerCell.Border = 0;
                // Add the image to the cell inside the table within the outer cell
                Image printImage = Image.GetInstance(Convert.FromBase64String(localInvoiceSettings.logoImage));
                // Scales the logo to fit the size of the first logo preview on the settings page,
                // keeping its aspect ratio. The PDF logo therefore matches the size shown on
                // screen.
                float maxSpriteWidth = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.x;
                float maxSpriteHeight = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.y;
                printImage.ScaleToFit(maxSpriteWidth, maxSpriteHeight);
                innerCell.AddElement(printImage);
                // A value of 1 centres the logo in its cell.
                innerCell.HorizontalAlignment = 1;

                // Add the first inner cell to the inner table
                innerTable.AddCell(innerCell);
            }
            catch (Exception e)
            {
                // If the logo fails to decode or load, the error is logged and an empty borderless
                // cell takes its place. This keeps the column count right so the business details
                // still land in the second column.
                Debug.LogError(e.Message);
                PdfPCell emptyLogoCell = new PdfPCell();
                emptyLogoCell.Border = 0;
                innerTable.AddCell(emptyLogoCell);
            }
        }

        innerCell2 = new PdfPCell();
        innerCell2.Border = 0;

        // Business details are laid out as label/value pairs in a 1:4 table: GSTIN, address and,
        // optionally, State.
        PdfPTable innerTable2 = new PdfPTable(new[] { 1f, 4f });
        innerTable2.WidthPercentage = 100;


        // The business name is passed to GetFinalPhrase at size 12 with bold set.
        Paragraph paragraph = new Paragraph(GetFinalPhrase(mybusiness.BusinessName, 12, true, textPrimaryColor));
        innerCell2.AddElement(paragraph);

        PdfPCell castCell = new PdfPCell(new Phrase("GSTIN:", normalSmallText));
        castCell.Border = 0;
        PdfPCell gstinCell = new PdfPCell(new Phrase(mybusiness.GSTIN, normalSmallText));
        gstinCell.Border = 0;
        innerTable2.AddCell(castCell);
        innerTable2.AddCell(gstinCell);

        PdfPCell castCell2 = new PdfPCell(new Phrase("Address:", normalSmallText));
        castCell2.Border = 0;
        // The address line joins the billing address, pin code and city with commas, for example
        // "12 Main Rd, 400001, Pune".
        PdfPCell gstinCell2 = new PdfPCell(GetFinalPhrase(mybusiness.BillingAddress + ", " + mybusiness.pinCode + ", " + mybusiness.City, 10, false, textPrimaryColor));
        gstinCell2.Border = 0;
        innerTable2.AddCell(castCell2);
        innerTable2.AddCell(gstinCell2);

        // The State row is shown only when place of supply is enabled. It prints the settings'
        // placeOfSupply, not a state from the business details.
        if (localInvoiceSettings.includePOS)
        {
            PdfPCell castCell3 = new PdfPCell(new Phrase("State:", normalSmallText));
            castCell3.Border = 0;
            PdfPCell gstinCell3 = new PdfPCell(new Phrase(localInvoiceSettings.placeOfSupply, normalSmallText));
            gstinCell3.Border = 0;
            innerTable2.AddCell(castCell3);
            innerTable2.AddCell(gstinCell3);
        }

        innerCell2.AddElement(innerTable2);

        // Add the second inner cell to the inner table
        innerTable.AddCell(innerCell2);

        // Add the inner table to the outer cell
        headerCell.AddElement(innerTable);

        // The licence text is split on commas and each piece is added as its own line under the
        // details. "A,B" gives two lines; spaces after the commas stay in the pieces.
        if (mybusiness.License != null && mybusiness.License.Length > 0)
        {
            string[] words = mybusiness.License.Split(',');
            for (int i = 0; i < words.Length; i++)
            {
                Paragraph lic = new Paragraph(GetFinalPhrase(words[i], 10, false, textPrimaryColor));
                headerCell.AddElement(lic);
            }
        }


        // Adds the left header cell. The right cell added later completes the two-cell header row.
        header.AddCell(headerCell);


        PdfPCell cell2 = new PdfPCell();
        cell2.Border = 0;
        // A SalesInvoice is titled "Tax Invoice". Any other type prints its raw BillType string,
        // such as "CreditNote", as the title.
        if (data.BillType == "SalesInvoice")
        {
            Paragraph title2 = new Paragraph(new Phrase("Tax Invoice", BillTitleText));
            title2.Alignment = Element.ALIGN_LEFT;
            cell2.AddElement(title2);
            cell2.PaddingLeft = 36f;
        }
        else
        {
            Paragraph title2 = new Paragraph(new Phrase(data.BillType, BillTitleText));
            title2.Alignment = Element.ALIGN_LEFT;
            cell2.AddElement(title2);
            cell2.PaddingLeft = 36f;
        }

        // The invoice details table has a fixed width of 180 points; LockedWidth makes TotalWidth
        // apply instead of a percentage. It is centred in the right header cell and splits labels
        // to values 2:3.
        PdfPTable cell2InnerTable = new PdfPTable(new[] { 2f, 3f });
        cell2InnerTable.TotalWidth = 180f;
        cell2InnerTable.LockedWidth = true;
        cell2InnerTable.HorizontalAlignment = 1;

        PdfPCell castCell1 = new PdfPCell(new Phrase("Invoice ID:", tableHeadersText));
        castCell1.Border = 0;
        cell2InnerTable.AddCell(castCell1);

        PdfPCell gstinCell1 = new PdfPCell(new Phrase(data.billID, tableHeadersText));
        gstinCell1.Border = 0;
        cell2InnerTable.AddCell(gstinCell1);

        castCell = new PdfPCell(new Phrase("Invoice No.:", tableHeadersText));
        castCell.Border = 0;
        cell2InnerTable.AddCell(castCell);

        // The invoice number is shown as the financial year, worked out from the bill ID, then a
        // hyphen, then the bill's invoice number.
        gstinCell = new PdfPCell(new Phrase(ApplicationManager.instance.getFinancialYearFromTimeStamp(data.billID) + "-" + data.invoiceNumber, tableHeadersText));
        gstinCell.Border = 0;
        cell2InnerTable.AddCell(gstinCell);

        // The Original Invoice No. row appears only when originalInvoiceNumber is not the empty
        // string.
        if (data.originalInvoiceNumber != string.Empty)
        {
            castCell = new PdfPCell(new Phrase("Original Invoice No.:", tableHeadersText));
            castCell.Border = 0;
            cell2InnerTable.AddCell(castCell);

            gstinCell = new PdfPCell(new Phrase(data.originalInvoiceNumber, tableHeadersText));
            gstinCell.Border = 0;
            cell2InnerTable.AddCell(gstinCell);
        }


        castCell1 = new PdfPCell(new Phrase("Date:", tableHeadersText));
        castCell1.Border = 0;
        cell2InnerTable.AddCell(castCell1);

        gstinCell1 = new PdfPCell(new Phrase(data.Date, tableHeadersText));
        gstinCell1.Border = 0;
        cell2InnerTable.AddCell(gstinCell1);

        cell2.AddElement(cell2InnerTable);
        header.AddCell(cell2);

        // The header is added to the document only after both its cells are filled.
        document.Add(header);


        // These flags come from BillType. ifCalledDirectPurchaseBill is false for PurchaseBill,
        // DebitNote and PurchaseOrder. ifNetDueTrue is false for PurchaseBill and CreditNote.
        bool ifNetDueTrue = true;
        bool ifCalledDirectPurchaseBill = true;

        // When ifCalledDirectPurchaseBill is false, the item tax line can use the product's
        // purchase GST and cess instead of cgst + sgst.
        if (data.BillType == "PurchaseBill" || data.BillType == "DebitNote" || data.BillType == "PurchaseOrder")
        {
            ifCalledDirectPurchaseBill = false;
        }
        // When ifNetDueTrue is false, the summary label reads "Amount paid" and the paid figure is
        // TotalAmount plus netDue, not minus.
        if (data.BillType == "PurchaseBill" || data.BillType == "CreditNote")
        {
            ifNetDueTrue = false;
        }

        bool isSortBill = false;
        // Quotation, DeliveryChallan and PurchaseOrder are marked isSortBill. For these, the
        // Amount received/paid and Amount Due rows are left out of the summary.
        if (data.BillType == "Quotation" || data.BillType == "DeliveryChallan" || data.BillType == "PurchaseOrder")
        {
            isSortBill = true;
        }

        //Party and Shipping Details
        PdfPTable partyShippingTable = new PdfPTable(3);
        partyShippingTable.WidthPercentage = 95;

        PdfPCell cellPartyShipping = new PdfPCell();
        cellPartyShipping.Border = 0;
        Paragraph paragraph2 = new Paragraph(new Phrase(ifNetDueTrue ? "Party" : "Party", boldTitleText));
        cellPartyShipping.AddElement(paragraph2);
        Paragraph paragraph3 = new Paragraph(GetFinalPhrase(customerDetails.Name, 12, false, textPrimaryColor));
        cellPartyShipping.AddElement(paragraph3);
        paragraph3 = new Paragraph(GetFinalPhrase(customerDetails.address.BillingAddressLine1, 10, false, textPrimaryColor));
        cellPartyShipping.AddElement(paragraph3);
        // The City and State lines in the party block are read from data.customerDetails. The
        // name, address, mobile and GSTIN lines come from the customerDetails argument.
        paragraph3 = new Paragraph(new Phrase("City : " + data.customerDetails.address.BillingCity, normalSmallText));
        cellPartyShipping.AddElement(paragraph3);
        Paragraph paragraph7 = new Paragraph(GetFinalPhrase("Mobile : " + customerDetails.phoneNumber, 10, false, textPrimaryColor));
        cellPartyShipping.AddElement(paragraph7);
        // The GSTIN line is printed only when the customer has a non-empty GSTIN.
        if (customerDetails.Gstin != string.Empty)
        {
            Paragraph lic = new Paragraph(new Phrase("GSTIN : " + customerDetails.Gstin, normalSmallText));
            cellPartyShipping.AddElement(lic);
        }
        paragraph7 = new Paragraph(new Phrase("State : " + data.customerDetails.address.StateBilling, normalSmallText));
        cellPartyShipping.AddElement(paragraph7);

        // Each custom customer field is printed as "key : value", in the order the dictionary
        // returns them.
        if (customerDetails.CustomerAdditionalFields != null && customerDetails.CustomerAdditionalFields.Count != 0)
        {
            foreach (KeyValuePair<string, string> kvp in customerDetails.CustomerAdditionalFields)
            {
                paragraph7 = new Paragraph(GetFinalPhrase(kvp.Key + " : " + kvp.Value, 10, false, textPrimaryColor));
                cellPartyShipping.AddElement(paragraph7);
            }
        }
        partyShippingTable.AddCell(cellPartyShipping);



        // The shipping block shows the shipping name, phone, address line, city and state from the
        // customer's address.
        PdfPCell cellInnerShippingCell2 = new PdfPCell();
        cellInnerShippingCell2.Border = 0;
        paragraph2 = new Paragraph(new Phrase(ifNetDueTrue ? "Shipping" : "Shipping", boldTitleText));
        cellInnerShippingCell2.AddElement(paragraph2);
        paragraph3 = new Paragraph(GetFinalPhrase(customerDetails.address.shippingName, 12, false, textPrimaryColor));
        cellInnerShippingCell2.AddElement(paragraph3);
        paragraph7 = new Paragraph(GetFinalPhrase("Mobile : " + customerDetails.address.shippingPhone, 10, false, textPrimaryColor));
        cellInnerShippingCell2.AddElement(paragraph7);
        paragraph3 = new Paragraph(GetFinalPhrase(customerDetails.address.ShippingAddressLine1, 10, false, textPrimaryColor));
        cellInnerShippingCell2.AddElement(paragraph3);
        paragraph3 = new Paragraph(GetFinalPhrase("City : " + customerDetails.address.ShippingCity, 10, false, textPrimaryColor));
        cellInnerShippingCell2.AddElement(paragraph3);
        paragraph3 = new Paragraph(new Phrase("State : " + data.customerDetails.address.StateShipping, normalSmallText));
        cellInnerShippingCell2.AddElement(paragraph3);
        partyShippingTable.AddCell(cellInnerShippingCell2);

        cellPartyShipping = new PdfPCell();
        cellPartyShipping.Border = 0;

        // Bill-level additional fields fill the third column as "name : value" lines. If there are
        // none, a blank paragraph goes in instead, and the cell is added either way so the
        // three-column row is complete.
        if (data.additionalFields != null && data.additionalFields.Length != 0)
        {
            for (int i = 0; i < data.additionalFields.Length; i++)
            {
                cellPartyShipping.AddElement(GetFinalPhrase(data.additionalFields[i].fieldName + " : " + data.additionalFields[i].fieldValue, 10, false, textPrimaryColor));
            }

        }
        else
        {
            Paragraph paragraph5 = new Paragraph(new Phrase(" ", normalSmallText));
            cellPartyShipping.AddElement(paragraph5);
        }

        partyShippingTable.AddCell(cellPartyShipping);

        document.Add(partyShippingTable);

        // This single-space paragraph is reused as a vertical spacer in several places below.
        Paragraph paragraph6 = new Paragraph(new Phrase(" ", normalSmallText));
        document.Add(paragraph6);


        // list order of items
        List<float> itemsColumnWidth = new List<float>();
        // Column widths must line up with the header cells, the item cells and the footer cells
        // added below. The fixed columns are Sr, name and qty, then up to three optional columns,
        // then rate, taxable value, taxes and total. That makes 7 to 10 columns; with batch and
        // HSN on there are 9.
        itemsColumnWidth.AddRange(new float[] { 0.4f, 3, 0.5f });
        // The same three flags, in the same order, decide the optional header cells, item cells
        // and footer cells. Changing one place without the others shifts the whole table.
        if (localInvoiceSettings.includeBatchName)
        {
            itemsColumnWidth.Add(1);
        }
        if (localInvoiceSettings.includeHSNCode)
        {
            itemsColumnWidth.Add(1);
        }
        if (localInvoiceSettings.includeExpiryDate)
        {
            itemsColumnWidth.Add(1);
        }
        itemsColumnWidth.AddRange(new float[] { 1.3f, 1.3f, 1.2f, 1.4f });

        PdfPTable itemsTable = new PdfPTable(itemsColumnWidth.ToArray());
        itemsTable.WidthPercentage = 100;

        //table rows
        float paddingTop = 6.5f;

        // The header row has a theme background with top and bottom borders in the secondary
        // colour. The 26-point minimum height on the first cell sets the row's height.
        PdfPCell cellItems = new PdfPCell(new Phrase("Sr", tableHeadersText));
        cellItems.PaddingTop = paddingTop;
        cellItems.MinimumHeight = 26f;
        cellItems.HorizontalAlignment = Element.ALIGN_CENTER;
        cellItems.VerticalAlignment = Element.ALIGN_CENTER;
        cellItems.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellItems.BackgroundColor = colorTheme;
        cellItems.BorderColor = textBodyColor;
        itemsTable.AddCell(cellItems);
        PdfPCell cellItemsName = new PdfPCell(new Phrase("Product name", tableHeadersText));
        cellItemsName.PaddingTop = paddingTop;
        cellItemsName.HorizontalAlignment = Element.ALIGN_LEFT;
        cellItemsName.VerticalAlignment = Element.ALIGN_CENTER;
        cellItemsName.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellItemsName.BackgroundColor = colorTheme;
        cellItemsName.BorderColor = textBodyColor;
        itemsTable.AddCell(cellItemsName);
        PdfPCell cellItemsQty = new PdfPCell(new Phrase("Qty", tableHeadersText));
        cellItemsQty.PaddingTop = paddingTop;
        cellItemsQty.HorizontalAlignment = Element.ALIGN_CENTER;
        cellItemsQty.VerticalAlignment = Element.ALIGN_CENTER;
        cellItemsQty.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellItemsQty.BackgroundColor = colorTheme;
        cellItemsQty.BorderColor = textBodyColor;
        itemsTable.AddCell(cellItemsQty);
        if (localInvoiceSettings.includeBatchName)
        {
            PdfPCell cellItemsBatch = new PdfPCell(new Phrase("Batch", tableHeadersText));
            cellItemsBatch.PaddingTop = paddingTop;
            cellItemsBatch.HorizontalAlignment = Element.ALIGN_CENTER;
            cellItemsBatch.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsBatch.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
            cellItemsBatch.BackgroundColor = colorTheme;
            cellItemsBatch.BorderColor = textBodyColor;
            itemsTable.AddCell(cellItemsBatch);
        }
        if (localInvoiceSettings.includeHSNCode)
        {
            PdfPCell cellItemsHSNCode = new PdfPCell(new Phrase("HSN Code", tableHeadersText));
            cellItemsHSNCode.PaddingTop = paddingTop;
            cellItemsHSNCode.HorizontalAlignment = Element.ALIGN_CENTER;
            cellItemsHSNCode.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsHSNCode.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
            cellItemsHSNCode.BackgroundColor = colorTheme;
            cellItemsHSNCode.BorderColor = textBodyColor;
            itemsTable.AddCell(cellItemsHSNCode);
        }
        if (localInvoiceSettings.includeExpiryDate)
        {
            PdfPCell cellItemsExpiry = new PdfPCell(new Phrase("Expiry", tableHeadersText));
            cellItemsExpiry.PaddingTop = paddingTop;
            cellItemsExpiry.HorizontalAlignment = Element.ALIGN_CENTER;
            cellItemsExpiry.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsExpiry.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
            cellItemsExpiry.BackgroundColor = colorTheme;
            cellItemsExpiry.BorderColor = textBodyColor;
            itemsTable.AddCell(cellItemsExpiry);
        }
        PdfPCell cellItemsRated = new PdfPCell(new Phrase("Rate/Item", tableHeadersText));
        cellItemsRated.PaddingTop = paddingTop;
        cellItemsRated.HorizontalAlignment = Element.ALIGN_CENTER;
        cellItemsRated.VerticalAlignment = Element.ALIGN_CENTER;
        cellItemsRated.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellItemsRated.BackgroundColor = colorTheme;
        cellItemsRated.BorderColor = textBodyColor;
        itemsTable.AddCell(cellItemsRated);
        PdfPCell cellItemsTaxableAmt = new PdfPCell(new Phrase("Taxable Value", tableHeadersText));
        cellItemsTaxableAmt.PaddingTop = paddingTop;
        cellItemsTaxableAmt.HorizontalAlignment = Element.ALIGN_CENTER;
        cellItemsTaxableAmt.VerticalAlignment = Element.ALIGN_CENTER;
        cellItemsTaxableAmt.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellItemsTaxableAmt.BackgroundColor = colorTheme;
        cellItemsTaxableAmt.BorderColor = textBodyColor;
        itemsTable.AddCell(cellItemsTaxableAmt);
        PdfPCell cellItemsTax = new PdfPCell(new Phrase("Taxes", tableHeadersText));
        cellItemsTax.PaddingTop = paddingTop;
        cellItemsTax.HorizontalAlignment = Element.ALIGN_CENTER;
        cellItemsTax.VerticalAlignment = Element.ALIGN_CENTER;
        cellItemsTax.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellItemsTax.BackgroundColor = colorTheme;
        cellItemsTax.BorderColor = textBodyColor;
        itemsTable.AddCell(cellItemsTax);
        // Only the Total column is right-aligned, with 6.5 points of right padding. This matches
        // the item totals and the grand total below it.
        PdfPCell cellItemsTotal = new PdfPCell(new Phrase("Total", tableHeadersText));
        cellItemsTotal.PaddingTop = paddingTop;
        cellItemsTotal.PaddingRight = 6.5f;
        cellItemsTotal.VerticalAlignment = Element.ALIGN_CENTER;
        cellItemsTotal.HorizontalAlignment = Element.ALIGN_RIGHT;
        cellItemsTotal.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellItemsTotal.BackgroundColor = colorTheme;
        cellItemsTotal.BorderColor = textBodyColor;
        itemsTable.AddCell(cellItemsTotal);

        //list of items

        for (int i = 0; i < data.billItems.Length; i++)
        {
            // The serial number counts from 1 for each bill item. Item rows have no borders, so
            // only the header and footer rows have lines.
            cellItems = new PdfPCell(new Phrase((i + 1).ToString(), normalSmallText));
            cellItems.PaddingTop = paddingTop;
            cellItems.MinimumHeight = 26f;
            cellItems.HorizontalAlignment = Element.ALIGN_CENTER;
            cellItems.VerticalAlignment = Element.ALIGN_CENTER;
            cellItems.Border = Rectangle.NO_BORDER;
            itemsTable.AddCell(cellItems);
            cellItemsName = new PdfPCell();
            // The product name is followed by its description in the smaller, lighter helper
            // style.
            Paragraph p2 = new Paragraph(GetFinalPhrase(data.billItems[i].product.Name, 10, false, textPrimaryColor));
            p2.PaddingTop = paddingTop;
            cellItemsName.AddElement(p2);
            p2 = new Paragraph(GetFinalPhrase(data.billItems[i].product.Description, 8, false, textHelperColor));
            cellItemsName.AddElement(p2);
            cellItemsName.HorizontalAlignment = Element.ALIGN_LEFT;
            cellItemsName.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsName.Border = Rectangle.NO_BORDER;
            itemsTable.AddCell(cellItemsName);
            cellItemsQty = new PdfPCell(new Phrase(data.billItems[i].Quantity.ToString(), normalSmallText));
            cellItemsQty.PaddingTop = paddingTop;
            cellItemsQty.HorizontalAlignment = Element.ALIGN_CENTER;
            cellItemsQty.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsQty.Border = Rectangle.NO_BORDER;
            itemsTable.AddCell(cellItemsQty);
            if (localInvoiceSettings.includeBatchName)
            {

                PdfPCell cellItemsBatch = new PdfPCell(new Phrase("-", normalSmallText));
                // The batch cell shows "-" unless the product has a batch dictionary containing
                // the item's batchId. In that case it shows that batch's name.
                if (data.billItems[i].product.batches != null && data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId))
                {
                    cellItemsBatch = new PdfPCell(GetFinalPhrase(data.billItems[i].product.batches[data.billItems[i].batchId].batchName, 10, false, textPrimaryColor));
                }
                cellItemsBatch.PaddingTop = paddingTop;
                cellItemsBatch.HorizontalAlignment = Element.ALIGN_CENTER;
                cellItemsBatch.VerticalAlignment = Element.ALIGN_CENTER;
                cellItemsBatch.Border = Rectangle.NO_BORDER;
                itemsTable.AddCell(cellItemsBatch);
            }
            if (localInvoiceSettings.includeHSNCode)
            {
                PdfPCell cellItemsHSNCode = new PdfPCell(new Phrase(data.billItems[i].product.HSNCode, normalSmallText));
                cellItemsHSNCode.PaddingTop = paddingTop;
                cellItemsHSNCode.HorizontalAlignment = Element.ALIGN_CENTER;
                cellItemsHSNCode.VerticalAlignment = Element.ALIGN_CENTER;
                cellItemsHSNCode.Border = Rectangle.NO_BORDER;
                itemsTable.AddCell(cellItemsHSNCode);
            }
            if (localInvoiceSettings.includeExpiryDate)
            {
                // A batchId of "0" takes the product's own expiry date and shows "Default Expiry
                // Date" as "-". Any other batchId looks up the batch's expiryDate and falls back
                // to "-" if the batch is missing.
                if (data.billItems[i].batchId == "0")
                {
                    string productExpiryDate = data.billItems[i].product.ExpiryDate;
                    if (productExpiryDate == "Default Expiry Date")
                    {
                        productExpiryDate = "-";
                    }
                    PdfPCell cellItemsExpiry = new PdfPCell(new Phrase(productExpiryDate, normalSmallText));
                    cellItemsExpiry.PaddingTop = paddingTop;
                    cellItemsExpiry.HorizontalAlignment = Element.ALIGN_CENTER;
                    cellItemsExpiry.VerticalAlignment = Element.ALIGN_CENTER;
                    cellItemsExpiry.Border = Rectangle.NO_BORDER;
                    itemsTable.AddCell(cellItemsExpiry);
                }
                else
                {
                    string batchExpiry = data.billItems[i].product.batches != null && data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId) ? data.billItems[i].product.batches[data.billItems[i].batchId].expiryDate : "-";
                    PdfPCell cellItemsExpiry = new PdfPCell(new Phrase(batchExpiry, normalSmallText));
                    cellItemsExpiry.PaddingTop = paddingTop;
                    cellItemsExpiry.HorizontalAlignment = Element.ALIGN_CENTER;
                    cellItemsExpiry.VerticalAlignment = Element.ALIGN_CENTER;
                    cellItemsExpiry.Border = Rectangle.NO_BORDER;
                    itemsTable.AddCell(cellItemsExpiry);
                }
            }

            // Rate per item is the price less the discount. For example, price 118 with
            // discountedAmount 0 shows 118.
            cellItemsRated = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].price - data.billItems[i].discountedAmount), normalSmallText));
            cellItemsRated.PaddingTop = paddingTop;
            cellItemsRated.HorizontalAlignment = Element.ALIGN_CENTER;
            cellItemsRated.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsRated.Border = Rectangle.NO_BORDER;
            itemsTable.AddCell(cellItemsRated);
            // The taxable value is the per-unit taxableAmount times quantity. For example, 100 × 2
            // = 200.
            cellItemsTaxableAmt = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].taxableAmount * data.billItems[i].Quantity), normalSmallText));
            cellItemsTaxableAmt.PaddingTop = paddingTop;
            cellItemsTaxableAmt.HorizontalAlignment = Element.ALIGN_CENTER;
            cellItemsTaxableAmt.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsTaxableAmt.Border = Rectangle.NO_BORDER;
            itemsTable.AddCell(cellItemsTaxableAmt);
            cellItemsTax = new PdfPCell();
            // Taxes are worked out as the discounted line price minus the taxable value. For
            // example, (118 − 0) × 2 − 100 × 2 = 36.
            Paragraph p = new Paragraph(new Phrase(FormatCurrencyWithCommas((data.billItems[i].price - data.billItems[i].discountedAmount) * data.billItems[i].Quantity - data.billItems[i].taxableAmount * data.billItems[i].Quantity), normalSmallText));
            p.PaddingTop = paddingTop;
            p.Alignment = Element.ALIGN_CENTER;
            cellItemsTax.AddElement(p);
            // Sales-side types, and products whose purchaseGst is −1, show cgst + sgst as the GST
            // rate. For example, cgst 9 and sgst 9 give "Gst:18%", and a cess of 12 makes it
            // "Gst:18% Cess12%". Other purchase-side bills show purchaseGst and purchaseCESS
            // instead.
            if (ifCalledDirectPurchaseBill || data.billItems[i].product.purchaseGst == -1)
            {
                string gstLine = "Gst:" + (data.billItems[i].product.cgst + data.billItems[i].product.sgst).ToString() + "%";
                if (data.billItems[i].product.cess != 0)
                {
                    gstLine = gstLine + " Cess" + data.billItems[i].product.cess.ToString() + "%";
                }
                p = new Paragraph(new Phrase(gstLine, helperText));
                p.Alignment = Element.ALIGN_CENTER;
                cellItemsTax.AddElement(p);
            }
            else
            {
                string gstLine = "";
                gstLine = "Gst:" + data.billItems[i].product.purchaseGst.ToString() + "%";
                if (data.billItems[i].product.purchaseCESS != 0)
                {
                    gstLine = gstLine + " Cess" + data.billItems[i].product.purchaseCESS.ToString() + "%";
                }
                p = new Paragraph(new Phrase(gstLine, helperText));
                p.Alignment = Element.ALIGN_CENTER;
                cellItemsTax.AddElement(p);
            }

            cellItemsTax.HorizontalAlignment = Element.ALIGN_CENTER;
            cellItemsTax.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsTax.Border = Rectangle.NO_BORDER;
            itemsTable.AddCell(cellItemsTax);
            // The line total is the item's stored totalPrice, as is. It is not recomputed from the
            // rate and quantity shown.
            cellItemsTotal = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].totalPrice), normalSmallText));
            cellItemsTotal.PaddingTop = paddingTop;
            cellItemsTotal.PaddingRight = 6.5f;
            cellItemsTotal.VerticalAlignment = Element.ALIGN_CENTER;
            cellItemsTotal.HorizontalAlignment = Element.ALIGN_RIGHT;
            cellItemsTotal.Border = Rectangle.NO_BORDER;
            itemsTable.AddCell(cellItemsTotal);
        }

        // The footer row reuses one empty, theme-coloured cell for every column except the last.
        // That means 3 + the enabled optional columns + 3 cells, followed by the grand total cell,
        // so the row has exactly one cell per column.
        PdfPCell cellBill = new PdfPCell();
        cellBill.PaddingTop = paddingTop;
        cellBill.MinimumHeight = 26f;
        cellBill.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellBill.BackgroundColor = colorTheme;
        cellBill.BorderColor = textBodyColor;
        itemsTable.AddCell(cellBill);

        itemsTable.AddCell(cellBill);
        itemsTable.AddCell(cellBill);

        if (localInvoiceSettings.includeBatchName)
        {
            itemsTable.AddCell(cellBill);
        }
        if (localInvoiceSettings.includeHSNCode)
        {
            itemsTable.AddCell(cellBill);
        }
        if (localInvoiceSettings.includeExpiryDate)
        {
            itemsTable.AddCell(cellBill);
        }
        itemsTable.AddCell(cellBill);
        itemsTable.AddCell(cellBill);
        itemsTable.AddCell(cellBill);

        // The grand total in the last column is data.TotalAmount.
        PdfPCell cellMoneyBill = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.TotalAmount), tableHeadersText));
        cellMoneyBill.PaddingTop = paddingTop;
        cellMoneyBill.PaddingRight = 6.5f;
        cellMoneyBill.VerticalAlignment = Element.ALIGN_CENTER;
        cellMoneyBill.HorizontalAlignment = Element.ALIGN_RIGHT;
        cellMoneyBill.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        cellMoneyBill.BackgroundColor = colorTheme;
        cellMoneyBill.BorderColor = textBodyColor;
        itemsTable.AddCell(cellMoneyBill);


        document.Add(itemsTable);
        document.Add(paragraph6);


        // The bottom section splits 2:1. The left cell holds the terms and optional signature, and
        // the right cell holds the amount summary and the amounts in words.
        PdfPTable tablesTotals = new PdfPTable(new[] { 2f, 1f });

        tablesTotals.WidthPercentage = 100;
        PdfPCell firstTableCell = new PdfPCell();
        firstTableCell.PaddingLeft = 14.875f;
        firstTableCell.Border = 0;
        Paragraph terms = new Paragraph(new Phrase("Terms of Invoice", boldTitleText));
        firstTableCell.AddElement(terms);
        terms = new Paragraph(GetFinalPhrase(data.TermsOfInvoice, 10, false, textPrimaryColor));
        firstTableCell.AddElement(terms);

        PdfPCell sigCell = new PdfPCell();
        sigCell.Border = 0;
        // The signature image is decoded from Base64, scaled to the same logo preview size and
        // placed under the terms with a caption. If decoding or loading fails, the error is logged
        // and the terms appear without it.
        if (localInvoiceSettings.includeSignature && localInvoiceSettings.signatureImage != string.Empty)
        {
            try
            {
                sigCell.AddElement(paragraph6);

                sigCell = new PdfPCell();
                sigCell.Border = 0;
                Image printImage = Image.GetInstance(Convert.FromBase64String(localInvoiceSettings.signatureImage));
                float maxSpriteWidth = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.x;
                float maxSpriteHeight = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.y;
                printImage.ScaleToFit(maxSpriteWidth, maxSpriteHeight);
                firstTableCell.AddElement(printImage);
                sigCell.HorizontalAlignment = Element.ALIGN_LEFT;

                Paragraph signTerms = new Paragraph(new Phrase("Signature and Stamp of Authority", normalSmallText));
                firstTableCell.AddElement(signTerms);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        tablesTotals.AddCell(firstTableCell);

        PdfPCell secondTableCell = new PdfPCell();
        secondTableCell.Border = 0;

        PdfPTable secondTableTable = new PdfPTable(2);
        secondTableTable.WidthPercentage = 100;

        double taxableAmount = 0;
        double cgst = 0;
        double sgst = 0;
        double cess = 0;

        // Sums over all items: taxable value, and CGST, SGST and cess as taxable value × rate /
        // 100. For example, 100 × 2 at cgst 9 adds 18. These sums feed the taxable amount row, the
        // check for showing cess and the taxes-in-words line.
        for (int i = 0; i < data.billItems.Length; i++)
        {
            taxableAmount = taxableAmount + data.billItems[i].taxableAmount * data.billItems[i].Quantity;
            cgst = cgst + data.billItems[i].taxableAmount * (data.billItems[i].product.cgst / 100) * data.billItems[i].Quantity;
            sgst = sgst + data.billItems[i].taxableAmount * (data.billItems[i].product.sgst / 100) * data.billItems[i].Quantity;
            cess = cess + data.billItems[i].taxableAmount * (data.billItems[i].product.cess / 100) * data.billItems[i].Quantity;
        }

        PdfPCell castCellTbl = new PdfPCell(new Phrase("Taxable amount :", normalSmallText));
        castCellTbl.MinimumHeight = 18f;
        castCellTbl.Border = 0;
        // Summary amounts are prefixed with the currency symbol from ApplicationManager.
        PdfPCell gstinCellTbl = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(taxableAmount), normalSmallText));
        gstinCellTbl.Border = 0;
        secondTableTable.AddCell(castCellTbl);
        secondTableTable.AddCell(gstinCellTbl);

        // When the place of supply equals the customer's shipping state, CGST and SGST are shown
        // as separate rows. Otherwise one IGST row shows data.SGST + data.CGST, for example 90 +
        // 90 = 180. These rows print the bill's stored CGST/SGST values, not the sums computed
        // above.
        if (localInvoiceSettings.placeOfSupply == customerDetails.address.StateShipping)
        {
            castCellTbl = new PdfPCell(new Phrase("CGST :", normalSmallText));
            castCellTbl.MinimumHeight = 18f;
            castCellTbl.Border = 0;
            gstinCellTbl = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(data.CGST), normalSmallText));
            gstinCellTbl.Border = 0;
            secondTableTable.AddCell(castCellTbl);
            secondTableTable.AddCell(gstinCellTbl);
            castCellTbl = new PdfPCell(new Phrase("SGST :", normalSmallText));
            castCellTbl.MinimumHeight = 18f;
            castCellTbl.Border = (cess == 0 ? Rectangle.BOTTOM_BORDER : Rectangle.NO_BORDER); ;
            gstinCellTbl = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(data.SGST), normalSmallText));

        }
        else
        {
            castCellTbl = new PdfPCell(new Phrase("IGST :", normalSmallText));
            castCellTbl.Border = (cess == 0 ? Rectangle.BOTTOM_BORDER : Rectangle.NO_BORDER); ;
            castCellTbl.MinimumHeight = 18f;
            castCellTbl.Border = 0;
            gstinCellTbl = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(data.SGST + data.CGST), normalSmallText));
            gstinCellTbl.Border = 0;
        }
        // Each branch leaves its last label/value pair (SGST or IGST) to be added here. With no
        // cess, the value cell gets a bottom border so a line sits above TOTAL. With cess, the
        // CESS row below carries that border instead.
        gstinCellTbl.Border = (cess == 0 ? Rectangle.BOTTOM_BORDER : Rectangle.NO_BORDER); ;
        secondTableTable.AddCell(castCellTbl);
        secondTableTable.AddCell(gstinCellTbl);
        // The CESS row appears only when the computed cess sum is non-zero. The amount it shows is
        // the bill's stored data.CESS.
        if (cess != 0)
        {
            castCellTbl = new PdfPCell(new Phrase("CESS :", normalSmallText));
            castCellTbl.MinimumHeight = 18f;
            castCellTbl.Border = Rectangle.BOTTOM_BORDER;
            castCellTbl.BorderColor = textBodyColor;
            gstinCellTbl = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(data.CESS), normalSmallText));
            gstinCellTbl.Border = Rectangle.BOTTOM_BORDER;
            gstinCellTbl.BorderColor = textBodyColor;
            secondTableTable.AddCell(castCellTbl);
            secondTableTable.AddCell(gstinCellTbl);
        }
        castCellTbl = new PdfPCell(new Phrase("TOTAL :", normalSmallText));
        castCellTbl.MinimumHeight = 18f;
        castCellTbl.Border = 0;
        gstinCellTbl = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(data.TotalAmount), normalSmallText));
        gstinCellTbl.Border = 0;
        secondTableTable.AddCell(castCellTbl);
        secondTableTable.AddCell(gstinCellTbl);
        // For non-short bills, the received (or paid) amount and the amount due are shown. With
        // TotalAmount 1000 and netDue 250, a sales bill shows 750 received and 250 due. A
        // PurchaseBill or CreditNote shows 1000 + netDue as paid.
        if (!isSortBill)
        {
            castCellTbl = new PdfPCell(new Phrase(ifNetDueTrue ? "Amount received :" : "Amount paid :", normalSmallText));
            castCellTbl.MinimumHeight = 18f;
            castCellTbl.Border = 0;
            gstinCellTbl = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(ifNetDueTrue ? data.TotalAmount - data.netDue : data.TotalAmount + data.netDue), normalSmallText));
            gstinCellTbl.Border = 0;
            secondTableTable.AddCell(castCellTbl);
            secondTableTable.AddCell(gstinCellTbl);
            castCellTbl = new PdfPCell(new Phrase("Amount Due :", normalSmallText));
            castCellTbl.MinimumHeight = 18f;
            castCellTbl.Border = 0;
            gstinCellTbl = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + FormatCurrencyWithCommas(data.netDue), normalSmallText));
            gstinCellTbl.Border = 0;
            secondTableTable.AddCell(castCellTbl);
            secondTableTable.AddCell(gstinCellTbl);
        }

        secondTableCell.AddElement(secondTableTable);

        secondTableCell.AddElement(paragraph6);
        Paragraph taxesinwords = new Paragraph(new Phrase("Taxes (in words)", boldTitleText));
        secondTableCell.AddElement(taxesinwords);

        // Taxes in words use the computed cgst + sgst + cess, for example 18 + 18 + 0 = 36. The
        // total in words uses data.TotalAmount.
        taxesinwords = new Paragraph(new Phrase(ConvertAmountToWords(sgst + cgst + cess), normalSmallText));
        secondTableCell.AddElement(taxesinwords);
        secondTableCell.AddElement(paragraph6);
        Paragraph totalinword = new Paragraph(new Phrase("Total (in words)", boldTitleText));
        secondTableCell.AddElement(totalinword);
        totalinword = new Paragraph(new Phrase(ConvertAmountToWords(data.TotalAmount), normalSmallText));
        secondTableCell.AddElement(totalinword);

        tablesTotals.AddCell(secondTableCell);

        document.Add(tablesTotals);
        // When enabled, a centred bold line "Subject to <jurisdictionName>" follows the summary.
        if (localInvoiceSettings.showJurisdiction)
        {
            paragraph6 = new Paragraph(new Phrase("Subject to " + localInvoiceSettings.jurisdictionName, boldTitleText));
            paragraph6.Alignment = Element.ALIGN_CENTER;
            document.Add(paragraph6);
        }

        // Closing the document writes the final PDF structure; the file is not a readable PDF
        // until this runs. The writer and the file stream are then closed in that order.
        document.Close();
        writer.Close();
        fileStream.Close();
    }
}
