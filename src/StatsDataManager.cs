/*
 * Reads and writes the online medal count, total battles and total wins through StatsDao, holding
 * no state of its own. Each rating method adds a scaled rating gap to a share of RATING_K, rounds
 * the sum and clamps it into MIN_VARIATION..MAX_VARIATION, 1 to 60.
 */
using UnityEngine;


public class StatsDataManager : MonoSingleton<StatsDataManager> {

    /// <summary>
    /// These are public static fields rather than constants, so changing one at run time changes
    /// all three rating methods.
    /// </summary>
    public static int RATING_K = 16;
    public static float RATING_Z = 0.04f;
    public static int MAX_VARIATION = 60;
    public static int MIN_VARIATION = 1;
  
    public int GetOnlineMedal() {
        return StatsDao.Instance.GetOnlineMedal();
    }

    /// <summary>
    /// The sign of value is dropped, so IncreaseMedal(-5) still adds 5.
    /// </summary>
    public int IncreaseMedal(int value) {
        if (value < 0) value = Mathf.Abs(value);
        int medal = GetOnlineMedal();
        medal+=value;
        StatsDao.Instance.SetOnlineMedal(medal);
        return medal;
    }

    /// <summary>
    /// Also drops the sign and floors the stored count at 0: 3 medals minus 5 stores 0.
    /// </summary>
    public int DecreaseMedal(int value) {
        if (value < 0) value = Mathf.Abs(value);
        int medal = GetOnlineMedal();
        medal-=value;
        if (medal < 0) medal = 0;
        StatsDao.Instance.SetOnlineMedal(medal);
        return medal;
    }    

    public int IncreaseTotalBattle() {
        int totalBattle = StatsDao.Instance.GetTotalBattle();
        totalBattle++;
        StatsDao.Instance.SetTotalBattle(totalBattle);
        return totalBattle;
    }
    
    public int GetTotalBattle() {
        return StatsDao.Instance.GetTotalBattle();
    }    

    public int IncreaseTotalWins() {
        int totalWins = StatsDao.Instance.GetTotalWins(); 
        totalWins++;
        StatsDao.Instance.SetTotalWins(totalWins);
        return totalWins;
    }

    public int GetTotalWins() {
        return StatsDao.Instance.GetTotalWins();
    }    

    /// <summary>
    /// The result always lies between 1 and 60. An opponent 1500 higher gives 16 + 60 = 76, clamped
    /// to 60.
    /// </summary>
    public int CalculateWinRating(int rating, int opponentRating) {
    
        // Example: rating 1000 against 1200 gives 16 + 200*0.04 = 24.
        return Mathf.Clamp(Mathf.RoundToInt(RATING_K + (opponentRating - rating) * RATING_Z), MIN_VARIATION, MAX_VARIATION);
    }
    
    /// <summary>
    /// A player 500 below the opponent gives 9.6 - 20 = -10.4, which rounds to -10 and clamps up to
    /// 1.
    /// </summary>
    public int CalculateLoseRating(int rating, int opponentRating) {
    
        // Loss uses 60% of K and grows with the rating over the opponent's. Example: 1200
        // against 1000 gives 9.6 + 8, rounded to 18.
        return Mathf.Clamp(Mathf.RoundToInt(RATING_K * 0.6f + (rating - opponentRating) * RATING_Z), MIN_VARIATION, MAX_VARIATION);
    }
    
    public int CalculateDrawRating(int rating, int opponentRating) {
    
        // Draw uses 10% of K; the clamp keeps the result at least 1, even against a much lower
        // rating.
        return Mathf.Clamp(Mathf.RoundToInt(RATING_K * 0.1f + (opponentRating - rating) * RATING_Z), MIN_VARIATION, MAX_VARIATION);
    }
        
}
