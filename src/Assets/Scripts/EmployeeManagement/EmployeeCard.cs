using TMPro;
using UnityEngine;

public class EmployeeCard : MonoBehaviour
{
    public Employee.EPermissions permissions;
    public string Username;
    public string UserId;
    public TMP_Text UsernameText;
    public GameObject PermissionPanel;
    public EmployeePermissionSender EmployeePermissionSender;
    public void Permission()
    {
        Debug.Log(permissions.Billing);
        PermissionPanel.SetActive(true);
        EmployeePermissionSender.UserId = UserId;
        if (permissions.Billing=="false")
        {
            EmployeePermissionSender.BillingToggle.isOn = false;
        }        
        else
        {
            EmployeePermissionSender.BillingToggle.isOn = true;
        }
        if (permissions.CustomerManagement == "false")
        {
            EmployeePermissionSender.CustomerToggle.isOn = false;
        }
        else
        {
            EmployeePermissionSender.CustomerToggle.isOn = true;
        }
        if (permissions.WhatsappMessaging == "false")
        {
            EmployeePermissionSender.MessagingToggle.isOn = false;
        }
        else
        {
            EmployeePermissionSender.MessagingToggle.isOn = true;
        }

    }
}
