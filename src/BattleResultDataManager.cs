/*
 * Stores star results per battle under a text key built from mission, tier and scene level, passed
 * to BattleResultDao. A battle counts as completed once it has any stars.
 */
using UnityEngine;

public class BattleResultDataManager : MonoSingleton<BattleResultDataManager>
{
    public void SetStar(BattleSceneConfig.Mission mission, BattleSceneConfig.Tier tier, int sceneLevel, int value)
    {
        string battleName = GenBattleName(mission,tier, sceneLevel);
        
        // The value goes to IncreaseStars rather than overwriting the stored count.
        BattleResultDao.Instance.IncreaseStars(battleName, value);
    }
    
    public int GetStar(BattleSceneConfig.Mission mission, BattleSceneConfig.Tier tier, int sceneLevel)
    {
        string battleName = GenBattleName(mission,tier, sceneLevel);
        
        return BattleResultDao.Instance.GetStar(battleName);
    }
    
    public bool IsCompleted(BattleSceneConfig.Mission mission, BattleSceneConfig.Tier tier, int sceneLevel)
    {
        return GetStar(mission, tier,  sceneLevel) > 0;
    }
    
    private string GenBattleName(BattleSceneConfig.Mission mission,BattleSceneConfig.Tier tier, int sceneLevel)
    {
        // Enum values format by their names, so mission M, tier T and level 3 give "M_T_3".
        return mission + "_" + tier + "_" + sceneLevel;
    }
}
