/*
 * The two WhatsApp templates: reminderMessageData for due reminders, documentMessageData for bill
 * messages.
 */
using System;

[Serializable]
public class MessagingSettings
{
    public MessageTemplateData reminderMessageData;
    public MessageTemplateData documentMessageData;
}
