/*
 * Serializable template: a numeric type, placeholder variable names and the message text.
 */
using System;

[Serializable]
public class MessageTemplateData
{
    public int type;
    public string[] variables;
    public string message;
}
