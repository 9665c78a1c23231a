/*
 * Shows one inventory entry as a reusable table cell: UpdateContent copies a UIInventoryItemData
 * into the properties, and each setter writes its label or image. From Awake until OnDestroy the
 * cell listens to InventoryItemStockDataManager.StockChanged and takes the new quantity whenever
 * the id matches its block. A pending IsDirty request is served in OnEnable or Update by reading
 * the stock directly. Clicking selects the block in BlockBuilder, closes the inventory and
 * switches to add mode.
 */
using UnityEngine;

using UnityEngine.UI;

public class UIInventoryItem2 : TableViewCell<UIInventoryItemData>
{
	// ----- inspector -----
	public Text nameLabel;
	public Text costMoneyLabel;
	public Text costGemLabel;
	public RawImage thumbnailTexture;
	public Text quantityLabel;
	public Text parameterLabel;
	public Text descriptionLabel;
	public Text unitSizeLabel;
	
	// ----- internal -----
	string displayName;
	int costMoney;
	int costGem;
	int requiredMedal;
	Vector3 unitSize = Vector3.zero;
	int quantity;
	
	Transform block;
	Texture2D thumbnail;

	/// <summary>
	/// Becomes true in Start and gates the direct stock reads in OnEnable and Update.
	/// </summary>
	bool isInit = false;
	bool isDirty = false;
	
	public bool IsDirty {
		get {
			return isDirty;
		}
		set {
			isDirty = value;
		}
	}
	
	public string DisplayName {
		get {
			return displayName;
		}
		set {
			displayName = value;
			nameLabel.text = value;
		}
	}
	
	public string DisplayParameters {
		get {
			return parameterLabel.text;
		}
		set {
			parameterLabel.text = value;
		}
	}
	
	public string Description {
		get {
			return descriptionLabel.text;
		}
		set {
			descriptionLabel.text = value;
		}
	}
	
	public int CostMoney {
		get {
			return costMoney;
		}
		set {
			costMoney = value;
			costMoneyLabel.text = value.ToString();
		}
	}
	
	public int CostGem {
		get {
			return costGem;
		}
		set {
			costGem = value;
			costGemLabel.text = value.ToString();
		}
	}
	
	public int RequiredMedal {
		get {
			return requiredMedal;
		}
		set {
			requiredMedal = value;
		}
	}
	
	public int Quantity {
		get {
			return quantity;
		}
		set {
			quantity = value;
			quantityLabel.text = value.ToString();
		}
	}
	
	public Transform Block {
		get {
			return block;
		}
		set {
			block = value;
		}
	}
	
	public Texture2D Thumbnail {
		get {
			return thumbnail;
		}
		set {
			thumbnail = value;
			thumbnailTexture.texture = value;
		}
	}
	
	public bool IsFree {
		get {
			return (costMoney == 0) && (costGem == 0);
		}
	}
	
	public Vector3 UnitSize {
		get {
			return unitSize;
		}
		set {
			unitSize = value;
			unitSizeLabel.text = unitSize.x + "x" + unitSize.y + "x" + unitSize.z;
		}
	}

	/// <summary>
	/// Each row follows the stock of its part from the moment it is made, shown or not.
	/// </summary>
	void Awake ()
	{
		InventoryItemStockDataManager.Instance.StockChanged += HandleStockChanged;
	}
	
	void OnDestroy ()
	{
		// The HasInstance check means teardown never goes through Instance once the stock manager
		// no longer exists.
		if (InventoryItemStockDataManager.HasInstance) {
			InventoryItemStockDataManager.Instance.StockChanged -= HandleStockChanged;
		}
	}

	// Use this for initialization
	void Start ()
	{
		isInit = true;
		
		// This choice runs once per cell in Start, and UpdateContent does not repeat it. Free
		// hides quantity and gems, a gem cost of 0 hides gems, and a positive gem cost hides
		// money.
		if (IsFree) {
			quantityLabel.transform.parent.gameObject.SetActive(false);
			costGemLabel.transform.parent.gameObject.SetActive(false);
		} else {
			if (costGem == 0) {
				costGemLabel.transform.parent.gameObject.SetActive(false);
			} else if (costGem > 0) {
				costMoneyLabel.transform.parent.gameObject.SetActive(false);
				costGemLabel.transform.parent.gameObject.SetActive(true);
			}
		}
	}
	
	void OnEnable() {
		// Serves a refresh request made while the cell was inactive.
		if (isDirty && isInit && !IsFree) {
			GetStockQuantity();
		}
	}
	
	void OnDisable() {
	}

	// Update is called once per frame
	void Update ()
	{
		if (isDirty && isInit && !IsFree) {
			GetStockQuantity();
		}
	}
	
	void GetStockQuantity() {
		// Needs a Block component on the assigned transform.
		var blockObj = this.block.GetComponent<Block>();
		
		Quantity = InventoryItemStockDataManager.Instance.Get(blockObj);
		isDirty = false;
	}
	
	void HandleStockChanged(string blockId, int stockQuantity) {
		// An event for another block, or one that arrives before any data is set, is ignored.
		if (this.block != null && blockId == this.block.GetComponent<Block>().id.ToString()) {
			Quantity = stockQuantity;
			isDirty = false;
		}
	}
	
	public void OnClick() {
		BlockBuilder.Instance.SetBlock(this.block);
		UIInventoryManager.Instance.Close();
		BlockBuilder.Instance.SelectMode(BlockBuilder.BuildMode.ADD);
	}

	/// <summary>
	/// Each assignment goes through a setter, so labels change as the data is applied. The quantity
	/// is only the value carried in the data until a stock event arrives.
	/// </summary>
	public override void UpdateContent (UIInventoryItemData itemData)
	{
		DisplayName = itemData.displayName;
		Description = itemData.description;
		DisplayParameters = itemData.parameter;
		CostMoney = itemData.costMoney;
		CostGem = itemData.costGem;
		RequiredMedal = itemData.requiredMedal;
		Quantity = itemData.quantity;

		Block = itemData.block;
		UnitSize = itemData.unitSize;

		// The thumbnail is looked up by the block's name under BlockThumbnails in Resources. If
		// nothing is found there, the cast gives null and the image is left empty. itemData.block
		// must not be null.
		Thumbnail = Resources.Load("BlockThumbnails/" + itemData.block.name) as Texture2D;
	}

}
