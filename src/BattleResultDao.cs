/*
 * Stores a star count for each battle under "BattleResultStar_" plus the battle name, keeping the
 * highest value seen.
 */
using UnityEngine;

public class BattleResultDao : AbstractDao<BattleResultDao>
{
	//key prefixes
	public const string BattleResultStarKey = "BattleResultStar_";

    override protected void Awake() {
        base.Awake();
    }

	public int IncreaseStars(string battleName, int value)
	{
		string key = GenStarKey(battleName);
		int currentValue = GetStar(battleName);
		// Only raises the record. With 2 stored, a value of 3 writes and returns 3, while a value
		// of 1 leaves 2 and returns 2.
		if (currentValue < value) {
			PreviewLabs.PlayerPrefs.SetInt(key, value);
			PreviewLabs.PlayerPrefs.Flush();
			return value;
		}
		return currentValue;
	}

	public int GetStar(string battleName)
	{
		string key = GenStarKey(battleName);
		return PreviewLabs.PlayerPrefs.GetInt(key, 0);
	}

	public void Remove(string battleName)
	{
		string key = GenStarKey(battleName);
		// Writes 0 instead of deleting the key, which GetStar reads the same as a missing entry.
		PreviewLabs.PlayerPrefs.SetInt(key, 0);
		PreviewLabs.PlayerPrefs.Flush();
	}

	private string GenStarKey(string battleName)
	{
		return BattleResultStarKey + battleName;
	}

}
