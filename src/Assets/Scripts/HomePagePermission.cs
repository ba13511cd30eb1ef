using TMPro;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.UI;

public class HomePagePermission : MonoBehaviour
{
    public static HomePagePermission instance;
    public Button Billing;
    public Button AddProduct;
    public Button CustomerManagement;
    public Button Reports;
    public Button Meesaging;
    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
