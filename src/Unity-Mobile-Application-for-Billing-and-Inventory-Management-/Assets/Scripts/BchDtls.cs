/*
 * BchDtls of an IRNRequest Item; Nm is dropped from the JSON when null.
 */
using System;

[Serializable]
public class BchDtls
{
    public string Nm;
}
