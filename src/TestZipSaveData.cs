/*
 * Offers three buttons that pack the secure player-prefs file and every build data file into a
 * zip. One button writes the archive to disk, one reads it back from disk, and one unpacks it in
 * memory, all logging the entry names. GetSaveFiles supplies the file list to each path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class TestZipSaveData : MonoBehaviour
{
    private const string FILENAME = "savedata.zip";
    private string PATH = string.Empty;

    void Awake()
    {
        // The zip goes in a ZipOut folder beside Assets, made on the first save.
        PATH = Application.dataPath + "/../ZipOut/" + FILENAME;
    }

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	void OnGUI()
	{
		if(GUILayout.Button("Zip Save data"))
		{
			ZipSaveData();
		}
		if(GUILayout.Button("UnZip Save data"))
		{
			UnzipSaveData();
		}
		if(GUILayout.Button("Zip and UnZip Save data"))
		{
			ZipAndUnzipSaveData();
		}
	}

	private void ZipSaveData()
	{
		byte[] bs = ZipUtil.ZipFromFiles(GetSaveFiles());
		// Creating the folder first lets WriteAllBytes succeed on the first save.
		Directory.CreateDirectory(Path.GetDirectoryName(PATH));
		File.WriteAllBytes(PATH, bs);
	}

	private void UnzipSaveData()
	{
		// Writing the zip first ensures the file exists before it is read back.
		ZipSaveData();

		byte[] bs = File.ReadAllBytes(PATH);
		Dictionary<string, byte[]> dic = ZipUtil.UnzipFromBytes(bs);
		foreach(var pair in dic)
		{
			Debug.Log(pair.Key);
		}
	}

	private void ZipAndUnzipSaveData()
	{
		byte[] bs = ZipUtil.ZipFromFiles(GetSaveFiles());
		// An empty byte array is treated as nothing to unzip.
		if(bs.Length > 0)
		{
			Dictionary<string, byte[]> dic = ZipUtil.UnzipFromBytes(bs);
			string key = PreviewLabs.PlayerPrefs.SecureFileName;
			// Entries are only listed when the main prefs file made it into the archive.
			if(dic.ContainsKey(key))
			{
				foreach(var pair in dic)
				{
					Debug.Log(pair.Key);
				}
			}
			else 
			{
				Debug.Log("No main:" + key);
			}
		}
		else 
		{
			Debug.Log("No data");
		}
	}

	private List<string> GetSaveFiles()
	{
		List<string> names = new List<string>();
		string main = PreviewLabs.PlayerPrefs.SecureFileName;
		List<string> dataFiles = BuildDataDataManager.Instance.GetAllDataFileNames();
		// The main prefs file goes first, followed by each data file name.
		names.Add(main);
		names.AddRange(dataFiles);
		return names;
	}

}
