/*
 * Shows a scrollable table of gallery designs with a fixed 300-unit row for every index.
 * UIGalleryPanel fills its TableData and calls UpdateContents.
 */
using UnityEngine;

/// <summary>
/// 갤러리 리스트 패널.
/// </summary>
[RequireComponent(typeof(UnityEngine.UI.ScrollRect))]
public class UIGalleryListPanel : TableViewController<CraftDataItem> {

	void Awake() {
		base.Awake();
	}

	// Use this for initialization
	protected override void Start () {
		base.Start();
	}

	public override string Title {
		get {
			return "Gallery";
		}
	}

	protected override float CellHeightAtIndex(int index) {
		return 300;
	}

	public void OnPressCell(CraftDataItem cell) {
		
	}
}
