/*
 * List entry for a stock group. Start shows the name and item count, and a click opens the group
 * page, passing this Button for highlighting.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class StockGroupElement : MonoBehaviour
{
    public AddStockGroup.StockGroupData data;
    public TMP_Text GroupName;
    public TMP_Text NumberOfItemsShow;

    void Start()
    {
        GroupName.text = data.product.Name;
        NumberOfItemsShow.text = ApplicationManager.instance.FormatCurrencyWithCommas(data.ProductIdsInGroup.Count);

    }

    public void OnClick()
    {
        StockGroupInfoShowPage.instance.OpenStockGroupPage(data, this.GetComponent<Button>());
    }
}
