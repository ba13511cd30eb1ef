/*
 * Builds and submits an e-way bill from a saved bill through a Unity form. GetDetails copies the
 * business settings, the customer in data and computed totals into the input fields.
 * SupplyTypeVlaueChange, SubSupplyTypeChange and ChangeTransactionType respond to the dropdowns:
 * they swap which party fills the supplier, buyer, dispatch and shipping blocks, and which option
 * lists the dependent dropdowns show. SendData then validates the fields, turns dropdown indices
 * and texts into payload codes, computes per-item rates and totals, serializes the payload to JSON
 * and hands it to GenerateEwayBill's upload coroutine. The state lookups rely on all four state
 * dropdowns holding the same option list, built once in Start, so an index found in one is valid
 * in the others.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using PimDeWitte.UnityMainThreadDispatcher;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Assets.SimpleSpinner;
using SimpleJSON;
using Unity.VisualScripting;
using UnityEngine.Networking;
using System.Security.Cryptography;
using UnityEngine.SocialPlatforms;
/// <summary>
/// The form keeps its state in its widgets, the inspector lists and data. The handlers read the
/// current dropdown values directly rather than a cached copy, so whichever handler runs last
/// decides what the shared address fields contain.
/// </summary>
public class EwayBillForm : MonoBehaviour
{
    /// <summary>
    /// Shared reference to the form, claimed in Start by the first instance that starts.
    /// </summary>
    public static EwayBillForm instance;
    /// <summary>
    /// Inspector list of states. Each entry becomes one option "StateName, Code:code" in all four
    /// state dropdowns. SendData recovers state codes by keeping every digit of that whole text, so
    /// code should hold only the numeric state code and StateName should contain no digits.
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
    public TMP_Dropdown SupplySubType;
    public TMP_Dropdown DocumentType;
    public TMP_Dropdown TransactionType;
    public TMP_InputField DocumentNumber;
    /// <summary>
    /// A plain label rather than an input field. GetDetails fills it with the zero-padded bill
    /// date, and SendData sends its text unchanged as docDate.
    /// </summary>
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
    /// <summary>
    /// Required by SendData whenever the transport mode index is above 0.
    /// </summary>
    public TMP_Text DocDate;
    public TMP_InputField VehicleNumber;
    public TMP_Dropdown VehicleType;
    /// <summary>
    /// An empty value is turned into null before serialization, so transporterId is left out of the
    /// JSON.
    /// </summary>
    public TMP_InputField TransportId;

    /// <summary>
    /// The bill being converted. GetDetails, the dropdown handlers and SendData all read its
    /// customer, godown, items and totals, so it must be assigned before any of them runs.
    /// </summary>
    public BillData data;

    [Header("Primary Options")] 
    public List<string> OutwardData;
    /// <summary>
    /// Inward sub-type texts. The same rules hold: the texts must be exact subSupplyTypeMap keys,
    /// and the list order defines the indices used in SubSupplyTypeChange's inward branch.
    /// </summary>
    public List<string> InwardData;

    [Header("Outware Options")] 
    public List<string> SupplyOptionData;
    public List<string> JobWorkData;
    public List<string> SKDData;
    public List<string> OtherData;

    [Header("Inward Options")] 
    public List<string> ImportOptions;
    public List<string> InwardSKDOptions;

    /// <summary>
    /// Fills every dropdown once with its initial options. The state lists built here are never
    /// rebuilt, which is what lets later code use one state dropdown's index in another.
    /// </summary>
    void Start()
    {
        // Singleton claim: the first form to start keeps instance.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != null && instance != this)
        {
            // Destroy removes only this component, and not until the end of the frame, so the rest
            // of Start still runs for the duplicate.
            Destroy(this);
        }
        // SupplySubType is not cleared here, so OutwardData is appended to whatever options that
        // dropdown already had in the inspector.
        SupplierState.options.Clear();
        BuyerState.options.Clear();
        ShippingState.options.Clear();
        DispatchState.options.Clear();
        DocumentType.options.Clear();
        for (int i = 0; i < placeOfSupplyData.Length; i++)
        {
            // One OptionData object is added to all four dropdowns. Every state dropdown therefore
            // shows the same texts at the same indices, which is why later loops search
            // SupplierState.options and apply the index to BuyerState, ShippingState or
            // DispatchState.
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            // Example: StateName "X" with code "07" becomes the option text "X, Code:07".
            optionData.text = placeOfSupplyData[i].StateName + ", Code:" + placeOfSupplyData[i].code;
            SupplierState.options.Add(optionData);
            BuyerState.options.Add(optionData);
            ShippingState.options.Add(optionData);
            DispatchState.options.Add(optionData);
        }

        // Fills the same list that the outward branch of SupplyTypeVlaueChange rebuilds.
        foreach (var data in OutwardData)
        {
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            optionData.text = data;
            SupplySubType.options.Add(optionData);
        }
        
        // Fills the list SubSupplyTypeChange uses for outward sub-type indices 0 and 1.
        foreach (var data in SupplyOptionData)
        {
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
            optionData.text = data;
            DocumentType.options.Add(optionData);
        }
        
        // The options were edited in place, so each caption is refreshed to show the entry at the
        // current index.
        SupplySubType.RefreshShownValue();
        SupplierState.RefreshShownValue();
        BuyerState.RefreshShownValue();
        ShippingState.RefreshShownValue();
        DispatchState.RefreshShownValue();
        DocumentType.RefreshShownValue();

    }
    
    /// <summary>
    /// Serializable so that Unity can edit the placeOfSupplyData array in the inspector.
    /// </summary>
    [Serializable]
    public struct PlaceOfSupplyData
    {
        public string StateName;
        public string code;
    }
    
    
    /// <summary>
    /// Keyed by the exact sub-type text shown in the dropdown. SendData walks it to find the code
    /// for the selected entry; for example, "Job Work" gives "4". Text with no matching key leaves
    /// payload.subSupplyType unassigned, and the later comparisons against "4", "5", "8", "11" and
    /// "12" then all fail.
    /// </summary>
    private Dictionary<string, string> subSupplyTypeMap = new Dictionary<string, string>
    {
        { "Supply", "1" },
        { "Import", "2" },
        { "Export", "3" },
        { "Job Work", "4" },
        { "For own use", "5" },
        { "Job work returns", "6" },
        { "Sales Return", "7" },
        { "Others", "8" },
        { "SKD/CKD/Lots", "9" },
        { "Line Sales", "10" },
        { "Recipient Not Known", "11" },
        { "Exhibition or fairs", "12" }
    };

    /// <summary>
    /// Rebuilds the sub-type list for the chosen direction and refills the party blocks. For index
    /// 0 (sent as "O") the business from SettingsPage is the supplier and the bill's customer is
    /// the buyer. For any other index (sent as "I") the two swap, the customer's shipping address
    /// goes to the dispatch block and the godown goes to ship-to. Each extra block is filled only
    /// for the transaction types in which ChangeTransactionType enables it.
    /// </summary>
    public void SupplyTypeVlaueChange()
    {
        // The old sub-types are removed first so the two direction lists never mix.
        SupplySubType.options.Clear();
        if (Supplytype.value == 0)
        {
            foreach (var data in OutwardData)
            {
                TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                optionData.text = data;
                SupplySubType.options.Add(optionData);
            }
            
            SupplierGstin.text = SettingsPage.instance.businessDetails.GSTIN;
            SupplierLegalName.text = SettingsPage.instance.businessDetails.BusinessName;
            SupplierAddress.text = SettingsPage.instance.businessDetails.BillingAddress;
            SupplierPincode.text = SettingsPage.instance.businessDetails.pinCode;
            SupplierCity.text = SettingsPage.instance.businessDetails.City;
            // The match uses string equality, so placeOfSupply must be stored in the same "Name,
            // Code:nn" text as the options. If nothing matches, the dropdown keeps its previous
            // selection.
            for (int i = 0; i < SupplierState.options.Count; i++)
            {
                if (SupplierState.options[i].text == SettingsPage.instance.invoiceSettings.placeOfSupply)
                {
                    SupplierState.value = i;
                    SupplierState.RefreshShownValue();
                    break;
                }
            }
            BuyerGstin.text = data.customerDetails.Gstin;
            BuyerLegalName.text = data.customerDetails.Name;
            BuyerAddress.text = data.customerDetails.address.BillingAddressLine1;
            BuyerPincode.text = data.customerDetails.address.pincodeBilling;
            BuyerCity.text = data.customerDetails.address.BillingCity;
            // Searching SupplierState.options while setting BuyerState works because Start gave
            // every state dropdown identical options.
            for(int i = 0; i < SupplierState.options.Count; i++)
            {
                if (SupplierState.options[i].text == data.customerDetails.address.StateBilling)
                {
                    BuyerState.value = i;
                    BuyerState.RefreshShownValue();
                    break;
                }
            }

            // Transaction types 1 and 3 are the ones in which ChangeTransactionType makes the
            // ship-to fields editable.
            if (TransactionType.value == 1 || TransactionType.value == 3)
            {
                ShippingLegalName.text = data.customerDetails.address.shippingName;
                ShippingAddress.text = data.customerDetails.address.ShippingAddressLine1;
                ShippingPincode.text = data.customerDetails.address.PincodeShipping;
                ShippingCity.text = data.customerDetails.address.ShippingCity;
                for (int i = 0; i < SupplierState.options.Count; i++)
                {
                    if (SupplierState.options[i].text == data.customerDetails.address.StateShipping)
                    {
                        ShippingState.value = i;
                        ShippingState.RefreshShownValue();
                        break;
                    }
                }
            }

            // Transaction types 2 and 3 are the ones in which the dispatch fields are editable.
            if (TransactionType.value == 2 || TransactionType.value == 3)
            {
                if (data.godownData != null)
                {
                    DispatchLegalName.text = data.godownData.GodownName;
                    for (int i = 0; i < SupplierState.options.Count; i++)
                    {
                        // The godown's state uses Contains instead of equality, so a bare state
                        // name matches the first option whose text includes it.
                        if (SupplierState.options[i].text.Contains(data.godownData.GodownState))
                        {
                            DispatchState.value = i;
                            DispatchState.RefreshShownValue();
                            break;
                        }
                    }
                    DispatchPincode.text = data.godownData.GodownPincode;
                }
                else
                {
                    // Without a godown the dispatch text fields are blanked. DispatchState keeps
                    // its selection and DispatchGstin is left untouched.
                    DispatchLegalName.text = string.Empty;
                    DispatchPincode.text = string.Empty;
                    DispatchAddress.text = string.Empty;
                    DispatchCity.text = string.Empty;
                }
            }
            
        }
        else
        {
            foreach (var data in InwardData)
            {
                TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                optionData.text = data;
                SupplySubType.options.Add(optionData);
            }
            // Inward: the customer from the bill is the party sending the goods.
            SupplierGstin.text = data.customerDetails.Gstin;
            SupplierLegalName.text = data.customerDetails.Name;
            SupplierAddress.text = data.customerDetails.address.BillingAddressLine1;
            SupplierPincode.text = data.customerDetails.address.pincodeBilling;
            SupplierCity.text = data.customerDetails.address.BillingCity;
            for (int i = 0; i < SupplierState.options.Count; i++)
            {
                if (SupplierState.options[i].text == data.customerDetails.address.StateBilling)
                {
                    SupplierState.value = i;
                    SupplierState.RefreshShownValue();
                    break;
                }
            }
            
            
            // Inward: the business from SettingsPage receives the goods.
            BuyerGstin.text = SettingsPage.instance.businessDetails.GSTIN;
            BuyerLegalName.text = SettingsPage.instance.businessDetails.BusinessName;
            BuyerAddress.text = SettingsPage.instance.businessDetails.BillingAddress;
            BuyerPincode.text = SettingsPage.instance.businessDetails.pinCode;
            BuyerCity.text = SettingsPage.instance.businessDetails.City;
            for (int i = 0; i < SupplierState.options.Count; i++)
            {
                if (SupplierState.options[i].text == SettingsPage.instance.invoiceSettings.placeOfSupply)
                {
                    BuyerState.value = i;
                    BuyerState.RefreshShownValue();
                    break;
                }
            }
            
            if (TransactionType.value == 1 || TransactionType.value == 3)
            {
                // Inward with a ship-to transaction type: the customer's shipping address becomes
                // the dispatch-from party.
                DispatchLegalName.text = data.customerDetails.address.shippingName;
                DispatchAddress.text = data.customerDetails.address.ShippingAddressLine1;
                DispatchPincode.text = data.customerDetails.address.PincodeShipping;
                DispatchCity.text = data.customerDetails.address.ShippingCity;
                for (int i = 0; i < SupplierState.options.Count; i++)
                {
                    if (SupplierState.options[i].text == data.customerDetails.address.StateBilling)
                    {
                        DispatchState.value = i;
                        DispatchState.RefreshShownValue();
                        break;
                    }
                }
            }

            if (TransactionType.value == 2 || TransactionType.value == 3)
            {
                if (data.godownData != null)
                {
                    // The godown is the business's own location, so no ship-to GSTIN is carried
                    // over.
                    ShippingGstin.text = string.Empty;

                    if (data.godownData != null)
                    {
                        ShippingLegalName.text = data.godownData.GodownName;
                        for (int i = 0; i < SupplierState.options.Count; i++)
                        {
                            // This branch matches the godown state by full equality, unlike the
                            // Contains match in the outward branch, so GodownState must equal the
                            // whole option text here.
                            if (SupplierState.options[i].text == data.godownData.GodownState)
                            {
                                ShippingState.value = i;
                                ShippingState.RefreshShownValue();
                                break;
                            }
                        }

                        ShippingPincode.text = data.godownData.GodownPincode;
                    }
                    
                }else
                {
                    ShippingLegalName.text = string.Empty;
                    ShippingPincode.text = string.Empty;
                    ShippingAddress.text = string.Empty;
                    ShippingCity.text = string.Empty;
                }
            }
            
        }
        // Resetting to index 0 keeps the selection inside the new list. TMP_Dropdown's value
        // setter can raise its change event when the index actually changes.
        SupplySubType.value = 0;
        SupplySubType.RefreshShownValue();
    }


    /// <summary>
    /// Chooses the DocumentType list purely by SupplySubType index, so the mapping depends on the
    /// order of OutwardData and InwardData. Outward: 0–1 use the supply list, 2, 5, 6 and 7 job
    /// work, 3 SKD, and 4 and 8 other. Inward: 0 uses the supply list, 1 import, 2 SKD, 3–6 job
    /// work, and 8 other. Any index not listed, such as inward 7, leaves DocumentType with no
    /// options.
    /// </summary>
    public void SubSupplyTypeChange()
    {
        // Cleared first so each call shows only the list for the current sub-type.
        DocumentType.options.Clear();
        if (Supplytype.value == 0)
        {
            if (SupplySubType.value == 0 || SupplySubType.value == 1)
            {
                foreach (var data in SupplyOptionData)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }    
            }

            if (SupplySubType.value == 2 || SupplySubType.value == 5 || SupplySubType.value == 6 ||
                SupplySubType.value == 7)
            {
                foreach (var data in JobWorkData)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }        
            }

            if (SupplySubType.value == 3)
            {
                foreach (var data in SKDData)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }        
            }

            if (SupplySubType.value == 4 || SupplySubType.value == 8)
            {
                foreach (var data in OtherData)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }        
            }
        }
        else
        {
            if (SupplySubType.value == 0)
            {
                foreach (var data in SupplyOptionData)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }        
            }

            if (SupplySubType.value == 1)
            {
                foreach (var data in ImportOptions)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }        
            }

            if (SupplySubType.value == 2)
            {
                foreach (var data in InwardSKDOptions)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }        
            }

            // Covers inward indices 3, 4, 5 and 6.
            if (SupplySubType.value > 2 && SupplySubType.value < 7)
            {
                foreach (var data in JobWorkData)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }        
            }

            if (SupplySubType.value == 8)
            {
                foreach (var data in OtherData)
                {
                    TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                    optionData.text = data;
                    DocumentType.options.Add(optionData);
                }        
            }
        }
        // Redraws the caption after the options were replaced in place.
        DocumentType.RefreshShownValue();
    }

    /// <summary>
    /// Sets which extra address blocks are editable for the transaction type index, which SendData
    /// sends as index plus one: 0 enables neither block, 1 ship-to only, 2 dispatch only, and 3
    /// both. A disabled block has its text fields cleared, but its state dropdown keeps its
    /// selection. An enabled block is prefilled from the customer's shipping address or the godown,
    /// depending on Supplytype, using the same sources as SupplyTypeVlaueChange.
    /// </summary>
    public void ChangeTransactionType()
    {
        if (TransactionType.value == 0)
        {
            // Index 0 locks and clears both blocks, so SendData sends null dispatch and ship-to
            // parties for this type.
            DispatchGstin.interactable = false;
            DispatchLegalName.interactable = false;
            DispatchAddress.interactable = false;
            DispatchPincode.interactable = false;
            DispatchCity.interactable = false;
            DispatchState.interactable = false;
            
            DispatchGstin.text = string.Empty;
            DispatchLegalName.text = string.Empty;
            DispatchAddress.text = string.Empty;
            DispatchPincode.text = string.Empty;
            DispatchCity.text = string.Empty;
            
            ShippingGstin.interactable = false;
            ShippingLegalName.interactable = false;
            ShippingAddress.interactable = false;
            ShippingPincode.interactable = false;
            ShippingCity.interactable = false;
            ShippingState.interactable = false;
            
            ShippingGstin.text = string.Empty;
            ShippingLegalName.text = string.Empty;
            ShippingAddress.text = string.Empty;
            ShippingPincode.text = string.Empty;
            ShippingCity.text = string.Empty;
        }

        if (TransactionType.value == 1)
        {
            DispatchGstin.interactable = false;
            DispatchLegalName.interactable = false;
            DispatchAddress.interactable = false;
            DispatchPincode.interactable = false;
            DispatchCity.interactable = false;
            DispatchState.interactable = false;
            
            DispatchGstin.text = string.Empty;
            DispatchLegalName.text = string.Empty;
            DispatchAddress.text = string.Empty;
            DispatchPincode.text = string.Empty;
            DispatchCity.text = string.Empty;
            
            ShippingGstin.interactable = true;
            ShippingLegalName.interactable = true;
            ShippingAddress.interactable = true;
            ShippingPincode.interactable = true;
            ShippingCity.interactable = true;
            ShippingState.interactable = true;

            // Outward: the goods ship to the customer's own shipping address.
            if (Supplytype.value == 0)
            {
                ShippingLegalName.text = data.customerDetails.address.shippingName;
                ShippingAddress.text = data.customerDetails.address.ShippingAddressLine1;
                ShippingPincode.text = data.customerDetails.address.PincodeShipping;
                ShippingCity.text = data.customerDetails.address.ShippingCity;
                for (int i = 0; i < SupplierState.options.Count; i++)
                {
                    if (SupplierState.options[i].text == data.customerDetails.address.StateShipping)
                    {
                        ShippingState.value = i;
                        ShippingState.RefreshShownValue();
                        break;
                    }
                }
            }
            else if (data.godownData != null)
            {
                ShippingGstin.text = string.Empty;
                ShippingLegalName.text = data.godownData.GodownName;
                for (int i = 0; i < SupplierState.options.Count; i++)
                {
                    if (SupplierState.options[i].text.Contains(data.godownData.GodownState))
                    {
                        ShippingState.value = i;
                        ShippingState.RefreshShownValue();
                        break;
                    }
                }
                ShippingPincode.text = data.godownData.GodownPincode;
            }
        }
        
        if (TransactionType.value == 2)
        {
            // Index 2 locks and clears ship-to; only the dispatch block is used.
            ShippingGstin.interactable = false;
            ShippingLegalName.interactable = false;
            ShippingAddress.interactable = false;
            ShippingPincode.interactable = false;
            ShippingCity.interactable = false;
            ShippingState.interactable = false;
            
            ShippingGstin.text = string.Empty;
            ShippingLegalName.text = string.Empty;
            ShippingAddress.text = string.Empty;
            ShippingPincode.text = string.Empty;
            ShippingCity.text = string.Empty;
            
            DispatchGstin.interactable = true;
            DispatchLegalName.interactable = true;
            DispatchAddress.interactable = true;
            DispatchPincode.interactable = true;
            DispatchCity.interactable = true;
            DispatchState.interactable = true;
            
            
            // Outward dispatch is prefilled only when a godown exists; otherwise the dispatch
            // fields keep whatever text they had.
            if (Supplytype.value == 0 && data.godownData != null)
            {
                DispatchLegalName.text = data.godownData.GodownName;
                for (int i = 0; i < SupplierState.options.Count; i++)
                {
                    if (SupplierState.options[i].text.Contains(data.godownData.GodownState))
                    {
                        DispatchState.value = i;
                        DispatchState.RefreshShownValue();
                        break;
                    }
                }
                DispatchPincode.text = data.godownData.GodownPincode;
            }

            // Inward: the customer's shipping address is the dispatch-from party.
            if (Supplytype.value == 1)
            {
                DispatchLegalName.text = data.customerDetails.address.shippingName;
                DispatchAddress.text = data.customerDetails.address.ShippingAddressLine1;
                DispatchPincode.text = data.customerDetails.address.PincodeShipping;
                DispatchCity.text = data.customerDetails.address.ShippingCity;
                for (int i = 0; i < SupplierState.options.Count; i++)
                {
                    if (SupplierState.options[i].text == data.customerDetails.address.StateBilling)
                    {
                        DispatchState.value = i;
                        DispatchState.RefreshShownValue();
                        break;
                    }
                }
            }
        }
        
        // Index 3 enables both blocks without clearing either, then prefills both from the
        // customer and the godown in the roles that match the direction.
        if (TransactionType.value == 3)
        {
            ShippingGstin.interactable = true;
            ShippingLegalName.interactable = true;
            ShippingAddress.interactable = true;
            ShippingPincode.interactable = true;
            ShippingCity.interactable = true;
            ShippingState.interactable = true;
            
            DispatchGstin.interactable = true;
            DispatchLegalName.interactable = true;
            DispatchAddress.interactable = true;
            DispatchPincode.interactable = true;
            DispatchCity.interactable = true;
            DispatchState.interactable = true;

            if (Supplytype.value == 0)
            {
                ShippingLegalName.text = data.customerDetails.address.shippingName;
                ShippingAddress.text = data.customerDetails.address.ShippingAddressLine1;
                ShippingPincode.text = data.customerDetails.address.PincodeShipping;
                ShippingCity.text = data.customerDetails.address.ShippingCity;
                for (int i = 0; i < SupplierState.options.Count; i++)
                {
                    if (SupplierState.options[i].text == data.customerDetails.address.StateShipping)
                    {
                        ShippingState.value = i;
                        ShippingState.RefreshShownValue();
                        break;
                    }
                }

                if (data.godownData != null)
                {
                    DispatchLegalName.text = data.godownData.GodownName;
                    for (int i = 0; i < SupplierState.options.Count; i++)
                    {
                        if (SupplierState.options[i].text.Contains(data.godownData.GodownState))
                        {
                            DispatchState.value = i;
                            DispatchState.RefreshShownValue();
                            break;
                        }
                    }
                    DispatchPincode.text = data.godownData.GodownPincode;
                }
            }
            else
            {
                DispatchLegalName.text = data.customerDetails.address.shippingName;
                DispatchAddress.text = data.customerDetails.address.ShippingAddressLine1;
                DispatchPincode.text = data.customerDetails.address.PincodeShipping;
                DispatchCity.text = data.customerDetails.address.ShippingCity;
                for (int i = 0; i < SupplierState.options.Count; i++)
                {
                    if (SupplierState.options[i].text == data.customerDetails.address.StateBilling)
                    {
                        DispatchState.value = i;
                        DispatchState.RefreshShownValue();
                        break;
                    }
                }
                ShippingGstin.text = string.Empty;
                if (data.godownData != null)
                {
                    ShippingLegalName.text = data.godownData.GodownName;
                    for (int i = 0; i < SupplierState.options.Count; i++)
                    {
                        if (SupplierState.options[i].text == data.godownData.GodownState)
                        {
                            ShippingState.value = i;
                            ShippingState.RefreshShownValue();
                            break;
                        }
                    }
                    ShippingPincode.text = data.godownData.GodownPincode;
                }
            }
        }
    }

    /// <summary>
    /// Keeps only the characters that parse as a number one at a time, which in practice are the
    /// digits, and drops the rest. It is used here to pull a state code out of dropdown text: "X,
    /// Code:07" yields "07". Text with no digits returns an empty string, which the int.Parse calls
    /// in SendData reject with a FormatException.
    /// </summary>
    public string parseTallyQuantityType(string Quantity)
    {
        string products = "";

        for (int j = 0; j < Quantity.Length; j++)
        {
            double stringvalue = 0;
            if (double.TryParse(Quantity[j].ToString(), out stringvalue))
            {
                products = products + Quantity[j];
            }
        }

        return products;
    }

    /// <summary>
    /// Zero-pads the first two slash-separated parts and leaves the rest as the third part:
    /// "5/3/yyyy" becomes "05/03/yyyy", and parts that already have two digits pass through
    /// unchanged. The input needs at least two slashes. With fewer, IndexOf returns -1 and
    /// Substring throws ArgumentOutOfRangeException.
    /// </summary>
    public string DateSeperater(string date)
    {
        string day = date.Substring(0, date.IndexOf("/"));
        string subStringDate = date.Remove(0, date.IndexOf("/") + 1);
        string month = subStringDate.Substring(0, subStringDate.IndexOf("/"));
        subStringDate = subStringDate.Remove(0, subStringDate.IndexOf("/") + 1);
        string year = subStringDate;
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
    /// Rounds to two decimals by scaling by 100 in float, so large values first lose precision to
    /// float's roughly seven significant digits. Mathf.Round sends exact halves to the even
    /// neighbour. Example: 3.14159 becomes 314.159, rounds to 314 and returns 3.14. Each call also
    /// writes its result to the Unity console.
    /// </summary>
    public float round(double value)
    {
        float firstRound = Mathf.Round((float)value * 100f);
        Debug.Log(firstRound / 100f);
        return firstRound / 100f;
    }

    /// <summary>
    /// Fills the form from data in the outward view. The business becomes the supplier and the
    /// customer the buyer, the transaction type is reset to 0 with both extra address blocks locked
    /// and blank, and the summary totals are computed. A bill item with an empty HSN code stops the
    /// method before any field is written; SendData later int.Parses that code for every item.
    /// </summary>
    public void GetDetails()
    {
        
        double assessableValue = 0;
        double totalDiscount = 0;
        TransactionType.value = 0;
        TransactionType.RefreshShownValue();
        foreach (var item in data.billItems)
        {
            if (item.HSNCode == String.Empty)
            {
                ErrorHandler.LogError("Item does not contains HSN code");
                return;
            }
            // Rebuilds the line's pre-discount price, multiplies it by quantity and subtracts the
            // discount over the quantity. This nets to taxable amount times quantity, rounded at
            // each stage. Example: taxable 90, discount 10 and quantity 2 give round(100) × 2 − 10
            // × 2 = 180.
            assessableValue += round(round(item.taxableAmount + item.discountedAmount) * item.Quantity - (item.discountedAmount * item.Quantity));
            if (item.discountedAmount > 0)
            {
                // With the same line, discount 10 and quantity 2 add 20. Lines with no positive
                // discount add nothing.
                totalDiscount += round(item.discountedAmount * item.Quantity);
            }
        }
        
        SupplierGstin.text = SettingsPage.instance.businessDetails.GSTIN;
        SupplierLegalName.text = SettingsPage.instance.businessDetails.BusinessName;
        SupplierAddress.text = SettingsPage.instance.businessDetails.BillingAddress;
        SupplierPincode.text = SettingsPage.instance.businessDetails.pinCode;
        SupplierCity.text = SettingsPage.instance.businessDetails.City;
        for (int i = 0; i < SupplierState.options.Count; i++)
        {
            if (SupplierState.options[i].text == SettingsPage.instance.invoiceSettings.placeOfSupply)
            {
                SupplierState.value = i;
                SupplierState.RefreshShownValue();
                break;
            }
        }
        
        BuyerGstin.text = data.customerDetails.Gstin;
        BuyerLegalName.text = data.customerDetails.Name;
        BuyerAddress.text = data.customerDetails.address.BillingAddressLine1;
        BuyerPincode.text = data.customerDetails.address.pincodeBilling;
        BuyerCity.text = data.customerDetails.address.BillingCity;

        for (int i = 0; i < SupplierState.options.Count; i++)
        {
            if (SupplierState.options[i].text == data.customerDetails.address.StateBilling)
            {
                BuyerState.value = i;
                BuyerState.RefreshShownValue();
                break;
            }
        }

        ShippingGstin.interactable = false;
        ShippingLegalName.interactable = false;
        ShippingAddress.interactable = false;
        ShippingPincode.interactable = false;
        ShippingCity.interactable = false;
        ShippingState.interactable = false;
        
        ShippingGstin.text = string.Empty;
        ShippingLegalName.text = string.Empty;
        ShippingAddress.text = string.Empty;
        ShippingPincode.text = string.Empty;
        ShippingCity.text = string.Empty;
        
        DispatchGstin.interactable = false;
        DispatchLegalName.interactable = false;
        DispatchAddress.interactable = false;
        DispatchPincode.interactable = false;
        DispatchCity.interactable = false;
        DispatchState.interactable = false;
        
        // The settings prefix followed by the invoice number. SendData sends this text as docNo
        // and refuses to send if it is empty.
        DocumentNumber.text = SettingsPage.instance.invoiceSettings.BillNumberPrefix + data.invoiceNumber;
        // The bill date must contain two slashes, or DateSeperater throws here.
        DocumentDate.text = DateSeperater(data.Date);
        AssessableValue.text = assessableValue.ToString();
        TotoalDiscount.text = totalDiscount.ToString();

        // All three fields are cleared first so only the applicable tax split is shown.
        TotalCgst.text = TotalSgst.text = TotalIgst.text = string.Empty;
        // The sale counts as intra-state when the customer's shipping state text equals the
        // business's place of supply exactly; CGST and SGST are then shown separately. Otherwise
        // their sum is shown as IGST: CGST 9.5 and SGST 9.5 show IGST 19.
        if (data.customerDetails.address.StateShipping == SettingsPage.instance.invoiceSettings.placeOfSupply)
        {
            TotalCgst.text = round(data.CGST).ToString();
            TotalSgst.text = round(data.SGST).ToString();
        }
        else
        {
            TotalIgst.text = round(data.CGST + data.SGST).ToString();
        }
        TotalCess.text = round(data.CESS).ToString();
        // Unlike the tax fields, the grand total is shown without rounding.
        GrandTotal.text = data.TotalAmount.ToString();
        
    }

    /// <summary>
    /// Validates in a fixed order and stops at the first failure with one logged message, so
    /// nothing is uploaded unless every check passes. The field checks run first, then the payload
    /// is built. The transport, distance and GSTIN-prefix checks run after building, and a failure
    /// there also returns before serialization. The int.Parse calls on pincodes, state codes, unit
    /// digits, HSN codes and distance throw on non-numeric text instead of logging.
    /// </summary>
    public void SendData()
    {
        if (SupplierGstin.text == string.Empty)
        {
            ErrorHandler.LogError("No supplier gstin entered");
            return;
        }

        if (SupplierLegalName.text == string.Empty)
        {
            ErrorHandler.LogError("No supplier name entered");
            return;
        }

        if (SupplierAddress.text == string.Empty)
        {
            ErrorHandler.LogError("No supplier address entered");
            return;
        }

        if (SupplierPincode.text == string.Empty)
        {
            ErrorHandler.LogError("No supplier pincode entered");
            return;
        }

        if (BuyerGstin.text == string.Empty)
        {
            ErrorHandler.LogError("No buyer gstin entered");
            return;
        }

        if (BuyerLegalName.text == string.Empty)
        {
            ErrorHandler.LogError("No buyer name entered");
            return;
        }

        if (BuyerAddress.text == string.Empty)
        {
            ErrorHandler.LogError("No buyer address entered");
            return;
        }

        if (BuyerPincode.text == string.Empty)
        {
            ErrorHandler.LogError("No buyer pincode entered");
            return;
        }

        // Looks up the state for the entered pincode, taking the first result, and requires the
        // selected option text to contain it, ignoring case.
        if (SupplierPincode.text != string.Empty)
        {
            string pincodeState = ExternalDataHolder.instance.FindPincode(SupplierPincode.text)[0].state;
            if (!SupplierState.options[SupplierState.value].text.Contains(pincodeState,StringComparison.OrdinalIgnoreCase))
            {
                ErrorHandler.LogError("Supplier Pincode does not match with the state code");
                return;
            }
        }

        if (BuyerPincode.text != string.Empty)
        {
            string pincodeState = ExternalDataHolder.instance.FindPincode(BuyerPincode.text)[0].state;
            Debug.Log(pincodeState);
            if (!BuyerState.options[BuyerState.value].text.Contains(pincodeState,StringComparison.OrdinalIgnoreCase))
            {
                ErrorHandler.LogError("Buyer Pincode does not match with state code");
                return;
            }
        }

        // For transaction types 1 and 3, the ship-to name and GSTIN are required. A missing GSTIN
        // is logged through ErrorHandler.Log instead of LogError but still aborts.
        if (TransactionType.value == 1)
        {
            if (ShippingLegalName.text == string.Empty)
            {
                ErrorHandler.LogError("No shipping name entered");
                return;
            }

            if (ShippingGstin.text == string.Empty)
            {
                ErrorHandler.Log("No shipping gstin entered");
                return;
            }
        }

        // For types 2 and 3, the same two rules apply to the dispatch block.
        if (TransactionType.value == 2)
        {
            if (DispatchLegalName.text == string.Empty)
            {
                ErrorHandler.LogError("No dispatch name entered");
                return;
            }

            if (DispatchGstin.text == string.Empty)
            {
                ErrorHandler.Log("No dispatch gstin entered");
                return;
            }
        }

        if (TransactionType.value == 3)
        {
            if (DispatchLegalName.text == string.Empty)
            {
                ErrorHandler.LogError("No dispatch name entered");
                return;
            }

            if (DispatchGstin.text == string.Empty)
            {
                ErrorHandler.Log("No dispatch gstin entered");
                return;
            }
            
            if (ShippingLegalName.text == string.Empty)
            {
                ErrorHandler.LogError("No shipping name entered");
                return;
            }

            if (ShippingGstin.text == string.Empty)
            {
                ErrorHandler.Log("No shipping gstin entered");
                return;
            }
        }

        if (DocumentNumber.text == string.Empty)
        {
            ErrorHandler.LogError("No ducment number entered");
            return;
        }


        GenerateEwayBill.EWayBillPayload payload = new GenerateEwayBill.EWayBillPayload();
        GenerateEwayBill.EWayBillPayloadTransporter ewayBillPayloadTransporter = new GenerateEwayBill.EWayBillPayloadTransporter();
        // Index 0 is outward ("O"); any other index is inward ("I").
        if (Supplytype.value == 0)
        {
            payload.supplyType = "O";
        }
        else
        {
            payload.supplyType = "I";
        }

        // The match on the selected text is exact. The first equal key supplies the code, for
        // example "Sales Return" gives "7".
        foreach (var subType in subSupplyTypeMap)
        {
            if (subType.Key == SupplySubType.options[SupplySubType.value].text)
            {
                payload.subSupplyType = subType.Value;
                Debug.Log(subType.Value);
                break;
            }
        }

        // Only sub-type code 4 carries a description; every other code sends an empty one.
        if (payload.subSupplyType == "4")
        {
            payload.subSupplyDesc = "Job Work";
        }
        else
        {
            payload.subSupplyDesc = "";
        }
        
        payload.toAddr2 = "";
        payload.fromAddr2 = "";
        // The document type code is chosen by text. A text outside these four leaves docType
        // unassigned.
        if (DocumentType.options[DocumentType.value].text == "Tax Invoice")
        {
            payload.docType = "INV";
        }
        if (DocumentType.options[DocumentType.value].text == "Delivery Challan")
        {
            payload.docType = "CHL";
        }
        if (DocumentType.options[DocumentType.value].text == "Bill of Supply")
        {
            payload.docType = "BIL";
        }
        if (DocumentType.options[DocumentType.value].text == "Bill of Entry")
        {
            payload.docType = "BOE";
        }
        payload.docNo = DocumentNumber.text;
        payload.docDate = DocumentDate.text;

        payload.fromGstin = SupplierGstin.text;
        payload.fromTrdName = SupplierLegalName.text;
        payload.fromAddr1 = SupplierAddress.text;
        payload.fromPlace = SupplierCity.text;
        // State codes are the digits of the selected option text, parsed as an integer: "X,
        // Code:07" gives 7.
        payload.fromStateCode = int.Parse(parseTallyQuantityType(SupplierState.options[SupplierState.value].text));
        payload.fromPincode = int.Parse(SupplierPincode.text);
        // For types 2 and 3, the actual origin is the dispatch state. Otherwise it is the
        // supplier's state, read from DispatchState.options at the supplier's index; the text is
        // the same because all state lists are identical. The null dispatch fields are dropped
        // from the JSON by NullValueHandling.Ignore.
        if (TransactionType.value == 2 || TransactionType.value == 3)
        {
            payload.actFromStateCode = int.Parse(parseTallyQuantityType(DispatchState.options[DispatchState.value].text));
            payload.dispatchFromGSTIN = DispatchGstin.text;
            payload.dispatchFromTradeName = DispatchLegalName.text;
        }
        else
        {
            payload.actFromStateCode = int.Parse(parseTallyQuantityType(DispatchState.options[SupplierState.value].text));
            payload.dispatchFromGSTIN = null;
            payload.dispatchFromTradeName = null;
        }
        // The destination follows the same pattern: the ship-to state for types 1 and 3, otherwise
        // the buyer's state read at BuyerState's index.
        if (TransactionType.value == 1 || TransactionType.value == 3)
        {
            payload.actToStateCode = int.Parse(parseTallyQuantityType(DispatchState.options[ShippingState.value].text));
            payload.shipToGSTIN = ShippingGstin.text;
            payload.shipToTradeName = ShippingLegalName.text;
        }
        else
        {
            payload.actToStateCode = int.Parse(parseTallyQuantityType(DispatchState.options[BuyerState.value].text));
            payload.shipToGSTIN = null;
            payload.shipToTradeName = null;
        }

        payload.toGstin = BuyerGstin.text;
        payload.toTrdName = BuyerLegalName.text;
        payload.toAddr1 = BuyerAddress.text;
        payload.toPlace = BuyerCity.text;
        payload.toPincode = int.Parse(BuyerPincode.text);
        payload.toStateCode = int.Parse(parseTallyQuantityType(BuyerState.options[BuyerState.value].text));

        // Dropdown indices 0–3 become transaction type codes 1–4.
        payload.transactionType = TransactionType.value + 1;

        List<GenerateEwayBill.Item> items = new List<GenerateEwayBill.Item>();
        double totalTaxableValue = 0;
        double totalCGST = 0;
        double totalSGST = 0;
        double totalCESS = 0;
        // Each item adds taxableAmount × Quantity to the taxable total: items of 100 × 2 and 50 ×
        // 1 give a totalValue of 250.
        for (int i = 0; i < data.billItems.Length; i++)
        {
            totalTaxableValue += (data.billItems[i].taxableAmount * data.billItems[i].Quantity);
            totalCGST += (data.billItems[i].taxableAmount * (data.billItems[i].product.cgst / 100f) * data.billItems[i].Quantity);
            totalSGST += (data.billItems[i].taxableAmount * (data.billItems[i].product.sgst / 100f) * data.billItems[i].Quantity);
            totalCESS += (data.billItems[i].taxableAmount * (data.billItems[i].product.cess / 100f) * data.billItems[i].Quantity);
            
            GenerateEwayBill.Item item = new GenerateEwayBill.Item();
            item.productName = data.billItems[i].productName;
            // Quantity is rounded to two decimals with Math.Round's default half-to-even rule.
            item.quantity = Math.Round(data.billItems[i].Quantity, 2);
            item.productDesc = data.billItems[i].product.Description;
            // The unit index is the digits of QuantityType; a type whose only digit is 1 selects
            // "KGS". A null type becomes "" and, like a type with no digits, makes int.Parse
            // throw. An index above 20 falls outside UnitMapping.
            int unit = int.Parse(Regex.Replace(data.billItems[i].QuantityType??"", "[^\\d]", ""));
            item.qtyUnit = UnitMapping[unit];
            item.cessRate = Math.Round(data.billItems[i].CESS, 2, MidpointRounding.AwayFromZero);
            // Compares the numeric state codes set above. In the same state, both the CGST and
            // SGST rates come from the item's SGST; otherwise the IGST rate is twice that value.
            // An SGST of 9 gives rates of 9 and 9, or an IGST of 18.
            if (payload.fromStateCode == payload.toStateCode)
            {
                item.sgstRate = Math.Round(data.billItems[i].SGST, 2, MidpointRounding.AwayFromZero);
                item.cgstRate = Math.Round(data.billItems[i].SGST, 2, MidpointRounding.AwayFromZero);
                item.igstRate = 0;
            }
            else
            {
                item.sgstRate = 0;
                item.cgstRate = 0;
                item.igstRate = Math.Round(data.billItems[i].SGST, 2, MidpointRounding.AwayFromZero) + Math.Round(data.billItems[i].SGST, 2, MidpointRounding.AwayFromZero);
            }

            // The HSN code must be purely numeric for int.Parse, and any leading zeros are lost in
            // the integer.
            item.hsnCode = int.Parse(data.billItems[i].HSNCode);
            // The per-unit taxable amount is rounded half away from zero through decimal, so
            // 12.345 becomes 12.35, and then narrowed to float.
            item.taxableAmount = (float)Math.Round((decimal)data.billItems[i].taxableAmount, 2, MidpointRounding.AwayFromZero);
            Debug.Log(item.taxableAmount);
            items.Add(item);
        }

        payload.totalValue = round(totalTaxableValue);
        // The header tax values use the bill-level totals in data, not the per-item sums; the
        // inter-state case sends data.IGST.
        if (payload.fromStateCode == payload.toStateCode)
        {
            payload.cgstValue = round(data.CGST);
            payload.sgstValue = round(data.SGST);
            payload.igstValue = 0;
        }
        else
        {
            payload.igstValue = round(data.IGST);
            payload.cgstValue = 0;
            payload.sgstValue = 0;
        }

        payload.cessValue = round(data.CESS);
        payload.cessNonAdvolValue = 0;
        // The invoice total is rounded to two decimals with the default half-to-even rule, then
        // read back as float.
        payload.totInvValue = float.Parse(Math.Round(data.TotalAmount, 2).ToString());
        // The mode is sent as its index plus one, as text: index 0 becomes "1".
        payload.transMode = (ModeOfTransport.value + 1).ToString();
        // Any mode above index 0 needs a transport document number and date; index 0 needs a
        // vehicle number instead.
        if (ModeOfTransport.value > 0)
        {
            if (DocNo.text == string.Empty)
            {
                ErrorHandler.LogError("Doc no. cant be empty");
                return;
            }
            if (DocDate.text == string.Empty)
            {
                ErrorHandler.LogError("Doc date cant be empty");
                return;
            }
        }

        if (ModeOfTransport.value == 0)
        {
            if (VehicleNumber.text == string.Empty)
            {
                ErrorHandler.LogError("No vehicle number entered");
                return;
            }
        }
        
        // An empty distance is sent as "0". Non-numeric text makes int.Parse throw. Values above
        // 4000 are rejected, while 4000 itself passes.
        if (Distance.text == string.Empty)
        {
            payload.transDistance = "0";
        }
        else
        {
            payload.transDistance = Distance.text;
        }

        if (int.Parse(payload.transDistance) > 4000)
        {
            ErrorHandler.LogError("Distance cant be more than 4000 kms");
            return;
        }

        payload.transporterName = TransporterName.text;
        payload.transDocNo = DocNo.text;
        payload.transDocDate = DocDate.text;
        payload.vehicleNo = VehicleNumber.text;
        // Index 0 sends "O" and index 1 sends "R"; any other index leaves vehicleType unassigned.
        if (VehicleType.value == 0)
        {
            payload.vehicleType = "O";
        }

        if (VehicleType.value == 1)
        {
            payload.vehicleType = "R";
        }
        payload.itemList = new List<GenerateEwayBill.Item>();
        payload.itemList.AddRange(items);
        Debug.Log(payload);
        // Sub-type codes 5, 8, 11 and 12 require identical supplier and buyer GSTINs. All others
        // require each GSTIN's first two characters to equal its party's state-code digits. The
        // comparison is on text, so a code stored as "7" never matches a GSTIN starting with "07".
        // A GSTIN shorter than two characters makes Substring throw.
        if (payload.subSupplyType == "5" || payload.subSupplyType == "12" || payload.subSupplyType == "11" || payload.subSupplyType == "8" )
        {
            if (payload.fromGstin != payload.toGstin)
            {
                ErrorHandler.LogError("Supplier Gstin and Buyer Gstin should be same");
                return;
            }
        }else 
        {
            if (SupplierGstin.text.Substring(0, 2) != parseTallyQuantityType(SupplierState.options[SupplierState.value].text))
            {
                ErrorHandler.LogError("Supplier Gstin does not match with supplier state code");
                return;
            }
            if (BuyerGstin.text.Substring(0, 2) != parseTallyQuantityType(BuyerState.options[BuyerState.value].text))
            {
                ErrorHandler.LogError("Buyer Gstin does not match with Buyer state code");
                return;
            }
        }
        
        Debug.Log(payload);
        // An empty transporter ID becomes null so it is omitted from the JSON.
        payload.transporterId = TransportId.text == string.Empty ? null : TransportId.text;
        // Indented JSON with null members omitted. This string is what the upload coroutine
        // receives as the request body.
        string payloadTransporterString = JsonConvert.SerializeObject(payload, Formatting.Indented,
            new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
        ewayBillPayloadTransporter =
            JsonConvert.DeserializeObject<GenerateEwayBill.EWayBillPayloadTransporter>(payloadTransporterString);
        if (TransportId.text == string.Empty)
        {
            payload.transporterId = null;
        }
        else
        {
            ewayBillPayloadTransporter.transporterId = TransportId.text;
        }
        // The coroutine runs on this component, so it stops if this object is disabled or
        // destroyed. GenerateEwayBill also receives the bill and the payload object.
        StartCoroutine(GenerateEwayBill.instance.UploadEWayBill(payloadTransporterString,data,payload));
    }
    
    
    /// <summary>
    /// Twenty-one unit codes indexed 0–20 by the digits of an item's QuantityType. The list order
    /// is the mapping, so inserting or reordering entries changes which unit every stored index
    /// selects.
    /// </summary>
    List<string> UnitMapping = new List<string>
    {
        "PCS",
        "KGS",
        "GMS",
        "LTR",
        "MLT",
        "MTR",
        "FTS",
        "INC",
        "CMS",
        "SQM",
        "CBM",
        "PAC",
        "BOX",
        "DOZ",
        "PRS",
        "SET",
        "ROL",
        "CTN",
        "BTL",
        "JAR",
        "UNT"
    };

}
