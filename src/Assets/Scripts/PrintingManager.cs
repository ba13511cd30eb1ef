/*
 * Measures how much vertical space the closing section of an invoice takes. It lays that section
 * out in a throwaway PDF held in memory and reads the writer's position when it is done. Bill
 * items are grouped by identical tax rates into a tax summary table. After that come the total in
 * words, optional payment details with a UPI QR code, the terms with an optional signature, and an
 * optional jurisdiction line. Nothing is saved; only the measured height is returned. Data comes
 * from the passed settings and bill and from the SettingsPage, BankingPage, ApplicationManager and
 * WhatsappWebAPI singletons.
 */
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;
using UnityEngine;
using System.IO;
using System;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;
using UnityEngine.Rendering;
using NativeGalleryNamespace;
using TMPro;
using System.Runtime.CompilerServices;
using System.Linq;
using static BankingPage;
using Newtonsoft.Json;
using AnotherFileBrowser.Windows;
using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;

public partial class PrintingManager : MonoBehaviour
{
    /// <summary>
    /// Returns the distance in PDF points from the page's top edge to where the last added element
    /// ends. Every element added below counts toward that value, so adding, removing or resizing
    /// anything changes the result. isSalesBill picks sales tax rates over purchase rates.
    /// customerDetails only decides between split CGST/SGST columns and a single IGST column.
    /// </summary>
    public float calculateBottomTableWidthTally(BillData data, bool isSalesBill, InvoiceSettings invoiceSettings, CustomerPersonalDetails customerDetails)
    {
        // The stream only gives the writer a target for its bytes; the bytes are never read back
        // or returned.
        using (MemoryStream outputStream = new MemoryStream())
        {
            // The margins are left 30, right 30, top 0 and bottom 10. With a zero top margin,
            // content starts at the page's upper edge, so the returned distance has no margin
            // offset.
            using (Document document = new Document(VerticalA4, 30, 30, 0, 10))
            {
                #region Data
                InvoiceSettings settings = invoiceSettings;
                var businessData = SettingsPage.instance.businessDetails;
                var themeColor = new BaseColor(settings.ColorTheme.r, settings.ColorTheme.g, settings.ColorTheme.b, 1);
                var secondaryColor = new BaseColor(settings.SecondaryFontColor.r, settings.SecondaryFontColor.g, settings.SecondaryFontColor.b, 1);
                var primaryColor = new BaseColor(settings.PrimaryFontColor.r, settings.PrimaryFontColor.g, settings.PrimaryFontColor.b, 1);
                float lighten = 0.35f;
                // Each channel is raised by 0.35 and clamped at 1. For example, a primary colour
                // of (0.2, 0.8, 0.5) becomes (0.55, 1, 0.85).
                var primaryColorLighten = new BaseColor(Mathf.Min(settings.PrimaryFontColor.r + lighten, 1f), Mathf.Min(settings.PrimaryFontColor.g + lighten, 1f), Mathf.Min(settings.PrimaryFontColor.b + lighten, 1f), 1);

                Font normalHeadingFont = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 12, primaryColor);
                Font normalFontSmaller = FontFactory.GetFont(FontFactory.HELVETICA, 10, primaryColor);
                Font normalFontSmall = FontFactory.GetFont(FontFactory.HELVETICA, 8, primaryColorLighten);
                Font normalFont = FontFactory.GetFont(FontFactory.HELVETICA, 12, primaryColor);
                Font heading = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 20, secondaryColor);
                Font content = FontFactory.GetFont(FontFactory.HELVETICA, 10, secondaryColor);

                // The writer must be bound to the document before Open. The final
                // GetVerticalPosition call reads from this writer.
                PdfWriter writer = PdfWriter.GetInstance(document, outputStream);
                document.Open();
                document.NewPage();

                #endregion

                // Each key is the JSON of one set of tax rates. Each value is the summed taxable
                // amount of all items with those rates. For example, items at 18% with
                // taxableAmount 100 × Quantity 2 and 50 × 1 share one key with value 250.
                Dictionary<string, double> gstValue = new Dictionary<string, double>();
                Dictionary<string, double> cessPriceString = new Dictionary<string, double>();
                bool containsCESS = false;

                // An empty billItems array leaves gstValue empty, so the summary shows only the
                // header and a total tax of 0.
                for (int i = 0; i < data.billItems.Length; i++)
                {
                    // Sales bills always use the product's sales rates. Purchase bills fall back
                    // to them when purchaseGst is -1, and otherwise use purchaseGst and
                    // purchaseCESS.
                    if (isSalesBill || data.billItems[i].product.purchaseGst == -1)
                    {
                        var gstDeet = new AddProduct.GSTDetails()
                        {
                            CGST = data.billItems[i].product.cgst,
                            SGST = data.billItems[i].product.sgst,
                            IGST = data.billItems[i].product.gst,
                            CESS = data.billItems[i].product.cess
                        };

                        // containsCESS is set once for the whole bill, so a single item with CESS
                        // adds a CESS column to every row of the summary.
                        if (data.billItems[i].product.cess != 0)
                        {
                            containsCESS = true;
                        }

                        // Items whose rates serialize to the same string share a key, so their
                        // amounts merge into one summary row.
                        var jsonStr = JsonConvert.SerializeObject(gstDeet);
                        if (gstValue.ContainsKey(jsonStr))
                        {
                            gstValue[jsonStr] += (data.billItems[i].taxableAmount * data.billItems[i].Quantity);
                        }
                        else
                        {
                            gstValue.Add(jsonStr, data.billItems[i].taxableAmount * data.billItems[i].Quantity);
                        }
                    }
                    else
                    {
                        // The purchase rate is split evenly between CGST and SGST, with IGST
                        // taking the full rate. For example, purchaseGst 12 gives CGST 6, SGST 6
                        // and IGST 12.
                        var gstDeet = new AddProduct.GSTDetails()
                        {
                            CGST = data.billItems[i].product.purchaseGst / 2,
                            SGST = data.billItems[i].product.purchaseGst / 2,
                            IGST = data.billItems[i].product.purchaseGst,
                            CESS = data.billItems[i].product.purchaseCESS
                        };

                        if (data.billItems[i].product.purchaseCESS != 0)
                        {
                            containsCESS = true;
                        }

                        var jsonStr = JsonConvert.SerializeObject(gstDeet);
                        if (gstValue.ContainsKey(jsonStr))
                        {
                            gstValue[jsonStr] += (data.billItems[i].taxableAmount * data.billItems[i].Quantity);
                        }
                        else
                        {
                            gstValue.Add(jsonStr, data.billItems[i].taxableAmount * data.billItems[i].Quantity);
                        }
                    }
                }

                #region Tax Summary

                // The single-space paragraph adds one blank line of spacing above the summary. It
                // is reused as spacing after the summary.
                Paragraph blank = new Paragraph(" ");
                document.Add(blank);

                // The outer table has three columns: taxable value, a nested table with the
                // per-tax breakdown, and total tax.
                PdfPTable boxTable = new PdfPTable(3);
                boxTable.WidthPercentage = 100f;

                PdfPCell tempCell = new PdfPCell(GetFinalPhrase("Taxable value", 8, true, secondaryColor));
                // Borders use iTextSharp's side flags TOP 1, BOTTOM 2, LEFT 4 and RIGHT 8, which
                // sum to 15. Here 15 - 8 = 7 draws top, bottom and left, and the next cell
                // supplies the right edge.
                tempCell.Border = 15 - 8;
                tempCell.BackgroundColor = themeColor;
                tempCell.HorizontalAlignment = 1;
                boxTable.AddCell(tempCell);

                var colWidths = new List<float>();

                // A place of supply equal to the customer's billing state means intra-state, which
                // gives two columns (CGST and SGST); otherwise there is a single IGST column.
                if(invoiceSettings.placeOfSupply == customerDetails.address.StateBilling)
                {
                    colWidths.Add(1);
                    colWidths.Add(1);
                }
                else
                {
                    colWidths.Add(1);
                }

                if (containsCESS)
                {
                    colWidths.Add(1);
                }

                // This header table must have the same column count as each row's nested table
                // built in the loop, or the columns will not line up.
                PdfPTable inner = new PdfPTable(colWidths.ToArray());
                inner.WidthPercentage = 100f;

                if (invoiceSettings.placeOfSupply == customerDetails.address.StateBilling)
                {
                    tempCell = new PdfPCell(GetFinalPhrase("CGST", 8, true, secondaryColor));
                    // 15 - 10 = 5 draws only top and left. The neighbouring cell's left edge and
                    // the outer cell's bottom edge close the box.
                    tempCell.Border = 15 - 10;
                    tempCell.BackgroundColor = themeColor;
                    tempCell.HorizontalAlignment = 1;
                    inner.AddCell(tempCell);
                    tempCell = new PdfPCell(GetFinalPhrase("SGST", 8, true, secondaryColor));
                    // The last inner column before the outer edge uses 15 - 2 = 13 (top, left,
                    // right). When a CESS column follows, that column takes the right edge
                    // instead.
                    if(containsCESS)
                        tempCell.Border = 15 - 10;
                    else
                        tempCell.Border = 15 - 2;
                    tempCell.BackgroundColor = themeColor;
                    tempCell.HorizontalAlignment = 1;
                    inner.AddCell(tempCell);
                }
                else
                {
                    tempCell = new PdfPCell(GetFinalPhrase("IGST", 8, true, secondaryColor));
                    if (containsCESS)
                        tempCell.Border = 15 - 10;
                    else
                        tempCell.Border = 15 - 2;
                    tempCell.BackgroundColor = themeColor;
                    tempCell.HorizontalAlignment = 1;
                    inner.AddCell(tempCell);
                }

                if (containsCESS)
                {
                    tempCell = new PdfPCell(GetFinalPhrase("CESS", 8, true, secondaryColor));
                    tempCell.Border = 15 - 2;
                    tempCell.BackgroundColor = themeColor;
                    tempCell.HorizontalAlignment = 1;
                    inner.AddCell(tempCell);
                }

                tempCell = new PdfPCell();
                tempCell.Padding = 0;
                // 15 - 13 = 2 draws only the bottom. Zero padding lets the nested table fill the
                // cell, so its own borders form the grid.
                tempCell.Border = 15 - 13;
                tempCell.BackgroundColor = themeColor;
                tempCell.HorizontalAlignment = 1;
                tempCell.AddElement(inner);
                boxTable.AddCell(tempCell);

                tempCell = new PdfPCell(GetFinalPhrase("Total Tax", 8, true, secondaryColor));
                tempCell.Border = 15;
                tempCell.BackgroundColor = themeColor;
                tempCell.HorizontalAlignment = 1;
                boxTable.AddCell(tempCell);
                double totalTax = 0;

                // Each distinct rate set produces one row: taxable value, the nested breakdown,
                // and that row's tax.
                foreach (var tempEntry in gstValue)
                {
                    tempCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(tempEntry.Value), 8, false, primaryColor));
                    tempCell.Border = 15 - 8;
                    tempCell.BackgroundColor = BaseColor.WHITE;
                    tempCell.HorizontalAlignment = 1;
                    boxTable.AddCell(tempCell);

                    // The key is deserialized back into rates, so the key string is the only place
                    // a row's rates are stored.
                    var gstD = JsonConvert.DeserializeObject<AddProduct.GSTDetails>(tempEntry.Key);

                    // Widths are rebuilt for each row with the same rules as the header, keeping
                    // every row's nested columns aligned with it.
                    colWidths = new List<float>();
                    if (invoiceSettings.placeOfSupply == customerDetails.address.StateBilling)
                    {
                        colWidths.Add(1);
                        colWidths.Add(1);
                    }
                    else
                    {
                        colWidths.Add(1);
                    }

                    if (containsCESS)
                    {
                        colWidths.Add(1);
                    }

                    inner = new PdfPTable(colWidths.ToArray());
                    inner.WidthPercentage = 100f;

                    // Tax is computed from IGST and CESS even for intra-state bills. For example,
                    // a value of 250 at IGST 18 and CESS 0 gives 45. The intra-state cells below
                    // then show half of it, 22.5, for each of CGST and SGST.
                    double tempTax = (((tempEntry.Value) / 100.0) * (gstD.IGST)) + (((tempEntry.Value) / 100.0) * gstD.CESS);
                    totalTax += tempTax;
                    double cesspriceValue = (((tempEntry.Value) / 100.0) * gstD.CESS);

                    if (invoiceSettings.placeOfSupply == customerDetails.address.StateBilling)
                    {
                        // The amount is half of the IGST-based tax, while the label shows the
                        // stored CGST rate. The two agree when CGST is half of IGST.
                        tempCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas((((tempEntry.Value) / 100.0) * gstD.IGST) / 2) + " @" + gstD.CGST.ToString() + "%", 8, false, primaryColor));
                        tempCell.Border = 15 - 10;
                        tempCell.BackgroundColor = BaseColor.WHITE;
                        tempCell.HorizontalAlignment = 1;
                        inner.AddCell(tempCell);
                        tempCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas((((tempEntry.Value) / 100.0) * gstD.IGST) / 2) + " @" + gstD.SGST.ToString() + "%", 8, false, primaryColor));
                        if (containsCESS)
                            tempCell.Border = 15 - 10;
                        else
                            tempCell.Border = 15 - 2;
                        tempCell.BackgroundColor = BaseColor.WHITE;
                        tempCell.HorizontalAlignment = 1;
                        inner.AddCell(tempCell);
                    }
                    else
                    {
                        tempCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas((((tempEntry.Value) / 100.0) * gstD.IGST)) + " @" + gstD.IGST.ToString() + "%", 8, false, primaryColor));
                        if (containsCESS)
                            tempCell.Border = 15 - 10;
                        else
                            tempCell.Border = 15 - 2;
                        tempCell.BackgroundColor = BaseColor.WHITE;
                        tempCell.HorizontalAlignment = 1;
                        inner.AddCell(tempCell);
                    }

                    // Because containsCESS applies to the whole bill, rows with a zero CESS rate
                    // still get a CESS cell, showing 0 at 0%.
                    if (containsCESS)
                    {
                        tempCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(cesspriceValue) + " @" + gstD.CESS.ToString() + "%", 8, false, primaryColor));
                        tempCell.Border = 15 - 2;
                        tempCell.BackgroundColor = BaseColor.WHITE;
                        tempCell.HorizontalAlignment = 1;
                        inner.AddCell(tempCell);
                    }

                    tempCell = new PdfPCell();
                    tempCell.Padding = 0;
                    tempCell.Border = 15 - 13;
                    tempCell.BackgroundColor = BaseColor.WHITE;
                    tempCell.HorizontalAlignment = 1;
                    tempCell.AddElement(inner);
                    boxTable.AddCell(tempCell);

                    tempCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(tempTax), 8, false, primaryColor));
                    tempCell.Border = 15;
                    tempCell.BackgroundColor = BaseColor.WHITE;
                    tempCell.HorizontalAlignment = 1;
                    boxTable.AddCell(tempCell);
                }

                // The footer row leaves the breakdown column blank and shows the accumulated
                // totalTax under Total Tax.
                tempCell = new PdfPCell(GetFinalPhrase("Total", 8, false, primaryColor));
                tempCell.Border = 15 -  8;
                tempCell.BackgroundColor = BaseColor.WHITE;
                tempCell.HorizontalAlignment = 1;
                boxTable.AddCell(tempCell);
                tempCell = new PdfPCell(GetFinalPhrase(" ", 8, false, primaryColor));
                tempCell.Border = 15 - 8;
                tempCell.BackgroundColor = BaseColor.WHITE;
                tempCell.HorizontalAlignment = 1;
                boxTable.AddCell(tempCell);
                tempCell = new PdfPCell(GetFinalPhrase(ApplicationManager.instance.FormatCurrencyWithCommas(totalTax), 8, false, primaryColor));
                tempCell.Border = 15;
                tempCell.BackgroundColor = BaseColor.WHITE;
                tempCell.HorizontalAlignment = 1;
                boxTable.AddCell(tempCell);

                document.Add(boxTable);
                document.Add(blank);
                #endregion

                #region PaymentInfo and Total Amount in words
                // The bottom table has one column for the amount in words, plus a second column
                // when payment info is shown.
                var bottomTableColWidths = new List<float>();
                bottomTableColWidths.Add(1);

                if (invoiceSettings.ShowPaymentInfo)
                    bottomTableColWidths.Add(1);

                PdfPTable bottomTable = new PdfPTable(bottomTableColWidths.ToArray());
                bottomTable.WidthPercentage = 100f;

                #region Total Amount in words
                var amountInWordsCell = new PdfPCell();
                var amountInWords = new Paragraph(new Phrase("Total (in words)", normalHeadingFont));
                amountInWordsCell.AddElement(amountInWords);
                // The words are generated from data.TotalAmount, not from the tax totals computed
                // above.
                amountInWords = new Paragraph(new Phrase(ConvertAmountToWords(data.TotalAmount), normalFontSmaller));
                amountInWordsCell.AddElement(amountInWords);
                bottomTable.AddCell(amountInWordsCell);
                #endregion

                #region Payment info
                if (invoiceSettings.ShowPaymentInfo)
                {
                    var paymentInfoCell = new PdfPCell();
                    paymentInfoCell.Padding = 0;

                    // The payment block splits 2:1, with text details on the left and the QR code
                    // on the right.
                    PdfPTable paymentTable = new PdfPTable(new float[] { 2, 1 });
                    paymentTable.WidthPercentage = 100;
                    PdfPCell innerCell = new PdfPCell();
                    innerCell.Border = Rectangle.NO_BORDER;
                    Paragraph temp = new Paragraph(GetFinalPhrase("Payment info", 12, true, primaryColor));
                    innerCell.AddElement(temp);
                    temp = new Paragraph(GetFinalPhrase("UPI id:", 10, false, primaryColor));
                    temp.SetLeading(0, 1.2f);
                    innerCell.AddElement(temp);
                    temp = new Paragraph(GetFinalPhrase(businessData.UPIId, 10, false, primaryColor));
                    temp.SetLeading(0, 1.2f);
                    innerCell.AddElement(temp);
                    // BankAccountShow is used as an index into the accounts list, so it must point
                    // at an existing account or this line throws.
                    var bankInfo = BankingPage.instance.accounts[invoiceSettings.BankAccountShow];
                    temp = new Paragraph(GetFinalPhrase("Bank Account : " + bankInfo.AccountDetails.AccountName, 10, false, primaryColor));
                    temp.SetLeading(0, 1.2f);
                    innerCell.AddElement(temp);
                    temp = new Paragraph(GetFinalPhrase("Account No : " + bankInfo.AccountDetails.AccountNumber, 10, false, primaryColor));
                    temp.SetLeading(0, 1.2f);
                    innerCell.AddElement(temp);
                    temp = new Paragraph(GetFinalPhrase("IFSC : " + bankInfo.AccountDetails.IFSCCode, 10, false, primaryColor));
                    temp.SetLeading(0, 1.2f);
                    innerCell.AddElement(temp);
                    temp = new Paragraph(GetFinalPhrase("Account Holder : " + bankInfo.AccountDetails.AccountHolderName, 10, false, primaryColor));
                    temp.SetLeading(0, 1.2f);
                    innerCell.AddElement(temp);
                    paymentTable.AddCell(innerCell);
                    innerCell = new PdfPCell();
                    innerCell.Border = Rectangle.NO_BORDER;
                    // The UPI payment request for the bill total is rendered as a QR texture and
                    // encoded to PNG bytes for iTextSharp. It is then scaled to fit within 50 × 50
                    // points.
                    var qrImage = iTextSharp.text.Image.GetInstance(BarcodeGenerator.GenerateQRCode(WhatsappWebAPI.instance.MakeUpiPayment(businessData.UPIId, " ", float.Parse(data.TotalAmount.ToString()), "payment")).EncodeToPNG());
                    qrImage.Alignment = Element.ALIGN_RIGHT;
                    qrImage.ScaleToFit(50f, 50f);
                    innerCell.HorizontalAlignment = Element.ALIGN_RIGHT;
                    innerCell.VerticalAlignment = Element.ALIGN_MIDDLE;
                    innerCell.AddElement(qrImage);
                    paymentTable.AddCell(innerCell);
                    paymentInfoCell.AddElement(paymentTable);

                    bottomTable.AddCell(paymentInfoCell);
                }
                #endregion

                document.Add(bottomTable);
                #endregion

                #region Terms of Invoice and Signature
                // The terms table has one column for the terms, plus a second column when a
                // signature is included.
                var termsAndSignatureColWidths = new List<float>();
                termsAndSignatureColWidths.Add(1);

                if (invoiceSettings.includeSignature)
                    termsAndSignatureColWidths.Add(1);

                PdfPTable termsAndSignature = new PdfPTable(termsAndSignatureColWidths.ToArray());
                termsAndSignature.WidthPercentage = 100f;

                var termsCell = new PdfPCell();
                var termsInfo = new Paragraph(GetFinalPhrase("Terms of invoice", 12, true, primaryColor));
                termsCell.AddElement(termsInfo);
                termsInfo = new Paragraph(GetFinalPhrase(data.TermsOfInvoice, 10, false, primaryColor));
                termsInfo.SetLeading(0, 1.2f);
                termsCell.AddElement(termsInfo);
                termsAndSignature.AddCell(termsCell);

                #region Signature
                if (invoiceSettings.includeSignature)
                {
                    // Any failure while decoding the stored Base64 signature or loading it as an
                    // image falls through to the text-only cell below.
                    try
                    {
                        var signatureCell = new PdfPCell();
                        Image signatureImageProcessed = iTextSharp.text.Image.GetInstance(Convert.FromBase64String(invoiceSettings.signatureImage));
                        // The signature is scaled to fit within the sizeDelta x by y of the first
                        // logo image's RectTransform.
                        float imageHeight = SettingsPage.instance.logoImageShow[0].gameObject.GetComponent<RectTransform>().sizeDelta.x;
                        float imageWidth = SettingsPage.instance.logoImageShow[0].gameObject.GetComponent<RectTransform>().sizeDelta.y;
                        signatureImageProcessed.ScaleToFit(imageHeight, imageWidth);
                        signatureImageProcessed.Alignment = Element.ALIGN_CENTER;
                        signatureCell.AddElement(signatureImageProcessed);
                        Paragraph endText = new Paragraph(new Phrase("Signature and Stamp of Authority", normalFontSmaller));
                        endText.Alignment = Element.ALIGN_CENTER;
                        signatureCell.AddElement(endText);
                        termsAndSignature.AddCell(signatureCell);
                    }
                    catch
                    {
                        // The fallback still adds a cell so the two-column row is complete.
                        // iTextSharp does not render a row with a missing cell, so without it the
                        // terms would disappear too.
                        var signatureCell = new PdfPCell();
                        Paragraph endText = new Paragraph(new Phrase("Signature and Stamp of Authority", normalFontSmaller));
                        endText.Alignment = Element.ALIGN_BASELINE;
                        signatureCell.AddElement(endText);
                        termsAndSignature.AddCell(signatureCell);
                    }
                }
                #endregion

                document.Add(termsAndSignature);

                // The jurisdiction line is added last, so it is included in the measured height.
                if(invoiceSettings.showJurisdiction)
                {
                    Paragraph temp = new Paragraph(GetFinalPhrase("Subject to " + invoiceSettings.jurisdictionName + " Jurisdiction", 12, true, primaryColor));
                    temp.Alignment = Element.ALIGN_CENTER;
                    document.Add(temp);
                }
                #endregion

                // GetVerticalPosition(true) returns the current y position measured up from the
                // page's bottom edge, after first ending any partly filled line.
                float yPositionFromTop = writer.GetVerticalPosition(true);

                // Converts the bottom-based y position into a distance from the top. For example,
                // a page 842 points tall with the writer at y 300 returns 542.
                return document.PageSize.Height - yPositionFromTop; // Return the distance from top
            }
        }
    }
}
