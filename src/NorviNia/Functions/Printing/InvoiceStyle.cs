// E-way bill layouts (InvoiceSettings.EwayBillStyle): the theme-coloured detailed page, as bill style 0, or the small plain one.
public enum InvoiceStyle
{
    Stylish,
    Small
}
