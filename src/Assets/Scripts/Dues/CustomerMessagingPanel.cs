/*
 * Sends a WhatsApp payment reminder for the customer in details, passing "today" and the mobile
 * number prefixed with "91".
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CustomerMessagingPanel : MonoBehaviour
{
    public WhatsAppSender sender;
    public TMP_Text customerNameShow;
    public TMP_Text customerDueShow;

    public WhatsAppSender.DueCustomersDetails details;

    public void sendMessage()
    {
        sender.sendPaymentReminder(details.Customername, details.CustomerDueAmount, "today", "91" + details.CustomerMobilenumber);
    }
}
