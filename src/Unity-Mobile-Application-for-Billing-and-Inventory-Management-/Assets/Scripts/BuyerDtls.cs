/*
 * Buyer section of IRNRequest; the int Pin is always sent, and null strings are dropped.
 */
using System;

[Serializable]
public class BuyerDtls
{
    public string Gstin;
    public string LglNm;
    public string Pos;
    public string Addr1;
    public string Loc;
    public int Pin;
    public string Stcd;
}
