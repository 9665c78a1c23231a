/*
 * Holds one star total as an int under "Star" in PreviewLabs PlayerPrefs. Increase adds to it, Set
 * overwrites it and Remove resets it to 0, each flushed at once.
 */
using UnityEngine;

using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class StarDao : AbstractDao<StarDao>
{
    public const string StarKey = "Star";

	public StarDao ()
	{
		
	}

    protected override void Awake()
    {
        base.Awake();
    }

    public int Get()
    {
        int retVal = PlayerPrefs.GetInt(StarKey, 0);
        return retVal;
    }

    public int Increase(int value)
    {
        int retVal = PlayerPrefs.GetInt(StarKey, 0);

        // The value is added as given and the new total is returned.
        retVal += value;

        PlayerPrefs.SetInt(StarKey, retVal);
        PlayerPrefs.Flush();

        return retVal;
    }

	public void Set(int value)
	{
		PlayerPrefs.SetInt(StarKey, value);
		PlayerPrefs.Flush();
	
	}

    public void Remove()
    {
        PlayerPrefs.SetInt(StarKey, 0);
        PlayerPrefs.Flush();
    }


}
