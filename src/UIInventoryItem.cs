/*
 * Shows one inventory entry on screen: each property setter stores its value and writes it
 * straight to the matching inspector label or image, so those references must be assigned before
 * any setter runs. Start picks which cost and quantity groups stay visible from the two costs.
 * After that, whenever IsDirty is set and the item is not free, OnEnable or Update reads the stock
 * count from InventoryItemStockDataManager for the assigned block and clears the flag. Clicking
 * hands the block to BlockBuilder, closes the inventory and switches building to add mode.
 */
using UnityEngine;

using UnityEngine.UI;

public class UIInventoryItem : MonoBehaviour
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
	/// Set only in Start, so a stock read never happens before Start has chosen the visible groups.
	/// </summary>
	bool isInit = false;
	/// <summary>
	/// Raised from outside through IsDirty to ask for a fresh stock read, and cleared after each
	/// read.
	/// </summary>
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
	
	/// <summary>
	/// For example, costMoney 100 with costGem 0 is not free, so its stock is still read.
	/// </summary>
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
			// For example, a size of (1, 2, 1) is shown as "1x2x1".
			unitSizeLabel.text = unitSize.x + "x" + unitSize.y + "x" + unitSize.z;
		}
	}

	// Use this for initialization
	void Start ()
	{
		isInit = true;
		
		// Free items hide the quantity and gem groups. A gem cost of 0 hides gems and keeps money.
		// A positive gem cost hides money and shows gems. A negative gem cost leaves both shown.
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
		// This catches a refresh request made while the object was inactive, because Update does
		// not run then.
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
		// The block must be set and carry a Block component; if not, this line throws.
		var blockObj = this.block.GetComponent<Block>();
		
		Quantity = InventoryItemStockDataManager.Instance.Get(blockObj);
		isDirty = false;
	}
	
	void HandleStockChanged(string blockId, int stockQuantity) {
		// The incoming id is a string, so the block's id is converted to a string before the two
		// are compared.
		if (this.block != null && blockId == this.block.GetComponent<Block>().id.ToString()) {
			Quantity = stockQuantity;
			isDirty = false;
		}
	}
	
	public void OnClick() {
		// The block is handed over before Close deactivates the inventory, which also deactivates
		// this item.
		BlockBuilder.Instance.SetBlock(this.block);
		UIInventoryManager.Instance.Close();
		BlockBuilder.Instance.SelectMode(BlockBuilder.BuildMode.ADD);
	}
}
