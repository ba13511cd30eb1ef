/*
 * Shows a saved bill or any PDF on the invoice page and runs the actions offered there. OpenBill
 * stores the BillData, has PrintingManager write its PDF, renders it with the Windows or Android
 * renderer, lists its transaction ids and toggles the e-invoice and e-way bill buttons. OpenPDF
 * shows a plain file and clears billData, so delete and edit then refuse to act. Deleting gathers
 * every database path tied to the bill and sends them in one JSON POST; editing reopens the bill
 * in the multi-bill panel for its type. The e-invoice and e-way bill handlers render stored API
 * responses, and the combined view merges both PDFs with iTextSharp.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using static GenerateEwayBill;

public class OldInvoicePage : MonoBehaviour
{
    /// <summary>
    /// Set by the first page to run Start. A later copy removes only its own component, not its
    /// GameObject.
    /// </summary>
    public static OldInvoicePage instance;

   /// <summary>
   /// Bill currently shown. It is null after OpenPDF, which makes delete and edit report an error
   /// instead of acting.
   /// </summary>
   public BillData billData;
    public PdfRenderer pdfRenderer;
    public PDFRendererMobile pdfRendererMobile;
    public GameObject InvoicePage;
    public string pdfPath;
    /// <summary>
    /// Child 0 of TransactionHolder is a placeholder shown when there are no transactions. Every
    /// later child is a TransactionElement built by OpenBill.
    /// </summary>
    public RectTransform TransactionHolder;
    public GameObject TransactionElement;
    [Header("Multiple invoice options")]
    public MultipleBillingPanel Multi_SalesInvoice;
    public MultipleBillingPanel Multi_Quotation;
    public MultipleBillingPanel Multi_CreditNote;
    public MultipleBillingPanel Multi_DeliveryChallan;
    public MultipleBillingPanel Multi_DebitNote;
    public MultipleBillingPanel Multi_PurchaseBill;
    public MultipleBillingPanel Multi_PurchaseOrder;
    public ToolbarUI Sidebar;
    public GameObject ShowEinvoicebutton,ShowEwaybillButton;
    public GameObject GenerateEwaybillButton,GenerateEinvoiceButton;
    public GameObject OpenEInvoiceEWayBIllCombinedButton;
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
           Destroy(this);
        }
    }
    
    /// <summary>
    /// Collects every database path tied to the open bill into one payload, so a single request
    /// removes them all: the bill record under its financial year, header and type; its date index
    /// entry; the due-payment entry when netDue is not zero; and the customer's bill and due-bill
    /// links when a phone number is present.
    /// </summary>
    public void ConfirmDeleteInvoice() 
    {

        if (billData != null)
        {
            DeletingPayload deletingPayload = new DeletingPayload();
            List<string> paths = new List<string>();

            paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(billData.billID) + "/" + ApplicationManager.instance.getBillHeaderFromBillType(billData.BillType) + "/" + billData.BillType + "/" + billData.billID);
            DateTime date = ApplicationManager.instance.parseDate(billData.Date);
            // Day, month and year are joined without padding or separators to form the date index
            // key.
            string dateStr = date.Day.ToString() + date.Month.ToString() + date.Year.ToString();
            paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/DatewiseBills/" + dateStr + "/" + billData.billID);
            if (billData.netDue != 0)
            {
                paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/DuePayments/" + billData.billID);
            }
            if (billData.customerDetails != null && billData.customerDetails.phoneNumber != null && billData.customerDetails.phoneNumber.Length > 0)
            {
                paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + billData.customerDetails.phoneNumber + "/Bills/" + billData.billID);
                paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/CustomerData/" + billData.customerDetails.phoneNumber + "/DueBills/" + billData.billID);
            }
            // Lines with productNumber "-1" are not tied to a catalogue product and are skipped.
            // For the others, each usage entry recorded against this bill id is removed, which
            // puts the used quantity back into stock.
            foreach (var item in billData.billItems)
            {
                if (item.productNumber != "-1")
                {
                    Debug.Log("product");
                    Product p = FindProduct(item.productNumber);
                    if (p != null)
                    {
                        Debug.Log("product");
                        foreach (KeyValuePair<string, AddProduct.ProductUsage> entry in p.usage)
                        {
                            if (entry.Value.id == billData.billID)
                            {
                                paths.Add(DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + p.ProductNumber + "/usage/" + entry.Key);
                            }
                        }
                    }
                }
            }
            deletingPayload.paths = paths.ToArray();
            deletingPayload.ChangeValue = false;
            string json = JsonConvert.SerializeObject(deletingPayload);
            StartCoroutine(DeleteInvoiceAsync(json));
        }
        else
        {
            ErrorHandler.LogError("This can't be deleted : opened PDF is not an invoice");
        }


    }

    /// <summary>
    /// Linear search of AddProduct's product list by ProductNumber. Returns the first match, or
    /// null when none exists.
    /// </summary>
    public Product FindProduct(string prodcutId)
    {
        foreach (Product product in AddProduct.instance.products)
        {
            if(product.ProductNumber == prodcutId)
            {
                return product;
            }
        }
        return null;
    }

    public void sendInvoiceOverWhatsapp()
    {
        WhatsappWebAPI.instance.SendBillsOnWhatsApp(billData);
    }

    /// <summary>
    /// Shows the view button when an e-invoice is stored and the generate button when it is not;
    /// OpenBill toggles the same two buttons.
    /// </summary>
    public void GetEinvoice()
    {
        if(billData.Einvoice != null)
        {
            ShowEinvoicebutton.SetActive(true);
            GenerateEinvoiceButton.SetActive(false);
        }
        else
        {
            ShowEinvoicebutton.SetActive(false);
            GenerateEinvoiceButton.SetActive(true);
        }
    }

    /// <summary>
    /// POSTs the path list as raw UTF-8 JSON to the delete-multiple-paths endpoint. On success it
    /// reloads bank accounts, which may reflect the removed bill, and closes the page. On failure
    /// the page stays open and the server's reply text is logged.
    /// </summary>
    public IEnumerator DeleteInvoiceAsync(string jsonData)
    {
        string url = UrlManagement.instance.deleteMultiplePathsFunction;
        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                BankingPage.instance.LoadAccounts();
                ErrorHandler.Log(billData.BillType + " Deleted successfully");
                InvoicePage.SetActive(false);
            }
            else
            {
                ErrorHandler.LogError("Failed to delete invoice :" + request.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Each bill type has its own multi-bill panel. The panel's great-grandparent is the page that
    /// gets shown and opened through the sidebar, and a new bill tab is filled from billData. A
    /// BillType that matches none of the seven does nothing.
    /// </summary>
    public void EditInvoice()
    {
        if (billData != null) 
        {

            if (billData.BillType == "SalesInvoice")
            {
                Multi_SalesInvoice.transform.parent.parent.parent.gameObject.SetActive(true);
                InvoicePage.SetActive(false);
                Sidebar.OpenPage(Multi_SalesInvoice.transform.parent.parent.parent.gameObject);
                Multi_SalesInvoice.AddBill(true).LoadOldInvoice(billData);
            }

            if (billData.BillType == "Quotation")
            {
                InvoicePage.SetActive(false);
                Multi_Quotation.transform.parent.parent.parent.gameObject.SetActive(true);
                Sidebar.OpenPage(Multi_Quotation.transform.parent.parent.parent.gameObject);
                Multi_Quotation.AddBill(true).LoadOldInvoice(billData);
            }
            if (billData.BillType == "CreditNote")
            {InvoicePage.SetActive(false);
                Multi_CreditNote.transform.parent.parent.parent.gameObject.SetActive(true);
                Sidebar.OpenPage(Multi_CreditNote.transform.parent.parent.parent.gameObject);
                Multi_CreditNote.AddBill(true).LoadOldInvoice(billData);
            }
            if (billData.BillType == "DeliveryChallan")
            {
                InvoicePage.SetActive(false);
                Multi_DeliveryChallan.transform.parent.parent.parent.gameObject.SetActive(true);
                Sidebar.OpenPage(Multi_DeliveryChallan.transform.parent.parent.parent.gameObject);
                Multi_DeliveryChallan.AddBill(true).LoadOldInvoice(billData);
            }
            if (billData.BillType == "PurchaseBill")
            {
                InvoicePage.SetActive(false);
                Multi_PurchaseBill.transform.parent.parent.parent.gameObject.SetActive(true);
                Sidebar.OpenPage(Multi_PurchaseBill.transform.parent.parent.parent.gameObject);
                Multi_PurchaseBill.AddBill(true).LoadOldInvoice(billData);
            }
            if (billData.BillType == "PurchaseOrder")
            {
                InvoicePage.SetActive(false);
                Multi_PurchaseOrder.transform.parent.parent.parent.gameObject.SetActive(true);
                Sidebar.OpenPage(Multi_PurchaseOrder.transform.parent.parent.parent.gameObject);
                Multi_PurchaseOrder.AddBill(true).LoadOldInvoice(billData);
            }
            if (billData.BillType == "DebitNote")
            {
                InvoicePage.SetActive(false);
                Multi_DebitNote.transform.parent.parent.parent.gameObject.SetActive(true);
                Sidebar.OpenPage(Multi_DebitNote.transform.parent.parent.parent.gameObject);
                Multi_DebitNote.AddBill(true).LoadOldInvoice(billData);
            }
        }
        else
        {
            ErrorHandler.LogError("Error while editing bill.Make sure opened document is valid invoice");
        }
       



    }

    /// <summary>
    /// With no bill loaded it calls ConfirmDeleteInvoice at once, which only logs why nothing can
    /// be deleted. Otherwise the deletion waits for the user to confirm.
    /// </summary>
    public void DeleteInvoice()
    {
        if (billData == null)
        {
            ConfirmDeleteInvoice();
            return;
        }
        ApplicationManager.instance.OpenConfirmationPanel("Delete Invoice", "Are you sure you want to delete this " + billData.BillType + "? This action can't be undone.", "Delete", ConfirmDeleteInvoice);
    }

    /// <summary>
    /// Rebuilds the e-way bill PDF from the request JSON and response stored on the bill. The
    /// distance is read from the response's comma-separated alert text.
    /// </summary>
    public void openEwayBill()
    {
              GenerateEwayBill.EWayBillPayload eWayBillPayload = JsonConvert.DeserializeObject<GenerateEwayBill.EWayBillPayload>(billData.Ewaybill.request);
        List<string> alerts = new List<string>();
        string distance = "";
        alerts.AddRange(ParseAlerts(billData.Ewaybill.response.data.alert));
        foreach (var alert in alerts)
        {
            if (alert.Contains("Distance between these two pincodes is"))
            {
                // The phrase is 38 characters, so Substring(39) skips it and the character after
                // it when the alert starts with the phrase. Example: "Distance between these two
                // pincodes is 120" gives "120".
                distance = alert.Substring(39);
                Debug.Log(distance);
                break;
            }
        }
        PrintingManager.instance.generateEWayBill(eWayBillPayload, billData.Ewaybill.response,distance,billData);
    }

    /// <summary>
    /// The e-invoice includes the e-way bill number when one exists and an empty string otherwise.
    /// </summary>
    public void OpenEinvoice()
    {
        if(billData.Ewaybill!=null)
        PrintingManager.instance.PrintEInvoice(billData, billData.customerDetails, SettingsPage.instance.invoiceSettings, billData.Einvoice.response, billData.Ewaybill.response.data.ewayBillNo.ToString());
        else
        PrintingManager.instance.PrintEInvoice(billData, billData.customerDetails, SettingsPage.instance.invoiceSettings, billData.Einvoice.response, "");
    }

    /// <summary>
    /// Needs both documents, and checks each before any work so nothing is printed when one is
    /// missing.
    /// </summary>
    public void OpenEInvoiceAndEwayBillCombined()
    {
        if(billData.Einvoice == null)
        {
            ErrorHandler.LogError("E-Invoice is not created for this invoice");
            return;
        }
        if (billData.Ewaybill == null)
        {
            ErrorHandler.LogError("e-Way bill is not created for this invoice");
            return;
        }
        GenerateEwayBill.EWayBillPayload eWayBillPayload = JsonConvert.DeserializeObject<GenerateEwayBill.EWayBillPayload>(billData.Ewaybill.request);
        List<string> alerts = new List<string>();
        string distance = "";
        alerts.AddRange(ParseAlerts(billData.Ewaybill.response.data.alert));
        foreach (var alert in alerts)
        {
            if (alert.Contains("Distance between these two pincodes is"))
            {
                distance = alert.Substring(39);
                Debug.Log(distance);
                break;
            }
        }
        // Both PDFs are generated first because the merge below reads them from disk.
        PrintingManager.instance.generateEWayBill(eWayBillPayload, billData.Ewaybill.response, distance,billData);
        if (billData.Ewaybill != null)
            PrintingManager.instance.PrintEInvoice(billData, billData.customerDetails, SettingsPage.instance.invoiceSettings, billData.Einvoice.response, billData.Ewaybill.response.data.ewayBillNo.ToString());
        else
            PrintingManager.instance.PrintEInvoice(billData, billData.customerDetails, SettingsPage.instance.invoiceSettings, billData.Einvoice.response, "");

        // The merge expects the e-way bill PDF under persistentDataPath and the e-invoice PDF
        // under Bills, at these names. The e-invoice pages go first in the combined file.
        string path1 = Application.persistentDataPath + "/Ewaybill" + billData.Ewaybill.response.data.ewayBillNo.ToString() + ".pdf";
        string directoryPath = Application.persistentDataPath + "/Bills/";
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }
        directoryPath = directoryPath + billData.billID + "E_Invoice.pdf";
        
        string[] fileArray = { directoryPath, path1 };
        string path2 = Application.persistentDataPath + "/Bills/" + billData.billID + "_Combined_EwayBill_EInvoice.pdf";
        MergePDFs(fileArray, path2);
        PDFViewer.instance.OpenPDF(path2);
    }

    /// <summary>
    /// Appends every page of each input file, in array order, to a new document at outputPath.
    /// FileMode.Create replaces any file already there. PdfReader numbers pages from 1, so the loop
    /// runs from 1 to NumberOfPages inclusive.
    /// </summary>
    public static void MergePDFs(string[] fileArray, string outputPath)
    {
        Document document = new Document();
        using (FileStream stream = new FileStream(outputPath, FileMode.Create))
        {
            PdfCopy copy = new PdfCopy(document, stream);
            document.Open();
            foreach (string file in fileArray)
            {
                PdfReader reader = new PdfReader(file);
                int pages = reader.NumberOfPages;
                for (int i = 1; i <= pages; i++)
                {
                    PdfImportedPage page = copy.GetImportedPage(reader, i);
                    copy.AddPage(page);
                }
                reader.Close();
            }
            document.Close();
        }
    }
    /// <summary>
    /// Splits on commas, trims each piece and drops empty ones. Example: "A, ,B" gives ["A", "B"];
    /// null or empty input gives an empty list.
    /// </summary>
    List<string> ParseAlerts(string alert)
    {
        var alertsList = new List<string>();
        if (string.IsNullOrEmpty(alert))
            return alertsList;
        var splitAlerts = alert.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var singleAlert in splitAlerts)
        {
            var trimmed = singleAlert.Trim();
            if (!string.IsNullOrEmpty(trimmed))
            {
                alertsList.Add(trimmed);
            }
        }
        return alertsList;
    }

    /// <summary>
    /// The loop starts at 1 so the placeholder at child 0 survives. Destroy takes effect later in
    /// the frame, so the child indexes do not shift while the loop runs.
    /// </summary>
    public void OpenBill(BillData billData)
    {
        for (int i = 1; i < TransactionHolder.childCount; i++)
        {
            Destroy(TransactionHolder.GetChild(i).gameObject);
        }
        InvoicePage.SetActive(true);
        this.billData = billData;
        // PrintingManager is expected to write the bill to Bills/{billID}.pdf, the path checked
        // below.
        PrintingManager.instance.PrintBill(billData, billData.customerDetails);
        string path = Application.persistentDataPath + "/Bills/" + billData.billID + ".pdf";
        pdfPath = path;

        if (billData.transactionIds != null && billData.transactionIds.Count > 0)
        {
            foreach (KeyValuePair<string, string> textEntry in billData.transactionIds)
            {
                GameObject createdTextcell = Instantiate(TransactionElement);
                createdTextcell.transform.SetParent(TransactionHolder, false);
                createdTextcell.GetComponent<TransactionElement>().transactionID = textEntry.Value;
            }
        }
        if (billData.transactionIds == null || billData.transactionIds.Count == 0)
        {
            TransactionHolder.GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            TransactionHolder.GetChild(0).gameObject.SetActive(false);
        }
        // Forces the layout to rebuild now, so the new transaction rows are sized before the PDF
        // view is drawn.
        Canvas.ForceUpdateCanvases();
        if (File.Exists(path))
        {

            // Only the Windows editor and player and Android render anything; on other platforms
            // the page opens empty.
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                pdfRenderer.openPDF(path);
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                pdfRendererMobile.RenderAllPages(path);
            }

        }
        else
        {
            ErrorHandler.LogError("Failed to open bill, please try again");
        }
        pdfRenderer.updatePageZoom();
        if (billData.Einvoice != null)
        {
            ShowEinvoicebutton.SetActive(true);
            GenerateEinvoiceButton.SetActive(false);
        }
        else
        {
            ShowEinvoicebutton.SetActive(false);
            GenerateEinvoiceButton.SetActive(true);
        }

        if (billData.Ewaybill != null)
        {
            ShowEwaybillButton.SetActive(true);
            GenerateEwaybillButton.SetActive(false);
        }
        else
        {
            ShowEwaybillButton.SetActive(false);
            GenerateEwaybillButton.SetActive(true);
        }

        // The combined button appears only when both an e-invoice and an e-way bill are stored.
        if(billData.Einvoice != null && billData.Ewaybill!=null)
        {
            OpenEInvoiceEWayBIllCombinedButton.SetActive(true);
        }
        else
        {
            OpenEInvoiceEWayBIllCombinedButton.SetActive(false);
        }
    }
   

    /// <summary>
    /// Hands the open bill to the e-way bill form, which loads its details.
    /// </summary>
    public void EwayBill()
    {
        EwayBillForm.instance.data = billData;
        EwayBillForm.instance.GetDetails();
    }

    /// <summary>
    /// Hands the open bill to the e-invoice form, which loads its details.
    /// </summary>
    public void Einvoice()
    {
        EinvoiceForm.instance.data = billData;
        EinvoiceForm.instance.GetDetails();
    }

    /// <summary>
    /// Shows a file that is not a bill. billData is cleared first so bill actions cannot act on a
    /// previously opened bill.
    /// </summary>
    public void OpenPDF(string pdfPath)
    {
        billData = null;
        InvoicePage.SetActive(true);
        if (File.Exists(pdfPath))
        {
            // pdfPath changes only when the file exists, so downloadPDF keeps the previous path
            // otherwise.
            this.pdfPath = pdfPath;
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
            {
                pdfRenderer.openPDF(pdfPath);
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                pdfRendererMobile.RenderAllPages(pdfPath);
            }
        }
        else
        {
            ErrorHandler.LogError("Error Opening salary slip");
        }
        pdfRenderer.updatePageZoom();
    }

    /// <summary>
    /// Prints the bill's PDF from its standard path at A4 size.
    /// </summary>
    public void printInvoice()
    {
        string fileName = Application.persistentDataPath + "/Bills/" + billData.billID + ".pdf";
        PdfPrinting.instance.OpenPrintDialogue(fileName, PrintingSettings.PageSizes.A4);
    }

    /// <summary>
    /// Does nothing when the current PDF is missing. The suggested file name is the customer's name
    /// plus the bill type when known, otherwise "PDF File".
    /// </summary>
    public void downloadPDF()
    {
        if (!File.Exists(pdfPath))
        {
            return;
        }

        string fileName = "PDF File";

        if (billData != null && billData.customerDetails != null)
        {
            fileName = billData.customerDetails.Name + " " + billData.BillType;
        }

        var extension = "pdf";
        var paths = new AnotherFileBrowser.Windows.FileBrowser();
        AnotherFileBrowser.Windows.BrowserProperties props = new AnotherFileBrowser.Windows.BrowserProperties();
        props.filter = $"{extension} files (*.{extension})|*.{extension}";
        props.filterIndex = 0;

        // The callback copies the PDF bytes to the chosen path, then opens the saved copy with the
        // system's default handler.
        paths.SaveFileBrowser(props, fileName, "." + extension, (result) =>
                {
                    string path = result;
                    byte[] pdfBytes = File.ReadAllBytes(pdfPath);
                    File.WriteAllBytes(path, pdfBytes);

                    Application.OpenURL(path);
                });
    }
}
