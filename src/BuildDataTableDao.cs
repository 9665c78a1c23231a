/*
 * Persists one car build per integer slot, each slot in its own TablePlayerPrefs table named
 * "BuildData_" plus the index, with Id, Name, binary Bin, Created and Updated fields. Every method
 * opens a new table object for the slot and flushes after writing. Get returns an entity, and Has
 * reports true, only when the stored Id equals the index's text, so every writer saves the Id
 * again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Dordevo;

public class BuildDataTableDao : AbstractTableDao<BuildDataTableDao>
{
	//key prefix
	public const string KeyPrefix = "BuildData_";
	//フィールド名
	private const string FIELD_ID = "Id";
	private const string FIELD_NAME = "Name";
	private const string FIELD_BIN = "Bin";
	private const string FIELD_CREATED = "Created";
	private const string FIELD_UPDATED = "Updated";

	protected Dictionary<int, TablePlayerPrefs> tablePlayerPrefsMap = new Dictionary<int, TablePlayerPrefs>();

	public CarEntity Get(int index)
	{
		TablePlayerPrefs tpp = GetTablePlayerPrefsInstance(index);
		CarEntity entity = new CarEntity();
		string id      = tpp.GetString(FIELD_ID);
		string name    = tpp.GetString(FIELD_NAME);
		byte[] bin     = tpp.GetByteArray(FIELD_BIN);
		string created = tpp.GetString(FIELD_CREATED);
		string updated = tpp.GetString(FIELD_UPDATED);
		// Rejects a table whose Id does not read back as this index, so table 5 holding Id "3"
		// yields null.
		if (id != index.ToString()) {
			return null;
		}
		entity.id = index;
		entity.name = name;
		entity.data = bin;
		entity.created = created;
		entity.updated = updated;
		return entity;
	}

	public bool Has(int index)
	{
		TablePlayerPrefs tpp = GetTablePlayerPrefsInstance(index);
		if (tpp.HasKey(FIELD_ID)) {
			string id = tpp.GetString(FIELD_ID);
			if (id != index.ToString()) {
				return false;
			}
		} else {
			return false;
		}
		// Beyond the Id match, Created and Bin must both exist, so a slot written only by SetName
		// or SetUpdated is not counted.
		if (tpp.HasKey(FIELD_CREATED) && tpp.HasKey(FIELD_BIN)) {
			return true;
		}
		return false;
	}
	
	public void Set(int index, CarEntity entity)
	{
		TablePlayerPrefs tpp = GetTablePlayerPrefsInstance(index);
		bool isInsert = true;
		if (tpp.HasKey(FIELD_CREATED)) {
			isInsert = false;
		}
		if (isInsert) {
			tpp.SetString(FIELD_CREATED, DateTimeFormatNow());
		}
		// Id is written on every save so that Get's check passes for this slot.
		tpp.SetString(FIELD_ID, index.ToString());
		tpp.SetString(FIELD_NAME, entity.name);
		tpp.SetByteArray(FIELD_BIN, entity.data);
		tpp.SetString(FIELD_UPDATED, DateTimeFormatNow());
		tpp.Flush();
	}

	public void SetName(int index, string name)
	{
		TablePlayerPrefs tpp = GetTablePlayerPrefsInstance(index);
		tpp.SetString(FIELD_ID, index.ToString());
		tpp.SetString(FIELD_NAME, name);
		tpp.SetString(FIELD_UPDATED, DateTimeFormatNow());
		tpp.Flush();
	}

	public void SetUpdated(int index)
	{
		TablePlayerPrefs tpp = GetTablePlayerPrefsInstance(index);
		tpp.SetString(FIELD_ID, index.ToString());
		tpp.SetString(FIELD_UPDATED, DateTimeFormatNow());
		tpp.Flush();
	}

	public void Delete(int index)
	{
		TablePlayerPrefs tpp = GetTablePlayerPrefsInstance(index);
		// Clears every field in the slot's table.
		tpp.DeleteAll();
		tpp.Flush();
	}

	public void Remove(int index)
	{
		TablePlayerPrefs tpp = GetTablePlayerPrefsInstance(index);
		// Dropping only Created makes Has return false while Get still returns the entity, and the
		// next Set stamps a new Created.
		tpp.DeleteKey(FIELD_CREATED);
		tpp.Flush();
	}

	protected string GenKey(int index, string field)
	{
		return KeyPrefix + index.ToString() + "_" + field;
	}

	protected string GenKey(string field)
	{
		return field;
	}

	public string GenTableName(int index)
	{
		// Index 4 gives "BuildData_4", the name used by both GetTablePlayerPrefsInstance and
		// GenFileName.
		return KeyPrefix + index;
	}

	public string GenFileName(int index)
	{
		return TablePlayerPrefs.GenBaseFileName(GenTableName(index), true);
	}

	public TablePlayerPrefs GetTablePlayerPrefsInstance(int index)
	{
		string tableName = GenTableName(index);
		TablePlayerPrefs tpp = new TablePlayerPrefs(tableName);
		return tpp;
	}

	protected string DateTimeFormatNow()
	{
		return DateTimeFormat(DateTime.UtcNow);
	}

	protected string DateTimeFormat(DateTime datetime)
	{
		datetime.ToUniversalTime();
		// The {6:000} spec pads milliseconds to three digits, so 7 prints as 007; the other parts
		// are unpadded.
		string format = "{0}-{1}-{2} {3}:{4}:{5}.{6:000}";
		return string.Format(format, datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
	}

}
