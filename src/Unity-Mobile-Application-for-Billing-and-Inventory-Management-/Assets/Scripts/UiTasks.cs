/*
 * Computes a task's pay as its stored salary times the entered quantity and shows it in a label.
 */
using TMPro;
using UnityEngine;

public class UiTasks : MonoBehaviour
{
    public TMP_Text Salary;
    public TMP_Text TaskName;
    public TMP_InputField TaskQuantity;

    public EmployeeJobs.EmployeePredefinedTasks taskinformation;



    #region TaskFunctionalities
    public void ChangeSalary()
    {
        // With no stored salary the label is left unchanged.
        if (taskinformation.Salary != null && taskinformation.Salary != string.Empty)
        {
            if (TaskQuantity.text != string.Empty)
            {
                // For example, salary "250" and quantity "3" give 750; non-numeric text makes
                // Parse throw.
                double presentSalary = double.Parse(taskinformation.Salary) * double.Parse(TaskQuantity.text);
                Salary.text = presentSalary.ToString();
            }
            else
            {
                Salary.text = "0";
            }
        }
    }
    #endregion


}
