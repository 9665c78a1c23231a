/*
 * Holds the money balance, lifetime total and lifetime purchased total, loaded from their DAOs in
 * Awake. Each change goes through the DAO and keeps the figure it returns, and setting Amount
 * raises AmountChanged. Unlike the gem manager, Increase ignores values of zero or below and
 * Consume rejects negative values.
 */
using UnityEngine;

public class MoneyDataManager : MonoSingleton<MoneyDataManager> {

  long amount, totalAmount, totalPurchasedAmount;
  public System.Action<long> AmountChanged;

  public long Amount {
    get { return amount; }
    protected set { amount = value; 
        if (AmountChanged != null) AmountChanged(amount);
    }
  }

  public long TotalAmount {
    get { return totalAmount; }
  }

  void Awake() {
    totalAmount = TotalMoneyDao.Instance.Get();
    totalPurchasedAmount = TotalPurchasedMoneyDao.Instance.Get();
    Amount = MoneyDao.Instance.Get();
  }

  // Use this for initialization
  void Start() {}
  
  // Update is called once per frame
  void Update() {}

  public bool Has(long value) {
    if (amount >= value) return true;
    return false;
  }

  public long Purchase(long value) {
    totalPurchasedAmount = TotalPurchasedMoneyDao.Instance.Increase(value);
    return Increase(value);
  }

  public long Increase(long value) {
    // A zero or negative value changes nothing and just returns the current balance.
    if (value > 0) {
      totalAmount = TotalMoneyDao.Instance.Increase(value);
      Amount = MoneyDao.Instance.Increase(value);
    }
    return amount;
  }
  
  public bool Consume(long value) {
    if (value < 0) return false;
    if (amount >= value) { 
      Amount = MoneyDao.Instance.Consume(value);
      return true;
    }
    return false;
  }

  /// <summary>
  /// The default 1000 is granted only while the stored lifetime total is zero.
  /// </summary>
  public void GiveInitialAmount(long value = 1000) {
    if (TotalMoneyDao.Instance.Get() == 0) {
      Increase(value);
    }
  }
}
