/*
 * One shop entry showing either a money or a gem product. ProductType toggles which amount and
 * price labels are visible, by switching their parent objects. Amount and Price write into the
 * label that matches the current type. OnClickItem raises OnItemClicked, passing this item to
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopItem : MonoBehaviour 
{
    public enum ShopItemProductType : int {
        MONEY,
        GEM
    }

    public Text coinAmountText;
    public Text gemAmountText;
    public Text priceText;
    public Text gemPriceText;
    public Text productTextLabel;

    ShopItemProductType productType;
    public ShopItemProductType ProductType {
        get { return productType; }
        // Set this before Amount and Price, since they pick their label from the current type.
        // Until it is set, the field holds its default, MONEY, the first enum member.
        set {
            this.productType = value;

            if (this.productType == ShopItemProductType.GEM) {
                this.coinAmountText.transform.parent.gameObject.SetActive(false);
                this.gemAmountText.transform.parent.gameObject.SetActive(true);
                this.priceText.transform.parent.gameObject.SetActive(false);
                this.gemPriceText.transform.parent.gameObject.SetActive(true);
            } else {
                this.coinAmountText.transform.parent.gameObject.SetActive(true);
                this.gemAmountText.transform.parent.gameObject.SetActive(false);
                this.priceText.transform.parent.gameObject.SetActive(true);
                this.gemPriceText.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    int amount;
    public int Amount {
        get { return amount; }
        set {
            this.amount = value;
            // Example: with type GEM, an amount of 500 writes "500" to gemAmountText and leaves
            // coinAmountText untouched.
            if (this.productType == ShopItemProductType.MONEY) {
                this.coinAmountText.text = this.amount.ToString();
            }
            else {
                this.gemAmountText.text = this.amount.ToString();
            }
        }
    }

    /// <summary>
    /// Stored and shown as given, with no formatting applied.
    /// </summary>
    string price = "0";
    public string Price {
        get { return price; }
        set { 
            this.price = value;
            if (this.productType == ShopItemProductType.MONEY) {
                this.priceText.text = this.price;
            }
            else {
                this.gemPriceText.text = this.price;
            }
        }
    }

    string sku;
    public string Sku {
        get { return sku; }
        set {
            this.sku = value;
        }
    }

    /// <summary>
    /// Starts with an empty handler, so raising it never hits a null delegate.
    /// </summary>
    public event System.Action<UIShopItem> OnItemClicked = (UIShopItem item) => {} ;

    public void OnClickItem() {        
        OnItemClicked(this);
    }
	// Use this for initialization
	void Start () {
	
	}
}
