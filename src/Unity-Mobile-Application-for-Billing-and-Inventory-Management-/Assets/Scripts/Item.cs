/*
 * One ItemList entry of IRNRequest. Its doubles are sent even when 0, since only nulls are
 * skipped; its strings, SlNo and IsServc included, are dropped when null.
 */
using System;

[Serializable]
public class Item
{
    public string SlNo;
    public string PrdDesc;
    public string IsServc;
    public string HsnCd;
    public BchDtls BchDtls;
    public double Qty;
    public string Unit;
    public double UnitPrice;
    public double TotAmt;
    public double Discount;
    public double PreTaxVal;
    public double AssAmt;
    public double GstRt;
    public double IgstAmt;
    public double CgstAmt;
    public double SgstAmt;
    public double CesRt;
    public double CesAmt;
    public double CesNonAdvlAmt;
    public double TotItemVal;
}
