/*
 * Holds a print page size and orientation; PDFViewer passes A4.
 */
using UnityEngine;

public class PrintingSettings
{
    public PageSizes pageSize;
    public bool portrait;

    public enum PageSizes {A2, A3, A4, A5, A6, Letter, Legal,tabloid,statement}
    
}
