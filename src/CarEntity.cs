/*
 * Holds a named car as serialized text and raw bytes, built either by copying another entity or
 * from a template's resource.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CarEntity
{
	public int id;
	
	public string name;
	
	[HideInInspector]
	public string binaryBody;
	
	public byte[] data;
	
	/// <summary>
	/// Excluded from serialization, and neither constructor fills it.
	/// </summary>
	[NonSerialized]
	public List<SerializedCar> items;
	
	public string created;
	
	public string updated;
	
	public CarEntity()
	{
	}
	
	/// <summary>
	/// Copies id, name, text and bytes; the byte array is shared by reference, while items, created
	/// and updated stay unset.
	/// </summary>
	public CarEntity(CarEntity entity)
	{
		id = entity.id;
		name = entity.name;
		if (entity.binaryBody != null)
		{
			binaryBody = entity.binaryBody;
		}
		if (entity.data != null)
		{
			data = entity.data;
		}
	}
	
	public CarEntity(CarTemplate template)
	{
		// Starts at -1 rather than the default 0.
		id = -1;
		name = template.displayName;
		if (template.resource.text != null)
		{
			this.binaryBody = template.resource.text;
		}
		if (template.resource.bytes != null)
		{
			this.data = template.resource.bytes;
		}
	}
}
