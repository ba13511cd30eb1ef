using TMPro;
using UnityEngine;

// One row of the employee list, filled by AddEmployee.ReadEmployeeData.
public class EmployeeListProfile : MonoBehaviour
{
    public TMP_Text EmployeeName;
    public TMP_Text Role;
    public TMP_Text MobileNumber;
    public AddEmployee.EmployeeDetails details;
    public GameObject Employeeprofile;
    public EmployeeUIPanel EmployeeUIPanel;
}
