/*
 * Renders PDF pages to Unity textures through the native PDFium library, reached via the
 * PDFiumWrapper calls. Each RenderPageToTexture call opens the document, loads one page, renders
 * it into a PDFium bitmap, and copies the pixels into an RGBA32 texture, releasing every native
 * handle in a finally block. openPDF and RenderPDF first open the document only to read its page
 * count, then render the pages one at a time. openPDF turns the results into mipmapped page
 * objects under pageHolder. RenderPDF returns them as an array and can apply scaling and
 * orientation. Zoom is a percentage of defaultPageWidth kept in sync with the ZoomValueInput text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.AndroidJNI;

public class PdfRenderer : MonoBehaviour 
{ 

    /// <summary>
    /// Fit scales to the target box keeping aspect, Shrink does so only when the DPI-sized image
    /// exceeds the box, and NoScale keeps the DPI size.
    /// </summary>
    public enum ScaleMode
    {
        Fit,
        Shrink,
        NoScale //no scaling.
    }

    /// <summary>
    /// Requested page orientation; a page whose shape does not match it is rendered rotated.
    /// </summary>
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// Native library name used by the DllImport declarations below.
    /// </summary>
    private const string PDFiumLib = "pdfium";

    [DllImport(PDFiumLib, EntryPoint = "FPDF_LoadPage")]
    public static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_ClosePage")]
    public static extern void FPDF_ClosePage(IntPtr page);

    [DllImport(PDFiumLib, EntryPoint = "FPDFBitmap_Create")]
    public static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);

    [DllImport(PDFiumLib, EntryPoint = "FPDFBitmap_Destroy")]
    public static extern void FPDFBitmap_Destroy(IntPtr bitmap);

    [DllImport(PDFiumLib, EntryPoint = "FPDFBitmap_GetBuffer")]
    public static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_RenderPageBitmap")]
    public static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_GetPageWidthF")]
    public static extern float FPDF_GetPageWidthF(IntPtr page);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_GetPageHeightF")]
    public static extern float FPDF_GetPageHeightF(IntPtr page);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_RenderPageBitmapWithMatrix")]
    public static extern void FPDF_RenderPageBitmapWithMatrix(IntPtr bitmap, IntPtr page, IntPtr matrix, IntPtr clipping, int flags);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_CreateMatrix")]
    public static extern IntPtr FPDF_CreateMatrix(float a, float b, float c, float d, float e, float f);

    [DllImport(PDFiumLib, EntryPoint = "FPDF_DestroyMatrix")]
    public static extern void FPDF_DestroyMatrix(IntPtr matrix);



    /// <summary>
    /// Bit flags OR-ed together, so RENDER_FLAGS equals 9.
    /// </summary>
    private const int FPDF_RENDER_FLAG_REVERSE_BYTE_ORDER = 1;
    private const int FPDF_ANNOT = 8;
    private const int RENDER_FLAGS = FPDF_RENDER_FLAG_REVERSE_BYTE_ORDER | FPDF_ANNOT;

    /// <summary>
    /// Page rectangles created by openPDF, in page order, resized together by updatePageZoom.
    /// </summary>
    public List<RectTransform> Pages = new List<RectTransform>();
    public GameObject pagePrefab;
    public RectTransform pageHolder;
    /// <summary>
    /// Width in UI units a page gets at zoom 100.
    /// </summary>
    public float defaultPageWidth = 622;
    public TMP_InputField ZoomValueInput;
    public float zoomValue = 0f;

    /// <summary>
    /// Size comes from PDF points, where 72 points make an inch. A 612-point-wide page at 144 dpi
    /// becomes ceil(612 * 144 / 72) = 1224 pixels. Any failure logs and returns null. openPDF's
    /// three-argument call binds to this overload, because C# prefers the candidate that needs no
    /// default arguments.
    /// </summary>
    public static Texture2D RenderPageToTexture(string filePath, int pageIndex, int dpi = 144)
    {
        PDFiumWrapper.FPDF_InitLibrary();

        IntPtr document = IntPtr.Zero;
        IntPtr page = IntPtr.Zero;
        IntPtr bitmap = IntPtr.Zero;

        try
        {
            // ✅ Load PDF using your `FPDF_LoadDocument()`
            document = PDFiumWrapper.FPDF_LoadDocument(filePath, null);
            // A failed load stops early; the finally block still runs and skips handles that
            // stayed zero.
            if (document == IntPtr.Zero)
            {
                Debug.LogError("Failed to load PDF document.");
                return null;
            }

            // ✅ Load the requested page
            page = PDFiumWrapper.FPDF_LoadPage(document, pageIndex);
            if (page == IntPtr.Zero)
            {
                Debug.LogError($"Failed to load page {pageIndex} from PDF.");
                return null;
            }


            float pdfWidth = PDFiumWrapper.FPDF_GetPageWidthF(page);
            float pdfHeight = PDFiumWrapper.FPDF_GetPageHeightF(page);

            // ✅ Calculate image size based on DPI
            int imageWidth = Mathf.CeilToInt(pdfWidth * dpi / 72.0f);
            int imageHeight = Mathf.CeilToInt(pdfHeight * dpi / 72.0f);

            // ✅ Create a PDFium bitmap
            bitmap = PDFiumWrapper.FPDFBitmap_Create(imageWidth, imageHeight, 1);
            if (bitmap == IntPtr.Zero)
            {
                Debug.LogError("Failed to create PDF bitmap.");
                return null;
            }

            int flags = 262145;
            PDFiumWrapper.FPDF_RenderPageBitmap(bitmap, page, 0, 0, imageWidth, imageHeight, 0, flags);

            // ✅ Get Pixel Buffer
            IntPtr buffer = PDFiumWrapper.FPDFBitmap_GetBuffer(bitmap);
            // Reads exactly four bytes per pixel from the PDFium buffer into managed memory, so
            // later steps do not touch native memory.
            byte[] pixelData = new byte[imageWidth * imageHeight * 4];
            Marshal.Copy(buffer, pixelData, 0, pixelData.Length);

            // ✅ Convert BGRA → RGBA
            for (int i = 0; i < pixelData.Length; i += 4)
            {
                // Swaps bytes 0 and 2 of each 4-byte pixel, reordering BGRA into the RGBA order
                // the texture expects.
                byte temp = pixelData[i];
                pixelData[i] = pixelData[i + 2]; // Swap B ↔ R
                pixelData[i + 2] = temp;
            }

            // ✅ Create Unity Texture
            Texture2D texture = new Texture2D(imageWidth, imageHeight, TextureFormat.RGBA32, false);
            texture.LoadRawTextureData(pixelData);
            texture.Apply();

            return texture;
        }
        finally
        {
            // ✅ Cleanup Memory
            if (bitmap != IntPtr.Zero)
                PDFiumWrapper.FPDFBitmap_Destroy(bitmap);
            // Handles are released in reverse order of acquisition, each only if it was obtained,
            // and the same cleanup runs on the early returns.
            if (page != IntPtr.Zero)
                PDFiumWrapper.FPDF_ClosePage(page);
            if (document != IntPtr.Zero)
                PDFiumWrapper.FPDF_CloseDocument(document);

            PDFiumWrapper.FPDF_DestroyLibrary();
        }
    }

    public void openPDF(string pdfPath)
    {
        Pages.Clear();

        // Destroy existing Pages if any
        for (int i = 0; i < pageHolder.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so iterating by childCount still
            // reaches every old page.
            Destroy(pageHolder.GetChild(i).gameObject);
        }

        // The document is opened here only to count pages; each page is then rendered by a
        // separate call that reopens the file.
        PDFiumWrapper.FPDF_InitLibrary();
        IntPtr countDocument = PDFiumWrapper.FPDF_LoadDocument(pdfPath, null);
        int totalPages = PDFiumWrapper.FPDF_GetPageCount(countDocument);
        if (countDocument != IntPtr.Zero) PDFiumWrapper.FPDF_CloseDocument(countDocument);
        for (int i = 0; i < totalPages; i++)
        {
            // Renders at 288 dpi, four times the 72-point page size. Pages that fail are logged
            // and skipped, so Pages can end up shorter than the page count.
            Texture2D texture = RenderPageToTexture(pdfPath, i, 288);

            if (texture != null)
            {
                // Enable Mipmaps
                Texture2D newTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, true);

                // Copy original texture data to the new texture
                newTexture.SetPixels(texture.GetPixels());
                // Copies into a mipmapped texture and generates the mip chain, so the page stays
                // smooth when shown much smaller than its pixel size.
                newTexture.Apply(true); // Generate Mipmaps

                GameObject page = Instantiate(pagePrefab);
                page.transform.SetParent(pageHolder, false);

                // Set the image of the instantiated page
                page.transform.GetChild(0).GetComponent<RawImage>().texture = newTexture;

                // The size is read before the source texture is destroyed; only the mipmapped copy
                // stays alive.
                int pdfWidth = texture.width;
                int pdfHeight = texture.height;
                Destroy(texture);

                // Apply the modifier and calculate new dimensions
                float newHeight = (defaultPageWidth / pdfWidth) * pdfHeight;

                // Set the RectTransform size
                page.GetComponent<RectTransform>().sizeDelta = new Vector2(defaultPageWidth, newHeight);

                // Pages stay at defaultPageWidth here; zoom applies only when updatePageZoom next
                // runs. Example: 622 wide with a 2448x3168 texture gives a height of about 805.
                Pages.Add(page.GetComponent<RectTransform>());

            }
            else
            {
                Debug.LogError("Failed to render PDF page.");
            }
        }

        PDFiumWrapper.FPDF_DestroyLibrary();

    }

    /// <summary>
    /// Returns only the pages that rendered, so a failed page shifts the indexes of the ones after
    /// it. Width and height are handed to the scaling overload as the target box.
    /// </summary>
    public Texture2D[] RenderPDF(string pdfPath, int width, int height, bool portrait, ScaleMode scaleMode, int dpi)
    {
        List<Texture2D> renderedPages = new List<Texture2D>();

        PDFiumWrapper.FPDF_InitLibrary();

        IntPtr countDocument = PDFiumWrapper.FPDF_LoadDocument(pdfPath, null);
        int totalPages = PDFiumWrapper.FPDF_GetPageCount(countDocument);
        if (countDocument != IntPtr.Zero) PDFiumWrapper.FPDF_CloseDocument(countDocument);


        Debug.Log(totalPages);


        for (int i = 0; i < totalPages; i++)
        {
            Texture2D texture = RenderPageToTexture(pdfPath, i, dpi, width, height, scaleMode, getOrientationValue(portrait));

            if (texture != null)
            {
                renderedPages.Add(texture);
            }
            else
            {
                Debug.LogError("Failed to render PDF page.");
            }
        }

        PDFiumWrapper.FPDF_DestroyLibrary();

        return renderedPages.ToArray();
    }

    public PageOrientation getOrientationValue(bool portrait)
    {
        if (portrait)
        {
            return PageOrientation.Portrait;
        }
        else
        {
            return PageOrientation.Landscape;
        }
    }

    /// <summary>
    /// Steps zoom by 5 from the input text. Unparseable text parses as 0 and is clamped up to 5.
    /// </summary>
    public void Increase()
    {
        float.TryParse(ZoomValueInput.text, out zoomValue);
        zoomValue += 5;
        zoomValue = Mathf.Clamp(zoomValue, 5.0f, 1000f);

        ZoomValueInput.text = zoomValue.ToString();
        updatePageZoom();

    }

    public void Decrease()
    {
        float.TryParse(ZoomValueInput.text, out zoomValue);
        zoomValue -= 5;
        zoomValue = Mathf.Clamp(zoomValue, 5.0f, 1000f);

        ZoomValueInput.text = zoomValue.ToString();
        updatePageZoom();
    }

    /// <summary>
    /// Sets each page's width to defaultPageWidth * zoom / 100 with height scaled by the same
    /// ratio. At zoom 200 with the default 622, pages become 1244 wide.
    /// </summary>
    public void updatePageZoom()
    {
        float.TryParse(ZoomValueInput.text, out zoomValue);
        zoomValue = Mathf.Clamp(zoomValue, 5.0f, 1000f);
        ZoomValueInput.text = zoomValue.ToString();

        float intialPageWidth = defaultPageWidth / 100;

        for (int i = 0; i < Pages.Count; i++)
        {
            // Adjust dimensions based on the zoom value
            float newWidth = intialPageWidth * zoomValue;
            float newHeight = (newWidth / Pages[i].sizeDelta.x) * Pages[i].sizeDelta.y;

            Pages[i].sizeDelta = new Vector2(newWidth, newHeight);
        }
    }

    /// <summary>
    /// Releases the library when the app quits, in addition to the per-call release.
    /// </summary>
    void OnApplicationQuit()
    {
        PDFiumWrapper.FPDF_DestroyLibrary();
    }

    /// <summary>
    /// Same pipeline as the DPI-only overload, plus orientation and scaling. Scaling applies only
    /// when both target dimensions are above zero; otherwise the DPI size is used whatever the
    /// scaleMode.
    /// </summary>
    public static Texture2D RenderPageToTexture(string filePath, int pageIndex, int dpi = 144, int targetWidth = 0, int targetHeight = 0, ScaleMode scaleMode = ScaleMode.Fit, PageOrientation orientation = PageOrientation.Portrait)
    { 
        PDFiumWrapper.FPDF_InitLibrary();

        IntPtr document = IntPtr.Zero;
        IntPtr page = IntPtr.Zero;
        IntPtr bitmap = IntPtr.Zero;

        try
        {
            // ✅ Load PDF using your `FPDF_LoadDocument()`
            document = PDFiumWrapper.FPDF_LoadDocument(filePath, null);
            if (document == IntPtr.Zero)
            {
                Debug.LogError("Failed to load PDF document.");
                return null;
            }

            // ✅ Load the requested page
            page = PDFiumWrapper.FPDF_LoadPage(document, pageIndex);
            if (page == IntPtr.Zero)
            {
                Debug.LogError($"Failed to load page {pageIndex}.");
                return null;
            }

            // ✅ Get original PDF page dimensions
            float pdfWidth = PDFiumWrapper.FPDF_GetPageWidthF(page);
            float pdfHeight = PDFiumWrapper.FPDF_GetPageHeightF(page);

            // PDFium treats rotate value 1 as a 90-degree clockwise turn. The width and height are
            // swapped so the bitmap matches the turned page. Example: a 612x792 page requested as
            // landscape is treated as 792x612.
            int rotate = 0;
            if (orientation == PageOrientation.Landscape && pdfWidth < pdfHeight)
            {
                // Swap width and height for landscape orientation
                rotate = 1;
                float temp = pdfWidth;
                pdfWidth = pdfHeight;
                pdfHeight = temp;
            }
            else if (orientation == PageOrientation.Portrait && pdfWidth > pdfHeight)
            {
                // Swap width and height for portrait orientation
                rotate = 1;
                float temp = pdfWidth;
                pdfWidth = pdfHeight;
                pdfHeight = temp;
            }

            // ✅ Calculate image size based on DPI
            int imageWidth = Mathf.CeilToInt(pdfWidth * dpi / 72.0f);
            int imageHeight = Mathf.CeilToInt(pdfHeight * dpi / 72.0f);

            // ✅ Determine final scaling size based on ScaleMode
            int finalWidth = imageWidth;
            // Defaults to the DPI size, which NoScale and an unmet Shrink keep.
            int finalHeight = imageHeight;

            if (targetWidth > 0 && targetHeight > 0)
            {
                switch (scaleMode)
                {
                    case ScaleMode.Fit:
                        // Fit page while maintaining aspect ratio
                        float pdfAspectRatio = pdfWidth / pdfHeight;
                        // If the box is relatively wider than the page, height limits the size;
                        // otherwise width does. Example: a 1000x1000 box and a 612x792 page
                        // (aspect 0.773) give 773x1000.
                        if ((float)targetWidth / targetHeight > pdfAspectRatio)
                        {
                            finalWidth = Mathf.CeilToInt(targetHeight * pdfAspectRatio);
                            finalHeight = targetHeight;
                        }
                        else
                        {
                            finalWidth = targetWidth;
                            finalHeight = Mathf.CeilToInt(targetWidth / pdfAspectRatio);
                        }
                        break;

                    case ScaleMode.Shrink:
                        // Only shrink if PDF is larger than the target
                        if (imageWidth > targetWidth || imageHeight > targetHeight)
                        {
                            // The DPI size is used only to decide whether to shrink; once it
                            // exceeds the box on either axis, the result is the same aspect fit as
                            // Fit.
                            float shrinkAspect = pdfWidth / pdfHeight;
                            if ((float)targetWidth / targetHeight > shrinkAspect)
                            {
                                finalWidth = Mathf.CeilToInt(targetHeight * shrinkAspect);
                                finalHeight = targetHeight;
                            }
                            else
                            {
                                finalWidth = targetWidth;
                                finalHeight = Mathf.CeilToInt(targetWidth / shrinkAspect);
                            }
                        }
                        break;

                    case ScaleMode.NoScale:
                        // Keep the PDF at its natural resolution
                        finalWidth = imageWidth;
                        finalHeight = imageHeight;
                        break;
                }
            }

            // ✅ Create a PDFium bitmap with final scaled size
            bitmap = PDFiumWrapper.FPDFBitmap_Create(finalWidth, finalHeight, 1);
            if (bitmap == IntPtr.Zero)
            {
                Debug.LogError("Failed to create bitmap.");
                return null;
            }

            // ✅ Render to bitmap with adjusted size
            PDFiumWrapper.FPDF_RenderPageBitmap(bitmap, page, 0, 0, finalWidth, finalHeight, rotate, 262145);

            // ✅ Extract pixel data from bitmap
            IntPtr buffer = PDFiumWrapper.FPDFBitmap_GetBuffer(bitmap);
            // The same byte swap as the other overload, done as a tuple exchange of bytes 0 and 2
            // in each pixel.
            byte[] pixelData = new byte[finalWidth * finalHeight * 4];
            Marshal.Copy(buffer, pixelData, 0, pixelData.Length);

            // ✅ Convert BGRA to RGBA (Reverse byte order)
            for (int i = 0; i < pixelData.Length; i += 4)
            {
                (pixelData[i], pixelData[i + 2]) = (pixelData[i + 2], pixelData[i]); // Swap B ↔ R
            }

            // ✅ Create the correctly scaled texture
            Texture2D texture = new Texture2D(finalWidth, finalHeight, TextureFormat.RGBA32, false);
            texture.LoadRawTextureData(pixelData);
            texture.Apply();

            return texture;
        }
        finally
        {
            // ✅ Free memory
            if (bitmap != IntPtr.Zero) PDFiumWrapper.FPDFBitmap_Destroy(bitmap);
            // Native handles are freed in reverse order, skipping any that were never set. The
            // library is then shut down for this call.
            if (page != IntPtr.Zero) PDFiumWrapper.FPDF_ClosePage(page);
            if (document != IntPtr.Zero) PDFiumWrapper.FPDF_CloseDocument(document);
            PDFiumWrapper.FPDF_DestroyLibrary();
        }
    }
}
