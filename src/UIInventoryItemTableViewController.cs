using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The table needs a ScrollRect on the same object.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class UIInventoryItemTableViewController : TableViewController<UIInventoryItemData>
{
	protected override float CellHeightAtIndex(int index)
	{
		// Every row has the same height, whatever the index, in the table's layout units.
		return 175.0f;
	}
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	// ==================== Delegate methods ==================== //
	
	public override string Title
	{
		get
		{
			return "Inventory";
		}
	}
	
	public void OnPressCell (UIInventoryItemData cell)
	{
	}
}
