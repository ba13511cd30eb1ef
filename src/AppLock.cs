/*
 * Keeps the app behind a password whose SHA-256 hex digest is stored as the whole text of a file
 * under Application.persistentDataPath, and passwordExists follows whether that file exists. Start
 * checks the file and shows the lock overlay. Login compares the hash of the typed text with the
 * file and hides PasswordPage on a match. Setup, change, remove and forgot each rewrite or delete
 * the file and switch pages. Update keeps a clock on the overlay, counts idle time while the app
 * is unlocked, and calls Lock once that time reaches sleepTime.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class AppLock : MonoBehaviour
{
    /// <summary>
    /// Start sets this when the file exists, and SetupAppLock and RemoveAppLock update it; Update
    /// counts idle time only while it is true.
    /// </summary>
    public bool passwordExists = false;
    public GameObject PasswordPage;

    [Header("Setup Password")]
    public TMP_InputField setupPasswordInput;
    public TMP_InputField setupConfirmPasswordInput;
    public GameObject SetUpPasswordPage;

    [Header("Change password")]
    public GameObject ChangePasswordPage;
    public TMP_InputField cp_CurrentPasswordInput;
    public TMP_InputField cp_NewPasswordInput;
    public TMP_InputField cp_confirmnewPasswordInput;

    [Header("Login page")]
    public GameObject LoginPage;
    public TMP_InputField loginPasswordInput;
    /// <summary>
    /// Both values are in seconds. AFKTime adds up Time.deltaTime and goes back to zero on any
    /// input and in Lock.
    /// </summary>
    public float sleepTime = 10f;
    public float AFKTime;

    [Header("Clock and time")]
    public TMP_Text timeShow;
    public TMP_Text dateShow;
    public string[] months;
    /// <summary>
    /// Both subpages are hidden first so that exactly one of setup or change is shown, chosen by
    /// passwordExists.
    /// </summary>
    public void openPasswordPage()
    {
        PasswordPage.SetActive(true);
        ChangePasswordPage.SetActive(false);
        SetUpPasswordPage.SetActive(false);

        if(passwordExists == false)
        {
            SetUpPasswordPage.SetActive(true);
            return;
        }

        ChangePasswordPage.SetActive(true);
    }

    /// <summary>
    /// Days 11 to 13 are caught first because their last digit would otherwise give "st", "nd" or
    /// "rd"; for example 12 gives "th", 22 gives "nd" and 23 gives "rd".
    /// </summary>
    string GetDaySuffix(int day)
    {
        if (day >= 11 && day <= 13)
        {
            return "th";
        }

        switch (day % 10)
        {
            case 1:
                return "st";
            case 2:
                return "nd";
            case 3:
                return "rd";
            default:
                return "th";
        }
    }

    private void Update()
    {
        // for clock and time
        if(PasswordPage.activeInHierarchy == true)
        {
            string newtext = ApplicationManager.instance.GetDoubleDigitFromSingle(DateTime.Now.Hour.ToString()) + ":" + ApplicationManager.instance.GetDoubleDigitFromSingle(DateTime.Now.Minute.ToString());

            timeShow.text = newtext;

            // Display the current date in "Friday, 14th Feb 2024" format
            DateTime currentDate = DateTime.Now;
            string daySuffix = GetDaySuffix(currentDate.Day);
            // For 14 Feb 2024, {0:dddd} gives the weekday name, then comes 14 plus "th", then "Feb
            // 2024"; the names follow the current culture.
            string dateString = string.Format("{0:dddd}, {1}{2} {3:MMM yyyy}", currentDate, currentDate.Day, daySuffix, currentDate);
            dateShow.text = dateString;
        }
        
        // for lock
        if(PasswordPage.activeInHierarchy == false && passwordExists == true)
        {
            // && binds tighter than ||, so any key counts as activity on its own, while mouse
            // movement counts only when a mouse is present.
            if (Input.anyKey || Input.mousePresent && (Input.GetAxis("Mouse X") != 0f || Input.GetAxis("Mouse Y") != 0f))
            {
                AFKTime = 0;
            }
            else
            {
                AFKTime += Time.deltaTime;
            }

            // Lock shows PasswordPage, so this branch stops counting until the user logs in again.
            if (AFKTime >= sleepTime)
            {
                Lock();
            }
        }

        // Return or keypad Enter pressed while the login field has focus submits, the same as the
        // login button.
        if(EventSystem.current.currentSelectedGameObject == loginPasswordInput.gameObject)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                Login();
            }
        }

        if (EventSystem.current.currentSelectedGameObject == loginPasswordInput.gameObject)
        {
            if (Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Login();
            }
        }
    }

    private void Start()
    {
        // The file existing is enough to mark a password as set. The overlay is shown only when
        // the file holds text, but LoginPage is turned on either way.
        if(System.IO.File.Exists(Application.persistentDataPath + "/applock.infix"))
        {
            passwordExists = true;

            if (File.ReadAllText(Application.persistentDataPath + "/applock.infix").Length > 0)
            {
                PasswordPage.SetActive(true);
            }
            LoginPage.SetActive(true);
        }
    }

    public void Login()
    {
        if(loginPasswordInput.text == string.Empty)
        {
            ErrorHandler.LogError("Please enter password");
            return;
        }

        // The file holds exactly what HashPassword returned at setup, so equal strings mean the
        // same password was typed.
        if(HashPassword(loginPasswordInput.text) == File.ReadAllText(Application.persistentDataPath + "/applock.infix"))
        {
            PasswordPage.SetActive(false);
        }
        else
        {
            ErrorHandler.LogError("Entered password is incorrect");
        }
    }

    /// <summary>
    /// Uses the same comparison as Login, but has no empty check and logs no message when the
    /// password does not match.
    /// </summary>
    public void CheckLogin()
    {
        if (HashPassword(loginPasswordInput.text) == File.ReadAllText(Application.persistentDataPath + "/applock.infix"))
        {
            PasswordPage.SetActive(false);
        }

    }

    public void SetupAppLock()
    {
        if(setupPasswordInput.text == string.Empty)
        {
            ErrorHandler.LogError("Please enter password");
            return;
        }
        // Empty input is rejected before the match check, and the file is written only after both
        // checks pass, replacing any earlier content.
        if(setupPasswordInput.text != setupConfirmPasswordInput.text)
        {
            ErrorHandler.LogError("Both passwords does not match please try again");
            return;
        }

        string Password = HashPassword(setupPasswordInput.text);
        File.WriteAllText(Application.persistentDataPath + "/applock.infix", Password);
        ErrorHandler.Log("Password setup successfully");
        SetUpPasswordPage.SetActive(false);
        PasswordPage.SetActive(false);
        passwordExists = true;
    }

    public void RemoveAppLock()
    {
        string newpassword = HashPassword(cp_CurrentPasswordInput.text);
        if(newpassword == File.ReadAllText(Application.persistentDataPath + "/applock.infix"))
        {
            // The success message is logged before the file is deleted below.
            ErrorHandler.Log("Applock removed successfully");
        }
        else
        {
            ErrorHandler.LogError("Current password is incorrect");
            return;
        }


        if (File.Exists(Application.persistentDataPath + "/applock.infix"))
        {
            File.Delete(Application.persistentDataPath + "/applock.infix");
        }
        passwordExists = false;
        ChangePasswordPage.SetActive(false);
        PasswordPage.SetActive(false);
    }

    /// <summary>
    /// No password is checked here. Both files are deleted, then the active scene is reloaded so
    /// Start runs again, finds no file and leaves the lock off.
    /// </summary>
    public void ForgotAppLock()
    {
        if (File.Exists(Application.persistentDataPath + "/applock.infix"))
        {
            File.Delete(Application.persistentDataPath + "/applock.infix");
        }

        if (File.Exists(Application.persistentDataPath + "/logininformation.infix"))
        {
            File.Delete(Application.persistentDataPath + "/logininformation.infix");
        }
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void ChangeAppLock()
    {
        if (cp_CurrentPasswordInput.text == string.Empty)
        {
            ErrorHandler.LogError("Please enter current password");
            return;
        }

        // The current password is checked before the new fields, so a wrong current password is
        // reported even when the new fields are empty.
        string newpassword = HashPassword(cp_CurrentPasswordInput.text);
        string originalpassword = File.ReadAllText(Application.persistentDataPath + "/applock.infix");

        if (newpassword != originalpassword)
        {
            ErrorHandler.LogError("current password is incorrect");
            return;
        }

        if(cp_NewPasswordInput.text == string.Empty)
        {
            ErrorHandler.LogError("Please enter password");
            return;
        }
        if(cp_confirmnewPasswordInput.text != cp_NewPasswordInput.text)
        {
            ErrorHandler.LogError("confirm password does not match please try again");
            return;
        }

        // The check above makes the confirmation text equal to the new password, so hashing either
        // one gives the same value.
        string Password = HashPassword(cp_confirmnewPasswordInput.text);
        File.WriteAllText(Application.persistentDataPath + "/applock.infix", Password);
        ErrorHandler.Log("Password changed sucessfully");
        ChangePasswordPage.SetActive(false);
        PasswordPage.SetActive(false);
    }

    /// <summary>
    /// The UTF-8 bytes go through SHA-256, giving 32 bytes, and each byte becomes two lowercase hex
    /// digits, so the result is 64 characters; for example byte 10 becomes "0a". The same input
    /// always gives the same text, and every comparison with the file relies on this.
    /// </summary>
    public static string HashPassword(string password)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }

    public void Lock()
    {
        // Locking is refused when there is no stored password, because otherwise there would be
        // nothing to unlock with.
        if(System.IO.File.Exists(Application.persistentDataPath + "/applock.infix") == false)
        {
            ErrorHandler.LogError("Please setup applock before locking");
            return;
        }
        // Typed passwords are cleared so that no earlier text is left in the fields, and the idle
        // timer starts from zero after the next unlock.
        loginPasswordInput.text = string.Empty;
        cp_CurrentPasswordInput.text = string.Empty;
        AFKTime = 0;
        PasswordPage.SetActive(true);
        LoginPage.SetActive(true);
        ChangePasswordPage.SetActive(false);
        SetUpPasswordPage.SetActive(false);

    }
}
