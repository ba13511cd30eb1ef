// Replaces the Firebase Realtime Database REST API (records-store.example, billing-db.example and the
// *.firebaseio.com placeholder all share this one JSON tree): GET/PUT/PATCH/POST/DELETE on /<path>.json,
// ?shallow=true, Firebase's array and empty-node rules and push ids. Kept in memory and, when given a
// file, saved there after each write.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class Database
{
    public readonly object Sync = new();
    readonly string file;
    JToken root;
    int batch; bool dirty;

    public Database(string dataFile)
    {
        file = dataFile;
        if (file != null && File.Exists(file) && new FileInfo(file).Length > 0)
            root = Normalize(JToken.Parse(File.ReadAllText(file)));
    }

    public static string[] Split(string path) =>
        (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    static void CheckKey(string k)
    {
        // Firebase accepts the server value {".sv": "timestamp"} and writes the server's time, but
        // here its ".sv" key fails this check with a 400.
        if (k.Length == 0 || k.Length > 768 || k.IndexOfAny(new[] { '.', '$', '#', '[', ']', '/' }) >= 0 || k.Any(char.IsControl))
            throw new HttpError(400, new JObject { ["error"] = $"Invalid key '{k}': keys must be non-empty and may not contain . $ # [ ] / or control characters" });
    }

    /// <summary>Firebase storage form: no arrays (index keys instead), no nulls, no empty objects.</summary>
    static JToken Normalize(JToken t)
    {
        switch (t)
        {
            case null: return null;
            case JArray a:
                var fromArray = new JObject();
                for (int i = 0; i < a.Count; i++) if (Normalize(a[i]) is JToken v) fromArray[i.ToString()] = v;
                return fromArray.Count == 0 ? null : fromArray;
            case JObject o:
                var copy = new JObject();
                foreach (var p in o.Properties()) { CheckKey(p.Name); if (Normalize(p.Value) is JToken v) copy[p.Name] = v; }
                return copy.Count == 0 ? null : copy;
            case JValue v when v.Type == JTokenType.Null || v.Type == JTokenType.Undefined: return null;
            case JValue v when v.Type == JTokenType.Float && Math.Abs((double)v) < 9e15 && Math.Floor((double)v) == (double)v: return new JValue((long)(double)v);
            case JValue v when v.Type == JTokenType.Date: return new JValue(v.ToString(Formatting.None).Trim('"'));
            default: return t.DeepClone();
        }
    }

    /// <summary>Read form: objects keyed "0".."n-1" come back as arrays, as Firebase does.</summary>
    static JToken ToRead(JToken t)
    {
        if (t is not JObject o) return t?.DeepClone();
        var props = o.Properties().ToList();
        bool array = props.Count > 0 && props.Select(p => p.Name).OrderBy(n => n.Length).ThenBy(n => n, StringComparer.Ordinal)
            .Select((n, i) => n == i.ToString()).All(x => x);
        if (array) return new JArray(props.OrderBy(p => int.Parse(p.Name)).Select(p => ToRead(p.Value)));
        // Firebase answers keys in its order: 32-bit integer keys by value first, then the rest as strings.
        return new JObject(props.OrderBy(p => int.TryParse(p.Name, out _) ? 0 : 1).ThenBy(p => int.TryParse(p.Name, out var i) ? i : 0)
            .ThenBy(p => p.Name, StringComparer.Ordinal).Select(p => new JProperty(p.Name, ToRead(p.Value))));
    }

    JToken Node(string[] segs)
    {
        JToken n = root;
        foreach (var s in segs) { n = (n as JObject)?[s]; if (n == null) return null; }
        return n;
    }

    public JToken Get(string path) { lock (Sync) return ToRead(Node(Split(path))); }
    public JToken Raw(string path) { lock (Sync) return Node(Split(path)); }
    public bool Exists(string path) => Raw(path) != null;

    public void Set(string path, JToken value) { lock (Sync) Set(Split(path), value); }
    public void Delete(string path) => Set(path, null);

    void Set(string[] segs, JToken value)
    {
        foreach (var s in segs) CheckKey(s);
        value = Normalize(value);
        dirty = true;
        if (segs.Length == 0) root = value;
        else if (value != null)
        {
            if (root is not JObject) root = new JObject();
            var n = (JObject)root;
            foreach (var s in segs.Take(segs.Length - 1))
            {
                if (n[s] is not JObject child) n[s] = child = new JObject();
                n = child;
            }
            n[segs[^1]] = value;
        }
        else
        {
            var nodes = new List<JObject> { root as JObject };
            for (int i = 0; i < segs.Length - 1 && nodes[i] != null; i++) nodes.Add(nodes[i][segs[i]] as JObject);
            if (nodes[^1] != null && nodes.Count == segs.Length)
            {
                nodes[^1].Remove(segs[^1]);
                for (int i = segs.Length - 1; i > 0 && nodes[i].Count == 0; i--) nodes[i - 1].Remove(segs[i - 1]);
                if (nodes[0].Count == 0) root = null;
            }
        }
        Save();
    }

    /// <summary>Runs several writes as one: under the lock, saved once at the end.</summary>
    public T Write<T>(Func<T> work)
    {
        lock (Sync)
        {
            batch++;
            try { return work(); }
            finally { batch--; Save(); }
        }
    }

    void Save()
    {
        if (batch > 0 || !dirty || file == null) return;
        dirty = false;
        string tmp = file + ".tmp";
        File.WriteAllText(tmp, (root ?? new JObject()).ToString(Formatting.None));
        File.Move(tmp, file, true);
    }

    static long lastPush; static readonly int[] pushRand = new int[12];
    const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";

    /// <summary>A Firebase push id: 8 characters of time, 12 random ones, increasing within one millisecond.</summary>
    public static string PushId()
    {
        lock (pushRand)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if (now <= lastPush)
            {
                now = lastPush;
                int i = 11;
                for (; i >= 0 && pushRand[i] == 63; i--) pushRand[i] = 0;
                if (i >= 0) pushRand[i]++;
            }
            else for (int i = 0; i < 12; i++) pushRand[i] = RandomNumberGenerator.GetInt32(64);
            lastPush = now;
            var id = new char[20];
            for (int i = 7; i >= 0; i--) { id[i] = PushChars[(int)(now % 64)]; now /= 64; }
            for (int i = 0; i < 12; i++) id[8 + i] = PushChars[pushRand[i]];
            return new string(id);
        }
    }

    public async Task Handle(HttpContext c)
    {
        string path = c.Request.Path.Value ?? "/";
        if (!path.EndsWith(".json")) throw new HttpError(404, "Not found: Realtime Database paths end in .json");
        path = path.Substring(0, path.Length - 5);
        var segs = Split(path);
        foreach (var s in segs) CheckKey(s);
        string method = c.Request.Method.ToUpperInvariant();
        string over = c.Request.Query["x-http-method-override"].FirstOrDefault() ?? c.Request.Headers["X-HTTP-Method-Override"].FirstOrDefault();
        if (method == "POST" && over != null) method = over.ToUpperInvariant();
        JToken result;
        // Only the method, the override and ?shallow=true are read. Firebase's auth, its
        // orderBy/limitToFirst/equalTo filters, print=silent (a 204 with no body) and ETag headers
        // are ignored here. As a result, every request is allowed and answered in full with a 200.
        switch (method)
        {
            case "GET":
                lock (Sync)
                {
                    var n = Node(segs);
                    result = c.Request.Query["shallow"] == "true" && n is JObject o
                        ? new JObject(o.Properties().Select(p => new JProperty(p.Name, true))) : ToRead(n);
                }
                break;
            case "PUT":
                var put = await Http.JsonBody(c);
                result = Write(() => { Set(segs, put); return ToRead(Node(segs)); });
                break;
            case "PATCH":
                var patch = await Http.JsonBody(c) as JObject ?? throw new HttpError(400, new JObject { ["error"] = "Invalid data; PATCH needs a JSON object." });
                foreach (var p in patch.Properties()) foreach (var s in Split(p.Name)) CheckKey(s);
                result = Write(() =>
                {
                    foreach (var p in patch.Properties()) Set(segs.Concat(Split(p.Name)).ToArray(), p.Value);
                    return new JObject(patch.Properties().Select(p => new JProperty(p.Name, ToRead(Normalize(p.Value)))));
                });
                break;
            case "POST":
                var post = await Http.JsonBody(c);
                string key = PushId();
                Write(() => { Set(segs.Append(key).ToArray(), post); return 0; });
                result = new JObject { ["name"] = key };
                break;
            case "DELETE":
                Write(() => { Set(segs, null); return 0; });
                result = null;
                break;
            default:
                throw new HttpError(405, new JObject { ["error"] = "Method not allowed" });
        }
        await Http.Text(c, result == null ? "null" : result.ToString(Formatting.None), 200, "application/json; charset=utf-8");
    }
}
