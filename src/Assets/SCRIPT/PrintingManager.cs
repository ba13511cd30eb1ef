/*
 * Builds a PDF e-invoice for one bill and opens it in the in-app viewer. PrintEInvoice writes
 * every section in top-to-bottom order: title, the reference block with its QR code, seller and
 * invoice details, buyer and consignee, the item table and its totals row, a GST summary grouped
 * by rate, total in words with optional payment info, terms and signature, and jurisdiction.
 * Layout switches come from InvoiceSettings, seller data from SettingsPage.instance, bank accounts
 * from BankingPage.instance, and unit short forms from AddProduct.instance. The output path is
 * stored in the shared path field before the file is written, and the viewer only receives it
 * after the document, writer and stream are closed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using iTextSharp.text.pdf;
using iTextSharp.text;
using Newtonsoft.Json;
using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;


using static GenerateEinvoicing;
public partial class PrintingManager : MonoBehaviour
{
    /// <summary>
    /// Renders the invoice in one synchronous pass and overwrites any earlier PDF for the same
    /// billID. IRNResponse must carry data with Irn, AckNo, AckDt and SignedQRCode, because they
    /// are read before any file work starts. EWayBillNumber is printed only when it is not the
    /// empty string. Buyer, consignee and tax columns are taken from customerDetails, while the
    /// city and state lines read data.customerDetails. Any exception thrown outside the two logo
    /// and signature try blocks leaves the file stream open and the viewer never called.
    /// </summary>
    public void PrintEInvoice(BillData data, CustomerPersonalDetails customerDetails, InvoiceSettings invoiceSettings, InvoiceResponse IRNResponse,string EWayBillNumber)
    {
        string textIRN = IRNResponse.data.Irn;
        // The QR image is generated from the signed QR payload as a Unity texture. It is converted
        // to PNG bytes later, when it is placed next to the reference numbers.
        Texture2D textTextureIRN = BarcodeGenerator.GenerateQRCode(IRNResponse.data.SignedQRCode);
        InvoiceSettings tempSettingsBill = invoiceSettings;
        // Seller name, GSTIN, address, licenses, city and UPI id all come from the settings page
        // singleton, not from the bill. That singleton must therefore exist when this method runs.
        BusinessDetails tempBusinessDetais = SettingsPage.instance.businessDetails;

        // path is a class field, not a local. It is built in two steps, folder first and then file
        // name, and the final value is what the viewer opens at the end.
        path = Application.persistentDataPath + "/Bills/";
        

        // The Bills folder is created on first use so the FileStream below does not fail on a
        // missing directory.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);

        }
        // The file name is billID followed by "E_Invoice.pdf", with no separator. For example,
        // bill "B12" gives ".../Bills/B12E_Invoice.pdf", so each bill keeps exactly one e-invoice
        // file.
        path = path + data.billID + "E_Invoice.pdf";

        // An older PDF for the same bill is removed, so every call writes a fresh file.
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
        // Margins are 30 points left and right and 10 points top and bottom. The height
        // calculation further down subtracts these same top and bottom margins.
        Document doc = new Document(VerticalA4, 30, 30, 10, 10);

        // The writer has to be bound to the document before Open. It is also queried later through
        // GetVerticalPosition to measure how much page height the tables have used.
        PdfWriter writer = PdfWriter.GetInstance(doc, fs);

        doc.Open();
        doc.NewPage();

        // The theme colour fills header and total cells. Its alpha is always forced to fully
        // opaque.
        BaseColor ColorTheme = new BaseColor(tempSettingsBill.ColorTheme.r, tempSettingsBill.ColorTheme.g, tempSettingsBill.ColorTheme.b, 1f);

        BaseColor standardBlack = new BaseColor(tempSettingsBill.SecondaryFontColor.r, tempSettingsBill.SecondaryFontColor.g, tempSettingsBill.SecondaryFontColor.b, 1);
        BaseColor leftTop1Color = new BaseColor(tempSettingsBill.PrimaryFontColor.r, tempSettingsBill.PrimaryFontColor.g, tempSettingsBill.PrimaryFontColor.b, 1);
        // Lightens the primary font colour by 0.35 per channel, capped at 1. For example, a
        // primary of (0.5, 0.2, 0.9) becomes (0.85, 0.55, 1.0). It is used for item descriptions
        // and the small GST rate text.
        BaseColor shadowColorOfQuantity = new BaseColor(Mathf.Min(tempSettingsBill.PrimaryFontColor.r + 0.35f, 1f), Mathf.Min(tempSettingsBill.PrimaryFontColor.g + 0.35f, 1f), Mathf.Min(tempSettingsBill.PrimaryFontColor.b + 0.35f, 1f), 1);

        // These fonts cover literal labels. Most data text instead goes through GetFinalPhrase
        // with an explicit size, bold flag and colour.
        Font brandFont = FontFactory.GetFont("Helvetica-Bold", 12, leftTop1Color);
        Font normalFont12 = FontFactory.GetFont("Helvetica", 10, leftTop1Color);
        Font extraSmallFont12 = FontFactory.GetFont("Helvetica", 8, shadowColorOfQuantity);
        Font headerKeyFont = FontFactory.GetFont("Helvetica", 12, leftTop1Color);
        Font capText = FontFactory.GetFont("Helvetica-Bold", 20, standardBlack);
        Font headerFont = FontFactory.GetFont("Helvetica", 10, standardBlack);

        #region Headers1
        // Only "SalesInvoice" gets the fixed title "E-Invoice". Every other bill type prints its
        // raw BillType string as the title.
        if (data.BillType == "SalesInvoice")
        {
            Paragraph brandParagraph = new Paragraph(new Phrase("E-Invoice", brandFont));
            brandParagraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(brandParagraph);
        }
        else
        {
            Paragraph brandParagraph = new Paragraph(new Phrase(data.BillType, brandFont));
            brandParagraph.Alignment = Element.ALIGN_CENTER;
            doc.Add(brandParagraph);
        }

        // A single-space paragraph serves as a reusable blank line. The same instance is added
        // again in several places further down.
        Paragraph gap1 = new Paragraph(new Phrase(" ", normalFont12));

        doc.Add(gap1);

        // The reference block is split 3:1: text on the left, the signed QR code on the right.
        PdfPTable topTableTwoHalf = new PdfPTable(new float[] { 3f, 1f });
        topTableTwoHalf.WidthPercentage = 100;

        PdfPCell toptable26 = new PdfPCell();
        toptable26.AddElement(new Paragraph(("IRN No : " + textIRN), normalFont12));
        toptable26.AddElement(new Paragraph(("Ack No : " + IRNResponse.data.AckNo), normalFont12));
        toptable26.AddElement(new Paragraph(("Ack Date : " + IRNResponse.data.AckDt), normalFont12));
        // The comparison is with string.Empty only. A null number would still add the line with
        // nothing after the label.
        if(EWayBillNumber != string.Empty)
        {
            toptable26.AddElement(new Paragraph(("E-Way Bill No : " + EWayBillNumber), normalFont12));
        }

        toptable26.Border = PdfPCell.NO_BORDER;
        topTableTwoHalf.AddCell(toptable26);

        toptable26 = new PdfPCell();
        toptable26.HorizontalAlignment = Element.ALIGN_CENTER;
        toptable26.Border = PdfPCell.NO_BORDER;
        // EncodeToPNG turns the Unity texture into bytes iTextSharp can load. ScaleToFit then caps
        // the QR at 120 by 120 points while keeping its aspect ratio.
        Image QRImageIRN = iTextSharp.text.Image.GetInstance(textTextureIRN.EncodeToPNG());
        
        QRImageIRN.ScaleToFit(120, 120);
        QRImageIRN.Alignment = Element.ALIGN_CENTER;
        toptable26.AddElement(QRImageIRN);
        topTableTwoHalf.AddCell(toptable26);
        
        doc.Add(topTableTwoHalf);

        // An equal two-column row: the seller block (with optional logo) on the left and the
        // invoice ID, number and date on the right.
        PdfPTable table66 = new PdfPTable(new float[] { 2f, 2f });
        table66.WidthPercentage = 100;

        PdfPCell LeftContent666 = new PdfPCell();

        LeftContent666.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;

        // The inner seller table gets a 1-wide logo column before the 3-wide text column only when
        // a logo is enabled and its base64 string is non-empty. The logo branch below must then
        // add exactly one cell to fill that column.
        List<float> widths12 = new List<float>();
        if (tempSettingsBill.includeLogo && tempSettingsBill.logoImage != string.Empty)
        {
            widths12.Add(1f);
        }
        widths12.Add(3f);
        PdfPTable LeftPartTable = new PdfPTable(widths12.ToArray());
        LeftPartTable.WidthPercentage = 100;

        // Purchase-side documents (PurchaseBill, DebitNote, PurchaseOrder) set this to false. That
        // switches the party headings to "Seller"/"Dispatch From" and lets the tax figures use the
        // product's purchase GST instead of its sales rates.
        bool showBuyerDetails = true;
        if (data.BillType == "PurchaseBill" || data.BillType == "DebitNote" || data.BillType == "PurchaseOrder")
        {
            showBuyerDetails = false;
        }

        if (tempSettingsBill.includeLogo && tempSettingsBill.logoImage != string.Empty)
        {
            try
            {
                PdfPCell logotable = new PdfPCell();

                // The logo is decoded from base64 and scaled to the on-screen size of the first
                // logo image on the settings page. Those UI sizes are used directly as PDF points.
                Image img = Image.GetInstance(Convert.FromBase64String(tempSettingsBill.logoImage));
                float sizeX = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.x;
                float sizeY = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.y;
                img.ScaleToFit(sizeX, sizeY);

                logotable.AddElement(img);

                logotable.Border = PdfPCell.NO_BORDER;
                logotable.HorizontalAlignment = Element.ALIGN_CENTER;
                LeftPartTable.AddCell(logotable);

            }

            catch (Exception e)
            {
                Debug.LogError(e.Message);
                // If decoding or scaling fails, an empty borderless cell is added instead. This
                // keeps the logo column filled so the seller text still lands in its own column.
                LeftPartTable.AddCell(new PdfPCell { Border = PdfPCell.NO_BORDER });
            }

        }

        PdfPCell SellerTable = new PdfPCell();
        SellerTable.PaddingLeft = 10;
        if (tempSettingsBill.includeLogo && tempSettingsBill.logoImage != string.Empty)
        {
            SellerTable.Border = PdfPCell.NO_BORDER;
        }
        else
        {
            SellerTable.Border = PdfPCell.NO_BORDER;
        }

        // A two-column label/value table (1.2 : 4) for GSTIN, address and state. Each row is added
        // only when its source value is present or enabled, so the table can end up empty.
        PdfPTable table67 = new PdfPTable(new float[] { 1.2f, 4f });
        table67.WidthPercentage = 100;

        Paragraph sellerNameHeading = new Paragraph(GetFinalPhrase(tempBusinessDetais.BusinessName, 12, true, leftTop1Color));
        SellerTable.AddElement(sellerNameHeading);
        if (tempBusinessDetais.GSTIN != string.Empty)
        {
            PdfPCell gstinheadtable67 = new PdfPCell(new Phrase("GSTIN:", normalFont12));
            gstinheadtable67.Border = PdfPCell.NO_BORDER;
            PdfPCell gstintable67 = new PdfPCell(new Phrase(tempBusinessDetais.GSTIN, normalFont12));
            gstintable67.Border = PdfPCell.NO_BORDER;
            table67.AddCell(gstinheadtable67);
            table67.AddCell(gstintable67);
        }

        if (tempBusinessDetais.BillingAddress != string.Empty)
        {
            PdfPCell addressheadtable67 = new PdfPCell(new Phrase("Address:", normalFont12));
            addressheadtable67.Border = PdfPCell.NO_BORDER;
            // The address value joins BillingAddress, pinCode and City with ", " in that order.
            // Only BillingAddress is checked for emptiness.
            PdfPCell addresstable67 = new PdfPCell(GetFinalPhrase(tempBusinessDetais.BillingAddress + ", " + tempBusinessDetais.pinCode + ", " + tempBusinessDetais.City, 10f, false, leftTop1Color));
            addresstable67.Border = PdfPCell.NO_BORDER;
            table67.AddCell(addressheadtable67);
            table67.AddCell(addresstable67);
        }

        // The state row shows the configured place of supply, not a field from the business
        // details.
        if (tempSettingsBill.includePOS)
        {
            PdfPCell stateheadtable67 = new PdfPCell(new Phrase("State:", normalFont12));
            stateheadtable67.Border = PdfPCell.NO_BORDER;
            PdfPCell statetable67 = new PdfPCell(new Phrase(tempSettingsBill.placeOfSupply, normalFont12));
            statetable67.Border = PdfPCell.NO_BORDER;
            table67.AddCell(stateheadtable67);
            table67.AddCell(statetable67);
        }

        SellerTable.AddElement(table67);

        // The license string is split on commas and each piece is printed as its own line, with
        // surrounding spaces kept. For example, "A, B" gives "A" and " B".
        if (tempBusinessDetais.License != null && tempBusinessDetais.License.Length >0)
        {
            

            string[] licensesArray = tempBusinessDetais.License.Split(",");

            for (int i = 0; i < licensesArray.Length; i++)
            {
                Paragraph licenseInfo = new Paragraph(GetFinalPhrase(licensesArray[i], 10, false, leftTop1Color));
                SellerTable.AddElement(licenseInfo);
            }
        }

        LeftPartTable.AddCell(SellerTable);
        // The seller cell has top, left and right borders but no bottom border, so it visually
        // joins the buyer row added below.
        LeftContent666.AddElement(LeftPartTable);


        table66.AddCell(LeftContent666);


        PdfPCell InvoiceTable = new PdfPCell();

        InvoiceTable.Border = PdfPCell.TOP_BORDER | PdfPCell.RIGHT_BORDER;

        InvoiceTable.PaddingTop = 15;

        // The invoice detail table has a locked width of 180 points and is centred inside its
        // cell, so its width does not follow the page width.
        PdfPTable ITable = new PdfPTable(new float[] { 2f, 3f });
        ITable.TotalWidth = 180f;
        ITable.LockedWidth = true;
        ITable.HorizontalAlignment = Element.ALIGN_CENTER;

        PdfPCell billingidtable = new PdfPCell(GetFinalPhrase("Invoice ID:", 10f, true, leftTop1Color));
        billingidtable.Border = PdfPCell.NO_BORDER;
        ITable.AddCell(billingidtable);

        PdfPCell billingidNum = new PdfPCell(new Phrase(data.billID, normalFont12)); ;
        billingidNum.Border = PdfPCell.NO_BORDER;
        ITable.AddCell(billingidNum);

        PdfPCell invoiceidtable = new PdfPCell(GetFinalPhrase("Invoice No:", 10f, true, leftTop1Color));
        invoiceidtable.Border = PdfPCell.NO_BORDER;
        ITable.AddCell(invoiceidtable);

        // The displayed number is BillNumberPrefix concatenated directly with invoiceNumber. For
        // example, prefix "INV-" and number 42 show "INV-42".
        PdfPCell invoiceidNum = new PdfPCell(new Phrase(invoiceSettings.BillNumberPrefix + data.invoiceNumber, normalFont12)); ;
        invoiceidNum.Border = PdfPCell.NO_BORDER;
        ITable.AddCell(invoiceidNum);

        // The original invoice number row appears only when that field is not the empty string.
        if (data.originalInvoiceNumber != string.Empty)
        {
            invoiceidtable = new PdfPCell(GetFinalPhrase("Original Invoice No:", 10f, true, leftTop1Color));
            invoiceidtable.Border = PdfPCell.NO_BORDER;
            ITable.AddCell(invoiceidtable);

            invoiceidNum = new PdfPCell(new Phrase(data.originalInvoiceNumber, normalFont12)); ;
            invoiceidNum.Border = PdfPCell.NO_BORDER;
            ITable.AddCell(invoiceidNum);
        }

        PdfPCell invoicedatetable = new PdfPCell(GetFinalPhrase("Date:", 10f, true, leftTop1Color));
        invoicedatetable.Border = PdfPCell.NO_BORDER;
        ITable.AddCell(invoicedatetable);

        PdfPCell invoicedateNum = new PdfPCell(new Phrase(data.Date, normalFont12)); ;
        invoicedateNum.Border = PdfPCell.NO_BORDER;
        ITable.AddCell(invoicedateNum);


        InvoiceTable.AddElement(ITable);

        table66.AddCell(InvoiceTable);

        doc.Add(table66);
        #endregion
        #region Content

        // The buyer row always has bill-to and ship-to columns. A third equal column is added when
        // the bill has additional fields or, failing that, e-way bill details. The cell-adding
        // branches further down test the same two conditions in the same order, so the cell count
        // matches the column count.
        List<float> widths1 = new List<float>();
        widths1.Add(1f);
        widths1.Add(1f);


        if (data.additionalFields != null && data.additionalFields.Length != 0)
        {
            widths1.Add(1f);
        }
        else if (data.Einvoice != null && data.Einvoice.request.EwbDtls != null)
        {
            widths1.Add(1f);
        }

        PdfPTable BuyerSheet = new PdfPTable(widths1.ToArray());
        BuyerSheet.WidthPercentage = 100;

        PdfPCell Buyer = new PdfPCell();

        Buyer.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
        Buyer.PaddingLeft = 10;

        // The heading and party meaning flip with showBuyerDetails. The party data itself is still
        // read from customerDetails in both cases.
        Paragraph buyerHearder = new Paragraph(new Phrase(showBuyerDetails ? "Buyer (bill to)" : "Seller (bill from)", brandFont));
        Buyer.AddElement(buyerHearder);
        Paragraph buyerName = new Paragraph(GetFinalPhrase(customerDetails.Name, 12, false, leftTop1Color));
        Buyer.AddElement(buyerName);
        Paragraph buyerAddress = new Paragraph(GetFinalPhrase(customerDetails.address.BillingAddressLine1, 10, false, leftTop1Color));
        Buyer.AddElement(buyerAddress);
        // The city and state lines read data.customerDetails, while the name, address line, phone
        // and GSTIN read the customerDetails argument. Both objects must therefore be populated.
        buyerAddress = new Paragraph(new Phrase("City : " + data.customerDetails.address.BillingCity, normalFont12));
        Buyer.AddElement(buyerAddress);
        Paragraph buyerPhone = new Paragraph(GetFinalPhrase("Mobile : " + customerDetails.phoneNumber, 10, false, leftTop1Color));
        Buyer.AddElement(buyerPhone);
        if (customerDetails.Gstin != string.Empty)
        {
            Paragraph bugstin = new Paragraph(new Phrase("GSTIN : " + customerDetails.Gstin, normalFont12));
            Buyer.AddElement(bugstin);
        }
        Paragraph buystate = new Paragraph(new Phrase("State : " + data.customerDetails.address.StateBilling, normalFont12));
        Buyer.AddElement(buystate);

        // Every custom customer field is printed as "key : value", in the order the collection
        // enumerates.
        if (customerDetails.CustomerAdditionalFields != null && customerDetails.CustomerAdditionalFields.Count != 0)
        {
            foreach (KeyValuePair<string, string> field in customerDetails.CustomerAdditionalFields)
            {
                var fieldParagraph = new Paragraph(GetFinalPhrase(field.Key + " : " + field.Value, 10, false, leftTop1Color));

                Buyer.AddElement(fieldParagraph);
            }

        }


        // The shared blank paragraph pads the bottom of the bill-to cell.
        Buyer.AddElement(gap1);

        BuyerSheet.AddCell(Buyer);
        Buyer = new PdfPCell();

        Buyer.Border = PdfPCell.TOP_BORDER | PdfPCell.RIGHT_BORDER;
        Buyer.PaddingLeft = 10;

        // The consignee column prints shipping name, phone, address line, city and state. It has
        // no GSTIN line.
        buyerHearder = new Paragraph(new Phrase(showBuyerDetails ? "Cosignee (Ship to)" : "Cosignee (Dispatch From)", brandFont));
        Buyer.AddElement(buyerHearder);
        buyerName = new Paragraph(GetFinalPhrase(customerDetails.address.shippingName, 12, false, leftTop1Color));
        Buyer.AddElement(buyerName);
        buyerPhone = new Paragraph(GetFinalPhrase("Mobile : " + customerDetails.address.shippingPhone, 10, false, leftTop1Color));
        Buyer.AddElement(buyerPhone);
        buyerAddress = new Paragraph(GetFinalPhrase(customerDetails.address.ShippingAddressLine1, 10, false, leftTop1Color));
        Buyer.AddElement(buyerAddress);
        buyerAddress = new Paragraph(GetFinalPhrase("City : " + customerDetails.address.ShippingCity, 10, false, leftTop1Color));
        Buyer.AddElement(buyerAddress);
        buystate = new Paragraph(new Phrase("State : " + data.customerDetails.address.StateShipping, normalFont12));
        Buyer.AddElement(buystate);
        BuyerSheet.AddCell(Buyer);

        // When both additional fields and e-way details exist, the dispatch lines are appended to
        // the same third cell after the custom fields. This keeps the row at exactly three cells.
        if (data.additionalFields != null && data.additionalFields.Length != 0)
        {

            Buyer = new PdfPCell();

            Buyer.Border = PdfPCell.TOP_BORDER | PdfPCell.RIGHT_BORDER;
            Buyer.PaddingLeft = 10;

            for (int i = 0; i < data.additionalFields.Length; i++)
            {
                // Each bill-level custom field becomes one "name : value" phrase.
                Buyer.AddElement(GetFinalPhrase(data.additionalFields[i].fieldName + " : " + data.additionalFields[i].fieldValue, 10, false, leftTop1Color));
            }

            if (data.Einvoice != null && data.Einvoice.request.EwbDtls != null)
            {
                // The dispatch lines show the transport document and vehicle numbers from the
                // e-invoice request. Origin is the seller city and destination is the customer's
                // shipping city.
                Buyer.AddElement(GetFinalPhrase("Dispatch Doc No : " + data.Einvoice.request.EwbDtls.Transdocno, 10, false, leftTop1Color));
                Buyer.AddElement(GetFinalPhrase("Vehicle No : " + data.Einvoice.request.EwbDtls.Vehno, 10, false, leftTop1Color));
                Buyer.AddElement(GetFinalPhrase("Dispatch From : " + tempBusinessDetais.City, 10, false, leftTop1Color));
                Buyer.AddElement(GetFinalPhrase("Destination : " + data.customerDetails.address.ShippingCity, 10, false, leftTop1Color));
            }

            BuyerSheet.AddCell(Buyer);
        }
        else if (data.Einvoice != null && data.Einvoice.request.EwbDtls != null)
        {
            Buyer = new PdfPCell();

            Buyer.Border = PdfPCell.TOP_BORDER | PdfPCell.RIGHT_BORDER;
            Buyer.PaddingLeft = 10;

            Buyer.AddElement(GetFinalPhrase("Dispatch Doc No : " + data.Einvoice.request.EwbDtls.Transdocno, 10, false, leftTop1Color));
            Buyer.AddElement(GetFinalPhrase("Vehicle No : " + data.Einvoice.request.EwbDtls.Vehno, 10, false, leftTop1Color));
            Buyer.AddElement(GetFinalPhrase("Dispatch From : " + tempBusinessDetais.City, 10, false, leftTop1Color));
            Buyer.AddElement(GetFinalPhrase("Destination : " + data.customerDetails.address.ShippingCity, 10, false, leftTop1Color));
            BuyerSheet.AddCell(Buyer);
        }

        doc.Add(BuyerSheet);

        // The returned value is treated as the height to reserve for the sections printed after
        // the item table. It is subtracted from the usable page height below.
        float availableHeight = calculateBottomTableWidthTally(data, showBuyerDetails, invoiceSettings, customerDetails);

        // GetVerticalPosition gives the current y in PDF coordinates, measured from the page
        // bottom. So page height minus that value is the distance already used from the top of the
        // page after the buyer row. For example, a height of 842 and a position of 600 give 242.
        float numberOfLinesOccupiedInFirstPage = doc.PageSize.Height - writer.GetVerticalPosition(true);
        // Height left for the item rows on the first page: page height minus both margins, the
        // reserved bottom block and what is already used. Continuing the example with 10-point
        // margins and a reserved 300 gives 842 - 20 - 300 - 242 = 280.
        float remainingHeight = doc.PageSize.Height - doc.TopMargin - doc.BottomMargin - availableHeight - numberOfLinesOccupiedInFirstPage;

        // Fixed columns are serial, item and quantity (0.4, 3, 0.5), then one 1-wide column each
        // for enabled batch, HSN and expiry, then rate, taxable value, tax and total (1.3, 1.3,
        // 1.2, 1.4). Header cells, item cells and filler rows must all follow this exact order and
        // count.
        List<float> widths = new List<float>();
        widths.AddRange(new float[] { .4f, 3f, .5f });


        if (tempSettingsBill.includeBatchName)
        {
            widths.Add(1f);
        }
        if (tempSettingsBill.includeHSNCode)
        {
            widths.Add(1f);
        }
        if (tempSettingsBill.includeExpiryDate)
        {
            widths.Add(1f);
        }

        widths.AddRange(new float[] { 1.3f, 1.3f, 1.2f, 1.4f });
        PdfPTable MiddleSheet = new PdfPTable(widths.ToArray());
        MiddleSheet.WidthPercentage = 100;

        // The shared top padding of 6.5 points is used by header and data cells. The item name
        // cell uses 2 points less because its paragraph carries its own padding.
        float yOffsetForData = 6.5f;

        // Only the serial header sets a 26-point minimum height, which sets the height of the
        // whole header row. Its BOX border also supplies the left edge that the other header cells
        // leave out.
        PdfPCell itemTable = new PdfPCell(GetFinalPhrase("SR", 8f, false, standardBlack));
        itemTable.PaddingTop = yOffsetForData;
        itemTable.MinimumHeight = 26f;
        itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
        itemTable.VerticalAlignment = Element.ALIGN_CENTER;
        itemTable.Border = PdfPCell.BOX;
        itemTable.BackgroundColor = ColorTheme;
        MiddleSheet.AddCell(itemTable);

        itemTable = new PdfPCell(GetFinalPhrase("ITEMS", 8f, false, standardBlack));
        itemTable.PaddingTop = yOffsetForData;
        itemTable.HorizontalAlignment = Element.ALIGN_LEFT;
        itemTable.VerticalAlignment = Element.ALIGN_CENTER;
        itemTable.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
        itemTable.BackgroundColor = ColorTheme;
        MiddleSheet.AddCell(itemTable);

        itemTable = new PdfPCell(GetFinalPhrase("QTY", 8f, false, standardBlack));
        itemTable.PaddingTop = yOffsetForData;
        itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
        itemTable.VerticalAlignment = Element.ALIGN_CENTER;
        itemTable.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
        itemTable.BackgroundColor = ColorTheme;
        MiddleSheet.AddCell(itemTable);

        // Optional headers are added in batch, HSN, expiry order to match the width list.
        if (tempSettingsBill.includeBatchName)
        {
            PdfPCell batchCell = new PdfPCell(GetFinalPhrase("BATCH", 8f, false, standardBlack));
            batchCell.PaddingTop = yOffsetForData;
            batchCell.HorizontalAlignment = Element.ALIGN_CENTER;
            batchCell.VerticalAlignment = Element.ALIGN_CENTER;
            batchCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
            batchCell.BackgroundColor = ColorTheme;
            MiddleSheet.AddCell(batchCell);
        }
        if (tempSettingsBill.includeHSNCode)
        {
            PdfPCell HSNCell = new PdfPCell(GetFinalPhrase("HSN", 8f, false, standardBlack));
            HSNCell.PaddingTop = yOffsetForData;
            HSNCell.HorizontalAlignment = Element.ALIGN_CENTER;
            HSNCell.VerticalAlignment = Element.ALIGN_CENTER;
            HSNCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
            HSNCell.BackgroundColor = ColorTheme;
            MiddleSheet.AddCell(HSNCell);
        }

        if (tempSettingsBill.includeExpiryDate)
        {
            PdfPCell expiryCell = new PdfPCell(GetFinalPhrase("EXPIRY", 8f, false, standardBlack));
            expiryCell.PaddingTop = yOffsetForData;
            expiryCell.HorizontalAlignment = Element.ALIGN_CENTER;
            expiryCell.VerticalAlignment = Element.ALIGN_CENTER;
            expiryCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
            expiryCell.BackgroundColor = ColorTheme;
            MiddleSheet.AddCell(expiryCell);
        }

        itemTable = new PdfPCell(GetFinalPhrase("RATE/ITEM", 8f, false, standardBlack));
        itemTable.PaddingTop = yOffsetForData;
        itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
        itemTable.VerticalAlignment = Element.ALIGN_CENTER;
        itemTable.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
        itemTable.BackgroundColor = ColorTheme;
        MiddleSheet.AddCell(itemTable);

        itemTable = new PdfPCell(GetFinalPhrase("TAXABLE VALUE", 8f, false, standardBlack));
        itemTable.PaddingTop = yOffsetForData;
        itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
        itemTable.VerticalAlignment = Element.ALIGN_CENTER;
        itemTable.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
        itemTable.BackgroundColor = ColorTheme;
        MiddleSheet.AddCell(itemTable);

        itemTable = new PdfPCell(GetFinalPhrase("TAX", 8f, false, standardBlack));
        itemTable.PaddingTop = yOffsetForData;
        itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
        itemTable.VerticalAlignment = Element.ALIGN_CENTER;
        itemTable.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
        itemTable.BackgroundColor = ColorTheme;
        MiddleSheet.AddCell(itemTable);

        itemTable = new PdfPCell(GetFinalPhrase("TOTAL", 8f, false, standardBlack));
        itemTable.PaddingTop = yOffsetForData;
        itemTable.PaddingRight = 6.5f;
        itemTable.VerticalAlignment = Element.ALIGN_CENTER;
        itemTable.HorizontalAlignment = Element.ALIGN_RIGHT;
        itemTable.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
        itemTable.BackgroundColor = ColorTheme;
        MiddleSheet.AddCell(itemTable);

        // Each item emits one cell per column in the header order. Data cells draw only right
        // borders, and the serial cell adds a left border, which gives vertical rules without
        // horizontal lines between items.
        for (int i = 0; i < data.billItems.Length; i++)
        {

            itemTable = new PdfPCell(GetFinalPhrase((i + 1).ToString(), 8f, false, leftTop1Color));
            itemTable.PaddingTop = yOffsetForData;
            itemTable.MinimumHeight = 26f;
            itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
            itemTable.VerticalAlignment = Element.ALIGN_CENTER;
            itemTable.Border = PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
            itemTable.BorderColor = BaseColor.BLACK;
            MiddleSheet.AddCell(itemTable);

            itemTable = new PdfPCell();
            itemTable.PaddingTop = yOffsetForData - 2f;
            itemTable.HorizontalAlignment = Element.ALIGN_LEFT;
            itemTable.VerticalAlignment = Element.ALIGN_CENTER;
            itemTable.Border = PdfPCell.RIGHT_BORDER;
            // The item cell stacks the product name and, below it in the lighter colour, the
            // product description. Both use a 1.2 line-height multiplier.
            Paragraph paragraph = new Paragraph(GetFinalPhrase(data.billItems[i].product.Name, 8f, false, leftTop1Color));
            paragraph.PaddingTop = yOffsetForData;
            paragraph.SetLeading(0, 1.2f);
            itemTable.AddElement(paragraph);
            paragraph = new Paragraph(GetFinalPhrase(data.billItems[i].product.Description, 8f, false, shadowColorOfQuantity));
            paragraph.SetLeading(0, 1.2f);

            itemTable.AddElement(paragraph);
            MiddleSheet.AddCell(itemTable);

            // Quantity is followed directly by the unit short form, looked up by the product's
            // quantitytype index in AddProduct's list. For example, 2 with short form "pcs" prints
            // "2pcs".
            itemTable = new PdfPCell(GetFinalPhrase(data.billItems[i].Quantity.ToString() + AddProduct.instance.quantityTypeList[data.billItems[i].product.quantitytype].shortForm, 8f, false, leftTop1Color));
            itemTable.PaddingTop = yOffsetForData;
            itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
            itemTable.VerticalAlignment = Element.ALIGN_CENTER;
            itemTable.Border = PdfPCell.RIGHT_BORDER;
            MiddleSheet.AddCell(itemTable);

            if (tempSettingsBill.includeBatchName)
            {
                // The batch cell defaults to "-" and is replaced by the batch name only when the
                // product has a batches map containing this item's batchId.
                PdfPCell batchCell = new PdfPCell(new Phrase("-", normalFont12));
                if (data.billItems[i].product.batches != null && data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId))
                {
                    batchCell = new PdfPCell(GetFinalPhrase(data.billItems[i].product.batches[data.billItems[i].batchId].batchName, 8f, false, leftTop1Color));
                }
                batchCell.PaddingTop = yOffsetForData;
                batchCell.HorizontalAlignment = Element.ALIGN_CENTER;
                batchCell.VerticalAlignment = Element.ALIGN_CENTER;
                batchCell.Border = PdfPCell.RIGHT_BORDER;
                MiddleSheet.AddCell(batchCell);
            }
            if (tempSettingsBill.includeHSNCode)
            {
                PdfPCell HSNCell = new PdfPCell(GetFinalPhrase(data.billItems[i].product.HSNCode, 8f, false, leftTop1Color));
                HSNCell.PaddingTop = yOffsetForData;
                HSNCell.HorizontalAlignment = Element.ALIGN_CENTER;
                HSNCell.VerticalAlignment = Element.ALIGN_CENTER;
                HSNCell.Border = PdfPCell.RIGHT_BORDER;
                MiddleSheet.AddCell(HSNCell);
            }
            if (tempSettingsBill.includeExpiryDate)
            {
                // batchId "0" uses the product's own expiry date and shows "-" in place of the
                // text "Default Expiry Date". Any other id reads the expiry of the matching batch,
                // or "-" if the batch is not found.
                if (data.billItems[i].batchId == "0")
                {
                    string expiryDate = data.billItems[i].product.ExpiryDate;
                    if (expiryDate == "Default Expiry Date")
                    {
                        expiryDate = "-";
                    }
                    PdfPCell expiryCell = new PdfPCell(GetFinalPhrase(expiryDate, 8f, false, leftTop1Color));
                    expiryCell.PaddingTop = yOffsetForData;
                    expiryCell.HorizontalAlignment = Element.ALIGN_CENTER;
                    expiryCell.VerticalAlignment = Element.ALIGN_CENTER;
                    expiryCell.Border = PdfPCell.RIGHT_BORDER;
                    MiddleSheet.AddCell(expiryCell);
                }
                else
                {
                    string batchExpiry = data.billItems[i].product.batches != null && data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId) ? data.billItems[i].product.batches[data.billItems[i].batchId].expiryDate : "-";
                    PdfPCell expiryCell = new PdfPCell(GetFinalPhrase(batchExpiry, 8f, false, leftTop1Color));
                    expiryCell.PaddingTop = yOffsetForData;
                    expiryCell.HorizontalAlignment = Element.ALIGN_CENTER;
                    expiryCell.VerticalAlignment = Element.ALIGN_CENTER;
                    expiryCell.Border = PdfPCell.RIGHT_BORDER;
                    MiddleSheet.AddCell(expiryCell);
                }
            }
            // The rate column shows unit price minus the per-unit discount. For example, price 100
            // with discount 10 shows 90.
            itemTable = new PdfPCell(GetFinalPhrase(FormatCurrencyWithCommas(data.billItems[i].price - data.billItems[i].discountedAmount), 8f, false, leftTop1Color));
            itemTable.PaddingTop = yOffsetForData;
            itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
            itemTable.VerticalAlignment = Element.ALIGN_CENTER;
            itemTable.Border = PdfPCell.RIGHT_BORDER;
            MiddleSheet.AddCell(itemTable);

            // The taxable column is the stored per-unit taxable amount times quantity. For
            // example, 84.75 × 2 shows 169.50.
            itemTable = new PdfPCell(GetFinalPhrase(FormatCurrencyWithCommas(data.billItems[i].taxableAmount * data.billItems[i].Quantity), 8f, false, leftTop1Color));
            itemTable.PaddingTop = yOffsetForData;
            itemTable.HorizontalAlignment = Element.ALIGN_CENTER;
            itemTable.VerticalAlignment = Element.ALIGN_CENTER;
            itemTable.Border = PdfPCell.RIGHT_BORDER;
            MiddleSheet.AddCell(itemTable);

            PdfPCell qtyCell = new PdfPCell();
            // When rates exclude tax, CGST + SGST + cess percent is added to the price. For
            // example, 100 at 9 + 9 + 0 gives 118. When RatePerItemIncludeTax is set, the price is
            // taken as already containing tax.
            double rateplusTax = data.billItems[i].price;
            if (!data.RatePerItemIncludeTax)
            {
                rateplusTax = rateplusTax + (rateplusTax) * (data.billItems[i].product.cgst + data.billItems[i].product.sgst + data.billItems[i].product.cess) / 100;
            }
            // Tax is derived, not stored: (tax-inclusive rate minus discount) × quantity, minus
            // taxable amount × quantity. With 118, discount 10, quantity 2 and a taxable amount of
            // 91.53, that is 216 - 183.06 = 32.94.
            Paragraph paragraph2 = new Paragraph(
                GetFinalPhrase(FormatCurrencyWithCommas(((rateplusTax - data.billItems[i].discountedAmount) * data.billItems[i].Quantity) - data.billItems[i].taxableAmount * data.billItems[i].Quantity), 8f, false, leftTop1Color));
            paragraph2.PaddingTop = yOffsetForData - 2f;
            paragraph2.Alignment = Element.ALIGN_CENTER;
            qtyCell.AddElement(paragraph2);
            // Sales documents, and purchase items whose purchaseGst is -1, show CGST + SGST as one
            // percentage. Other purchase items show purchaseGst. In both branches the cess suffix
            // appears only when product.cess is non-zero, and the second branch prints
            // purchaseCESS as its figure.
            if (showBuyerDetails || (data.billItems[i].product.purchaseGst == -1f))
            {
                string text = "Gst:" + (data.billItems[i].product.cgst + data.billItems[i].product.sgst).ToString() + "%";
                if (data.billItems[i].product.cess != 0f)
                {
                    text = text + " Cess" + data.billItems[i].product.cess.ToString() + "%";
                }
                paragraph2 = new Paragraph(new Phrase(text, extraSmallFont12));
                paragraph2.SetLeading(0, 1.2f);
                paragraph2.Alignment = Element.ALIGN_CENTER;
                qtyCell.AddElement(paragraph2);
            }
            else
            {
                string text = "Gst:" + data.billItems[i].product.purchaseGst.ToString() + "%";
                if (data.billItems[i].product.cess != 0f)
                {
                    text = text + " Cess" + data.billItems[i].product.purchaseCESS.ToString() + "%";
                }

                paragraph2 = new Paragraph(new Phrase(text, extraSmallFont12));
                paragraph2.SetLeading(0, 1.2f);
                paragraph2.Alignment = Element.ALIGN_CENTER;
                qtyCell.AddElement(paragraph2);
            }


            qtyCell.HorizontalAlignment = Element.ALIGN_CENTER;
            qtyCell.VerticalAlignment = Element.ALIGN_CENTER;
            qtyCell.Border = PdfPCell.RIGHT_BORDER;
            MiddleSheet.AddCell(qtyCell);


            // The total column prints the item's stored totalPrice in the larger normal font. It
            // is not recomputed from the rate and tax shown beside it.
            itemTable = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].totalPrice), normalFont12));
            itemTable.PaddingTop = yOffsetForData;
            itemTable.PaddingRight = 6.5f;
            itemTable.VerticalAlignment = Element.ALIGN_CENTER;
            itemTable.HorizontalAlignment = Element.ALIGN_RIGHT;
            itemTable.Border = PdfPCell.RIGHT_BORDER;
            MiddleSheet.AddCell(itemTable);
        }
        // The item table is added here so the writer's vertical position reflects it before the
        // filler gap is measured.
        doc.Add(MiddleSheet);

        // A second table with the same widths holds the optional filler row and the totals row, so
        // its columns line up with the item table above.
        MiddleSheet = new PdfPTable(widths.ToArray());
        MiddleSheet.WidthPercentage = 100;

        // The terms here simplify to the y position before the item table minus the current y,
        // minus both margins. For example, 600 - 450 - 20 = 130 points of height attributed to the
        // item rows.
        float verSpace = doc.PageSize.Height - doc.TopMargin - doc.BottomMargin - writer.GetVerticalPosition(true) - numberOfLinesOccupiedInFirstPage;
        // The filler height is the space still free for items, less the rows drawn, less 70
        // points. Continuing the example, 280 - 130 - 70 = 80. A zero or negative result adds no
        // filler.
        float gap = remainingHeight - verSpace - 70;


        // The filler row is added only when doc.PageNumber reports 0 and the gap is positive. Its
        // first cell sets the row height to the gap, and the cells that follow keep just the
        // vertical rules.
        if (doc.PageNumber == 0 && gap > 0)
        {
            Debug.Log("adding empty space");
            PdfPCell EmptyCell = new PdfPCell(new Phrase(" "));
            EmptyCell.Border = PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
            EmptyCell.MinimumHeight = gap;
            MiddleSheet.AddCell(EmptyCell);

            EmptyCell = new PdfPCell(new Phrase(" "));
            EmptyCell.Border = PdfPCell.RIGHT_BORDER;

            //Add empty data cell
            MiddleSheet.AddCell(EmptyCell);
            MiddleSheet.AddCell(EmptyCell);

            if (invoiceSettings.includeHSNCode)
            {
                MiddleSheet.AddCell(EmptyCell);
            }
            if (invoiceSettings.includeExpiryDate)
            {
                MiddleSheet.AddCell(EmptyCell);
            }
            if (invoiceSettings.includeBatchName)
            {
                MiddleSheet.AddCell(EmptyCell);
            }
            MiddleSheet.AddCell(EmptyCell);
            MiddleSheet.AddCell(EmptyCell);

            MiddleSheet.AddCell(EmptyCell);
            MiddleSheet.AddCell(EmptyCell);

        }




        // The totals row reuses one themed cell for every column except the last. These cells have
        // top, bottom and left borders only, so the band reads as one strip.
        itemTable = new PdfPCell();
        itemTable.PaddingTop = yOffsetForData;
        itemTable.MinimumHeight = 26f;
        itemTable.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.LEFT_BORDER;
        itemTable.BackgroundColor = ColorTheme;
        MiddleSheet.AddCell(itemTable);
        MiddleSheet.AddCell(itemTable);
        MiddleSheet.AddCell(itemTable);
        if (tempSettingsBill.includeBatchName)
        {
            MiddleSheet.AddCell(itemTable);
        }
        if (tempSettingsBill.includeHSNCode)
        {
            MiddleSheet.AddCell(itemTable);
        }
        if (tempSettingsBill.includeExpiryDate)
        {
            MiddleSheet.AddCell(itemTable);
        }
        MiddleSheet.AddCell(itemTable);
        MiddleSheet.AddCell(itemTable);
        MiddleSheet.AddCell(itemTable);

        // Only the last column carries a value: the bill's TotalAmount, boxed and right-aligned to
        // match the item totals above it.
        itemTable = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.TotalAmount), headerFont));
        itemTable.PaddingTop = yOffsetForData;
        itemTable.PaddingRight = 6.5f;
        itemTable.VerticalAlignment = Element.ALIGN_CENTER;
        itemTable.HorizontalAlignment = Element.ALIGN_RIGHT;
        itemTable.Border = PdfPCell.BOX;
        itemTable.BackgroundColor = ColorTheme;
        itemTable.BorderColor = standardBlack;
        MiddleSheet.AddCell(itemTable);
        doc.Add(MiddleSheet);


        // Groups taxable value by rate set. The key is the JSON form of a GSTDetails built from
        // each item, so items with identical CGST, SGST, IGST and CESS merge into one summary row.
        // cessUsed records whether any item has a non-zero product cess, and that decides whether
        // the CESS column is shown.
        Dictionary<string, double> GstValueStatement = new Dictionary<string, double>();
        bool cessUsed = false;
        for (int i = 0; i < data.billItems.Length; i++)
        {
            // Sales items and purchase items whose purchaseGst is -1 use the product's stored
            // sales rates.
            if (showBuyerDetails || (data.billItems[i].product.purchaseGst == -1f))
            {
                AddProduct.GSTDetails gstValue = new AddProduct.GSTDetails();
                gstValue.CGST = data.billItems[i].product.cgst;
                gstValue.SGST = data.billItems[i].product.sgst;
                gstValue.IGST = data.billItems[i].product.gst;
                gstValue.CESS = data.billItems[i].product.cess;
                if (data.billItems[i].product.cess != 0)
                {
                    cessUsed = true;
                }
                var gstJson = JsonConvert.SerializeObject(gstValue);
                if (GstValueStatement.ContainsKey(gstJson))
                {
                    // The taxable amount times quantity is added to the running total of an
                    // existing rate group.
                    GstValueStatement[gstJson] = GstValueStatement[gstJson] + (data.billItems[i].taxableAmount * data.billItems[i].Quantity);
                }
                else
                {
                    GstValueStatement.Add(gstJson, (data.billItems[i].taxableAmount * data.billItems[i].Quantity));
                }
            }
            else
            {
                AddProduct.GSTDetails gstValue = new AddProduct.GSTDetails();
                // Other purchase items split purchaseGst evenly. For example, 12 gives CGST 6,
                // SGST 6 and IGST 12, with cess from purchaseCESS, while cessUsed is still decided
                // by product.cess.
                gstValue.CGST = (data.billItems[i].product.purchaseGst) / 2;
                gstValue.SGST = (data.billItems[i].product.purchaseGst) / 2;
                gstValue.IGST = data.billItems[i].product.purchaseGst;
                gstValue.CESS = data.billItems[i].product.purchaseCESS;
                if (data.billItems[i].product.cess != 0)
                {
                    cessUsed = true;
                }
                var gstJson = JsonConvert.SerializeObject(gstValue);
                if (GstValueStatement.ContainsKey(gstJson))
                {
                    GstValueStatement[gstJson] = GstValueStatement[gstJson] + (data.billItems[i].taxableAmount * data.billItems[i].Quantity);
                }
                else
                {
                    GstValueStatement.Add(gstJson, (data.billItems[i].taxableAmount * data.billItems[i].Quantity));
                }
            }
        }

        doc.Add(gap1);

        // The summary has three outer columns: taxable value, a nested table of component taxes,
        // and total tax. Header, per-rate rows and the total row each add exactly three cells.
        PdfPTable GSTTable = new PdfPTable(3);
        GSTTable.WidthPercentage = 100;

        PdfPCell GTSHeaderCell = new PdfPCell(GetFinalPhrase("Taxable value", 8f, true, standardBlack));
        GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.LEFT_BORDER;
        GTSHeaderCell.BackgroundColor = ColorTheme;
        GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
        GSTTable.AddCell(GTSHeaderCell);

        List<float> widths2 = new List<float>();

        // Tax is split into CGST and SGST only when placeOfSupply exactly equals the customer's
        // billing state string. Any other value, including a difference in case or spacing, shows
        // a single IGST column.
        if (tempSettingsBill.placeOfSupply == customerDetails.address.StateBilling)
        {
            widths2.Add(1f);
            widths2.Add(1f);
        }
        else
        {
            widths2.Add(1f);
        }
        if (cessUsed)
        {
            widths2.Add(1f);
        }


        PdfPTable GSTTable2 = new PdfPTable(widths2.ToArray());
        GSTTable2.WidthPercentage = 100;

        // The last component header gets a right border. That is SGST or IGST when no cess is
        // present, and CESS otherwise, so the nested table closes on the right.
        if (tempSettingsBill.placeOfSupply == customerDetails.address.StateBilling)
        {
            GTSHeaderCell = new PdfPCell(GetFinalPhrase("CGST", 8f, true, standardBlack));
            GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER;
            GTSHeaderCell.BackgroundColor = ColorTheme;
            GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
            GSTTable2.AddCell(GTSHeaderCell);

            GTSHeaderCell = new PdfPCell(GetFinalPhrase("SGST", 8f, true, standardBlack));
            if (cessUsed)
            {
                GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER;
            }
            else
            {
                GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
            }
            GTSHeaderCell.BackgroundColor = ColorTheme;
            GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
            GSTTable2.AddCell(GTSHeaderCell);
        }
        else
        {
            GTSHeaderCell = new PdfPCell(GetFinalPhrase("IGST", 8f, true, standardBlack));
            if (cessUsed)
            {
                GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER;
            }
            else
            {
                GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
            }
            GTSHeaderCell.BackgroundColor = ColorTheme;
            GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
            GSTTable2.AddCell(GTSHeaderCell);
        }

        if (cessUsed)
        {
            GTSHeaderCell = new PdfPCell(GetFinalPhrase("CESS", 8f, true, standardBlack));
            GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
            GTSHeaderCell.BackgroundColor = ColorTheme;
            GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
            GSTTable2.AddCell(GTSHeaderCell);
        }


        // The nested header table sits in a zero-padding cell so its inner borders meet the outer
        // cell edges.
        PdfPCell toptable66 = new PdfPCell();

        toptable66.Padding = 0;
        toptable66.Border = PdfPCell.BOTTOM_BORDER;

        toptable66.BackgroundColor = ColorTheme;
        toptable66.HorizontalAlignment = Element.ALIGN_CENTER;
        toptable66.AddElement(GSTTable2);

        GSTTable.AddCell(toptable66);

        GTSHeaderCell = new PdfPCell(GetFinalPhrase("Total Tax", 8, true, standardBlack));
        GTSHeaderCell.Border = PdfPCell.BOX;
        GTSHeaderCell.BackgroundColor = ColorTheme;
        GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
        GSTTable.AddCell(GTSHeaderCell);

        double totaltax = 0;

        // Each rate group produces one summary row. The key is deserialised back into GSTDetails
        // to recover the rates used for that group.
        foreach (KeyValuePair<string, double> item in GstValueStatement)
        {
            PdfPCell billStatement6 = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(item.Value), 8, false, leftTop1Color));
            billStatement6.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.LEFT_BORDER;
            billStatement6.BackgroundColor = BaseColor.WHITE;
            billStatement6.HorizontalAlignment = Element.ALIGN_CENTER;
            GSTTable.AddCell(billStatement6);

            AddProduct.GSTDetails gstRates = JsonConvert.DeserializeObject<AddProduct.GSTDetails>(item.Key);

            // Every row builds its own nested table with the same column rule as the header, so
            // the component columns stay aligned.
            List<float> widths22 = new List<float>();
            if (tempSettingsBill.placeOfSupply == customerDetails.address.StateBilling)
            {
                widths22.Add(1f);
                widths22.Add(1f);
            }
            else
            {
                widths22.Add(1f);
            }
            if (cessUsed)
            {
                widths22.Add(1f);
            }


            GSTTable2 = new PdfPTable(widths22.ToArray());
            GSTTable2.WidthPercentage = 100;

            // Tax amounts come from the IGST and CESS rates applied to the group's taxable value.
            // For example, 1000 at IGST 18 and CESS 0 gives 180 tax. totaltax accumulates these
            // across all groups.
            double totalgst = (item.Value / 100) * gstRates.IGST;
            double totalcess = (item.Value / 100) * gstRates.CESS;

            double totalTax1 = totalgst + totalcess;

            totaltax = totaltax + totalTax1;

            if (tempSettingsBill.placeOfSupply == customerDetails.address.StateBilling)
            {
                // Intra-state rows show half of the IGST-based amount under each of CGST and SGST,
                // labelled with their own rates. For example, 90 @9% twice for the 180 above. The
                // halves only add up to the row's tax when the stored IGST equals CGST plus SGST.
                billStatement6 = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totalgst / 2) + " @" + gstRates.CGST.ToString() + "%", 8f, false, leftTop1Color));
                billStatement6.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER;
                billStatement6.BackgroundColor = BaseColor.WHITE;
                billStatement6.HorizontalAlignment = Element.ALIGN_CENTER;
                GSTTable2.AddCell(billStatement6);

                billStatement6 = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totalgst / 2) + " @" + gstRates.SGST.ToString() + "%", 8f, false, leftTop1Color));
                if (cessUsed)
                {
                    billStatement6.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER;
                }
                else
                {
                    billStatement6.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
                }
                billStatement6.BackgroundColor = BaseColor.WHITE;
                billStatement6.HorizontalAlignment = Element.ALIGN_CENTER;
                GSTTable2.AddCell(billStatement6);
            }
            else
            {
                // Inter-state rows show the full amount under IGST with the IGST rate.
                billStatement6 = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totalgst) + " @" + gstRates.IGST.ToString() + "%", 8f, false, leftTop1Color));
                if (cessUsed)
                {
                    billStatement6.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER;
                }
                else
                {
                    billStatement6.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
                }
                billStatement6.BackgroundColor = BaseColor.WHITE;
                billStatement6.HorizontalAlignment = Element.ALIGN_CENTER;
                GSTTable2.AddCell(billStatement6);
            }

            if (cessUsed)
            {
                // The cess cell is drawn only when the column exists, using the group's own CESS
                // rate. A group with zero cess still shows 0 there.
                billStatement6 = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totalcess) + " @" + gstRates.CESS.ToString() + "%", 8f, false, leftTop1Color));
                billStatement6.Border = PdfPCell.TOP_BORDER | PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER;
                billStatement6.BackgroundColor = BaseColor.WHITE;
                billStatement6.HorizontalAlignment = Element.ALIGN_CENTER;
                GSTTable2.AddCell(billStatement6);
            }

            PdfPCell toptable = new PdfPCell();

            toptable.Padding = 0;
            toptable.Border = PdfPCell.BOTTOM_BORDER;

            toptable.BackgroundColor = BaseColor.WHITE;
            toptable.HorizontalAlignment = Element.ALIGN_CENTER;
            toptable.AddElement(GSTTable2);

            GSTTable.AddCell(toptable);

            billStatement6 = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totalTax1), 8, false, leftTop1Color));
            billStatement6.Border = PdfPCell.BOX;
            billStatement6.BackgroundColor = BaseColor.WHITE;
            billStatement6.HorizontalAlignment = Element.ALIGN_CENTER;
            GSTTable.AddCell(billStatement6);
        }

        // The closing row fills the taxable value column with the word "Total", leaves the
        // component column blank, and puts the sum of all group taxes in the last column.
        GTSHeaderCell = new PdfPCell(GetFinalPhrase("Total", 8, false, leftTop1Color));
        GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.LEFT_BORDER;
        GTSHeaderCell.BackgroundColor = BaseColor.WHITE;
        GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
        GSTTable.AddCell(GTSHeaderCell);

        GTSHeaderCell = new PdfPCell(GetFinalPhrase(" ", 8, false, leftTop1Color));
        GTSHeaderCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.LEFT_BORDER;
        GTSHeaderCell.BackgroundColor = BaseColor.WHITE;
        GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
        GSTTable.AddCell(GTSHeaderCell);

        GTSHeaderCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totaltax), 8, false, leftTop1Color));
        GTSHeaderCell.Border = PdfPCell.BOX;
        GTSHeaderCell.BackgroundColor = BaseColor.WHITE;
        GTSHeaderCell.HorizontalAlignment = Element.ALIGN_CENTER;
        GSTTable.AddCell(GTSHeaderCell);


        doc.Add(GSTTable);
        doc.Add(gap1);


        // The totals block has one column for the amount in words and a second one only when
        // payment info is enabled. Cells are added on the same condition.
        List<float> widths4 = new List<float>();
        widths4.Add(1f);
        if (tempSettingsBill.ShowPaymentInfo)
        {
            widths4.Add(1f);
        }

        PdfPTable tabbillStatement6 = new PdfPTable(widths4.ToArray());
        tabbillStatement6.WidthPercentage = 100;

        //Total 

        PdfPCell billStatement666 = new PdfPCell();

        Paragraph billStatement69 = new Paragraph(new Phrase("Total (in words)", brandFont));
        billStatement666.AddElement(billStatement69);
        // The words text is produced from the same TotalAmount printed in the totals row, so the
        // two stay consistent.
        billStatement69 = new Paragraph(new Phrase(ConvertAmountToWords(data.TotalAmount), normalFont12));
        billStatement666.AddElement(billStatement69);
        tabbillStatement6.AddCell(billStatement666);

        if (tempSettingsBill.ShowPaymentInfo)
        {
            billStatement666 = new PdfPCell();

            billStatement666.Padding = 0;

            // The payment cell has no padding and holds a 2:1 table: text details on the left and
            // a UPI payment QR on the right.
            PdfPTable tab66 = new PdfPTable(new float[] { 2f, 1f });
            tab66.WidthPercentage = 100;

            PdfPCell tab667 = new PdfPCell();

            tab667.Border = PdfPCell.NO_BORDER;

            Paragraph paymentTitle = new Paragraph(GetFinalPhrase("Payment info", 12f, true, leftTop1Color));
            tab667.AddElement(paymentTitle);
            Paragraph upiInfo = new Paragraph(GetFinalPhrase("UPI id:", 10, false, leftTop1Color));
            upiInfo.SetLeading(0, 1.2f);
            tab667.AddElement(upiInfo);
            upiInfo = new Paragraph(GetFinalPhrase(tempBusinessDetais.UPIId, 10, false, leftTop1Color));
            upiInfo.SetLeading(0, 1.2f);
            tab667.AddElement(upiInfo);
            // The bank account is chosen by the BankAccountShow index from the banking page's
            // account list. An index outside that list throws, and no fallback is in place.
            BankAccountData bankToShow = BankingPage.instance.accounts[invoiceSettings.BankAccountShow];
            upiInfo = new Paragraph(GetFinalPhrase("Bank Account : " + bankToShow.AccountDetails.AccountName, 10, false, leftTop1Color));
            upiInfo.SetLeading(0, 1.2f);
            tab667.AddElement(upiInfo);
            upiInfo = new Paragraph(GetFinalPhrase("Account No : " + bankToShow.AccountDetails.AccountNumber, 10, false, leftTop1Color));
            upiInfo.SetLeading(0, 1.2f);
            tab667.AddElement(upiInfo);
            upiInfo = new Paragraph(GetFinalPhrase("IFSC : " + bankToShow.AccountDetails.IFSCCode, 10, false, leftTop1Color));
            upiInfo.SetLeading(0, 1.2f);
            tab667.AddElement(upiInfo);
            upiInfo = new Paragraph(GetFinalPhrase("Account Holder : " + bankToShow.AccountDetails.AccountHolderName, 10, false, leftTop1Color));
            upiInfo.SetLeading(0, 1.2f);
            tab667.AddElement(upiInfo);

            tab66.AddCell(tab667);

            tab667 = new PdfPCell();

            tab667.Border = PdfPCell.NO_BORDER;

            // The payment QR encodes a request string built from the UPI id and the bill total,
            // converted to float through a string round trip. It is scaled to fit 50 by 50 points
            // and right-aligned.
            Image image7 = Image.GetInstance(BarcodeGenerator.GenerateQRCode(WhatsappWebAPI.instance.MakeUpiPayment(tempBusinessDetais.UPIId, " ", float.Parse(data.TotalAmount.ToString()), "payment")).EncodeToPNG());
            image7.Alignment = Element.ALIGN_RIGHT;
            image7.ScaleToFit(50.0F, 50.0F);

            tab667.HorizontalAlignment = Element.ALIGN_RIGHT;
            tab667.VerticalAlignment = Element.ALIGN_MIDDLE;
            tab667.AddElement(image7);

            tab66.AddCell(tab667);
            billStatement666.AddElement(tab66);

            tabbillStatement6.AddCell(billStatement666);
        }

        doc.Add(tabbillStatement6);


        // The terms row has one column, plus a second one for the signature when enabled. Both
        // branches of the signature try block add exactly one cell, so the row is always complete.
        List<float> widths3 = new List<float>();
        widths3.Add(1f);
        if (tempSettingsBill.includeSignature)
        {
            widths3.Add(1f);
        }

        tabbillStatement6 = new PdfPTable(widths3.ToArray());
        tabbillStatement6.WidthPercentage = 100;

        billStatement666 = new PdfPCell();
        Paragraph terms = new Paragraph(GetFinalPhrase("Terms of invoice", 12f, true, leftTop1Color));
        billStatement666.AddElement(terms);
        // Terms text comes from the bill itself, not from the invoice settings.
        terms = new Paragraph(GetFinalPhrase(data.TermsOfInvoice, 10, false, leftTop1Color));
        terms.SetLeading(0, 1.2f);
        billStatement666.AddElement(terms);
        tabbillStatement6.AddCell(billStatement666);
        if (tempSettingsBill.includeSignature)
        {
            try
            {
                billStatement666 = new PdfPCell();

                // The signature is decoded from base64 and scaled to the settings page's logo
                // display size, the same box the logo uses.
                Image sign6 = Image.GetInstance(Convert.FromBase64String(invoiceSettings.signatureImage));
                float sizeXsign = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.x;
                float sizeYsign = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.y;
                sign6.ScaleToFit(sizeXsign, sizeYsign);
                sign6.Alignment = Element.ALIGN_CENTER;
                billStatement666.AddElement(sign6);
                Paragraph sign = new Paragraph(new Phrase("Signature and Stamp of Authority", normalFont12));
                sign.Alignment = Element.ALIGN_CENTER;
                billStatement666.AddElement(sign);
                tabbillStatement6.AddCell(billStatement666);

            }
            catch
            {
                // If the signature cannot be decoded or placed, the cell keeps only the caption,
                // so the signature column still exists.
                billStatement666 = new PdfPCell();

                Paragraph sign = new Paragraph(new Phrase("Signature and Stamp of Authority", normalFont12));
                sign.Alignment = Element.ALIGN_BASELINE;
                billStatement666.AddElement(sign);
                tabbillStatement6.AddCell(billStatement666);
            }
        }
        doc.Add(tabbillStatement6);

        if (tempSettingsBill.showJurisdiction)
        {
            // When enabled, a centred "Subject to … Jurisdiction" line is printed below everything
            // else, using the configured jurisdiction name.
            Paragraph jurisd = new Paragraph(GetFinalPhrase("Subject to " + tempSettingsBill.jurisdictionName + " Jurisdiction", 12f, true, leftTop1Color));
            jurisd.Alignment = Element.ALIGN_CENTER;
            doc.Add(jurisd);
        }
        #endregion
        // Closing the document writes out the final page. The writer and stream are then closed
        // before handing the path on.
        doc.Close();
        writer.Close();
        fs.Close();

        // The viewer receives the path field set at the start. That is only correct if nothing
        // else has changed path during this call.
        PDFViewer.instance.OpenPDF(path);
    }
}
