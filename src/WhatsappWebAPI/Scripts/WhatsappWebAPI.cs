using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

public class WhatsappWebAPI : MonoBehaviour
{
    public static WhatsappWebAPI instance;
    public string apiUrl = "https://whatsapp-api.example/send";

    void Awake()
    {
        instance = this;
    }

    public void SendBillsOnWhatsApp(BillData bill)
    {
        // The bill's PDF must already be saved here; File.ReadAllBytes throws on a missing file
        // before any coroutine starts, so nothing is sent.
        string path = Application.persistentDataPath + "/Bills/" + bill.billID + ".pdf";
        Dictionary<string, string> values = TemplateValues(bill.customerDetails.Name, bill);
        // Amount, Date and BillType are added only for bill messages; a reminder supplies its own
        // Amount, DueDate and DaysPast.
        values["Amount"] = ApplicationManager.instance.FormatCurrencyWithCommas(bill.TotalAmount);
        values["Date"] = bill.Date;
        values["BillType"] = bill.BillType;
        string message = FillTemplate(SettingsPage.instance.messageSettings.documentMessageData, values);
        StartCoroutine(Send(bill.customerDetails.phoneNumber, message, File.ReadAllBytes(path), Path.GetFileName(path), null));
    }

    public void SendPaymentDueReminder(string phoneNumber, string dueDate, string customerName, BillData bill, string daysPast, float dueAmount, Action onDone)
    {
        StartCoroutine(SendReminder(phoneNumber, customerName, ApplicationManager.instance.FormatCurrencyWithCommas(dueAmount), dueDate, daysPast, bill, onDone));
    }

    // The payment reminder of both WhatsappWebAPI and WhatsAppSender: the reminder template filled in and sent; onDone is called whether or not it went.
    public IEnumerator SendReminder(string phoneNumber, string customerName, string amount, string dueDate, string daysPast, BillData bill, Action onDone)
    {
        Dictionary<string, string> values = TemplateValues(customerName, bill);
        values["Amount"] = amount;
        values["DueDate"] = dueDate;
        values["DaysPast"] = daysPast;
        // Yielding the Send coroutine runs it inside this one, so onDone fires once Send has
        // finished.
        yield return Send(phoneNumber, FillTemplate(SettingsPage.instance.messageSettings.reminderMessageData, values), null, null, onDone);
    }

    public string MakeUpiPayment(string upiId, string name, float amount, string note)
    {
        // Only name and note are escaped. The amount uses invariant culture with two decimals, so
        // 1234.5 gives am=1234.50 whatever the device culture.
        return "upi://pay?pa=" + upiId + "&pn=" + Uri.EscapeDataString(name) + "&am=" + amount.ToString("0.00", CultureInfo.InvariantCulture) + "&tn=" + Uri.EscapeDataString(note);
    }

    Dictionary<string, string> TemplateValues(string customerName, BillData bill)
    {
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        values["CustomerName"] = customerName;
        values["BusinessName"] = SettingsPage.instance.businessDetails.BusinessName;
        // Keys match case-insensitively, so {customername} fills too. Prefix and number are joined
        // as they are: prefix "INV-" and number 42 give "INV-42", and without a bill the value is
        // empty.
        values["InvoiceNumber"] = bill == null ? "" : SettingsPage.instance.invoiceSettings.BillNumberPrefix + bill.invoiceNumber;
        return values;
    }

    // Replaces each {variable} of the template's message with its value; a variable without one is left as written.
    string FillTemplate(MessageTemplateData template, Dictionary<string, string> values)
    {
        // Braces holding no other braces are matched and the name trimmed, so "{ Amount }" fills.
        // With Amount = 500, "Due {Amount} {Other}" becomes "Due 500 {Other}".
        return Regex.Replace(template.message, @"\{([^{}]+)\}", match => values.TryGetValue(match.Groups[1].Value.Trim(), out string value) ? value : match.Value);
    }

    public IEnumerator Send(string phoneNumber, string message, byte[] file, string fileName, Action onDone)
    {
        string to = phoneNumber.TrimStart('+');
        // A leading + is dropped, and a ten-digit number gets 91 in front: "0123456789" becomes
        // "910123456789". Other lengths go out unchanged.
        if (to.Length == 10)
        {
            to = "91" + to;
        }
        WWWForm form = new WWWForm();
        form.AddField("to", to);
        form.AddField("message", message);
        if (file != null)
        {
            form.AddBinaryData("file", file, fileName, "application/pdf");
        }
        using (UnityWebRequest request = UnityWebRequest.Post(apiUrl, form))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                ErrorHandler.Log("Sent on WhatsApp to " + to);
            }
            else
            {
                // The gateway's response body is preferred; request.error is shown only when the
                // body is empty.
                ErrorHandler.LogError("Failed to send on WhatsApp to " + to + ": " + (string.IsNullOrEmpty(request.downloadHandler.text) ? request.error : request.downloadHandler.text));
            }
        }
        onDone?.Invoke();
    }
}
