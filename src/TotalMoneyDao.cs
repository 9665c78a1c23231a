/*
 * Keeps a running money total as a long under "TotalMoney" in PreviewLabs PlayerPrefs. Increase
 * adds and flushes, and Remove writes 0 instead of deleting the key.
 */
using UnityEngine;

using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class TotalMoneyDao : AbstractDao<TotalMoneyDao>
{
    public const string Key = "TotalMoney";

	public TotalMoneyDao ()
	{
	}

    protected override void Awake()
    {
        base.Awake();
    }

    public long Get()
    {
        long retVal = PlayerPrefs.GetLong(Key, 0);
        return retVal;
    }

    public long Increase(long value)
    {
        long retVal = PlayerPrefs.GetLong(Key, 0);

        // The value is added as given and the updated total is returned.
        retVal += value;

        PlayerPrefs.SetLong(Key, retVal);
        PlayerPrefs.Flush();

        return retVal;
    }

    public void Remove()
    {
        PlayerPrefs.SetLong(Key, 0);
        PlayerPrefs.Flush();
    }
}
