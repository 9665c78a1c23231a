/*
 * Caches stock counts per block, keyed by the block id as a string and read lazily from
 * InventoryItemStockDao on first use. Blocks with neither a money nor a gem cost count as
 * unlimited and never enter the cache. Increase and Consume change only the cache and mark it
 * dirty, while Purchase also writes one unit straight to the DAO. Flush writes all cached counts
 * back with Set.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

public class InventoryItemStockDataManager : MonoSingleton<InventoryItemStockDataManager> {

  Dictionary<string, int> itemStocks = new Dictionary<string, int>();

  public Action<string, int> StockChanged = (arg1, arg2) => {};
  bool isDirty = false;

  void Awake () {
    if (InventoryItemStockDataManager.Instance == this) {
      DontDestroyOnLoad (this);
    }
  }

  void OnDisable() {}

  /// <summary>
  /// Free blocks report a stock of 0 here, although Has treats them as always available.
  /// </summary>
  public int Get(Block block) {
      if (block.costMoney == 0 && block.costGem == 0) return 0;
      string key = block.id.ToString ();
      if (!itemStocks.ContainsKey (key)) {
          itemStocks [key] = InventoryItemStockDao.Instance.Get(block);
      }
      return itemStocks [key];
  }

  public bool Has(Block block) {
    if (block.costMoney == 0 && block.costGem == 0) return true;
    string key = block.id.ToString ();
    if (!itemStocks.ContainsKey (key)) {
              itemStocks [key] = InventoryItemStockDao.Instance.Get(block);
          }
    if (itemStocks [key] >= 1) {
      return true;
    }
    return false;
  }

  public int Increase(Block block) {
    if (block.costMoney == 0 && block.costGem == 0) return 1;
    string key = block.id.ToString ();
    if (!itemStocks.ContainsKey (key)) {
      itemStocks [key] = InventoryItemStockDao.Instance.Get (block);
    }

    itemStocks [key]++;

    StockChanged(key, itemStocks[key]);
    isDirty = true;
    return itemStocks [key];
  }

  /// <summary>
  /// Unlike Increase, this also adds one unit in the DAO at once, so the stored count rises before
  /// any Flush.
  /// </summary>
  public int Purchase(Block block) {
    if (block.costMoney == 0 && block.costGem == 0) return 1;
    string key = block.id.ToString ();
    if (!itemStocks.ContainsKey (key)) {
      itemStocks [key] = InventoryItemStockDao.Instance.Get (block);
    }
    
    itemStocks [key]++;
    InventoryItemStockDao.Instance.Increase(block, 1);

    StockChanged(key, itemStocks[key]);
    isDirty = true;
    return itemStocks [key];
  }

  /// <summary>
  /// Fails without change when the stock is below 1, so this path never makes a count negative.
  /// </summary>
  public bool Consume(Block block) {
    if (block.costMoney == 0 && block.costGem == 0) return true;
    string key = block.id.ToString ();
    if (!itemStocks.ContainsKey (key)) {
            itemStocks [key] = InventoryItemStockDao.Instance.Get(block);
        }
    if (itemStocks [key] >= 1) {
        itemStocks [key]--;
        StockChanged(key, itemStocks[key]);
        isDirty = true;
        return true;
    }
    return false;
  }

  /// <summary>
  /// Writes every cached entry, not only changed ones, and only when something changed since the
  /// last Flush. Untouched entries write back the value first read from the DAO.
  /// </summary>
  public void Flush() {
    if (!isDirty) return;
    foreach(KeyValuePair<string, int> entry in itemStocks) {
      string id = entry.Key;
      int qty = entry.Value;
      InventoryItemStockDao.Instance.Set(id, qty);
    }
    isDirty = false;
  }
}
