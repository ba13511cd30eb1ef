/*
 * Holds a product's mobile inventory row: UI references, the Product, and counters for damaged,
 * missing, used and total stock. Start has no body, so nothing in this class fills these fields.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Unity.VisualScripting;
using static AddProduct;


public class ProductInfoMobile : MonoBehaviour
{
    public int globaldamaged, globalmissing, childcount;
    public TMP_Text ProductName, QuantityUsed, TotalQuantity, RetailSellPrice;
    public TMP_InputField DamagedField,MissingField;
    public float totalQuantity,Productused;
    public Product product;
    public string barcode;
    public GameObject EditPanel, ChildHolder, EditStock;
    public EditProduct editproduct;
    public InventoryManager inventoryManager;
    public GameObject addPanel;
    public float TotalStockValue;
    public float LifetimeSales;
    public float totalProduction;
    private void Start()
    {
    }


    /// <summary>
    /// A serializable pair of damaged and missing amounts, stored as strings and not numbers.
    /// </summary>
    [System.Serializable]
    public class DamagedProducts
    {
        public string Damaged;
        public string Missing;
    }
}
