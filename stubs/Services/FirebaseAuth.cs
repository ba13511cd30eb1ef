// Replaces Firebase Auth's REST API (identitytoolkit.googleapis.com): accounts:signUp,
// accounts:signInWithPassword and accounts:delete, with accounts kept in memory and Firebase's error shape.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class FirebaseAuth
{
    sealed class Account { public string Email, LocalId, Salt, Hash; }

    readonly Dictionary<string, Account> accounts = new();
    readonly Dictionary<string, string> tokens = new();
    readonly byte[] secret = RandomNumberGenerator.GetBytes(32);

    static HttpError Error(string message) => new HttpError(400, new JObject
    {
        ["error"] = new JObject
        {
            ["code"] = 400,
            ["message"] = message,
            ["errors"] = new JArray(new JObject { ["message"] = message, ["domain"] = "global", ["reason"] = "invalid" })
        }
    });

    public async Task Handle(HttpContext c)
    {
        if (!HttpMethods.IsPost(c.Request.Method)) throw new HttpError(404, "Not found");
        // Any non-empty key passes here. Firebase rejects keys that are not valid for the project.
        if (string.IsNullOrEmpty(c.Request.Query["key"])) throw Error("API key not valid. Please pass a valid API key.");
        string path = c.Request.Path.Value;
        var body = await Http.JsonObject(c);
        JObject answer;
        lock (accounts)
        {
            answer = path switch
            {
                "/v1/accounts:signUp" => SignUp(body),
                "/v1/accounts:signInWithPassword" => SignIn(body),
                "/v1/accounts:delete" => Delete(body),
                _ => throw new HttpError(404, "Not found: " + path)
            };
        }
        await Http.Json(c, answer);
    }

    static string Hash(string salt, string password) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password)));

    /// <summary>A 28-character user id derived from the e-mail, stable across runs.</summary>
    static string LocalId(string email)
    {
        // The id is derived from the e-mail, so signing up again after a delete gives the same id.
        // Firebase assigns a new random uid.
        const string abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        var h = SHA256.HashData(Encoding.UTF8.GetBytes(email));
        return new string(h.Take(28).Select(b => abc[b % abc.Length]).ToArray());
    }


    JObject Session(Account a, string kind, bool registered)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The token is signed with HMAC and a key made for each run. Firebase signs ID tokens with
        // RS256 using Google's keys, so these tokens do not verify against Google's public keys.
        string token = Http.Jwt(secret, new JObject
        {
            ["iss"] = "https://securetoken.google.com/stand-in", ["aud"] = "stand-in", ["user_id"] = a.LocalId, ["sub"] = a.LocalId,
            ["iat"] = now, ["exp"] = now + 3600, ["email"] = a.Email, ["firebase"] = new JObject { ["sign_in_provider"] = "password" }
        });
        tokens[token] = a.Email;
        var o = new JObject
        {
            ["kind"] = "identitytoolkit#" + kind, ["localId"] = a.LocalId, ["email"] = a.Email, ["displayName"] = "",
            ["idToken"] = token, ["refreshToken"] = Http.B64(RandomNumberGenerator.GetBytes(48)), ["expiresIn"] = "3600"
        };
        if (registered) o["registered"] = true;
        return o;
    }

    static (string email, string password) Credentials(JObject b)
    {
        string email = Http.Str(b, "email")?.Trim().ToLowerInvariant(), password = Http.Str(b, "password");
        if (string.IsNullOrEmpty(email)) throw Error("MISSING_EMAIL");
        if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw Error("INVALID_EMAIL");
        if (string.IsNullOrEmpty(password)) throw Error("MISSING_PASSWORD");
        return (email, password);
    }

    JObject SignUp(JObject b)
    {
        var (email, password) = Credentials(b);
        if (accounts.ContainsKey(email)) throw Error("EMAIL_EXISTS");
        if (password.Length < 6) throw Error("WEAK_PASSWORD : Password should be at least 6 characters");
        string salt = Http.B64(RandomNumberGenerator.GetBytes(12));
        var a = accounts[email] = new Account { Email = email, LocalId = LocalId(email), Salt = salt, Hash = Hash(salt, password) };
        return Session(a, "SignupNewUserResponse", false);
    }

    JObject SignIn(JObject b)
    {
        var (email, password) = Credentials(b);
        if (!accounts.TryGetValue(email, out var a)) throw Error("EMAIL_NOT_FOUND");
        if (Hash(a.Salt, password) != a.Hash) throw Error("INVALID_PASSWORD");
        return Session(a, "VerifyPasswordResponse", true);
    }

    JObject Delete(JObject b)
    {
        string token = Http.Str(b, "idToken");
        if (string.IsNullOrEmpty(token) || !tokens.TryGetValue(token, out var email) || !accounts.ContainsKey(email)) throw Error("INVALID_ID_TOKEN");
        accounts.Remove(email);
        foreach (var t in tokens.Where(t => t.Value == email).Select(t => t.Key).ToList()) tokens.Remove(t);
        return new JObject { ["kind"] = "identitytoolkit#DeleteAccountResponse" };
    }
}
