/*
 * Shows one employee in a list. When Permission is called, it opens the shared permission panel
 * with the toggles set from this employee's permissions and hands UserId to the
 * EmployeePermissionSender, so a later save writes to this employee.
 */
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
        // Each flag is compared with True, ignoring case, so True, true and TRUE switch the toggle
        // on. Null, empty or any other text switches it off. The same rule is applied to all four
        // permissions.
        if (!string.Equals(permissions.Billing, "True", System.StringComparison.OrdinalIgnoreCase))
        {
            EmployeePermissionSender.BillingToggle.isOn = false;
        }        
        else
        {
            EmployeePermissionSender.BillingToggle.isOn = true;
        }
        if (!string.Equals(permissions.CustomerManagement, "True", System.StringComparison.OrdinalIgnoreCase))
        {
            EmployeePermissionSender.CustomerToggle.isOn = false;
        }
        else
        {
            EmployeePermissionSender.CustomerToggle.isOn = true;
        }
        if (!string.Equals(permissions.InventoryManagement, "True", System.StringComparison.OrdinalIgnoreCase))
        {
            EmployeePermissionSender.InventoryToggle.isOn = false;
        }
        else
        {
            EmployeePermissionSender.InventoryToggle.isOn = true;
        }
        if (!string.Equals(permissions.WhatsappMessaging, "True", System.StringComparison.OrdinalIgnoreCase))
        {
            EmployeePermissionSender.MessagingToggle.isOn = false;
        }
        else
        {
            EmployeePermissionSender.MessagingToggle.isOn = true;
        }

    }
}
