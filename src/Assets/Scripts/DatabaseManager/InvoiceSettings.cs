/*
 * The invoice design saved per business: layout style, three colours, place of supply, which
 * optional parts to print, two images and the bill number prefix. The SettingsPage constructor
 * takes a snapshot of the page's current controls. Dropdown choices are stored as their indexes,
 * except place of supply, which is stored as its option text.
 */
using System;
using UnityEngine;

[Serializable]
public class InvoiceSettings
{
    public int BillStyle;
    public ColorJson ColorTheme;
    public ColorJson PrimaryFontColor;
    public ColorJson SecondaryFontColor;
    public string placeOfSupply;
    public bool includePOS;
    public bool includeLogo;
    public string logoImage;
    public bool includeSignature;
    public string signatureImage;
    public bool includeBatchName;
    public bool includeHSNCode;
    public bool includeExpiryDate;
    public string TermsOfInvoice;
    public bool showJurisdiction;
    public string jurisdictionName;
    public bool ShowPaymentInfo;
    public int BankAccountShow;
    public int EwayBillStyle;
    public string BillNumberPrefix;

    public InvoiceSettings() { }

    // The invoice design as the settings page shows it now (the reverse of SettingsPage.DiscardInvoiceSettings).
    public InvoiceSettings(SettingsPage page)
    {
        BillStyle = page.selectedBillStyle;
        ColorTheme = ColorJson.returnColorJson(page.colorTheme);
        PrimaryFontColor = ColorJson.returnColorJson(page.primaryFontColor);
        SecondaryFontColor = ColorJson.returnColorJson(page.secondaryFontColor);
        // The option's text is stored rather than its index.
        placeOfSupply = page.placeOfSupplyDropdown.options[page.placeOfSupplyDropdown.value].text;
        includePOS = page.includePOSToggle.isOn;
        includeLogo = page.useLogoToggle.isOn;
        // The logo's texture is read as a Texture2D, encoded as PNG and stored as base64 text.
        logoImage = SettingsPage.ConvertImageToBase64(((Texture2D)page.logoImageShow[0].texture).EncodeToPNG());
        includeSignature = page.useSignatureToggle.isOn;
        // The signature is stored as base64 PNG text, the same way as the logo.
        signatureImage = SettingsPage.ConvertImageToBase64(page.signatureTexture.EncodeToPNG());
        includeBatchName = page.includeBatchName.isOn;
        includeHSNCode = page.ShowHSNCodeToggle.isOn;
        includeExpiryDate = page.ShowExpiryDateToggle.isOn;
        TermsOfInvoice = page.termsOfInvoiceInput.text;
        showJurisdiction = page.ShowJurisdictionToggle.isOn;
        jurisdictionName = page.jurisdictionNameInput.text;
        ShowPaymentInfo = page.ShowPaymentInfo.isOn;
        // This is the dropdown index, not an account id, so it depends on the order of the
        // dropdown's options.
        BankAccountShow = page.BankAccountSelectDropdown.value;
        // This indexes the options built from InvoiceStyle's names.
        EwayBillStyle = page.EWayBillStyle.value;
        BillNumberPrefix = page.InvoicePrefixInput.text;
    }
}
