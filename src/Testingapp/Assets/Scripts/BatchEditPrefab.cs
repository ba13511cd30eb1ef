/*
 * Input fields for one editable batch row; EdirProductDetails fills them and reads them back,
 * keyed by batchId.
 */
using TMPro;
using UnityEngine;

public class BatchEditPrefab : MonoBehaviour
{
	public TMP_InputField BatchName;
	public TMP_InputField ExpiryDate;
	public TMP_InputField Qty;
	public TMP_InputField PriceShow;
	public TMP_InputField PurchasePriceShow;
	public TMP_InputField Barcode;
	public string batchId;
}
