/*
 * ValDtls of IRNRequest: six doubles, sent even when left at 0.
 */
using System;

[Serializable]
public class ValDtls
{
    public double AssVal;
    public double CgstVal;
    public double SgstVal;
    public double IgstVal;
    public double CesVal;
    public double TotInvVal;
}
