/*
 * SellerDtls of IRNRequest; its Gstin is also sent with the e-invoice login.
 */
using System;

[Serializable]
public class SellerDtls
{
    public string Gstin;
    public string LglNm;
    public string Addr1;
    public string Loc;
    public int Pin;
    public string Stcd;
}
