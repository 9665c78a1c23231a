/*
 * Stores the player's money as a long under the "Money" key in PreviewLabs PlayerPrefs, reading 0
 * when nothing is stored and flushing after every change.
 */
using UnityEngine;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class MoneyDao : AbstractDao<MoneyDao>
{
    public const string MoneyKey = "Money";
    
	public MoneyDao ()
	{
	}
    
    protected override void Awake()
    {
        base.Awake();
    }
    
    private void Start()
    {
    }
    
    private void Update()
    {
    }

    public long Get()
    {
        long retVal = PlayerPrefs.GetLong(MoneyKey, 0);
        return retVal;
    }
    
    public long Increase(long value)
    {
        long retVal = PlayerPrefs.GetLong(MoneyKey, 0);
        
        // Adds the value as given, negative values included, and returns the new total.
        retVal += value;

        PlayerPrefs.SetLong(MoneyKey, retVal);
        PlayerPrefs.Flush();
        
        return retVal;
    }
    
    public long Consume(long value)
    {
        long retVal = PlayerPrefs.GetLong(MoneyKey, 0);
        
        // A balance lower than the value throws UnityException without writing; otherwise the
        // reduced balance is saved and returned.
        if(retVal >= value)
        {
            retVal -= value;
            
            PlayerPrefs.SetLong(MoneyKey, retVal);
            PlayerPrefs.Flush();
            
        }
        else
        {
            throw new UnityException("Can't consume because of lacking of money");
        }
        
        return retVal;
    }

}
