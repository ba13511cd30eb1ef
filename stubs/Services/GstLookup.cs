// Replaces the Apps Script proxy to Gemini (script.google.com/macros/s/.../exec) that AddProduct asks for a
// product's GST details: POST form field `parameter` (the prompt, ending "for <product name>"). Answers the
// GSTData JSON (productBrandName, productShortDescription, retailSellPriceInINR, GSTPercent, CGSTPercent,
// SGSTPercent, CESSPercent, HSNCode) by looking the name up in the app's HSN table: the file named by
// HSN_TABLE_FILE, else src/Assets/StreamingAssets/HSN.csv found upward from the working folder; lines
// "code,description" with `$` for a comma inside the description (an optional third column is the GST
// rate; otherwise the usual rate of the HSN chapter is used). The price is not known, so it is left empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class GstLookup
{
    public sealed record Entry(string Code, string Description, HashSet<string> Words, double Rate);
    public sealed record Match(Entry Entry, string Brand);

    readonly object gate = new();
    List<Entry> table; string tablePath; DateTime tableTime;
    static readonly HashSet<string> Stop = new() { "and", "the", "for", "with", "other", "pack", "packet", "new", "best", "fresh", "what", "gst", "hsn", "rate", "code", "tax", "is", "of", "on" };

    static string Stem(string w) => w.Length > 4 && w.EndsWith("es") ? w[..^2] : w.Length > 3 && w.EndsWith("s") ? w[..^1] : w;
    static IEnumerable<string> Words(string s) => Regex.Matches(s.ToLowerInvariant(), "[a-z]+").Select(m => m.Value).Where(w => w.Length >= 3 && !Stop.Contains(w)).Select(Stem);

    /// <summary>Usual GST rate by HSN chapter, when the table has no rate column.</summary>
    static double ChapterRate(string code)
    {
        int ch = int.Parse(code.PadRight(2, '0')[..2]);
        return ch switch
        {
            <= 14 => 5, 15 => 5, <= 21 => 12, 22 => 18, 23 => 5, 24 => 28, <= 29 => 18, 30 => 12, 31 => 5, <= 40 => 18,
            <= 43 => 12, <= 48 => 12, 49 => 0, <= 63 => 5, 64 => 12, <= 70 => 18, 71 => 3, <= 86 => 18, 87 => 28, <= 92 => 18,
            93 => 28, <= 96 => 18, 97 => 12, _ => 18
        };
    }

    static string FindTable()
    {
        string env = Environment.GetEnvironmentVariable("HSN_TABLE_FILE");
        if (!string.IsNullOrEmpty(env)) return env;
        foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string f = Path.Combine(d.FullName, "src", "Assets", "StreamingAssets", "HSN.csv");
                if (File.Exists(f)) return f;
            }
        return null;
    }

    List<Entry> Table()
    {
        string path = FindTable();
        if (path == null || !File.Exists(path)) throw new HttpError(500, "HSN table not found (set HSN_TABLE_FILE or ship src/Assets/StreamingAssets/HSN.csv)");
        lock (gate)
        {
            if (table != null && path == tablePath && File.GetLastWriteTimeUtc(path) == tableTime) return table;
            table = File.ReadLines(path).Select(l => l.Split(',')).Where(p => p.Length >= 2 && Regex.IsMatch(p[0].Trim(), "^[0-9]{2,8}$"))
                .Select(p =>
                {
                    string desc = p[1].Replace('$', ',').Trim().Trim('"');
                    double rate = p.Length > 2 && double.TryParse(p[2].Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : ChapterRate(p[0].Trim());
                    return new Entry(p[0].Trim(), desc, Words(desc).ToHashSet(), rate);
                }).ToList();
            tablePath = path; tableTime = File.GetLastWriteTimeUtc(path);
            return table;
        }
    }

    /// <summary>The table entry sharing most words with the text (ties: most specific code, shortest description), or null.</summary>
    public Match Find(string text)
    {
        var words = Words(text).Distinct().ToList();
        if (words.Count == 0) return null;
        bool Hit(Entry e, string w) => e.Words.Contains(w) || (w.Length >= 4 && e.Words.Any(d => d.StartsWith(w) || (d.Length >= 4 && w.StartsWith(d))));
        var best = Table().Select(e => (e, score: words.Count(w => Hit(e, w)))).Where(x => x.score > 0)
            .OrderByDescending(x => x.score).ThenByDescending(x => x.e.Code.Length).ThenBy(x => x.e.Description.Length).FirstOrDefault();
        if (best.e == null) return null;
        var names = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(w => Regex.IsMatch(w, "^[A-Za-z][A-Za-z&'.-]+$")).ToList();
        bool Plain(string w) => !Stop.Contains(w.ToLowerInvariant()) && !Hit(best.e, Stem(w.ToLowerInvariant()));
        var lead = names.TakeWhile(Plain).ToList();
        string brand = lead.Count > 0 ? string.Join(" ", lead) : names.FirstOrDefault(Plain) ?? "";
        return new Match(best.e, brand);
    }

    public static string Percent(double r) => r.ToString("0.##", CultureInfo.InvariantCulture);

    public async Task Handle(HttpContext c)
    {
        string prompt = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync())["parameter"].ToString() : c.Request.Query["parameter"].ToString();
        if (string.IsNullOrWhiteSpace(prompt)) throw new HttpError(400, "Missing parameter");
        int at = prompt.LastIndexOf(" for ", StringComparison.OrdinalIgnoreCase);
        string product = (at >= 0 ? prompt[(at + 5)..] : prompt).Trim();
        var m = Find(product) ?? throw new HttpError(404, $"No HSN entry matches '{product}'");
        string desc = m.Entry.Description.Length > 120 ? m.Entry.Description[..120].TrimEnd() : m.Entry.Description;
        await Http.Json(c, new JObject
        {
            ["productBrandName"] = m.Brand, ["productShortDescription"] = char.ToUpperInvariant(desc[0]) + desc[1..],
            ["retailSellPriceInINR"] = "", ["GSTPercent"] = Percent(m.Entry.Rate), ["CGSTPercent"] = Percent(m.Entry.Rate / 2),
            ["SGSTPercent"] = Percent(m.Entry.Rate / 2), ["CESSPercent"] = "0", ["HSNCode"] = m.Entry.Code
        });
    }
}
