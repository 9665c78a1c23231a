/*
 * Persists one car build per integer slot as four string keys in PreviewLabs.PlayerPrefs: name,
 * binary body, and created and updated timestamps. Set stamps Created only on the first write and
 * Updated on every write. Has tests Created and Bin, and Remove drops only Created, so the slot
 * stops counting as present. Timestamps are the current UTC time passed through DateTimeFormat.
 */
using UnityEngine;
using System;

public class BuildDataDao : AbstractDao<BuildDataDao>
{
	//key prefix
	public const string KeyPrefix = "BuildData_";
	//フィールド名
	private const string FIELD_NAME = "Name";
	private const string FIELD_BIN = "Bin";
	private const string FIELD_CREATED = "Created";
	private const string FIELD_UPDATED = "Updated";

    override protected void Awake() {
        base.Awake();
    }

	/// <summary>
	/// Reads the four keys without checking that they exist, so call Has first; the entity's id is
	/// simply the index passed in.
	/// </summary>
	public CarEntity Get(int index)
	{
		CarEntity entity = new CarEntity();
		string keyName = GenKey(index, FIELD_NAME);
		string keyBin = GenKey(index, FIELD_BIN);
		string keyCreated = GenKey(index, FIELD_CREATED);
		string keyUpdated = GenKey(index, FIELD_UPDATED);
		string name = PreviewLabs.PlayerPrefs.GetString(keyName);
		string bin = PreviewLabs.PlayerPrefs.GetString(keyBin);
		string created = PreviewLabs.PlayerPrefs.GetString(keyCreated);
		string updated = PreviewLabs.PlayerPrefs.GetString(keyUpdated);
		entity.id = index;
		entity.name = name;
		entity.binaryBody = bin;
		entity.created = created;
		entity.updated = updated;
		return entity;
	}

	public bool Has(int index)
	{
		string keyCreated = GenKey(index, FIELD_CREATED);
		string keyBin = GenKey(index, FIELD_BIN);
		// Both keys are required, so a slot that has Bin but no Created (after Remove) reports
		// false.
		if (PreviewLabs.PlayerPrefs.HasKey(keyCreated) && PreviewLabs.PlayerPrefs.HasKey(keyBin)) {
			return true;
		}
		return false;
	}
	
	public void Set(int index, CarEntity entity)
	{
		string keyName = GenKey(index, FIELD_NAME);
		string keyBin = GenKey(index, FIELD_BIN);
		string keyCreated = GenKey(index, FIELD_CREATED);
		string keyUpdated = GenKey(index, FIELD_UPDATED);
		bool isInsert = true;
		// An existing Created key marks an update, so the original creation time is kept and only
		// Updated changes.
		if (PreviewLabs.PlayerPrefs.HasKey(keyCreated)) {
			isInsert = false;
		}
		if (isInsert) {
			PreviewLabs.PlayerPrefs.SetString(keyCreated, DateTimeFormatNow());
		}
		PreviewLabs.PlayerPrefs.SetString(keyName, entity.name);
		PreviewLabs.PlayerPrefs.SetString(keyBin, entity.binaryBody);
		PreviewLabs.PlayerPrefs.SetString(keyUpdated, DateTimeFormatNow());
		PreviewLabs.PlayerPrefs.Flush();
	}

	public void SetName(int index, string name)
	{
		string keyName = GenKey(index, FIELD_NAME);
		string keyUpdated = GenKey(index, FIELD_UPDATED);
		PreviewLabs.PlayerPrefs.SetString(keyName, name);
		PreviewLabs.PlayerPrefs.SetString(keyUpdated, DateTimeFormatNow());
		PreviewLabs.PlayerPrefs.Flush();
	}

	public void Delete(int index)
	{
		string keyName = GenKey(index, FIELD_NAME);
		string keyBin = GenKey(index, FIELD_BIN);
		string keyCreated = GenKey(index, FIELD_CREATED);
		string keyUpdated = GenKey(index, FIELD_UPDATED);
		PreviewLabs.PlayerPrefs.DeleteKey(keyName);
		PreviewLabs.PlayerPrefs.DeleteKey(keyBin);
		PreviewLabs.PlayerPrefs.DeleteKey(keyCreated);
		PreviewLabs.PlayerPrefs.DeleteKey(keyUpdated);
		PreviewLabs.PlayerPrefs.Flush();
	}

	/// <summary>
	/// Deletes only Created. Has then returns false while Name, Bin and Updated remain, and the
	/// next Set treats the slot as new and stamps a fresh Created.
	/// </summary>
	public void Remove(int index)
	{
		string keyCreated = GenKey(index, FIELD_CREATED);
		PreviewLabs.PlayerPrefs.DeleteKey(keyCreated);
        PreviewLabs.PlayerPrefs.Flush();
	}

	protected string GenKey(int index, string field)
	{
		// Index 3 with field Name gives "BuildData_3_Name".
		return KeyPrefix + index.ToString() + "_" + field;
	}

	protected string DateTimeFormatNow()
	{
		return DateTimeFormat(DateTime.UtcNow);
	}

	protected string DateTimeFormat(DateTime datetime)
	{
		datetime.ToUniversalTime();
		// No padding is applied, so millisecond 7 prints as 7 and minute 5 prints as 5.
		string format = "{0}-{1}-{2} {3}:{4}:{5}.{6}";
		return string.Format(format, datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
	}
}
