/*
 * Sends a customer's bill to one of three printing routines chosen by a numeric bill style,
 * through one shared instance reached by a static field. At start the first instance registers
 * itself and any later copy removes its own component. It then waits until the settings page and
 * its invoice settings exist. One PrintBill overload reads the style from those shared settings,
 * and the other takes the settings as an argument. A style matching none of the three codes prints
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Drawing.Printing;
using iTextSharp.text;
using iTextSharp.text.pdf;
using UnityEngine.Networking;
using System.Diagnostics;
using Newtonsoft.Json;
using ZXing;
using Debug = UnityEngine.Debug;
using SimpleFileBrowser;
using UnityEngine.SceneManagement;
using TMPro;

public partial class PrintingManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Start; other scripts reach the manager through it.
    /// </summary>
    public static PrintingManager instance;

    public string path;
    public Rectangle size;

    public WhatsAppSender sender;

    [Header("Shop info")]
    [SerializeField] public string shopName;
    [SerializeField] public string ShopAddress;
    [SerializeField] public string GSTIN;
    [SerializeField] public string BillDate;
    [SerializeField] public string BillNumber;
    [SerializeField] public string customerName;
    [SerializeField] public string greetingLine;
    [SerializeField] public string UPIId;

    [Header("Agriculture Software details")]
    [SerializeField] public string placeOfSupplyGoods;
    [SerializeField] public string supplyStateCode;
    [SerializeField] public string License;
    [SerializeField] public string InvoiceTerms;

    [SerializeField] public string JurisdictionName;

    public float EwayBillSpace;


    IEnumerator Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // Destroy(this) removes only this component, not the GameObject it sits on.
            Destroy(this);
        }

        // Unity runs an IEnumerator Start as a coroutine, so these waits poll once per frame until
        // each condition holds.
        yield return new WaitUntil(() => SettingsPage.instance != null);

        yield return new WaitUntil(() => SettingsPage.instance.invoiceSettings != null);
    }

    void Update()
    {

    }

        /// <summary>
        /// SettingsPage.instance and its invoiceSettings must be non-null before calling this,
        /// since each style check reads them.
        /// </summary>
        public void PrintBill(BillData data, CustomerPersonalDetails customerDetails)
        {
            if (SettingsPage.instance.invoiceSettings.BillStyle == 0)
            {
                PrintStylishBill(data, customerDetails, SettingsPage.instance.invoiceSettings);
            }
            if (SettingsPage.instance.invoiceSettings.BillStyle == 1)
            {
                PrintTallyBill(data, customerDetails, SettingsPage.instance.invoiceSettings);
            }
            if (SettingsPage.instance.invoiceSettings.BillStyle == 993069)
            {
                PrintCustomCyveraInvoice(data, customerDetails, SettingsPage.instance.invoiceSettings);
            }
        }

        /// <summary>
        /// Works without SettingsPage because the caller supplies the style and settings.
        /// </summary>
        public void PrintBill(BillData data, CustomerPersonalDetails customerDetails, InvoiceSettings invoiceSettings)
        {
            if (invoiceSettings.BillStyle == 0)
            {
                PrintStylishBill(data, customerDetails, invoiceSettings);
            }
            if (invoiceSettings.BillStyle == 1)
            {
                PrintTallyBill(data, customerDetails, invoiceSettings);
            }
            if (invoiceSettings.BillStyle == 993069)
            {
                PrintCustomCyveraInvoice(data, customerDetails, invoiceSettings);
            }
        }
}
