/*
 * EwbDtls section of IRNRequest; the int Distance goes out as 0 when unset, and null strings are
 * omitted.
 */
using System;

[Serializable]
public class EwbDtls
{
    public string Transid;
    public string Transname;
    public int Distance;
    public string Transdocno;
    public string TransdocDt;
    public string Vehno;
    public string Vehtype;
    public string TransMode;
}
