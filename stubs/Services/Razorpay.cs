// Replaces the Razorpay order backend (http://203.0.113.10:3000): POST /create-order {amount, userId}
// answers a new order id; GET /check-payment-status?order_id= answers unpaid unless a test called MarkPaid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Services;

sealed class Razorpay
{
    readonly Dictionary<string, JObject> orders = new();

    public void MarkPaid(string orderId)
    {
        lock (orders)
        {
            if (!orders.TryGetValue(orderId ?? "", out var o)) throw new ArgumentException("No such order: " + orderId);
            o["status"] = "paid";
        }
    }

    public async Task Handle(HttpContext c)
    {
        string path = c.Request.Path.Value.TrimEnd('/');
        if (path == "/create-order" && HttpMethods.IsPost(c.Request.Method))
        {
            var body = await Http.JsonObject(c);
            if (!int.TryParse(body["amount"]?.ToString(), out int amount) || amount <= 0)
                throw new HttpError(400, new JObject { ["error"] = new JObject { ["code"] = "BAD_REQUEST_ERROR", ["description"] = "amount must be a positive whole number" } });
            const string abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            string id = "order_" + new string(Enumerable.Range(0, 14).Select(_ => abc[RandomNumberGenerator.GetInt32(abc.Length)]).ToArray());
            var order = new JObject
            {
                ["id"] = id, ["entity"] = "order", ["amount"] = amount, ["currency"] = "INR", ["status"] = "created",
                ["notes"] = new JObject { ["userId"] = Http.Str(body, "userId") }, ["created_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            lock (orders) orders[id] = order;
            await Http.Json(c, order);
        }
        else if (path == "/check-payment-status" && HttpMethods.IsGet(c.Request.Method))
        {
            string id = c.Request.Query["order_id"];
            string status;
            lock (orders) status = orders.TryGetValue(id ?? "", out var o) ? (string)o["status"] : null;
            if (status == null) { await Http.Json(c, new JObject { ["success"] = false, ["paid"] = false, ["error"] = "Order not found" }, 404); return; }
            await Http.Json(c, new JObject { ["success"] = true, ["paid"] = status == "paid", ["status"] = status, ["order_id"] = id });
        }
        else throw new HttpError(404, "Not found: " + path);
    }
}
