/*
 * One unit-conversion row with unit dropdowns, a value field and a label. Each delete method
 * removes the row from its screen's list, then destroys it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ConversionData : MonoBehaviour
{
	public TMP_Dropdown FirstQuantityUnit;
	public TMP_Dropdown SecondQuantityUnit;

	public TMP_InputField ConversionValue;
	public TMP_Text FirstQuantityUnitText;

	public void DeleteQuantity()
	{
		AddProduct.instance.ConversionGameobjects.Remove(this.gameObject);
		Destroy(this.gameObject);
	}

	public void DeleteEditQuantity()
	{
		EdirProductDetails.instance.ConversionGameobjects.Remove(this.gameObject);
		Destroy(this.gameObject);
	}
}
