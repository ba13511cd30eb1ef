using UnityEngine;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ZXing.Rendering;
using ZXing.Common;
using UnityEngine.UI;

public class BarcodeGenerator
{
	public int width = 512;
	public int height = 128;

	public struct BarcodeInfo
	{
		public string barcode;
		public Texture2D barcodeImage;
	}

	public static string GetUniqueBarcode()
	{
		string barcode = ""; 
		bool isUnique = true;

		do
		{
			isUnique = true;
			barcode = GenerateUniqueBarcode();
			for (int i = 0; i < AddProduct.instance.products.Count; i++)
			{
				if (AddProduct.instance.products[i].Barcode == barcode)
				{
					isUnique = false;
					break; 
				}
			}
		} while (!isUnique);

		return barcode;
	}

	private static string GenerateUniqueBarcode()
	{
		System.Random random = new System.Random();

		// Generate the first 12 random digits
		string barcode = GenerateRandomDigits(12);

		// Calculate the check digit using the EAN-13 algorithm
		int checkDigit = CalculateCheckDigit(barcode);

		return barcode + checkDigit.ToString();
	}

	private static string GenerateRandomDigits(int length)
	{
		System.Random random = new System.Random();
		string digits = "";

		for (int i = 0; i < length; i++)
		{
			digits += random.Next(0, 10).ToString();
		}

		return digits;
	}

	private static int CalculateCheckDigit(string barcode)
	{
		int sumOdd = 0, sumEven = 0;

		for (int i = 0; i < barcode.Length; i++)
		{
			int digit = int.Parse(barcode[i].ToString());

			//EAN-13 rule (odd index 1-based, even index 2-based)
			if (i % 2 == 0)
				sumOdd += digit; // Sum of odd-numbered digits
			else
				sumEven += digit; // Sum of even-numbered digits
		}

		// Multiply even sum by 3
		sumEven *= 3;

		// Calculate total sum
		int totalSum = sumOdd + sumEven;

		// Calculate check digit
		int checkDigit = (10 - (totalSum % 10)) % 10;

		return checkDigit;
	}


	// Method to generate a QR code texture from the given text
	public static Texture2D GenerateQRCode(string QRInfo)
	{
		BarcodeWriterPixelData writer = new BarcodeWriterPixelData
		{
			Format = BarcodeFormat.QR_CODE,
			Options = new EncodingOptions
			{
				Width = 512,  // Change size as needed
				Height = 512, // Change size as needed
				Margin = 1
			}
		};

		// Generate the QR code based on the entered text
		PixelData pixelData = writer.Write(QRInfo);

		// Create a Texture2D from the generated QR code pixel data
		Texture2D qrTexture = new Texture2D(pixelData.Width, pixelData.Height, TextureFormat.RGBA32, false);
		qrTexture.LoadRawTextureData(pixelData.Pixels);
		qrTexture.Apply();

		return qrTexture;
	}


	// Method to generate a barcode image
	public static Texture2D GenerateBarcodeImage(string barcodeText, int width, int height)
	{
		var writer = new BarcodeWriter
		{
			Format = BarcodeFormat.CODE_128,
			Options = new EncodingOptions
			{
				Height = height,
				Width = width,
				Margin = 0
			}
		};

		try
		{
			// Generate pixel data
			Color32[] pixelData = writer.Write(barcodeText);

			// Create a Texture2D
			Texture2D barcodeTexture = new Texture2D(width, height);
			barcodeTexture.SetPixels32(pixelData);
			barcodeTexture.Apply();

			// Return the barcode texture
			return barcodeTexture;
		}
		catch (System.Exception ex)
		{
			Debug.LogError("Failed to generate barcode: " + ex.Message);
			return null;
		}
	}
}
