/*
 * Shared battle helpers; ConsumeOrRefuel decides whether a battle may start with respect to fuel.
 * It answers through a callback. That callback is called at once when fuel suffices, or later from
 * the alert's confirm or cancel action.
 */
using UnityEngine;

/// <summary>
/// バトルシーンで使用する汎用的なメソッド群
/// </summary>
public class BattleHelper : MonoSingleton<BattleHelper> {

    public const int FUEL_CONSUMPTION = 1;
    public const int REFUEL_COST_GEM  = 1;

    public void ConsumeOrRefuel(System.Action<bool> callback) {
        // 燃料が足りなければ、リチャージ
        if (!FuelDataManager.Instance.Has(FUEL_CONSUMPTION)) {
            AudioManager.Instance.Play("Fail");
            string alert = LocalizationHelper.Format("NO_FUEL_AND_REFUEL", FUEL_CONSUMPTION);
            UIAlertManager.Instance.Create(alert,
                () => {
                    // リチャージ可能か調べる
                    if(GemDataManager.Instance.Consume(REFUEL_COST_GEM)) {
                        FuelDataManager.Instance.Refuel();
                        callback(true); // リチャージ完了
                    }else{
                        UIAlertManager.Instance.__("NO_GOLD");
                        callback(false);
                    }
                },
                () => {
                    // リチャージキャンセル
                    callback(false);
                }
            );
        }else{
           callback(true); // リチャージ不要
        }
    }    
}
