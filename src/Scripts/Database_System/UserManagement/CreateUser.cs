using System;
using UnityEngine;

public class CreateUser : MonoBehaviour
{
    // A user's access to each part of the app, stored at Users/{id}/Permissions and UserRoles/{role}: "True" or "False".
    [Serializable]
    public class Permission
    {
        public string Billing;
        public string InventoryManagement;
        public string Accounting;
        public string ManageParty;
        public string Employees;
        public string User;
        public string Messaging;
        public string Settings;
    }

    // Users/{id}/UserDetails
    [Serializable]
    public class UserDetails
    {
        public string username;
    }
}
