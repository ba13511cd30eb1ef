// Replaces WhatsApp sending: what the app's WhatsappWebAPI/WhatsAppSender send (host whatsapp-api.example,
// POST /send multipart/form-data or form fields `to`, `message`, optional file `file`) and Infobip's sender
// registration (*.api.infobip.com, POST /whatsapp/1/embedded-signup/registrations/business-account/{id}/senders).
// Every message goes to an outbox {id, kind, to, text, file, stored, time}; GET /outbox on any of these hosts lists it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class WhatsApp
{
    readonly Files files;
    readonly List<JObject> outbox = new();
    public WhatsApp(Files files) { this.files = files; }

    /// <summary>International number, digits only (country code required), or null.</summary>
    static string Phone(string s)
    {
        string digits = Regex.Replace(s ?? "", @"[\s()+-]", "");
        return Regex.IsMatch(digits, "^[1-9][0-9]{10,14}$") ? digits : null;
    }

    JObject Add(string kind, string to, string text, string file, string stored)
    {
        var m = new JObject
        {
            ["id"] = "wamid." + Guid.NewGuid().ToString("N")[..20], ["kind"] = kind, ["to"] = to, ["text"] = text,
            ["file"] = file, ["stored"] = stored, ["time"] = DateTimeOffset.Now.ToString("o")
        };
        lock (outbox) outbox.Add(m);
        return m;
    }

    static HttpError Failed(string why) => new HttpError(400, new JObject { ["status"] = "failed", ["error"] = why });
    static HttpError Infobip(int status, string id, string text) =>
        new HttpError(status, new JObject { ["requestError"] = new JObject { ["serviceException"] = new JObject { ["messageId"] = id, ["text"] = text } } });

    public async Task Handle(HttpContext c)
    {
        string path = c.Request.Path.Value.TrimEnd('/');
        if (HttpMethods.IsGet(c.Request.Method) && path == "/outbox")
        {
            JArray list;
            lock (outbox) list = new JArray(outbox.Select(m => m.DeepClone()));
            await Http.Json(c, list);
            return;
        }
        if (!HttpMethods.IsPost(c.Request.Method)) throw new HttpError(405, "Method not allowed");
        if (path == "/send")
        {
            if (!c.Request.HasFormContentType) throw Failed("Send form fields to, message and optional file");
            var form = await c.Request.ReadFormAsync();
            string to = Phone(form["to"]), text = form["message"].ToString();
            var file = form.Files["file"];
            if (to == null) throw Failed($"'{form["to"]}' is not a WhatsApp number with country code");
            if (text.Trim().Length == 0 && file == null) throw Failed("Nothing to send: no message and no file");
            string id = Guid.NewGuid().ToString("N")[..12], stored = null, name = null;
            if (file != null)
            {
                name = System.IO.Path.GetFileName(file.FileName);
                stored = await files.Save($"whatsapp/{id}/{name}", file);
            }
            // The message is only kept in the outbox; nothing is delivered to the number.
            var m = Add("message", to, text, name, stored);
            await Http.Json(c, new JObject { ["status"] = "sent", ["id"] = m["id"], ["to"] = to });
            return;
        }
        var reg = Regex.Match(path, "^/whatsapp/1/embedded-signup/registrations/business-account/([^/]+)/senders$");
        if (reg.Success)
        {
            string auth = c.Request.Headers.Authorization.ToString();
            // Any text after "App " passes, where Infobip checks the API key and answers 401 for
            // an unknown one.
            if (!auth.StartsWith("App ") || auth.Length < 5)
                throw Infobip(401, "UNAUTHORIZED", "Invalid login details");
            var body = await Http.JsonObject(c);
            string phone = Phone(Http.Str(body, "phone")), name = Http.Str(body, "displayName")?.Trim();
            if (phone == null || string.IsNullOrEmpty(name))
                throw Infobip(400, "BAD_REQUEST", "phone (with country code) and displayName are required");
            // The registration is only recorded in the outbox and answered as PENDING; the sender
            // is never registered.
            Add("sender-registration", phone, $"Register sender '{name}' for business account {reg.Groups[1].Value}", null, null);
            await Http.Json(c, new JObject { ["phoneNumber"] = phone, ["displayName"] = name, ["businessAccountId"] = reg.Groups[1].Value, ["status"] = "PENDING" });
            return;
        }
        throw new HttpError(404, "Not found: " + path);
    }
}
