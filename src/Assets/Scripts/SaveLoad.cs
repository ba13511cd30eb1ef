/*
 * Persists app data as BinaryFormatter-serialized files under Application.persistentDataPath, with
 * a fixed file name for each kind of data. Products, the e-invoice and e-way bill credentials, and
 * the login details are each stored as a single object, and every save replaces the file. Four
 * kinds of bill record are instead appended one serialized object after another, so their files
 * grow with each save, and the matching loaders read the objects back in order into a list.
 * Single-object loaders return null when the file is absent, while list loaders return an empty
 * list. One login file is written by three save methods and read by three loaders, so whichever
 * save ran last decides which loader can get a non-null result.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using static BillingManager;

/// <summary>
/// Keeps no state: every method builds its own path, formatter and stream, so calls share nothing
/// but the files on disk.
/// </summary>
public static class SaveLoadSystem
{
    public static void SaveProductData(List<Product> products)
    {
        // The name must match the one in LoadProductData exactly, or saved products are never
        // found.
        string path = Application.persistentDataPath + "/productdata.infix";
        BinaryFormatter formatter = new BinaryFormatter();
        // FileMode.Create truncates an existing file, so the saved list fully replaces the
        // previous one instead of merging with it.
        FileStream stream = new FileStream(path, FileMode.Create);
        formatter.Serialize(stream, products as List<Product>);
        stream.Close();
    }
    public static void SaveEinvoiceCredentials(string username,string password)
    {
        string path = Application.persistentDataPath + "/Einvoicecredentials.infix";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(path, FileMode.Create);
        // This type uses Username/Password, while the e-way bill credentials type uses lower-case
        // username/password.
        GenerateEinvoicing.EinvoiceCredentials data = new GenerateEinvoicing.EinvoiceCredentials();
        data.Username = username;
        data.Password = password;
        formatter.Serialize(stream, data);
        stream.Close();
    }
    public static GenerateEinvoicing.EinvoiceCredentials LoadEinvoiceCredentials()
    {
        string path = Application.persistentDataPath + "/Einvoicecredentials.infix";
        // Returns null when nothing has been saved yet, so callers must treat null as "no stored
        // credentials".
        if (File.Exists(path))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileStream stream = new FileStream(path, FileMode.Open);
            // The `as` cast gives null instead of throwing if the file holds an object of some
            // other type.
            GenerateEinvoicing.EinvoiceCredentials logindata = formatter.Deserialize(stream) as GenerateEinvoicing.EinvoiceCredentials;
            stream.Close();
            return logindata;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Same pattern as the e-invoice credentials, but with its own file, so the two credential sets
    /// never overwrite each other.
    /// </summary>
    public static void SaveEwaybillCredentails(string username, string password)
    {
        string path = Application.persistentDataPath + "/Ewaybillcredentials.infix";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(path, FileMode.Create);
        GenerateEwayBill.EwaybillCredentials data = new GenerateEwayBill.EwaybillCredentials();
        data.password = password;
        data.username = username;
        formatter.Serialize(stream, data);
        stream.Close();
    }
    /// <summary>
    /// Returns null both when the file is missing and when it holds a different type.
    /// </summary>
    public static GenerateEwayBill.EwaybillCredentials LoadEwaybillCredentials()
    {
        string path = Application.persistentDataPath + "/Ewaybillcredentials.infix";
        if (File.Exists(path))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileStream stream = new FileStream(path, FileMode.Open);
            GenerateEwayBill.EwaybillCredentials logindata = formatter.Deserialize(stream) as GenerateEwayBill.EwaybillCredentials;
            stream.Close();
            return logindata;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Unlike the bill loaders, this returns null rather than an empty list when no file exists, so
    /// callers must check for null.
    /// </summary>
    public static List<Product> LoadProductData()
    {
        string path = Application.persistentDataPath + "/productdata.infix";
        if (File.Exists(path))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileStream stream = new FileStream(path, FileMode.Open);
            List<Product> products = formatter.Deserialize(stream) as List<Product>;
            stream.Close();
            return products;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Both SaveLoginData overloads and SavePhoneAuthenticationDetails write logininformation.infix
    /// with FileMode.Create, so each call discards whatever login record was stored before,
    /// whatever its type.
    /// </summary>
    public static void SaveLoginData(FirebaseAuthentication.LocalLoginData loginData)
    {
        string path = Application.persistentDataPath + "/logininformation.infix";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(path, FileMode.Create);
        formatter.Serialize(stream, loginData);
        stream.Close();
    }
    /// <summary>
    /// The overload is picked at compile time from the argument type. A saved token response
    /// replaces any previous login data of either kind.
    /// </summary>
    public static void SaveLoginData(JWTMethod.TokenResponse loginData)
    {
        string path = Application.persistentDataPath + "/logininformation.infix";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(path, FileMode.Create);
        formatter.Serialize(stream, loginData);
        stream.Close();
    }

    /// <summary>
    /// Appends instead of replacing: each call adds one more serialized BillData after the earlier
    /// ones, and loadbilldata reads them back in that order.
    /// </summary>
    public static void SaveBillData(BillData billData)
    {
        string path = Application.persistentDataPath + "/localbilldata.infix";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream;
        if (File.Exists(path))
        {
             // Append places the stream at the end of the file, so records already written stay
             // intact.
             stream = new FileStream(path, FileMode.Append);
        }
        else
        {
             stream = new FileStream(path, FileMode.Create);


        }
        // Each record is a complete, self-contained serialized object, which is what lets the
        // loader call Deserialize once per record.
        formatter.Serialize(stream, billData);
        stream.Close();
    }
    public static void SaveDateWiseBills(BillingManager.Datewise datewisebills)
    {
        // This file and the two below have no extension, and their loaders must use the same exact
        // names.
        string path = Application.persistentDataPath + "/localdatewisebills";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream;
        if (File.Exists(path))
        {
            stream = new FileStream(path, FileMode.Append);
        }
        else
        {
            stream = new FileStream(path, FileMode.Create);
        }
        formatter.Serialize(stream, datewisebills);
        stream.Close();
    }

    /// <summary>
    /// Same append scheme as SaveBillData, into the file that loadCustomerBill reads.
    /// </summary>
    public static void SaveCustomerBills(BillingManager.CustomerBill customerbill)
    {
        string path = Application.persistentDataPath + "/localcustomerbill";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream;
        if (File.Exists(path))
        {
            stream = new FileStream(path, FileMode.Append);
        }
        else
        {
            stream = new FileStream(path, FileMode.Create);
        }
        formatter.Serialize(stream, customerbill);
        stream.Close();
    }

    /// <summary>
    /// Same append scheme, into the file that loadusagebill reads.
    /// </summary>
    public static void SaveUsageBill(BillingManager.UsageBill usagebill)
    {
        string path = Application.persistentDataPath + "/localusagebill";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream;
        if (File.Exists(path))
        {
            stream = new FileStream(path, FileMode.Append);
        }
        else
        {
            stream = new FileStream(path, FileMode.Create);
        }
        formatter.Serialize(stream, usagebill);
        stream.Close();
    }

    public static void SavePhoneAuthenticationDetails(SendPhoneAuthentication.SaveLocalPhoneDetails localphonedetails)
    {
        // This is the login file shared with SaveLoginData, so saving phone details overwrites any
        // stored login or token data.
        string path = Application.persistentDataPath + "/logininformation.infix";
        BinaryFormatter formatter = new BinaryFormatter();
        FileStream stream = new FileStream(path, FileMode.Create);
        formatter.Serialize(stream, localphonedetails);
        stream.Close();
    }

    /// <summary>
    /// Returns null if the last save to the login file stored a login record of another type, not
    /// just when the file is missing.
    /// </summary>
    public static SendPhoneAuthentication.SaveLocalPhoneDetails LoadPhoneDetails()
    {
        string path = Application.persistentDataPath + "/logininformation.infix";
        if (File.Exists(path))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileStream stream = new FileStream(path, FileMode.Open);
            SendPhoneAuthentication.SaveLocalPhoneDetails data = formatter.Deserialize(stream) as SendPhoneAuthentication.SaveLocalPhoneDetails;
            stream.Close();
            return data;
        }
        else
        {
            return null;

        }
    }
    /// <summary>
    /// Returns a value only if the last save to the login file used the LocalLoginData overload,
    /// and otherwise null.
    /// </summary>
    public static FirebaseAuthentication.LocalLoginData loadlogindata()
    {
        string path = Application.persistentDataPath + "/logininformation.infix";
        if (File.Exists(path))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileStream stream = new FileStream(path, FileMode.Open);
            FirebaseAuthentication.LocalLoginData logindata = formatter.Deserialize(stream) as FirebaseAuthentication.LocalLoginData;
            stream.Close();
            return logindata;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns a value only if the last save to the login file was a TokenResponse, and otherwise
    /// null.
    /// </summary>
    public static JWTMethod.TokenResponse loadgooglelogindata()
    {
        string path = Application.persistentDataPath + "/logininformation.infix";
        if (File.Exists(path))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            FileStream stream = new FileStream(path, FileMode.Open);
            JWTMethod.TokenResponse logindata = formatter.Deserialize(stream) as JWTMethod.TokenResponse;
            stream.Close();
            return logindata;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Reads back every record that SaveBillData appended. Each Deserialize call consumes exactly
    /// one serialized object and advances the stream, so the loop walks through them in save order
    /// until the position reaches the end. For example, three saves give three concatenated
    /// objects, the loop runs three times, and the list holds three bills.
    /// </summary>
    public static List<BillData> loadbilldata()
    {

        List<BillData> bills = new List<BillData>();
        string path = Application.persistentDataPath + "/localbilldata.infix";

        if (File.Exists(path))
        {
            using (FileStream stream = File.Open(path, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                while (stream.Position < stream.Length)
                {
                    try
                    {
                        // A direct cast throws on a wrong type instead of yielding null, and the
                        // catch below then handles that.
                        BillData data = (BillData)formatter.Deserialize(stream);
                        bills.Add(data);
                    }
                    catch
                    {
                        Debug.LogWarning("Failed to deserialize a BillData entry.");
                        break;
                    }
                }
            }
        }
        else
        {
            // A missing file gives an empty list, never null.
            Debug.Log("No save file found.");
           
        }
        return bills;
    }

    /// <summary>
    /// Same record-by-record loop as loadbilldata, over the file written by SaveDateWiseBills.
    /// </summary>
    public static List<Datewise> loaddatewisebills()
    {

        List<Datewise> bills = new List<Datewise>();
        string path = Application.persistentDataPath + "/localdatewisebills";

        if (File.Exists(path))
        {
            using (FileStream stream = File.Open(path, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                while (stream.Position < stream.Length)
                {
                    try
                    {
                        Datewise data = (Datewise)formatter.Deserialize(stream);
                        bills.Add(data);
                    }
                    catch
                    {
                        Debug.LogWarning("Failed to deserialize a BillData entry.");
                        break;
                    }
                }
            }
        }
        else
        {
            Debug.Log("No save file found.");

        }
        return bills;
    }
    /// <summary>
    /// Same loop, over the file written by SaveCustomerBills.
    /// </summary>
    public static List<CustomerBill> loadCustomerBill()
    {

        List<CustomerBill> bills = new List<CustomerBill>();
        string path = Application.persistentDataPath + "/localcustomerbill";

        if (File.Exists(path))
        {
            using (FileStream stream = File.Open(path, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                while (stream.Position < stream.Length)
                {
                    try
                    {
                        CustomerBill data = (CustomerBill)formatter.Deserialize(stream);
                        bills.Add(data);
                    }
                    catch
                    {
                        Debug.LogWarning("Failed to deserialize a BillData entry.");
                        break;
                    }
                }
            }
        }
        else
        {
            Debug.Log("No save file found.");

        }
        return bills;
    }
    /// <summary>
    /// Same loop, over the file written by SaveUsageBill.
    /// </summary>
    public static List<UsageBill> loadusagebill()
    {

        List<UsageBill> bills = new List<UsageBill>();
        string path = Application.persistentDataPath + "/localusagebill";

        if (File.Exists(path))
        {
            using (FileStream stream = File.Open(path, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                while (stream.Position < stream.Length)
                {
                    try
                    {
                        UsageBill data = (UsageBill)formatter.Deserialize(stream);
                        bills.Add(data);
                    }
                    catch
                    {
                        Debug.LogWarning("Failed to deserialize a BillData entry.");
                        break;
                    }
                }
            }
        }
        else
        {
            Debug.Log("No save file found.");

        }
        return bills;
    }
}
