/*
 * List entry for one product. Clicking it opens the shared ProductDetailsPage for that product and
 * highlights this entry among its siblings.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ProductShowEditingPage : MonoBehaviour
{
    public TMP_Text productNameShow;
    public TMP_Text pricingShow;
    public TMP_Text StockShow;

    public Product product;
    public GameObject productInfoChildHolder;
    public Color color;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void OpenProductPage()
    {
        // The product is assigned to product1 as well as passed to OpenProductPage.
        ProductDetailsPage.instance.product1 = product;
        ProductDetailsPage.instance.OpenProductPage(product);

        // Every child of the holder needs a Button. This entry gets color and all others are reset
        // to white, so only one entry stays highlighted.
        for (int i = 0; i < productInfoChildHolder.transform.childCount; i++)
        {
            if (productInfoChildHolder.transform.GetChild(i).gameObject == this.gameObject)
            {
                productInfoChildHolder.transform.GetChild(i).gameObject.GetComponent<Button>().image.color = color;
            }
            else
            {
                productInfoChildHolder.transform.GetChild(i).gameObject.GetComponent<Button>().image.color = Color.white;
            }
        }
    }
}
