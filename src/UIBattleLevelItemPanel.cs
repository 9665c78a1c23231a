using System;
using UnityEngine;

/// <summary>
/// A campaign level's button; a click tells which field, mission, tier and level it is.
/// </summary>
public class UIBattleLevelItemPanel : MonoBehaviour
{
    public static Action<BattleSceneConfig.Field, BattleSceneConfig.Mission, BattleSceneConfig.Tier, int> Clicked = (field, mission, tier, level) => { };

    public BattleSceneConfig.Field field;
    public BattleSceneConfig.Mission mission = BattleSceneConfig.Mission.SingleBattle;
    public BattleSceneConfig.Tier tier = BattleSceneConfig.Tier.Tier1;
    public int level;

    public void HandleClicked()
    {
        AudioManager.Instance.Play("Click");
        Clicked(field, mission, tier, level);
    }
}
