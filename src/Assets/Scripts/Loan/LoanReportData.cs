/*
 * Unity component that only holds a public list of LoanData entries.
 */
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class LoanReportData : MonoBehaviour
{
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<LoanData> loanData = new List<LoanData>();
}
