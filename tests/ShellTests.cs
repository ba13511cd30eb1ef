/*
 * Exercises the app shell end to end through the App harness: each test drives it with "set" and
 * "call" command strings, reads fields back as text through Show, and reads the database through
 * Db. Shared state comes from outside the app: Put writes JSON straight into the database as if
 * another device had, and PublishRelease lays out the files the update host serves. Sign-in state
 * lives in files under PersistentData, so several tests check that those files appear or vanish.
 * Most tests need SignedInWithBusiness first, because the database paths they check hang under the
 * user id and the business name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// Area A: start, sign-in, businesses, settings, app lock, roles, self-updater.
public class ShellTests
{
    /// <summary>
    /// Business name used as the second path segment under the user id, so every business's data
    /// lives at "uid/Sharma Traders/...".
    /// </summary>
    const string Biz = "Sharma Traders";

    /// <summary>
    /// Tests look for a message by substring in the error panel's text, since several messages may
    /// be on the panel together.
    /// </summary>
    static string Toasts(App app) => app.Show("ApplicationManager.ErrorPanel");
    static string Uid(App app) => app.Show("BusinessManager.userid");
    /// <summary>
    /// Root of the signed-in business's data, e.g. "abc/Sharma Traders" for user id "abc"; while
    /// signed out Uid is "" and this becomes "/Sharma Traders".
    /// </summary>
    static string U(App app) => Uid(app) + "/" + Biz;

    // What another device or an earlier session left in the database.
    static void Put(string path, string json)
    {
        // Send is the synchronous HttpClient call, so the data is stored before the test goes on
        // to its next app command.
        using var http = new HttpClient();
        // PUT replaces the whole node at the path, which is why the seeded settings and
        // permissions are written as complete objects.
        var request = new HttpRequestMessage(HttpMethod.Put, Player.Scene.Server.BaseUrl + "/" + path + ".json") { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        request.Headers.Add("X-Forwarded-Host", "records-store.example");
        // A non-success status throws here, so seeding that fails stops the test at once rather
        // than showing up later as a wrong field.
        http.Send(request).EnsureSuccessStatusCode();
    }

    // The release the update host serves: DownloadInfo and a zip holding Data/release.txt.
    static void PublishRelease(string version)
    {
        string dir = Path.Combine(Player.Scene.Server.FilesDir, "LedgerFlo");
        Directory.CreateDirectory(dir);
        // The version is inserted into the JSON text unescaped, so it must be a plain string such
        // as "1.1.0".
        File.WriteAllText(Path.Combine(dir, "DownloadInfo.json"), "{\"DownloadUrl32\":\"https://updates.example/LedgerFlo/LedgerFlo32.zip\",\"DownloadUrl64\":\"https://updates.example/LedgerFlo/LedgerFlo64.zip\",\"version\":\"" + version + "\"}");
        // Create mode opens the zip as a new file, so it must not already exist in FilesDir.
        using var zip = ZipFile.Open(Path.Combine(dir, "LedgerFlo64.zip"), ZipArchiveMode.Create);
        // The writer is declared after the archive, so it is disposed first and its text is
        // flushed into the entry before the archive is finished.
        using var w = new StreamWriter(zip.CreateEntry("Data/release.txt").Open());
        w.Write("LedgerFlo " + version);
    }

    /// <summary>
    /// The install folder is taken to be the parent of PersistentData: a PersistentData of /x/y
    /// gives /x, where the updater must unpack Data/release.txt.
    /// </summary>
    static string InstallFolder(App app) => Path.GetDirectoryName(app.PersistentData);

    [Fact]
    public void StartSetsFinancialYearAndWritesPathForTheUpdater()
    {
        using var app = new App();
        var now = DateTime.Now;
        // The financial year starts in April: in months 4 to 12 of year Y it began in Y, in months
        // 1 to 3 it began in Y-1.
        int first = now.Month > 3 ? now.Year : now.Year - 1;
        // The label is the first year, a dash, then the next year modulo 100, so a year starting
        // in Y reads "Y-" followed by the last two digits of Y+1.
        Assert.Equal(first + "-" + (first + 1) % 100, app.Show("ApplicationManager.financialYear"));
        var path = JObject.Parse(File.ReadAllText(Path.Combine(app.PersistentData, "path.txt")));
        Assert.Equal(InstallFolder(app), (string)path["softwarePath"]);
        // Only a 64-bit zip is published by PublishRelease, which matches the architecture
        // recorded here.
        Assert.Equal(64, (int)path["architecture"]);
    }

    [Fact]
    public void UpdateCheckShowsTheLogAndUpdateRunsTheUpdater()
    {
        using var app = new App();
        // VersionInfo in the database carries the version and log the update check compares
        // against; the release files are published separately.
        Put("VersionInfo", "{\"version\":\"1.1.0\",\"updateLog\":\"GSTR-1 export\"}");
        PublishRelease("1.1.0");
        // The update panel must be hidden before the check, so the later "active" shows the check
        // itself opened it.
        Assert.StartsWith("inactive", app.Show("ApplicationManager.UpdateAvailableCanvas"));
        app.Run("call ApplicationManager.CheckForUpdate");
        Assert.StartsWith("active", app.Show("ApplicationManager.UpdateAvailableCanvas"));
        Assert.Equal("GSTR-1 export", app.Show("ApplicationManager.UpdatelogShow"));

        // UpdateApplication returns before the new release is on disk.
        app.Run("call ApplicationManager.UpdateApplication");
        string release = Path.Combine(InstallFolder(app), "Data", "release.txt");
        // Polls every 200 ms for up to 90 seconds; if the file never appears, ReadAllText below
        // throws rather than the assertion failing.
        for (var watch = Stopwatch.StartNew(); !File.Exists(release) && watch.Elapsed.TotalSeconds < 90;) Thread.Sleep(200);
        Assert.Equal("LedgerFlo 1.1.0", File.ReadAllText(release));
    }

    [Fact]
    public void SameVersionShowsNoUpdate()
    {
        using var app = new App();
        // Writing the running build's own version means the check finds nothing newer and the
        // panel stays hidden.
        Put("VersionInfo", "{\"version\":\"" + UnityEngine.Application.version + "\",\"updateLog\":\"-\"}");
        app.Run("call ApplicationManager.CheckForUpdate");
        Assert.StartsWith("inactive", app.Show("ApplicationManager.UpdateAvailableCanvas"));
    }

    [Fact]
    public void ZoomIsClampedSavedAndRestoredAtStart()
    {
        using var app = new App();
        app.Run("call ApplicationManager.ZoomUI true", "call ApplicationManager.ZoomUI true");
        // Two zoom-in steps end at a scale factor of 1.2.
        Assert.Equal("1.2", app.Show("ApplicationManager.UICanvases[0].scaleFactor"));
        app.Run("set ApplicationManager.UIScaleInput 500", "call ApplicationManager.ChangeUIScale");
        // An entry of 500 is clamped to 260, the largest scale the input keeps.
        Assert.Equal("260", app.Show("ApplicationManager.UIScaleInput"));
        app.Run("call ApplicationManager.SwitchBusiness");
        Assert.Equal("260", app.Show("ApplicationManager.UIScaleInput"));
        // The input holds a percentage and the canvases divide it by 100: 260 gives a scale factor
        // of 2.6, still in force after SwitchBusiness.
        Assert.Equal("2.6", app.Show("ApplicationManager.UICanvases[0].scaleFactor"));
    }

    [Theory]
    [InlineData("wrong1", "Sign in failed: INVALID_PASSWORD")]
    [InlineData("", "Enter your email and password")]
    public void SignInWithAMistakeIsRefused(string password, string toast)
    {
        using var app = new App();
        // Signing in first means the failed attempt below must also leave the user id empty and
        // the login file absent after LogOut.
        app.SignedInWithBusiness();
        app.Run("call ApplicationManager.LogOut", "set FirebaseAuthentication.Email owner@sharma.in",
            "set FirebaseAuthentication.Password " + password, "call FirebaseAuthentication.SignIn");
        Assert.Contains(toast, Toasts(app));
        // A refused sign-in leaves the user id empty.
        Assert.Equal("", Uid(app));
        // The login file is written only on a successful sign-in.
        Assert.False(File.Exists(Path.Combine(app.PersistentData, "logininformation.infix")));
    }

    [Theory]
    [InlineData("ApplicationManager")]
    [InlineData("SettingsPage")]
    public void LogOutForgetsTheLogin(string page)
    {
        using var app = new App();
        app.SignedInWithBusiness();
        Assert.True(File.Exists(Path.Combine(app.PersistentData, "logininformation.infix")));
        // Both pages expose a LogOut, and each must delete the saved login and clear the user id
        // in both managers.
        app.Run("call " + page + ".LogOut");
        Assert.False(File.Exists(Path.Combine(app.PersistentData, "logininformation.infix")));
        Assert.Equal("", Uid(app));
        Assert.Equal("", app.Show("DatabaseManager.UserId"));
        Assert.StartsWith("active", app.Show("FirebaseAuthentication.LoginPanel"));
    }

    [Fact]
    public void FreePlanAllowsOneBusiness()
    {
        using var app = new App();
        // A fresh sign-up has no business yet, so the first OpenBusinessPage opens the
        // add-business panel.
        app.Run("set FirebaseAuthentication.Email owner@sharma.in", "set FirebaseAuthentication.Password secret1", "call FirebaseAuthentication.SignUp",
            "call AddBusinessButton.OpenBusinessPage");
        Assert.StartsWith("active", app.Show("BusinessManager.AddBusinessPanel"));
        app.Run("set BusinessManager.BusinessName " + Biz, "set BusinessManager.GstinNumber 27ABCDE1234F1Z5", "set BusinessManager.Address Pune",
            "call BusinessManager.AddBusinessButton");
        Assert.StartsWith("inactive", app.Show("BusinessManager.AddBusinessPanel"));
        // The Address input is stored under BusinessDetails as BillingAddress.
        Assert.Equal("Pune", (string)app.Db(U(app) + "/Settings/BusinessDetails/BillingAddress"));

        // With one business already added, the free plan refuses a second: the panel stays closed
        // and the plan message is shown.
        app.Run("call AddBusinessButton.OpenBusinessPage");
        Assert.StartsWith("inactive", app.Show("BusinessManager.AddBusinessPanel"));
        Assert.Contains("Your current plan supports upto 1. You can upgrade the plan to add more businesses", Toasts(app));
    }

    [Fact]
    public void SwitchBusinessOpensTheOther()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        // A second business is seeded under the same user id, so the business list offers two
        // buttons.
        Put(Uid(app) + "/Gupta Stores/Settings/BusinessDetails", "{\"BusinessName\":\"Gupta Stores\",\"GSTIN\":\"07AAACG1234K1Z2\"}");
        app.Run("call ApplicationManager.SwitchBusiness");
        // After SwitchBusiness no business is open until a button is chosen, so the database user
        // id is empty.
        Assert.Equal("", app.Show("DatabaseManager.UserId"));
        // Single throws unless exactly one button carries this name, so a missing or repeated
        // Gupta Stores button fails the test here.
        Engine.AllComponents().OfType<BusinessesButton>().Single(b => b.BusinessName == "Gupta Stores").SetUserId();
        Engine.Settle();
        // Choosing the button makes the database path "uid/Gupta Stores", and the settings page
        // then shows that business's GSTIN.
        Assert.Equal(Uid(app) + "/Gupta Stores", app.Show("DatabaseManager.UserId"));
        Assert.Equal("07AAACG1234K1Z2", app.Show("SettingsPage.GSTIN"));
    }

    [Fact]
    public void SettingsAreLoadedIntoThePage()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        // A 40 by 20 blank texture encoded as PNG serves as both logo and signature; its width of
        // 40 is checked once it is loaded back.
        var logo = new UnityEngine.Texture2D(40, 20);
        string png = Convert.ToBase64String(logo.EncodeToPNG());
        // The settings node is written whole, covering each settings section the page loads.
        Put(U(app) + "/Settings", "{\"BusinessDetails\":{\"BusinessName\":\"" + Biz + "\",\"City\":\"Pune\",\"GSTIN\":\"27ABCDE1234F1Z5\"},"
            + "\"InvoiceSettings\":{\"placeOfSupply\":\"Gujarat, Code:24\",\"includeLogo\":true,\"logoImage\":\"" + png + "\",\"signatureImage\":\"" + png + "\","
            + "\"BillNumberPrefix\":\"ST-\",\"BillStyle\":1,\"EwayBillStyle\":1,\"ColorTheme\":{\"r\":1,\"g\":0.9,\"b\":0.8},\"PrimaryFontColor\":{\"r\":0,\"g\":0,\"b\":0},\"SecondaryFontColor\":{\"r\":0.5,\"g\":0.2,\"b\":0}},"
            + "\"MessagingSettings\":{\"reminderMessageData\":{\"type\":0,\"variables\":[\"CustomerName\"],\"message\":\"Hello {CustomerName}\"}},"
            + "\"ApplicationSettings\":{\"enableGodowns\":true,\"ratePerItemIncludeTax\":true}}");
        // Reopening the business makes the settings page load the seeded node.
        app.Run("call ApplicationManager.SwitchBusiness", "call BusinessesButton.SetUserId");
        Assert.Equal("True", app.Show("SettingsPage.SettingsLoaded"));
        Assert.Equal(Biz, app.Show("SettingsPage.ProfileNameShow"));
        Assert.Equal("Pune", app.Show("SettingsPage.CityInput"));
        // Only the end of the dropdown's text is checked, the part after a space that must be the
        // stored place of supply.
        Assert.EndsWith(" Gujarat, Code:24", app.Show("SettingsPage.placeOfSupplyDropdown"));
        Assert.Equal("ST-", app.Show("SettingsPage.InvoicePrefixInput"));
        Assert.Equal("40", app.Show("SettingsPage.ProfilePictureShow.texture.width"));
        Assert.Equal(("True", "True"), (app.Show("SettingsPage.EnableGodownsToggle"), app.Show("SettingsPage.RatePerItemIncludeTax")));
        // The same style number 1 reads back as "1" for bills and as "1 Small" for e-way bills.
        Assert.Equal(("1", "1 Small"), (app.Show("SettingsPage.selectedBillStyle"), app.Show("SettingsPage.EWayBillStyle")));
        Assert.Equal("1684", app.Show("SettingsPage.invoicePreviewShow.texture.height"));  // the Tally style previewed
        Assert.Equal("Hello {CustomerName}", app.Show("SettingsPage.messageSettings.reminderMessageData.message"));
    }

    [Fact]
    public void BusinessDetailsAreSaved()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        // Fields are set on the page and saved in one call; the stored keys differ from the input
        // names, such as pinCode, License and EmailId.
        app.Run("set SettingsPage.BillingAddressInput 12 MG Road", "set SettingsPage.pinCodeInput 411001", "set SettingsPage.CityInput Pune",
            "set SettingsPage.GSTIN 27ABCDE1234F1Z5", "set SettingsPage.UPIId sharma@upi", "set SettingsPage.PanNumber ABCDE1234F",
            "set SettingsPage.LicenseInput DL-2024-1", "set SettingsPage.PhoneNumberInput 9876543210", "set SettingsPage.EmailAddressInput owner@sharma.in",
            "call SettingsPage.SaveBusinessDetailsData");
        var saved = app.Db(U(app) + "/Settings/BusinessDetails");
        // The business name is stored with the details although no input for it is set.
        Assert.Equal(Biz, (string)saved["BusinessName"]);
        Assert.Equal("411001", (string)saved["pinCode"]);
        Assert.Equal("sharma@upi", (string)saved["UPIId"]);
        Assert.Equal("DL-2024-1", (string)saved["License"]);
        Assert.Equal("owner@sharma.in", (string)saved["EmailId"]);
        Assert.Contains("Business details Saved Succesfully", Toasts(app));
    }

    [Fact]
    public void InvoiceDesignIsPreviewedAndSaved()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        string logo = Path.Combine(app.PersistentData, "logo.png");
        // A 64 by 32 PNG is written as the logo, and FileBrowser.nextPath hands its path to
        // UploadLogo in place of a file dialog.
        File.WriteAllBytes(logo, new UnityEngine.Texture2D(64, 32).EncodeToPNG());
        app.Run("set SettingsPage.placeOfSupplyDropdown Maharashtra, Code:27", "set SettingsPage.includePOSToggle true", "set SettingsPage.ShowHSNCodeToggle true",
            "set SettingsPage.termsOfInvoiceInput Goods once sold will not be taken back", "set SettingsPage.InvoicePrefixInput ST-",
            "set SettingsPage.useLogoToggle true", "set FileBrowser.nextPath " + logo, "call SettingsPage.UploadLogo");
        string pdf = Path.Combine(app.PersistentData, "Bills", "20250401103000000.pdf");
        // Uploading the logo redraws the preview, which writes a PDF bill to this path.
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));
        Assert.Equal("1684", app.Show("SettingsPage.invoicePreviewShow.texture.height"));

        app.Run("call SettingsPage.SaveInvoiceSettingsData");
        var saved = app.Db(U(app) + "/Settings/InvoiceSettings");
        Assert.Equal("Maharashtra, Code:27", (string)saved["placeOfSupply"]);
        Assert.True((bool)saved["includeHSNCode"] && (bool)saved["includeLogo"]);
        Assert.Equal("ST-", (string)saved["BillNumberPrefix"]);
        Assert.Equal("Goods once sold will not be taken back", (string)saved["TermsOfInvoice"]);
        var savedLogo = new UnityEngine.Texture2D(2, 2);
        // The logo is stored as base64 PNG; decoding and loading it back with width 64 shows the
        // uploaded file was saved, not a default.
        Assert.True(savedLogo.LoadImage(Convert.FromBase64String((string)saved["logoImage"])));
        Assert.Equal(64, savedLogo.width);
    }

    [Fact]
    public void ChoosingAStyleRedrawsThePreview()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        string pdf = Path.Combine(app.PersistentData, "Bills", "20250401103000000.pdf");
        // The previous preview bill is deleted first, so the %PDF check below proves choosing the
        // style wrote a fresh one.
        File.Delete(pdf);
        // The units the products page holds (its inspector list), which the Tally style prints.
        app.Run("set AddProduct.quantityTypeList [{\"QuantityName\":\"Numbers\",\"shortForm\":\"Nos\"}]");
        // Clicking a style button with StyleId 1 selects style 1 and redraws the preview.
        app.Run("set BillStyleSelect.StyleId 1", "call BillStyleSelect.OnClick");
        Assert.Equal("1", app.Show("SettingsPage.selectedBillStyle"));
        Assert.StartsWith("%PDF", File.ReadAllText(pdf));
        app.Run("call SettingsPage.SaveInvoiceSettingsData");
        Assert.Equal(1, (int)app.Db(U(app) + "/Settings/InvoiceSettings/BillStyle"));
    }

    [Fact]
    public void UnlistedCustomStyleIsHidden()
    {
        using var app = new App();
        // A custom style that appears in no list hides its own button, so it reads inactive.
        app.Run("set BillStyleSelect.isCustomBillStyle true");
        Assert.StartsWith("inactive", app.Show("BillStyleSelect"));
    }

    [Fact]
    public void ApplicationSettingsAreSaved()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        app.Run("set SettingsPage.EnableGodownsToggle true", "set SettingsPage.RatePerItemIncludeTax true", "call SettingsPage.SaveApplicationSettings");
        // Comparing the JSON text means the node must hold exactly these two keys in this order;
        // any extra key fails the test.
        Assert.Equal(new JObject { ["enableGodowns"] = true, ["ratePerItemIncludeTax"] = true }.ToString(), app.Db(U(app) + "/Settings/ApplicationSettings").ToString());
        Assert.Contains("Application Settings Saved Successfully", Toasts(app));
    }

    [Theory]
    [InlineData("EditReminderMessage", "reminderMessageData", 0, "Namaste {CustomerName}, {Amount} is due since {DueDate}.")]
    [InlineData("EditDocumentMessage", "documentMessageData", 1, "Your bill {InvoiceNumber} from {BusinessName}")]
    public void MessageTemplateIsSaved(string edit, string node, int type, string message)
    {
        using var app = new App();
        app.SignedInWithBusiness();
        // Each Edit call opens the template editor on its own node, prefilled with a default that
        // starts "Dear {CustomerName}" and lists CustomerName as a variable.
        app.Run("call SettingsPage." + edit);
        Assert.StartsWith("Dear {CustomerName}", app.Show("MessageTemplateEditor.MessageInput"));
        Assert.Contains("CustomerName", app.Show("MessageTemplateEditor.variablesHolder"));
        app.Run("set MessageTemplateEditor.MessageInput " + message, "call MessageTemplateEditor.SaveTemplate");
        var saved = app.Db(U(app) + "/Settings/MessagingSettings/" + node);
        // The reminder template is stored with type 0 and the document template with type 1.
        Assert.Equal(type, (int)saved["type"]);
        Assert.Equal(message, (string)saved["message"]);
        // The variables list keeps CustomerName after the message is replaced.
        Assert.Contains("CustomerName", saved["variables"].Values<string>());
        Assert.Contains("Template saved successfully", Toasts(app));
    }

    [Fact]
    public void AppLockLocksWhenIdleAndUnlocks()
    {
        using var app = new App();
        string lockFile = Path.Combine(app.PersistentData, "applock.infix");
        app.Run("call AppLock.openPasswordPage", "set AppLock.setupPasswordInput 4321", "set AppLock.setupConfirmPasswordInput 4321", "call AppLock.SetupAppLock");
        // The lock file holds the hashed password as plain text, so it is compared with
        // HashPassword's result.
        Assert.Equal(AppLock.HashPassword("4321"), File.ReadAllText(lockFile));
        Assert.Equal("False", app.Show("AppLock.PasswordPage.activeSelf"));
        // After 250 frames with no input the app locks itself and shows the password page.
        app.Run("frames 250");
        Assert.Equal("True", app.Show("AppLock.PasswordPage.activeSelf"));
        // A wrong password keeps the page open and shows the error.
        app.Run("set AppLock.loginPasswordInput 1111", "call AppLock.Login");
        Assert.Equal("True", app.Show("AppLock.PasswordPage.activeSelf"));
        Assert.Contains("Entered password is incorrect", Toasts(app));
        app.Run("set AppLock.loginPasswordInput 4321", "call AppLock.Login");
        Assert.Equal("False", app.Show("AppLock.PasswordPage.activeSelf"));

        app.Run("call AppLock.openPasswordPage", "set AppLock.cp_CurrentPasswordInput 4321", "set AppLock.cp_NewPasswordInput 9999",
            "set AppLock.cp_confirmnewPasswordInput 9999", "call AppLock.ChangeAppLock");
        // Changing the password needs the current one and rewrites the file with the new hash.
        Assert.Equal(AppLock.HashPassword("9999"), File.ReadAllText(lockFile));
        // Removing the lock deletes the file, and the 250 frames show that no lock or setup prompt
        // follows.
        app.Run("call AppLock.openPasswordPage", "set AppLock.cp_CurrentPasswordInput 9999", "call AppLock.RemoveAppLock", "frames 250");
        Assert.False(File.Exists(lockFile));
        Assert.Equal("False", app.Show("AppLock.PasswordPage.activeSelf"));
        Assert.DoesNotContain("Please setup applock", Toasts(app));
    }

    [Fact]
    public void ForgotAppLockSignsOut()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        app.Run("call AppLock.openPasswordPage", "set AppLock.setupPasswordInput 4321", "set AppLock.setupConfirmPasswordInput 4321", "call AppLock.SetupAppLock",
            "call AppLock.ForgotAppLock");
        Assert.False(File.Exists(Path.Combine(app.PersistentData, "applock.infix")));
        Assert.False(File.Exists(Path.Combine(app.PersistentData, "logininformation.infix")));
        Assert.Equal("", Uid(app));
    }

    [Theory]
    [InlineData("set AppLock.setupPasswordInput 4321|set AppLock.setupConfirmPasswordInput 4312|call AppLock.SetupAppLock", "Both passwords does not match please try again")]
    [InlineData("call AppLock.SetupAppLock", "Please enter password")]
    [InlineData("set AppLock.cp_CurrentPasswordInput 1111|call AppLock.ChangeAppLock", "current password is incorrect")]
    [InlineData("set AppLock.cp_CurrentPasswordInput 1111|call AppLock.RemoveAppLock", "Current password is incorrect")]
    public void AppLockMistakesAreRefused(string commands, string toast)
    {
        using var app = new App();
        string lockFile = Path.Combine(app.PersistentData, "applock.infix");
        // Nothing has written PersistentData yet in this test, and WriteAllText throws if the
        // folder does not exist.
        Directory.CreateDirectory(app.PersistentData);
        File.WriteAllText(lockFile, AppLock.HashPassword("4321"));
        app.Run("call AppLock.openPasswordPage");
        // Each case is one string split on '|' into separate commands run in order.
        app.Run(commands.Split('|'));
        Assert.Contains(toast, Toasts(app));
        // Every refused step leaves the stored hash unchanged.
        Assert.Equal(AppLock.HashPassword("4321"), File.ReadAllText(lockFile));
    }

    [Fact]
    public void RoleIsSavedWithItsPermissions()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        // Two toggles are switched on and the role is stored under its name.
        app.Run("set UserRoles.RoleName Cashier", "set UserRoles.SalesToggle true", "set UserRoles.MessagingToggle true", "call UserRoles.MakeRole");
        var role = app.Db(U(app) + "/UserRoles/Cashier");
        // The Sales toggle is stored under the key Billing; permission values are the strings
        // "True" and "False".
        Assert.Equal("True", (string)role["Billing"]);
        Assert.Equal("True", (string)role["Messaging"]);
        // The other six permissions of the role are stored as "False".
        Assert.Equal(6, role.Values<JProperty>().Count(p => (string)p.Value == "False"));
    }

    [Fact]
    public void UserPermissionsAreShownAndChanged()
    {
        using var app = new App();
        app.SignedInWithBusiness();
        // The user's name and permissions are seeded under Users/emp1.
        Put(U(app) + "/Users/emp1", "{\"UserDetails\":{\"username\":\"ravi\"},\"Permissions\":{\"Billing\":\"True\",\"InventoryManagement\":\"False\","
            + "\"Accounting\":\"False\",\"ManageParty\":\"True\",\"Employees\":\"False\",\"User\":\"False\",\"Messaging\":\"False\",\"Settings\":\"False\"}}");
        // The profile's toggles as the prefab holds them: on.
        app.Run("set UserProfile.InventoryToggle true", "set UserProfile.SalesToggle true", "set UserProfile.Userid emp1",
            "call UserProfile.FetchUsername", "call UserProfile.FetchPermission");
        // FetchUsername reads UserDetails/username into the profile.
        Assert.Equal("ravi", app.Show("UserProfile.Username"));
        Assert.Equal("True", app.Show("UserProfile.SalesToggle"));
        // ManageParty drives the Customer toggle.
        Assert.Equal("True", app.Show("UserProfile.CustomerToggle"));
        // The toggles are switched on before fetching, so an off one shows the stored "False"
        // overwrote it.
        Assert.Equal("False", app.Show("UserProfile.InventoryToggle"));
        // Sending writes the profile's toggles back: Accounting becomes True while the fetched
        // values are kept.
        app.Run("set UserProfile.AccountingToggle true", "call UserProfile.SendPermissionsFunction");
        var saved = app.Db(U(app) + "/Users/emp1/Permissions");
        Assert.Equal("True", (string)saved["Accounting"]);
        Assert.Equal("False", (string)saved["InventoryManagement"]);
        Assert.Equal("True", (string)saved["Billing"]);
        Put(U(app) + "/Users/staff02/Permissions", "{\"Billing\":\"False\",\"InventoryManagement\":\"True\",\"Accounting\":\"False\",\"ManageParty\":\"False\","
            + "\"Employees\":\"False\",\"User\":\"True\",\"Messaging\":\"False\",\"Settings\":\"True\"}");
        // Fetching for a second user replaces every toggle with that user's stored permissions.
        app.Run("set UserProfile.Userid staff02", "call UserProfile.FetchPermission");
        Assert.Equal(("True", "True", "True", "False"), (app.Show("UserProfile.SettingsToggle"), app.Show("UserProfile.UserToggle"), app.Show("UserProfile.InventoryToggle"), app.Show("UserProfile.SalesToggle")));
    }

    [Fact]
    public void UpdaterExtractsTheReleaseIntoTheInstallFolder()
    {
        using var app = new App();
        PublishRelease("1.2.0");
        // Loading the Updater scene downloads the published release and unpacks it into the
        // install folder.
        SceneManager.LoadScene("Updater");
        Engine.Settle();
        Assert.Equal("LedgerFlo 1.2.0", File.ReadAllText(Path.Combine(InstallFolder(app), "Data", "release.txt")));
        Assert.Equal("Version 1.2.0", app.Show("DownloadHandler.versionShow"));
        // The success popup opens once extraction is done.
        Assert.StartsWith("active", app.Show("DownloadHandler.SuccefulPop"));
        // Scene 0 is loaded again and settled before the app is disposed.
        SceneManager.LoadScene(0);
        Engine.Settle();
    }
}
