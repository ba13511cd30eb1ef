/*
 * Reads a Tally XML export from a fixed path and turns each voucher into a JSON transaction
 * object. It also supplies a Json.NET converter that accepts a single value or an array wherever a
 * list is expected. ReadData visits every DSPVCHDATE element and reads the voucher's other fields
 * from that element's parent. It fills defaults where a field is missing, then only counts and
 * logs the finished list. SingleOrArray is attached to list properties so that XML converted to
 * JSON deserializes into a list either way: one child becomes an object and several become an
 * array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ReadTallyData : MonoBehaviour
{
    public string filepath = @"C:\Users\user\Desktop\Nally.xml";
    // Start is called before the first frame update
    void Start()
    {
        
    }
    public void ReadData()
    {
        // XDocument.Load throws if the file at filepath is missing or is not well-formed XML, and
        // nothing in ReadData catches it.
        XDocument doc = XDocument.Load(filepath);
        List<JObject> transactions = new List<JObject>();

        // Navigate to Tally voucher date nodes
        foreach (XElement dateElement in doc.Descendants("DSPVCHDATE"))
        {
            // The date element's parent is treated as the voucher row, so every other field is
            // read from that parent's children.
            string date = dateElement.Value;

            // Get corresponding fields from sibling nodes
            string ledger = dateElement.Parent.Element("DSPVCHLEDACCOUNT")?.Value ?? "Unknown Ledger";
            // The debit amount is used when it parses as a non-zero number, otherwise the credit
            // text is used as written. Dr "0" with Cr "1500.00" gives "1500.00"; Dr "250.00" gives
            // "250.00". The chosen value stays a string.
            string drAmount = dateElement.Parent.Element("DSPVCHDRAMT")?.Value ?? "0";
            string crAmount = dateElement.Parent.Element("DSPVCHCRAMT")?.Value ?? "0";
            string balance = dateElement.Parent.Element("DSPVCHLEDBALANCE")?.Value;
            string description = dateElement.Parent.Element("VCHLEDNARREXPLOSION")?.Value ?? "No description";

            // Create JSON transaction format
            JObject transaction = new JObject
            {
                { "Date", date }, // Date as-is
                { "Time", "00:00" }, // Since Tally doesn't provide time, set default
                { "TransactionID", Guid.NewGuid().ToString() },
                { "amount", double.TryParse(drAmount, NumberStyles.Any, CultureInfo.InvariantCulture, out double drValue) && drValue != 0 ? drAmount : crAmount },
                { "bankAccountId", ledger }, // Ledger Name (e.g., "SBI", "CASH")
                { "billId", "Transaction" },
                { "partyName", "Unknown" }, // No direct party info available
                { "partyPhone", "" }, // No phone info available
                { "remarks", description },
                { "source", 0 }
            };

            // Each read assigns fresh GUIDs, so loading the same file twice gives the same
            // vouchers different TransactionIDs.
            transactions.Add(transaction);
        }

        // Debug count of transactions
        Debug.Log(transactions.Count);
    }
}

public class SingleOrArray<T> : Newtonsoft.Json.JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(List<T>);

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        var token = JToken.Load(reader);
        if (token.Type == Newtonsoft.Json.Linq.JTokenType.Array)
            return token.ToObject<List<T>>(serializer);
        // A token that is not an array, such as one object, is wrapped into a one-element list.
        return new List<T> { token.ToObject<T>(serializer) };
    }

    /// <summary>
    /// Writes the list as it is, so a one-element list goes out as an array even if it was read
    /// from the single form.
    /// </summary>
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer) => serializer.Serialize(writer, value);
}
