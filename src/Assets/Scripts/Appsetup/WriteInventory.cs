/*
 * Builds an XML import request for one stock item and posts it over HTTP to tallyUrl when the
 * component starts. Start launches SendStockItemToTally as a coroutine with fixed sample values.
 * The coroutine puts its string arguments into the XML and sends it as a raw UTF-8 POST body with
 * an XML content type. It then logs either the response text or the request error.
 */
using System.Runtime.InteropServices.ComTypes;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class WriteInventory : MonoBehaviour
{

        /// <summary>
        /// Base address for every request from this component; the coroutine posts to it with no
        /// path appended.
        /// </summary>
        private string tallyUrl = "http://localhost:9000";

    void Start()
    {
        // Arguments are positional and all strings: item name, parent group (empty here), base
        // unit, HSN code, GST rate, quantity and rate.
        StartCoroutine(SendStockItemToTally("Test Item 2","", "Nos", "08081010","9","50","1000"));
    }

    System.Collections.IEnumerator SendStockItemToTally(string itemName, string parentGroup, string baseUnit, string hsnCode, string gstRate, string Quantity, string rate)
    {
        // Quantity and rate fill both the item's opening fields and its single batch allocation,
        // and gstRate fills both duty-head entries, so each of these values appears twice in the
        // body.
        string stockItemXml = $@"
<ENVELOPE>
    <HEADER>
        <TALLYREQUEST>Import Data</TALLYREQUEST>
    </HEADER>
    <BODY>
        <IMPORTDATA>
            <REQUESTDESC>
                <REPORTNAME>All Masters</REPORTNAME>
                <STATICVARIABLES>
                    <SVCURRENTCOMPANY>Sample Traders Ltd</SVCURRENTCOMPANY>
                </STATICVARIABLES>
            </REQUESTDESC>
            <REQUESTDATA>
                <TALLYMESSAGE xmlns:UDF=""TallyUDF"">
                    <STOCKITEM NAME=""{itemName}"" ACTION=""Create"">
                        <NAME>{itemName}</NAME>
                        <PARENT>{parentGroup}</PARENT>
                        <BASEUNITS>{baseUnit}</BASEUNITS>
                        <HSNCODE>{hsnCode}</HSNCODE>
                        <OPENINGBALANCE>{Quantity} </OPENINGBALANCE>
                        <OPENINGRATE>{rate}</OPENINGRATE>
                        <ISBATCHWISEON>Yes</ISBATCHWISEON> 
                        <ISPERISHABLEON>Yes</ISPERISHABLEON>
                        <BATCHALLOCATIONS.LIST>
        <GODOWNNAME>Main Location</GODOWNNAME>
        <BATCHNAME>Batch001</BATCHNAME>
        <OPENINGBALANCE>{Quantity}</OPENINGBALANCE>
        <OPENINGRATE>{rate}</OPENINGRATE>
    </BATCHALLOCATIONS.LIST>
                        <GSTAPPLICABLE>Applicable</GSTAPPLICABLE>
                        <GSTTYPEOFSUPPLY>Goods</GSTTYPEOFSUPPLY>
                        <GSTDETAILS.LIST>
                            <APPLICABLEFROM>20240401</APPLICABLEFROM>
                            <CALCULATIONTYPE>On Value</CALCULATIONTYPE>
                            <TAXABILITY>Taxable</TAXABILITY>
                            <STATEWISEDETAILS.LIST>
                                <STATENAME>Any</STATENAME>
                                <RATEDETAILS.LIST>
                                    <GSTRATEDUTYHEAD>Central Tax</GSTRATEDUTYHEAD>
                                    <GSTRATE>{gstRate}</GSTRATE>
                                </RATEDETAILS.LIST>
                                <RATEDETAILS.LIST>
                                    <GSTRATEDUTYHEAD>State Tax</GSTRATEDUTYHEAD>
                                    <GSTRATE>{gstRate}</GSTRATE>
                                </RATEDETAILS.LIST>
                            </STATEWISEDETAILS.LIST>
                        </GSTDETAILS.LIST>
                    </STOCKITEM>
                </TALLYMESSAGE>
            </REQUESTDATA>
        </IMPORTDATA>
    </BODY>
</ENVELOPE>";

        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(stockItemXml);

        // The using block disposes the request only after the coroutine resumes and the outcome
        // has been logged.
        using (UnityWebRequest www = new UnityWebRequest(tallyUrl, "POST"))
        {
            www.uploadHandler = new UploadHandlerRaw(bodyRaw);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/xml");

            // Yielding suspends the coroutine until the request completes; result, error and
            // downloadHandler are read only after that.
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Response from Tally: " + www.downloadHandler.text);
            }
            else
            {
                Debug.LogError("Error sending data to Tally: " + www.error);
            }
        }
    }
}
