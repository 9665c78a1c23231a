/*
 * Runs the inventory window with four tabbed lists: body, weapon, tire and misc. Start first
 * destroys any children under each list panel. It then takes the table view controller from each
 * panel's parent, gives all four the same cell prefab, fills each table from the matching BlockSet
 * list and refreshes it. Finally it selects the body tab and closes the window. Selecting a tab
 * first resets every button and hides every list, then disables the chosen button and shows its
 * list. Open and Close switch the GameObject on or off and raise the static OnOpened and OnClosed
 * actions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIInventoryManager : MonoInstance<UIInventoryManager>
{
	// ----- inspector -----
	public RectTransform inventoryItemPanelPrefab;
	public Button closeButton;
	
	public Button bodyTab;
	public Button weaponTab;
	public Button tireTab;
	public Button miscTab;

	public RectTransform bodyPanel;
	public RectTransform weaponPanel;
	public RectTransform tirePanel;
	public RectTransform miscPanel;
	
	/// <summary>
	/// Both start as empty lambdas, so they can be invoked without a null check.
	/// </summary>
	public static System.Action OnOpened = () => {};
	public static System.Action OnClosed = () => {};

	private UIInventoryItemTableViewController bodyTableViewController;
	private UIInventoryItemTableViewController weaponTableViewController;
	private UIInventoryItemTableViewController tireTableViewController;
	private UIInventoryItemTableViewController miscTableViewController;
	
	// ----- internal -----
	bool isOpened = false;
	Button selectedTab;

	public bool IsOpened
	{
		get
		{
			return isOpened;
		}
	}
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	
	protected override void Awake(){
		base.Awake();
	}
	
	// Use this for initialization
	void Start()
	{
		LoadBlockTypeList();
		
		// Asks Unity to release assets that nothing references any more. The call runs
		// asynchronously.
		Resources.UnloadUnusedAssets();
		
		SelectTab("BodyButton");
		
		// The lists are built while the window is active and then hidden. Close also raises
		// OnClosed at startup.
		Close();
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
	
	void LoadBlockTypeList()
	{
		RectTransform[] panelList = new RectTransform[] {bodyPanel, weaponPanel, tirePanel, miscPanel};

		// cleanup linked-object for child-inventory-item and cell-object
		foreach (RectTransform panel in panelList)
		{
			// Unity defers Destroy until the end of the frame, so removing children here does not
			// disturb the loop over them.
			foreach(Transform inventoryItemObj in panel)
			{
				Destroy (inventoryItemObj.gameObject);
			}
		}

		// -----

		bodyTableViewController = bodyPanel.parent.GetComponent<UIInventoryItemTableViewController>();
		weaponTableViewController = weaponPanel.parent.GetComponent<UIInventoryItemTableViewController>();
		tireTableViewController = tirePanel.parent.GetComponent<UIInventoryItemTableViewController>();
		miscTableViewController = miscPanel.parent.GetComponent<UIInventoryItemTableViewController>();

		bodyTableViewController.cellBase = inventoryItemPanelPrefab.gameObject;
		weaponTableViewController.cellBase = inventoryItemPanelPrefab.gameObject;
		tireTableViewController.cellBase = inventoryItemPanelPrefab.gameObject;
		miscTableViewController.cellBase = inventoryItemPanelPrefab.gameObject;

		// ----- for body -----
		foreach (Block target in BlockSet.Instance.bodies)
		{
			AddBlock(target, bodyPanel, bodyTableViewController);
		}

		// Each table is refreshed once, after all of its rows have been added.
		bodyTableViewController.UpdateContents();

		// ----- for weapon -----
		foreach (Block target in BlockSet.Instance.weapons)
		{
			AddBlock(target, weaponPanel, weaponTableViewController);
		}
		
		weaponTableViewController.UpdateContents();

		// ----- for tire -----
		foreach (Block target in BlockSet.Instance.tyres)
		{
			AddBlock(target, tirePanel, tireTableViewController);
		}

		tireTableViewController.UpdateContents();

		// ----- for other -----
		foreach (Block target in BlockSet.Instance.misc)
		{
			AddBlock(target, miscPanel, miscTableViewController);
		}
		
		miscTableViewController.UpdateContents();
	}
	
	/// <summary>
	/// Builds one row from the part, with the stock read at load time; the row follows it after.
	/// </summary>
	void AddBlock(Block block, RectTransform listPanel, UIInventoryItemTableViewController tableView)
	{
		// 店舗アイテムの情報をセットアップ
		UIInventoryItemData item = new UIInventoryItemData();
		item.displayName = block.displayName.__();
		item.block = block.transform;
		item.costMoney = block.costMoney;
		item.costGem = block.costGem;
		item.requiredMedal = block.requiredMedal;
		
		item.unitSize = block.GetUnitSize();
		
		item.parameter = block.GetParametersString();
		
		// Every row gets an empty description.
		item.description = string.Empty;
		
		item.quantity = InventoryItemStockDataManager.Instance.Get(block);

		tableView.TableData.Add(item);
	}
	
	public void Open() {
		gameObject.SetActive(true);
		isOpened = true;

		OnOpened();
	}
	
	public void Close() {
		gameObject.SetActive(false);
		isOpened = false;

		OnClosed();
	}
	
	void SelectTab(string tabName)
	{
		DisableAll();
		
		// A name matching no case leaves every list hidden and every tab clickable.
		switch (tabName)
		{
		case "BodyButton": 
			bodyTab.interactable = false;
			bodyPanel.transform.parent.gameObject.SetActive(true);
			break;
		case "WeaponButton":
			weaponTab.interactable = false;
			weaponPanel.transform.parent.gameObject.SetActive(true);
			break;
		case "TireButton":
			tireTab.interactable = false;
			tirePanel.transform.parent.gameObject.SetActive(true);
			break;
		case "MiscButton":
			miscTab.interactable = false;
			miscPanel.transform.parent.gameObject.SetActive(true);
			break;
		}
	}
	
	public void OnClickTabButton()
	{
		// ボタンが押されたボタンの名前でタブを開く処理
		var obj = EventSystem.current.currentSelectedGameObject;
		// The tab is chosen by the pressed object's GameObject name, so the button names must
		// match these strings. Any other name is ignored and plays no sound.
		switch (obj.name) {
		case "BodyButton":
		case "WeaponButton":
		case "TireButton":
		case "MiscButton":
			SelectTab(obj.name);
			AudioManager.Instance.Play("Select");
			break;
		}
	}
	
	public void DisableAll()
	{
		// Button and panel arrays are in the same body, weapon, tire, misc order as the rest of
		// this class.
		Button[] tabButtons = new Button[] {bodyTab, weaponTab, tireTab, miscTab};
		RectTransform[] panels = new RectTransform[] { bodyPanel, weaponPanel, tirePanel, miscPanel};
		
		foreach (Button tabButton in tabButtons)
		{
			tabButton.interactable = true;
		}
		
		foreach (RectTransform panel in panels)
		{
			panel.transform.parent.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Closes the window, then plays the click sound. The cancel handler below does the same.
	/// </summary>
	public void OnClickInventoryButton(){
		Close();
		
		AudioManager.Instance.Play("Click");
	}
	
	public void OnClickCancelInventoryButton() {
		Close();
		AudioManager.Instance.Play("Click");
	}	
}
