/*
 * Drives the HR screens of the app through a scripted App and checks both the database and what
 * each screen shows. Each test starts with Business, which signs in as a business and returns the
 * database prefix for that business's data. Helpers then add employees, tasks and jobs the same
 * way a player would. Put writes straight to the server to set up months the clock cannot reach.
 * WithFtp starts a file server before the App is built, so that image uploads have somewhere to
 * land.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

// Area G (HR): employees, roles, attendance, photos, employee accounts and service jobs, run as the player runs them.
public class HrTests
{
    /// <summary>
    /// Read once per test run. Every date key and month name below comes from this value, so
    /// assertions and the app must agree on the same day.
    /// </summary>
    static readonly DateTime Today = DateTime.Now;
    static string Month => Today.ToString("MMMM");
    /// <summary>
    /// Builds a date key in the form the attendance nodes use: two-digit day, then month and year
    /// without padding. Day 5 in month 3 gives "05-3-" followed by the year.
    /// </summary>
    static string Day(int d) => d.ToString("00") + "-" + Today.Month + "-" + Today.Year;

    /// <summary>
    /// Returns the App and the "&lt;UserId&gt;/SoftwareDetails/" prefix that every business path
    /// below is appended to.
    /// </summary>
    static (App app, string s) Business()
    {
        var app = new App();
        app.SignedInWithBusiness();
        return (app, app.Show("DatabaseManager.UserId") + "/SoftwareDetails/");
    }

    /// <summary>
    /// Fields are set before AddEmployeeData is called, because the call reads them. The salary is
    /// always 15500, which the hourly card test relies on.
    /// </summary>
    static void AddEmployee(App app, string name, string mobile, string salaryType = "Monthly") =>
        app.Run("set AddEmployee.LegalName " + name, "set AddEmployee.MobileNumber " + mobile, "set AddEmployee.Salary 15500",
            "set AddEmployee.SalaryType " + salaryType, "call AddEmployee.AddEmployeeData");

    /// <summary>
    /// The EmployeeJobs object is activated first, then the name and salary are set, then
    /// SendEmployeeJobs stores the task.
    /// </summary>
    static void AddTask(App app, string name, string salary) =>
        app.Run("call EmployeeJobs.gameObject.SetActive true", "set EmployeeJobs.TaskName " + name, "set EmployeeJobs.Salary " + salary, "call EmployeeJobs.SendEmployeeJobs");

    // A job with two tasks, created on the jobs page.
    static string CreateJob(App app, string image = null)
    {
        // LoadStates runs before the party state is set. Each TaskName/AddTasks pair adds one
        // task, so the job gets two tasks in this order.
        app.Run("call CreateJobs.LoadStates", "set CreateJobs.PartyName Mehta Textiles", "set CreateJobs.PartyState Maharashtra, Code:27", "set CreateJobs.JobTitle AC repair",
            "set CreateJobs.JobUrgency Urgent", "set CreateJobs.TaskName Inspect", "call CreateJobs.AddTasks", "set CreateJobs.TaskName Refill", "call CreateJobs.AddTasks");
        // FileBrowser.nextPath decides which file AddImage picks up, so it has to be set before
        // the call.
        if (image != null) app.Run("set FileBrowser.nextPath " + image, "call CreateJobs.AddImage");
        app.Run("call CreateJobs.CreateJob");
        // The key is the last dot-separated part of the path of the first child under
        // Jobs/JobData. When only one job exists, that is the job just created.
        return app.Db(app.Show("DatabaseManager.UserId") + "/SoftwareDetails/Jobs/JobData").First.Path.Split('.').Last();
    }

    // The FTP server the image uploads reach, its root this App's files folder.
    static App WithFtp()
    {
        // The folder is a fixed temp path, so every test that calls this shares it.
        string files = Path.Combine(Path.GetTempPath(), "ledger-hr-ftp");
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Enterprise.slnx"))) root = Path.GetDirectoryName(root);
        // Waits for the start script to finish and fails the test unless it exits with 0, so the
        // server is up before the App exists.
        using (var p = Process.Start("bash", new[] { Path.Combine(root, "stubs/Services/ftp/start"), files })) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
        // Set only while the App is being constructed. The finally block clears it again after new
        // App() has run, so later App instances in the same process do not pick it up.
        Environment.SetEnvironmentVariable("SERVICES_FILES_DIR", files);
        try { return new App(); } finally { Environment.SetEnvironmentVariable("SERVICES_FILES_DIR", null); }
    }

    /// <summary>
    /// Writes a blank texture of the given size as a PNG named after its size and returns the path.
    /// The same size always reuses, and overwrites, the same file.
    /// </summary>
    static string Png(int w, int h)
    {
        string path = Path.Combine(Path.GetTempPath(), $"hr-{w}x{h}.png");
        var t = new UnityEngine.Texture2D(w, h);
        File.WriteAllBytes(path, t.EncodeToPNG());
        return path;
    }

    // What an earlier month or year left in the database (the clock cannot be turned back).
    static void Put(string path, object value)
    {
        using var client = new HttpClient();
        // The path gets ".json" appended and the value is JSON-serialised as the body. Under HTTP
        // PUT semantics the whole node at that path is replaced, not merged.
        var request = new HttpRequestMessage(HttpMethod.Put, Player.Scene.Server.BaseUrl + "/" + path + ".json") { Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(value)) };
        request.Headers.Add("X-Forwarded-Host", "records-store.example");
        // Throws on any non-success status, so a failed setup write fails the test instead of
        // leaving the data half set up.
        client.Send(request).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Builds day keys 01 to 28 of the given month and year, each marked "P". Month 12 gives keys
    /// from "01-12-&lt;year&gt;" to "28-12-&lt;year&gt;".
    /// </summary>
    static object Month30(int month, int year) => Enumerable.Range(1, 28).ToDictionary(d => $"{d:00}-{month}-{year}", d => "P");

    // Ravi joined last year and has marks this month; Sita joined last year; Mohan has another month of this year only.
    static (App app, string s) EarlierEmployees()
    {
        var (app, s) = Business();
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Ravi Kumar", "9876543210");
        AddEmployee(app, "Sita Devi", "9123456780");
        AddEmployee(app, "Mohan Lal", "9000000002");
        // other is a month of this year that is not the current one: February in January, January
        // otherwise.
        int last = DateTime.DaysInMonth(Today.Year, Today.Month), other = Today.Month == 1 ? 2 : 1;
        // Targets only the last day of the current month, so the rest of this employee's current
        // month, written by AddEmployee, stays.
        Put(s + $"EmployeeData/9876543210/Attendence/{Today.Year}/{Month}/{Day(last)}", "A");
        // Replaces only the node for last year, leaving this year's marks in place.
        Put(s + $"EmployeeData/9876543210/Attendence/{Today.Year - 1}", new { December = Month30(12, Today.Year - 1) });
        // Replacing the whole Attendence node drops the current year that AddEmployee created, so
        // this employee is left with last year's November only.
        Put(s + "EmployeeData/9123456780/Attendence", new Dictionary<string, object> { [(Today.Year - 1).ToString()] = new { November = Month30(11, Today.Year - 1) } });
        // Also replaces the whole Attendence node, so this employee keeps just the other month of
        // this year. The year 2000 date is used only to get the month's name.
        Put(s + "EmployeeData/9000000002/Attendence", new Dictionary<string, object> { [Today.Year.ToString()] = new Dictionary<string, object> { [new DateTime(2000, other, 1).ToString("MMMM")] = Month30(other, Today.Year) } });
        return (app, s);
    }

    /// <summary>
    /// Attendance rows are numbered from 1. The loop returns the first row whose phone number and
    /// date both match.
    /// </summary>
    static int Row(App app, string mobile, string date)
    {
        for (int i = 1; ; i++)
            if (app.Show($"AttendenceType[{i}].PhoneNumber") == mobile && app.Show($"AttendenceType[{i}].date") == date) return i;
    }

    [Fact]
    public void DesktopAttendanceOfEarlierEmployees()
    {
        var (app, s) = EarlierEmployees();
        using var _ = app;
        // Reloading is what fills in the current month for employees whose data came from earlier
        // periods.
        app.Run("call AddEmployee.GetEmployeeData");
        int last = DateTime.DaysInMonth(Today.Year, Today.Month);
        string month = $"{Today.Year}/{Month}";
        Assert.Equal("A", (string)app.Db(s + $"EmployeeData/9876543210/Attendence/{month}/{Day(last)}")); // other years do not overwrite this month
        // The second and third employees had no current month after setup, so a count equal to the
        // days in the month means every day was created on reload.
        Assert.Equal(last, app.Db(s + $"EmployeeData/9123456780/Attendence/{month}").Count());
        Assert.Equal(last, app.Db(s + $"EmployeeData/9000000002/Attendence/{month}").Count());
        // Row numbers are looked up, not assumed, because the order of rows across employees is
        // not fixed by this test.
        app.Run($"set AttendenceType[{Row(app, "9000000002", Day(last))}].dropdown OFF", $"set AttendenceType[{Row(app, "9876543210", Day(last))}].dropdown OT", "call AddEmployee.SendAttendence");
        Assert.Equal(("OFF", "OT"), ((string)app.Db(s + $"EmployeeData/9000000002/Attendence/{month}/{Day(last)}"), (string)app.Db(s + $"EmployeeData/9876543210/Attendence/{month}/{Day(last)}")));
    }

    [Fact]
    public void MobileAttendanceOfEarlierEmployees()
    {
        var (app, s) = EarlierEmployees();
        using var _ = app;
        // other is any day but today: day 2 when today is the 1st, day 1 otherwise.
        int ravi = 0, other = Today.Day == 1 ? 2 : 1;
        // Leaves the first employee's current month holding that one day and nothing for today.
        Put(s + $"EmployeeData/9876543210/Attendence/{Today.Year}/{Month}", new Dictionary<string, string> { [Day(other)] = "A" });
        app.Run("call AddEmployee.ReadEmployeeDataMobile");
        while (app.Show($"EmployeeMobileAttendence[{ravi}].Employeename") != "Ravi Kumar") ravi++;
        // Ravi's month holds another day only: a change of today's is sent too, before and after the date moves
        app.Run($"set EmployeeMobileAttendence[{ravi}].AttendenceDropdown OFF", "call AddEmployee.SendAttendenceMobile");
        // The mark is stored under today's key even though that key did not exist in the month
        // before sending.
        Assert.Equal("OFF", (string)app.Db(s + $"EmployeeData/9876543210/Attendence/{Today.Year}/{Month}/{Day(Today.Day)}"));
        // Moving the date back and forward again must return to today, so the second send also
        // writes to today's key.
        app.Run("call DateSettings.PrevDate", "call DateSettings.NextDate", $"set EmployeeMobileAttendence[{ravi}].AttendenceDropdown PL", "call AddEmployee.SendAttendenceMobile");
        Assert.Equal("PL", (string)app.Db(s + $"EmployeeData/9876543210/Attendence/{Today.Year}/{Month}/{Day(Today.Day)}"));
        // Mobile rows are read from index 0 here, unlike the desktop rows.
        Assert.Equal("Mohan Lal", app.Show("EmployeeMobileAttendence[1].Employeename"));
        Assert.Equal("1 P", app.Show("EmployeeMobileAttendence[1].AttendenceDropdown"));
        Assert.Equal("1 P", app.Show("EmployeeMobileAttendence[2].AttendenceDropdown")); // Sita: this year created
        app.Run("set EmployeeMobileAttendence[1].AttendenceDropdown A", "call AddEmployee.SendAttendenceMobile");
        Assert.Equal("A", (string)app.Db(s + $"EmployeeData/9000000002/Attendence/{Today.Year}/{Month}/{Day(Today.Day)}"));
        // The second employee had only last year's data, and now has a full current month.
        Assert.Equal(DateTime.DaysInMonth(Today.Year, Today.Month), app.Db(s + $"EmployeeData/9123456780/Attendence/{Today.Year}/{Month}").Count());
    }

    [Fact]
    public void RoleIsSavedOnceByName()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData", "set AddRole.RoleName Cashier", "set AddRole.TimeFrom 9:00 am", "set AddRole.TimeTo 6:00 pm",
            "set AddRole.Salary 15000", "set AddRole.SalaryDate 5", "set AddRole.AllowedPaidLeaves 2", "call AddRole.AddRoleData",
            "set AddRole.Salary 99", "call AddRole.AddRoleData");
        // The second AddRoleData, with salary 99, leaves the stored role unchanged, so an existing
        // role name is not overwritten.
        var role = app.Db(s + "RoleData/Cashier");
        // SalaryType was never set and is stored as "Monthly". The salary date entered as 5 is
        // read back as "6", and the asserted tuple fixes both.
        Assert.Equal(("9:00 am", "6:00 pm", "15000", "Monthly", "6", "2"),
            ((string)role["TimeFrom"], (string)role["TimeTo"], (string)role["Salary"], (string)role["SalaryType"], (string)role["SalaryDate"], (string)role["AllowedPaidLeaves"]));
    }

    [Fact]
    public void PredefinedTaskNeedsNameAndSalary()
    {
        var (app, s) = Business();
        using var _ = app;
        // The description is set once and used for both tasks added below.
        app.Run("call AddEmployee.GetEmployeeData", "set EmployeeJobs.TaskDescription Shirt stitching");
        AddTask(app, "Stitching", "40");
        // A task with an empty salary is not stored at all, as the Null check below shows.
        AddTask(app, "Ironing", "");
        Assert.Equal("40", (string)app.Db(s + "PredefinedJobs/Stitching/Salary"));
        Assert.Null(app.Db(s + "PredefinedJobs/Ironing"));
    }

    [Fact]
    public void EmployeeWithRolePrefillAndMonthOfAttendance()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        // Added before any role exists, so its stored Role is the empty string checked below.
        AddEmployee(app, "Sita Devi", "9123456780"); // a new business has no roles yet
        app.Run("set AddRole.RoleName Cashier", "set AddRole.TimeFrom 9:00 am", "set AddRole.TimeTo 6:00 pm", "set AddRole.Salary 15000", "call AddRole.AddRoleData",
            "set AddEmployee.Role Cashier", "call AddEmployee.RoleSelect");
        // RoleSelect copies the role's salary and times into the employee form. Substring(3) drops
        // the first three characters of the shown times before they are compared.
        Assert.Equal(("15000", "9:00 am", "6:00 pm"), (app.Show("AddEmployee.Salary"), app.Show("AddEmployee.FromTime").Substring(3), app.Show("AddEmployee.ToTime").Substring(3)));
        // Adds a new employee, tries again with the same number under another name, then tries
        // with an empty number. Only the first of these three should create a record.
        app.Run("set AddEmployee.LegalName Ravi Kumar", "set AddEmployee.MobileNumber 9876543210", "call AddEmployee.AddEmployeeData",
            "set AddEmployee.LegalName Ravi Again", "call AddEmployee.AddEmployeeData", "set AddEmployee.MobileNumber", "call AddEmployee.AddEmployeeData");

        Assert.Equal(("Ravi Kumar", "Cashier", "15000"), ((string)app.Db(s + "EmployeeData/9876543210/LegalName"), (string)app.Db(s + "EmployeeData/9876543210/Role"), (string)app.Db(s + "EmployeeData/9876543210/Salary")));
        // Holds the empty string, not null.
        Assert.Equal("", (string)app.Db(s + "EmployeeData/9123456780/Role"));
        var month = app.Db(s + $"EmployeeData/9876543210/Attendence/{Today.Year}/{Month}");
        Assert.Equal(DateTime.DaysInMonth(Today.Year, Today.Month), month.Count());
        Assert.Equal("P", (string)month[Day(Today.Day)]);
        // Days before the join day are marked "X". On the 1st there is no earlier day to check.
        if (Today.Day > 1) Assert.Equal("X", (string)month[Day(1)]);
        // Exactly two employees: the duplicate number and the empty number added nothing.
        Assert.Equal(2, app.Db(s + "EmployeeData").Count());
    }

    [Fact]
    public void EmployeeListCardsAndAttendanceCards()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Ravi Kumar", "9876543210");
        AddEmployee(app, "Anil Tailor", "9000000001", "Job Based");
        // The times are set after the job-based employee and before the hourly one, so only the
        // hourly employee is saved with them.
        app.Run("set AddEmployee.FromTime 9:00 am", "set AddEmployee.ToTime 6:00 pm");
        AddEmployee(app, "Hari Das", "9000000003", "Hourly");
        // Loaded twice, so the line counts below also check that reloading does not duplicate
        // cards.
        app.Run("call AddEmployee.GetEmployeeData", "call AddEmployee.GetEmployeeData");
        int hari = 0;
        while (app.Show($"AttendenceCard[{hari}].Employeename") != "Hari Das") hari++;
        Assert.Equal("139500", app.Show($"AttendenceCard[{hari}].UnitSalary")); // an hourly rate of 15500 over the 9 hours from 9 am to 6 pm
        string list = app.Show("AddEmployee.EmployeeProfileChildHolder"), cards = app.Show("AddEmployee.childholder");
        Assert.Contains("Ravi Kumar", list);
        Assert.Contains("9000000001", list);
        Assert.Contains("Anil Tailor", cards);
        // Each of the two employees appears on exactly one line of the cards.
        Assert.Equal(2, cards.Split('\n').Count(l => l.Contains("Ravi Kumar") || l.Contains("Anil Tailor")));
        string attendance = app.Show("AddEmployee.EmployeeAttendenceChildHolder");
        Assert.Contains("Ravi Kumar", attendance);
        Assert.DoesNotContain("Anil Tailor", attendance); // job based: no attendance card
    }

    [Fact]
    public void DetailPanelCountsTheChosenMonth()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Ravi Kumar", "9876543210");
        // SendProfile on the first card fills the detail panel for that employee.
        app.Run("call AddEmployee.GetEmployeeData", "call EmployeeCardDetails[0].SendProfile");
        Assert.Equal("Ravi Kumar", app.Show("EmployeeUIPanel.EmployeeName"));
        // An employee added today is present from today to the month's end. In a 30-day month,
        // joining on the 10th gives 21.
        Assert.Equal((DateTime.DaysInMonth(Today.Year, Today.Month) - Today.Day + 1).ToString(), app.Show("EmployeeUIPanel.PresentText"));
        Assert.StartsWith("inactive", app.Show("EmployeeUIPanel.PayslipButton"));
        // The panel takes a zero-based month here: (Month + 10) % 12 gives index 1, February, in
        // March, and index 11, December, in January.
        app.Run("set EmployeeUIPanel.month " + (Today.Month + 10) % 12); // the month before: no marks
        Assert.Equal("0", app.Show("EmployeeUIPanel.PresentText"));
    }

    [Fact]
    public void DesktopAttendanceMarkIsSaved()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Ravi Kumar", "9876543210");
        app.Run("call AddEmployee.GetEmployeeData");
        int last = DateTime.DaysInMonth(Today.Year, Today.Month);
        // Row numbers match day numbers, so the last row holds the last day's date.
        Assert.Equal(Day(last), app.Show($"AttendenceType[{last}].date"));
        app.Run($"set AttendenceType[{last}].dropdown A", "call AddEmployee.SendAttendence");
        Assert.Equal("A", (string)app.Db(s + $"EmployeeData/9876543210/Attendence/{Today.Year}/{Month}/{Day(last)}"));
        // The pending attendance map is emptied after a send.
        Assert.Equal("{}", app.Show("AddEmployee.Attendencetobesend"));
    }

    [Fact]
    public void MobileAttendanceFollowsTheDate()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Ravi Kumar", "9876543210");
        // NextDate moves the mobile view to the next day, and the mark below is stored under that
        // date.
        app.Run("call AddEmployee.ReadEmployeeDataMobile", "call DateSettings.NextDate");
        string date = app.Show("DateSettings.fulldate");
        app.Run("set EmployeeMobileAttendence[1].AttendenceDropdown OT", "call AddEmployee.SendAttendenceMobile");
        Assert.Equal("OT", (string)app.Db(s + $"EmployeeData/9876543210/Attendence/{Today.Year}/{Month}/{date}"));
        Assert.Equal("{}", app.Show("AddEmployee.AttendencetobesendMobile"));
        // This value is one-based: 12 in January, otherwise the current month minus one.
        int before = (Today.Month + 10) % 12 + 1; // the month before: no marks
        // The month index is set as the number followed by a dot, and the name as the month's full
        // name, before SendMonth loads that month.
        app.Run("set GetMonth.MonthIndex " + before + ".", "set GetMonth.MonthName " + new DateTime(2000, before, 1).ToString("MMMM"), "call GetMonth.SendMonth");
        // With no marks that month, the dropdown shows "0 X".
        Assert.Equal("0 X", app.Show("EmployeeMobileAttendence[1].AttendenceDropdown"));
    }

    [Fact]
    public void MobileProfileCountsTheMonth()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Ravi Kumar", "9876543210");
        app.Run("call AddEmployee.ReadEmployeeDataMobile", "set EmployeeMobileAttendence[1].AttendenceDropdown A", "call AddEmployee.SendAttendenceMobile",
            "call AddEmployee.ReadEmployeeDataMobile", "call EmployeeMobileAttendence[1].SendInformation");
        // Today is marked absent, so present counts the days after today. In a 30-day month on the
        // 10th that is 20 present and 1 absent.
        int present = DateTime.DaysInMonth(Today.Year, Today.Month) - Today.Day;
        Assert.Equal(("Ravi Kumar", present.ToString(), "1"), (app.Show("AttendenceProfileMobile.EmployeeName"), app.Show("AttendenceProfileMobile.PresentNumberText"), app.Show("AttendenceProfileMobile.AbsentNumberText")));
        Assert.Equal(present.ToString(), app.Show("AttendenceProfileMobile.pieChart.chartInfo[0].value"));
    }

    [Fact]
    public void PhotoFromCameraAndGalleryIsUploadedAndShown()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Ravi Kumar", "9876543210");
        AddEmployee(app, "Sita Devi", "9123456780");
        // Row 1 gets a 40×30 camera photo and row 2 a 20×50 gallery photo. Each nextPath is set
        // before its picker opens.
        app.Run("call AddEmployee.ReadEmployeeDataMobile", "call EmployeeMobileAttendence[1].SendInformation",
            "set NativeCamera.nextPath " + Png(40, 30), "call NativaCamreaCapture.OpenCamera",
            "call EmployeeMobileAttendence[2].SendInformation", "set NativeGallery.nextPath " + Png(20, 50), "call GalleryPicker.OpenGallery");
        // Uploads land under uploads/employees/<UserId>/, one file per employee, named by mobile
        // number.
        string folder = Path.Combine(Player.Scene.Server.FilesDir, "uploads/employees", s.Replace("/SoftwareDetails/", ""));
        Assert.True(File.Exists(Path.Combine(folder, "9123456780")) && File.Exists(Path.Combine(folder, "9876543210")));
        Assert.Equal("Exists", (string)app.Db(s + "EmployeeData/9876543210/ProfilePhoto"));
        // Reloading and opening row 2 again shows the 20-pixel-wide gallery image, read back from
        // the stored photo.
        app.Run("call AddEmployee.ReadEmployeeDataMobile", "call EmployeeMobileAttendence[2].SendInformation");
        Assert.Equal("20", app.Show("AttendenceProfileMobile.EmployeeProfileImage.texture.width"));
    }

    [Fact]
    public void JoinRequestAcceptedOrRejected()
    {
        using var app = new App();
        // Each SignUp leaves the new account's user id and token readable, so both are captured
        // right away.
        app.Run("set FirebaseAuthentication.Email ravi@staff.in", "set FirebaseAuthentication.Password staff123", "call FirebaseAuthentication.SignUp");
        string ravi = app.Show("BusinessManager.userid"), raviToken = app.Show("DatabaseManager.idToken");
        // The password is still set from the first sign-up and is reused.
        app.Run("set FirebaseAuthentication.Email sita@staff.in", "call FirebaseAuthentication.SignUp");
        string sita = app.Show("BusinessManager.userid"), sitaToken = app.Show("DatabaseManager.idToken");
        app.SignedInWithBusiness();
        string owner = app.Show("DatabaseManager.UserId");
        // Accept needs the owner id, the employee's id, name and token set first.
        app.Run("set Employee.OwnerUserId " + owner, "set Employee.EmployeeUserid " + ravi, "set Employee.Username Ravi Kumar", "set Employee.Employeeidtoken " + raviToken, "call Employee.Accept");
        Assert.Equal("Ravi Kumar", (string)app.Db(owner + "/Employee/" + ravi));
        Assert.Equal(owner, (string)app.Db("Employees/" + ravi + "/PersonalDetails/OwnerUserId"));
        // An accepted employee starts with Billing stored as the string "false".
        Assert.Equal("false", (string)app.Db("Employees/" + ravi + "/Permissions/Billing"));
        app.Run("set Employee.EmployeeUserid " + sita, "set Employee.Employeeidtoken " + sitaToken, "call Employee.Reject",
            "set FirebaseAuthentication.Email sita@staff.in", "set FirebaseAuthentication.Password staff123", "call FirebaseAuthentication.SignIn");
        // Signing in again with the rejected account's details no longer yields its user id.
        Assert.NotEqual(sita, app.Show("BusinessManager.userid")); // the account is gone
    }

    [Fact]
    public void PermissionsSavedAndShownAgain()
    {
        var (app, s) = Business();
        using var _ = app;
        string owner = app.Show("DatabaseManager.UserId");
        // No token is set for this employee. Sapwn builds the cards, and Permission on the first
        // card opens its toggles.
        app.Run("set Employee.OwnerUserId " + owner, "set Employee.EmployeeUserid staff1", "set Employee.Username Ravi Kumar", "call Employee.Accept",
            "call EmployeeManagement.Sapwn", "call EmployeeCard[0].Permission");
        Assert.Equal("False", app.Show("EmployeePermissionSender.BillingToggle"));
        // InventoryToggle is switched off again without posting, so the reopened toggles should
        // still show the posted value.
        app.Run("set EmployeePermissionSender.BillingToggle true", "set EmployeePermissionSender.InventoryToggle true", "call EmployeePermissionSender.PostPermission",
            "set EmployeePermissionSender.InventoryToggle false", "call EmployeeManagement.Sapwn", "call EmployeeCard[1].Permission");
        Assert.Equal("True", (string)app.Db("Employees/staff1/Permissions/Billing"));
        // Inventory shows True, the saved value, not the unposted false. The two toggles never set
        // stay False.
        Assert.Equal(("True", "True", "False", "False"), (app.Show("EmployeePermissionSender.BillingToggle"), app.Show("EmployeePermissionSender.InventoryToggle"),
            app.Show("EmployeePermissionSender.CustomerToggle"), app.Show("EmployeePermissionSender.MessagingToggle")));
    }

    [Fact]
    public void JobWithTasksAndImageIsSaved()
    {
        using var app = WithFtp();
        app.SignedInWithBusiness();
        string s = app.Show("DatabaseManager.UserId") + "/SoftwareDetails/";
        // Created with a 40×30 image, which becomes the job's first stored image.
        string id = CreateJob(app, Png(40, 30));
        var job = app.Db(s + "Jobs/JobData/" + id);
        Assert.Equal(("AC repair", "Urgent", "Started", "Maharashtra, Code:27"), ((string)job["JobTitle"], (string)job["Urgency"], (string)job["JobStatus"], (string)job["PartyState"]));
        // Tasks are read back in the order they were added.
        Assert.Equal(new[] { "Inspect", "Refill" }, job["TaskDetails"].Children().Select(t => (string)t.First["TaskName"]));
        // Jobs are also indexed by creation day as yyyyMMdd, pointing back to the job key.
        Assert.Equal(id, (string)app.Db(s + $"Jobs/DatewiseJobs/{Today:yyyyMMdd}/{id}"));
        // Job images are stored as <jobId>_<index>, starting at 0, under LedgerFloJobs/<UserId>.
        Assert.True(File.Exists(Path.Combine(Player.Scene.Server.FilesDir, "LedgerFloJobs", s.Replace("/SoftwareDetails/", ""), id + "_0")));
        Assert.Contains("AC repair", app.Show("CreateJobs.JobChild"));
    }

    [Fact]
    public void CustomerLookupFillsTheJobForm()
    {
        var (app, s) = Business();
        using var _ = app;
        // The customer is saved first. LoadCustomerData then finds it by the phone number set on
        // the job form.
        app.Run("set CustomerPageManager.CustomerNameInput Mehta Textiles", "set CustomerPageManager.CustomerPhoneInput 9811122233",
            "set CustomerPageManager.CustomerAddressInput 12 MG Road, Pune", "set CustomerPageManager.PincodeInput 411001", "call CustomerPageManager.AddCustomer",
            "call CreateJobs.LoadStates", "set CreateJobs.PartyPhoneNumber 9811122233", "call CreateJobs.LoadCustomerData");
        Assert.Equal(("Mehta Textiles", "12 MG Road, Pune", "411001"), (app.Show("CreateJobs.PartyName"), app.Show("CreateJobs.BillingAddress"), app.Show("CreateJobs.Pincode")));
        // The looked-up address travels with the job into the details panel.
        app.Run("set CreateJobs.JobTitle AC repair", "call CreateJobs.CreateJob", "call CreateJobs.FetchJobs", "call JobCardDetails[0].SendData");
        Assert.Equal("12 MG Road, Pune", app.Show("JobUIData.PartyAddress"));
    }

    [Fact]
    public void JobsListedByPeriod()
    {
        var (app, s) = Business();
        using var _ = app;
        CreateJob(app);
        CreateJob(app);
        // Each period value is tried in turn, and both jobs from today must be listed for every
        // one of them.
        foreach (int period in new[] { 0, 1, 2 })
        {
            app.Run("set CreateJobs.DateInput " + period, "call CreateJobs.RetrieveJobOntheBasisofCalender");
            // Exactly two lines, so a repeated retrieval replaces the list instead of appending to
            // it.
            Assert.Equal(2, app.Show("CreateJobs.JobChild").Split('\n').Count(l => l.Contains("AC repair")));
        }
    }

    [Fact]
    public void JobMovedToCompletedIsRecordedForItsEmployees()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Sita Devi", "9123456780");
        // The sub-task below assigns this employee, and that assignment ties the job to the
        // employee's record.
        string id = CreateJob(app);
        // The stand-in engine's raycaster finds no panel under the pointer, so each drag is held still (Selected off) and its drop panel set.
        app.Run("call CreateJobs.FetchJobs", "call JobCardDetails[0].SendData", "call TaskDetails[0].AddSubTaskAssign", "set AddSubTaskPanelManager.SubTaskName Leak test",
            "set JobUIData.EmployeeDropdown Sita Devi", "call AddSubTaskPanelManager.CreateSubTask", "call CreateJobs.FetchJobs",
            "call JobCardDetails[0].Changeposition", "set JobCardDetails[0].Selected false", "set JobCardDetails[0].listObject CreateJobs.CompletedPanel", "call JobCardDetails[0].LeavePosition");
        // A move to the completed panel sets the status and adds the job key to each assigned
        // employee's Jobs node.
        Assert.Equal("Completed", (string)app.Db(s + $"Jobs/JobData/{id}/JobStatus"));
        Assert.Equal(id, (string)app.Db(s + $"EmployeeData/9123456780/Jobs/{id}"));
        Assert.Contains("AC repair", app.Show("CreateJobs.CompletedPanel"));
        // Moving back to pending reverses both: the status changes and the employee's job entry is
        // removed.
        app.Run("call JobCardDetails[0].Changeposition", "set JobCardDetails[0].Selected false", "set JobCardDetails[0].listObject CreateJobs.PendingPanel", "call JobCardDetails[0].LeavePosition");
        Assert.Equal("Pending", (string)app.Db(s + $"Jobs/JobData/{id}/JobStatus"));
        Assert.Null(app.Db(s + $"EmployeeData/9123456780/Jobs/{id}"));
    }

    [Fact]
    public void JobDetailsTaskAndImage()
    {
        using var app = WithFtp();
        app.SignedInWithBusiness();
        string s = app.Show("DatabaseManager.UserId") + "/SoftwareDetails/";
        string id = CreateJob(app, Png(40, 30));
        app.Run("call CreateJobs.FetchJobs", "call JobCardDetails[0].SendData");
        Assert.Equal(("AC repair", "Mehta Textiles"), (app.Show("JobUIData.JobName"), app.Show("JobUIData.PartyName")));
        // The instance is read directly, since the image list is not reached through Show.
        Assert.Single(JobUIData.Instance.Images); // the job's image, downloaded back
        // CreateTasks adds a third task. UploadLogo picks the 20×50 file and UploadToFirebase
        // stores it as the second image.
        app.Run("set JobUIData.TaskName Test run", "call JobUIData.CreateTasks", "set FileBrowser.nextPath " + Png(20, 50), "call JobUIData.UploadLogo", "call JobUIData.UploadToFirebase");
        Assert.Contains("Test run", app.Show("JobUIData.TaskChildHolder"));
        // Two tasks from CreateJob plus the one added here.
        Assert.Equal(3, app.Db(s + $"Jobs/JobData/{id}/TaskDetails").Count());
        Assert.Equal(id + "_1", (string)app.Db(s + $"Jobs/JobData/{id}/Images/{id}_1"));
        Assert.True(File.Exists(Path.Combine(Player.Scene.Server.FilesDir, "LedgerFloJobs", s.Replace("/SoftwareDetails/", ""), id + "_1")));
    }

    [Fact]
    public void SubTaskAddedAndTicked()
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddEmployee(app, "Ravi Kumar", "9876543210");
        AddEmployee(app, "Sita Devi", "9123456780");
        string id = CreateJob(app);
        app.Run("call CreateJobs.FetchJobs", "call JobCardDetails[0].SendData", "call JobCardDetails[0].SendData");
        // The options text is split on quotes and only tokens with a space and no colon are kept,
        // which leaves the employee names. They are sorted so order does not matter.
        Assert.Equal(new[] { "Ravi Kumar", "Sita Devi" }, app.Show("JobUIData.EmployeeDropdown.options").Split('"').Where(t => t.Contains(' ') && !t.Contains(':')).OrderBy(t => t));
        // The sub-task goes under the second task. TaskSaveToggle also stores its name and
        // estimated time as a predefined task.
        app.Run("call TaskDetails[1].AddSubTaskAssign", "set AddSubTaskPanelManager.SubTaskName Leak test",
            "set AddSubTaskPanelManager.EstimatedTime 20", "set JobUIData.EmployeeDropdown Sita Devi", "set AddSubTaskPanelManager.TaskSaveToggle true", "call AddSubTaskPanelManager.CreateSubTask");
        string task = app.Show("AddSubTaskPanelManager.TaskId"), sub = app.Show("SubTaskDetails[0].SubTaskId");
        var saved = app.Db(s + $"Jobs/JobData/{id}/TaskDetails/{task}/SubTasks/{sub}");
        Assert.Equal(("Leak test", "9123456780", "False"), ((string)saved["SubTaskName"], (string)saved["EmployeeMobileNumber"], (string)saved["SubTaskStatus"]));
        Assert.Equal("Sita Devi", (string)app.Db(s + $"Jobs/JobData/{id}/Employees/9123456780"));
        // Saved because TaskSaveToggle was on.
        Assert.Equal("20", (string)app.Db(s + "Jobs/PredefinedTasks/Leak test/EstimatedTime"));
        Assert.Contains("Sita Devi", app.Show("TaskDetails[1].SubtaskChildHolder"));

        app.Run("set SubTaskDetails[0].StatusToggle true");
        // The toggle's write runs asynchronously, so the engine is settled before the database is
        // read.
        UnityEngine.StandIn.Engine.Settle(); // the toggle's PUT
        Assert.Equal("True", (string)app.Db(s + $"Jobs/JobData/{id}/TaskDetails/{task}/SubTasks/{sub}/SubTaskStatus"));
        app.Run("set SubTaskDetails[0].StatusToggle false");
        UnityEngine.StandIn.Engine.Settle(); // the toggle's PUT
        Assert.Equal("False", (string)app.Db(s + $"Jobs/JobData/{id}/TaskDetails/{task}/SubTasks/{sub}/SubTaskStatus"));
    }

    /// <summary>
    /// Quantity 3 at the task rate of 40 gives 120. An empty quantity gives 0.
    /// </summary>
    [Theory]
    [InlineData("3", "120")]
    [InlineData("", "0")]
    public void JobBasedSalaryIsRateTimesQuantity(string quantity, string salary)
    {
        var (app, s) = Business();
        using var _ = app;
        app.Run("call AddEmployee.GetEmployeeData");
        AddTask(app, "Stitching", "40");
        AddEmployee(app, "Anil Tailor", "9000000001", "Job Based");
        // Quantity 7 is applied first, so the asserted value has to come from recomputing with the
        // second quantity, not from the starting state.
        app.Run("call AddEmployee.GetEmployeeData", "call EmployeeCardDetails[0].SendProfile", "set UiTasks[0].TaskQuantity 7", "call UiTasks[0].ChangeSalary",
            "set UiTasks[0].TaskQuantity " + quantity, "call UiTasks[0].ChangeSalary");
        // The salary is shown as text with no decimals.
        Assert.Equal(salary, app.Show("UiTasks[0].Salary"));
    }
}
