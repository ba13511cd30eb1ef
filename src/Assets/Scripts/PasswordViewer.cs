/*
 * Switches a TMP input field between plain and masked text, swaps the icon sprite to match, and
 * refocuses the field after each switch.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PasswordViewer : MonoBehaviour
{
    public bool showPassword;
    public TMP_InputField passwordinput;
    public Image targetGraphics;
    public Sprite passwordHiddenimage, passwordShowimage;
    void Start()
    {
        // Start flips showPassword once, so a serialized false leaves the field masked with the
        // hidden icon, while true starts it shown.
        togglePassword();
    }

    public void togglePassword()
    {
        showPassword = !showPassword;

        if (showPassword) 
        {
            targetGraphics.sprite = passwordShowimage; passwordinput.contentType = TMP_InputField.ContentType.Standard;
        }
        else 
        { 
            targetGraphics.sprite = passwordHiddenimage;passwordinput.contentType = TMP_InputField.ContentType.Password;
        }

        passwordinput.Select();
        passwordinput.ActivateInputField();
    }
}
