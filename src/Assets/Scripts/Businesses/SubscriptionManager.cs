using System;
using UnityEngine;

public class SubscriptionManager : MonoBehaviour
{
    public static SubscriptionManager instance;

    // No paid plan can be bought here, so the active plan is the free one: a single business.
    public SubscriptionPlan activeSubscriptionPlan = new SubscriptionPlan { numberOfBusinesses = 1 };

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this);
        }
    }

    [Serializable]
    public class SubscriptionPlan
    {
        public int numberOfBusinesses;
    }
}
