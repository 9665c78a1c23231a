/*
 * Stores three online statistics, medals, total battles and total wins, as ints in PreviewLabs
 * PlayerPrefs under keys built from "Stats_" plus a field name. The setters overwrite rather than
 * add, so callers compute new totals themselves, and each write is flushed.
 */
using UnityEngine;

using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class StatsDao : AbstractDao<StatsDao>
{
    private const string KeyPrefix = "Stats_";
    private const string FIELD_ONLINE_MEDAL = "OnlineMedal";
    private const string FIELD_ONLINE_TOTAL_BATTLE = "OnlineTotalBattle";
    private const string FIELD_ONLINE_TOTAL_WINS = "OnlineTotalWins";

    public StatsDao ()
    {
    }
    
    protected override void Awake()
    {
        base.Awake();
    }

	public void SetOnlineMedal(int value)
	{
		string key = GenKey(FIELD_ONLINE_MEDAL);
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Flush();
	}
	
	public int GetOnlineMedal()
	{
		string key = GenKey(FIELD_ONLINE_MEDAL);
		// Reads 0 when no medal count is stored.
		int retVal = PlayerPrefs.GetInt(key, 0);
		
		return retVal;
    }

	public void SetTotalBattle(int value)
	{
		string key = GenKey(FIELD_ONLINE_TOTAL_BATTLE);
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Flush();
	}
	
	public int GetTotalBattle()
	{
		string key = GenKey(FIELD_ONLINE_TOTAL_BATTLE);
		int retVal = PlayerPrefs.GetInt(key, 0);
		
		return retVal;
    }

	public void SetTotalWins(int value)
	{
		string key = GenKey(FIELD_ONLINE_TOTAL_WINS);
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Flush();
	}
	
	public int GetTotalWins()
	{
		string key = GenKey(FIELD_ONLINE_TOTAL_WINS);
		int retVal = PlayerPrefs.GetInt(key, 0);
		
		return retVal;
    }

	private string GenKey(string field)
	{
		// For example, FIELD_ONLINE_TOTAL_WINS becomes the key "Stats_OnlineTotalWins".
		return KeyPrefix + field;
	}
}
