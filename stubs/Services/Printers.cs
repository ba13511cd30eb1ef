// Replaces the machine's printers as the operating system lists them (System.Drawing's
// PrinterSettings.InstalledPrinters asks CUPS, which the player points here with CUPS_SERVER): an IPP
// server answering CUPS-Get-Default, CUPS-Get-Printers and Get-Printer-Attributes with two idle printers.
// The printing itself is done by the app's SumatraPDF, whose stand-in the player installs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Services;

static class Printers
{
    public static readonly string[] Names = { "Label_Printer", "Office_Printer" };

    public static async Task Handle(HttpContext c)
    {
        if (c.Request.Method != "POST" || c.Request.ContentType?.StartsWith("application/ipp") != true) throw new HttpError(404, "Not found");
        var ms = new MemoryStream();
        await c.Request.Body.CopyToAsync(ms);
        byte[] req = ms.ToArray();
        if (req.Length < 8) throw new HttpError(400, "Not an IPP request");
        int op = req[2] << 8 | req[3];
        var r = new List<byte> { 2, 0, 0, 0 };          // IPP 2.0, successful-ok
        r.AddRange(req[4..8]);                          // request-id
        r.Add(0x01);
        Attr(r, 0x47, "attributes-charset", "utf-8");
        Attr(r, 0x48, "attributes-natural-language", "en");
        var listed = op == 0x4002 ? Names : new[] { Names[0] };  // all printers, or the default / the one asked about
        foreach (var name in listed)
        {
            r.Add(0x04);
            Attr(r, 0x42, "printer-name", name);
            Attr(r, 0x45, "printer-uri-supported", "ipp://localhost/printers/" + name);
            Attr(r, 0x41, "printer-info", name.Replace('_', ' '));
            Attr(r, 0x23, "printer-type", Int(0));
            Attr(r, 0x23, "printer-state", Int(3));       // idle
            Attr(r, 0x22, "printer-is-accepting-jobs", new byte[] { 1 });
        }
        r.Add(0x03);
        c.Response.ContentType = "application/ipp";
        c.Response.ContentLength = r.Count;
        await c.Response.Body.WriteAsync(r.ToArray());
    }

    static byte[] Int(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
    static void Attr(List<byte> r, byte tag, string name, string value) => Attr(r, tag, name, Encoding.UTF8.GetBytes(value));
    static void Attr(List<byte> r, byte tag, string name, byte[] value)
    {
        var n = Encoding.UTF8.GetBytes(name);
        r.Add(tag);
        r.Add((byte)(n.Length >> 8)); r.Add((byte)n.Length); r.AddRange(n);
        r.Add((byte)(value.Length >> 8)); r.Add((byte)value.Length); r.AddRange(value);
    }
}
