using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// Keeps the money label in step with MoneyDataManager.
/// </summary>
public class UIMoneyManager : MonoInstance<UIMoneyManager>
{
	// ---------- inspector ----------
	public Text moneyLabel;

	// ---------- internal ----------
	long amount;

	public long Amount
	{
		get
		{
			return amount;
		}

		protected set
		{
			amount = value;
			moneyLabel.text = amount.ToString();
		}
	}

	void OnEnable() {
		// Subscribed on enable and removed on disable; the amount, set before or while hidden, is
		// read here, since no event comes until it changes.
		MoneyDataManager.Instance.AmountChanged += HandleAmountChanged;
		Amount = MoneyDataManager.Instance.Amount;
	}
	
	void OnDisable() {
		if (MoneyDataManager.HasInstance) {
			MoneyDataManager.Instance.AmountChanged -= HandleAmountChanged;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	void HandleAmountChanged (long value)
	{
		Amount = value;
	}
}
