/*
 * Records an availability flag for each build slot, stored as the enum member's name under
 * "BuildDataMeta_<index>_Available".
 */
using UnityEngine;

public class BuildDataMetaDao : AbstractDao<BuildDataMetaDao>
{
	//key prefix
	public const string KeyPrefix = "BuildDataMeta_";
	//フィールド名
	private const string FIELD_AVAILABLE = "Available";

	public void Set(int index, Available available)
	{
		string keyAvailable = GenKey(index, FIELD_AVAILABLE);
		// ToString stores the member name, for example "UNAVAILABLE".
		PreviewLabs.PlayerPrefs.SetString(keyAvailable, available.ToString());
		PreviewLabs.PlayerPrefs.Flush();
	}

	public bool IsAvailable(int index)
	{
		string keyAvailable = GenKey(index, FIELD_AVAILABLE);
		// A missing key, or any stored text other than "AVAILABLE", counts as unavailable; only an
		// exact name match returns true.
		if (PreviewLabs.PlayerPrefs.HasKey(keyAvailable)) {
			string available = PreviewLabs.PlayerPrefs.GetString(keyAvailable);
			if (available == Available.AVAILABLE.ToString()) {
				return true;
			}
		}
		return false;
	}

	public string GenKey(int index, string field)
	{
		return KeyPrefix + index.ToString() + "_" + field;
	}

	public enum Available {
		AVAILABLE,
		UNAVAILABLE,
    }
}
