/*
 * The business's contact and tax details as text. The SettingsPage constructor copies each field
 * from its matching input's current text as typed, while the empty constructor leaves every field
 * null.
 */
using System;

[Serializable]
public class BusinessDetails
{
    public string BusinessName;
    public string BillingAddress;
    public string pinCode;
    public string City;
    public string GSTIN;
    public string PanNumber;
    public string UPIId;
    public string License;
    public string phoneNumber;
    public string EmailId;

    public BusinessDetails() { }

    public BusinessDetails(SettingsPage page)
    {
        BusinessName = page.BusinessNameInput.text;
        BillingAddress = page.BillingAddressInput.text;
        pinCode = page.pinCodeInput.text;
        City = page.CityInput.text;
        GSTIN = page.GSTIN.text;
        PanNumber = page.PanNumber.text;
        UPIId = page.UPIId.text;
        License = page.LicenseInput.text;
        phoneNumber = page.PhoneNumberInput.text;
        EmailId = page.EmailAddressInput.text;
    }
}
