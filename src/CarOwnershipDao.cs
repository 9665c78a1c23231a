/*
 * Tracks whether each car is owned as a boolean under "CarOwnership_" plus the car name,
 * defaulting to not owned.
 */
using UnityEngine;

public class CarOwnershipDao : AbstractDao<CarOwnershipDao>
{
	//key prefixes
	public const string KeyPrefix = "CarOwnership_";
	
    override protected void Awake() {
        base.Awake();
    }

	public bool Has(string carName)
	{
		string key = GenKey(carName);
		return PreviewLabs.PlayerPrefs.GetBool(key, false);
	}

	public void Buy(string carName)
	{
		string key = GenKey(carName);
		PreviewLabs.PlayerPrefs.SetBool(key, true);
		PreviewLabs.PlayerPrefs.Flush();
	}

	public void Remove(string carName)
	{
		string key = GenKey(carName);
		// Stores false rather than deleting, which matches the default that Has returns for an
		// unknown car.
		PreviewLabs.PlayerPrefs.SetBool(key, false);
		PreviewLabs.PlayerPrefs.Flush();
	}

	private string GenKey(string carName)
	{
		return KeyPrefix + carName;
	}

}
