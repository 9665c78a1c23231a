/*
 * Tracks a cart of block ids with quantities and keeps a cached Expenses total split into money
 * and gem, priced through BlockSet. Each cart change recomputes the totals and raises CartChanged
 * with the shared Expenses object. PayExpenses checks both balances against MoneyDataManager and
 * GemDataManager, spends them, then empties the cart. The instance survives scene loads when it is
 * the singleton.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

public class InventoryCartDataManager : MonoSingleton<InventoryCartDataManager> {

  //represents id, count
  Dictionary<int, int> itemsInCart = new Dictionary<int, int>();
  bool isDirty = false;

  public class Expenses {
    public long money = 0;
    public long gem = 0;
  }
  /// <summary>
  /// A single Expenses instance is reused and handed to listeners and GetExpenses callers, so its
  /// fields change in place at every recalculation.
  /// </summary>
  Expenses expenses = new Expenses();

  /// <summary>
  /// Starts as an empty lambda; the null checks at each call still cover a caller assigning null.
  /// </summary>
  public Action<Expenses> CartChanged = expenses => {};

  public Dictionary<int, int> ItemsInCart {
	get {
	  return itemsInCart;
	}
  }

  void Awake() {
    if (InventoryCartDataManager.Instance == this) {
      DontDestroyOnLoad(this);
    }
  }
  
  public void AddToCart(Block block) {
    int id = block.id;
    if (!itemsInCart.ContainsKey(id)) {
      itemsInCart[id] = 0;
    }
    itemsInCart[id]++;

    isDirty = true;

    CalculateExpensesInCart();

    if (CartChanged != null) CartChanged (expenses);
  }


  /// <summary>
  /// Taking out an id not in the cart adds it with count 0 and leaves it there, and counts never
  /// drop below zero.
  /// </summary>
  public void Takeout(Block block) {
    int id = block.id;
    if (!itemsInCart.ContainsKey(id)) {
      itemsInCart[id] = 0;
    }

    if (itemsInCart[id] > 0)
      itemsInCart[id]--;
    
    isDirty = true;
    CalculateExpensesInCart();
    if (CartChanged != null) CartChanged (expenses);
  }


  public bool Has(Block block) {
    int id = block.id;    
    if (!itemsInCart.ContainsKey(id)) {
        return false;
    }

    if (itemsInCart[id]>0) {
        return true;
    }

    return false;
  }

  public void EmptyCart() {
    itemsInCart.Clear();
    isDirty = true;
    CalculateExpensesInCart();
    if (CartChanged != null) CartChanged (expenses);
  }

  public Expenses GetExpenses() {
    if (isDirty) {
      CalculateExpensesInCart();
      isDirty = false;
    }
    return expenses;
  }

  public bool CanPayExpenses() {
    if (isDirty) {
      CalculateExpensesInCart();
      isDirty = false;
    }

    if (MoneyDataManager.Instance.Has (expenses.money) && GemDataManager.Instance.Has (expenses.gem)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Both balances are checked before either is spent, so a shortfall in one currency leaves both
  /// untouched, and a zero total skips its Consume call.
  /// </summary>
  public bool PayExpenses() {
    if (isDirty) {
      CalculateExpensesInCart();
      isDirty = false;
    }

    if (MoneyDataManager.Instance.Has (expenses.money) && GemDataManager.Instance.Has (expenses.gem)) {
      if (expenses.money > 0)
        MoneyDataManager.Instance.Consume(expenses.money);
      if (expenses.gem > 0)
        GemDataManager.Instance.Consume(expenses.gem);
      
      EmptyCart();
      
      return true;
    }
    return false;
  }

  /// <summary>
  /// Checks only the currency the item is priced in, gem first, against the cached cart total plus
  /// this item, and an item with no cost always passes. Example: 30 gems in the cart, an item
  /// costing 5 and 34 gems held gives 35 &gt; 34, so false.
  /// </summary>
  public bool CanAddToCart(Block item) {
    long money = MoneyDataManager.Instance.Amount;
    long gem = GemDataManager.Instance.Amount;
    if (item.costGem > 0) {
      long expensesInGem = item.costGem + expenses.gem;
      if (expensesInGem <= gem) return true; else return false;
    }
    else if (item.costMoney > 0) {
      long expensesInMoney = item.costMoney + expenses.money;
      if (expensesInMoney <= money) return true; else return false;
    }
    return true;
  }

  /// <summary>
  /// Rebuilds both totals from zero, and a block with a gem cost counts only toward gems even if it
  /// also has a money cost. Example: costGem 3 with quantity 4 adds 12 gems.
  /// </summary>
  void CalculateExpensesInCart() {
    expenses.money = 0; //initialize
    expenses.gem = 0; //initialize
    foreach(KeyValuePair<int, int> entry in itemsInCart) {
      int id = entry.Key;
      int qty = entry.Value;

      Block block = BlockSet.Instance.GetOneById(id);
      if (block.costGem > 0) {
        expenses.gem += (block.costGem * qty);
      }
      else if (block.costMoney > 0) {
        expenses.money += (block.costMoney * qty);
      }
    }
  }

    /// <summary>
    /// Adds one unit per direct child of target by the same gem-first rule, without touching the
    /// cart or the cached expenses. Each child is expected to carry a Block component.
    /// </summary>
    public Expenses GetTargetExpenses(Transform target) {
        Expenses targetExpenses = new Expenses();
        foreach (Transform child in target) {
            Block block = child.GetComponent<Block>();
            if (block.costGem > 0) {
              targetExpenses.gem += block.costGem;
            }
            else if (block.costMoney > 0) {
              targetExpenses.money += block.costMoney;
            }
            
        }
        return targetExpenses;
    }
   
}
