/*
 * Shows a PDF on its page through a PdfRenderer, and lets the user print it on A4 or save a copy.
 * OpenPDF stores the path that PrintPDF and DownloadPDF later read, so it must run first. The
 * first instance to reach Start becomes the static instance.
 */
using System.IO;
using AnotherFileBrowser.Windows;
using UnityEngine;

public class PDFViewer : MonoBehaviour
{
    public PdfRenderer pdfRenderer;
    public GameObject PDFViewerPage;
    public string PDFPath;
    public static PDFViewer instance;



    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
        {
            instance = this;
            return;
        }
        // A later duplicate removes only this component, not its GameObject.
        if (instance != this)
        {
            Destroy(this);
            return;
        }

    }
    public void OpenPDF(string path)
    {
        PDFPath = path;
        PDFViewerPage.SetActive(true);
        pdfRenderer.openPDF(path);
        pdfRenderer.updatePageZoom();

    }
    public void PrintPDF()
    {
        string path = PDFPath;
        PdfPrinting.instance.OpenPrintDialogue(path, PrintingSettings.PageSizes.A4);

    }

    public void DownloadPDF()
    {
        var dialog = new FileBrowser();
        string title = "PDF File";
        string fileName = title;
        BrowserProperties bp = new BrowserProperties();
        bp.filter = "pdf files (*.pdf)|*.pdf";
        bp.filterIndex = 0; //what type of file I want to show in the dialog box
        // The copy happens in the callback once a destination is chosen: the stored PDF's bytes
        // are written there and then opened with the system handler.
        dialog.SaveFileBrowser(bp, fileName, ".pdf", (string result) => {
            string downloadlocation = (result);
            byte[] data = File.ReadAllBytes(PDFPath);
            File.WriteAllBytes(downloadlocation, data);
            Application.OpenURL(downloadlocation);
        });
    }
}
