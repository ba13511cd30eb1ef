using System;
using UnityEngine;

public class JWTMethod : MonoBehaviour
{
    // The sign-in token kept in persistentDataPath/logininformation.infix (SaveLoad.SaveLoginData).
    [Serializable]
    public class TokenResponse
    {
    }
}
