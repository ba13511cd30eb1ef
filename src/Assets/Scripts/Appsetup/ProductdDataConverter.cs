/*
 * Holds two independent components. One sets window attribute 19 to 1 on the active window at
 * start, through the desktop window manager. The other rewrites a product JSON file: it turns each
 * product's Usage map of id to quantity text into usage records and saves the result as
 * finalData.json beside the source file.
 */
using System.IO;
using Newtonsoft.Json;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Networking;

public class TaskbarCustomization : MonoBehaviour
{
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    private static extern System.IntPtr GetActiveWindow();

    [System.Runtime.InteropServices.DllImport("dwmapi.dll", SetLastError = true)]
    private static extern int DwmSetWindowAttribute(System.IntPtr hwnd, int attr, 
        ref int attrValue, int attrSize);

    private void Start()
    {
        System.IntPtr handle = GetActiveWindow();
        
        int darkModeOn = 1;
        // The integer result is discarded, so a failed call is not reported.
        DwmSetWindowAttribute(handle, 19, ref darkModeOn, sizeof(int));
    }
}

public class ProductDataConverter : MonoBehaviour
{
    public string jsonFileLocation;

    public void Start()
    {
        string parentDirectory = Directory.GetParent(jsonFileLocation).FullName;
        string jsonText = File.ReadAllText(jsonFileLocation);
        Debug.Log(parentDirectory);
        
        Product[] products = JsonConvert.DeserializeObject<Product[]>(jsonText);
        for (int i = 0; i < products.Length; i++)
        {
            // Products without a Usage map are written to the output unchanged.
            if (products[i].Usage == null)
                continue;
            foreach (var kvp in products[i].Usage)
            {
                AddProduct.ProductUsage tmp = new AddProduct.ProductUsage();
                tmp.usageType = "SalesInvoice";
                // float.Parse throws on text that is not a number, which ends Start before
                // finalData.json is written.
                tmp.Quantity = float.Parse(kvp.Value);
                tmp.id = kvp.Key;
                tmp.batch = "0";
                products[i].usage.Add(kvp.Key, tmp); 
               
            }
            
            
        }
        string jsonString = JsonConvert.SerializeObject(products);
        // write string to file
        File.WriteAllText(Path.Combine(parentDirectory,"finalData.json"),jsonString);
    }
}
