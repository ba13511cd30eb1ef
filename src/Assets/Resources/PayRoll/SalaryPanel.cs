/// <summary>
/// Holds one employee's payroll record for a given Month and year, both ints: identity, bank and
/// tax ids as strings, and salary, allowance and deduction amounts as doubles. Serializable lets
/// Unity serialize these public fields.
/// </summary>
[System.Serializable]
public class EmpSalaryData
{
    public string mobileNumber;
    public string EmployeeName;
    public string AadhaarCardNumber;
    public string Role;
    public string empId;
    public string Department;
    public string BankAccountNumber;
    public string IFSCCode;
    public string UANNumber;
    public string PFAccNum;
    public string PANNumber;
    public string DateOfJoining;
    public int Month;
    public int year;

    public double BaseSalary;
    public double Bonuses;
    public double HRA;
    public double ConveyanceAllowance;
    public double fixedAllowance;
    public double ProvidentFund;
    public double EmployeeStateInsurance;
    public double ProfessionalTax;
    public double TDS;
    public double LoanDeductions;
    public string loanReference;
    public double FixedDeducation;
}
