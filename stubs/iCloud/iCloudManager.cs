// Stand-in for the iOS native plug-in's iCloud manager: key-value data and documents kept in a
// folder on this machine (the setting ICLOUD_PATH, else "icloud" beside the data folder). The
// setting ICLOUD=off makes the cloud unavailable. Results arrive through the static events on
// the next frame, as the plug-in's do.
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
    static Action<ISN_Result> initAction = r => { };

    /// <summary>iCloud starts with the app; a handler added later is told the result at once.</summary>
    public static event Action<ISN_Result> OnCloudInitAction
    {
        add { initAction += value; value(new ISN_Result(Instance.CheckCloudAvailability())); }
        remove { initAction -= value; }
    }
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

    public bool DoesFileExistInCloud(string name) { return CheckCloudAvailability() && File.Exists(DocumentPath(name)); }

    /// <summary>Raises a result on the next frame, from a runner object kept across scenes.</summary>
    static void Later(Action result)
    {
        var runner = UnityEngine.Object.FindObjectOfType<Runner>() ?? new GameObject("iCloudManager").AddComponent<Runner>();
        runner.results.Enqueue(result);
    }

    class Runner : MonoBehaviour
    {
        public readonly System.Collections.Generic.Queue<Action> results = new System.Collections.Generic.Queue<Action>();
        void Awake() { DontDestroyOnLoad(gameObject); }
        void Update() { while (results.Count > 0) results.Dequeue()(); }
    }

    public void setString(string key, string value) { if (CheckCloudAvailability()) File.WriteAllText(KeyPath(key), value); }

    public void requestDataForKey(string key)
    {
        var path = KeyPath(key);
        var data = new iCloudData(key, CheckCloudAvailability() && File.Exists(path) ? File.ReadAllText(path) : "");
        Later(() => OnCloudDataReceivedAction(data));
    }

    public void SaveAndCloseDocumentWithName(string name, string base64Content)
    {
        bool ok = CheckCloudAvailability();
        if (ok) File.WriteAllText(DocumentPath(name), base64Content);
        Later(() => OnCloudDocumentSaved(new ISN_Result(ok)));
    }

    public void RetrieveCloudDocumentWithName(string name)
    {
        bool ok = DoesFileExistInCloud(name);
        var content = ok ? File.ReadAllText(DocumentPath(name)) : "";
        Later(() => OnCloudDocumentRetrieved(new ISN_Result(ok), content));
    }
}
