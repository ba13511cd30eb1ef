// Stand-in for UnityEngine.Networking: UnityWebRequest sends real HTTP through HttpClient. When the
// setting UNITY_WEB_REDIRECT holds a base URL, every http(s) request goes there instead, keeping its
// path and query, with the host the code named in the X-Forwarded-Host header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<(string name, string value, byte[] data, string file, string mime)> fields = new List<(string, string, byte[], string, string)>();
        public void AddField(string fieldName, string value) => fields.Add((fieldName, value, null, null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
            fields.Add((fieldName, null, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        internal HttpContent Content()
        {
            if (fields.All(f => f.data == null))
                return new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.name, f.value)));
            var m = new MultipartFormDataContent();
            foreach (var f in fields)
            {
                if (f.data == null) { m.Add(new StringContent(f.value), f.name); continue; }
                var b = new ByteArrayContent(f.data);
                b.Headers.ContentType = MediaTypeHeaderValue.Parse(f.mime);
                m.Add(b, f.name, f.file);
            }
            return m;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        internal HttpContent form;
        public byte[] data => payload;
        public string contentType { get; set; }
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { payload = data; } }

    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class DownloadHandlerFile : DownloadHandler
    {
        internal readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        public bool removeFileOnAbort { get; set; }
    }
    public class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture() { }
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture { get { var t = new Texture2D(2, 2); return t.LoadImage(bytes) ? t : null; } }
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";
        /// <summary>
        /// Every request runs through this shared client, whose 100-second Timeout also applies
        /// when timeout is 0. In Unity, a timeout of 0 means no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(100) };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public volatile bool done;
        public bool isDone => done;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        /// <summary>
        /// Both progress values jump from 0 to 1 only when the request is done, unlike Unity, which
        /// reports partial progress while data moves.
        /// </summary>
        public float downloadProgress => done ? 1 : 0;
        public float uploadProgress => done ? 1 : 0;
        public ulong downloadedBytes { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri) : this(uri.ToString()) { }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        public static UnityWebRequest Post(string uri, WWWForm form) =>
            new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandler { form = form.Content() });
        public static UnityWebRequest Post(string uri, string postData) =>
            Post(uri, postData, "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
        public static UnityWebRequest PostWwwForm(string uri, string form) => Post(uri, form);

        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetRequestHeader(string name) => headers.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;
        /// <summary>
        /// Abort has an empty body here, so the request still runs to its end, whereas Unity
        /// cancels it and reports an error.
        /// </summary>
        public void Abort() { }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Interlocked.Increment(ref Engine.pendingRequests);
            var context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                try { await Send(); }
                catch (Exception e) { result = Result.ConnectionError; error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host"; Debug.LogWarning("UnityWebRequest " + method + " " + url + ": " + e.Message); }
                finally
                {
                    if (downloadHandler != null) downloadHandler.isDone = true;
                    done = true;
                    // Posted before the request stops counting, so Settle never sees a quiet gap between them.
                    if (context != null) context.Post(_ => op.Complete(), null); else op.Complete();
                    Interlocked.Decrement(ref Engine.pendingRequests);
                    Engine.requestDone.Set();
                }
            });
            return op;
        }

        async Task Send()
        {
            var target = url;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.IsFile)
            {
                var path = uri?.IsFile == true ? uri.LocalPath : url;
                if (!File.Exists(path)) { Fail(404, "HTTP/1.1 404 Not Found"); return; }
                if (downloadHandler != null) Store(File.ReadAllBytes(path));
                responseCode = 200; result = Result.Success;
                return;
            }
            var redirect = Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT");
            bool redirected = !string.IsNullOrEmpty(redirect) && (uri.Scheme == "http" || uri.Scheme == "https");
            if (redirected) target = redirect.TrimEnd('/') + uri.PathAndQuery;
            using var msg = new HttpRequestMessage(new HttpMethod(method), target);
            if (redirected) msg.Headers.TryAddWithoutValidation("X-Forwarded-Host", uri.IsDefaultPort ? uri.Host : uri.Authority);
            if (uploadHandler != null)
            {
                msg.Content = uploadHandler.form ?? new ByteArrayContent(uploadHandler.payload ?? new byte[0]);
                if (uploadHandler.form == null && uploadHandler.contentType != null)
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var h in headers)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    msg.Content ??= new ByteArrayContent(new byte[0]);
                    msg.Content.Headers.Remove("Content-Type");
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                }
                else if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            using var resp = await client.SendAsync(msg, cts.Token);
            var body = await resp.Content.ReadAsByteArrayAsync();
            responseHeaders = resp.Headers.Concat(resp.Content.Headers).ToDictionary(h => h.Key, h => string.Join(",", h.Value));
            responseCode = (long)resp.StatusCode;
            if (downloadHandler != null) Store(body);
            if (responseCode >= 400) Fail(responseCode, "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase);
            else result = Result.Success;
        }

        void Store(byte[] body)
        {
            downloadHandler.bytes = body;
            downloadedBytes = (ulong)body.Length;
            if (downloadHandler is DownloadHandlerFile f) File.WriteAllBytes(f.path, body);
        }
        void Fail(long code, string message) { responseCode = code; result = Result.ProtocolError; error = message; }

        /// <summary>
        /// Dispose does nothing in this stub and ignores both disposeUploadHandlerOnDispose and
        /// disposeDownloadHandlerOnDispose, while Unity frees the request and disposes the handlers
        /// those flags select.
        /// </summary>
        public void Dispose() { }
    }
}
