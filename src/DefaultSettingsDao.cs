/*
 * Stores the default car name and the default weapon name under two fixed keys,
 * "DefaultSettings_Car" and "DefaultSettings_Weapon", flushing after each save.
 */
using UnityEngine;

public class DefaultSettingsDao : AbstractDao<DefaultSettingsDao>
{
	//key prefixes
	public const string KeyPrefix = "DefaultSettings_";

    override protected void Awake() {
        base.Awake();
    }

	public void SaveCar(string name)
	{
		string key = GenCarKey();
		PreviewLabs.PlayerPrefs.SetString(key, name);
        PreviewLabs.PlayerPrefs.Flush();
	}

	public void SaveWeapon(string name)
	{
		string key = GenWeaponKey();
		PreviewLabs.PlayerPrefs.SetString(key, name);
        PreviewLabs.PlayerPrefs.Flush();
	}

	public string LoadCar()
	{
		// Reads with no explicit default, so for an unsaved car the result is whatever
		// PreviewLabs' GetString returns for a missing key.
		return PreviewLabs.PlayerPrefs.GetString(GenCarKey());
	}

	public string LoadWeapon()
	{
		return PreviewLabs.PlayerPrefs.GetString(GenWeaponKey());
	}

	private string GenCarKey()
	{
		return KeyPrefix + "Car";
	}

	private string GenWeaponKey()
	{
		return KeyPrefix + "Weapon";
	}

}
