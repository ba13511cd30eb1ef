/*
 * Details page for one stock group, reached through the static instance that the first Start sets.
 * OpenStockGroupPage copies the group's product fields into the labels and moves the selected
 * color to the clicked button. It then rebuilds the item list with a row for each product whose
 * number is a key in the group's ids.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StockGroupInfoShowPage : MonoBehaviour
{
    public static StockGroupInfoShowPage instance;

    public AddStockGroup.StockGroupData currentStockGroup;
    public TMP_Text GroupNameShowTitle;
    public TMP_Text ProductNameShow;
    public TMP_Text BrandNameShow;
    public TMP_Text DescriptionShow;
    public TMP_Text HSNCodeShow;
    public TMP_Text GSTSaleShow;
    public TMP_Text CESSSaleShow;
    public TMP_Text GSTPurchaseShow;
    public TMP_Text CESSPurchaseShow;

    public Button currentButton;

    [Header("item list")]
    public RectTransform ItemHolder;
    public GameObject itemElement;


    // Start is called before the first frame update
    void Start()
    {
        // Only the first page to start claims instance.
        if (instance == null)
        {
            instance = this;
        }
    }

    public void OpenStockGroupPage(AddStockGroup.StockGroupData GroupData, Button button)
    {
        currentStockGroup = GroupData;

        GroupNameShowTitle.text = GroupData.product.Name;
        ProductNameShow.text = GroupData.product.Name;
        BrandNameShow.text = GroupData.product.BrandName;
        DescriptionShow.text = GroupData.product.Description;
        HSNCodeShow.text = GroupData.product.HSNCode;
        GSTSaleShow.text = GroupData.product.gst + "%";
        CESSSaleShow.text = GroupData.product.cess + "%";
        GSTPurchaseShow.text = GroupData.product.purchaseGST + "%";
        CESSPurchaseShow.text = GroupData.product.purchaseCess + "%";


        // cb is copied before the previous button is restored. The previous button takes the new
        // button's unhighlighted colors, and the new one gets its selected color as normal.
        ColorBlock cb = button.colors;
        if (currentButton != null)
        {
            currentButton.colors = button.colors;
        }

        cb.normalColor = cb.selectedColor;
        // Change the button color
        button.colors = cb;
        currentButton = button;

        //filling the item list
        for (int i = 0; i < ItemHolder.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so the child count stays stable during
            // this loop.
            Destroy(ItemHolder.GetChild(i).gameObject);
        }
        foreach (var item in AddProduct.instance.products)
        {
            // Products are matched by ProductNumber against the dictionary keys only.
            if (GroupData.ProductIdsInGroup.ContainsKey(item.ProductNumber))
            {
                GameObject a = Instantiate(itemElement);
                a.transform.SetParent(ItemHolder, false);
                a.GetComponent<ProductElementStockGroupPage>().product = item;
            }
        }
    }
}
