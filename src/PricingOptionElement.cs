/*
 * Drives one editable pricing option row: Add checks that the typed price parses, shows the name
 * and formatted price, and switches from the input panel to the display panel. Delete removes its
 * pricingOption from AddProduct.instance.pricingOptions and destroys the row.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PricingOptionElement : MonoBehaviour
{
    public TMP_InputField optionNameInput;
    public TMP_InputField optionPriceInput;
    public Button addButton;
    public TMP_Text optionNameShow;
    public TMP_Text optionPriceShow;
    public GameObject addingPanel;
    public GameObject showPanel;

    public AddProduct.pricingOption pricingOption;

    public void Add()
    {
        // Non-numeric price text leaves the row in input mode; the parsed price is only displayed,
        // not stored in pricingOption.
        if (!float.TryParse(optionPriceInput.text, out float price))
            return;

        optionNameShow.text = optionNameInput.text;
        optionPriceShow.text = ApplicationManager.instance.currencyShow + ApplicationManager.instance.FormatCurrencyWithCommas(price);

        addingPanel.SetActive(false);
        showPanel.SetActive(true);
    }

    public void Delete()
    {
        AddProduct.instance.pricingOptions.Remove(pricingOption);

        Destroy(this.gameObject);
    }
}
