/*
 * Builds one bill as a PDF in the app's persistent "Bills" folder, named after the bill ID, by
 * stacking iTextSharp tables from top to bottom: a title, a seller and invoice header, party and
 * dispatch blocks, an item table, a tax summary grouped by rate, the amount in words with optional
 * payment details, then terms, signature and an optional jurisdiction line. InvoiceSettings
 * supplies the colors and decides which optional columns and sections appear. Seller data comes
 * from SettingsPage.instance.businessDetails, bank data from BankingPage.instance and unit short
 * forms from AddProduct.instance. Purchase-type bills use the same layout as sales bills but
 * change the party labels and take tax rates from the product's purchase GST fields. The writer's
 * vertical position is read before and after the item rows, so a filler row can stretch the item
 * table and push the totals toward the bottom of the page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.draw;
using Newtonsoft.Json; // Add Newtonsoft.Json for JSON serialization  
using TMPro;
using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;

public partial class PrintingManager : MonoBehaviour
{

    #region Invoices
    /// <summary>
    /// Writes the PDF synchronously and returns nothing; the result exists only as the file at the
    /// shared path field. All three arguments are dereferenced without null checks, and so are
    /// data.customerDetails, data.billItems and SettingsPage.instance.
    /// </summary>
    public void PrintTallyBill(BillData data, CustomerPersonalDetails customerDetails, InvoiceSettings invoiceSettings)
    {
        
        InvoiceSettings setting = invoiceSettings;
        BusinessDetails logo = SettingsPage.instance.businessDetails;

        // All bills share one folder under Application.persistentDataPath, and data.billID becomes
        // the file name, so two bills with the same ID produce the same file.
        string folderPath = Application.persistentDataPath + "/Bills/";
        //create if not exist
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        // The path goes into the shared path field rather than a local, so it is still readable
        // after this call returns. Any older file with the same name is deleted first, so each
        // call leaves exactly one fresh PDF for that bill ID.
        path = folderPath + data.billID + ".pdf";
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        // The stream, writer and document are opened here and only released by the three Close
        // calls at the end of the method.
        FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);       
        // Left and right margins are 30 points, top and bottom are 10. The emptyHeight and
        // heightOfProducts calculations further down subtract doc.TopMargin and doc.BottomMargin,
        // so changing these values also changes the filler height.
        Document doc = new Document(VerticalA4,30, 30, 10, 10);
        PdfWriter writer = PdfWriter.GetInstance(doc, stream);
        doc.Open();
        doc.NewPage();
        // Theme fills the header and footer bands of the tables, secondary is the text color used
        // on those bands, and primary is the color of ordinary body text.
        BaseColor theme = new BaseColor(setting.ColorTheme.r, setting.ColorTheme.g, setting.ColorTheme.b, 1);
        BaseColor secondary = new BaseColor(setting.SecondaryFontColor.r, setting.SecondaryFontColor.g, setting.SecondaryFontColor.b, 1);
        BaseColor primary = new BaseColor(setting.PrimaryFontColor.r, setting.PrimaryFontColor.g, setting.PrimaryFontColor.b, 1);
        // Builds a lighter version of the primary font color by adding 0.35 to each channel and
        // capping the result at 1. For example, a primary color of (0.2, 0.5, 0.9) gives (0.55,
        // 0.85, 1.0), because the blue sum of 1.25 is clamped to 1. This faded color is used for
        // item descriptions and the small tax-rate lines.
        float Tthreshold = 0.35f;
        BaseColor PrimaryTColor = new BaseColor(Math.Min(1f, (float)setting.PrimaryFontColor.r + Tthreshold), Math.Min(1f, (float)setting.PrimaryFontColor.g + Tthreshold), Math.Min(1f, (float)setting.PrimaryFontColor.b + Tthreshold), 1f);



    
        // These are fixed Helvetica fonts. Most other text goes through GetFinalPhrase, which
        // takes a size, a bold flag and a color instead of one of these Font objects.
        Font fontTitle = FontFactory.GetFont(@"Helvetica-Bold", 12, primary);
        Font fontNormal = FontFactory.GetFont(@"Helvetica", 10, primary);
        Font fontSmall = FontFactory.GetFont(@"Helvetica", 8, PrimaryTColor);
        Font fontBill = FontFactory.GetFont(@"Helvetica", 12, primary);
        Font fontHeading = FontFactory.GetFont(@"Helvetica-Bold", 20, secondary);
        Font fontBillHeader = FontFactory.GetFont(@"Helvetica", 10, secondary);
        // titleName is a paragraph holding a single space. It is created once and then added again
        // several times, to the document and to a cell, as a vertical spacer.
        Paragraph titleName;

        //HEADER START

        //print title
        if (data.BillType == "SalesInvoice")
        {
            Paragraph title = new Paragraph(new Phrase("Tax Invoice", fontTitle));
            title.Alignment = Element.ALIGN_CENTER;
            doc.Add(title);
        }
        else
        {
            Paragraph title = new Paragraph(new Phrase(data.BillType, fontTitle));
            title.Alignment = Element.ALIGN_CENTER;
            doc.Add(title);
        }
        titleName = new Paragraph(new Phrase($" ", fontNormal));
        doc.Add(titleName); 


       

        // The header is two equal columns: seller details on the left and invoice identifiers on
        // the right. The seller cell has no bottom border, so it runs straight into the party
        // table that follows.
        PdfPTable headerTable = new PdfPTable(new float[] { 2, 2 });
        headerTable.WidthPercentage = 100;

        PdfPCell sellerDetailsCell = new PdfPCell();

        sellerDetailsCell.Border = Rectangle.TOP_BORDER | Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER;//set border of the cell here

        // The seller table gets a narrow 1-part logo column only when a logo is both enabled and
        // non-empty; the business details always take a 3-part column. The same condition is
        // checked again below before the logo cell is added, so the number of cells matches the
        // number of columns.
        List<float> sellerColumns = new List<float>();
        if (setting.includeLogo && setting.logoImage != string.Empty)
        {
            sellerColumns.Add(1);
        }
        sellerColumns.Add(3);
        PdfPTable sellerTable = new PdfPTable(sellerColumns.ToArray());
        sellerTable.WidthPercentage = 100;
        // saleRowLayout stays true for every bill type except PurchaseBill, DebitNote and
        // PurchaseOrder. It decides the party headings and whether tax rates come from the sale
        // fields (cgst, sgst, cess) or the purchase fields (purchaseGst, purchaseCESS).
        bool saleRowLayout = true;       
        if (data.BillType == "PurchaseBill" || data.BillType == "DebitNote" || data.BillType == "PurchaseOrder")
        {
            saleRowLayout = false;
        }



        if (setting.includeLogo && setting.logoImage != string.Empty)
        {
            // The logo string is decoded from Base64 and scaled to fit the size of the first logo
            // preview in SettingsPage. A decoding or image error is only logged, and the PDF
            // continues without the logo.
            try//crashes 
            {
                PdfPCell logoCell = new PdfPCell();
                Image logoImage = Image.GetInstance(Convert.FromBase64String(setting.logoImage)); 
                // The maximum size is the preview RectTransform's sizeDelta, which is a UI
                // measurement. It is used directly as a PDF size in points, so the printed logo
                // follows the on-screen preview box.
                float maxWidth = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.x;
                float maxHeight = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.y;           
                logoImage.ScaleToFit(maxWidth, maxHeight);
                logoCell.AddElement(logoImage);
                logoCell.Border = 0;
                logoCell.HorizontalAlignment = Element.ALIGN_CENTER;
                sellerTable.AddCell(logoCell);
            }
            catch(Exception e)
            {
                Debug.LogError(e.Message);
            }
               

        }
        PdfPCell businessNameCell = new PdfPCell();
        businessNameCell.PaddingLeft = 10;
        if (setting.includeLogo && setting.logoImage != string.Empty)
        {
            businessNameCell.Border = Rectangle.NO_BORDER;//set border of the cell here
        }
        else
        {
            businessNameCell.Border = Rectangle.NO_BORDER;//set border of the cell here
        }

        // A nested two-column table (1.2 : 4) holds label and value pairs: GSTIN, Address and
        // State. Each pair is added only when its source is non-empty or enabled, so cells always
        // come in pairs and rows are never left half filled.
        PdfPTable BDetails = new PdfPTable(new float[] { 1.2f, 4f });
        BDetails.WidthPercentage = 100;

        // GetFinalPhrase(text, size, bold, color) builds the phrase for the business name at 12
        // points, bold, in the primary color.
        Paragraph business = new Paragraph(GetFinalPhrase(logo.BusinessName, 12, true, primary));
        businessNameCell.AddElement(business);
        if (logo.GSTIN != string.Empty)
        {
            PdfPCell GST = new PdfPCell(new Phrase($"GSTIN:", fontNormal));
            GST.Border = Rectangle.NO_BORDER;
            PdfPCell GST_value = new PdfPCell(new Phrase(logo.GSTIN, fontNormal));
            GST_value.Border = Rectangle.NO_BORDER;
            BDetails.AddCell(GST);
            BDetails.AddCell(GST_value);
        }
        if (logo.BillingAddress != string.Empty)
        {
            PdfPCell BillAdr = new PdfPCell(new Phrase($"Address:", fontNormal));
            BillAdr.Border = Rectangle.NO_BORDER;
            // The address value joins the billing address, PIN code and city with ", ". For
            // example, "12 Main Rd", "560001" and "Pune" become "12 Main Rd, 560001, Pune". Only
            // the billing address is checked for emptiness, so an empty PIN code or city still
            // leaves its comma in place.
            PdfPCell BillAdr_value = new PdfPCell(GetFinalPhrase(logo.BillingAddress + ", " + logo.pinCode + ", " + logo.City, 10, false, primary));
            BillAdr_value.Border = Rectangle.NO_BORDER;

            BDetails.AddCell(BillAdr);
            BDetails.AddCell(BillAdr_value);
        }
        // The seller's state comes from the invoice settings' placeOfSupply, not from the business
        // details. The same placeOfSupply value later decides whether tax is split into CGST and
        // SGST or shown as IGST.
        if (setting.includePOS )
        {
            PdfPCell Pos = new PdfPCell(new Phrase($"State:", fontNormal));
            Pos.Border = Rectangle.NO_BORDER;
            PdfPCell Pos_value = new PdfPCell(new Phrase(setting.placeOfSupply, fontNormal));
            Pos_value.Border = Rectangle.NO_BORDER;
            BDetails.AddCell(Pos);
            BDetails.AddCell(Pos_value);

        }
        businessNameCell.AddElement(BDetails);

        // Split the input string into entries
        if (logo.License != null && logo.License.Length > 0)
        {
            // Each comma-separated licence entry becomes its own paragraph. For example,
            // "DL-1,FSSAI-2" gives two lines. Empty entries from consecutive commas are kept,
            // because StringSplitOptions.None does not drop them.
            string[] splitlicense = logo.License.Split(",", StringSplitOptions.None);

            // Iterate through the entries and add each one as a paragraph
            for (int i = 0; i < splitlicense.Length; i++)
            {
                Paragraph lic = new Paragraph(GetFinalPhrase(splitlicense[i], 10, false, primary));
                businessNameCell.AddElement(lic);
            }
        }

        //add table
        sellerTable.AddCell(businessNameCell);          


        sellerDetailsCell.AddElement(sellerTable);
        headerTable.AddCell(sellerDetailsCell);

        //INVOICE Details

        PdfPCell invoiceDetailsCell = new PdfPCell();
        // The invoice cell has only top and right borders. The seller cell's right border, or the
        // table edge, closes it on the left.
        invoiceDetailsCell.Border = Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;
        invoiceDetailsCell.PaddingTop = 15;//set border of the cell here

        // The invoice identifier table is fixed at 180 points wide and centred. Its 2 : 3 weights
        // give 72 points to the labels and 108 to the values.
        PdfPTable invoiceTable = new PdfPTable(new float[] { 2, 3 });
        invoiceTable.TotalWidth = 180;
        invoiceTable.LockedWidth = true;
        invoiceTable.HorizontalAlignment = Element.ALIGN_CENTER;     

        PdfPCell invoicePoint = new PdfPCell(GetFinalPhrase("Invoice ID:", 10, true, primary));
        invoicePoint.Border = Rectangle.NO_BORDER;
        invoiceTable.AddCell(invoicePoint);

        PdfPCell invoiceNumber = new PdfPCell(new Phrase(data.billID, fontNormal));
        invoiceNumber.Border = Rectangle.NO_BORDER;
        invoiceTable.AddCell(invoiceNumber);

        PdfPCell billDateText = new PdfPCell(GetFinalPhrase("Invoice No:", 10, true, primary));
        billDateText.Border = Rectangle.NO_BORDER;
        invoiceTable.AddCell(billDateText);

        // The number printed is the settings' BillNumberPrefix followed by data.invoiceNumber. For
        // example, a prefix of "INV-" and number 42 print "INV-42".
        PdfPCell BillDate = new PdfPCell(new Phrase(invoiceSettings.BillNumberPrefix + data.invoiceNumber, fontNormal));
        BillDate.Border = Rectangle.NO_BORDER;
        invoiceTable.AddCell(BillDate);


        // The original invoice row appears only when originalInvoiceNumber is non-empty, reusing
        // the label and value cell variables from the previous row.
        if(data.originalInvoiceNumber != string.Empty)
        {
            billDateText = new PdfPCell(GetFinalPhrase("Original Invoice No:", 10, true, primary));
            billDateText.Border = Rectangle.NO_BORDER;
            invoiceTable.AddCell(billDateText);

            BillDate = new PdfPCell(new Phrase(data.originalInvoiceNumber, fontNormal));
            BillDate.Border = Rectangle.NO_BORDER;
            invoiceTable.AddCell(BillDate);
        }


        PdfPCell paymentText = new PdfPCell(GetFinalPhrase("Date:", 10, true, primary));
        paymentText.Border = Rectangle.NO_BORDER;
        invoiceTable.AddCell(paymentText);

        PdfPCell value = new PdfPCell(new Phrase(data.Date, fontNormal));
        value.Border = Rectangle.NO_BORDER;
        invoiceTable.AddCell(value);

        // When an e-way bill exists, its number is read from the stored response object. Its
        // request JSON is also deserialized here. A null response or null response data would
        // throw at this point.
        if(data.Ewaybill != null)
        {
            var request = JsonConvert.DeserializeObject<GenerateEwayBill.EWayBillPayload>(data.Ewaybill.request);
            PdfPCell EwayNoText = new PdfPCell(GetFinalPhrase("E-Way bill No:", 10, true, primary));
            EwayNoText.Border = Rectangle.NO_BORDER;
            invoiceTable.AddCell(EwayNoText);

            PdfPCell EwayNo = new PdfPCell(new Phrase(data.Ewaybill.response.data.ewayBillNo.ToString(), fontNormal));
            EwayNo.Border = Rectangle.NO_BORDER;
            invoiceTable.AddCell(EwayNo);

        }
        


        invoiceDetailsCell.AddElement(invoiceTable);
        headerTable.AddCell(invoiceDetailsCell);


        doc.Add(headerTable);
        /////BILL Details START

        List<float> billFromCellList = new List<float>();
        // The party table always has a bill-from or bill-to column and a ship or dispatch column.
        // A third, equal column is added when the bill has additional fields or when an e-invoice
        // carries e-way details. The cell-adding code below checks the same two conditions in the
        // same order, so the row fills exactly.
        billFromCellList.Add(1);
        billFromCellList.Add(1);
        if(data.additionalFields != null && data.additionalFields.Length != 0)
        {
            billFromCellList.Add(1);
        }
        else if(data.Einvoice != null && data.Einvoice.request.EwbDtls != null)
        {
            billFromCellList.Add(1);
        }

        PdfPTable billFromTable = new PdfPTable(billFromCellList.ToArray());
        billFromTable.WidthPercentage = 100;

        PdfPCell billFromCell = new PdfPCell();
        billFromCell.Border = Rectangle.TOP_BORDER | Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER;//set border of the cell here
        billFromCell.PaddingLeft = 10;

        // The heading reads "Buyer (bill to)" for sales layouts and "Seller (bill from)" for
        // purchase layouts, because the customerDetails party is the counterparty in both cases.
        Paragraph billFrom = new Paragraph(new Phrase(saleRowLayout? "Buyer (bill to)" : "Seller (bill from)", fontTitle));
        billFromCell.AddElement(billFrom);
        Paragraph name = new Paragraph(GetFinalPhrase(customerDetails.Name, 12, false, primary));
        billFromCell.AddElement(name);
        Paragraph address1 = new Paragraph(GetFinalPhrase(customerDetails.address.BillingAddressLine1, 10, false, primary));
        billFromCell.AddElement(address1);
        // The City and State lines read from data.customerDetails, while the name, address, mobile
        // and GSTIN lines read from the customerDetails parameter. The two sources are not
        // compared.
        address1 = new Paragraph(new Phrase("City : " + data.customerDetails.address.BillingCity, fontNormal));
        billFromCell.AddElement(address1);
        Paragraph Mobile = new Paragraph(GetFinalPhrase("Mobile : " + customerDetails.phoneNumber, 10, false, primary));
        billFromCell.AddElement(Mobile);
        if (customerDetails.Gstin != string.Empty)
        {
            Paragraph customerTax = new Paragraph(new Phrase("GSTIN : " + customerDetails.Gstin, fontNormal));
            billFromCell.AddElement(customerTax);
        }
        Paragraph Bcity = new Paragraph(new Phrase("State : " + data.customerDetails.address.StateBilling, fontNormal));
        billFromCell.AddElement(Bcity);
        // Custom customer fields print as "key : value" in the dictionary's enumeration order, one
        // paragraph each.
        if(customerDetails.CustomerAdditionalFields != null && customerDetails.CustomerAdditionalFields.Count != 0)
        {
            foreach (var pair in customerDetails.CustomerAdditionalFields)
            {
                Paragraph additionalField = new Paragraph(GetFinalPhrase(pair.Key + " : " + pair.Value, 10, false, primary));
                billFromCell.AddElement(additionalField);
            }
        }
        billFromCell.AddElement(titleName);//to get an empty gap
        billFromTable.AddCell(billFromCell);


        PdfPCell billToCell = new PdfPCell();
        billToCell.Border = Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;//set border of the cell here
        billToCell.PaddingLeft = 10;

        // The consignee block uses the shipping name, phone, address, city and state, with a
        // heading that says "Ship to" for sales and "Dispatch From" for purchases.
        Paragraph billTo = new Paragraph(new Phrase(saleRowLayout? "Cosignee (Ship to)" : "Cosignee (Dispatch From)", fontTitle));
        billToCell.AddElement(billTo);

        name = new Paragraph(GetFinalPhrase(customerDetails.address.shippingName, 12, false, primary));
        billToCell.AddElement(name);
        Mobile = new Paragraph(GetFinalPhrase("Mobile : " + customerDetails.address.shippingPhone, 10, false, primary));
        billToCell.AddElement(Mobile);
        address1 = new Paragraph(GetFinalPhrase(customerDetails.address.ShippingAddressLine1, 10, false, primary));
        billToCell.AddElement(address1);

        Paragraph city = new Paragraph(GetFinalPhrase("City : " + customerDetails.address.ShippingCity, 10, false, primary));
        billToCell.AddElement(city);
        Paragraph code = new Paragraph(new Phrase("State : " + data.customerDetails.address.StateShipping, fontNormal));
        billToCell.AddElement(code);

        billFromTable.AddCell(billToCell);

        // Bill-level additional fields print as "name : value" lines. When the e-invoice also has
        // e-way details, the dispatch document number, vehicle number, the seller's city as origin
        // and the shipping city as destination are appended to the same cell.
        if(data.additionalFields != null && data.additionalFields.Length != 0) 
        {
            PdfPCell additionalFieldCell = new PdfPCell();
            additionalFieldCell.Border = Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;//set border of the cell here
            additionalFieldCell.PaddingLeft = 10;
            for(int i =0; i< data.additionalFields.Length; i++)
            {
                additionalFieldCell.AddElement(GetFinalPhrase(data.additionalFields[i].fieldName + " : " + data.additionalFields[i].fieldValue, 10, false, primary));
            }
            if(data.Einvoice != null && data.Einvoice.request.EwbDtls != null)
            {
                additionalFieldCell.AddElement(GetFinalPhrase("Dispatch Doc No : "+data.Einvoice.request.EwbDtls.Transdocno,10, false, primary));
                additionalFieldCell.AddElement(GetFinalPhrase("Vehicle No : "+data.Einvoice.request.EwbDtls.Vehno,10, false, primary));
                additionalFieldCell.AddElement(GetFinalPhrase("Dispatch From : "+ logo.City, 10, false, primary));
                additionalFieldCell.AddElement(GetFinalPhrase("Destination : "+data.customerDetails.address.ShippingCity,10, false, primary));
            }
            billFromTable.AddCell(additionalFieldCell);
        }
        else if(data.Einvoice != null && data.Einvoice.request.EwbDtls != null)
        {
            PdfPCell additionalFieldCell = new PdfPCell();
            additionalFieldCell.Border = Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;//set border of the cell here
            additionalFieldCell.PaddingLeft = 10;
            additionalFieldCell.AddElement(GetFinalPhrase("Dispatch Doc No : "+data.Einvoice.request.EwbDtls.Transdocno,10, false, primary));
            additionalFieldCell.AddElement(GetFinalPhrase("Vehicle No : "+data.Einvoice.request.EwbDtls.Vehno,10, false, primary));
            additionalFieldCell.AddElement(GetFinalPhrase("Dispatch From : "+ logo.City, 10, false, primary));
            additionalFieldCell.AddElement(GetFinalPhrase("Destination : "+data.customerDetails.address.ShippingCity,10, false, primary));
            billFromTable.AddCell(additionalFieldCell);
        }

        doc.Add(billFromTable);

        ////BILL Details END




        //PRODUCT TABLE
        float invoiceTableHeight = calculateBottomTableWidthTally(data, saleRowLayout, invoiceSettings, customerDetails);
        Debug.Log(invoiceTableHeight);
        // GetVerticalPosition(true) is measured from the bottom of the page, so subtracting it
        // from the page height gives the distance already used from the top. For example, on an
        // 842-point page with the write position at 500, writerPosition is 342.
        float writerPosition = doc.PageSize.Height - writer.GetVerticalPosition(true);
        // emptyHeight is the space the item rows could fill before the reserved bottom section.
        // Continuing the example with 10-point margins and a reserved height of 200: 842 − 10 − 10
        // − 200 − 342 = 280.
        float emptyHeight = doc.PageSize.Height - doc.TopMargin - doc.BottomMargin - invoiceTableHeight - writerPosition ;

      
        // The item columns are SR (0.4), ITEMS (3), QTY (0.5), then optional BATCH, HSN and EXPIRY
        // columns of weight 1 each, then RATE (1.3), TAXABLE (1.3), TAX (1.2) and TOTAL (1.4). The
        // header cells, each item row, the filler row and the footer row must all add cells in
        // step with this list.
        List<float> columns = new List<float>();
        columns.AddRange(new float[] { 0.4f, 3f, 0.5f });

        if (invoiceSettings.includeBatchName)
        {
            columns.Add(1);
        }
        if (invoiceSettings.includeHSNCode)
        {
            columns.Add(1);
        }
        if (invoiceSettings.includeExpiryDate)
        {
            columns.Add(1);
        }
        columns.AddRange(new float[] { 1.3f, 1.3f, 1.2f, 1.4f });
               

        

        PdfPTable productTable = new PdfPTable(columns.ToArray());//sr. name qty 
        productTable.WidthPercentage = 100;



        // The 6.5-point top padding is shared by the header, item and footer cells so their text
        // lines up. Item name cells use 2 points less because their paragraphs add their own
        // padding.
        float paddingtop = 6.5f;
        
        // Header cells are filled with the theme color and drawn with full borders. The SR cell's
        // 26-point minimum height sets the height of the whole header row.
        PdfPCell Sr = new PdfPCell(GetFinalPhrase("SR", 8, false, secondary));
        Sr.PaddingTop = paddingtop;
        Sr.MinimumHeight = 26;// set the height here
        Sr.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
        Sr.VerticalAlignment = PdfPCell.ALIGN_CENTER;
        Sr.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        Sr.BackgroundColor = theme;
        productTable.AddCell(Sr);

        PdfPCell itemHeader = new PdfPCell(GetFinalPhrase("ITEMS", 8, false, secondary));
        itemHeader.PaddingTop = paddingtop;
        itemHeader.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
        itemHeader.VerticalAlignment = PdfPCell.ALIGN_CENTER;
        itemHeader.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        itemHeader.BackgroundColor = theme;
        productTable.AddCell(itemHeader);

        PdfPCell qty = new PdfPCell(GetFinalPhrase("QTY", 8, false, secondary));
        qty.PaddingTop = paddingtop;
        qty.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
        qty.VerticalAlignment = PdfPCell.ALIGN_CENTER;
        qty.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        qty.BackgroundColor = theme;
        productTable.AddCell(qty);

        if (invoiceSettings.includeBatchName)
        {
            PdfPCell batch = new PdfPCell(GetFinalPhrase("BATCH", 8, false, secondary));
            batch.PaddingTop = paddingtop;
            batch.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            batch.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            batch.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
            batch.BackgroundColor = theme;
            productTable.AddCell(batch);
        }
        if (invoiceSettings.includeHSNCode)
        {
            PdfPCell HSN = new PdfPCell(GetFinalPhrase("HSN", 8, false, secondary));
            HSN.PaddingTop = paddingtop;
            HSN.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            HSN.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            HSN.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
            HSN.BackgroundColor = theme;
            productTable.AddCell(HSN);
        }
        if (invoiceSettings.includeExpiryDate)
        {
            PdfPCell expiryDate = new PdfPCell(GetFinalPhrase("EXPIRY", 8, false, secondary));
            expiryDate.PaddingTop = paddingtop;
            expiryDate.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            expiryDate.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            expiryDate.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
            expiryDate.BackgroundColor = theme;
            productTable.AddCell(expiryDate);
        }
        PdfPCell rate = new PdfPCell(GetFinalPhrase("RATE/ITEM", 8, false, secondary));
        rate.PaddingTop = paddingtop;
        rate.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
        rate.VerticalAlignment = PdfPCell.ALIGN_CENTER;
        rate.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        rate.BackgroundColor = theme;
        productTable.AddCell(rate);

        PdfPCell taxable = new PdfPCell(GetFinalPhrase("TAXABLE VALUE", 8, false, secondary));
        taxable.PaddingTop = paddingtop;
        taxable.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
        taxable.VerticalAlignment = PdfPCell.ALIGN_CENTER;
        taxable.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        taxable.BackgroundColor = theme;
        productTable.AddCell(taxable);

        PdfPCell Tax = new PdfPCell(GetFinalPhrase("TAX", 8, false, secondary));
        Tax.PaddingTop = paddingtop;
        Tax.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
        Tax.VerticalAlignment = PdfPCell.ALIGN_CENTER;
        Tax.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        Tax.BackgroundColor = theme;
        productTable.AddCell(Tax);

        PdfPCell total = new PdfPCell(GetFinalPhrase("TOTAL", 8, false, secondary));
        total.PaddingTop = paddingtop;
        total.PaddingRight = 6.5f;
        total.VerticalAlignment = PdfPCell.ALIGN_CENTER;
        total.HorizontalAlignment = PdfPCell.ALIGN_RIGHT;
        total.Border = Rectangle.RIGHT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        total.BackgroundColor = theme;
        productTable.AddCell(total);
        //attach items
        for (int i = 0; i < data.billItems.Length; i++)
        {

            // The serial number is the 1-based position of the item in data.billItems.
            Sr = new PdfPCell(GetFinalPhrase((i + 1).ToString(), 8, false, primary));
            Sr.PaddingTop = paddingtop;
            Sr.MinimumHeight = 26;// set the height here
            Sr.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            Sr.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            Sr.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER;
            Sr.BorderColor = BaseColor.BLACK;
            productTable.AddCell(Sr);

            itemHeader = new PdfPCell();
            itemHeader.PaddingTop = paddingtop - 2;
            // The name paragraph and the description paragraph (in the lighter color) share one
            // cell, with a line height of 1.2 times the font size.
            Paragraph p1 = new Paragraph(GetFinalPhrase(data.billItems[i].product.Name, 8, false, primary));
            p1.PaddingTop = paddingtop;
            p1.SetLeading(0, 1.2f);
            itemHeader.AddElement(p1);
            p1 = new Paragraph(GetFinalPhrase(data.billItems[i].product.Description, 8, false, PrimaryTColor));
            p1.SetLeading(0, 1.2f );
            itemHeader.AddElement(p1);
            itemHeader.HorizontalAlignment = PdfPCell.ALIGN_LEFT;
            itemHeader.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            itemHeader.Border = Rectangle.RIGHT_BORDER;
            productTable.AddCell(itemHeader);

            // Items whose product has a Conversion use the bill item's own QuantityType, parsed as
            // an index into quantityTypeList. Other items use the product's default quantitytype.
            // For example, Quantity 5 with index 2 prints 5 followed by the short form at index 2,
            // with no space. A non-numeric QuantityType makes int.Parse throw.
            if (data.billItems[i].product.Conversion != null)
            {
                qty = new PdfPCell(GetFinalPhrase(data.billItems[i].Quantity.ToString() + AddProduct.instance.quantityTypeList[int.Parse(data.billItems[i].QuantityType)].shortForm, 8, false, primary));
            }
            else
            {
                qty = new PdfPCell(GetFinalPhrase(data.billItems[i].Quantity.ToString() + AddProduct.instance.quantityTypeList[data.billItems[i].product.quantitytype].shortForm, 8, false, primary));
            }

            qty.PaddingTop = paddingtop;
            qty.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            qty.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            qty.Border = Rectangle.RIGHT_BORDER;
            productTable.AddCell(qty);

            if (invoiceSettings.includeBatchName)
            {
                // The batch cell defaults to "-" and is replaced by the batch name only when the
                // product's batches dictionary contains the item's batchId.
                PdfPCell batch = new PdfPCell(new Phrase($"-", fontNormal));
                if (data.billItems[i].product.batches != null && data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId))
                {   
                    batch = new PdfPCell(GetFinalPhrase(data.billItems[i].product.batches[data.billItems[i].batchId].batchName, 8, false, primary));
                }
                batch.PaddingTop = paddingtop;
                batch.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                batch.VerticalAlignment = PdfPCell.ALIGN_CENTER;
                batch.Border = Rectangle.RIGHT_BORDER;
                productTable.AddCell(batch);

            }
            if (invoiceSettings.includeHSNCode)
            {
                PdfPCell HSN = new PdfPCell(GetFinalPhrase(data.billItems[i].product.HSNCode, 8, false, primary));
                HSN.PaddingTop = paddingtop;
                HSN.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                HSN.VerticalAlignment = PdfPCell.ALIGN_CENTER;
                HSN.Border = Rectangle.RIGHT_BORDER;
                productTable.AddCell(HSN);
            }
            if (invoiceSettings.includeExpiryDate)
            {
                // A batchId of "0" takes the expiry date from the product itself, and the
                // placeholder text "Default Expiry Date" prints as "-". Any other batchId looks up
                // the batch's expiryDate, and falls back to "-" when there are no batches or the
                // ID is missing.
                if(data.billItems[i].batchId == "0")
                {
                    string e_date = data.billItems[i].product.ExpiryDate;
                    if (e_date == "Default Expiry Date") { e_date = "-"; }   
                    PdfPCell expiryDate = new PdfPCell(GetFinalPhrase(e_date, 8, false, primary));
                    expiryDate.PaddingTop = paddingtop;
                    expiryDate.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                    expiryDate.VerticalAlignment = PdfPCell.ALIGN_CENTER;
                    expiryDate.Border = Rectangle.RIGHT_BORDER;
                    productTable.AddCell(expiryDate);
                    
                }
                else
                {                   
                    string batchExpiry = data.billItems[i].product.batches != null && data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId) ? data.billItems[i].product.batches[data.billItems[i].batchId].expiryDate : "-";
                    PdfPCell expiryDate = new PdfPCell(GetFinalPhrase(batchExpiry, 8, false, primary));
                    expiryDate.PaddingTop = paddingtop;
                    expiryDate.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                    expiryDate.VerticalAlignment = PdfPCell.ALIGN_CENTER;
                    expiryDate.Border = Rectangle.RIGHT_BORDER;
                    productTable.AddCell(expiryDate);
                }
               
            }

            // RATE/ITEM shows the unit price less the per-unit discountedAmount. For example, a
            // price of 100 with a discount of 10 prints 90.
            rate = new PdfPCell(GetFinalPhrase(FormatCurrencyWithCommas(data.billItems[i].price - data.billItems[i].discountedAmount), 8, false, primary));
            rate.PaddingTop = paddingtop;
            rate.HorizontalAlignment = PdfPCell.ALIGN_CENTER;           
            rate.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            rate.Border = Rectangle.RIGHT_BORDER;
            productTable.AddCell(rate);

            // TAXABLE VALUE is the per-unit taxableAmount multiplied by Quantity. For example, 100
            // × 2 = 200.
            taxable = new PdfPCell(GetFinalPhrase(FormatCurrencyWithCommas(data.billItems[i].taxableAmount * data.billItems[i].Quantity), 8, false, primary));
            taxable.PaddingTop = paddingtop;
            taxable.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
            taxable.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            taxable.Border = Rectangle.RIGHT_BORDER;
            productTable.AddCell(taxable);

            Tax = new PdfPCell();
            // The tax amount is found by subtracting the taxable value from a gross total. When
            // prices exclude tax, the price is first grossed up by cgst + sgst + cess. For
            // example, a price of 100 at 9 + 9 + 0 becomes 118, and with quantity 2, no discount
            // and a taxable amount of 100, the tax is (118 − 0) × 2 − 200 = 36. When prices
            // already include tax, the price is used as it is.
            double temp = data.billItems[i].price;
            if (!data.RatePerItemIncludeTax)
            {
                temp = temp + (temp * (data.billItems[i].product.cgst + data.billItems[i].product.sgst + data.billItems[i].product.cess) / 100);
            }
            
            Paragraph sellTotal = new Paragraph(GetFinalPhrase(FormatCurrencyWithCommas((temp - data.billItems[i].discountedAmount) * data.billItems[i].Quantity - (data.billItems[i].taxableAmount*data.billItems[i].Quantity) ), 8, false, primary));
            sellTotal.PaddingTop = paddingtop - 2;
            sellTotal.Alignment = Element.ALIGN_CENTER;
            Tax.AddElement(sellTotal);
            // The small rate line under the amount shows cgst + sgst for sales layouts, and for
            // purchase items whose purchaseGst is −1. Otherwise it shows purchaseGst. In both
            // branches the cess suffix appears only when product.cess is non-zero, but the
            // purchase branch prints purchaseCESS as the value. The result looks like "Gst:18%
            // Cess12%".
            if (saleRowLayout || data.billItems[i].product.purchaseGst == -1)
            {
                string taxgst = $"Gst:" + ((float) data.billItems[i].product.cgst +(float) data.billItems[i].product.sgst).ToString() + "%";
                if (data.billItems[i].product.cess != 0)
                {
                    taxgst = $"{taxgst} Cess" + data.billItems[i].product.cess.ToString() + "%";
                }
                sellTotal = new Paragraph($"{taxgst}", fontSmall);
                sellTotal.SetLeading(0, 1.2f);
                sellTotal.Alignment = Element.ALIGN_CENTER;
                Tax.AddElement(sellTotal);
            }
            else
            {
                string taxgst = $"Gst:" + data.billItems[i].product.purchaseGst.ToString() + "%";
                if (data.billItems[i].product.cess != 0)
                {
                    taxgst = $"{taxgst} Cess" + data.billItems[i].product.purchaseCESS.ToString() + "%";
                }
                sellTotal = new Paragraph($"{taxgst}", fontSmall);
                sellTotal.SetLeading(0, 1.2f);
                sellTotal.Alignment = Element.ALIGN_CENTER;
                Tax.AddElement(sellTotal);
            }
            Tax.HorizontalAlignment = Element.ALIGN_CENTER;
               
            Tax.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            Tax.Border = Rectangle.RIGHT_BORDER;
            
            productTable.AddCell(Tax);

            // TOTAL prints the item's stored totalPrice in the normal font. It is not recalculated
            // from the rate and tax cells above.
            total = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.billItems[i].totalPrice), fontNormal));
            total.PaddingTop = paddingtop;
            total.PaddingRight = 6.5f;
            total.VerticalAlignment = PdfPCell.ALIGN_CENTER;
            total.HorizontalAlignment = PdfPCell.ALIGN_RIGHT;
            total.Border = Rectangle.RIGHT_BORDER;
            productTable.AddCell(total);
        }

        // The item rows are added as one table. A new table with the same column weights is then
        // started for the filler and footer rows, so the space used by the items can be measured
        // in between.
        doc.Add(productTable);
        productTable = new PdfPTable(columns.ToArray());//sr. name qty 
        productTable.WidthPercentage = 100;
        // heightOfProducts uses the same formula as emptyHeight but with the write position taken
        // after the items. For example, if the position moves from 500 to 380, the result is 842 −
        // 10 − 10 − 380 − 342 = 100. Subtracting that and a fixed 70 from the earlier 280 leaves a
        // requiredHeight of 110 points of filler.
        float heightOfProducts = doc.PageSize.Height - doc.TopMargin - doc.BottomMargin - writer.GetVerticalPosition(true) - writerPosition;
        float requiredHeight = emptyHeight-heightOfProducts-70;//52 is the height for fotter and 18 for the total table
        // The filler row is added only when the document's PageNumber is 0 and the computed gap is
        // positive. Otherwise the footer row follows the item rows directly.
        if (doc.PageNumber == 0 )
        {
            if(requiredHeight > 0)
            {
            Debug.Log("adding empty space");
            
            //padding for nothing
            PdfPCell pad = new PdfPCell(new Phrase($" "));
                pad.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER;
                pad.MinimumHeight = requiredHeight;            
                productTable.AddCell(pad);
                pad = new PdfPCell(new Phrase($" "));
                pad.Border = Rectangle.RIGHT_BORDER;

                productTable.AddCell(pad);
                productTable.AddCell(pad);
                if (invoiceSettings.includeHSNCode)
                {
                    productTable.AddCell(pad);
                }
                if(invoiceSettings.includeExpiryDate)
                {
                    productTable.AddCell(pad);
                }
                if (invoiceSettings.includeBatchName)
                {
                    productTable.AddCell(pad);
                }
                productTable.AddCell(pad);
                productTable.AddCell(pad);
                productTable.AddCell(pad);
                productTable.AddCell(pad);
            }
        }     

        //bottom Add for product i.e extra layout
        PdfPCell bottompaddingtop = new PdfPCell();
        bottompaddingtop.PaddingTop = paddingtop;
        bottompaddingtop.MinimumHeight = 26;// set the height here
        bottompaddingtop.Border = Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER | Rectangle.LEFT_BORDER;
        bottompaddingtop.BackgroundColor = theme;       
        productTable.AddCell(bottompaddingtop);

        productTable.AddCell(bottompaddingtop);
        productTable.AddCell(bottompaddingtop);
        if (invoiceSettings.includeBatchName)
        {
            productTable.AddCell(bottompaddingtop);
        }
        if(invoiceSettings.includeHSNCode)
        {
            productTable.AddCell(bottompaddingtop);
        }
        if(invoiceSettings.includeExpiryDate)
        {
            productTable.AddCell(bottompaddingtop);
        }
        productTable.AddCell(bottompaddingtop);
        productTable.AddCell(bottompaddingtop);
        productTable.AddCell(bottompaddingtop);

        // The footer total comes from data.TotalAmount and is not summed from the item totals
        // printed above.
        PdfPCell footer = new PdfPCell(new Phrase(FormatCurrencyWithCommas(data.TotalAmount), fontBillHeader));//footer for price i guess
        footer.PaddingTop = paddingtop;
        footer.PaddingRight = 6.5f;
        footer.VerticalAlignment = PdfPCell.ALIGN_CENTER;
        footer.HorizontalAlignment = PdfPCell.ALIGN_RIGHT;
        footer.Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER | Rectangle.BOTTOM_BORDER | Rectangle.TOP_BORDER;
        footer.BackgroundColor = theme;
        footer.BorderColor = secondary;     
        productTable.AddCell(footer);

        doc.Add(productTable);

        //GST MAP
        Dictionary<string, double> temT = new Dictionary<string, double>();
        // Check becomes true when any item's product has a non-zero cess, even in the purchase
        // branch that stores purchaseCESS. That single flag adds a CESS column to the header and
        // to every summary row.
        bool Check = false;
        for (int i = 0; i < data.billItems.Length; i++)
        {
            if (saleRowLayout || data.billItems[i].product.purchaseGst == -1)
            {
                AddProduct.GSTDetails details = new AddProduct.GSTDetails();              
                details.CGST = data.billItems[i].product.cgst;
                details.SGST = data.billItems[i].product.sgst;
                details.IGST = data.billItems[i].product.gst;
                details.CESS = data.billItems[i].product.cess;
                if (data.billItems[i].product.cess != 0) { Check = true; }
                string jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(details);
                if (temT.ContainsKey(jsonValue))
                {
                    temT[jsonValue] += (data.billItems[i].taxableAmount * data.billItems[i].Quantity);
                }
                else
                {
                    temT.Add(jsonValue, (data.billItems[i].taxableAmount * data.billItems[i].Quantity));//add taxable price here
                }
            }
            else
            {
                AddProduct.GSTDetails details = new AddProduct.GSTDetails();
                // For purchase-rate items, CGST and SGST are each half of purchaseGst and IGST is
                // the whole value. For example, 18 gives 9, 9 and 18.
                details.CGST = data.billItems[i].product.purchaseGst/2;
                details.SGST = data.billItems[i].product.purchaseGst / 2;
                details.IGST = data.billItems[i].product.purchaseGst;
                details.CESS = data.billItems[i].product.purchaseCESS;

                if (data.billItems[i].product.cess != 0) { Check = true; }
                string jsonValue = Newtonsoft.Json.JsonConvert.SerializeObject(details);
                if (temT.ContainsKey(jsonValue))
                {
                    temT[jsonValue] += (data.billItems[i].taxableAmount * data.billItems[i].Quantity);
                }
                else
                {
                    temT.Add(jsonValue, (data.billItems[i].taxableAmount * data.billItems[i].Quantity));//add taxable price here
                }
            }
        }

        doc.Add(titleName);//to get an empty gap

        // The tax summary has three equal columns: taxable value, a nested table holding the
        // per-tax breakdown, and total tax. Every summary row, including the header and the final
        // total row, adds exactly three cells.
        PdfPTable totalBorderTable = new PdfPTable(3);
        totalBorderTable.WidthPercentage = 100;

        PdfPCell totalCell = new PdfPCell(GetFinalPhrase("Taxable value", 8, true, secondary));       
        totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        totalCell.BackgroundColor = theme;
        totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
        totalBorderTable.AddCell(totalCell);

        List<float> totalColumns = new List<float>();      
       
        // When the settings' placeOfSupply equals the customer's shipping state, tax is shown as
        // separate CGST and SGST columns; otherwise it is shown as a single IGST column. The same
        // comparison is repeated for the header and for each row, so their nested tables have the
        // same columns.
        if(invoiceSettings.placeOfSupply == customerDetails.address.StateShipping)
        {
            totalColumns.Add(1);
            totalColumns.Add(1);
        }
        else
        {
            totalColumns.Add(1);
        }
        if (Check)
        {
            totalColumns.Add(1);
        }


        PdfPTable totalTable = new PdfPTable(totalColumns.ToArray());
        totalTable.WidthPercentage = 100;

        if (invoiceSettings.placeOfSupply == customerDetails.address.StateShipping)
        {
            totalCell = new PdfPCell(GetFinalPhrase("CGST", 8, true, secondary));
            totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER;
            totalCell.BackgroundColor = theme;
            totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
            totalTable.AddCell(totalCell);            

            totalCell = new PdfPCell(GetFinalPhrase("SGST", 8, true, secondary));
            // The last visible tax column gets the right border. So SGST or IGST is closed on the
            // right only when no CESS column follows it.
            if (Check)
            {
                totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER;
            }
            else
            {
                totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;
            }
            totalCell.BackgroundColor = theme;
            totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
            totalTable.AddCell(totalCell);
            
        }
        else
        {
            totalCell = new PdfPCell(GetFinalPhrase("IGST", 8, true, secondary));
            if (Check)
            {
                totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER;
            }
            else
            {
                totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;
            }

            totalCell.BackgroundColor = theme;
            totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
            totalTable.AddCell(totalCell);
        }

        if (Check)
        {
            totalCell = new PdfPCell(GetFinalPhrase("CESS", 8, true, secondary));
            totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;
            totalCell.BackgroundColor = theme;
            totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
            totalTable.AddCell(totalCell);
        }

        // The nested header table sits in a zero-padding cell, so its own borders line up with the
        // outer table's grid.
        totalCell = new PdfPCell();
        totalCell.Padding = 0;
        totalCell.Border = Rectangle.BOTTOM_BORDER;
        totalCell.BackgroundColor = theme;
        totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
        //add total table here
        totalCell.AddElement(totalTable);
        totalBorderTable.AddCell(totalCell);

        totalCell = new PdfPCell(GetFinalPhrase("Total Tax", 8, true, secondary));
        totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER | Rectangle.BOTTOM_BORDER;
        totalCell.BackgroundColor = theme;
        totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
        totalBorderTable.AddCell(totalCell);


        // totalTaxApplied adds up every row's IGST plus cess amount for the final "Total" row.
        double totalTaxApplied = 0;
        //loop through gst values here
        
     
        
        foreach (KeyValuePair<string, double> pair in temT)
        {
            // The rate set is read back from the JSON key, so each row's taxable amount and
            // percentages come from the same grouped entry.
            totalCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(pair.Value), 8, false, primary));          
            totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
            totalCell.BackgroundColor = BaseColor.WHITE;
            totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
            totalBorderTable.AddCell(totalCell);

            AddProduct.GSTDetails gstDetails = JsonConvert.DeserializeObject<AddProduct.GSTDetails>(pair.Key);
            List<float> dataColumns = new List<float>();
      
            if (invoiceSettings.placeOfSupply == customerDetails.address.StateShipping)
            {
                dataColumns.Add(1);
                dataColumns.Add(1);
            }
            else
            {
                dataColumns.Add(1);
            }

            if (Check)
            {
                dataColumns.Add(1);
            }


            totalTable = new PdfPTable(dataColumns.ToArray());
            totalTable.WidthPercentage = 100;

            // Tax is calculated from the grouped taxable value. IGST is value × IGST / 100 and
            // cess is value × CESS / 100. For example, 250 at 18% gives 45, and with 12% cess that
            // adds 30 more, for a total of 75.
            double IGST = (pair.Value * gstDetails.IGST) / 100;
            double CESS = (pair.Value * gstDetails.CESS) / 100;
            double totalTax = IGST + CESS;
            totalTaxApplied += totalTax;
            if (invoiceSettings.placeOfSupply == customerDetails.address.StateShipping)
            {
                // For same-state bills the IGST amount is split evenly into the CGST and SGST
                // cells. For example, 45 prints as 22.5 @9% in each, with the percentages taken
                // from the stored CGST and SGST fields.
                totalCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(IGST/2) + " @" + gstDetails.CGST.ToString() + "%", 8, false, primary));
                totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER;
                totalCell.BackgroundColor = BaseColor.WHITE;
                totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
                totalTable.AddCell(totalCell);

                totalCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(IGST/2)+" @" + gstDetails.SGST.ToString() + "%", 8, false, primary));
                if (Check)
                {
                    totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER;
                }
                else
                {
                    totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;
                }
                totalCell.BackgroundColor = BaseColor.WHITE;
                totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
                totalTable.AddCell(totalCell);
            }
            else
            {
                totalCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(IGST) + " @" + gstDetails.IGST.ToString() + "%", 8, false, primary));
                
                if (Check)
                {
                    totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER;
                }
                else
                {
                    totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;
                }
                totalCell.BackgroundColor = BaseColor.WHITE;
                totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
                totalTable.AddCell(totalCell);

            }

            if (Check)
            {
                totalCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(CESS) + " @" + gstDetails.CESS.ToString() + "%", 8, false, primary));
                totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER;
                totalCell.BackgroundColor = BaseColor.WHITE; ;
                totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
                totalTable.AddCell(totalCell);
            }

            totalCell = new PdfPCell();
            totalCell.Padding = 0;
            totalCell.Border = Rectangle.BOTTOM_BORDER;
            totalCell.BackgroundColor = BaseColor.WHITE;
            totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
            //add total table here
            totalCell.AddElement(totalTable);
            totalBorderTable.AddCell(totalCell);

            totalCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totalTax), 8, false, primary));
            totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER | Rectangle.BOTTOM_BORDER;
            totalCell.BackgroundColor = BaseColor.WHITE;
            totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
            totalBorderTable.AddCell(totalCell);
        }
        // The closing row labels the total, leaves the breakdown column blank, and prints the sum
        // of all rows' total tax.
        totalCell = new PdfPCell(GetFinalPhrase("Total", 8, false, primary));
        totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        totalCell.BackgroundColor = BaseColor.WHITE;
        totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
        totalBorderTable.AddCell(totalCell);

        totalCell = new PdfPCell(GetFinalPhrase(" ", 8, false, primary));
        totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.BOTTOM_BORDER;
        totalCell.BackgroundColor = BaseColor.WHITE;
        totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
        totalBorderTable.AddCell(totalCell);

        totalCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totalTaxApplied), 8, false, primary));
        totalCell.Border = Rectangle.LEFT_BORDER | Rectangle.TOP_BORDER | Rectangle.RIGHT_BORDER | Rectangle.BOTTOM_BORDER;
        totalCell.BackgroundColor = BaseColor.WHITE;
        totalCell.HorizontalAlignment = Element.ALIGN_CENTER;
        totalBorderTable.AddCell(totalCell);

        doc.Add(totalBorderTable);


        doc.Add(titleName); ;//to get an empty gap
        //amount in words
        //payment details

        List<float> segregateData = new List<float>();

        // The payment section is one column for the amount in words, plus a second column only
        // when ShowPaymentInfo is set.
        segregateData.Add(1);
        if (invoiceSettings.ShowPaymentInfo)
        {
            segregateData.Add(1);
        }

        PdfPTable payment = new PdfPTable(segregateData.ToArray());
        payment.WidthPercentage = 100;

        PdfPCell amountCell = new PdfPCell();
        Paragraph amtWordP = new Paragraph(new Phrase("Total (in words)", fontTitle));
        amountCell.AddElement(amtWordP);
        // The amount in words is produced from data.TotalAmount by ConvertAmountToWords.
        amtWordP = new Paragraph(new Phrase(ConvertAmountToWords(data.TotalAmount), fontNormal));
        amountCell.AddElement(amtWordP);  
        payment.AddCell(amountCell);

        if(invoiceSettings.ShowPaymentInfo)
        {
            amountCell = new PdfPCell();

            amountCell.Padding = 0;
            // Payment details take two thirds of the width and the UPI QR code takes one third.
            PdfPTable paymentInfoTable = new PdfPTable(new float[] { 2, 1 });
            paymentInfoTable.WidthPercentage = 100;
            PdfPCell paymentCell = new PdfPCell();
            paymentCell.Border = Rectangle.NO_BORDER;
            Paragraph paymenttP = new Paragraph(GetFinalPhrase("Payment info", 12, true, primary));
            paymentCell.AddElement(paymenttP);
            paymenttP = new Paragraph(GetFinalPhrase("UPI id:", 10, false, primary));
            paymenttP.SetLeading(0, 1.2f);
            paymentCell.AddElement(paymenttP);
            paymenttP = new Paragraph(GetFinalPhrase(logo.UPIId, 10, false, primary));
            paymenttP.SetLeading(0, 1.2f);
            paymentCell.AddElement(paymenttP);

            // The bank account shown is selected by using the settings' BankAccountShow as the key
            // into BankingPage.instance.accounts.
            BankAccountData bankData = BankingPage.instance.accounts[invoiceSettings.BankAccountShow];
            paymenttP = new Paragraph(GetFinalPhrase("Bank Account : "+ bankData.AccountDetails.AccountName, 10, false, primary));
            paymenttP.SetLeading(0, 1.2f);
            paymentCell.AddElement(paymenttP);
            paymenttP = new Paragraph(GetFinalPhrase("Account No : "+ bankData.AccountDetails.AccountNumber, 10, false, primary));
            paymenttP.SetLeading(0, 1.2f);
            paymentCell.AddElement(paymenttP);
            paymenttP = new Paragraph(GetFinalPhrase("IFSC : "+ bankData.AccountDetails.IFSCCode, 10, false, primary));
            paymenttP.SetLeading(0, 1.2f);
            paymentCell.AddElement(paymenttP);
            paymenttP = new Paragraph(GetFinalPhrase("Account Holder : "+ bankData.AccountDetails.AccountHolderName, 10, false, primary));
            paymenttP.SetLeading(0, 1.2f);
            paymentCell.AddElement(paymenttP);           

            paymentInfoTable.AddCell(paymentCell);

            paymentCell = new PdfPCell();
            paymentCell.Border = Rectangle.NO_BORDER;


            // The QR code encodes the payment string that MakeUpiPayment builds from the seller's
            // UPI ID and the bill total. The total goes from text to float via float.Parse. The
            // code is rendered to PNG and scaled into a 50 × 50 point box.
            Image Download = Image.GetInstance(BarcodeGenerator.GenerateQRCode(WhatsappWebAPI.instance.MakeUpiPayment(logo.UPIId," ", float.Parse(data.TotalAmount.ToString()), "payment")).EncodeToPNG());
            Download.Alignment = Element.ALIGN_RIGHT;
            Download.ScaleToFit(50, 50);
            paymentCell.HorizontalAlignment = Element.ALIGN_RIGHT;
            paymentCell.VerticalAlignment = Element.ALIGN_MIDDLE;
            paymentCell.AddElement(Download);

            paymentInfoTable.AddCell(paymentCell);

            amountCell.AddElement(paymentInfoTable);
            payment.AddCell(amountCell);

        }

        doc.Add(payment);

        ///////////////////TERMS CONCITIONS & SIGNATURE STAMP TABLE

        List<float> signatureColumns = new List<float>();

        // The terms cell is always present, and a second column for the signature is added only
        // when includeSignature is set.
        signatureColumns.Add(1);
        if (invoiceSettings.includeSignature)
        {
            signatureColumns.Add(1);
        }
        PdfPTable jk = new PdfPTable(signatureColumns.ToArray());
        jk.WidthPercentage = 100;

        PdfPCell TCCell = new PdfPCell();
        Paragraph TCP = new Paragraph(GetFinalPhrase("Terms of invoice", 12, true, primary));
        TCCell.AddElement(TCP);
        TCP = new Paragraph(GetFinalPhrase(data.TermsOfInvoice, 10, false, primary));
        TCP.SetLeading(0, 1.2f);
        TCCell.AddElement(TCP);
        jk.AddCell(TCCell);

        if (invoiceSettings.includeSignature)
        {
            // Both the success path and the catch path add exactly one cell, so the signature
            // column is filled even when the Base64 signature cannot be decoded. In that case the
            // cell shows only the caption. The signature is scaled to the same preview box used
            // for the logo.
            try
            {
                TCCell = new PdfPCell();

                Image logoImage = Image.GetInstance(Convert.FromBase64String(invoiceSettings.signatureImage));
                float maxWidth = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.x;
                float maxHeight = SettingsPage.instance.logoImageShow[0].GetComponent<RectTransform>().sizeDelta.y;
                logoImage.ScaleToFit(maxWidth, maxHeight);

                logoImage.Alignment = Element.ALIGN_CENTER; // Align image to center
                TCCell.AddElement(logoImage);
                Paragraph SSP = new Paragraph(new Phrase("Signature and Stamp of Authority", fontNormal));
                SSP.Alignment = Element.ALIGN_CENTER;
                TCCell.AddElement(SSP);
                jk.AddCell(TCCell);

            }
            catch
            {
                TCCell = new PdfPCell();
                Paragraph SSP = new Paragraph(new Phrase("Signature and Stamp of Authority", fontNormal));
                SSP.Alignment = Element.ALIGN_BASELINE;
                TCCell.AddElement(SSP);
                jk.AddCell(TCCell);
            }

        }

        doc.Add(jk);

        //JURISDICION

        if(invoiceSettings.showJurisdiction)
        {
            // The jurisdiction line uses the configured name inside fixed text, centred, in bold
            // 12-point primary color.
            Paragraph sub = new Paragraph(GetFinalPhrase("Subject to " + invoiceSettings.jurisdictionName + " Jurisdiction", 12, true, primary));

            sub.Alignment = Element.ALIGN_CENTER;
            doc.Add(sub);
        }
      
        // The document is closed first so iTextSharp finishes writing the PDF before the writer
        // and the file stream are released. Each close happens only if no earlier step threw an
        // exception.
        doc.Close();
        writer.Close();
        stream.Close();
    }

    #endregion
}
