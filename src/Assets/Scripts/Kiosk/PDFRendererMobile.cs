/*
 * Renders every page of a PDF on disk into Unity textures through the Android PdfRenderer API
 * reached over JNI, then lays the pages out as scaled UI objects under a holder. RenderAllPages
 * opens the file, calls RenderPDFPage for each page, and stores the results in pdfTextures.
 * SpawnPages then turns those textures into page objects, and updatePageZoom resizes them. Zoom is
 * held as a percentage of defaultPageWidth and kept in sync with the ZoomValueInput text. It can
 * change through a two-finger pinch in Update or through Increase and Decrease. ShowNextPage and
 * ShowPreviousPage cycle a single RawImage through the same textures.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PDFRendererMobile : MonoBehaviour
{
    /// <summary>
    /// Single-page view that ShowNextPage and ShowPreviousPage point at pdfTextures[currentPage].
    /// </summary>
    public RawImage pdfDisplay;
    private Texture2D[] pdfTextures;
    private int currentPage = 0;
    private int totalPages = 0;

    public GameObject pagePrefab;
    public RectTransform pageHolder;
    /// <summary>
    /// Page rectangles built by SpawnPages, in page order, resized together by updatePageZoom.
    /// </summary>
    public List<RectTransform> Pages = new List<RectTransform>();
    /// <summary>
    /// Width in UI units a page gets at zoom 100; heights follow each texture's aspect ratio.
    /// </summary>
    public float defaultPageWidth;
    public TMP_InputField ZoomValueInput;
    /// <summary>
    /// Multiplier from change in pinch distance (pixels) to change in zoom percent.
    /// </summary>
    public float zoomFactor = 1;
    public float zoomValue = 0f;
    /// <summary>
    /// Zero means no pinch is in progress, so the next two-touch frame only records a starting
    /// distance.
    /// </summary>
    public float lastTouchDistance;

    /// <summary>
    /// Pinch zoom runs only while exactly two touches are down. Each frame adds the change in
    /// finger distance, scaled by zoomFactor, to zoomValue. Example: distance 300 to 320 with
    /// zoomFactor 1 takes zoom 100 to 120. Any other touch count resets the baseline, so a new
    /// pinch never jumps by the gap since the last one.
    /// </summary>
    void Update()
    {
        if (Input.touchCount == 2)
        {
            Touch touch0 = Input.GetTouch(0);
            Touch touch1 = Input.GetTouch(1);

            if (lastTouchDistance == 0)
            {
                lastTouchDistance = Vector2.Distance(touch1.position, touch0.position);
                return;
            }

            float currentTouchDistance = Vector2.Distance(touch1.position, touch0.position);
            float delta = currentTouchDistance - lastTouchDistance;

            // The value is written to the input text first because updatePageZoom reads zoom back
            // from that text and clamps it to 5..1000.
            zoomValue += delta * zoomFactor; // Adjust zoom sensitivity
            ZoomValueInput.text = zoomValue.ToString();

            lastTouchDistance = currentTouchDistance;
            updatePageZoom();

            // Scroll inertia is switched off during a pinch so the list does not keep drifting,
            // and it is switched back on once the fingers lift.
            GetComponent<ScrollRect>().inertia = false;
        }
        else
        {
            lastTouchDistance = 0;
            GetComponent<ScrollRect>().inertia = true;
        }
    }

    /// <summary>
    /// Requires the file to exist, otherwise it only logs. Any exception during the JNI work is
    /// caught and logged, which can leave pdfTextures partly filled. On success, textures from an
    /// earlier document are destroyed and replaced before page objects are rebuilt.
    /// </summary>
    public void RenderAllPages(string pdfPath)
    {
        if (!System.IO.File.Exists(pdfPath))
        {
            Debug.LogError("PDF file not found: " + pdfPath);
            return;
        }

        try
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            // Convert File Path to java.io.File Object
            using (AndroidJavaObject javaFile = new AndroidJavaObject("java.io.File", pdfPath))
            using (AndroidJavaClass parcelFileDescriptorClass = new AndroidJavaClass("android.os.ParcelFileDescriptor"))
            // Open File Descriptor
            using (AndroidJavaObject fileDescriptor = parcelFileDescriptorClass.CallStatic<AndroidJavaObject>("open", javaFile, 0x10000000)) // MODE_READ_ONLY
            // Create PdfRenderer
            using (AndroidJavaObject pdfRenderer = new AndroidJavaObject("android.graphics.pdf.PdfRenderer", fileDescriptor))
            {
                // The page count sizes the texture array and bounds the render loop; Next and
                // Previous also wrap with it.
                totalPages = pdfRenderer.Call<int>("getPageCount");
                Debug.Log($"Total Pages: {totalPages}");

                // Initialize texture array
                if (pdfTextures != null)
                {
                    foreach (Texture2D oldTexture in pdfTextures)
                    {
                        // Destroying the old textures frees their GPU memory; dropping the array
                        // reference alone would not.
                        if (oldTexture != null) Destroy(oldTexture);
                    }
                }
                pdfTextures = new Texture2D[totalPages];

                for (int pageIndex = 0; pageIndex < totalPages; pageIndex++)
                {
                    pdfTextures[pageIndex] = RenderPDFPage(pdfRenderer, pageIndex);
                }

                currentPage = 0; // Start from the first page

                Debug.Log("All PDF pages rendered successfully!");
                SpawnPages();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Error rendering PDF: " + ex.Message);
        }
    }

    /// <summary>
    /// Needs pdfTextures to be filled, as RenderAllPages does before calling it.
    /// </summary>
    public void SpawnPages()
    {
        // Destroy existing Pages if any
        for (int i = 0; i < pageHolder.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount does not shrink while
            // this loop runs.
            Destroy(pageHolder.GetChild(i).gameObject);
        }
        Pages.Clear();

        for (int i = 0; i < pdfTextures.Length; i++)
        {
            GameObject page = Instantiate(pagePrefab);
            page.transform.SetParent(pageHolder, false);

            // Set the image of the instantiated page
            page.transform.GetChild(0).GetComponent<RawImage>().texture = pdfTextures[i];

            // New page height keeps the texture's aspect. Example: defaultPageWidth 600 and a
            // 1800x2400 texture give 600x800 before zoom is applied.
            int pdfWidth = pdfTextures[i].width;
            int pdfHeight = pdfTextures[i].height;

            // Apply the modifier and calculate new dimensions
            float newHeight = (defaultPageWidth / pdfWidth) * pdfHeight;

            // Set the RectTransform size
            page.GetComponent<RectTransform>().sizeDelta = new Vector2(defaultPageWidth, newHeight);

            Pages.Add(page.GetComponent<RectTransform>());
        }

        updatePageZoom();
    }



    /// <summary>
    /// Renders at three times the size the page reports, so a 600x800 page becomes a 1800x2400
    /// texture. The page is closed before returning, so the next openPage call on the same renderer
    /// can proceed.
    /// </summary>
    private Texture2D RenderPDFPage(AndroidJavaObject pdfRenderer, int pageIndex)
    {
        using (AndroidJavaObject page = pdfRenderer.Call<AndroidJavaObject>("openPage", pageIndex))
        {
            int width = page.Call<int>("getWidth") * 3;
            int height = page.Call<int>("getHeight") * 3;

            Debug.Log($"Rendering Page {pageIndex + 1}: {width}x{height}");

            using (AndroidJavaClass bitmapClass = new AndroidJavaClass("android.graphics.Bitmap"))
            using (AndroidJavaClass bitmapConfigClass = new AndroidJavaClass("android.graphics.Bitmap$Config"))
            using (AndroidJavaObject argb8888 = bitmapConfigClass.GetStatic<AndroidJavaObject>("ARGB_8888"))
            using (AndroidJavaObject bitmap = bitmapClass.CallStatic<AndroidJavaObject>("createBitmap", width, height, argb8888))
            {
                page.Call("render", bitmap, null, null, 1); // PdfRenderer.PdfRendererPage.RENDER_MODE_FOR_DISPLAY = 1

                Debug.Log($"Rendered Page {pageIndex + 1} to Bitmap!");

                // Convert Bitmap -> Texture2D
                Texture2D pdfTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                // Point filtering and clamping apply only to this intermediate texture, which is
                // destroyed after the flip; the returned copy comes from FlipTextureVertically
                // with its own settings.
                pdfTexture.filterMode = FilterMode.Point;
                pdfTexture.wrapMode = 
                    TextureWrapMode.Clamp;

                // Convert Android Bitmap to Unity Texture2D
                using (AndroidJavaClass byteBufferClass = new AndroidJavaClass("java.nio.ByteBuffer"))
                using (AndroidJavaObject byteBuffer = byteBufferClass.CallStatic<AndroidJavaObject>("allocateDirect", width * height * 4))
                {
                    // The buffer is sized at four bytes per pixel to hold the ARGB_8888 bitmap,
                    // matching RGBA32 in the texture.
                    bitmap.Call("copyPixelsToBuffer", byteBuffer);

                    using (AndroidJavaObject byteArray = byteBuffer.Call<AndroidJavaObject>("array"))
                    {
                        byte[] pixelData = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(byteArray.GetRawObject());

                        pdfTexture.LoadRawTextureData(pixelData);
                        pdfTexture.Apply();
                    }
                }

                Texture2D flippedTexture = FlipTextureVertically(pdfTexture);
                Destroy(pdfTexture);
                page.Call("close");
                return FillTransparentWithWhite(flippedTexture);
            }
        }
    }

    // Swipe to Next Page (Right to Left)
    public void ShowNextPage()
    {
        // Guards against being called before any document has been rendered.
        if (pdfTextures == null || totalPages == 0) return;

        // Wraps past the end. With 5 pages, page index 4 goes back to 0.
        currentPage = (currentPage + 1) % totalPages; // Loop back to first page
        pdfDisplay.texture = pdfTextures[currentPage];

        Debug.Log($"Showing Page {currentPage + 1}");
    }

    // Swipe to Previous Page (Left to Right)
    public void ShowPreviousPage()
    {
        if (pdfTextures == null || totalPages == 0) return;

        // Adding totalPages keeps the operand non-negative before the modulo. With 5 pages, index
        // 0 gives (0 - 1 + 5) % 5 = 4.
        currentPage = (currentPage - 1 + totalPages) % totalPages; // Loop back to last page
        pdfDisplay.texture = pdfTextures[currentPage];

        Debug.Log($"Showing Page {currentPage + 1}");
    }

    /// <summary>
    /// Builds a new texture with rows in reverse order, copying one row per call: destination row y
    /// takes source row height - y - 1. This turns top-down bitmap rows into Unity's bottom-up
    /// texture layout. The caller owns both textures.
    /// </summary>
    private Texture2D FlipTextureVertically(Texture2D texture)
    {
        int width = texture.width;
        int height = texture.height;
        Texture2D flippedTexture = new Texture2D(width, height, texture.format, false);

        for (int y = 0; y < height; y++)
        {
            flippedTexture.SetPixels(0, y, width, 1, texture.GetPixels(0, height - y - 1, width, 1));
        }

        flippedTexture.Apply();
        return flippedTexture;
    }

    /// <summary>
    /// Changes the given texture in place and returns it. Only fully transparent pixels (alpha
    /// exactly 0) become opaque white; partly transparent pixels keep their colour.
    /// </summary>
    Texture2D FillTransparentWithWhite(Texture2D texture)
    {
        Color[] pixels = texture.GetPixels();
        for (int i = 0; i < pixels.Length; i++)
        {
            if (pixels[i].a == 0) // If pixel is transparent, set it to white
                pixels[i] = Color.white;
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Steps zoom by 20 from whatever the input field holds. Unparseable text parses as 0, so the
    /// result is clamped to at least 5.
    /// </summary>
    public void Increase()
    {
        float.TryParse(ZoomValueInput.text, out zoomValue);
        zoomValue += 20;
        zoomValue = Mathf.Clamp(zoomValue, 5.0f, 1000f);

        ZoomValueInput.text = zoomValue.ToString();
        updatePageZoom();

    }

    public void Decrease()
    {
        float.TryParse(ZoomValueInput.text, out zoomValue);
        zoomValue -= 20;
        zoomValue = Mathf.Clamp(zoomValue, 5.0f, 1000f);

        ZoomValueInput.text = zoomValue.ToString();
        updatePageZoom();
    }

    /// <summary>
    /// Sets each page's width to defaultPageWidth * zoomValue / 100 and scales its height by the
    /// same ratio. Example: defaultPageWidth 600, zoom 150, page 600x800 becomes 900x1200. Because
    /// height is derived from the current size, repeated calls keep each page's aspect ratio.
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
}
