using UnityEngine;
using UnityEngine.Events;
using System;


/// <summary>
/// Storage slots are bought in tiers; each tier adds SLOT_TIER_UNIT slots above minSlotNum.
/// </summary>
public class SlotSettingsDataManager : MonoSingleton<SlotSettingsDataManager> {

    public const int SLOT_PURCHASE_COST_GEM = 5;
    public Action<int> MaxNumChanged = maxSlot => {};

    public const int SLOT_TIER_UNIT = 5;

    int minSlotNum = 20;
    int maxSlotNum = 100;
    int maxTier = 18;

    // Use this for initialization
    void Start() {
      
    }

    // Update is called once per frame
    void Update() {

    }

    public bool RaiseTier() {
      int tier = SlotSettingsDao.Instance.GetNumTier();
      // Tier stops at maxTier or once the slots reach maxSlotNum; raising past it returns false and
      // fires no event.
      if (tier < maxTier && GetSlotNum() < maxSlotNum) {
        int newTier = tier+1;
        SlotSettingsDao.Instance.SetNumTier(newTier);
        MaxNumChanged(GetSlotNum ());
        return true;
      }
      return false;
    }

    public int GetTier() {
      return SlotSettingsDao.Instance.GetNumTier();
    }


    public int GetSlotNum() {
      int tier = GetTier();
      // Example: tier 3 gives 20 + 3*5 = 35; tier 16 gives the 100 slots of maxSlotNum.
      int num = minSlotNum + (tier * SLOT_TIER_UNIT);
      return num;
    }
}
