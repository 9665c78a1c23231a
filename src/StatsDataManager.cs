using UnityEngine;


public class StatsDataManager : MonoSingleton<StatsDataManager> {

    /// <summary>
    /// Rating change is K plus a scaled rating gap, rounded and clamped to 1..60.
    /// </summary>
    public static int RATING_K = 16;
    public static float RATING_Z = 0.04f;
    public static int MAX_VARIATION = 60;
    public static int MIN_VARIATION = 1;
  
    public int GetOnlineMedal() {
        return StatsDao.Instance.GetOnlineMedal();
    }

    public int IncreaseMedal(int value) {
        // Sign of the argument is ignored, so IncreaseMedal(-5) still adds 5.
        if (value < 0) value = Mathf.Abs(value);
        int medalMoney = GetOnlineMedal();
        medalMoney+=value;
        StatsDao.Instance.SetOnlineMedal(medalMoney);
        return medalMoney;
    }

    public int DecreaseMedal(int value) {
        if (value < 0) value = Mathf.Abs(value);
        int medalMoney = GetOnlineMedal();
        medalMoney-=value;
        // Medal count never drops below zero.
        if (medalMoney < 0) medalMoney = 0;
        StatsDao.Instance.SetOnlineMedal(medalMoney);
        return medalMoney;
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

    public int CalculateWinRating(int a, int b) {
    
        // Example: a 1000, b 1200 gives 16 + 200*0.04 = 24.
        return Mathf.Clamp(Mathf.RoundToInt(RATING_K + (b - a) * RATING_Z), MIN_VARIATION, MAX_VARIATION);
    }
    
    public int CalculateLoseRating(int a, int b) {
    
        // Loss uses 60% of K and grows with a over b. Example: a 1200, b 1000 gives 9.6 + 8,
        // rounded to 18.
        return Mathf.Clamp(Mathf.RoundToInt(RATING_K * 0.6f + (a - b) * RATING_Z), MIN_VARIATION, MAX_VARIATION);
    }
    
    public int CalculateDrawRating(int a, int b) {
    
        // Draw uses 10% of K; the clamp keeps the result at least 1, even when b is well below a.
        return Mathf.Clamp(Mathf.RoundToInt(RATING_K * 0.1f + (b - a) * RATING_Z), MIN_VARIATION, MAX_VARIATION);
    }
        
}
