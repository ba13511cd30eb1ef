/*
 * Scene singleton of the cloud-function endpoints, read through instance; FirebaseBatchUploader
 * takes saveBillFunction from it. As public fields of a MonoBehaviour they are serialized, so
 * values set in the scene or prefab replace these initializers. Whichever instance runs Awake last
 * is the one read.
 */
using UnityEngine;

public class UrlManagement : MonoBehaviour
{
    public static UrlManagement instance;

    public string saveBillFunction = "https://cloud-functions.example/saveBillFunction";
    public string saveOldBillFunction = "https://cloud-functions.example/saveOldBillFunction";
    public string SaveBulkData = "https://cloud-functions.example/SaveBulkData";
    public string saveProductionDataFunction = "https://cloud-functions.example/saveProductionDataFunction";
    public string deleteMultiplePathsFunction = "https://cloud-functions.example/deleteMultiplePathsFunction";
    public string contraSaveFunction = "https://cloud-functions.example/contraSaveFunction";
    public string journalSaveFunction = "https://cloud-functions.example/journalSaveFunction";
    public string clearCustomerDueFunction = "https://cloud-functions.example/clearCustomerDueFunction";
    public string saveLoanDetailsFunction = "https://cloud-functions.example/saveLoanDetailsFunction";

    void Awake()
    {
        instance = this;
    }
}
