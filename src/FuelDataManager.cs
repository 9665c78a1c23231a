/*
 * Derives the current fuel amount from a saved base amount and a saved UTC timestamp in FuelDao.
 * One unit is added for every 1200 seconds elapsed, up to a maximum set by a tier. Nothing ticks
 * in the background: every query recomputes the amount from those two values and the clock.
 * Consume and Refuel rewrite the base amount and timestamp and then notify AmountChanged, while
 * Awake keeps one instance across scenes and destroys duplicates.
 */
using UnityEngine;
using System;
using Dordevo;

/// <summary>
/// Fuelの管理クラス。自動的に回復はしない
/// </summary>
public class FuelDataManager : MonoSingleton<FuelDataManager>
{
    private const int REFUEL_UNIT_TIME = 1200; // [sec]
    
    /// <summary>
    /// Capacity at tier 0.
    /// </summary>
    private int minFuelNum = 15;

    public Action<int> AmountChanged = delegate {};

    private int amount;
    private int lastAmount;

    public int RefuelUnitTime
    {
        get
        {
            return REFUEL_UNIT_TIME;
        }
    }

    // Use this for initialization
    void Start () 
    {
        // Cached once at start; the methods below recompute from storage and do not read these
        // fields.
        amount = GetFuelAmount();
        lastAmount = amount;
    }
    
    void Awake()
    {
        if(FuelDataManager.Instance == this)
        {
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this.gameObject);
        }        
    }    
    
    /// <summary>
    /// 次の燃料が回復するまでの時間
    /// </summary>
    public float GetNextRefuelTime()
    {
        if( GetMaxNum() > GetFuelAmount())
        {
            // With 3000 seconds counted, 3000 % 1200 = 600, so the next unit arrives in 600
            // seconds; at full capacity this returns 0.
            float retVal = REFUEL_UNIT_TIME - ( GetElapsedSeconds() % REFUEL_UNIT_TIME);
            
            return retVal;
        }
        else
        {
            return 0;
        }
    }

    
    public float GetMaxRefuelTime()
    {
        int maxNum = GetMaxNum();
        int fuelNum = GetFuelAmount();
        // Units still missing: for max 15 and current 12, with 600 seconds into the next unit, 3 *
        // 1200 - 600 = 3000 seconds remain until full.
        int num = maxNum - fuelNum;
        
        float retVal = REFUEL_UNIT_TIME * num - ( GetElapsedSeconds() % REFUEL_UNIT_TIME);
        
        return retVal;
    }

    /// <summary>
    /// 現在の燃料残量を返す
    /// </summary>
    /// <returns></returns>
    public int GetFuelAmount()
    {
        int lastAmount = FuelDao.Instance.GetLastAmount();
        // Whole units only: lastAmount 10 and 3000 seconds give 10 + 2 = 12, which is then clamped
        // to the range 0 to max.
        int amount = lastAmount + Mathf.FloorToInt( GetElapsedSeconds() / REFUEL_UNIT_TIME);
        
        return Mathf.Clamp(amount, 0, GetMaxNum());
    }
    
    public float GetElapsedSeconds()
    {
        string lastDatetimeString = FuelDao.Instance.GetLastDatetime();

        // The saved date string must parse with DateTime.Parse, which throws otherwise.
        TimeSpan elapsed = DateTime.UtcNow - DateTime.Parse(lastDatetimeString);
        int lastAmount = FuelDao.Instance.GetLastAmount();
        float totalSeconds = (float)elapsed.TotalSeconds;
        // Time is capped at what refilling to max takes, so a saved amount equal to max gives 0
        // elapsed, and a clock set earlier than the timestamp also gives 0 rather than a negative
        // span.
        float maxSeconds = (GetMaxNum() - lastAmount) * REFUEL_UNIT_TIME;
        
        totalSeconds = Mathf.Clamp(totalSeconds, 0f, maxSeconds);
        
        
        return totalSeconds;
    }

    /// <summary>
    /// 燃料最大サイズを返す
    /// </summary>
    /// <returns></returns>
    public int GetMaxNum()
    {
        int maxFuelNumTier = FuelDao.Instance.GetMaxNumTier();
        
        // Tier 2 gives 15 + 20 = 35.
        int retVal = minFuelNum + (maxFuelNumTier * 10);
        
        return retVal;
    }
    
    /// <summary>
    /// 燃料を消費する
    /// </summary>
    /// <returns>成功したかどうか</returns>
    public bool Consume(int value)
    {
        int amount = GetFuelAmount();
        
        // When there is not enough fuel, storage is left untouched and the method returns false.
        if(amount >= value)
        {
            amount -= value;
            
            //  最後にOffにしたときに、UTCとOffにしたタイミングのズレを秒で計算
            double t = GetElapsedSeconds();
            
            // Partial progress toward the next unit, such as 600 seconds out of 3000, is carried
            // into the new timestamp so consuming does not reset it.
            var modulo = t % REFUEL_UNIT_TIME;

            modulo = Mathf.Clamp((float)modulo, 0f, REFUEL_UNIT_TIME);

            // ゼロ秒だと日付と最終消費燃料までの秒数が合わなくなるため、-modulo秒({現在時間-Offにしたタイミング}秒間)前の時間で現在のDateTimeを置き換える
            FuelDao.Instance.SetLastAmount(amount);
            FuelDao.Instance.SetLastDatetimeNow(-modulo);
            
            AmountChanged(amount);
            
            return true;
            
        }
        
        return false;
            
    }
    
    /// <summary>
    /// 燃料がvalue分あるかどうか
    /// </summary>
    /// <returns>あればture, なければfalse</returns>
    public bool Has(int value)
    {
        int amount = GetFuelAmount();
        
        if ( amount >= value)
        {
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// 燃料を満タンにする
    /// </summary>
    public void Refuel()
    {
        // テーブルを満タンに設定して、基準UTC日付を更新
        int maxNum = GetMaxNum();
        
        FuelDao.Instance.SetLastAmount(maxNum);
        // Offset 0 starts the refill clock now; at the max amount no time accrues anyway.
        FuelDao.Instance.SetLastDatetimeNow(0);
        
        AmountChanged(maxNum);
    }

}
