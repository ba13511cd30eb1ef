/*
 * Shows one employee's attendance profile: it tallies the current month's attendance codes into
 * counters, text labels and pie chart slices, and downloads the employee's photo, sized to fit.
 * Start only writes the month and year label. CalculateDays and DownloadImageFromFTP both read
 * employeedetails, so it must be set before either runs. CalculateDays finds the month's data by
 * reflection: it looks for a public field, named after the current English month, on the year's
 * attendance object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AttendenceProfileMobile : MonoBehaviour
{
    public AddEmployee.EmployeeDetails employeedetails;

    [Header("Texts")]
    public TMP_Text EmployeeName;
    public TMP_Text RoleText;
    public TMP_Text SalaryText;
    public TMP_Text PhoneNumberText;
    public TMP_Text FromTimeText;
    public TMP_Text ToTimeText;
    public TMP_Text SalaryCycleTExt;
    public TMP_Text AllowedPaidLeavesText;
    public TMP_Text PresentNumberText;
    public TMP_Text AbsentNumberText;
    public TMP_Text PaidLeavesText;
    public TMP_Text UPLText;
    public TMP_Text OffText;
    public int presentdays;
    public int absentdays;
    public int paidleavesdays;
    public int unpaidleaves;
    public int offdays;
    public string Date;
    public TMP_Text DateText;
    public PieChart pieChart;

    public RawImage EmployeeProfileImage;

    public GameObject ImageParent;

    public Transform ProfileContent;
    public Transform AttendenceContent;
  

    // Start is called before the first frame update
    void Start()
    {
        // Uses the device culture's month name, so on some devices this label can differ from the
        // invariant English name that CalculateDays uses to look up the field.
        Date = System.DateTime.Now.ToString("MMMM") + " " + System.DateTime.Now.Year.ToString();
        DateText.text = Date;
    }

    

    /// <summary>
    /// Counters are reset only when Attendence is non-null; with null attendance, the counters,
    /// texts and chart keep their previous values.
    /// </summary>
    public void CalculateDays()
    {
       
        if (employeedetails.Attendence != null)
        {
            presentdays = 0;
            absentdays = 0;
            offdays = 0;
            unpaidleaves = 0;
            paidleavesdays = 0;

            foreach (KeyValuePair<string, AddEmployee.YearAttendance> entry in employeedetails.Attendence)
            {
                // Invariant culture keeps the name English, such as "March", on any device locale,
                // so it can match a field name; it is always the current month, never a selected
                // one.
                string monthName = System.DateTime.Now.ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture);
                var monthField = entry.Value.GetType().GetField(monthName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

                // Only the entry whose key is the current year's digits is tallied; entries for
                // other years are skipped.
                if(entry.Key == System.DateTime.Now.Year.ToString())
                {
                    Dictionary<string, string> monthAttendance;
                    // A null month field is treated as an empty month.
                    if (monthField.GetValue(entry.Value) != null)
                    {
                        monthAttendance = monthField.GetValue(entry.Value) as Dictionary<string, string>;
                    }
                    else
                    {
                        monthAttendance = new Dictionary<string, string>();
                    }

                    // For an empty month the text labels are not rewritten and keep stale numbers,
                    // but the chart below still receives the zeros from the reset.
                    if(monthAttendance.Count > 0)
                    {
                        // Exact, case-sensitive matches: {"01":"P","02":"A","03":"P"} gives
                        // present 2 and absent 1. "X", "OT" and unknown codes add nothing.
                        foreach (KeyValuePair<string, string> dayEntry in monthAttendance)
                        {
                            if (dayEntry.Value == "X")
                            {
                                // Day off, no action needed
                            }
                            if (dayEntry.Value == "P")
                            {
                                // Mark employee as present
                                presentdays++;
                            }
                            if (dayEntry.Value == "A")
                            {
                                // Mark employee as absent
                                absentdays++;
                            }
                            if (dayEntry.Value == "OT")
                            {
                            }
                            if (dayEntry.Value == "PL")
                            {
                                paidleavesdays++;
                            }
                            if (dayEntry.Value == "UPL")
                            {
                                unpaidleaves++;
                            }
                            if (dayEntry.Value == "OFF")
                            {
                                offdays++;
                            }
                        }

                        PresentNumberText.text = presentdays.ToString();
                        AbsentNumberText.text = absentdays.ToString();
                        PaidLeavesText.text = paidleavesdays.ToString();
                        UPLText.text = unpaidleaves.ToString();
                        OffText.text = offdays.ToString();
                    }
                }
            }

            // Slice order is present, absent, paid leave, off, unpaid, which differs from the
            // label order; chartInfo needs at least five entries.
            pieChart.chartInfo[0].value = presentdays;
            pieChart.chartInfo[1].value = absentdays;
            pieChart.chartInfo[2].value = paidleavesdays;
            pieChart.chartInfo[3].value = offdays;
            pieChart.chartInfo[4].value = unpaidleaves;
        }
    }

    /// <summary>
    /// Must run through StartCoroutine, because it yields on the request; the URL path is built
    /// from the DatabaseManager user id and the employee's mobile number.
    /// </summary>
    public IEnumerator DownloadImageFromFTP()
    {
       
        string baseimageUrl = "https://uploads.example/static/uploads/employees/" + DatabaseManager.instance.UserId + "/" + employeedetails.MobileNumber;

        Debug.Log(baseimageUrl);

        UnityWebRequest request = UnityWebRequestTexture.GetTexture(baseimageUrl);
        request.SetRequestHeader("User-Agent", "UnityPlayer");

        yield return request.SendWebRequest();

        // On failure the error and the server's body are logged, and the current image and size
        // are left unchanged.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Error downloading image: " + request.error);
            string serverResponse = request.downloadHandler.text; // Get the response text from the server
            Debug.LogError("Download Handler Text Response: \n" + serverResponse);
        }
        else
        {
            Texture2D texture = DownloadHandlerTexture.GetContent(request);

           
            // Fits the longer side to 289 and keeps the aspect ratio: 578x289 becomes 289x144.5,
            // and 200x400 becomes 144.5x289.
            if (texture.width >= texture.height)
            {
                float newHeight = texture.height * 289f / texture.width;
                EmployeeProfileImage.GetComponent<RectTransform>().sizeDelta = new Vector2(289, newHeight);

            }
            else
            {
                float newWidth = texture.width * 289f / texture.height;

                EmployeeProfileImage.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, 289);
            }

            EmployeeProfileImage.GetComponent<RawImage>().texture = texture;

            Debug.Log("Image successfully downloaded and applied.");
        }
    }
}
