/*
 * Settings saved as JSON: install folder and target architecture.
 */
using UnityEngine;

[System.Serializable]
public class pathData
{
    public string softwarePath;
    public int architecture;  
}
