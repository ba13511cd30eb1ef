/*
 * Scripted set and call commands check that signing back in restores the signed-up user id, and
 * that adding and selecting a business scopes the database path to it.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void SignUpSignInAddAndSwitchBusiness()
    {
        using var app = new App();
        app.Run("set FirebaseAuthentication.Email owner@sharma.in", "set FirebaseAuthentication.Password secret1", "call FirebaseAuthentication.SignUp");
        // Later sign-in and path assertions compare against this uid.
        string uid = app.Show("BusinessManager.userid");
        Assert.False(string.IsNullOrEmpty(uid));

        app.Run("call ApplicationManager.LogOut", "set FirebaseAuthentication.Email owner@sharma.in",
            "set FirebaseAuthentication.Password secret1", "call FirebaseAuthentication.SignIn");
        Assert.Equal(uid, app.Show("BusinessManager.userid"));

        app.Run("set BusinessManager.BusinessName Sharma Traders", "set BusinessManager.GstinNumber 27ABCDE1234F1Z5",
            "set BusinessManager.Address Pune", "call BusinessManager.AddBusinessButton", "call BusinessesButton.SetUserId");
        // Expected scope is the uid, a slash, then the business name.
        Assert.Equal(uid + "/Sharma Traders", app.Show("DatabaseManager.UserId"));
        // The entered GSTIN must be stored under that scoped path.
        Assert.Equal("27ABCDE1234F1Z5", (string)app.Db(uid + "/Sharma Traders/Settings/BusinessDetails/GSTIN"));
    }
}
