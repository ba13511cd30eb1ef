/*
 * ShipDtls of IRNRequest, with the same fields as SellerDtls; null strings are omitted.
 */
using System;

[Serializable]
public class ShipDtls
{
    public string Gstin;
    public string LglNm;
    public string Addr1;
    public string Loc;
    public int Pin;
    public string Stcd;
}
