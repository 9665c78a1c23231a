// Stand-in for the iOS native plug-in's iCloud manager: key-value data and documents kept in a
// folder on this machine (the setting ICLOUD_PATH, else "icloud" beside the data folder). The
// setting ICLOUD=off makes the cloud unavailable. Results arrive through the static events.
using System;
using System.IO;
using UnityEngine;

public class ISN_Result
{
    public bool IsSucceeded { get; private set; }
    public bool IsFailed { get { return !IsSucceeded; } }
    public ISN_Result(bool isSucceeded) { IsSucceeded = isSucceeded; }
}

public class iCloudData
{
    public string key { get; private set; }
    public string stringValue { get; private set; }
    public bool IsEmpty { get { return string.IsNullOrEmpty(stringValue); } }
    public iCloudData(string key, string value) { this.key = key; stringValue = value ?? ""; }
}

public class ISN_Singleton<T> where T : new()
{
    static T instance;
    public static T Instance { get { return instance == null ? (instance = new T()) : instance; } }
}

public class iCloudManager : ISN_Singleton<iCloudManager>
{
    public static event Action<ISN_Result> OnCloudInitAction = r => { };
    public static event Action<iCloudData> OnCloudDataReceivedAction = d => { };
    /// <summary>A retrieved document: the result and its content as Base64 text.</summary>
    public static event Action<ISN_Result, string> OnCloudDocumentRetrieved = (r, c) => { };
    public static event Action<ISN_Result> OnCloudDocumentSaved = r => { };

    static string Folder
    {
        get
        {
            var path = Environment.GetEnvironmentVariable("ICLOUD_PATH") ?? Path.Combine(Application.persistentDataPath, "..", "icloud");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    static string KeyPath(string key) { return Path.Combine(Folder, "kv_" + key + ".txt"); }
    static string DocumentPath(string name) { return Path.Combine(Folder, Path.GetFileName(name)); }

    public bool CheckCloudAvailability() { return Environment.GetEnvironmentVariable("ICLOUD") != "off"; }

    public void init() { OnCloudInitAction(new ISN_Result(CheckCloudAvailability())); }

    public bool DoesFileExistInCloud(string name) { return CheckCloudAvailability() && File.Exists(DocumentPath(name)); }

    public void setString(string key, string value) { if (CheckCloudAvailability()) File.WriteAllText(KeyPath(key), value); }

    public void requestDataForKey(string key)
    {
        var path = KeyPath(key);
        OnCloudDataReceivedAction(new iCloudData(key, CheckCloudAvailability() && File.Exists(path) ? File.ReadAllText(path) : ""));
    }

    public void SaveAndCloseDocumentWithName(string name, string base64Content)
    {
        bool ok = CheckCloudAvailability();
        if (ok) File.WriteAllText(DocumentPath(name), base64Content);
        OnCloudDocumentSaved(new ISN_Result(ok));
    }

    public void RetrieveCloudDocumentWithName(string name)
    {
        bool ok = DoesFileExistInCloud(name);
        OnCloudDocumentRetrieved(new ISN_Result(ok), ok ? File.ReadAllText(DocumentPath(name)) : "");
    }
}
