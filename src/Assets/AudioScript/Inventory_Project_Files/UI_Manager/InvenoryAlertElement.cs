/*
 * Holds the text fields and the expired, low-stock and negative-stock markers of one inventory
 * alert row.
 */
using UnityEngine;
using TMPro;

public class InventoryAlertElement : MonoBehaviour
{
    public TMP_Text ProductNameShow;
    public TMP_Text QuantityShow;
    public TMP_Text BatchNameShow;
    public GameObject Expired;
    public GameObject LowStock;
    public GameObject negativeStock;
}
