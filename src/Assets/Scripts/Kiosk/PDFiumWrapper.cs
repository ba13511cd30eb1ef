/*
 * Declares P/Invoke bindings to the native PDFium library, plus one helper that reads a PDF file
 * from disk and passes its bytes to the in-memory loader. A typical call path opens a document,
 * loads a page, reads its size, creates a bitmap, renders the page into it and reads the pixel
 * buffer, then destroys the bitmap and closes the page and document. Every handle is a raw IntPtr
 * that the caller must release.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.IO;

public static class PDFiumWrapper
{
    /// <summary>
    /// The runtime resolves this base name to the platform's library file, for example pdfium.dll
    /// on Windows or libpdfium.so on Linux.
    /// </summary>
    private const string PDFiumLib = "pdfium";
    public const int FPDF_ANNOT = 1;

    [DllImport(PDFiumLib, EntryPoint = "FPDF_InitLibrary")]
    public static extern void FPDF_InitLibrary();

    [DllImport(PDFiumLib, EntryPoint = "FPDF_DestroyLibrary")]
    public static extern void FPDF_DestroyLibrary();

    [DllImport(PDFiumLib, EntryPoint = "FPDF_LoadMemDocument")]
    public static extern IntPtr FPDF_LoadMemDocument(byte[] data, int length, string password);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_CloseDocument")]
    public static extern void FPDF_CloseDocument(IntPtr document);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_LoadPage")]
    public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_ClosePage")]
    public static extern void FPDF_ClosePage(IntPtr page);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_GetPageWidthF")]
    public static extern float FPDF_GetPageWidthF(IntPtr page);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_GetPageHeightF")]
    public static extern float FPDF_GetPageHeightF(IntPtr page);

    [DllImport(PDFiumLib, EntryPoint = "FPDFBitmap_Create")]
    public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);

    [DllImport(PDFiumLib, EntryPoint = "FPDFBitmap_Destroy")]
    public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

    /// <summary>
    /// The returned pointer belongs to the bitmap, so pixels must be copied out before
    /// FPDFBitmap_Destroy is called.
    /// </summary>
    [DllImport(PDFiumLib, EntryPoint = "FPDFBitmap_GetBuffer")]
    public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_RenderPageBitmap")]
    public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int width, int height, int rotate, int flags);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_GetPageCount")]
    public static extern int FPDF_GetPageCount(IntPtr document);

    public static IntPtr FPDF_LoadDocument(string filePath, string password)
    {
        // The whole file is read at once, so managed memory grows by the file size, and a missing
        // or unreadable path throws here before any native call runs.
        byte[] fileData = System.IO.File.ReadAllBytes(filePath);
        // PDFium returns IntPtr.Zero when the bytes cannot be opened as a document, so callers
        // should check for it.
        return FPDF_LoadMemDocument(fileData, fileData.Length, null);
    }
}
