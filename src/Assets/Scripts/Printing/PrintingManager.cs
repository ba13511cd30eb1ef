/*
 * Builds a one-page-start A5 PDF invoice for a bill and saves it as
 * persistentDataPath/Bills/<billID>.pdf, replacing any earlier file for the same bill. Colors come
 * from the passed InvoiceSettings, seller details from SettingsPage.instance, and logo, background
 * and QR images from StreamingAssets. The page is filled top to bottom: a logo/title/address
 * header, a customer grid, an item table whose optional columns follow the include flags, a
 * right-aligned totals block, terms and a QR image. The document must be opened before anything is
 * added and closed before the stream, and the shared path field holds the last file written.
 */
using UnityEngine;


using System.Collections.Generic;
using System.IO;

using iTextSharp.text;
using iTextSharp.text.pdf;

using NativeGalleryNamespace;


using Debug = UnityEngine.Debug;
using TMPro;

using UnityEngine.UI;

using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;


public partial class PrintingManager : MonoBehaviour
{
	/// <summary>
	/// Writes the PDF synchronously on the calling thread, so a long item list blocks the frame
	/// until every cell is built and the file is closed.
	/// </summary>
	public void PrintCustomCyveraInvoice(BillData data, CustomerPersonalDetails customerDetails, InvoiceSettings invoiceSettings)
	{

		InvoiceSettings invoiceData = invoiceSettings;

		// Seller address, city, pin code and GSTIN are read from this settings singleton, not from
		// the parameters, so it must be populated before printing.
		BusinessDetails busineesDetails = SettingsPage.instance.businessDetails;


		// path is a class field and is overwritten on every call; after the method returns it
		// holds the full file path of this bill.
		path = Application.persistentDataPath + "/Bills/";

		if (!Directory.Exists(path))
		{

			Directory.CreateDirectory(path);

		}

		// The file name is only the bill ID, so printing the same bill twice targets the same
		// file.
		path = path + data.billID + ".pdf";

		// Removing an existing file means a reprint replaces the old PDF instead of failing or
		// appending.
		if (File.Exists(path))
		{

			File.Delete(path);
		}


		FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);

		// VerticalA5 is the page size, with 15-point margins on every side; the same size is
		// handed to the background helper so the image matches the page.
		Document doc = new Document(VerticalA5, 15, 15, 15, 15);


		PdfWriter writer = PdfWriter.GetInstance(doc, fs);
		byte[] backgroundImageData = File.ReadAllBytes(Application.streamingAssetsPath+"/pdfbag.jpg");
		// The page event is attached before doc.Open so it is already registered when the first
		// page starts.
		writer.PageEvent = new PdfBackgroundImageHelper(backgroundImageData, VerticalA5);



		// iText rejects content added before Open, so every doc.Add below depends on this call.
		doc.Open();
		doc.NewPage();



		// Unity color channels are 0 to 1, which matches this float BaseColor constructor; alpha
		// is forced to fully opaque.
		BaseColor ColorTheme = new BaseColor(invoiceData.ColorTheme.r, invoiceData.ColorTheme.g, invoiceData.ColorTheme.b, 1f);
		BaseColor SecondaryColor = new BaseColor(invoiceData.SecondaryFontColor.r, invoiceData.SecondaryFontColor.g, invoiceData.SecondaryFontColor.b, 1f);
		BaseColor fontColortheme = new BaseColor(invoiceData.PrimaryFontColor.r, invoiceData.PrimaryFontColor.g, invoiceData.PrimaryFontColor.b, 1f);

		float lightningAmt = 0.35f;
		// Each channel is raised by 0.35 and capped at 1, e.g. a primary channel of 0.8 becomes
		// min(1.15, 1) = 1 and 0.2 becomes 0.55; this lighter color is used for item descriptions
		// and tax-rate lines.
		BaseColor lightFontColortheme = new BaseColor(Mathf.Min(invoiceData.PrimaryFontColor.r + lightningAmt, 1f), Mathf.Min(invoiceData.PrimaryFontColor.g + lightningAmt, 1f), Mathf.Min(invoiceData.PrimaryFontColor.b + lightningAmt, 1f),1f);

		// heading3 and bodyText1 are mostly used only as carriers of their colors, passed to
		// GetFinalPhrase; heading2 is used as a font directly for the batch placeholder.
		Font heading1 = FontFactory.GetFont("Helvetica-Bold", 12, fontColortheme);
		Font heading2 = FontFactory.GetFont("Helvetica", 10, fontColortheme);
		Font heading3 = FontFactory.GetFont("Helvetica", 8, lightFontColortheme);
		Font bodyText1 = FontFactory.GetFont("Helvetica", 12, fontColortheme);
		Font title = FontFactory.GetFont("Helvetica-Bold", 20f, SecondaryColor);

		Font bodyTextOutlined = FontFactory.GetFont("Helvetica", 10, SecondaryColor);


		// Two columns in a 1.3 to 1.0 ratio; cells fill left to right, so the four cells below
		// form two rows: logo beside the title, then the address beside an empty cell.
		PdfPTable table = new PdfPTable(new float[] { 1.3f, 1.0f });
		table.WidthPercentage = 100f;

		

		PdfPCell cell = new PdfPCell();

		cell.Border = PdfPCell.NO_BORDER;

		Image image = Image.GetInstance(File.ReadAllBytes(Application.streamingAssetsPath + "/CyveraLogo.png"));

		// ScaleToFit keeps the logo's aspect ratio while fitting it inside 100 by 42 points.
		image.ScaleToFit(100, 42);

		image.Alignment = Image.ALIGN_LEFT;

		cell.AddElement(image);

		table.AddCell(cell);

		cell = new PdfPCell();

		cell.Border = PdfPCell.NO_BORDER;
		// The top padding pushes the title down so it sits lower beside the logo.
		cell.PaddingTop = 25f;


		// The title color is a fixed RGB value, so it does not follow the invoice color theme.
		Paragraph paragraph = new Paragraph(GetFinalPhrase("INVOICE", 30, false, new BaseColor(0.6627451f, 0.5137255f, 0.1803922f)));
		paragraph.Alignment = Element.ALIGN_RIGHT;

		cell.AddElement(paragraph);

		table.AddCell(cell);






		cell = new PdfPCell(GetFinalPhrase(busineesDetails.BillingAddress + ", " + busineesDetails.City + ", " + busineesDetails.pinCode+", "+invoiceSettings.placeOfSupply, 8f, true, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;

		table.AddCell(cell);

		// An empty cell completes the second row; a PdfPTable writes a row only once all its
		// columns are filled, so without it the address would be dropped.
		cell = new PdfPCell();

		cell.Border = PdfPCell.NO_BORDER;

		table.AddCell(cell);


		doc.Add(table);

		paragraph = new Paragraph(GetFinalPhrase("GSTIN No : " + busineesDetails.GSTIN, 9f, true, bodyText1.Color));
		// Leading of 0 fixed plus 1 times the font size keeps lines tight at 9 points.
		paragraph.SetLeading(0f,1f);

		doc.Add(paragraph);

		paragraph = new Paragraph(GetFinalPhrase(" ", 9f, true,bodyText1.Color));
		
		doc.Add(paragraph);

		// Label/value pairs in 1:2 ratios; the twelve cells below make three rows: Name and
		// Address, Bill No and Date, Contact and Email.
		table = new PdfPTable(new float[] { 1.0f, 2.0f, 1.0f, 2.0f });
		table.WidthPercentage = 100f;

		cell = new PdfPCell(GetFinalPhrase("Name: ", 9f, true, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;

		table.AddCell(cell);

		cell = new PdfPCell(GetFinalPhrase(data.customerDetails.Name, 9f, false,bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;
		table.AddCell(cell);

		cell = new PdfPCell(GetFinalPhrase("Address: ", 9f, true, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;

		table.AddCell(cell);

		// The customer shown comes from data.customerDetails, not from the customerDetails
		// parameter.
		cell = new PdfPCell(GetFinalPhrase(data.customerDetails.address.BillingAddressLine1 + ", " + data.customerDetails.address.BillingCity + ", " + data.customerDetails.address.pincodeBilling, 9f, false,bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;
		table.AddCell(cell);


		cell = new PdfPCell(GetFinalPhrase("Bill No: ", 9f, true, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;

		table.AddCell(cell);

		cell = new PdfPCell(GetFinalPhrase(data.invoiceNumber, 9f, false, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;
		table.AddCell(cell);


		cell = new PdfPCell(GetFinalPhrase("Date: ", 9f, true, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;

		table.AddCell(cell);

		cell = new PdfPCell(GetFinalPhrase(data.Date, 9f, false, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;
		table.AddCell(cell);

		cell = new PdfPCell(GetFinalPhrase("Contact: ", 9f, true, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;

		table.AddCell(cell);

		cell = new PdfPCell(GetFinalPhrase(data.customerDetails.phoneNumber, 9f, false, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;
		table.AddCell(cell);

		cell = new PdfPCell(GetFinalPhrase("Email: ", 9f, true, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;

		table.AddCell(cell);

		cell = new PdfPCell(GetFinalPhrase(" ", 9f, false, bodyText1.Color));

		cell.Border = PdfPCell.NO_BORDER;
		table.AddCell(cell);



		doc.Add(table);


		// Item name gets 3.0 and quantity 0.5, each enabled optional column adds 1.0, and four
		// fixed money columns follow; with all three flags on there are nine columns, with none
		// six. The header and every row must add cells in this same order and count.
		List<float> columnWidths = new List<float>();

		columnWidths.AddRange(new float[] { 3.0f, 0.5f });

		if (invoiceSettings.includeBatchName)
		{
			columnWidths.Add(1.0f);
		}
		
		if (invoiceSettings.includeHSNCode)
		{
			columnWidths.Add(1.0f);
		}

		if (invoiceSettings.includeExpiryDate)
		{
			columnWidths.Add(1.0f);
		}

		columnWidths.AddRange(new float[] { 1.3f,1.3f, 1.2f, 1.4f});

		table = new PdfPTable(columnWidths.ToArray());
		table.WidthPercentage = 100f;

		// One padding value is shared by all header and body cells so rows line up; description
		// cells use it minus 2.
		float topPadding = 6.5f;


		// Only this first header cell keeps its default full border; the others drop the left edge
		// because the neighbouring cell's right border already draws it.
		PdfPCell itemNameAndDescriptionCell = new PdfPCell(GetFinalPhrase("ITEMS", 8, true, bodyText1.Color));
		
		itemNameAndDescriptionCell.PaddingTop = topPadding;
		itemNameAndDescriptionCell.HorizontalAlignment = Element.ALIGN_LEFT;
		itemNameAndDescriptionCell.VerticalAlignment = Element.ALIGN_MIDDLE;
		itemNameAndDescriptionCell.BorderColor = SecondaryColor;
		itemNameAndDescriptionCell.BorderWidth = 1.5f;

		table.AddCell(itemNameAndDescriptionCell);



		PdfPCell quantityCell = new PdfPCell(GetFinalPhrase("QTY", 8, true, bodyText1.Color));
		quantityCell.PaddingTop = topPadding;
		quantityCell.HorizontalAlignment = Element.ALIGN_CENTER;
		quantityCell.VerticalAlignment = Element.ALIGN_MIDDLE;
		quantityCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
		quantityCell.BorderColor = SecondaryColor;
		quantityCell.BorderWidth = 1.5f;

		table.AddCell(quantityCell);

		// These optional header cells are gated by the same flags as their widths, so a flag
		// change keeps header and columns in step.
		if (invoiceSettings.includeBatchName)
		{
			PdfPCell batchCell = new PdfPCell(GetFinalPhrase("BATCH", 8, true, bodyText1.Color));
			batchCell.PaddingTop = topPadding;
			batchCell.HorizontalAlignment = Element.ALIGN_CENTER;
			batchCell.VerticalAlignment = Element.ALIGN_MIDDLE;	
			batchCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			batchCell.BorderColor = SecondaryColor;
			batchCell.BorderWidth = 1.5f;

			table.AddCell(batchCell);
		}

		if (invoiceSettings.includeHSNCode)
		{
			PdfPCell hsnCell = new PdfPCell(GetFinalPhrase("HSN", 8, true, bodyText1.Color));
			hsnCell.PaddingTop = topPadding;
			hsnCell.HorizontalAlignment = Element.ALIGN_CENTER;
			hsnCell.VerticalAlignment = Element.ALIGN_MIDDLE;
			hsnCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			hsnCell.BorderColor = SecondaryColor;
			hsnCell.BorderWidth = 1.5f;

			table.AddCell(hsnCell);
		}
		if (invoiceSettings.includeExpiryDate)
		{
			PdfPCell expiryCell = new PdfPCell(GetFinalPhrase("EXPIRY", 8, true, bodyText1.Color));
			expiryCell.PaddingTop = topPadding;
			expiryCell.HorizontalAlignment = Element.ALIGN_CENTER;
			expiryCell.VerticalAlignment = Element.ALIGN_MIDDLE;
			expiryCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			expiryCell.BorderColor = SecondaryColor;
			expiryCell.BorderWidth = 1.5f;

			table.AddCell(expiryCell);
		}

		PdfPCell pu = new PdfPCell(GetFinalPhrase("RATE/ITEM", 8, true, bodyText1.Color));
		pu.PaddingTop = topPadding;
		pu.HorizontalAlignment = Element.ALIGN_CENTER;
		pu.VerticalAlignment = Element.ALIGN_MIDDLE;
		pu.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
		pu.BorderColor = SecondaryColor;
		pu.BorderWidth = 1.5f;

		table.AddCell(pu);


		PdfPCell taxableAmountCell = new PdfPCell(GetFinalPhrase("TAXABLE VALUE", 8, true, bodyText1.Color));
		taxableAmountCell.PaddingTop = topPadding;
		taxableAmountCell.HorizontalAlignment = Element.ALIGN_CENTER;
		taxableAmountCell.VerticalAlignment = Element.ALIGN_MIDDLE;
		taxableAmountCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
		taxableAmountCell.BorderColor = SecondaryColor;
		taxableAmountCell.BorderWidth = 1.5f;

		table.AddCell(taxableAmountCell);



		PdfPCell taxeCell = new PdfPCell(GetFinalPhrase("TAX", 8, true, bodyText1.Color));
		taxeCell.PaddingTop = topPadding;
		taxeCell.HorizontalAlignment = Element.ALIGN_CENTER;
		taxeCell.VerticalAlignment = Element.ALIGN_MIDDLE;
		taxeCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
		taxeCell.BorderColor = SecondaryColor;
		taxeCell.BorderWidth = 1.5f;

		table.AddCell(taxeCell);

		PdfPCell totalCell = new PdfPCell(GetFinalPhrase("TOTAL", 8, true, bodyText1.Color));
		totalCell.PaddingTop = topPadding;
		totalCell.PaddingRight = 6.5f;
		totalCell.VerticalAlignment = Element.ALIGN_MIDDLE;
		totalCell.HorizontalAlignment = Element.ALIGN_RIGHT;
		totalCell.Border = PdfPCell.TOP_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
		totalCell.BorderColor = SecondaryColor;
		totalCell.BorderWidth = 1.5f;

		table.AddCell(totalCell);




		// Each iteration adds exactly one cell per column, in header order, so every item forms
		// one complete table row.
		for (int i = 0; i < data.billItems.Length; i++)
        {
			itemNameAndDescriptionCell = new PdfPCell();

			itemNameAndDescriptionCell.PaddingTop = topPadding-2f;

			// A cell built from added elements uses the paragraphs' own alignment and leading
			// rather than the cell's, which is why each paragraph sets its leading.
			Paragraph paragraph2 = new Paragraph(GetFinalPhrase(data.billItems[i].product.Name, 8, true, bodyText1.Color));
			
			paragraph2.PaddingTop = topPadding;
			paragraph2.SetLeading(0f, 1.2f);
			itemNameAndDescriptionCell.AddElement(paragraph2);

			paragraph2 = new Paragraph(GetFinalPhrase(data.billItems[i].product.Description, 8, true, heading3.Color));
			paragraph2.SetLeading(0f, 1.2f);

			itemNameAndDescriptionCell.AddElement(paragraph2);

			itemNameAndDescriptionCell.HorizontalAlignment = Element.ALIGN_LEFT;
			itemNameAndDescriptionCell.VerticalAlignment = Element.ALIGN_MIDDLE;

			// Middle rows draw only side borders so items read as one block; the last row (i equal
			// to Length minus 1) also draws a bottom border to close the table.
			itemNameAndDescriptionCell.Border = i != data.billItems.Length - 1 ? PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER : PdfPCell.LEFT_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			itemNameAndDescriptionCell.BorderWidth = 1.5f;
			itemNameAndDescriptionCell.BorderColor = SecondaryColor;

			table.AddCell(itemNameAndDescriptionCell);


			// Quantity is suffixed with the unit short form, found by using the product's
			// quantitytype as an index into AddProduct.instance.quantityTypeList.
			quantityCell = new PdfPCell(GetFinalPhrase(data.billItems[i].Quantity.ToString() + AddProduct.instance.quantityTypeList[data.billItems[i].product.quantitytype].shortForm, 8, true, bodyText1.Color));
			quantityCell.PaddingTop = topPadding;
			quantityCell.HorizontalAlignment = Element.ALIGN_CENTER;
			quantityCell.VerticalAlignment = Element.ALIGN_MIDDLE;
			quantityCell.Border = i != data.billItems.Length - 1 ? PdfPCell.LEFT_BORDER | PdfPCell.RIGHT_BORDER : PdfPCell.LEFT_BORDER | PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			quantityCell.BorderWidth = 1.5f;
			quantityCell.BorderColor = SecondaryColor;

			table.AddCell(quantityCell);
			if (invoiceSettings.includeBatchName)
			{
				// A dash is shown when the product has no batch dictionary or the item's batchId
				// is not a key in it.
				PdfPCell batchCell = new PdfPCell(new Phrase("-", heading2));
				if (data.billItems[i].product.batches != null &&  data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId))
				{
					batchCell = new PdfPCell(GetFinalPhrase(data.billItems[i].product.batches[data.billItems[i].batchId].batchName, 8, true, bodyText1.Color));
				}

				batchCell.PaddingTop = topPadding;
				batchCell.HorizontalAlignment = Element.ALIGN_CENTER;
				batchCell.VerticalAlignment = Element.ALIGN_MIDDLE;
				// Inner columns draw only a right border, since the left edge is the previous
				// cell's right border.
				batchCell.Border = i != data.billItems.Length - 1 ? PdfPCell.RIGHT_BORDER : PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
				batchCell.BorderWidth = 1.5f;
				batchCell.BorderColor = SecondaryColor;

				table.AddCell(batchCell);
			}
			if (invoiceSettings.includeHSNCode)
			{
				PdfPCell hsnCell = new PdfPCell(GetFinalPhrase(data.billItems[i].product.HSNCode, 8, true, bodyText1.Color));
				hsnCell.PaddingTop = topPadding;
				hsnCell.HorizontalAlignment = Element.ALIGN_CENTER;
				hsnCell.VerticalAlignment = Element.ALIGN_MIDDLE;
				hsnCell.Border = i != data.billItems.Length - 1 ? PdfPCell.RIGHT_BORDER : PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
				hsnCell.BorderWidth = 1.5f;
				hsnCell.BorderColor = SecondaryColor;

				table.AddCell(hsnCell);
			}

			if (invoiceSettings.includeExpiryDate)
			{
				// Items with batchId "0" take the product-level expiry, shown as a dash when it
				// holds the text "Default Expiry Date"; other items read the batch's expiry, or a
				// dash when the batch cannot be found.
				if (data.billItems[i].batchId == "0")
				{
					string expiryDate = data.billItems[i].product.ExpiryDate;
					
					if(expiryDate== "Default Expiry Date")
                    {
						expiryDate = "-";
                    }


					PdfPCell qtyCell = new PdfPCell(GetFinalPhrase(expiryDate, 8, true, bodyText1.Color));
					qtyCell.PaddingTop = topPadding;
					qtyCell.HorizontalAlignment = Element.ALIGN_CENTER;
					qtyCell.VerticalAlignment = Element.ALIGN_MIDDLE;
					qtyCell.Border = i != data.billItems.Length - 1 ? PdfPCell.RIGHT_BORDER : PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
					qtyCell.BorderWidth = 1.5f;
					qtyCell.BorderColor = SecondaryColor;

					table.AddCell(qtyCell);
				}
				else
				{
					
					string batchExpiry = data.billItems[i].product.batches != null && data.billItems[i].product.batches.ContainsKey(data.billItems[i].batchId) ? data.billItems[i].product.batches[data.billItems[i].batchId].expiryDate : "-";
					PdfPCell qtyCell = new PdfPCell(GetFinalPhrase(batchExpiry, 8, true, bodyText1.Color));
					qtyCell.PaddingTop = topPadding;
					qtyCell.HorizontalAlignment = Element.ALIGN_CENTER;
					qtyCell.VerticalAlignment = Element.ALIGN_MIDDLE;
					qtyCell.Border = i != data.billItems.Length - 1 ? PdfPCell.RIGHT_BORDER : PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
					qtyCell.BorderWidth = 1.5f;
					qtyCell.BorderColor = SecondaryColor;

					table.AddCell(qtyCell);
                }
				
			}


			// When prices are stored without tax, cgst, sgst and cess percentages are added: price
			// 100 with 9, 9 and 0 becomes 100 + 100 * 18 / 100 = 118.
			double rate = data.billItems[i].price;
			if (!data.RatePerItemIncludeTax)
			{
				rate += rate * (data.billItems[i].product.cgst + data.billItems[i].product.sgst + data.billItems[i].product.cess) / 100;
			}
			// The displayed rate is the taxed rate minus the per-unit discount, e.g. 118 - 8 =
			// 110.
			pu = new PdfPCell(GetFinalPhrase(FormatCurrencyWithCommas(rate - data.billItems[i].discountedAmount), 8, true, bodyText1.Color));
			pu.PaddingTop = topPadding;
			pu.HorizontalAlignment = Element.ALIGN_CENTER;
			pu.VerticalAlignment = Element.ALIGN_MIDDLE;
			pu.Border = i != data.billItems.Length - 1 ? PdfPCell.RIGHT_BORDER : PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			pu.BorderWidth = 1.5f;
			pu.BorderColor = SecondaryColor;

			table.AddCell(pu);


			// taxableAmount is per unit, so it is multiplied by quantity: 93.22 * 2 = 186.44.
			taxableAmountCell = new PdfPCell(GetFinalPhrase(FormatCurrencyWithCommas(data.billItems[i].taxableAmount * data.billItems[i].Quantity), 8, true, bodyText1.Color));
			taxableAmountCell.PaddingTop = topPadding;
			taxableAmountCell.HorizontalAlignment = Element.ALIGN_CENTER;
			taxableAmountCell.VerticalAlignment = Element.ALIGN_MIDDLE;
			taxableAmountCell.Border = i != data.billItems.Length - 1 ? PdfPCell.RIGHT_BORDER : PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			taxableAmountCell.BorderWidth = 1.5f;
			taxableAmountCell.BorderColor = SecondaryColor;

			table.AddCell(taxableAmountCell);

			taxeCell = new PdfPCell();

			// Tax is derived as gross minus taxable, both per unit times quantity: with rate 118,
			// discount 8, taxable 93.22 and quantity 2, this is 220 - 186.44 = 33.56.
			Paragraph itemValuePhrase = new Paragraph(GetFinalPhrase(FormatCurrencyWithCommas((rate - data.billItems[i].discountedAmount)* data.billItems[i].Quantity - data.billItems[i].taxableAmount*data.billItems[i].Quantity), 8, true, bodyText1.Color));
			
			itemValuePhrase.PaddingTop = topPadding - 2f;
			
			itemValuePhrase.Alignment = Element.ALIGN_CENTER;

			taxeCell.AddElement(itemValuePhrase);

			// Purchase-side bills (PurchaseBill, DebitNote, PurchaseOrder) show the product's
			// purchase GST rate unless it is -1; otherwise the label uses cgst plus sgst.
			if ((data.BillType=="PurchaseBill" || data.BillType == "DebitNote" || data.BillType == "PurchaseOrder") && data.billItems[i].product.purchaseGst != -1f)
			{
				string taxName = "Gst:" + data.billItems[i].product.purchaseGst.ToString() + "%";

				if (data.billItems[i].product.cess != 0f)
				{
					taxName += " Cess" + data.billItems[i].product.purchaseCESS.ToString() + "%";
				}


				itemValuePhrase = new Paragraph(GetFinalPhrase(taxName, 8, true, heading3.Color));
				itemValuePhrase.SetLeading(0f, 1.2f);
				itemValuePhrase.Alignment = Element.ALIGN_CENTER;

				taxeCell.AddElement(itemValuePhrase);

			}
			else
			{
				// With cgst 9 and sgst 9 this reads "Gst:18%", followed by " Cess" and the rate
				// only when cess is non-zero.
				string itemTax = "Gst:" + (data.billItems[i].product.cgst + data.billItems[i].product.sgst).ToString() +  "%";
				if(data.billItems[i].product.cess!=0f)
                {
					itemTax += " Cess" + data.billItems[i].product.cess.ToString() + "%";
				}
				itemValuePhrase = new Paragraph(GetFinalPhrase(itemTax, 8, true, heading3.Color));
				itemValuePhrase.SetLeading(0f, 1.2f);
				itemValuePhrase.Alignment = Element.ALIGN_CENTER;

				taxeCell.AddElement(itemValuePhrase);
			}

			
			taxeCell.HorizontalAlignment = Element.ALIGN_CENTER;
			taxeCell.VerticalAlignment = Element.ALIGN_MIDDLE;
			taxeCell.Border = i != data.billItems.Length - 1 ? PdfPCell.RIGHT_BORDER : PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			taxeCell.BorderWidth = 1.5f;
			taxeCell.BorderColor = SecondaryColor;

			table.AddCell(taxeCell);



			// The row total is taken from the item's stored totalPrice, not recomputed from the
			// rate and tax columns.
			totalCell = new PdfPCell(GetFinalPhrase(FormatCurrencyWithCommas(data.billItems[i].totalPrice), 8, true, bodyText1.Color));
			totalCell.PaddingTop = topPadding;
			totalCell.PaddingRight = 6.5f;
			totalCell.VerticalAlignment = Element.ALIGN_MIDDLE;
			totalCell.HorizontalAlignment = Element.ALIGN_RIGHT;
			totalCell.Border = i != data.billItems.Length - 1 ? PdfPCell.RIGHT_BORDER : PdfPCell.BOTTOM_BORDER | PdfPCell.RIGHT_BORDER;
			totalCell.BorderWidth = 1.5f;
			totalCell.BorderColor = SecondaryColor;

			table.AddCell(totalCell);
		}

		// A blank paragraph adds vertical space between the customer grid and the item table.
		doc.Add(new Paragraph(" "));

		doc.Add(table);

		// The summary table takes 40 percent of the page width and sits at the right edge, with
		// labels and values in a 1.5 to 1.0 ratio.
		PdfPTable taxTable = new PdfPTable(new float[] {1.5f,1.0f });

		taxTable.WidthPercentage = 40f;
		taxTable.HorizontalAlignment = PdfPTable.ALIGN_RIGHT;



		cell = new PdfPCell();

		paragraph = new Paragraph(GetFinalPhrase("Total : ", 9, this.transform, bodyText1.Color));
		paragraph.SetLeading(0f, 1f);
		paragraph.Alignment = Element.ALIGN_RIGHT;
		cell.AddElement(paragraph);

		cell.Border = PdfPCell.NO_BORDER;

		taxTable.AddCell(cell);

		cell = new PdfPCell();
		// Total is shown before discount as TotalAmount plus TotalDiscount: with 900 and 100 it
		// reads 1000, the discount row reads 100 and the grand total 900.
		paragraph = new Paragraph(GetFinalPhrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.TotalAmount + data.TotalDiscount), 9, this.transform, bodyText1.Color));
		paragraph.Alignment = Element.ALIGN_LEFT;
		paragraph.SetLeading(0f, 1f);
		cell.AddElement(paragraph);

		cell.Border = PdfPCell.NO_BORDER; // Remove border for the cell

		taxTable.AddCell(cell);

		cell = new PdfPCell();
		paragraph = new Paragraph(GetFinalPhrase("Discount : ", 9, this.transform, bodyText1.Color));
		paragraph.Alignment = Element.ALIGN_RIGHT;
		paragraph.SetLeading(0f, 1f);
		cell.AddElement(paragraph);

		cell.Border = PdfPCell.NO_BORDER; // Remove border for the cell

		taxTable.AddCell(cell);

		cell = new PdfPCell();
		paragraph = new Paragraph(GetFinalPhrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.TotalDiscount), 9, this.transform, bodyText1.Color));
		paragraph.Alignment = Element.ALIGN_LEFT;
		paragraph.SetLeading(0f, 1f);
		cell.AddElement(paragraph);

		// The bottom border under the discount value separates it from the grand total row.
		cell.Border = PdfPCell.BOTTOM_BORDER;

		cell.BorderColor = SecondaryColor;

		taxTable.AddCell(cell);


		cell = new PdfPCell();
		paragraph = new Paragraph(GetFinalPhrase("GRAND TOTAL : ", 9, this.transform, bodyText1.Color));
		paragraph.Alignment = Element.ALIGN_RIGHT;
		paragraph.SetLeading(0f, 1f);
		cell.AddElement(paragraph);

		cell.Border = PdfPCell.NO_BORDER;

		taxTable.AddCell(cell);


		// Total amount

		cell = new PdfPCell();
		paragraph = new Paragraph(GetFinalPhrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.TotalAmount), 9, this.transform, bodyText1.Color));
		paragraph.Alignment = Element.ALIGN_LEFT;
		paragraph.SetLeading(0f, 1f);
		cell.AddElement(paragraph);

		cell.Border = PdfPCell.NO_BORDER; // Remove border for the cell

		taxTable.AddCell(cell);



		doc.Add(taxTable);

		paragraph = new Paragraph(GetFinalPhrase("Return & Exchange Policy", 9f, true, bodyText1.Color));
		paragraph.SetLeading(0f, 1f);
		doc.Add(paragraph);

		// Terms text is printed in the secondary color below the policy heading.
		paragraph = new Paragraph(GetFinalPhrase(invoiceSettings.TermsOfInvoice, 8, false, SecondaryColor));

		paragraph.SetLeading(0f, 1f);
		doc.Add(paragraph);



		doc.Add(new Paragraph(" "));

		// The QR image is read from StreamingAssets on every print and scaled to fit within 55 by
		// 55 points.
		Image qrImage = Image.GetInstance(File.ReadAllBytes(Application.streamingAssetsPath + "/QRCode.png"));

		qrImage.ScaleToFit(55, 55);

		qrImage.Alignment = Element.ALIGN_LEFT;
		doc.Add(qrImage);
		
		
		// Closing the document writes the remaining content and the PDF trailer; it must come
		// before the stream is closed or the file is left incomplete.
		doc.Close();

		writer.Close();
		fs.Close();
		
	}

    
}
