/*
 * TranDtls of IRNRequest: four strings, each omitted from the JSON when null.
 */
using System;

[Serializable]
public class TranDtls
{
    public string TaxSch;
    public string SupTyp;
    public string RegRev;
    public string IgstOnIntra;
}
