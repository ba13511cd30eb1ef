/*
 * Displays one batch's details. Deleting removes the entry keyed by batchId from
 * AddProduct.instance.batches, then destroys this row's game object.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BatchDetailsUI : MonoBehaviour
{
	public TMP_Text BatchName;
	public TMP_Text ExpiryDate;
	public TMP_Text Qty;
	public TMP_Text PriceShow;
	public string batchId;

	public void deleteBatch()
	{
		for (int i = 0; i < AddProduct.instance.batches.Count; i++)
		{
			if(AddProduct.instance.batches.ContainsKey(batchId))
			{
				AddProduct.instance.batches.Remove(batchId);
			}
		}
		Destroy(this.gameObject);
	}
}
