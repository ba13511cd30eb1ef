/*
 * SendInvoiceData is a coroutine of three steps, each ending the run on failure. It logs in with
 * the saved credentials and the seller's GSTIN, posts the IRNRequest with the token from that
 * login, then PUTs the request and answer to the bill's Einvoice node. Only when all three succeed
 * is the IRN logged and OldInvoicePage asked to load it. GenerateEwayBill.PostJson does the
 * posting and hands back the parsed JSON through a callback.
 */
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class GenerateEinvoicing : MonoBehaviour
{
    public static GenerateEinvoicing instance;
    public string apiUrl = "https://einvoice-api.example";

    void Awake()
    {
        instance = this;
    }

    public IEnumerator SendInvoiceData(IRNRequest request, BillData data)
    {
        // Without saved credentials nothing is posted; the user sees only the logged error.
        EinvoiceCredentials credentials = SaveLoadSystem.LoadEinvoiceCredentials();
        if (credentials == null)
        {
            ErrorHandler.LogError("E-invoice login not found: save your e-invoice username and password first");
            yield break;
        }
        JObject auth = null;
        string authJson = JsonConvert.SerializeObject(new { username = credentials.Username, password = credentials.Password, gstin = request.SellerDtls.Gstin });
        yield return GenerateEwayBill.PostJson(apiUrl + "/auth", authJson, null, result => auth = result);
        // A null result from PostJson ends the coroutine with no further log here.
        if (auth == null) yield break;
        if ((string)auth["status"] != "1")
        {
            ErrorHandler.LogError("E-invoice login failed: " + auth["error"]?["message"]);
            yield break;
        }

        JObject generated = null;
        string requestJson = JsonConvert.SerializeObject(request, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        yield return GenerateEwayBill.PostJson(apiUrl + "/eicore/v1.03/Invoice", requestJson, (string)auth["authtoken"], result => generated = result);
        if (generated == null) yield break;
        if ((int?)generated["Status"] != 1)
        {
            // Each ErrorDetails entry becomes "code message", joined by "; ". A missing
            // ErrorDetails leaves nothing after the colon.
            ErrorHandler.LogError("E-invoice not generated: " + string.Join("; ", (generated["ErrorDetails"] ?? new JArray()).Select(e => e["ErrorCode"] + " " + e["ErrorMessage"])));
            yield break;
        }

        InvoiceResponse response = generated.ToObject<InvoiceResponse>();
        // This is set before the save, so the bill in memory keeps the e-invoice even if the PUT
        // below fails.
        data.Einvoice = new Einvoice { request = request, response = response };
        // The financial year here comes from billID, and the folder between it and BillType comes
        // from getBillHeaderFromBillType. The PUT replaces only the bill's Einvoice child.
        string url = DatabaseManager.instance.databaseUrl + DatabaseManager.instance.UserId + "/SoftwareDetails/BillingData/" + ApplicationManager.instance.getFinancialYearFromTimeStamp(data.billID)
            + "/" + ApplicationManager.instance.getBillHeaderFromBillType(data.BillType) + "/" + data.BillType + "/" + data.billID + "/Einvoice.json";
        using (UnityWebRequest saveRequest = UnityWebRequest.Put(url, JsonConvert.SerializeObject(data.Einvoice, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })))
        {
            saveRequest.SetRequestHeader("Content-Type", "application/json");
            yield return saveRequest.SendWebRequest();
            if (saveRequest.result != UnityWebRequest.Result.Success)
            {
                ErrorHandler.LogError("E-invoice " + response.data.Irn + " generated but not saved to the bill: " + saveRequest.error);
                yield break;
            }
        }
        ErrorHandler.Log("E-invoice generated, IRN: " + response.data.Irn);
        OldInvoicePage.instance.GetEinvoice();
    }

    [Serializable]
    public class EinvoiceCredentials
    {
        public string Username;
        public string Password;
    }

    [Serializable]
    public class Einvoice
    {
        public IRNRequest request;
        public InvoiceResponse response;
    }
}
