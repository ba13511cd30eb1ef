/*
 * Looks up postal-code rows in a comma-separated pincodes.csv under StreamingAssets and turns each
 * matching row into a PincodeData with district, city and state. One component registers itself as
 * a shared static instance when it starts. FindPincode scans the whole file in one call and
 * returns the matches. FindPincodeAsync runs the same scan as a coroutine and hands the matches to
 * a callback.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ExternalDataHolder : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until the first instance has started.
    /// </summary>
    public static ExternalDataHolder instance;
    public bool importPincodes = false;
    
    // Start is called before the first frame update

    void Start()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            if(instance != this)
            {
                // Only this component is destroyed; its GameObject remains.
                Destroy(this);
            }
        }     
    }
    void Update()
    {
        
    }
    [Serializable]
    public struct PincodeData
    {
        public string pincode;
        public string district;
        public string City;
        public string state;
    }
    public delegate void returnPincode(PincodeData[] data);
    /// <summary>
    /// Each line must have at least nine comma-separated fields, since columns 3, 4, 7 and 8 are
    /// read.
    /// </summary>
    public PincodeData[] FindPincode(string pincode)
    {
        List<PincodeData> data = new List<PincodeData>();
        string filePath = Application.streamingAssetsPath + "/pincodes.csv";
        using (StreamReader reader = new StreamReader(filePath))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Parse each line as needed
                string[] values = line.Split(',');
                // Process or store the data as required
                if (values != null)
                {
                    // This is a substring match on column 4, so a query of "11" matches every code
                    // containing "11"; the equality check adds nothing Contains does not already
                    // cover.
                    if (values[4].Contains(pincode) || values[4] == pincode)
                    {
                        PincodeData _data = new PincodeData();
                        // Stores the query string, not the row's own column 4 value.
                        _data.pincode = pincode;
                        _data.district = values[7];
                        _data.City = values[3];
                        string state = values[8];
                        // If a quote appears anywhere, the first and last characters are cut, so
                        // "\"Delhi\"" becomes Delhi.
                        if (state.Contains("\""))
                        {
                            state = state.Remove(0, 1);
                            state = state.Remove(state.Length - 1, 1);
                        }
                        Debug.Log(state);
                        _data.state = state;
                        Debug.Log(state);
                        data.Add(_data);
                    }
                }
            }
        }
        return data.ToArray();
    }
    public void FindPincodeAsync(string pincode, returnPincode callbackFunction)
    {
        StartCoroutine(FindPincodeAsyncCallback(pincode, callbackFunction));
    }
    public IEnumerator FindPincodeAsyncCallback(string pincode, returnPincode callback)
    {
        List<PincodeData> data = new List<PincodeData>();
        string filePath = Application.streamingAssetsPath + "/pincodes.csv";
        int index = 0;
        using (StreamReader reader = new StreamReader(filePath))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Parse each line as needed
                string[] values = line.Split(',');
                // Process or store the data as required
                if (values != null)
                {
                    if (values[4].Contains(pincode) || values[4] == pincode)
                    {
                        PincodeData _data = new PincodeData();
                        _data.pincode = pincode;
                        _data.district = values[7];
                        _data.City = values[3];
                        string state = values[8];
                        if (state.Contains("\""))
                        {
                            state = state.Remove(0, 1);
                            state = state.Remove(state.Length - 1, 1);
                        }
                        _data.state = state;
                        data.Add(_data);
                        index++;
                        // The counter only grows on matches, so control returns to Unity for one
                        // frame after every 10000 matching rows, not every 10000 lines read.
                        if (index == 10000)
                        {
                            index = 0;
                            yield return null;
                        }
                    }
                }
            }
        }
        // The callback runs exactly once, after the whole file has been read, and receives an
        // empty array if nothing matched.
        callback(data.ToArray());
    }
}
