/*
 * Draws one background image behind the content of every PDF page that iTextSharp writes. The
 * image is decoded and sized once when the helper is built, then stamped under each page as that
 * page ends.
 */
using UnityEngine;

using iTextSharp.text;
using iTextSharp.text.pdf;


using NativeGalleryNamespace;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;



public partial class PrintingManager : MonoBehaviour
{
    public partial class PdfBackgroundImageHelper : PdfPageEventHelper
    {
        public PdfBackgroundImageHelper(byte[] imageBytes, Rectangle pageSize)
        {
            backgroundImage = iTextSharp.text.Image.GetInstance(imageBytes);
            // Stretches the image without keeping its aspect ratio and leaves a 10-unit margin on
            // each side: on a 595×842 page it becomes 575×822 at (10,10).
            backgroundImage.ScaleAbsolute(pageSize.Width - 20, pageSize.Height - 20);
            backgroundImage.SetAbsolutePosition(10, 10);
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            PdfContentByte cb = writer.DirectContentUnder; // Use DirectContentUnder to render behind content
            // Save and restore keep any graphics-state change made for the image from carrying
            // over to later drawing.
            cb.SaveState();
            cb.AddImage(backgroundImage);
            cb.RestoreState();
        }
    }
}
