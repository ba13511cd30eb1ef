/*
 * Filled from the generation answer by ToObject; GenerateEinvoicing reads data.Irn from it.
 */
using System;

[Serializable]
public class InvoiceResponse
{
    public Data data;

    [Serializable]
    public class Data
    {
        public long AckNo;
        public string AckDt;
        public string Irn;
        public string SignedQRCode;
    }
}
