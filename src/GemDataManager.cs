/*
 * Keeps the gem balance, the lifetime gem total and the lifetime purchased total, loading all
 * three from their DAOs in Awake. Every change goes through the DAO, and the value it returns
 * becomes the in-memory figure. Setting Amount raises AmountChanged, so listeners hear of loads,
 * gains and spends alike.
 */
using UnityEngine;

public class GemDataManager : MonoSingleton<GemDataManager> {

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

  public bool IsPayingUser {
    get {
      if (totalPurchasedAmount > 0) return true;
      return false;
    }
  }

  void Awake() {
    totalAmount = TotalGemDao.Instance.Get();
    totalPurchasedAmount = TotalPurchasedGemDao.Instance.Get();
    // Amount is set last so that AmountChanged fires after both totals are loaded.
    Amount = GemDao.Instance.Get();
  }

  // Use this for initialization
  void Start() {

  }
  
  // Update is called once per frame
  void Update() {
  
  }

  public bool Has(long value) {
    if (amount >= value) return true;
    return false;
  }  

  /// <summary>
  /// Records the bought gems in the purchased total and then runs the ordinary Increase path.
  /// </summary>
  public long Purchase(long value) {
    totalPurchasedAmount = TotalPurchasedGemDao.Instance.Increase(value);
    return Increase(value);
  }
  
  public long Increase(long value) {
    totalAmount = TotalGemDao.Instance.Increase(value);
    Amount = GemDao.Instance.Increase(value);
    return amount;
  }

  public bool Consume(long value) {
    if (amount >= value) {
      Amount = GemDao.Instance.Consume(value);
      return true;
    }
    return false;
  }
  
  
  public void GiveInitialAmount(long value = 1) {
    // Grants gems only while the stored lifetime total is zero, so any earlier gain makes this a
    // no-op.
    if (TotalGemDao.Instance.Get() == 0) {
      Increase(value);
    }
  }
}
