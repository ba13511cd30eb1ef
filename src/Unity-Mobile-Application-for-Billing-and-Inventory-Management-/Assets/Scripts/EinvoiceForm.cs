/*
 * Builds a GST e-invoice request from a saved bill. GetDetails prefills the form from the bill in
 * data, the business settings and the customer's addresses, and the user may then edit it.
 * Senddata checks GSTIN state codes and pincodes, assembles an IRNRequest with per-item and total
 * tax values, and hands it to GenerateEinvoicing's coroutine. State dropdowns hold "Name, Code:NN"
 * options, and parseTallyQuantityType pulls the digits back out as state codes. round keeps
 * amounts at two decimals, and DecimalJsonConverter writes floats with exactly two decimals.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ExternalDataHolder;
using static GenerateEinvoicing;

/// <summary>
/// Writes each float as a raw JSON number with two fixed decimals, so 12.5f becomes 12.50 and 3f
/// becomes 3.00. Reading converts the token's value back with Convert.ToSingle.
/// </summary>
public class DecimalJsonConverter: Newtonsoft.Json.JsonConverter<float>
{

    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, float value, Newtonsoft.Json.JsonSerializer serializer)
    {
       writer.WriteRawValue( value.ToString("0.00"));
    }

    public override float ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, float existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        return Convert.ToSingle(reader.Value);
    }
}
public class EinvoiceForm: MonoBehaviour {

	/// <summary>
	/// Set by the first form whose Start runs.
	/// </summary>
	public static EinvoiceForm instance;
	[Serializable]
	public struct PlaceOfSupplyData
	{
		public string StateName;
		public string code;
	}
	/// <summary>
	/// Entry order sets the option index in all four state dropdowns. Each code is what Senddata
	/// compares with the first two GSTIN characters.
	/// </summary>
	public PlaceOfSupplyData[] placeOfSupplyData;
	[Header("Supplier Details")]
	public TMP_InputField SupplierGstin;
	public TMP_InputField SupplierLegalName;
	public TMP_InputField SupplierAddress;
	public TMP_InputField SupplierPincode;
	public TMP_InputField SupplierCity;
	public TMP_Dropdown SupplierState;
	public TMP_InputField SupplierTradeName;
	public TMP_InputField SupplierPhoneNumber;
	[Header("Dispatch Details")]
	public TMP_InputField DispatchGstin;
	public TMP_InputField DispatchLegalName;
	public TMP_InputField DispatchAddress;
	public TMP_InputField DispatchPincode;
	public TMP_InputField DispatchCity;
	public TMP_Dropdown DispatchState;
	[Header("Buyer Details")]
	public TMP_InputField BuyerGstin;
	public TMP_InputField BuyerLegalName;
	public TMP_InputField BuyerAddress;
	public TMP_InputField BuyerPincode;
	public TMP_InputField BuyerCity;
	public TMP_Dropdown BuyerState;
	public TMP_InputField BuyerTradeName;
	public TMP_InputField BuyerPhoneNumber;
	[Header("Shipping Details")]
	public TMP_InputField ShippingGstin;
	public TMP_InputField ShippingLegalName;
	public TMP_InputField ShippingAddress;
	public TMP_InputField ShippingPincode;
	public TMP_InputField ShippingCity;
	public TMP_Dropdown ShippingState;
	public TMP_InputField ShippingTradeName;
	public TMP_InputField ShippingPhoneNumber;
	[Header("Document Details")]
	public TMP_Dropdown Supplytype;
	public TMP_Dropdown DocumentType;
	public TMP_InputField DocumentNumber;
	public TMP_Text DocumentDate;
	[Header("Invoice Summary")]
	public TMP_InputField AssessableValue;
	public TMP_InputField TotalCgst;
	public TMP_InputField TotalSgst;
	public TMP_InputField TotalIgst;
	public TMP_InputField TotalCess;
	public TMP_InputField TotoalDiscount;
	public TMP_InputField GrandTotal;
	[Header("Eporting Details")]
	public Toggle TrasnportToggle;
	public TMP_InputField ExportingGst;
	public TMP_InputField TransporterName;
	public TMP_Dropdown ModeOfTransport;
	public TMP_InputField Distance;
	public TMP_InputField DocNo;
	public TMP_Text DocDate;
	public TMP_InputField VehicleNumber;
	public TMP_Dropdown VehicleType;
	public Toggle DispatchToggle;
	public Toggle ShippingToggle;
	/// <summary>
	/// The bill being converted. GetDetails and Senddata read its items, customer, godown and tax
	/// totals, so it must be set before either runs.
	/// </summary>
	public BillData data;

	/// <summary>
	/// The digits in an item's QuantityType index this table, so "0" gives PCS and "3" gives LTR.
	/// Valid indexes are 0 to 20, and reordering the list changes every mapped unit.
	/// </summary>
	private List<string> UnitMapping = new List<string>
	{
		"PCS", "KGS", "GMS", "LTR", "MLT", "MTR", "FTS", "INC", "CMS", "SQM", "CBM",
		"PAC", "BOX", "DOZ", "PRS", "SET", "ROL", "CTN", "BTL", "JAR", "UNT"
	};
	
	void Start()
	{
		if(instance == null)
		{
			instance = this;
		}else if(instance != null && instance != this)
		{
			// Destroy only takes effect after the current frame's update, so a duplicate still
			// fills its dropdowns below.
			Destroy(this);
		}
		SupplierState.options.Clear();
		BuyerState.options.Clear();
		ShippingState.options.Clear();
		DispatchState.options.Clear();
		
		// One OptionData object is added to all four dropdowns, so their lists stay identical. The
		// state lookups rely on this when they search one dropdown's list and set the index on
		// another.
		for(int i =0;i<placeOfSupplyData.Length; i++)
		{
			TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
			option.text = placeOfSupplyData[i].StateName+ ", Code:"+placeOfSupplyData[i].code;
			SupplierState.options.Add(option);
			BuyerState.options.Add(option);
			ShippingState.options.Add(option);
			DispatchState.options.Add(option);
		}
	}

	/// <summary>
	/// Keeps each character that double.TryParse accepts on its own, such as the digits, and joins
	/// them. For example, "Karnataka, Code:29" yields "29"; any digit inside a state name would be
	/// kept too.
	/// </summary>
	public string parseTallyQuantityType(string Quantity)
	{
		string parsedData="";
		for(int i =0; i< Quantity.Length;i++)
		{
			double temp=0;
			if(double.TryParse(Quantity[i].ToString(), out temp))
			{
				parsedData+=Quantity[i].ToString();
			}
		}
		return parsedData;
	}
	#region FormFIllingMechanism
	public void TransporterToggleChange()
	{
		if(TrasnportToggle.isOn)
		{
			ExportingGst.interactable = true;
			TransporterName.interactable=true;
			ModeOfTransport.interactable=true;
			Distance.interactable=true;
			DocNo.interactable =true;
			VehicleNumber.interactable=true;
			VehicleType.interactable=true;
		}else
		{
			// Switching off clears the text inputs and locks every transport control. The mode and
			// vehicle type dropdowns keep their selected index.
			ExportingGst.text = string.Empty;
			TransporterName.text = string.Empty;
			Distance.text = string.Empty;
			DocNo.text = string.Empty;
			VehicleNumber.text = string.Empty;
			ExportingGst.interactable = false;
			TransporterName.interactable=false;
			ModeOfTransport.interactable=false;
			Distance.interactable=false;
			DocNo.interactable =false;
			VehicleNumber.interactable=false;
			VehicleType.interactable=false;
		}
	}
	public void ChangeShippingToggle()
	{
		if(ShippingToggle.isOn)
		{
			ShippingLegalName.text = data.customerDetails.address.shippingName;
			ShippingAddress.text = data.customerDetails.address.ShippingAddressLine1;
			ShippingPincode.text = data.customerDetails.address.PincodeShipping;
			ShippingCity.text = data.customerDetails.address.ShippingCity;
			// Matches the customer's shipping state by exact option text, reading SupplierState's
			// list, which is identical to ShippingState's. With no match, the previous selection
			// stays.
			for(int i=0; i < SupplierState.options.Count;i++)
			{
				if(SupplierState.options[i].text == data.customerDetails.address.StateShipping)
				{
					ShippingState.value = i;
					ShippingState.RefreshShownValue();
					break;
				}
			}
			ShippingLegalName.interactable = true;
			ShippingAddress.interactable = true;
			ShippingPincode.interactable = true;
			ShippingCity.interactable = true;
			ShippingState.interactable =true;
			ShippingGstin.interactable=true;
			ShippingTradeName.interactable = true;
			ShippingPhoneNumber.interactable = true;
		}else
		{
			ShippingLegalName.text = string.Empty;
			ShippingAddress.text = string.Empty;
			ShippingPincode.text = string.Empty;
			ShippingCity.text = string.Empty;
			ShippingGstin.text = string.Empty;
			ShippingTradeName.text = string.Empty;
			ShippingPhoneNumber.text = string.Empty;
			ShippingLegalName.interactable = false;
			ShippingAddress.interactable = false;
			ShippingPincode.interactable = false;
			ShippingCity.interactable = false;
			ShippingState.interactable =false;
			ShippingGstin.interactable=false;
			ShippingTradeName.interactable = false;
			ShippingPhoneNumber.interactable = false;
		}
	}
	public void GetDetails()
	{
		// Both sums use the same per-unit rule as Senddata's items: price before discount times
		// quantity, minus discount times quantity. With taxable 90, discount 10 and quantity 2,
		// round(100)*2 - 20 gives 180 assessable and 20 discount.
		double assertableAmount=0;
		double discount=0;
		foreach(var item in data.billItems)
		{

			// A single item without an HSN code stops the whole prefill before any field is
			// written.
			if(item.HSNCode == string.Empty)
			{
				ErrorHandler.LogError("Item does not contains HSN code");
				return;
			}
			assertableAmount+=round(round(item.taxableAmount+item.discountedAmount)*item.Quantity- item.discountedAmount*item.Quantity);
			if(item.discountedAmount > 0)
			{
				discount+=round(item.discountedAmount*item.Quantity);
			}
		}
		
		SupplierGstin.text = SettingsPage.instance.businessDetails.GSTIN;
		SupplierLegalName.text = SettingsPage.instance.businessDetails.BusinessName;
		
		SupplierAddress.text = SettingsPage.instance.businessDetails.BillingAddress;
		SupplierPincode.text =  SettingsPage.instance.businessDetails.pinCode;
		SupplierCity.text = SettingsPage.instance.businessDetails.City;
		for(int i=0; i < SupplierState.options.Count;i++)
		{
			if(SupplierState.options[i].text == SettingsPage.instance.invoiceSettings.placeOfSupply)
			{
				SupplierState.value = i;
				SupplierState.RefreshShownValue();
				break;
			}
		}

		BuyerGstin.text=data.customerDetails.Gstin;
		BuyerLegalName.text = data.customerDetails.Name;
		BuyerAddress.text = data.customerDetails.address.BillingAddressLine1;
		BuyerPincode.text = data.customerDetails.address.pincodeBilling;
		BuyerCity.text = data.customerDetails.address.BillingCity;
		for(int i=0; i < SupplierState.options.Count;i++)
		{
			if(SupplierState.options[i].text == data.customerDetails.address.StateBilling)
			{
				BuyerState.value = i;
				BuyerState.RefreshShownValue();
				break;
			}
		}
		// Shipping counts as present when either the shipping pincode or the first shipping
		// address line is non-empty.
		if(data.customerDetails.address.PincodeShipping!= string.Empty || data.customerDetails.address.ShippingAddressLine1 != string.Empty)
		{
			ShippingToggle.isOn = true;
			ShippingLegalName.text = data.customerDetails.address.shippingName;
			ShippingAddress.text = data.customerDetails.address.ShippingAddressLine1;
			ShippingPincode.text = data.customerDetails.address.PincodeShipping;
			ShippingCity.text = data.customerDetails.address.ShippingCity;
			for(int i=0; i < SupplierState.options.Count;i++)
			{
				if(SupplierState.options[i].text == data.customerDetails.address.StateShipping)
				{
					ShippingState.value = i;
					ShippingState.RefreshShownValue();
					break;
				}
			}
			ShippingLegalName.interactable = true;
			ShippingAddress.interactable = true;
			ShippingPincode.interactable = true;
			ShippingCity.interactable = true;
			ShippingState.interactable =true;
			ShippingGstin.interactable=true;
			ShippingTradeName.interactable = true;
			ShippingPhoneNumber.interactable = true;
		}else
		{
			ShippingToggle.isOn = false;
			ShippingLegalName.text = string.Empty;
			ShippingAddress.text = string.Empty;
			ShippingPincode.text = string.Empty;
			ShippingCity.text = string.Empty;
			ShippingGstin.text = string.Empty;
			ShippingTradeName.text = string.Empty;
			ShippingPhoneNumber.text = string.Empty;
			ShippingLegalName.interactable = false;
			ShippingAddress.interactable = false;
			ShippingPincode.interactable = false;
			ShippingCity.interactable = false;
			ShippingState.interactable =false;
			ShippingGstin.interactable=false;
			ShippingTradeName.interactable = false;
			ShippingPhoneNumber.interactable = false;
		}
		// With no godown, dispatch is switched off and its text cleared, while its state dropdown
		// keeps its value.
		if(data.godownData != null)
		{
			DispatchToggle.isOn=true;
			DispatchLegalName.text = data.godownData.GodownName;
			DispatchAddress.text = data.godownData.GodownAddress;
			DispatchPincode.text = data.godownData.GodownPincode;
			DispatchCity.text = data.godownData.GodownCity;
			for(int i=0; i < SupplierState.options.Count;i++)
			{
				// Unlike the other lookups, this one only needs the godown state to appear inside
				// the option text, so a bare state name matches a "Name, Code:NN" option.
				if(DispatchState.options[i].text.Contains(data.godownData.GodownState))
				{
					DispatchState.value = i;
					DispatchState.RefreshShownValue();
					break;
				}
			}
		}else
		{
			DispatchToggle.isOn=false;
			DispatchLegalName.text = string.Empty;
			DispatchAddress.text = string.Empty;
			DispatchPincode.text = string.Empty;
			DispatchCity.text = string.Empty;
		}
		// Bill types map to DocumentType indexes 0, 1 and 2; any other type leaves the dropdown as
		// it was.
		if(data.BillType == "SalesInvoice")
		{
			DocumentType.value=0;
			DocumentType.RefreshShownValue();
		}
		if(data.BillType=="CreditNote")
		{
			DocumentType.value=1;
			DocumentType.RefreshShownValue();
		}
		if(data.BillType=="DebitNote")
		{
			DocumentType.value=2;
			DocumentType.RefreshShownValue();
		}
		DocumentNumber.text = SettingsPage.instance.invoiceSettings.BillNumberPrefix+data.invoiceNumber;
		DocumentDate.text = DateSeperater(data.Date);
		AssessableValue.text = assertableAmount.ToString();
		TotoalDiscount.text = discount.ToString();
		// For display, a shipping state equal to the business place of supply shows CGST and SGST;
		// otherwise their sum is shown as IGST. Senddata decides the split by comparing state
		// codes instead.
		if(data.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
		{
			TotalCgst.text = round(data.CGST).ToString();
			TotalSgst.text = round(data.SGST).ToString();
		}else
		{
			TotalIgst.text = round(data.CGST+data.SGST).ToString();
		}
		TotalCess.text = round(data.CESS).ToString();
		// The grand total is shown unrounded, and Senddata rounds it when reading it back.
		GrandTotal.text = data.TotalAmount.ToString();
	}
	#endregion
	/// <summary>
	/// Checks the form and posts an IRN request. Any failed check logs through ErrorHandler and
	/// returns before the request coroutine starts.
	/// </summary>
	public void Senddata()
	{

		if(SupplierGstin.text != string.Empty)
		{
			// The first two GSTIN characters must equal the digits of the chosen state option, so
			// a GSTIN starting 29 needs an option ending "Code:29".
			if(SupplierGstin.text.Substring(0,2) != parseTallyQuantityType(SupplierState.options[SupplierState.value].text))
			{
				ErrorHandler.LogError("Supplier Gstin does not match with supplier state code");
				return;
			}
		}else
		{
			ErrorHandler.LogError("Enter Supplier Gstin");
			return;
		}
		if(BuyerGstin.text != string.Empty)
		{
			if(BuyerGstin.text.Substring(0,2) != parseTallyQuantityType(BuyerState.options[BuyerState.value].text))
			{
				ErrorHandler.LogError("Buyer Gstin does not match with Buyer state code");
				return;
			}
		}else
		{
			ErrorHandler.LogError("Enter Buyer Gstin");
			return;
		}
		if(SupplierPincode.text != string.Empty)
		{
			// The state of the first pincode lookup result must appear, ignoring case, in the
			// chosen option text. An empty pincode skips this check and is rejected later, when
			// the seller block is built.
			string statename = ExternalDataHolder.instance.FindPincode(SupplierPincode.text)[0].state;
			if(!SupplierState.options[SupplierState.value].text.Contains(statename, StringComparison.OrdinalIgnoreCase))
			{
				ErrorHandler.LogError("Supplier Pincode does not match with the state code");
				return;
			}
		}
		if(BuyerPincode.text != string.Empty)
		{
			string statename = ExternalDataHolder.instance.FindPincode(BuyerPincode.text)[0].state;
			Debug.Log(statename);
			if(!BuyerState.options[BuyerState.value].text.Contains(statename, StringComparison.OrdinalIgnoreCase))
			{
				ErrorHandler.LogError("Buyer Pincode does not match with state code");
				return;
			}
		}

		IRNRequest requestBody = new IRNRequest();

		// Fixed transaction values: GST scheme, B2B supply, no reverse charge and no IGST on
		// intra-state supply.
		requestBody.Version = "1.1";
		requestBody.TranDtls = new TranDtls();
		requestBody.TranDtls.TaxSch = "GST";
		requestBody.TranDtls.SupTyp = "B2B";
		requestBody.TranDtls.RegRev = "N";
		requestBody.TranDtls.IgstOnIntra = "N";
		requestBody.DocDtls = new DocDtls();
		// Running DateSeperater again on text that is already padded leaves it unchanged.
		requestBody.DocDtls.Dt = DateSeperater(DocumentDate.text);
		requestBody.DocDtls.No = DocumentNumber.text;
		// Type codes are chosen by the option's visible text, so renaming an option means no code
		// is set for it.
		if(DocumentType.options[DocumentType.value].text=="Sales Invoice")
		{requestBody.DocDtls.Typ="INV";}
		if(DocumentType.options[DocumentType.value].text=="Credit Note")
		{requestBody.DocDtls.Typ="CRN";}
		if(DocumentType.options[DocumentType.value].text=="Debit Note")
		{requestBody.DocDtls.Typ="DBN";}
		requestBody.SellerDtls = new SellerDtls();
		requestBody.SellerDtls.Gstin = SupplierGstin.text;
		requestBody.SellerDtls.LglNm = SupplierLegalName.text;
		requestBody.SellerDtls.Addr1 = SupplierAddress.text;
		if(SupplierPincode.text == string.Empty)
		{
			ErrorHandler.LogError("Enter Supplier Pincode");
			return;
		}
		requestBody.SellerDtls.Pin = int.Parse(SupplierPincode.text);
		requestBody.SellerDtls.Loc = SupplierCity.text;
		requestBody.SellerDtls.Stcd = parseTallyQuantityType(SupplierState.options[SupplierState.value].text);

		requestBody.BuyerDtls = new BuyerDtls();
		requestBody.BuyerDtls.Gstin=BuyerGstin.text;
		requestBody.BuyerDtls.LglNm = BuyerLegalName.text;
		requestBody.BuyerDtls.Loc = BuyerCity.text;
		requestBody.BuyerDtls.Addr1 =BuyerAddress.text;
		if(BuyerPincode.text == string.Empty)
		{
			ErrorHandler.LogError("Enter Buyer Pincode");
			return;
		}
		requestBody.BuyerDtls.Pin = int.Parse(BuyerPincode.text);
		requestBody.BuyerDtls.Stcd = parseTallyQuantityType(BuyerState.options[BuyerState.value].text);

		// Place of supply is the shipping state when shipping is on, otherwise the buyer state. It
		// decides CGST/SGST versus IGST, both per item and in the totals.
		TMP_Dropdown posState = ShippingToggle.isOn ? ShippingState : BuyerState;
		requestBody.BuyerDtls.Pos = parseTallyQuantityType(posState.options[posState.value].text);
		if(ShippingToggle.isOn)
		{
			if(ShippingPincode.text != string.Empty)
			{
				string statename = ExternalDataHolder.instance.FindPincode(ShippingPincode.text)[0].state;
				if(!ShippingState.options[ShippingState.value].text.Contains(statename, StringComparison.OrdinalIgnoreCase))
				{
					ErrorHandler.LogError("Shipping Pincode does not match with state code");
					return;
				}
			}
			requestBody.ShipDtls= new ShipDtls();
			requestBody.ShipDtls.LglNm = ShippingLegalName.text;
			requestBody.ShipDtls.Addr1 = ShippingAddress.text;
			requestBody.ShipDtls.Loc = ShippingCity.text;
			if(ShippingPincode.text != string.Empty)
			{
				requestBody.ShipDtls.Pin=int.Parse(ShippingPincode.text);

			}else
			{
				ErrorHandler.LogError("Enter Shipping Pincode");
				return;
			}
			
			requestBody.ShipDtls.Stcd = parseTallyQuantityType(ShippingState.options[ShippingState.value].text);
			// The shipping GSTIN is sent as null even when its field has text.
			requestBody.ShipDtls.Gstin=null;
		}else
		{
			requestBody.ShipDtls=null;
		}
		// With the toggle off, DispDtls is not assigned here.
		if(DispatchToggle.isOn)
		{
			if(DispatchPincode.text != string.Empty)
			{
				string statename = ExternalDataHolder.instance.FindPincode(DispatchPincode.text)[0].state;
				if(!DispatchState.options[DispatchState.value].text.Contains(statename, StringComparison.OrdinalIgnoreCase))
				{
					ErrorHandler.LogError("Dispatch Pincode does not match with state code");
					return;
				}
			}
			requestBody.DispDtls = new DispDtls();
			requestBody.DispDtls.Nm = DispatchLegalName.text;
			requestBody.DispDtls.Addr1 = DispatchAddress.text;
			requestBody.DispDtls.Loc = DispatchCity.text;
			if(DispatchPincode.text != string.Empty)
			{
				requestBody.DispDtls.Pin=int.Parse(DispatchPincode.text);	
			}else
			{
				ErrorHandler.LogError("Enter Dispatch Pincode");
				return;
			}
			
			requestBody.DispDtls.Stcd = parseTallyQuantityType(DispatchState.options[DispatchState.value].text);
		}

		requestBody.ItemList = new List<Item>();
		double assertableAmount=0;
		int index=0;
		foreach(var items in data.billItems)
		{
			Item itemDetails = new Item();
			// Serial numbers are 1-based, in bill order.
			itemDetails.SlNo = (index+1).ToString();
			//Pass only in case of non service items,otherwise mark if ofr service
			itemDetails.IsServc="N";
			itemDetails.HsnCd = items.HSNCode;
			// The unit price before discount is the taxable amount plus the discount. For example,
			// 90 + 10 gives 100, so with quantity 2 TotAmt is 200 and AssAmt is 200 - 20 = 180.
			itemDetails.UnitPrice = round(items.taxableAmount+items.discountedAmount);
			itemDetails.TotAmt = round(itemDetails.UnitPrice*items.Quantity);
			//(unitPrce*Qty.) • Discount + Other Charge
			itemDetails.AssAmt = round(itemDetails.TotAmt- items.discountedAmount*items.Quantity);
			itemDetails.GstRt = round(items.GST);
			itemDetails.TotItemVal = round(items.totalPrice);
			itemDetails.PrdDesc = items.product.Description;
			itemDetails.Qty = round(items.Quantity);
			int intex;
			// Non-digits are stripped and the rest is parsed as an index. Null or digit-free text,
			// values beyond int range and indexes past the table all fail and stop the send.
			if(!int.TryParse(Regex.Replace(items.QuantityType??"",@"[^\d]",""), out intex) || intex >= UnitMapping.Count)
			{
				ErrorHandler.LogError("Item does not contain a valid unit");
				return;
			}
			itemDetails.Unit = UnitMapping[intex];
			assertableAmount+=itemDetails.AssAmt;
			if(items.discountedAmount > 0)
			{
				itemDetails.Discount = round(items.discountedAmount*items.Quantity);
			}
			itemDetails.PreTaxVal=round(itemDetails.AssAmt);
			// Intra-state when place of supply equals the seller's state code: a PreTaxVal of 180
			// with CGST 9 and SGST 9 gives 16.2 each. Otherwise IGST is charged at the full GST
			// rate, giving 32.4 at 18.
			if(requestBody.BuyerDtls.Pos == requestBody.SellerDtls.Stcd)
			{
				itemDetails.CgstAmt = round(itemDetails.PreTaxVal*items.CGST/100);
				itemDetails.SgstAmt = round(itemDetails.PreTaxVal*items.SGST/100);
			}else
			{
				itemDetails.IgstAmt=round(itemDetails.PreTaxVal*(items.GST)/100);
			}
			itemDetails.CesRt = round(items.CESS);
			itemDetails.CesAmt = round(itemDetails.PreTaxVal*items.CESS/100);
			itemDetails.CesNonAdvlAmt=0;
			// Batch details are added only when batchId is not "0", and the id must then be a key
			// in the product's batches.
			if(items.batchId != "0")
			{
				itemDetails.BchDtls = new BchDtls();
				itemDetails.BchDtls.Nm = items.product.batches[items.batchId].batchName;
			}
			requestBody.ItemList.Add(itemDetails);
			index++;
		}

		requestBody.ValDtls = new ValDtls();
		// Assessable value, cess and invoice total are read from the editable summary inputs.
		// CGST, SGST and IGST come straight from the bill.
		requestBody.ValDtls.AssVal = double.Parse(AssessableValue.text);
		if(requestBody.BuyerDtls.Pos == requestBody.SellerDtls.Stcd)
		{
			requestBody.ValDtls.CgstVal =  round(data.CGST);
			requestBody.ValDtls.SgstVal = round(data.SGST);
		}else
		{
			requestBody.ValDtls.IgstVal =   round(data.CGST+data.SGST);
		}
		
		requestBody.ValDtls.CesVal = round(double.Parse(TotalCess.text));
		requestBody.ValDtls.TotInvVal = round(double.Parse(GrandTotal.text));
		if(TrasnportToggle.isOn)
		{
			requestBody.EwbDtls = new EwbDtls();
			requestBody.EwbDtls.Transid = ExportingGst.text;
			requestBody.EwbDtls.Transname = TransporterName.text;
			// The mode code is the dropdown index plus one, so index 0 sends "1". Index 0 is
			// handled as road and needs a vehicle number; any other mode needs a document number
			// and date.
			requestBody.EwbDtls.TransMode=            (ModeOfTransport.value+1).ToString();
			if(Distance.text != string.Empty){requestBody.EwbDtls.Distance = int.Parse(Distance.text);}
			if(ModeOfTransport.value != 0)
			{
				if(DocNo.text == string.Empty || DocDate.text == string.Empty)
				{
					ErrorHandler.LogError("Document number and Document date should be entered if mode of transport is not by road");
					return;
				}
				requestBody.EwbDtls.Transdocno = DocNo.text;
				requestBody.EwbDtls.TransdocDt = DocDate.text;
			}else
			{
				if(VehicleNumber.text == string.Empty)
				{
					ErrorHandler.LogError("Vehicle number should be entered if mode of transport is by road");
				return;
				}
				requestBody.EwbDtls.Vehno = VehicleNumber.text;
				// Vehicle type index 0 sends R, and any other index sends O.
				if(VehicleType.value == 0){requestBody.EwbDtls.Vehtype="R";}else{requestBody.EwbDtls.Vehtype="O";}
			}
		}else
		{
			requestBody.EwbDtls = null;
		}
		// The coroutine runs on this component and receives both the request and the bill.
		StartCoroutine(GenerateEinvoicing.instance.SendInvoiceData(requestBody,data));
	}
	/// <summary>
	/// Splits on the first two '/' into day, month and a year made of the rest, and needs at least
	/// two separators. A one-digit day or month gains a leading zero, so "7/9/…" becomes "07/09/…".
	/// </summary>
	public string DateSeperater(string date)
	{
		string day = date.Substring(0, date.IndexOf("/"));


	   
        string remainder = date.Remove(0, date.IndexOf("/") + 1);

        string month = remainder.Substring(0, remainder.IndexOf("/"));


        remainder = remainder.Remove(0, remainder.IndexOf("/") + 1);


        string year = remainder;

        if (day.Length == 1)
        {
            day = "0" + day;
        }


        if (month.Length == 1)
        {
            month = "0" + month;
        }
        return day + "/" + month + "/" + year;
	}
	
	/// <summary>
	/// Rounds to two decimals by applying Math.Round to value*100, which sends midpoints to even.
	/// So 12.3456 gives 12.35, but 0.125 gives 0.12. Every result is also logged.
	/// </summary>
	public double round(double value)
	{
		double newValue = Math.Round(value*100);
		Debug.Log(newValue/100);
		return newValue/100;
	}
}
