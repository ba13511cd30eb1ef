/*
 * Hands a due reminder to WhatsappWebAPI's SendReminder coroutine, and holds a serializable record
 * of one customer's due.
 */
using System;
using UnityEngine;

public class WhatsAppSender : MonoBehaviour
{
    public static WhatsAppSender instance;

    void Awake()
    {
        instance = this;
    }

    // The same reminder as WhatsappWebAPI.SendPaymentDueReminder, sent through it.
    public void sendPaymentReminder(string name, string amount, string dueDate, string phoneNumber)
    {
        // With no bill and days past "0", {InvoiceNumber} fills in empty and {DaysPast} as 0, and
        // nothing is called back.
        WhatsappWebAPI.instance.StartCoroutine(WhatsappWebAPI.instance.SendReminder(phoneNumber, name, amount, dueDate, "0", null, null));
    }

    [Serializable]
    public class DueCustomersDetails
    {
        public string Customername;
        public string CustomerMobilenumber;
        public string CustomerDueAmount;
    }
}
