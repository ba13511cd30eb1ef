/*
 * DocDtls section of IRNRequest: three strings, each dropped from the JSON when null.
 */
using System;

[Serializable]
public class DocDtls
{
    public string Typ;
    public string No;
    public string Dt;
}
