/*
 * Plain values for one inventory row, applied to a cell by UIInventoryItem2.UpdateContent.
 */
using UnityEngine;

public class UIInventoryItemData
{
	public string displayName;
	public string description;
	public string parameter;
	public int costMoney;
	public int costGem;
	public int requiredMedal;
	public int quantity;

	public Transform block;
	public Vector3 unitSize = Vector3.zero;
}
