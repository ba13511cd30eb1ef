/*
 * Drives a product edit screen. Start builds the GST and unit dropdowns and preselects the GST
 * slab that matches the product's stored gst and cess. SaveButton copies the form into the shared
 * product, grossing prices up by tax where asked, checks the conversion rows, then starts
 * EditProduct, which PATCHes the product's node in the Firebase Realtime Database. A separate
 * path, GetBatchDetails then EditBatch, spawns one row per batch and sends all rows back as the
 * batches field through EditProductBatch. On success both coroutines replace the matching entry in
 * AddProduct.instance.products, reload the inventory, reopen the details page and hide this
 * screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class EdirProductDetails : MonoBehaviour
{
	public TMP_InputField ProductName;
	public TMP_InputField BrandName;
	public TMP_InputField Description;
	public TMP_InputField PurchasePrice;
	public TMP_InputField RetailSellPrice;
	public TMP_InputField WholeSalePrice;
	public TMP_Dropdown GSTDetailsDropDown;
	public TMP_Dropdown ProductTypeDropdown;
	public TMP_InputField Location;
	public TMP_Dropdown quantitytype;
	/// <summary>
	/// Unit catalogue; dropdown indices into this array are what get stored as product.quantitytype
	/// and as each conversion's LastUnit.
	/// </summary>
	public QuantityType[] quantityTypeList;

	public TMP_InputField availablequantity;
	public TMP_InputField Barcode;
	public TMP_InputField ExpiryDate;
	public TMP_InputField OpeningQuantity;
	public TMP_InputField StorageLocation;
	public TMP_Text ExpiryDateShow;
	public TMP_InputField HSNInput;
	/// <summary>
	/// Tax slabs; GSTDetailsDropDown.value indexes this array directly, which works because Start
	/// rebuilds that dropdown from it in the same order.
	/// </summary>
	public GSTDetails[] gstDetails;
	/// <summary>
	/// Assigned in Start; ConversionData.DeleteEditQuantity reaches ConversionGameobjects through
	/// it.
	/// </summary>
	public static EdirProductDetails instance;
	/// <summary>
	/// SaveButton writes form values into this object before the request is sent, so its fields
	/// change even when the PATCH fails.
	/// </summary>
	public Product product;
	public GameObject ConversionGameobject;
	public Transform ConversionParent;
	/// <summary>
	/// Unit indices already seen during the current save, used to reject duplicates; cleared on
	/// every failed check and after a successful PATCH.
	/// </summary>
	public List<string> ConversionQuantities = new List<string>();
	/// <summary>
	/// Live conversion rows; AddConversion appends, while DeleteEditQuantity and Cancel remove.
	/// </summary>
	public List<GameObject> ConversionGameobjects = new List<GameObject>();
	public GameObject BatchPrefab;
	public Transform BatchParent;
	/// <summary>
	/// Batch rows made by GetBatchDetails; EditBatch reads them and CancelBatches destroys them.
	/// </summary>
	public List<GameObject> BatchesGameObjects = new List<GameObject>();

	/// <summary>
	/// Rates are percentages; getTaxedPrice adds CGST, SGST and CESS but not GST or IGST.
	/// </summary>
	[System.Serializable]
	public struct GSTDetails
	{
		public string DropDownString;
		public float GST;
		public float SGST;
		public float CGST;
		public float IGST;
		public float CESS;
	}

	[System.Serializable]
	public struct QuantityType
	{
		public string QuantityName;
		public string shortForm;
	}
	[System.Serializable]
	public struct pricingOption
	{
		public string optionName;
		public string optionPrice;
	}

	public List<pricingOption> pricingOptions = new List<pricingOption>();

	void Start()
	{
		// The first instance wins; a later duplicate destroys only its own component, not its game
		// object.
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			Destroy(this);
		}
		// Cleared first so that GST option i lines up with gstDetails[i].
		GSTDetailsDropDown.options.Clear();
		for (int i = 0; i < gstDetails.Length; i++)
		{
			TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
			optionData.text = gstDetails[i].DropDownString;
			GSTDetailsDropDown.options.Add(optionData);
		}

		// Labels take the form Name(short); these options are appended after any already on the
		// dropdown.
		for (int i = 0; i < quantityTypeList.Length; i++)
		{
			TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
			optionData.text = quantityTypeList[i].QuantityName + "(" + quantityTypeList[i].shortForm + ")";
			quantitytype.options.Add(optionData);
		}
		// Picks the first slab whose GST and CESS exactly equal the product's values; if none
		// match, the dropdown keeps its current selection.
		for (int i = 0; i < gstDetails.Length; i++)
		{
			if (gstDetails[i].GST == product.gst && gstDetails[i].CESS == product.cess)
			{
				Debug.Log("Working" + i);
				GSTDetailsDropDown.value = i;
				GSTDetailsDropDown.RefreshShownValue();
				break;
			}
		}
	}
	[System.Serializable]
	public class DamagedProducts
	{
		public string Damaged;
		public string Missing;
	}
	/// <summary>
	/// Example: a base of 100 with CGST 9, SGST 9 and CESS 0 gives 100 + 100 × 18 / 100 = 118.
	/// </summary>
	public double getTaxedPrice(double basePrice, GSTDetails gstData)
	{
		// Calculate the total tax percentage
		double taxPercentage = gstData.CGST + gstData.SGST + gstData.CESS;

		// Calculate the tax amount
		double taxAmount = basePrice * (taxPercentage / 100);

		// Add tax amount to the base price
		return basePrice + taxAmount;
	}



	public void SaveButton()
	{
		product.Name = ProductName.text;
		product.BrandName = BrandName.text;
		product.Description = Description.text;
		// Each price field's second child holds a dropdown: value 0 stores the price as entered,
		// while any other value treats it as pre-tax and stores getTaxedPrice with the selected
		// slab. double.Parse throws FormatException on empty or non-numeric text.
		if (PurchasePrice.transform.GetChild(1).GetComponent<TMP_Dropdown>().value == 0)
		{
			product.PurchasePrice = double.Parse(PurchasePrice.text);
		}
		else
		{
			product.PurchasePrice = getTaxedPrice(double.Parse(PurchasePrice.text), gstDetails[GSTDetailsDropDown.value]);
		}

		if (RetailSellPrice.transform.GetChild(1).GetComponent<TMP_Dropdown>().value == 0)
		{
			product.RetailSellPrice = double.Parse(RetailSellPrice.text);
		}
		else
		{
			product.RetailSellPrice = getTaxedPrice(double.Parse(RetailSellPrice.text), gstDetails[GSTDetailsDropDown.value]);
		}
		// Wholesale price is optional; when its field is empty, product.WholeSalePrice keeps its
		// previous value.
		if (WholeSalePrice.text != "")
		{
			if (WholeSalePrice.transform.GetChild(1).GetComponent<TMP_Dropdown>().value == 0)
			{
				product.WholeSalePrice = double.Parse(WholeSalePrice.text);
			}
			else
			{
				product.WholeSalePrice = getTaxedPrice(double.Parse(WholeSalePrice.text), gstDetails[GSTDetailsDropDown.value]);
			}
		}
		product.Barcode = Barcode.text;
		product.ExpiryDate = ExpiryDate.text;
		product.HSNCode = HSNInput.text;
		// Stores the dropdown index, not the unit name.
		product.quantitytype = quantitytype.value;
		product.gst = gstDetails[GSTDetailsDropDown.value].GST;
		product.cgst = gstDetails[GSTDetailsDropDown.value].CGST;
		product.sgst = gstDetails[GSTDetailsDropDown.value].SGST;
		product.igst = gstDetails[GSTDetailsDropDown.value].IGST;
		product.cess = gstDetails[GSTDetailsDropDown.value].CESS;
		// Conversions are rebuilt from the current rows on every save.
		product.Conversion.Clear();
		if (ConversionGameobjects.Count > 0)
		{
			foreach (GameObject Conversion in ConversionGameobjects)
			{
				ConversionClass conversionClass = new ConversionClass();
				conversionClass.ConversionUnit = Conversion.GetComponent<ConversionData>().ConversionValue.text;
				conversionClass.LastUnit = Conversion.GetComponent<ConversionData>().SecondQuantityUnit.value.ToString();
				// Rejects a row whose target unit is the product's own unit; both sides are index
				// strings, such as "2" against "2".
				if (conversionClass.LastUnit == product.quantitytype.ToString())
				{
					ErrorHandler.LogError("Conversion Quantities cannot be same");
					ConversionQuantities.Clear();
					return;
				}
				if (conversionClass.ConversionUnit == string.Empty)
				{
					ErrorHandler.LogError("Conversion value cannot be empty");
					ConversionQuantities.Clear();
					return;
				}
				// Rejects a target unit already used by an earlier row in this save.
				if (ConversionQuantities.Contains(conversionClass.LastUnit))
				{
					ErrorHandler.LogError("Quanity already exists");
					ConversionQuantities.Clear();
					return;
				}
				else
				{
					ConversionQuantities.Add(conversionClass.LastUnit);
					// Key is the current timestamp followed by the unit index; duplicate units are
					// rejected above, so rows sharing a timestamp still get distinct keys.
					product.Conversion.Add(ApplicationManager.instance.GetCurrentTimeStamp() + conversionClass.LastUnit, conversionClass);
				}
			}
		}
		// Reached only when every conversion row passed the checks.
		StartCoroutine(EditProduct());
	}

	/// <summary>
	/// Fills the new row's target dropdown with short forms in quantityTypeList order, so its value
	/// is a quantityTypeList index. The row is labelled with the short form of the unit selected at
	/// creation time. The forced rebuild sizes the parent immediately instead of on a later frame.
	/// </summary>
	public void AddConversion()
	{
		GameObject throttleInstance = Instantiate(ConversionGameobject);
		throttleInstance.transform.SetParent(ConversionParent, false);
		for (int i = 0; i < quantityTypeList.Length; i++)
		{
			TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
			optionData.text = quantityTypeList[i].shortForm;
			throttleInstance.GetComponent<ConversionData>().SecondQuantityUnit.options.Add(optionData);
		}
		throttleInstance.GetComponent<ConversionData>().FirstQuantityUnitText.text = quantityTypeList[quantitytype.value].shortForm;
		ConversionGameobjects.Add(throttleInstance);
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)ConversionParent);
	}

	/// <summary>
	/// Destroys the conversion rows and empties the list; product.Conversion is left untouched.
	/// </summary>
	public void Cancel()
	{
		foreach (GameObject throttle in ConversionGameobjects)
		{
			Destroy(throttle);
		}
		ConversionGameobjects.Clear();
	}

	/// <summary>
	/// PATCH overwrites only the listed top-level fields under the product's node, so fields such
	/// as batches stay as they are on the server.
	/// </summary>
	public IEnumerator EditProduct()
	{
		// Firebase database URL
		string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber + ".json";

		// Convert the Product object to JSON
		string jsonData = JsonConvert.SerializeObject(new
		{
			Name = product.Name,
			BrandName = product.BrandName,
			Description = product.Description,
			PurchasePrice = product.PurchasePrice,
			RetailSellPrice = product.RetailSellPrice,
			WholeSalePrice = product.WholeSalePrice,
			gst = product.gst,
			cgst = product.cgst,
			sgst = product.sgst,
			igst = product.igst,
			cess = product.cess,
			Barcode = product.Barcode,
			ExpiryDate = product.ExpiryDate,
			HSNCode = product.HSNCode,
			quantitytype = product.quantitytype,
			Conversion = product.Conversion,
		});

		// Create the UnityWebRequest
		UnityWebRequest www = new UnityWebRequest(url, "PATCH");

		byte[] jsonToSend = System.Text.Encoding.UTF8.GetBytes(jsonData);
		www.uploadHandler = new UploadHandlerRaw(jsonToSend);
		www.downloadHandler = new DownloadHandlerBuffer();
		www.SetRequestHeader("Content-Type", "application/json");

		// Send the request and wait for completion
		yield return www.SendWebRequest();

		// On failure only an error is logged; the screen and its rows stay as they are.
		if (www.result != UnityWebRequest.Result.Success)
		{
			ErrorHandler.LogError("Failed to update product: " + www.error);
		}
		else
		{
			ErrorHandler.Log("Product updated successfully");
			ConversionQuantities.Clear();
			// Replaces the first list entry with the same ProductNumber so that other screens see
			// the edited object.
			for (int i = 0; i < AddProduct.instance.products.Count; i++)
			{
				if (product.ProductNumber == AddProduct.instance.products[i].ProductNumber)
				{
					AddProduct.instance.products[i] = product;
					break;
				}
			}
			// Refreshes the inventory list and details page before tearing down the conversion
			// rows and hiding this screen.
			InventoryManager.instance.LoadProducts();
			ProductDetailsPage.instance.product1 = product;
			ProductDetailsPage.instance.OpenProductPage(product);
			Cancel();
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Appends one row per batch without clearing earlier rows; a null batches dictionary creates
	/// no rows.
	/// </summary>
	public void GetBatchDetails()
	{
		if (product.batches != null)
		{
			foreach (KeyValuePair<string, AddProduct.BatchDetails> pair in product.batches)
			{
				GameObject throttleInstance = Instantiate(BatchPrefab, Vector3.zero, Quaternion.identity);
				throttleInstance.transform.SetParent(BatchParent, false);
				throttleInstance.GetComponent<BatchEditPrefab>().batchId = pair.Value.batchId;
				throttleInstance.GetComponent<BatchEditPrefab>().BatchName.text = pair.Value.batchName;
				throttleInstance.GetComponent<BatchEditPrefab>().ExpiryDate.text = pair.Value.expiryDate;
				throttleInstance.GetComponent<BatchEditPrefab>().PriceShow.text = pair.Value.price.ToString();
				throttleInstance.GetComponent<BatchEditPrefab>().Qty.text = pair.Value.Quantity.ToString();
				throttleInstance.GetComponent<BatchEditPrefab>().PurchasePriceShow.text = pair.Value.purchasePrice.ToString();
				throttleInstance.GetComponent<BatchEditPrefab>().Barcode.text = pair.Value.barcode;
				BatchesGameObjects.Add(throttleInstance);
			}
		}
	}

	/// <summary>
	/// Rebuilds the whole batches dictionary from the rows, keyed by batchId. Unparsable price,
	/// quantity or purchase price text throws before any request is made, and Dictionary.Add throws
	/// if two rows share a batchId.
	/// </summary>
	public void EditBatch()
	{
		Dictionary<string, AddProduct.BatchDetails> batchesdata = new Dictionary<string, AddProduct.BatchDetails>();
		foreach(GameObject BatchObject in BatchesGameObjects)
		{
			AddProduct.BatchDetails batchDetails = new AddProduct.BatchDetails();
			batchDetails.batchName = BatchObject.GetComponent<BatchEditPrefab>().BatchName.text;
			batchDetails.batchId = BatchObject.GetComponent<BatchEditPrefab>().batchId;
			batchDetails.price = double.Parse(BatchObject.GetComponent<BatchEditPrefab>().PriceShow.text);
			batchDetails.barcode = BatchObject.GetComponent<BatchEditPrefab>().Barcode.text;
			batchDetails.expiryDate = BatchObject.GetComponent<BatchEditPrefab>().ExpiryDate.text;
			batchDetails.Quantity = float.Parse(BatchObject.GetComponent<BatchEditPrefab>().Qty.text);
			batchDetails.purchasePrice = float.Parse(BatchObject.GetComponent<BatchEditPrefab>().PurchasePriceShow.text);
			batchesdata.Add(batchDetails.batchId,batchDetails);
		}
		StartCoroutine(EditProductBatch(batchesdata));
	}

	/// <summary>
	/// The entire dictionary is sent as the batches field; under PATCH this replaces the whole
	/// batches child, so any batch without a row is removed on the server.
	/// </summary>
	public IEnumerator EditProductBatch(Dictionary<string, AddProduct.BatchDetails> batchdetailsdictionary)
	{
		// Firebase database URL
		string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber + ".json";

		// Convert the batches to JSON
		string jsonData = JsonConvert.SerializeObject(new
		{
			batches = batchdetailsdictionary
		});

		// Create the UnityWebRequest
		UnityWebRequest www = new UnityWebRequest(url, "PATCH");

		byte[] jsonToSend = System.Text.Encoding.UTF8.GetBytes(jsonData);
		www.uploadHandler = new UploadHandlerRaw(jsonToSend);
		www.downloadHandler = new DownloadHandlerBuffer();
		www.SetRequestHeader("Content-Type", "application/json");

		// Send the request and wait for completion
		yield return www.SendWebRequest();

		if (www.result != UnityWebRequest.Result.Success)
		{
			ErrorHandler.LogError("Failed to update product: " + www.error);
		}
		else
		{
			ErrorHandler.Log("Product updated successfully");
			// The local batches are replaced only after the server accepts the write.
			product.batches = batchdetailsdictionary;
			for (int i = 0; i < AddProduct.instance.products.Count; i++)
			{
				if (product.ProductNumber == AddProduct.instance.products[i].ProductNumber)
				{
					AddProduct.instance.products[i] = product;
					break;
				}
			}
			InventoryManager.instance.LoadProducts();
			ProductDetailsPage.instance.product1 = product;
			ProductDetailsPage.instance.OpenProductPage(product);
			CancelBatches();
			gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// Destroys every batch row and empties the list so that GetBatchDetails can repopulate it.
	/// </summary>
	public void CancelBatches()
	{
		foreach(GameObject batches in BatchesGameObjects)
		{
			Destroy(batches);		
		}
		BatchesGameObjects.Clear();
	}

}
