/*
 * Loads and saves the user's business details, invoice settings, messaging templates and
 * application settings as JSON documents under the DatabaseManager database URL and user id, and
 * mirrors them into the settings screens and a live invoice preview. Start builds a hue strip,
 * registers the singleton, fills the place-of-supply dropdown and starts LoadAllSettingsAsync.
 * That coroutine waits for DatabaseManager and a user id, fetches each document in turn, then
 * calls the Discard methods to copy the stored values into the inputs. Update and FixedUpdate push
 * the current toggles, texts and colours onto the invoice template objects every frame, and
 * UpdateInvoicePreview prints DefaultBillData and shows the first page of the resulting PDF. The
 * Save methods build a settings object from this component and PUT it, replacing the in-memory
 * copy only when the request succeeds, so a later Discard reverts to the last stored state.
 */
using AnotherFileBrowser.Windows;
using NativeGalleryNamespace;
using Newtonsoft.Json;
using PimDeWitte.UnityMainThreadDispatcher;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene component behind the settings pages; settings objects are built from its current UI state
/// by passing it to constructors such as new InvoiceSettings(this), new BusinessDetails(this) and
/// new ApplicationSettings(this).
/// </summary>
public class SettingsPage : MonoBehaviour
{
    /// <summary>
    /// Becomes true only after LoadAllSettingsAsync has run all of its fetches, just before the
    /// stored values are copied into the UI.
    /// </summary>
    public bool SettingsLoaded;
    public TMP_Text ProfileNameShow;
    public RawImage ProfilePictureShow;
    public RawImage ProfilePictureShow2;
    /// <summary>
    /// Fallback used when the stored invoice settings are missing, come back as "null", "Null" or
    /// empty, or cannot be fetched.
    /// </summary>
    public InvoiceSettings defaultInvoiceSettings;
    /// <summary>
    /// Last invoice settings loaded or successfully saved; DiscardInvoiceSettings restores the UI
    /// from this copy.
    /// </summary>
    public InvoiceSettings invoiceSettings;
    public ApplicationSettings applicationSettings;
    public BusinessDetails businessDetails;
    public AdditionalSettings additionalSettings;

    /// <summary>
    /// Singleton reference assigned in Start.
    /// </summary>
    public static SettingsPage instance;
    [Header("Settings Page")]
    public GameObject[] SettingsPages;
    public Button[] settingButtons;

    [Header("Business Details")]
    public TMP_InputField BusinessNameInput;
    public TMP_InputField BillingAddressInput;
    public TMP_InputField pinCodeInput;
    public TMP_InputField CityInput;
    public TMP_InputField GSTIN;
    public TMP_InputField UPIId;
    public TMP_InputField PanNumber;
    public TMP_InputField LicenseNumberInput;
    public TMP_InputField PhoneNumberInput;
    public TMP_InputField EmailAddressInput;
    public GameObject loadingBar;
    public WhatsAppSender whatsappApi;

    [Header("Billing Details")]
    public TMP_InputField LicenseInput;

    public int currentBillStyle;
    public GameObject[] BillStyles;
    public TMP_Text BillStyleShow;

    [Header("Invoice settings")]
    public int selectedBillStyle;
    public RawImage invoicePreviewShow;

    public RawImage InvoiceThemePickerImage;
    public Slider ThemePickerSlider;

    public Image ThemeColorShow;
    /// <summary>
    /// Replaced at Start by the generated hue strip.
    /// </summary>
    public Texture2D HueImage;
    public TMP_Text PrimaryFontColorShow;
    public TMP_Text SecondaryFontColorShow;

    /// <summary>
    /// Light tint of the picked theme colour, applied to themeColorImages in FixedUpdate.
    /// </summary>
    public Color colorTheme;
    /// <summary>
    /// Both font colours are re-read from the two colour preview texts in Update and applied to the
    /// template texts in FixedUpdate.
    /// </summary>
    public Color primaryFontColor;
    public Color secondaryFontColor;

    public TMP_Text[] primaryFonts;
    public TMP_Text[] secondaryFonts;
    public Image[] themeColorImages;
    public Image[] themeColor2Images;

    public Texture2D signatureTexture;

    [Header("invoiceDetailsSettings")]
    public BillData DefaultBillData;
    public GameObject InvoiceSettingsPage;
    public TMP_Dropdown placeOfSupplyDropdown;
    /// <summary>
    /// Each entry becomes a dropdown option with text "StateName, Code:code", and that exact text
    /// is what DiscardInvoiceSettings compares against the stored placeOfSupply.
    /// </summary>
    public PlaceOfSupplyData[] placeOfSupplyData;
    public Toggle includePOSToggle;
    public GameObject[] placeOfSupplyInInvoice;
    public TMP_Text[] placeOfSupplyShow;

    public Toggle includeBatchName;
    public TMP_InputField InvoicePrefixInput;
    public Toggle useLogoToggle;
    public GameObject UploadLogoDialogue;
    public Toggle useSignatureToggle;
    public GameObject uploadSignatureDialogue;
    public TMP_Text signatureLocationText;
    public TMP_Text logoLocationText;
    public RawImage[] logoImageShow;
    /// <summary>
    /// Box size of the first logo image, captured in Start and used to aspect-fit every loaded
    /// logo.
    /// </summary>
    public Vector2 logoImageResolution;
    public GameObject[] LogoShowObjectInInvoice;

    [Header("Invoice Table")]
    public GameObject[] HSNCodeTexts;
    public GameObject[] ExpiryDateTexts;
    public Toggle ShowHSNCodeToggle;
    public Toggle ShowExpiryDateToggle;
    public TMP_InputField termsOfInvoiceInput;
    public TMP_Text[] termsofInvoiceShow;
    public TMP_Text[] jurisdictionShowTexts;
    public Toggle ShowJurisdictionToggle;
    public TMP_InputField jurisdictionNameInput;
    public Texture2D StylishBillTopTitlePanel;
    public Toggle ShowPaymentInfo;
    public TMP_Dropdown BankAccountSelectDropdown;
    public TMP_Dropdown EWayBillStyle;

   

    [Header("Login Page")]
    public GameObject BillingPage;
    public GameObject LoginPage;

    [Header("Messaging Settings")]
    public MessageTemplateEditor messageEditor;
    public MessagingSettings messageSettings;

    public GameObject reminderMessageShowPanel;
    public GameObject DocumentMessageShowPanel;

    [Header("Applcation Settings")]
    public Toggle EnableGodownsToggle;
    public Toggle RatePerItemIncludeTax;
    /// <summary>
    /// Snapshot of the UI invoice settings taken after each preview render.
    /// </summary>
    public InvoiceSettings tempInvoiceSettings;

    void Start()
    {
        // Taken before loading starts, so the box is known when the loaded logo is fitted.
        logoImageResolution = logoImageShow[0].GetComponent<RectTransform>().sizeDelta;
        // The strip is 650 by 20; column i gets hue i/650 at full saturation and value, so column
        // 0 is red and column 325 (hue 0.5) is cyan.
        Texture2D hueTexture = new Texture2D(650, 20);

        for (int i = 0; i < hueTexture.width; i++)
        {
            Color lineColor = Color.HSVToRGB(((1.0f / hueTexture.width ) * i), 1, 1);

            for (int j = 0; j < hueTexture.height; j++) {
                hueTexture.SetPixel(i, j, lineColor);
            }
        }

        // Apply uploads the SetPixel changes; without it the strip would not show the new colours.
        hueTexture.Apply();

        HueImage = hueTexture;
        InvoiceThemePickerImage.texture = hueTexture;
        
        // A second instance destroys only this component, not its GameObject.
        if (instance == null) instance = this; else if (instance != this) Destroy(this);

        // Cleared first so the options match placeOfSupplyData one to one and in the same order.
        placeOfSupplyDropdown.options.Clear();

        for (int i = 0; i < placeOfSupplyData.Length; i++) {
            TMP_Dropdown.OptionData op = new TMP_Dropdown.OptionData();
            op.text = placeOfSupplyData[i].StateName + ", Code:" + placeOfSupplyData[i].code;

            placeOfSupplyDropdown.options.Add(op);
        }

        // Loading runs as a coroutine; the inputs are only filled once every fetch has completed.
        LoadAllSettings();

        // Rebuilds the bank account options whenever BankingPage reports loaded accounts;
        // OnDestroy removes the handler so it is not called on a destroyed component.
        BankingPage.OnAccountsLoaded += RefreshBankAccount;
    }

    private void OnDestroy()
    {
        BankingPage.OnAccountsLoaded -= RefreshBankAccount;
    }

    /// <summary>
    /// Rebuilds the options as "AccountName: AccountHolderName" from BankingPage.instance.accounts,
    /// skipping accounts whose AccountDetails is null; with one skipped, option indices no longer
    /// match account indices, so with account 0 skipped, option 0 is account 1.
    /// </summary>
    public void RefreshBankAccount()
    {
        BankAccountSelectDropdown.options.Clear();

        for (int i = 0; i < BankingPage.instance.accounts.Count; i++)
        {
            if (BankingPage.instance.accounts[i].AccountDetails != null)
            {
                TMP_Dropdown.OptionData op = new TMP_Dropdown.OptionData();
                op.text = BankingPage.instance.accounts[i].AccountDetails.AccountName + ": "+ BankingPage.instance.accounts[i].AccountDetails.AccountHolderName;
                BankAccountSelectDropdown.options.Add(op);
            }
        }

        // Updates the caption label to reflect the rebuilt options.
        BankAccountSelectDropdown.RefreshShownValue();
    }

    private void OnEnable()
    {
    }

    
    /// <summary>
    /// Each frame mirrors toggles and inputs onto the invoice template objects, so edits show up
    /// without waiting for a preview render.
    /// </summary>
    void Update()
    {
        placeOfSupplyDropdown.gameObject.SetActive(includePOSToggle.isOn);
        primaryFontColor = PrimaryFontColorShow.color;
        secondaryFontColor = SecondaryFontColorShow.color;

        UploadLogoDialogue.SetActive(useLogoToggle.isOn);
        uploadSignatureDialogue.SetActive(useSignatureToggle.isOn);

        for (int i = 0; i < LogoShowObjectInInvoice.Length; i++) {
            LogoShowObjectInInvoice[i].SetActive(useLogoToggle.isOn);
        }

        for (int i = 0; i < placeOfSupplyInInvoice.Length; i++) {
            placeOfSupplyInInvoice[i].SetActive(includePOSToggle.isOn);
        }

        for (int i = 0; i < placeOfSupplyShow.Length; i++) {
            // Needs the dropdown to hold at least one option, which Start provides when
            // placeOfSupplyData is not empty.
            placeOfSupplyShow[i].text = placeOfSupplyDropdown.options[placeOfSupplyDropdown.value].text;
        }

        for (int i = 0; i < HSNCodeTexts.Length; i++) { 
            HSNCodeTexts[i].SetActive(ShowHSNCodeToggle.isOn);
        }

        for (int i = 0; i < ExpiryDateTexts.Length; i++) {
            ExpiryDateTexts[i].SetActive(ShowExpiryDateToggle.isOn);
        }

        for (int i = 0; i < termsofInvoiceShow.Length; i++) {
            // An input of "Net 30" is shown as "Terms of Invoice :Net 30".
            termsofInvoiceShow[i].text = "Terms of Invoice :"+termsOfInvoiceInput.text;
        }

        jurisdictionNameInput.gameObject.SetActive(ShowJurisdictionToggle.isOn);

        for (int i = 0; i < jurisdictionShowTexts.Length; i++) {
            jurisdictionShowTexts[i].gameObject.SetActive(ShowJurisdictionToggle.isOn);
            jurisdictionShowTexts[i].text = "Subject to " + jurisdictionNameInput.text;
        }

        // Keeps the sample bill's terms current, so the next preview render prints what was typed.
        DefaultBillData.TermsOfInvoice = termsOfInvoiceInput.text;

        if (InvoiceSettingsPage.activeInHierarchy) {
            if (Input.anyKeyDown)  {
            }
        }
    }

    /// <summary>
    /// Prints DefaultBillData with settings built from the current UI, then reads page 0 of
    /// persistentDataPath/Bills/{billID}.pdf into a texture; the PDF is read right after PrintBill
    /// returns, so it relies on the file being written by then.
    /// </summary>
    public void UpdateInvoicePreview() {
        PrintingManager.instance.PrintBill(DefaultBillData, DefaultBillData.customerDetails, new InvoiceSettings(this));

        Texture2D b = PdfRenderer.RenderPageToTexture(Application.persistentDataPath + "/Bills/" + DefaultBillData.billID + ".pdf", 0, 144);
        Texture oldPreview = invoicePreviewShow.texture;
        invoicePreviewShow.texture = b;
        // The previous preview texture is destroyed to free it, but never when it is the one just
        // assigned.
        if (oldPreview != null && oldPreview != b) Destroy(oldPreview);

        tempInvoiceSettings = new InvoiceSettings(this);
    }

    /// <summary>
    /// Starts the save and returns at once; the result is only logged.
    /// </summary>
    public void SaveInvoiceSettingsData() {
        StartCoroutine(SaveInvoiceSettingsAsync());
    }

    /// <summary>
    /// Restores every invoice control from invoiceSettings, wires the controls to re-render the
    /// preview, and renders once.
    /// </summary>
    public void DiscardInvoiceSettings() {
        Color colorTheme = ColorJson.returnColor(invoiceSettings.ColorTheme);
        Color primaryFontColor = ColorJson.returnColor(invoiceSettings.PrimaryFontColor);
        Color secondaryFontColor = ColorJson.returnColor(invoiceSettings.SecondaryFontColor);

        selectedBillStyle = invoiceSettings.BillStyle;

        float h, s, v;
        // Only the hue is kept for the slider; saturation and value of the stored theme are
        // ignored there.
        Color.RGBToHSV(colorTheme, out h, out s, out v);

        ThemePickerSlider.value = h;
        ThemeColorShow.color = colorTheme;

        this.colorTheme = colorTheme;

        PrimaryFontColorShow.color = primaryFontColor;
        SecondaryFontColorShow.color = secondaryFontColor;

        // Exact text match against the option labels; if none matches, the dropdown keeps its
        // current selection.
        for (int i = 0; i < placeOfSupplyDropdown.options.Count; i++) {
            if (placeOfSupplyDropdown.options[i].text == invoiceSettings.placeOfSupply) {
                placeOfSupplyDropdown.value = i;
                break;
            }
        }

        placeOfSupplyDropdown.RefreshShownValue();

        includePOSToggle.isOn = invoiceSettings.includePOS;
        useLogoToggle.isOn = invoiceSettings.includeLogo;

        includeBatchName.isOn = invoiceSettings.includeBatchName;

        ShowHSNCodeToggle.isOn = invoiceSettings.includeHSNCode;
        ShowExpiryDateToggle.isOn = invoiceSettings.includeExpiryDate;
        termsOfInvoiceInput.text = invoiceSettings.TermsOfInvoice;
        jurisdictionNameInput.text = invoiceSettings.jurisdictionName;
        ShowJurisdictionToggle.isOn = invoiceSettings.showJurisdiction;
        useSignatureToggle.isOn = invoiceSettings.includeSignature;
        ShowPaymentInfo.isOn = invoiceSettings.ShowPaymentInfo;
        // Both dropdowns are restored by stored index, so the value refers to an option position,
        // not to an account or style.
        BankAccountSelectDropdown.value = invoiceSettings.BankAccountShow;
        EWayBillStyle.value = invoiceSettings.EwayBillStyle;
        InvoicePrefixInput.text = invoiceSettings.BillNumberPrefix;

        // LoadImage resizes the 2 by 2 texture to the decoded image; Convert.FromBase64String
        // throws on a null or malformed logo string, ending the method here.
        Texture2D tempTexture = new Texture2D(2, 2);
        tempTexture.LoadImage(ConvertImageStringToByteArray(invoiceSettings.logoImage));
        tempTexture.Apply();

        // Fits each logo inside logoImageResolution by its longer side: with a 200 by 100 box, a
        // 400 by 100 logo gets y = (200/400)*100 = 50, giving 200 by 50, and a 100 by 400 logo
        // gets x = (100/400)*100 = 25, giving 25 by 100.
        for (int i = 0; i < logoImageShow.Length; i++) {
            logoImageShow[i].texture = tempTexture;

            if (tempTexture.width > tempTexture.height) {
                float y = ((logoImageResolution.x / tempTexture.width) * tempTexture.height);
                logoImageShow[i].GetComponent<RectTransform>().sizeDelta = new Vector2(logoImageResolution.x, y);
            } 

            if (tempTexture.height > tempTexture.width)  {
                float x = ((logoImageResolution.y / tempTexture.height) * tempTexture.width);
                logoImageShow[i].GetComponent<RectTransform>().sizeDelta = new Vector2(x, logoImageResolution.y);
            }

            if (tempTexture.height == tempTexture.width)  {
                logoImageShow[i].GetComponent<RectTransform>().sizeDelta = logoImageResolution;
            }
        }

        // From here on, each toggle change, dropdown change or finished text edit re-renders the
        // invoice preview.
        ShowHSNCodeToggle.onValueChanged.AddListener((bool a) => { UpdateInvoicePreview(); });
        ShowExpiryDateToggle.onValueChanged.AddListener((bool a) => { UpdateInvoicePreview(); });
        includePOSToggle.onValueChanged.AddListener((bool a) => { UpdateInvoicePreview(); });
        useSignatureToggle.onValueChanged.AddListener((bool a) => { UpdateInvoicePreview(); });
        useLogoToggle.onValueChanged.AddListener((bool a) => { UpdateInvoicePreview(); });
        ShowJurisdictionToggle.onValueChanged.AddListener((bool a) => { UpdateInvoicePreview(); });
        termsOfInvoiceInput.onEndEdit.AddListener((string txt) => { UpdateInvoicePreview(); });
        jurisdictionNameInput.onEndEdit.AddListener((string txt) => { UpdateInvoicePreview(); });
        includeBatchName.onValueChanged.AddListener((bool a) => { UpdateInvoicePreview(); });
        ShowPaymentInfo.onValueChanged.AddListener((bool a) => { UpdateInvoicePreview(); });
        BankAccountSelectDropdown.onValueChanged.AddListener((int a) => { UpdateInvoicePreview(); });
        InvoicePrefixInput.onEndEdit.AddListener((string a) => { UpdateInvoicePreview(); });

        // Renders once so the preview matches the restored settings.
        UpdateInvoicePreview();
    }

    /// <summary>
    /// Puts the two application toggles back to the loaded or last saved values.
    /// </summary>
    public void DiscardApplicationSettings() {
        EnableGodownsToggle.isOn = applicationSettings.enableGodowns;
        RatePerItemIncludeTax.isOn = applicationSettings.ratePerItemIncludeTax;
    }

    /// <summary>
    /// The settings are captured when the coroutine starts, before any yield, and PUT to
    /// {databaseUrl}{UserId}/Settings/InvoiceSettings.json, replacing the stored document.
    /// </summary>
    public IEnumerator SaveInvoiceSettingsAsync()
    {
        InvoiceSettings settings = new InvoiceSettings(this);
        string jsonDataString = JsonConvert.SerializeObject(settings);

        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/InvoiceSettings.json";

        using (UnityWebRequest request = UnityWebRequest.Put(url, jsonDataString))
        {
            // Marks the body as JSON for the database endpoint.
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                // The in-memory copy changes only on success, so a later Discard after a failed
                // save reverts to the previous stored values.
                invoiceSettings = settings;
                ErrorHandler.Log("Invoice Settings Saved Succesfully");
            }
            else
            {
                ErrorHandler.LogError("Failed to save settings:" + request.error);
            }
        }
    }

    /// <summary>
    /// Starts the business details save and returns at once.
    /// </summary>
    public void SaveBusinessDetailsData()
    {
        StartCoroutine(SaveBusinessDetilsDataAsync());
    }

    /// <summary>
    /// Copies the stored business details back into the input fields, dropping unsaved edits.
    /// </summary>
    public void DiscardBusinessInfo()
    {
        BusinessNameInput.text = businessDetails.BusinessName;
        BillingAddressInput.text = businessDetails.BillingAddress;
        pinCodeInput.text = businessDetails.pinCode;
        CityInput.text = businessDetails.City;
        GSTIN.text = businessDetails.GSTIN;
        PanNumber.text = businessDetails.PanNumber;
        UPIId.text = businessDetails.UPIId;
        LicenseInput.text = businessDetails.License;
        PhoneNumberInput.text = businessDetails.phoneNumber; ;
        EmailAddressInput.text = businessDetails.EmailId;
    }

    /// <summary>
    /// Captures the business inputs at the start and PUTs them to
    /// {databaseUrl}{UserId}/Settings/BusinessDetails.json, the same path LoadAllSettingsAsync
    /// reads.
    /// </summary>
    public IEnumerator SaveBusinessDetilsDataAsync()
    {
        BusinessDetails data = new BusinessDetails(this);
        string jsonDataString = JsonConvert.SerializeObject(data);

        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/BusinessDetails.json";

        using (UnityWebRequest request = UnityWebRequest.Put(url, jsonDataString))
        {
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                businessDetails = data;
                ErrorHandler.Log("Business details Saved Succesfully");
            }
            else
            {
                ErrorHandler.LogError("Failed to save business details:" + request.error);
            }
        }
    }

    /// <summary>
    /// Saves given details under a path that adds the business name between the user id and
    /// Settings: user "u1" with name "Shop" writes to .../u1/Shop/Settings/BusinessDetails.json; on
    /// success it reloads scene 0.
    /// </summary>
    public IEnumerator SaveBusinessDetilsDataAsync(BusinessDetails data)
    {
        string jsonDataString = JsonConvert.SerializeObject(data);

        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/" + data.BusinessName + "/Settings/BusinessDetails.json";

        using (UnityWebRequest request = UnityWebRequest.Put(url, jsonDataString))
        {
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                businessDetails = data;
                ErrorHandler.Log("Business details Saved Succesfully");
                // Reloading scene 0 restarts the flow from the first scene after the save.
                SceneManager.LoadSceneAsync(0);
            }
            else
            {
                ErrorHandler.LogError("Failed to save business details:" + request.error);
            }
        }
    }

    /// <summary>
    /// The settings object is built from the toggles now, before the coroutine yields.
    /// </summary>
    public void SaveApplicationSettings() {
        ApplicationSettings settings = new ApplicationSettings(this);
        StartCoroutine(SaveApplicationSettingsAsync(settings));
    }

    /// <summary>
    /// PUTs the given settings to {databaseUrl}{UserId}/Settings/ApplicationSettings.json and
    /// adopts them locally only on success.
    /// </summary>
    public IEnumerator SaveApplicationSettingsAsync(ApplicationSettings settings)
    {
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/ApplicationSettings.json";

        using (UnityWebRequest request = UnityWebRequest.Put(url, JsonConvert.SerializeObject(settings)))
        {
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success) {
                applicationSettings = settings;
                ErrorHandler.Log("Application Settings Saved Successfully");
            } else {
                ErrorHandler.LogError("Failed to save application settings:" + request.error);
            }
        }
    }

    /// <summary>
    /// Entry point for loading; the UI is filled in only once the coroutine completes.
    /// </summary>
    public void LoadAllSettings() {
        StartCoroutine(LoadAllSettingsAsync());
    }

    /// <summary>
    /// Fetches five documents one after another (business details, invoice, messaging, additional,
    /// application), each request finishing before the next is sent, then copies the results into
    /// the UI.
    /// </summary>
    IEnumerator LoadAllSettingsAsync()
    {
        // Wait until DatabaseManager is initialized
        yield return new WaitUntil(() => DatabaseManager.instance != null);

        // Wait until UserId is retrieved
        yield return new WaitUntil(() => DatabaseManager.instance.UserId != string.Empty);

        // Construct the URL to retrieve business details
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/BusinessDetails.json";

        // On failure businessDetails keeps its current value, and the profile name is set from it
        // in either case.
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // Send the GET request and await the completion
            yield return request.SendWebRequest();

            // Check if the request was successful
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Retrieve the response as a string
                string jsonResponse = request.downloadHandler.text;

                // Check if the response is not empty
                if (jsonResponse != "null" && jsonResponse != string.Empty)
                {
                    // Deserialize the JSON response into a BusinessDetails object
                    businessDetails = JsonConvert.DeserializeObject<BusinessDetails>(jsonResponse);
                }
            }
            else
            {
                // Handle errors if the request was not successful
                ErrorHandler.LogError("Failed to Load business details:" + request.error);
            }

            // Display the business name in the profile name field
            ProfileNameShow.text = businessDetails.BusinessName;
        }

        #region Retrieve Invoice Settings  

        // Construct the URL to retrieve invoice settings
        url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/InvoiceSettings.json";

        // "null", "Null" and an empty body all mean no stored invoice settings, and the default is
        // used instead.
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // Send the GET request and await the completion
            yield return request.SendWebRequest();

            // Check if the request was successful
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Retrieve the response as a string
                string jsonResponse = request.downloadHandler.text;

                // Check if the response is not empty or set to a default value
                if (jsonResponse != "null" && jsonResponse != string.Empty && jsonResponse != "Null")
                {
                    // Deserialize the JSON response into an InvoiceSettings object
                    invoiceSettings = JsonConvert.DeserializeObject<InvoiceSettings>(jsonResponse);
                }
                else
                {
                    // Set invoice settings to default values if the response is empty or default
                    invoiceSettings = defaultInvoiceSettings;
                }
            }
            else
            {
                // Handle errors if the request was not successful
                ErrorHandler.LogError("Failed to Load Invoice settings:" + request.error);
                // Falling back to the default on a failed request keeps invoiceSettings usable for
                // the Discard call at the end.
                invoiceSettings = defaultInvoiceSettings;
            }

            // If invoice settings are not null, load the profile picture and signature texture
            if (invoiceSettings != null)
            {
                // The logo is only decoded when the settings say to include it.
                if (invoiceSettings.includeLogo)
                {
                    // Convert the logo image string to a Texture2D and display it
                    Texture2D logoImageTex = new Texture2D(2, 2);
                    logoImageTex.LoadImage(ConvertImageStringToByteArray(invoiceSettings.logoImage));
                    ProfilePictureShow.texture = logoImageTex;

                    // The second profile image is optional and skipped when unassigned.
                    if (ProfilePictureShow2 != null)
                    {
                        ProfilePictureShow2.texture = logoImageTex;
                    }
                }

                // The signature texture is kept for invoice rendering; the same local name as the
                // logo is reused for a separate texture.
                if (invoiceSettings.includeSignature)
                {
                    // Convert the signature image string to a Texture2D and save it
                    Texture2D logoImageTex = new Texture2D(2, 2);
                    logoImageTex.LoadImage(ConvertImageStringToByteArray(invoiceSettings.signatureImage));
                    this.signatureTexture = logoImageTex;
                }
            }
        }

        #region Retrieve Messaging Settings

        // Messaging templates loaded here replace those set on messageSettings.
        url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/MessagingSettings.json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // Send the GET request and wait for the response
            yield return request.SendWebRequest();

            // Check if the request was successful
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Retrieve the response as a string
                string jsonResponse = request.downloadHandler.text;

                // Check if the response is not empty and not "null"
                if (jsonResponse != "null" && jsonResponse != string.Empty && jsonResponse != "Null")
                {
                    // Deserialize the JSON response into a MessagingSettings object
                    MessagingSettings settings = JsonConvert.DeserializeObject<MessagingSettings>(jsonResponse);

                    // Each template is replaced only when present, so a stored document missing
                    // one keeps the existing one.
                    if (settings.reminderMessageData != null) {
                        messageSettings.reminderMessageData = settings.reminderMessageData;
                    }

                    if (settings.documentMessageData != null) {
                        messageSettings.documentMessageData = settings.documentMessageData;
                    }
                }
            }
            else
            {
                // Handle errors if the request was not successful
                ErrorHandler.LogError("Failed to Load Invoice settings:" + request.error);
                // Assigns the default invoice settings only if they are still null at this point.
                if (invoiceSettings == null) invoiceSettings = defaultInvoiceSettings;
            }
        }

        #endregion

        #region Load Additional Settings

        // Additional settings are optional; a failed request leaves additionalSettings as it was,
        // with nothing logged.
        url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/AdditionalSettings.json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // Send the GET request and wait for the response
            yield return request.SendWebRequest();

            // Check if the request was successful
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Retrieve the response as a string
                string jsonResponse = request.downloadHandler.text;

                // Check if the response is not empty and not "null"
                if (jsonResponse != null && jsonResponse != "null")
                {
                    // Deserialize the JSON response into an AdditionalSettings object
                    additionalSettings = JsonConvert.DeserializeObject<AdditionalSettings>(jsonResponse);
                }
            }
        }

        #endregion

        #region Retrieve Application Settings
        // Application settings come last; a failed request leaves the current applicationSettings
        // unchanged.
        url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Settings/ApplicationSettings.json";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // Send the GET request and wait for the response
            yield return request.SendWebRequest();

            // Check if the request was successful
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Retrieve the response as a string
                string jsonResponse = request.downloadHandler.text;

                // Check if the response is not empty and not "null"
                if (jsonResponse != null && jsonResponse != "null")
                {
                    // Deserialize the JSON response into a Application Settings object
                    applicationSettings = JsonConvert.DeserializeObject<ApplicationSettings>(jsonResponse);
                }
                else {
                    // A "null" body means nothing is stored yet, so fresh settings with godowns
                    // disabled are used.
                    applicationSettings = new ApplicationSettings();
                    applicationSettings.enableGodowns = false;
                }
            }
        }

        #endregion

        #endregion

        // The flag is set before the Discard calls, which copy the loaded values into the inputs;
        // DiscardInvoiceSettings also renders the first preview.
        SettingsLoaded = true;
        DiscardBusinessInfo();
        DiscardInvoiceSettings();
        DiscardApplicationSettings();
    }

    /// <summary>
    /// Pushes the current colours onto every template text and image each physics step;
    /// themeColor2Images take the secondary font colour, not the theme colour.
    /// </summary>
    private void FixedUpdate()
    {
        for (int i = 0; i < primaryFonts.Length; i++) {
            primaryFonts[i].color = primaryFontColor;
        }

        for (int i = 0; i < secondaryFonts.Length; i++) {
            secondaryFonts[i].color = secondaryFontColor;
        }

        for (int i = 0; i < themeColorImages.Length; i++) {
            themeColorImages[i].color = colorTheme;
        }

        for (int i = 0; i < themeColor2Images.Length; i++) {
            themeColor2Images[i].color = secondaryFontColor;
        }
    }

    /// <summary>
    /// Derives the palette from one picked colour: pure red (1,0,0) gives a theme tint of Lerp
    /// toward white by 0.8 = (1,0.8,0.8), a secondary font of Lerp toward black by 0.5 = (0.5,0,0),
    /// and black primary text, while the swatch shows the raw red.
    /// </summary>
    public void OnColorThemeChanged(Color color) {
        PrimaryFontColorShow.color = Color.black;

        colorTheme = Color.Lerp(color, Color.white, 0.8f);
        ThemeColorShow.color = color;
        SecondaryFontColorShow.color = Color.Lerp(color, Color.black, 0.5f);

        primaryFontColor = PrimaryFontColorShow.color;
        secondaryFontColor = SecondaryFontColorShow.color;

        UpdateInvoicePreview();
    }

    /// <summary>
    /// Deletes the stored login information file if present, so the next login starts fresh, then
    /// loads scene 0.
    /// </summary>
    public void LogOut() {
        string path = Application.persistentDataPath + "/logininformation.infix";
        if (File.Exists(path)) {
            File.Delete(path);
        }

        SceneManager.LoadScene(0);
    }


    /// <summary>
    /// Opens a PNG file picker; the callback only acts when the returned path names an existing
    /// file, then shows the path, loads the image and aspect-fits it in every logo slot as
    /// DiscardInvoiceSettings does.
    /// </summary>
    public void UploadLogo() {
        BrowserProperties propeties = new BrowserProperties();
        propeties.filter = "png files (*.png)|*.png";
        propeties.filterIndex = 0;

        new FileBrowser().OpenFileBrowser(propeties, result => { 
            string path = result;

            if (File.Exists(path)) {
                logoLocationText.text = path;
                // Create a new Texture2D
                Texture2D loadedTexture = new Texture2D(2, 2);

                // Read the image data from the file
                byte[] imageData = File.ReadAllBytes(path);

                // Load the image data into the Texture2D
                loadedTexture.LoadImage(imageData);

                for (int i = 0; i < logoImageShow.Length; i++) {
                    logoImageShow[i].texture = loadedTexture;

                    if (loadedTexture.width > loadedTexture.height)  {
                        float y = ((logoImageResolution.x / loadedTexture.width) * loadedTexture.height);
                        logoImageShow[i].GetComponent<RectTransform>().sizeDelta = new Vector2(logoImageResolution.x, y);
                    }

                    if (loadedTexture.height > loadedTexture.width)  {
                        float x = ((logoImageResolution.y / loadedTexture.height) * loadedTexture.width);
                        logoImageShow[i].GetComponent<RectTransform>().sizeDelta = new Vector2(x, logoImageResolution.y);
                    }

                    if (loadedTexture.height == loadedTexture.width)  {
                        logoImageShow[i].GetComponent<RectTransform>().sizeDelta = logoImageResolution;
                    }
                }

                // Re-renders so the preview shows the new logo.
                UpdateInvoicePreview();
            }
        });
    }

    /// <summary>
    /// Same picker flow as the logo, but the loaded image is stored in signatureTexture and only
    /// the preview is refreshed.
    /// </summary>
    public void UploadSignature() {
        BrowserProperties propeties = new BrowserProperties();
        propeties.filter = "png files (*.png)|*.png";
        propeties.filterIndex = 0;

        new FileBrowser().OpenFileBrowser(propeties, result => { 
            string path = result;

            if (File.Exists(path)) {
                signatureLocationText.text = path;
                // Create a new Texture2D
                Texture2D loadedTexture = new Texture2D(2, 2);

                // Read the image data from the file
                byte[] imageData = File.ReadAllBytes(path);

                // Load the image data into the Texture2D
                loadedTexture.LoadImage(imageData);

                signatureTexture = loadedTexture;
                UpdateInvoicePreview();
            }
        });
    }

    /// <summary>
    /// Base64 encoding used to store logo and signature images as text in the settings JSON.
    /// </summary>
    public static string ConvertImageToBase64(byte[] imageBytes)
    {
        return Convert.ToBase64String(imageBytes);
    }

    /// <summary>
    /// Inverse of ConvertImageToBase64; Convert.FromBase64String throws on null or malformed input.
    /// </summary>
    public static byte[] ConvertImageStringToByteArray(string imageString)
    {
        return Convert.FromBase64String(imageString);
    }

    /// <summary>
    /// Activates the given panel and deactivates every other one; if the object is not in
    /// SettingsPages, all of them are hidden and it is left as it was.
    /// </summary>
    public void OpenSettingsPage(GameObject go)
    {
        foreach (var item in SettingsPages)
        {
            if (item == go)
            {
                go.SetActive(true);
                continue;
            }
            else
            {
                item.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each button's first child marks it as selected; only the given button's marker stays active,
    /// so every button needs at least one child.
    /// </summary>
    public void ChooseSettingsButton(Button button)
    {
        foreach (Button item in settingButtons)
        {
            if (item == button)
            {
                item.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                item.transform.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Opens the editor on the reminder template and shows only the reminder panel.
    /// </summary>
    public void EditReminderMessage() {
        messageEditor.OpenTemplate(messageSettings.reminderMessageData);
        reminderMessageShowPanel.SetActive(true);
        DocumentMessageShowPanel.SetActive(false);
    }

    /// <summary>
    /// Opens the editor on the document template and shows only the document panel.
    /// </summary>
    public void EditDocumentMessage() {
        messageEditor.OpenTemplate(messageSettings.documentMessageData);
        reminderMessageShowPanel.SetActive(false);
        DocumentMessageShowPanel.SetActive(true);
    }

    /// <summary>
    /// Serializable so the place-of-supply list can be filled in the inspector; the code is shown
    /// next to the state name in the dropdown.
    /// </summary>
    [System.Serializable]
    public struct PlaceOfSupplyData {
        public string StateName;
        public string code;
    }

    public struct personalInfo
    {
        public string BusinessName;
        public string address;
        public string GstinNumber;
        public string UPI;
    }
}
