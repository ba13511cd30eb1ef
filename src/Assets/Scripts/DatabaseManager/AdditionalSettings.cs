using System;
using System.Collections.Generic;

[Serializable]
public class AdditionalSettings
{
    // Extra customer fields shown on a bill: key -> field name.
    public Dictionary<string, string> AdditionalCustomerInfoFields = new Dictionary<string, string>();
}
