/*
 * Fills one report row's text fields from its element data and GST data when the row starts. Every
 * text reference is optional, and a null one is skipped, so the same component can serve row
 * layouts that show different columns. Amounts print with two decimals, while the tax rate uses
 * its default text form.
 */
using UnityEngine;
using TMPro;

public class GSTR1_Element : MonoBehaviour
{
    public TMP_Text OriginalGSTIN;
    public TMP_Text OriginalInvoiceNumber;
    public TMP_Text OriginalInvoiceDate;

    public TMP_Text GSTINShow;
    public TMP_Text InvoiceNumber;
    public TMP_Text Date;
    public TMP_Text Value;
    public TMP_Text HSNCode;
    public TMP_Text TaxableValue;
    public TMP_Text GSTRate;

    public TMP_Text IGST;
    public TMP_Text CGST;
    public TMP_Text SGST;
    public TMP_Text CESS;
    public TMP_Text POS;

    public string billId;
    public string billType;

    /// <summary>
    /// These must be set before Start runs, because values are copied into the text fields only
    /// once and later changes are not redrawn here.
    /// </summary>
    public GSTR1_Report.GSTR1ElementData elementData;
    public GSTR1_Report.GSTR1GSTData gstData;

    private void Start()
    {
        if (GSTINShow != null)
        {
            GSTINShow.text = elementData.GSTIN;
        }
        if (InvoiceNumber != null)
        {
            InvoiceNumber.text = elementData.invoiceNumber;
        }
        if (Date != null)
        {
            Date.text = elementData.Date;
        }
        if (Value != null)
        {
            Value.text = elementData.invoiceValue.ToString("0.00");
        }
        if (HSNCode != null)
        {
            HSNCode.text = elementData.HSNCode;
        }
        if (TaxableValue != null)
        {
            TaxableValue.text = elementData.TaxableValue.ToString("0.00");
        }
        if (IGST != null)
        {
            IGST.text = elementData.IGST.ToString("0.00");
        }
        if (CGST != null)
        {
            CGST.text = elementData.CGST.ToString("0.00");
        }
        if (SGST != null)
        {
            SGST.text = elementData.SGST.ToString("0.00");
        }
        if (CESS != null)
        {
            CESS.text = elementData.CESS.ToString("0.00");
        }
        if (POS != null)
        {
            POS.text = elementData.POS;
        }
        if (GSTRate != null)
        {
            // The rate is read from gstData rather than elementData and printed with plain
            // ToString, without a fixed decimal format.
            GSTRate.text = gstData.GST.ToString();
        }
        if (OriginalInvoiceNumber != null)
        {
            // Read from the element itself, unlike the original date and GSTIN, which come from
            // originalBill.
            OriginalInvoiceNumber.text = elementData.originalInvoiceNumber;
        }
        if (OriginalInvoiceDate != null)
        {
            // Shows an empty date when no original bill is linked.
            OriginalInvoiceDate.text = elementData.originalBill != null ? elementData.originalBill.Date : "";
        }
        if (OriginalGSTIN != null)
        {
            // With a linked original bill, shows its customer's GSTIN; without one, falls back to
            // this row's own GSTIN.
            OriginalGSTIN.text = elementData.originalBill != null ? elementData.originalBill.customerDetails.Gstin : elementData.GSTIN;
        }
    }
}
