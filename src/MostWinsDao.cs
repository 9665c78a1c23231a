/*
 * Keeps a single int counter under "MostWins" in PreviewLabs PlayerPrefs. Increase adds to it and
 * Remove resets it to 0, and both flush immediately.
 */
using UnityEngine;

using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class MostWinsDao : AbstractDao<MostWinsDao>
{
    public const string Key = "MostWins";

	public MostWinsDao ()
	{
	}

    protected override void Awake()
    {
        base.Awake();
    }

    public int Get()
    {
        int retVal = PlayerPrefs.GetInt(Key, 0);
        return retVal;
    }

    public int Increase(int value)
    {
        int retVal = PlayerPrefs.GetInt(Key, 0);

        // Reads, adds and writes back, then returns the new count.
        retVal += value;

        PlayerPrefs.SetInt(Key, retVal);
        PlayerPrefs.Flush();

        return retVal;
    }

    public void Remove()
    {
        PlayerPrefs.SetInt(Key, 0);
        PlayerPrefs.Flush();
    }
}
