/*
 * Labels itself with a business name; SetUserId points DatabaseManager.instance.UserId at
 * userid/BusinessName, for example u1/Shop.
 */
using TMPro;
using UnityEngine;

public class BusinessesButton : MonoBehaviour
{
    public string userid;
    public string BusinessName;
    void Start()
    {
        transform.GetComponentInChildren<TMP_Text>().text = BusinessName;
    }
    public void SetUserId()
    {
        DatabaseManager.instance.UserId = userid + '/' + BusinessName;
    }
}
