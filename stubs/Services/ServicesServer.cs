// The server itself: one loopback HTTP listener that routes each request, by the host the app named
// (header X-Forwarded-Host, else Host) and its path, to the stand-in for that outside service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebSockets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Services;

public sealed class ServicesServer : IDisposable
{
    readonly WebApplication app;
    readonly List<(Func<string, bool> host, Func<HttpContext, Task> handle)> routes = new();
    internal readonly Database Db;
    internal readonly Files Files;
    readonly Razorpay razorpay = new();
    readonly ChatSocket chat;
    int disposed;

    public string BaseUrl { get; }
    public string FilesDir => Files.Root;

    ServicesServer(int port, string dataFile)
    {
        Db = new Database(dataFile);
        Files = new Files(Environment.GetEnvironmentVariable("SERVICES_FILES_DIR"));
        var gst = new GstLookup();
        chat = new ChatSocket(gst);
        var eway = new EwayBill();
        var whatsapp = new WhatsApp(Files);
        Route(h => h == "records-store.example" || h == "billing-db.example" || h.EndsWith(".firebaseio.com") || h.EndsWith(".firebasedatabase.app"), Db.Handle);
        Route(h => h == "cloud-functions.example", new CloudFunctions(Db).Handle);
        Route(h => h == "identitytoolkit.googleapis.com", new FirebaseAuth().Handle);
        Route(h => h == "localhost:9000" || h == "127.0.0.1:9000", new Tally(Environment.GetEnvironmentVariable("TALLY_DATA_FILE")).Handle);
        Route(h => h == "ewaybill-api.example", eway.Handle);
        Route(h => h == "einvoice-api.example", new Einvoice(eway).Handle);
        Route(h => h == "whatsapp-api.example" || h.EndsWith(".api.infobip.com"), whatsapp.Handle);
        Route(h => h == "script.google.com", gst.Handle);
        Route(h => h == "imagehost.example" || h == "uploads.example" || h == "files.example" || h == "updates.example", Files.Handle);
        Route(h => h == "203.0.113.10:3000" || h == "203.0.113.10", razorpay.Handle);
        Route(h => h == "timeapi.io", TimeApi.Handle);
        Route(h => h == "localhost" || h == "127.0.0.1", Printers.Handle);  // CUPS asking for the printers

        var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
        builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        builder.Services.AddWebSockets(_ => { });
        builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
        app = builder.Build();
        app.UseWebSockets();
        app.Run(Dispatch);
        Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
        var addr = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        BaseUrl = addr.TrimEnd('/').Replace("[::1]", "127.0.0.1").Replace("localhost", "127.0.0.1");
    }

    public static ServicesServer Start(int port = 0, string dataFile = null) => new ServicesServer(port, dataFile);

    /// <summary>Value at a Realtime Database path such as "uid/Biz/Settings", or null.</summary>
    public JToken Get(string path) => Db.Get(path);

    /// <summary>Marks a Razorpay order paid (tests only).</summary>
    public void MarkPaid(string orderId) => razorpay.MarkPaid(orderId);

    public void Dispose()
    {
        if (Interlocked.Exchange(ref disposed, 1) == 1) return;
        Task.Run(async () => { await app.StopAsync(); await app.DisposeAsync(); }).GetAwaiter().GetResult();
        Files.Cleanup();
    }

    /// <summary>Leaves Ctrl+C and SIGTERM to the process that hosts the server.</summary>
    sealed class QuietLifetime : IHostLifetime
    {
        /// <summary>
        /// Unlike the default console lifetime, which hooks Ctrl+C and SIGTERM to stop the host,
        /// neither method here registers anything, so the server stops only when Dispose calls
        /// app.StopAsync.
        /// </summary>
        public Task WaitForStartAsync(CancellationToken _) => Task.CompletedTask;
        public Task StopAsync(CancellationToken _) => Task.CompletedTask;
    }

    void Route(Func<string, bool> host, Func<HttpContext, Task> handle) => routes.Add((host, handle));

    async Task Dispatch(HttpContext c)
    {
        try
        {
            string named = c.Request.Headers["X-Forwarded-Host"].FirstOrDefault() ?? c.Request.Host.Value ?? "";
            named = named.Split(',')[0].Trim().ToLowerInvariant();
            string bare = named.Contains(':') ? named.Substring(0, named.LastIndexOf(':')) : named;
            var route = c.Request.Path == "/chat" && c.WebSockets.IsWebSocketRequest ? chat.Handle
                : routes.FirstOrDefault(r => r.host(named)).handle ?? routes.FirstOrDefault(r => r.host(bare)).handle;
            if (route == null) { await Http.Text(c, $"No service here for host '{named}' and path '{c.Request.Path}'", 404); return; }
            await route(c);
        }
        catch (HttpError e) { await Http.Text(c, e.Body, e.Status, e.ContentType); }
        catch (Exception e) when (!c.Response.HasStarted) { await Http.Text(c, "Internal error: " + e.Message, 500); }
    }
}

/// <summary>An error answer: status and body.</summary>
sealed class HttpError : Exception
{
    public readonly int Status; public readonly string Body; public readonly string ContentType;
    public HttpError(int status, string body, bool json = false) : base(body)
    { Status = status; Body = body; ContentType = json ? "application/json; charset=utf-8" : "text/plain; charset=utf-8"; }
    public HttpError(int status, JToken body) : this(status, body.ToString(Formatting.None), true) { }
}

static class Http
{
    public static Task Text(HttpContext c, string s, int status = 200, string type = "text/plain; charset=utf-8")
    {
        c.Response.StatusCode = status;
        c.Response.ContentType = type;
        return c.Response.WriteAsync(s ?? "", Encoding.UTF8);
    }

    public static Task Json(HttpContext c, object o, int status = 200) =>
        Text(c, o is JToken t ? t.ToString(Formatting.None) : JsonConvert.SerializeObject(o), status, "application/json; charset=utf-8");

    public static async Task<string> Body(HttpContext c)
    {
        using var r = new StreamReader(c.Request.Body, Encoding.UTF8);
        return await r.ReadToEndAsync();
    }

    /// <summary>The body parsed as JSON; an empty body is JSON null; bad JSON answers 400.</summary>
    public static async Task<JToken> JsonBody(HttpContext c)
    {
        string s = await Body(c);
        if (string.IsNullOrWhiteSpace(s)) return JValue.CreateNull();
        try { return JToken.Parse(s, new JsonLoadSettings { DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Replace }); }
        catch (JsonException) { throw new HttpError(400, new JObject { ["error"] = "Invalid data; couldn't parse JSON object, array, or value." }); }
    }

    public static async Task<JObject> JsonObject(HttpContext c) =>
        await JsonBody(c) as JObject ?? throw new HttpError(400, new JObject { ["error"] = "Expected a JSON object body." });

    public static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>A JWT of the claims, signed with HMAC-SHA256.</summary>
    public static string Jwt(byte[] key, JObject claims)
    {
        string head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(claims.ToString(Formatting.None)));
        return head + "." + B64(System.Security.Cryptography.HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(head)));
    }

    /// <summary>Case-insensitive string property (null when absent).</summary>
    public static string Str(JToken o, string name) =>
        o is JObject j && j.GetValue(name, StringComparison.OrdinalIgnoreCase) is JToken v && v.Type != JTokenType.Null ? (string)v : null;
}
