using System;
using UnityEngine;

public class GenerateInference : MonoBehaviour
{
    // One line of a purchase bill as the AI reads it from the bill's image.
    [Serializable]
    public class AIBillItems
    {
        public string item_name;
        public string HSN_SAC_code;
        public string ExpiryDate;
        public float quantity;
        public double taxable_value;
        public double tax;
        public float GST_percent;
        public float CESS_percent;
    }
}
