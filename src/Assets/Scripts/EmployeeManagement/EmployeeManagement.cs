/*
 * Lists the signed-in owner's employees as cards. Sapwn starts one coroutine, which reads the
 * owner's Employee map of employee id to username. For each entry it creates an EmployeeCard
 * carrying the id, the name and the shared permission panel and sender. It then fetches that
 * employee's Permissions node before moving on, so cards are filled one after another as each
 * permission request finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using TMPro;

public class EmployeeManagement : MonoBehaviour
{
    public void Sapwn()
    {
        StartCoroutine(SpawnEmployeeCards());
    }
    public GameObject EmployeeCard;
    public GameObject childholder;   
    public  Dictionary<string, string> EmployeeDictionary = new Dictionary<string, string>();
    public GameObject PermissionPanel;
    public EmployeePermissionSender EmployeePermissionSender;
    private IEnumerator SpawnEmployeeCards()
    {
        string databaseUrl = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/Employee.json";
        UnityWebRequest request = UnityWebRequest.Get(databaseUrl);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Data successfully retrieved from Firebase");

            string jsonResult = request.downloadHandler.text;
            Debug.Log(jsonResult);

            // Each successful fetch replaces EmployeeDictionary, whose keys are employee ids and
            // whose values are usernames.
            EmployeeDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonResult);


            foreach (var employees in EmployeeDictionary)
            {
               
                GameObject go = Instantiate(EmployeeCard, Vector3.zero, Quaternion.identity);              
                go.transform.SetParent(childholder.transform, false);
                go.GetComponent<EmployeeCard>().Username = employees.Value;
                go.GetComponent<EmployeeCard>().UserId = employees.Key;
                go.GetComponent<EmployeeCard>().UsernameText.text = employees.Value;
                go.GetComponent<EmployeeCard>().EmployeePermissionSender = EmployeePermissionSender;
                go.GetComponent<EmployeeCard>().PermissionPanel = PermissionPanel;
                // A default EPermissions is set first, so the card holds a non-null object while
                // its request runs or if that request fails.
                go.GetComponent<EmployeeCard>().permissions = new Employee.EPermissions();
                
                string databaseUrlPermissions = DatabaseManager.instance.databaseUrl + "Employees/" + employees.Key + "/Permissions.json";

                UnityWebRequest Request = UnityWebRequest.Get(databaseUrlPermissions);
                
                yield return Request.SendWebRequest();
                if (Request.result == UnityWebRequest.Result.Success)
                {
                    Debug.Log("Data successfully retrieved from Firebase");

                    string jsonResultPermissions = Request.downloadHandler.text;
                    // A missing node comes back as JSON null and deserializes to null; the ??
                    // fallback keeps permissions non-null.
                    go.GetComponent<EmployeeCard>().permissions = JsonConvert.DeserializeObject<Employee.EPermissions>(jsonResultPermissions) ?? new Employee.EPermissions();
                    
                    Debug.Log(jsonResultPermissions);
                }
                else
                {
                    Debug.LogError("Error retrieving data from Firebase: " + Request.error);

                }
            }
        }
        else
        {
            Debug.LogError("Error retrieving data from Firebase: " + request.error);
        }
    }
}
