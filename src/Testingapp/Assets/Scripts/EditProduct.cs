/*
 * Adjusts the stock of one product from a Unity edit panel. ChangeBatch shows the stock left in
 * the batch picked in a dropdown by subtracting the matching usage entries. AddStock turns the
 * quantity dropdown, batch and typed amount into a usage record and passes it to EditStock, which
 * PUTs it as JSON under the product's usage node. On success the record joins
 * findproducts.product.usage, the total shown by findproducts is recomputed, and the edit panel
 * closes. The product field must be set before either public method runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class EditProduct : MonoBehaviour
{
	public Product product;
	public TMP_Text Productname;
	public TMP_InputField ProductNameMobile;
	public TMP_Text CurrentStock;
	public TMP_InputField CurrentStockMobile;
	public TMP_Dropdown QuantityDropdown;
	public TMP_InputField InputField;
	public TMP_Dropdown ProductBatchesDropdown;
	public FindProducts findproducts;
	public string ProductAvailableQuantitypath;
	public string ProductDeffectivePath;
	public string ProductMissingPath;

	public void ChangeBatch()
	{
		// Index 0 means unbatched stock: only usage entries with batch "0" are subtracted from
		// availablequantity. For example, 50 with usages 5 and -3 on batch "0" shows 48.
		if(ProductBatchesDropdown.value == 0)
		{
			double quantityUsed1 = 0;

			foreach (var pair1 in product.usage)
			{
				if(pair1.Value.batch == "0")
				{
					quantityUsed1 += pair1.Value.Quantity;
				}
			}

			CurrentStock.text = (product.availablequantity - quantityUsed1).ToString();
			return;
		}
		// With no batches, any other index leaves the shown value unchanged.
		if (product.batches == null)
		{
			return;
		}
		foreach (var pair in product.batches)
		{
			// Batches are matched by display name, but usage entries point at the dictionary key,
			// so the key is compared below. Only the first batch with a matching name is used.
			if(pair.Value.batchName == ProductBatchesDropdown.options[ProductBatchesDropdown.value].text)
			{
				double quantityUsed = 0;

				foreach (var pair1 in product.usage)
				{
					if (pair1.Value.batch == pair.Key)
					{
						quantityUsed += pair1.Value.Quantity;
					}
				}
				CurrentStock.text = (pair.Value.Quantity - quantityUsed).ToString();
				break;
			}
		}
	}

	public void AddStock()
	{
		// Index 0 stores the amount negated and index 1 stores it as typed, both as "EditStock".
		// Index 2 stores it as "MissingStock" and index 3 as "DamagedStock". Stock is shown as
		// quantity minus usage, so entering 10 under index 0 raises the shown stock by 10, while
		// the other indexes lower it.
		if(QuantityDropdown.value == 0)
		{
			AddProduct.ProductUsage productUsage = new AddProduct.ProductUsage();
			// The loop assigns batch on every pass. For a non-zero index it keeps the key of the
			// last batch whose name equals the selected text.
			if (product.batches != null && product.batches.Count > 0)
			{
				foreach (var pair in product.batches)
				{
					if (ProductBatchesDropdown.value == 0)
					{
						productUsage.batch = "0";
					}
					else if (pair.Value.batchName == ProductBatchesDropdown.options[ProductBatchesDropdown.value].text)
					{
						productUsage.batch = pair.Key;
					}
				}
			}
			else
			{
				productUsage.batch = "0";
			}
			// Text that is not a number throws before any request starts. The invariant culture
			// expects a point as the decimal separator.
			productUsage.Quantity = -(float.Parse(InputField.text, CultureInfo.InvariantCulture));
			// This timestamp is both the key in the database path and the key in the local usage
			// dictionary.
			productUsage.id = ApplicationManager.instance.GetCurrentTimeStamp();
			productUsage.usageType = "EditStock";
			string jsondata = JsonConvert.SerializeObject(productUsage);
			StartCoroutine(EditStock(productUsage, jsondata));
		}
		if (QuantityDropdown.value == 1)
		{
			AddProduct.ProductUsage productUsage = new AddProduct.ProductUsage();
			if (product.batches != null && product.batches.Count > 0)
			{
				foreach (var pair in product.batches)
				{
					if (ProductBatchesDropdown.value == 0)
					{
						productUsage.batch = "0";
					}
					else if (pair.Value.batchName == ProductBatchesDropdown.options[ProductBatchesDropdown.value].text)
					{
						productUsage.batch = pair.Key;
					}
				}
			}
			else
			{
				productUsage.batch = "0";
			}
			productUsage.Quantity = (float.Parse(InputField.text, CultureInfo.InvariantCulture));
			productUsage.id = ApplicationManager.instance.GetCurrentTimeStamp();
			productUsage.usageType = "EditStock";
			string jsondata = JsonConvert.SerializeObject(productUsage);
			StartCoroutine(EditStock(productUsage, jsondata));
		}
		if (QuantityDropdown.value == 2)
		{
			AddProduct.ProductUsage productUsage = new AddProduct.ProductUsage();

			if (product.batches != null && product.batches.Count > 0)
			{
				foreach (var pair in product.batches)
				{
					if (ProductBatchesDropdown.value == 0)
					{
						productUsage.batch = "0";
					}
					else if (pair.Value.batchName == ProductBatchesDropdown.options[ProductBatchesDropdown.value].text)
					{
						productUsage.batch = pair.Key;
					}
				}
			}
			else
			{
				productUsage.batch = "0";
			}
			productUsage.Quantity = (float.Parse(InputField.text, CultureInfo.InvariantCulture));
			productUsage.id = ApplicationManager.instance.GetCurrentTimeStamp();
			productUsage.usageType = "MissingStock";
			string jsondata = JsonConvert.SerializeObject(productUsage);
			StartCoroutine(EditStock(productUsage, jsondata));

		}
		if (QuantityDropdown.value == 3)
		{
			AddProduct.ProductUsage productUsage = new AddProduct.ProductUsage();

			if (product.batches != null && product.batches.Count > 0)
			{
				foreach (var pair in product.batches)
				{
					if (ProductBatchesDropdown.value == 0)
					{
						productUsage.batch = "0";
					}
					else if (pair.Value.batchName == ProductBatchesDropdown.options[ProductBatchesDropdown.value].text)
					{
						productUsage.batch = pair.Key;
					}
				}
			}
			else
			{
				productUsage.batch = "0";
			}
			productUsage.Quantity = (float.Parse(InputField.text, CultureInfo.InvariantCulture));
			productUsage.id = ApplicationManager.instance.GetCurrentTimeStamp();
			productUsage.usageType = "DamagedStock";
			string jsondata = JsonConvert.SerializeObject(productUsage);
			StartCoroutine(EditStock(productUsage, jsondata));

		}
	}

	public IEnumerator EditStock(AddProduct.ProductUsage productUsage, string jsondata)
	{
		// Firebase URL where you want to write the data
		string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/Products/" + product.ProductNumber + "/usage/" + productUsage.id + ".json";
		// The using block disposes the request once the coroutine finishes or is stopped.
		using (UnityWebRequest www = UnityWebRequest.Put(url, jsondata))
		{
			// Send the PUT request to Firebase
			www.SetRequestHeader("Content-Type", "application/json");
			// Suspends the coroutine until the server answers. The product display is not touched
			// on failure.
			yield return www.SendWebRequest();

			if (www.result != UnityWebRequest.Result.Success)
			{
				Debug.LogError("Failed to write data to Firebase: " + www.error);
			}
			else
			{
				// Data successfully written to Firebase
				ErrorHandler.Log("Stock Edited");
				// Dictionary.Add throws if a usage with the same id is already present.
				findproducts.product.usage.Add(productUsage.id, productUsage);
				double quantityUsed = 0;

				// Sums usage across all batches, so the shown figure is the product total.
				foreach (var pair in findproducts.product.usage)
				{
					quantityUsed += pair.Value.Quantity;
				}
				Debug.Log(quantityUsed);
				if(findproducts.product.batches == null)
				{
					findproducts.QuantityUsed.text = (product.availablequantity - quantityUsed) + AddProduct.instance.quantityTypeList[product.quantitytype].shortForm;

				}
				else
				{
					// With batches, the total is the base quantity plus every batch quantity. For
					// example, a base of 20, batches of 30 and 10 and usage of 15 shows 45
					// followed by the unit's short form.
					double totalQuantity = findproducts.product.availablequantity;
					foreach(var pair in findproducts.product.batches)
					{
						totalQuantity += pair.Value.Quantity;
					}

					findproducts.QuantityUsed.text = (totalQuantity - quantityUsed) + AddProduct.instance.quantityTypeList[product.quantitytype].shortForm;
				}
				findproducts.EditPanel.SetActive(false);
			}
		}
	}
}
