/*
 * Body posted to the Invoice endpoint and kept in the bill's Einvoice; unset sections are left
 * out, because nulls are ignored.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class IRNRequest
{
    public string Version;
    public TranDtls TranDtls;
    public DocDtls DocDtls;
    public SellerDtls SellerDtls;
    public BuyerDtls BuyerDtls;
    public DispDtls DispDtls;
    public ShipDtls ShipDtls;
    public List<Item> ItemList;
    public ValDtls ValDtls;
    public EwbDtls EwbDtls;
}
