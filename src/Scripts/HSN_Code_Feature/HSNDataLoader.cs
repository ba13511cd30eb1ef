/*
 * Loads HSN code and description pairs from a local CSV into a list that other scripts read
 * through the static instance. Start registers the singleton and starts a coroutine. After the
 * frame ends, that coroutine reads the file at ExcelFilePath line by line and keeps the parsed
 * pairs.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Collections;
using UnityEngine.Networking;


//*************************Important script for HSN feature**********************************

public class HSNDataLoader : MonoBehaviour
{
    public static HSNDataLoader instance;

    public string fileName = "HSN_SAC.csv"; // CSV file name

    [HideInInspector]
    public List<HSNData> hsnDataList = new List<HSNData>(); // List to store HSN data

    public string ExcelFilePath;

    // Start is called before the first frame update
    void Start()
    {
        foreach (HSNData data in hsnDataList)
        {
            Debug.Log(data.HSNCode + " - " + data.Description);

        }

        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // This removes only this component, not its GameObject.
            Destroy(this);
        }
        StartCoroutine(LoadCSV());
    }

    IEnumerator LoadCSV()
    {
        string path = ExcelFilePath;

        yield return new WaitForEndOfFrame();
        if (File.Exists(path))
        {
            // Read lines from the CSV file
            string[] lines = File.ReadAllLines(path);

            foreach (string line in lines)
            {
                // Split each line by comma
                string[] values = line.Split(',');

                // A line is kept only with exactly two fields: "1001,Wheat" is kept,
                // "1001,Wheat,Rye" is skipped. Commas inside descriptions are therefore stored as
                // '$' and restored below.
                if (values.Length == 2)
                {
                    HSNData hsnData = new HSNData
                    {
                        HSNCode = values[0].Trim(),
                        Description = values[1].Trim()
                    };
                   
                    // Stored in lowercase, so result rows show lowercase text.
                    hsnData.Description = hsnData.Description.ToLower();
                    hsnData.Description = hsnData.Description.Replace('$',',');
                    hsnDataList.Add(hsnData);
                }
            }
        }
        else
        {
            Debug.LogError("CSV file not found at path: " + path);
        }
    }
    /// <summary>
    /// Plain data record for one parsed row, separate from the top-level HSNData component of the
    /// same name.
    /// </summary>
    [System.Serializable]
    public class HSNData
    {
        public string HSNCode;
        public string Description;
    }
}
