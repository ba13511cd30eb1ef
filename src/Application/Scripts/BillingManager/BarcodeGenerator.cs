/*
 * Turns a string into a Code 128 barcode with ZXing's BarcodeWriter. Encode returns it as a raw
 * Color32 pixel array with the writer's default margin, and GenerateBarcodeImage returns it as a
 * Unity Texture2D with no margin.
 */
using UnityEngine;
using ZXing;

public class BarcodeGenerator : MonoBehaviour
{
    public enum BarCodeType
    {
        Code128,
        QR
    }

    public static Color32[] Encode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.CODE_128,
            Options = new ZXing.Common.EncodingOptions
            {
                Height = height,
                Width = width
            }
        };
        return writer.Write(textForEncoding);
    }
    public static Texture2D GenerateBarcodeImage(string data, int width, int height)
    {
        Texture2D barcodeTexture = new Texture2D(width, height);

        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.CODE_128,
            Options = new ZXing.Common.EncodingOptions
            {
                Height = height,
                Width = width,
                Margin = 0
            }
        };

        var pixelData = writer.Write(data);

        // SetPixels32 expects width times height colors, and Apply uploads the new pixels so the
        // texture can be drawn.
        barcodeTexture.SetPixels32(pixelData);
        barcodeTexture.Apply();

        return barcodeTexture;
    }




}
