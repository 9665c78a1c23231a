/*
 * Syncs the local save files with one zipped archive in iCloud. A GUID kept both in the
 * PreviewLabs save and under the cloud key "guid" shows whether the cloud copy differs.
 * LoadDocuments and SaveDocuments check connectivity and availability, set a busy flag and start
 * an asynchronous iCloudManager request. The handlers subscribed in OnEnable receive the results,
 * raise the static events and call Reset to clear the state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using PreviewLabs;

public class CloudDataManager : MonoSingleton<CloudDataManager>
{
    public const string ARCHIVED_SAVEDATA_FILENAME = "savedata.zip";

    private bool isRetrievingSavedData;
    private string guid;
    /// <summary>
    /// GUID read from the cloud key. It is used to check that the downloaded save decrypts, and it
    /// is adopted locally once the files are written.
    /// </summary>
    private string newGuid;
    private byte[] oldContent;
    private byte[] newContent;

    private bool isAvailable;

	/// <summary>
	/// Each event starts with an empty handler, so raising it with no subscribers does not throw.
	/// </summary>
	public static event Action OnCloudAvailable = () => {};
	public static event Action<LoadResult> OnCloudSavedDataLoaded = (LoadResult result) => {};
	public static event Action<bool> OnCloudDataSaved = (bool isSuccess) => {};

    public bool IsAvailable
    {
        get
        {
            if (!isAvailable || !iCloudManager.Instance.CheckCloudAvailability()) {
                return false;
            }
            return true;
        }
    }

    public enum LoadResult
    {
        SUCCESS,
        FAIL,
        LATEST,
        UNAVAILABLE,
    }

	void Awake()
	{
		// The object that Instance resolves to is kept across scene loads; any other copy destroys
		// its GameObject, so one manager receives the cloud callbacks.
		if (this == Instance) {
            DontDestroyOnLoad(this);
        } else {
            Destroy(gameObject);
        }
	}

    void OnEnable()
    {
        // These subscriptions are paired with the removals in OnDisable, so a disabled or
        // destroyed manager stops handling cloud results.
        iCloudManager.OnCloudInitAction += OnCloudInitAction;
        iCloudManager.OnCloudDocumentRetrieved += HandleCloudDocumentRetrieved;
        iCloudManager.OnCloudDocumentSaved += HandleCloudDocumentSaved;
    }

    void OnDisable()
    {
        iCloudManager.OnCloudInitAction -= OnCloudInitAction;
        iCloudManager.OnCloudDocumentRetrieved -= HandleCloudDocumentRetrieved;
        iCloudManager.OnCloudDocumentSaved -= HandleCloudDocumentSaved;
    }

    void HandleCloudDocumentRetrieved(ISN_Result result, string content)
    {
        // Adapts the native callback. On success the content string is Base64-decoded into an
        // iCloudDocument; otherwise the document is null and the handler reports failure.
        HandleCloudDocumentRetrieved(new iCloudDocumentResult(result.IsSucceeded, result.IsSucceeded ? new iCloudDocument(ARCHIVED_SAVEDATA_FILENAME, content) : null));
    }

    void HandleCloudDocumentSaved(ISN_Result result)
    {
        HandleCloudDocumentSaved(new iCloudDocumentResult(result.IsSucceeded, null));
    }

	// Use this for initialization
    void Start () {
	}

    private void OnCloudInitAction(ISN_Result result)
    {
        if (result.IsSucceeded) {
            isAvailable = true;
        }
    }

	public bool HasSaveData()
    {
        return iCloudManager.Instance.DoesFileExistInCloud(ARCHIVED_SAVEDATA_FILENAME);
    }

    public void GetString(string key, Action<string> callback)
    {
        Action<iCloudData> cloudDataReceivedAction = null;
        // The handler removes itself before invoking the callback, so each GetString call answers
        // once.
        cloudDataReceivedAction = (iCloudData cloudData) =>
        {
            iCloudManager.OnCloudDataReceivedAction -= cloudDataReceivedAction;
            callback(cloudData.stringValue);
        };
        iCloudManager.OnCloudDataReceivedAction += cloudDataReceivedAction;
        iCloudManager.Instance.requestDataForKey(key);
    }

    public void SetString(string key, string value)
    {
        iCloudManager.Instance.setString(key, value);
    }

    public void GetGuid(Action<string> callback)
    {
        this.GetString("guid", callback);
    }

    public void SetGuid(string value)
    {
        SetString("guid", value);
    }

    private void LoadSavedData()
    {
        iCloudManager.Instance.RetrieveCloudDocumentWithName(ARCHIVED_SAVEDATA_FILENAME);
    }

    public bool LoadDocuments()
    {
        // The checks run in order: busy, no network, iCloud unavailable, no archive in the cloud.
        // Each of the last three shows an alert for the given key and returns false.
        if (this.isRetrievingSavedData) {
            return false;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return false;
        }
        if (!this.IsAvailable) {
            UIAlertManager.Instance.__("ICLOUD_UNAVAILABLE");
            return false;
        }
        if (!iCloudManager.Instance.DoesFileExistInCloud(ARCHIVED_SAVEDATA_FILENAME)) {
            UIAlertManager.Instance.__("NO_DATA_TO_SYNC");
            return false;
        }
        this.isRetrievingSavedData = true;
        this.guid = PreviewLabs.PlayerPrefs.GetGuid();
        this.oldContent = ZipUtil.ZipFromFiles(GetSaveFiles());
        GetGuid(cloudGuid => {
            newGuid = cloudGuid;
            // A cloud GUID equal to the local one, or an empty one, finishes as LATEST without
            // downloading; otherwise the archive is fetched and handled in
            // HandleCloudDocumentRetrieved.
            if (cloudGuid == guid || cloudGuid == String.Empty) {
                Reset();
                OnCloudSavedDataLoaded(LoadResult.LATEST);
            } else {
                LoadSavedData();
            }
        });

        return true;
    }

    public bool SaveDocuments()
    {
        if (this.isRetrievingSavedData) {
            return false;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return false;
        }
        if (!this.IsAvailable) {
            UIAlertManager.Instance.__("ICLOUD_UNAVAILABLE");
            return false;
        }
        //いつでも上書きしちゃうよん
        this.isRetrievingSavedData = true;
        byte[] content = ZipUtil.ZipFromFiles(GetSaveFiles());
        // The retrieval path decodes this same Base64 text in iCloudDocument, so both directions
        // agree on the encoding.
        string encodedContent = System.Convert.ToBase64String(content);
        iCloudManager.Instance.SaveAndCloseDocumentWithName(ARCHIVED_SAVEDATA_FILENAME, encodedContent);

        return true;
    }

    //  ファイル達の取得完了した
    void HandleCloudDocumentRetrieved (iCloudDocumentResult cloudDocumentResult)
    {
        if (cloudDocumentResult.IsSucceeded) {
            this.newContent = cloudDocumentResult.Document.Content;
            if (this.newContent.Length > 0) {
                string secureFilename = PreviewLabs.PlayerPrefs.SecureFileName;
                Dictionary<string, byte[]> contents = ZipUtil.UnzipFromBytes(this.newContent);
                // The archive must contain the secure prefs file, and CanDecrypt must accept it
                // with the cloud GUID, before any file is written; otherwise local files are left
                // as they were and FAIL is raised.
                if (contents.ContainsKey(secureFilename)) {
                    byte[] content = contents[secureFilename];
                    if (!PreviewLabs.PlayerPrefs.CanDecrypt(newGuid, content)) {
                        Debug.Log("Invalid save cloud data");
                        OnCloudSavedDataLoaded(LoadResult.FAIL);
                        Reset();
                        return;
                    }
                    foreach (KeyValuePair<string, byte[]> pair in contents) {
                        // ResolveSavePath returns null for an entry that would land outside
                        // persistentDataPath, and such entries are skipped instead of written.
                        string path = ResolveSavePath(pair.Key);
                        if (path == null) {
                            Debug.Log("Skipped save entry outside data path: " + pair.Key);
                            continue;
                        }
                        WriteFile(path, pair.Value);
                    }
                    // SetGuid comes before Init, so the store is initialised with the GUID the new
                    // files were checked against.
                    PreviewLabs.PlayerPrefs.SetGuid(newGuid);
                    PreviewLabs.PlayerPrefs.Init();

                    OnCloudSavedDataLoaded(LoadResult.SUCCESS);
                } else {
                    OnCloudSavedDataLoaded(LoadResult.FAIL);
                }
            } else {
                OnCloudSavedDataLoaded(LoadResult.FAIL);
            }
        } else {
            OnCloudSavedDataLoaded(LoadResult.FAIL);
        }
        // Every branch except the early return above reaches this Reset, and that early return
        // calls Reset itself.
        Reset();
    }

    void HandleCloudDocumentSaved (iCloudDocumentResult cloudDocumentResult)
    {
        if (cloudDocumentResult.IsSucceeded) {
            // Pushes the local GUID to the cloud key, so a later LoadDocuments that finds the same
            // GUID ends as LATEST.
            guid = PreviewLabs.PlayerPrefs.GetGuid();
            SetGuid(guid);
            OnCloudDataSaved(true);
        } else {
            OnCloudDataSaved(false);
        }
        Reset();
    }

    void Rollback()
    {
    }

    void Reset()
    {
        this.guid = null;
        this.newGuid = null;
        this.oldContent = null;
        this.newContent = null;
        this.isRetrievingSavedData = false;
    }

    private List<string> GetSaveFiles()
    {
        List<string> fileNames = new List<string>();
        string fileName = PreviewLabs.PlayerPrefs.SecureFileName;
        List<string> dataFileNames = BuildDataDataManager.Instance.GetAllDataFileNames();
        fileNames.Add(fileName);
        fileNames.AddRange(dataFileNames);
        return fileNames;
    }

    private void UnzipAndWriteSaveData(byte[] data)
    {
        // Writes each archive entry that resolves inside the data path, without the decryption
        // check done in HandleCloudDocumentRetrieved.
        Dictionary<string, byte[]> contents = ZipUtil.UnzipFromBytes(data);
        foreach (KeyValuePair<string, byte[]> pair in contents) {
            string fileName = pair.Key;
            string path = ResolveSavePath(fileName);
            if (path == null) {
                Debug.Log("Skipped save entry outside data path: " + fileName);
                continue;
            }
            WriteFile(path, pair.Value);
        }
    }

    private static string ResolveSavePath(string fileName)
    {
        if (string.IsNullOrEmpty(fileName)) {
            return null;
        }
        string basePath = Path.GetFullPath(Application.persistentDataPath);
        // With base /data, the entry "../x" resolves to /x, which lacks the /data/ prefix, so it
        // returns null; "a/b" resolves to /data/a/b and is accepted.
        string path = Path.GetFullPath(Path.Combine(basePath, fileName));
        // Appending the separator stops a sibling folder such as /data2 from passing the prefix
        // test for /data.
        string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
        if (!path.StartsWith(prefix, StringComparison.Ordinal)) {
            return null;
        }
        return path;
    }

    byte[] ReadFile (string fileName) {
        return File.ReadAllBytes(fileName);
    }

    /*
     * @dependency System.IO
     */
    void WriteFile (string fileName, byte[] content) {
        File.WriteAllBytes(fileName, content);
    }

    /*
     * @dependency System.IO
     */
    void WriteFile (string fileName, string content) {
        File.WriteAllText(fileName, content);
    }

}
