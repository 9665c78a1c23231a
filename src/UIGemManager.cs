using UnityEngine;
using UnityEngine.UI;

public class UIGemManager : MonoInstance<UIGemManager> {
	public Text amountLabel;

	private long amount;

	public long Amount {
		get {
			return amount;
		}
		protected set {
			amount = value;
			amountLabel.text = amount.ToString();
		}
	}

	/// <summary>
	/// Subscribes on enable and unsubscribes on disable, so a hidden label receives no updates; it
	/// reads the amount whenever it is shown, since changes made before subscribing raise no event.
	/// </summary>
	void OnEnable() {
		GemDataManager.Instance.AmountChanged += HandleAmountChanged;
		Amount = GemDataManager.Instance.Amount;
	}

	void OnDisable() {
		// The HasInstance check keeps OnDisable from creating the manager again during shutdown.
		if (GemDataManager.HasInstance) {
			GemDataManager.Instance.AmountChanged -= HandleAmountChanged;
		}
	}

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	
	}

	void HandleAmountChanged (long value) {
		Amount = value;
	}

}
