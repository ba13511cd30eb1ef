// Replaces the chat assistant's WebSocket server (ChatbotManager.ServerUrl, ws://127.0.0.1:PORT/chat):
// takes {"type":"chat","content":...} and streams back {"type":"token","content":...} frames of a reply
// built from the prompt (an HSN/GST answer from the app's HSN table when the prompt names a product),
// then {"type":"stream_end"}; {"type":"stop"} ends the stream early.
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class ChatSocket
{
    readonly GstLookup gst;
    public ChatSocket(GstLookup gst) { this.gst = gst; }

    string Reply(string prompt)
    {
        GstLookup.Match m = null;
        try { m = gst.Find(prompt); } catch (HttpError) { }
        if (m == null)
            return $"I could not match \"{prompt.Trim()}\" to an HSN heading. Ask me about a product, for example \"GST on basmati rice\", and I will give its HSN code and GST rate.";
        var e = m.Entry;
        return $"**{e.Description}** falls under HSN **{e.Code}**. GST is **{GstLookup.Percent(e.Rate)}%**: " +
               $"CGST {GstLookup.Percent(e.Rate / 2)}% + SGST {GstLookup.Percent(e.Rate / 2)}% within a state, or IGST {GstLookup.Percent(e.Rate)}% between states.";
    }

    public async Task Handle(HttpContext c)
    {
        using var ws = await c.WebSockets.AcceptWebSocketAsync();
        var sending = new SemaphoreSlim(1);
        CancellationTokenSource current = null;
        Task streaming = Task.CompletedTask;
        var buffer = new byte[8192];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var text = new MemoryStream();
                WebSocketReceiveResult got;
                do { got = await ws.ReceiveAsync(buffer, c.RequestAborted); text.Write(buffer, 0, got.Count); } while (!got.EndOfMessage);
                if (got.MessageType == WebSocketMessageType.Close) { await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None); break; }
                JObject msg;
                try { msg = JObject.Parse(Encoding.UTF8.GetString(text.ToArray())); } catch (JsonException) { continue; }
                current?.Cancel();
                await streaming;
                if (Http.Str(msg, "type") == "chat" && !string.IsNullOrWhiteSpace(Http.Str(msg, "content")))
                {
                    current = new CancellationTokenSource();
                    streaming = Stream(ws, sending, Reply(Http.Str(msg, "content")), current.Token);
                }
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { }
        current?.Cancel();
    }

    static async Task Send(WebSocket ws, SemaphoreSlim sending, JObject frame)
    {
        await sending.WaitAsync();
        try { await ws.SendAsync(Encoding.UTF8.GetBytes(frame.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None); }
        finally { sending.Release(); }
    }

    static async Task Stream(WebSocket ws, SemaphoreSlim sending, string reply, CancellationToken stop)
    {
        try
        {
            foreach (var token in Regex.Matches(reply, @"\S+\s*").Select(m => m.Value))
            {
                if (stop.IsCancellationRequested) break;
                await Send(ws, sending, new JObject { ["type"] = "token", ["content"] = token });
                try { await Task.Delay(15, stop); } catch (OperationCanceledException) { }
            }
            await Send(ws, sending, new JObject { ["type"] = "stream_end" });
        }
        catch (WebSocketException) { }
    }
}
