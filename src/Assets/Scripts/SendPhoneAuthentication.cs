using System;
using UnityEngine;

/// <summary>
/// MonoBehaviour that holds the serializable phone sign-in record type.
/// </summary>
public class SendPhoneAuthentication : MonoBehaviour
{
    // The phone sign-in kept in persistentDataPath/logininformation.infix (SaveLoad.SavePhoneAuthenticationDetails).
    [Serializable]
    public class SaveLocalPhoneDetails
    {
    }
}
