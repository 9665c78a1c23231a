/*
 * Saves two slot setting tiers as ints in PreviewLabs PlayerPrefs, under "SlotSettings_NumTier"
 * and "SlotSettings_CapacityTier". Each setter overwrites its value and flushes, and each getter
 * reads 0 when nothing is stored.
 */
using UnityEngine;

using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class SlotSettingsDao : AbstractDao<SlotSettingsDao>
{
    private const string KeyPrefix = "SlotSettings_";
    private const string FIELD_NUM_TIER = "NumTier";
    private const string FIELD_CAPACITY_TIER = "CapacityTier";

    public SlotSettingsDao ()
    {
    }
    
    protected override void Awake()
    {
        base.Awake();
    }

	public void SetNumTier(int value)
	{
		string key = GenKey(FIELD_NUM_TIER);
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Flush();
	}
	
	public int GetNumTier()
	{
		string key = GenKey(FIELD_NUM_TIER);
		// Returns 0 until a tier has been stored.
		int retVal = PlayerPrefs.GetInt(key, 0);
		
		return retVal;
    }

	public void SetCapacityTier(int value)
	{
		string key = GenKey(FIELD_CAPACITY_TIER);
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Flush();
	}
	
	public int GetCapacityTier()
	{
		string key = GenKey(FIELD_CAPACITY_TIER);
		int retVal = PlayerPrefs.GetInt(key, 0);
		
		return retVal;
    }
	private string GenKey(string field)
	{
		return KeyPrefix + field;
	}
}
