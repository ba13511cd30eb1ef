using UnityEngine;
using UnityEngine.UI;

// This script controls and initialises the additional plugins which we will be using in the application
public class AdditionalPluginsManagement : MonoBehaviour
{

    public static AdditionalPluginsManagement instance;

    public RectTransform SideBarButtonsHolder;
    [Header("Bill references")]
    public RectTransform SalesInvoiceCanvas;

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            if(instance != this)
            {
                Destroy(this);
            }
        }
    }

}
