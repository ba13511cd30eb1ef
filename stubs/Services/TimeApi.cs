// Replaces timeapi.io: GET /api/time/current/zone?timeZone=<IANA zone> answers the current time there
// in timeapi.io's shape (year, month, day, hour, minute, seconds, milliSeconds, dateTime, date, time, ...).
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Services;

static class TimeApi
{
    public static TimeZoneInfo Zone(string id)
    {
        // A zone the host system lacks is rejected here even when timeapi.io knows it; only
        // Asia/Kolkata falls back to a fixed +05:30 offset.
        try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
        catch (Exception) when (id == "Asia/Kolkata") { return TimeZoneInfo.CreateCustomTimeZone(id, TimeSpan.FromMinutes(330), id, "IST"); }
    }

    public static Task Handle(HttpContext c)
    {
        if (!c.Request.Path.Value.Equals("/api/time/current/zone", StringComparison.OrdinalIgnoreCase)) throw new HttpError(404, "Not found");
        string id = c.Request.Query["timeZone"];
        if (string.IsNullOrEmpty(id)) throw new HttpError(400, "timeZone is required");
        TimeZoneInfo zone;
        try { zone = Zone(id); } catch (Exception) { throw new HttpError(400, "Invalid Timezone"); }
        var t = TimeZoneInfo.ConvertTime(DateTime.UtcNow, zone);
        var inv = CultureInfo.InvariantCulture;
        return Http.Json(c, new JObject
        {
            ["year"] = t.Year, ["month"] = t.Month, ["day"] = t.Day, ["hour"] = t.Hour, ["minute"] = t.Minute, ["seconds"] = t.Second,
            ["milliSeconds"] = t.Millisecond, ["dateTime"] = t.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", inv), ["date"] = t.ToString("MM/dd/yyyy", inv),
            ["time"] = t.ToString("HH:mm", inv), ["timeZone"] = id, ["dayOfWeek"] = t.DayOfWeek.ToString(), ["dstActive"] = zone.IsDaylightSavingTime(t)
        });
    }
}
