/*
 * Describes one buildable car part. Inspector fields hold its stats, type and prices. Awake checks
 * the setup and fills a display name from the object name. The parameter methods format the stats
 * that suit the part's type into a localized, slash-separated summary. Size and center queries are
 * passed to BlockHelper with this transform.
 */
using UnityEngine;

[System.Serializable]
public class Block : MonoBehaviour
{
	public enum BlockType
	{
		NONE = -1,
		BODY = 0,
		WEAPON = 1,
		TYRE = 2,
		ACCESSORY = 3,
		ENGINE = 4,
	}

	public int id;
	public string displayName;
	public Transform model;
	public float weight;
	public float defense;   // Armor
	public float toughness; // HP
	public float thrust; 	// Tyre
	public float output; 	// Energy
	public BlockType type = BlockType.NONE;

	public int capacity = 1;

	public int costMoney;
	public int costGem;
	public int requiredMedal;

	public bool isCube = false;

	[HideInInspector]
	public Color color = Color.gray;

	void Awake()
	{
		// Strips the "(Clone)" suffix that Unity adds to instantiated copies, so a clone of "Tyre"
		// shows as "Tyre".
		if (string.IsNullOrEmpty(displayName)) displayName = transform.name.Replace("(Clone)", string.Empty);
		// A missing model or an unset type throws here, as soon as the block wakes.
		if (model == null) throw new System.Exception("Must set model");
		if (type == BlockType.NONE) throw new System.Exception("Must set type");
	}

	public override string ToString()
	{
		// Concatenates the int id with the GameObject name, so id 5 on an object named Wheel gives
		// "5Wheel".
		return id+name;
	}

	public string GetParametersString()
	{
		// ENGINE and NONE have no case and fall through to the body format below.
		switch(type)
		{
		case BlockType.BODY:
			return GetTypeBodyParametersString();
		case BlockType.TYRE:
			return GetTypeTyreParametersString();
		case BlockType.WEAPON:
			return GetTypeWeaponParametersString();
		case BlockType.ACCESSORY:
			return GetTypeAccessoryParametersString();
		}

		return GetTypeBodyParametersString();
	}

	private string GetTypeBodyParametersString()
	{
		var s = string.Empty;
		// Weight shows one decimal, so 12.34 becomes "12.3kg / ".
		s += weight.ToString("0.0") + "kg / ";
		s += __("HP") + ":" + toughness.ToString("0") + " / ";
		s += __("DEF") + ":" + defense.ToString("0") + " / ";
		s += __("Output") + ":" + output.ToString() + " / ";
		s += __("Capacity") + ":" + capacity.ToString(); 
		return s;
	}

	private string GetTypeTyreParametersString()
	{
		var s = string.Empty;
		s += weight.ToString("0.0") + "kg / ";
		s += __("DEF") + ":" + defense.ToString("0") + " / ";
		s += __("Thrust") + ":" + thrust.ToString() + " / ";
		s += __("Capacity") + ":" + capacity.ToString(); 
		return s;
	}

	private string GetTypeWeaponParametersString()
	{
		var s = string.Empty;

		// Weapon stats come from a WeaponLauncher on the model, not from this block's fields;
		// without one the result is an empty string.
		var launcher = model.GetComponent<WeaponLauncher>();
		if (launcher)
		{
			s += __("Power") + ":" + launcher.FirePower + " / ";
			s += __("Firerate") + ":" + launcher.FireRate + " / ";
			s += __("ReloadTime") + ":" + launcher.ReloadTime + "s / ";
			s += __("Ammo") + ":" + launcher.AmmoMax + " / ";
			s += __("Capacity") + ":" + capacity.ToString(); 
		}

		return s;
	}

	private string GetTypeAccessoryParametersString()
	{
		var s = string.Empty;
		s += weight.ToString("0.0") + "kg / ";
		s += __("Capacity") + ":" + capacity.ToString();
		return s;
	}

	/// <summary>
	/// Short alias so each label line reads as a key lookup through LocalizationHelper.
	/// </summary>
	private static string __(string key)
	{
		return LocalizationHelper.__(key);
	}

	public Vector3 GetSize()
	{
		return BlockHelper.GetSize(transform);
	}

	public Vector3 GetUnitSize()
	{
		return BlockHelper.GetUnitSize(transform);
	}

	public Vector3 GetCenter()
	{
		return BlockHelper.GetCenter(transform);
	}

    public bool IsFree()
    {
        // Only money and gem costs count; requiredMedal does not affect this result.
        return costMoney == 0 && costGem == 0;
    }

}
