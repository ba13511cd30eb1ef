/*
 * Opens the business page only while the count in BusinessManager.instance.Businesses is below the
 * active plan's numberOfBusinesses. Otherwise it logs an error and the page stays closed.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddBusinessButton : MonoBehaviour
{
    public GameObject BusinessPage;
    public void OpenBusinessPage()
    {
        if (BusinessManager.instance.Businesses.Count >= SubscriptionManager.instance.activeSubscriptionPlan.numberOfBusinesses)
        {
            ErrorHandler.LogError("Your current plan supports upto " + SubscriptionManager.instance.activeSubscriptionPlan.numberOfBusinesses.ToString() + ". You can upgrade the plan to add more businesses");
            return;
        }
        BusinessPage.SetActive(true);
    }
}
