/*
 * Builds a one-page salary slip PDF for an employee with iTextSharp, saves it under the app's
 * persistent data folder and opens it, alongside a tax-subtraction helper and two LETTER-size
 * routines. PrintSalarySlip reads invoice and business settings from the SettingsPage singleton,
 * then stacks a business header, an employee detail block, a bank/ID grid, side-by-side earnings
 * and deductions tables, a net payable line and the amount in words, drawing rounded borders
 * straight onto the page content. The class field path is shared state: PrintSalarySlip overwrites
 * it with the slip's file name, and GenerateFile deletes and rewrites whatever file path holds at
 * that moment. GenerateBill and GenerateFile both set the size field to LETTER.
 */
using UnityEngine;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Font = iTextSharp.text.Font;

public partial class PrintingManager : MonoBehaviour
{
  #region BillGeneration

  #region Salary Slip
  /// <summary>
  /// Renders the slip for one month of data and hands the finished file to OldInvoicePage.OpenPDF;
  /// every amount shown is read from data, and the three totals are computed here rather than taken
  /// from it.
  /// </summary>
  public void PrintSalarySlip(EmpSalaryData data)
  {
    // Both settings objects come from the SettingsPage singleton, so it must be initialised before
    // a slip is printed; invoiceSettings drives the logo and businessDetails fills the header
    // text.
    InvoiceSettings invoiceSettings = SettingsPage.instance.invoiceSettings;
    BusinessDetails businessDetails = SettingsPage.instance.businessDetails;
    // Resets the shared path field to the folder first, so a file name left over from an earlier
    // call is never reused as a prefix.
    path = Application.persistentDataPath + "/SalarySlip/";

    // CreateDirectory is only reached for a missing folder, so repeat prints reuse the same
    // SalarySlip directory.
    if (!Directory.Exists(path))
    {
      Directory.CreateDirectory(path);
    }
    // The file name joins mobile number, name, month and year with no separators, so mobileNumber
    // 555, name Emp, Month 3 and year 25 give 555Emp325.pdf; printing the same employee and month
    // again targets the same file.
    path = path + data.mobileNumber + data.EmployeeName + data.Month.ToString() + data.year.ToString() + ".pdf";

    // Check if the file exists, and if so, delete it
    if (File.Exists(path))
    {
      File.Delete(path);
    }

    // The stream, document and writer are created in this order because the writer must be bound
    // to the document and stream before Open is called; margins are 20 left and right and 10 top
    // and bottom.
    FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
    Document document = new Document(VerticalA4, 20, 20, 10, 10);
    PdfWriter writer = PdfWriter.GetInstance(document, fs);

    // Open must precede any Add, otherwise iTextSharp rejects the content.
    document.Open();
    document.NewPage();

    // Fonts
    Font titleFont = FontFactory.GetFont("Helvetica-Bold", 16, Font.NORMAL);
    // Helvetica variants cover the fixed English labels; the header uses 13 pt, body text 10 pt
    // and the gray label style uses RGB 128,128,128.
    Font headerFont = FontFactory.GetFont("Helvetica", 13);
    Font normalFont = FontFactory.GetFont("Helvetica", 10);
    Font boldFont = FontFactory.GetFont("Helvetica-Bold", 10);
    Font grayFont = FontFactory.GetFont("Helvetica", 10, new BaseColor(128, 128, 128));
    Font sectionHeaderFont = FontFactory.GetFont("Helvetica", 10);
    // Loads the font file named by krutiDevFontName from StreamingAssets with Identity-H encoding
    // and embedding, so non-English employee fields keep their glyphs in the PDF; the 8 pt copies
    // are sized for smaller text.
    iTextSharp.text.Font customFont = iTextSharp.text.FontFactory.GetFont(Application.streamingAssetsPath + "/" + krutiDevFontName, BaseFont.IDENTITY_H, BaseFont.EMBEDDED, 10);
    iTextSharp.text.Font headerInfoFont = iTextSharp.text.FontFactory.GetFont(Application.streamingAssetsPath + "/" + krutiDevFontName, BaseFont.IDENTITY_H, BaseFont.EMBEDDED, 8);

    iTextSharp.text.Font comissionFont = iTextSharp.text.FontFactory.GetFont(Application.streamingAssetsPath + "/" + krutiDevFontName, BaseFont.IDENTITY_H, BaseFont.EMBEDDED, 8);




    // Header Table
    PdfPTable headerTable0 = new PdfPTable(new float[] { 0.3f, 1f, 1f });
    // Relative widths 0.3 : 1 : 1 sum to 2.3, so the logo column takes about 13 percent of the
    // page width and each text column about 43.5 percent.
    headerTable0.WidthPercentage = 100;

    // Left Cell - Logo
    PdfPCell leftHeaderCell = new PdfPCell();
    leftHeaderCell.Border = Rectangle.BOTTOM_BORDER;
    leftHeaderCell.BorderColor = new BaseColor(204, 204, 204);

    leftHeaderCell.VerticalAlignment = Element.ALIGN_CENTER;
    leftHeaderCell.HorizontalAlignment = Element.ALIGN_LEFT;

    // The logo is drawn only when the setting is on and a non-empty string is stored; that string
    // is decoded as Base64 image bytes.
    if (invoiceSettings.includeLogo && invoiceSettings.logoImage != string.Empty)
    {
      Image logo = Image.GetInstance(System.Convert.FromBase64String(invoiceSettings.logoImage));
      float desiredWidth = 80;
      float desiredHeight = 80;

      // ScaleToFit keeps the aspect ratio, so a 400 by 200 logo becomes 80 by 40 rather than being
      // stretched to 80 by 80.
      logo.ScaleToFit(desiredWidth, desiredHeight);

      leftHeaderCell.AddElement(logo);
    }
    // The cell is added even without a logo, keeping the three-column row complete so the business
    // and month cells stay in their columns.
    headerTable0.AddCell(leftHeaderCell);

    // Middle Cell - Business Details
    leftHeaderCell = new PdfPCell();
    leftHeaderCell.Border = Rectangle.BOTTOM_BORDER;
    leftHeaderCell.BorderColor = new BaseColor(204, 204, 204);
    leftHeaderCell.PaddingLeft = 15;
    // Business name in the 16 pt bold title font, with the billing address beneath it as a second
    // paragraph in the same cell.
    Paragraph leftCellText = new Paragraph(new Phrase(businessDetails.BusinessName, titleFont));
    leftCellText.Alignment = Element.ALIGN_LEFT;
    leftHeaderCell.AddElement(leftCellText);
    leftCellText = new Paragraph(businessDetails.BillingAddress, headerFont);
    leftCellText.Alignment = Element.ALIGN_LEFT;
    leftHeaderCell.AddElement(leftCellText);
    headerTable0.AddCell(leftHeaderCell);

    // Right Cell - Payslip Month
    PdfPCell rightHeaderCell = new PdfPCell();
    rightHeaderCell.Border = Rectangle.BOTTOM_BORDER;
    rightHeaderCell.BorderColor = new BaseColor(204, 204, 204);
    Paragraph rightCellText = new Paragraph(new Phrase("Payslip for month", grayFont));
    rightCellText.Alignment = Element.ALIGN_RIGHT;
    rightHeaderCell.AddElement(rightCellText);

    // Prints month and year joined by a slash, so Month 3 and year 25 appear as 3/25, with no zero
    // padding.
    rightCellText = new Paragraph(new Phrase(data.Month.ToString() + '/' + data.year.ToString(), titleFont));
    rightCellText.Alignment = Element.ALIGN_RIGHT;
    rightHeaderCell.AddElement(rightCellText);
    headerTable0.AddCell(rightHeaderCell);
    document.Add(headerTable0);

    // This single blank paragraph is reused as vertical spacing after each block further down.
    Paragraph Spacing1 = new Paragraph(new Phrase(" "));
    document.Add(Spacing1);

    #region Tables


    // Two columns: the left holds the employee details and the right stays empty, so the details
    // occupy half the page width.
    PdfPTable headerTable = new PdfPTable(2);
    headerTable.WidthPercentage = 100;

    // Left Cell - Employee Details
    PdfPCell leftCell = new PdfPCell();
    leftCell.Border = Rectangle.BOTTOM_BORDER;
    leftCell.BorderColor = new BaseColor(204, 204, 204);

    // A nested two-column table pairs each gray label with its value, giving five label/value rows
    // inside the left cell.
    PdfPTable leftCellTable = new PdfPTable(2);
    leftCellTable.HorizontalAlignment = Element.ALIGN_LEFT;
    leftCellTable.WidthPercentage = 100.0f;

    PdfPCell SampleLabelCell = new PdfPCell(new Phrase("Name :", grayFont));
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);
    // DetectLanguage decides the font per field: text it reports as English uses Helvetica, and
    // anything else uses the embedded custom font. The same check repeats for every employee and
    // bank field below.
    if (ApplicationManager.instance.DetectLanguage(data.EmployeeName) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.EmployeeName, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.EmployeeName, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);






    SampleLabelCell = new PdfPCell(new Phrase("Role :", grayFont));
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);
    if (ApplicationManager.instance.DetectLanguage(data.Role) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.Role, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.Role, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);






    SampleLabelCell = new PdfPCell(new Phrase("Employee ID :", grayFont));
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);
    if (ApplicationManager.instance.DetectLanguage(data.empId) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.empId, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.empId, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);






    SampleLabelCell = new PdfPCell(new Phrase("Date of Joining :", grayFont));
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);
    if (ApplicationManager.instance.DetectLanguage(data.DateOfJoining) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.DateOfJoining, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.DateOfJoining, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);






    SampleLabelCell = new PdfPCell(new Phrase("Department :", grayFont));
    // The minimum height of 25 applies to the Department row only, adding space beneath the last
    // detail line.
    SampleLabelCell.MinimumHeight = 25;
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);
    if (ApplicationManager.instance.DetectLanguage(data.Department) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.Department, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.Department, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    leftCellTable.AddCell(SampleLabelCell);









    leftCell.AddElement(leftCellTable);
    headerTable.AddCell(leftCell);

    // Right Cell
    PdfPCell rightCell = new PdfPCell();
    rightCell.Border = Rectangle.BOTTOM_BORDER;
    rightCell.BorderColor = new BaseColor(204, 204, 204);
    // An empty cell completes the two-column row; iTextSharp does not render a table row that is
    // missing cells.
    headerTable.AddCell(rightCell);

    document.Add(headerTable);
    document.Add(Spacing1);

    // Four columns with eight cells produce two rows: PAN and PF account number on the first, UAN
    // and bank account number on the second.
    PdfPTable bankmTable1 = new PdfPTable(4);
    bankmTable1.WidthPercentage = 100;

    SampleLabelCell = new PdfPCell(new Phrase("PAN Num :", grayFont));
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    bankmTable1.AddCell(SampleLabelCell);

    if (ApplicationManager.instance.DetectLanguage(data.PANNumber) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.PANNumber, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.PANNumber, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    bankmTable1.AddCell(SampleLabelCell);





    SampleLabelCell = new PdfPCell(new Phrase("PF Acc Num :", grayFont));
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    bankmTable1.AddCell(SampleLabelCell);
    if (ApplicationManager.instance.DetectLanguage(data.PFAccNum) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.PFAccNum, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.PFAccNum, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    bankmTable1.AddCell(SampleLabelCell);



    SampleLabelCell = new PdfPCell(new Phrase("UAN :", grayFont));
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    bankmTable1.AddCell(SampleLabelCell);
    if (ApplicationManager.instance.DetectLanguage(data.UANNumber) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.UANNumber, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.UANNumber, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    bankmTable1.AddCell(SampleLabelCell);



    SampleLabelCell = new PdfPCell(new Phrase("Bank Acc Num :", grayFont));
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    bankmTable1.AddCell(SampleLabelCell);
    if (ApplicationManager.instance.DetectLanguage(data.BankAccountNumber) == "English")
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.BankAccountNumber, normalFont));
    }
    else
    {
      SampleLabelCell = new PdfPCell(new Phrase(data.BankAccountNumber, customFont));
    }
    SampleLabelCell.Border = PdfPCell.NO_BORDER;
    bankmTable1.AddCell(SampleLabelCell);





    document.Add(bankmTable1);
    document.Add(Spacing1);


    // Outer two-column table; each of its cells wraps a complete nested table, earnings on the
    // left and deductions on the right.
    PdfPTable tableAmount = new PdfPTable(2);
    tableAmount.WidthPercentage = 100;

    PdfPTable tableE = new PdfPTable(2);
    tableE.WidthPercentage = 100;

    // Header "EARNINGS"
    PdfPCell headerBillto = new PdfPCell(new Phrase("EARNINGS ", sectionHeaderFont));

    // Header and line-item cells share 8 pt top padding and a 30 pt minimum height, so rows in the
    // earnings and deductions tables line up at the same heights.
    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.VerticalAlignment = Element.ALIGN_CENTER;
    headerBillto.Border = Rectangle.BOTTOM_BORDER;
    headerBillto.BorderColor = new BaseColor(230, 230, 230);
    tableE.AddCell(headerBillto);

    if (ApplicationManager.instance.DetectLanguage("AMOUNT") == "English")
    {
      headerBillto = new PdfPCell(new Phrase("AMOUNT", sectionHeaderFont));

      headerBillto.PaddingTop = 8;
      headerBillto.MinimumHeight = 30;
    }
    headerBillto.Border = Rectangle.BOTTOM_BORDER;
    headerBillto.BorderColor = new BaseColor(230, 230, 230);
    tableE.AddCell(headerBillto);


    headerBillto = new PdfPCell(new Phrase("Basic ", grayFont));
    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    // Each amount is the currencyShow prefix followed by the value formatted with thousands
    // separators by FormatCurrencyWithCommas.
    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.BaseSalary), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase("HRA ", grayFont));
    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.HRA), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase("Conveyance Allowance ", grayFont));
    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.ConveyanceAllowance), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase("Fixed Allowance ", grayFont));
    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.fixedAllowance), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase("Bonus  ", grayFont));
    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.Bonuses), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);


    // The gross row is shaded RGB 230,230,230 to set it apart from the white line items above.
    headerBillto = new PdfPCell(new Phrase("Gross Earnings ", sectionHeaderFont));
    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = new BaseColor(230, 230, 230);
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);
    // Gross is the sum of the five earnings fields, e.g. 20000 + 8000 + 1600 + 3000 + 0 = 32600.
    // The same sum is recomputed for the net amount below, so both must change together.
    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.BaseSalary + data.HRA
     + data.ConveyanceAllowance + data.fixedAllowance + data.Bonuses), boldFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = new BaseColor(230, 230, 230);
    headerBillto.Border = 0;
    tableE.AddCell(headerBillto);


    PdfPCell cell;

    // Zero padding and no border let the nested earnings table fill the wrapper cell; the visible
    // outline comes from the rounded rectangle drawn later.
    cell = new PdfPCell();
    cell.Border = PdfPCell.NO_BORDER;
    cell.AddElement(tableE);
    cell.Padding = 0;
    tableAmount.AddCell(cell);


    // The deductions table mirrors the earnings layout, with five line items and a shaded total
    // row, so both halves end at similar heights.
    PdfPTable tableD = new PdfPTable(2);
    tableD.WidthPercentage = 100;

    // Header "DEDUCTIONS"
    headerBillto = new PdfPCell(new Phrase("DEDUCTIONS ", sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.Border = Rectangle.BOTTOM_BORDER;
    headerBillto.BorderColor = new BaseColor(230, 230, 230);
    tableD.AddCell(headerBillto);

    if (ApplicationManager.instance.DetectLanguage("AMOUNT") == "English")
    {
      headerBillto = new PdfPCell(new Phrase("AMOUNT", sectionHeaderFont));
      headerBillto.PaddingTop = 8;
      headerBillto.MinimumHeight = 30;
    }

    headerBillto.Border = Rectangle.BOTTOM_BORDER;
    headerBillto.BorderColor = new BaseColor(230, 230, 230);
    tableD.AddCell(headerBillto);


    headerBillto = new PdfPCell(new Phrase("EMP State Insurance ", grayFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.EmployeeStateInsurance), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);
    headerBillto = new PdfPCell(new Phrase("Professional Tax ", grayFont));
    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.ProfessionalTax), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);
    headerBillto = new PdfPCell(new Phrase("TDS ", grayFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.TDS), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase("Loan Repayment ", grayFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.LoanDeductions), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase("Fixed Deducation ", grayFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;

    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);

    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.FixedDeducation), sectionHeaderFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.HorizontalAlignment = Element.ALIGN_LEFT;
    headerBillto.BackgroundColor = BaseColor.WHITE;
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);


    headerBillto = new PdfPCell(new Phrase("Total Deducations ", normalFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;
    headerBillto.BackgroundColor = new BaseColor(230, 230, 230);
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);

    // Total deductions sums the five deduction fields, e.g. 500 + 200 + 1000 + 0 + 0 = 1700. This
    // expression is repeated inside the net amount calculation.
    headerBillto = new PdfPCell(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(data.EmployeeStateInsurance + data.ProfessionalTax + data.TDS + data.LoanDeductions + data.FixedDeducation), boldFont));

    headerBillto.PaddingTop = 8;
    headerBillto.MinimumHeight = 30;

    headerBillto.BackgroundColor = new BaseColor(230, 230, 230);
    headerBillto.Border = 0;
    tableD.AddCell(headerBillto);








    // Second wrapper cell; with it the outer two-column row is complete and can be rendered.
    cell = new PdfPCell();
    cell.Border = PdfPCell.NO_BORDER;
    cell.AddElement(tableD);
    cell.Padding = 0;
    tableAmount.AddCell(cell);


    // Border around the earnings and deductions
    float rightAlignedTableLeftRightMargin = ((document.PageSize.Width - document.RightMargin) - document.LeftMargin);
    // Fixed height used for the border rectangle around the earnings and deductions block.
    float rightAlignedTableTopMargin = 210;
    // Writes the rectangle height and usable width to the Unity console.
    Debug.Log(rightAlignedTableTopMargin.ToString() + "," + rightAlignedTableLeftRightMargin.ToString());
    float rightAlignedTableTopRectangle = document.LeftMargin;
    float rightAlignedTableLeftRectangle = 595;
    float marginRectangle = 10;
    PdfContentByte cb1 = writer.DirectContent;
    cb1.SetColorStroke(new BaseColor(230, 230, 230));
    // Draws on DirectContent at absolute page coordinates: x is the left margin minus 4, y is 595
    // minus 10, i.e. 585, width is the page width minus both margins plus 8, and height is -(210 +
    // 20) = -230, so the outline extends 230 units downward with a corner radius of 10. It does
    // not follow the table's actual position, so layout changes above this point shift the table
    // relative to the box.
    cb1.RoundRectangle(rightAlignedTableTopRectangle - 4, rightAlignedTableLeftRectangle - marginRectangle, rightAlignedTableLeftRightMargin + 8, -rightAlignedTableTopMargin - marginRectangle * 2, 10);
    cb1.Stroke();
    // The stroke goes to the direct content layer while the table goes through the document flow;
    // the table cells have no background, so the outline stays visible around them.
    document.Add(tableAmount);
    document.Add(Spacing1);
    document.Add(Spacing1);

    // Total payable

    PdfPCell SampleLabelCell1;

    // Widths 3 : 1 give the label 75 percent of the row and the payable amount 25 percent.
    PdfPTable bnkTable = new PdfPTable(new float[] { 3.0f, 1f });
    bnkTable.WidthPercentage = 100;
    SampleLabelCell1 = new PdfPCell();
    SampleLabelCell1.Border = PdfPCell.NO_BORDER;
    rightCellText = new Paragraph(new Phrase("TOTAL PAYABLE", boldFont));
    SampleLabelCell1.AddElement(rightCellText);
    rightCellText = new Paragraph(new Phrase("Gross Earnings - Total Deducations", grayFont));
    SampleLabelCell1.AddElement(rightCellText);


    bnkTable.AddCell(SampleLabelCell1);

    // Net payable is gross minus total deductions, e.g. 32600 - 1700 = 30900; it is held as a
    // double and formatted like the other amounts.
    double mytAmount = data.BaseSalary + data.HRA
     + data.ConveyanceAllowance + data.fixedAllowance + data.Bonuses - (data.EmployeeStateInsurance + data.ProfessionalTax + data.TDS + data.LoanDeductions + data.FixedDeducation);
    SampleLabelCell1 = new PdfPCell();
    SampleLabelCell1.Border = PdfPCell.NO_BORDER;
    // The net amount uses the 16 pt title font, right-aligned, with 15 pt right padding to keep it
    // inside the border drawn below.
    rightCellText = new Paragraph(new Phrase(ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(mytAmount), titleFont));
    rightCellText.Alignment = Element.ALIGN_RIGHT;
    SampleLabelCell1.PaddingRight = 15;

    SampleLabelCell1.AddElement(rightCellText);

    bnkTable.AddCell(SampleLabelCell1);
    document.Add(bnkTable);

    cb1.SetColorStroke(new BaseColor(230, 230, 230));
    // A second outline at a fixed position: y is 352 - 10 = 342 and height is -(30 + 20) = -50,
    // framing the total payable row.
    cb1.RoundRectangle(rightAlignedTableTopRectangle - 4, 352 - marginRectangle, rightAlignedTableLeftRightMargin + 8, -30 - marginRectangle * 2, 10);
    cb1.Stroke();

    #endregion

    Paragraph spacing = new Paragraph(new Phrase(" "));
    document.Add(spacing);
    document.Add(spacing);
    // The cast to int drops the fractional part, so 30900.75 is written in words as 30900.
    Paragraph amountInWords = new Paragraph("Amount in words : " + ConvertIntToWords((int)(mytAmount)) + "Rupees only", normalFont);

    amountInWords.Alignment = Element.ALIGN_RIGHT;
    document.Add(amountInWords);

    // Closing the document writes the final PDF structure, and the writer and stream are closed
    // afterwards; OpenPDF is called only once the file on disk is complete.
    document.Close();
    writer.Close();
    fs.Close();
    OldInvoicePage.instance.OpenPDF(path);
  }
  #endregion



  // Returns the retail price minus all taxes
  public double getBaseRateWithoutTaxes(double sgst, double cgst, double igst, double cess, double retailPrice)
  {
    // The inputs are subtracted as absolute tax amounts, not percentages: a retail price of 118
    // with sgst 9, cgst 9, igst 0 and cess 0 gives 100.
    double baseRateWithoutTaxes = retailPrice - sgst - cgst - igst - cess;


    return baseRateWithoutTaxes;
  }


  public void GenerateBill()
  {
    // Only changes the size field to PrintingManager.LETTER; no file is produced here.
    size = LETTER;
  }

  public void GenerateFile()
  {
    // Also sets size to LETTER, then replaces whatever file the shared path field currently names,
    // which is the last slip written if PrintSalarySlip ran before.
    size = LETTER;
    // Check if the file exists, and if so, delete it
    if (File.Exists(path))
    {
      File.Delete(path);
    }
    // The using block disposes the stream after the writer closes; the earlier delete means
    // OpenOrCreate always starts from an empty file.
    using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
    {
      // Page margins are 10 on the left, right and top and 0 at the bottom.
      Document document = new Document(PrintingManager.LETTER, 10f, 10f, 10f, 0.0f);
      PdfWriter writer = PdfWriter.GetInstance(document, fs);
      document.Open();
      document.NewPage();
      BaseFont baseFont = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, false);
      // Both centered paragraphs use fixed values, so the output is the same every time this runs.
      Paragraph order = new Paragraph(string.Format("baba : {0}", 12345));
      order.Alignment = Element.ALIGN_CENTER;
      document.Add(order);
      order = new Paragraph(string.Format("Bet Number : {0}     BetAmount : {1}",1,100));
      order.Alignment = Element.ALIGN_CENTER;
      document.Add(order);
      document.Close();
      writer.Close();
    }
  }

  #endregion
}
