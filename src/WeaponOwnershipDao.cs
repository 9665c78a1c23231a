/*
 * Records weapon ownership as one bool per weapon name in PreviewLabs PlayerPrefs, under
 * "WeaponOwnership_" plus the name, reading false when nothing is stored.
 */
using UnityEngine;

using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class WeaponOwnershipDao : AbstractDao<WeaponOwnershipDao>
{
    public const string KeyPrefix = "WeaponOwnership_";
    
	public WeaponOwnershipDao()
	{
	    
	}
	
    protected override void Awake()
    {
        base.Awake();
    }

	public bool Has(string weaponName)
	{
		string key = GenKey(weaponName);
		bool hasWeapon = PlayerPrefs.GetBool(key, false);
        
        return hasWeapon;
	}

	public void Buy(string weaponName)
	{
		string key = GenKey(weaponName);
		// Buying again only rewrites true; nothing is counted.
		PlayerPrefs.SetBool(key, true);
		PlayerPrefs.Flush();
	}

	public void Remove(string weaponName)
	{
		string key = GenKey(weaponName);
		// Writes false rather than deleting the key, and Has reads false either way.
		PlayerPrefs.SetBool(key, false);
		PlayerPrefs.Flush();
	}
	
	private string GenKey(string weaponName) 
	{
	    return KeyPrefix + weaponName;
	}
}
