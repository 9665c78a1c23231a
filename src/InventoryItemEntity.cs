using System;

/// <summary>
/// Mirrors one inventory_item row: a block and how many the player owns.
/// </summary>
[Serializable]
public class InventoryItemEntity
{
	public int blockId;

	public int quantity;

	public string created;

	public string updated;
}
