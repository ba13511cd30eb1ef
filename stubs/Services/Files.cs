// Replaces the HTTP image/file hosts (imagehost.example, uploads.example, files.example, updates.example):
// GETs of /static/... textures and any other stored file (the updater's DownloadInfo and zip), and
// POST /static/upload.php multipart uploads {file, userId, company}. All use one store folder, which
// the FTP daemon also serves: /static/LedgerFloBills/<p> and /static/<p> both map to <store>/<p>.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class Files
{
    public readonly string Root;
    readonly bool temporary;

    public Files(string dir)
    {
        temporary = string.IsNullOrEmpty(dir);
        Root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "services-files-" + Guid.NewGuid().ToString("N")[..8]) : dir).TrimEnd(Path.DirectorySeparatorChar);
        Directory.CreateDirectory(Root);
    }

    /// <summary>Removes the store when it is this server's own temporary folder.</summary>
    public void Cleanup()
    {
        if (temporary) try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    /// <summary>Full path in the store for a relative one; refuses anything that leaves the store.</summary>
    public string Full(string rel)
    {
        var parts = rel.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts.Any(p => p == ".." || p == ".")) throw new HttpError(400, "Bad file path: " + rel);
        string full = Path.GetFullPath(Path.Combine(Root, Path.Combine(parts)));
        if (!full.StartsWith(Root + Path.DirectorySeparatorChar)) throw new HttpError(400, "Bad file path: " + rel);
        return full;
    }

    public async Task<string> Save(string rel, IFormFile file)
    {
        string full = Full(rel);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        await using var s = File.Create(full);
        await file.CopyToAsync(s);
        return rel;
    }

    static string Relative(string urlPath)
    {
        string p = urlPath.TrimStart('/');
        if (p.StartsWith("static/")) p = p.Substring(7);
        if (p.StartsWith("LedgerFloBills/")) p = p.Substring(15);
        return p;
    }

    static string Type(string path, byte[] head)
    {
        string ext = Path.GetExtension(path).ToLowerInvariant();
        if (head.Length > 3 && head[0] == 0x89 && head[1] == 'P') return "image/png";
        if (head.Length > 2 && head[0] == 0xFF && head[1] == 0xD8) return "image/jpeg";
        return ext switch
        {
            ".json" => "application/json", ".txt" => "text/plain", ".html" => "text/html", ".pdf" => "application/pdf",
            ".zip" => "application/zip", ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", _ => "application/octet-stream"
        };
    }

    public async Task Handle(HttpContext c)
    {
        string path = c.Request.Path.Value ?? "/";
        if (HttpMethods.IsPost(c.Request.Method) && path.EndsWith("/upload.php"))
        {
            if (!c.Request.HasFormContentType) throw new HttpError(400, "upload.php expects multipart/form-data");
            var form = await c.Request.ReadFormAsync();
            var file = form.Files["file"];
            string user = form["userId"].ToString().Trim('/'), company = form["company"].ToString().Trim('/');
            if (file == null || file.Length == 0) throw new HttpError(400, "No file uploaded");
            if (user.Length == 0) throw new HttpError(400, "Missing userId");
            string name = Path.GetFileName(file.FileName);
            string rel = string.Join("/", new[] { "uploads/employees", user, company, name }.Where(s => s.Length > 0));
            await Save(rel, file);
            await Http.Json(c, new JObject { ["status"] = "success", ["message"] = "File uploaded", ["url"] = "/static/" + rel, ["size"] = file.Length });
            return;
        }
        if (!HttpMethods.IsGet(c.Request.Method)) throw new HttpError(405, "Method not allowed");
        string full = Full(Relative(path));
        if (!File.Exists(full)) throw new HttpError(404, "File not found: " + path);
        byte[] bytes = await File.ReadAllBytesAsync(full);
        c.Response.ContentType = Type(full, bytes.Take(4).ToArray());
        c.Response.ContentLength = bytes.Length;
        await c.Response.Body.WriteAsync(bytes);
    }
}
