// The inspector values of area G (HR), in their plainest form.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    static partial class Inspector
    {
        static T Scene<T>() where T : Component => (T)Engine.FindOrCreate(typeof(T));

        // HR (area G): the employee, role, attendance and job pages' dropdowns and prefabs.
        static void HR()
        {
            var months = Enumerable.Range(1, 12).Select(m => System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m)).ToList();
            var salaryTypes = new List<string> { "Monthly", "Yearly", "Weekly", "Bi-Weekly", "Hourly", "Job Based" };
            var days = Enumerable.Range(1, 31).Select(d => d.ToString()).ToList();
            var employee = Scene<AddEmployee>();
            employee.SalaryType.AddOptions(salaryTypes);
            employee.SalaryDate.AddOptions(days);
            employee.OpeningBalnceType.AddOptions(new List<string> { "To Pay", "To Collect" });
            employee.DefatultAttendenceDropdown.AddOptions(new List<string> { "P", "A" });
            employee.MonthDropdown.AddOptions(months);
                        var attendanceTypes = new List<string> { "X", "P", "A", "OT", "PL", "UPL", "OFF" };
            employee.MobileEmployeeAttendencePrefab.AddComponent<EmployeeMobileAttendence>().AttendenceDropdown.AddOptions(attendanceTypes);
            Scene<DateSettings>().AttendenceChildHolder = employee.EmployeeAttendenceChildHolderMobile;
            foreach (var name in new[] { "P", "A", "PL", "OFF", "UPL" })
                Scene<PieChart>().chartInfo.Add(new HorizontalChart.ChartElementInfo { name = name });
            employee.DatesShow.AddComponent<AttendenceType>().dropdown.AddOptions(attendanceTypes);
            var role = Scene<AddRole>();
            role.Salarytype.AddOptions(salaryTypes);
            role.SalaryDate.AddOptions(days);
            Scene<EmployeeUIPanel>().month.AddOptions(months);
            var jobs = Scene<CreateJobs>();
            jobs.JobUrgency.AddOptions(new List<string> { "Normal", "Moderate", "Urgent", "Not Fixed" });
            jobs.AddSubTaskPanel.AddComponent<AddSubTaskPanelManager>();
            jobs.DateInput.AddOptions(new List<string> { "Today", "This Week", "This Month" });
            // job images are read back from LedgerFloJobs (CloudImagesManager.DownloadImageFromFTP)
            Scene<CloudImagesManager>().remoteFolder = "LedgerFloJobs";
            var card = employee.AttendanceCard.AddComponent<AttendenceCard>();
            var chart = new GameObject("Chart");
            chart.transform.SetParent(employee.AttendanceCard.transform);
            card.chart = chart.AddComponent<HorizontalChart>();
            foreach (var name in new[] { "P", "A", "OT", "PL", "UPL", "OFF" })
                card.chart.chartElements.Add(new HorizontalChart.ChartElementInfo { name = name });
        }
    }
}
