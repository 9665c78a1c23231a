/*
 * Stores three fuel values under "Fuel_" keys: MaxNumTier and LastAmount as ints, and LastDatetime
 * as a timestamp string built by DateTimeFormat. Every setter flushes at once. The getters fall
 * back to 0, or to the formatted start of the epoch, when nothing is stored.
 */
using System;

public class FuelDao : AbstractDao<FuelDao>
{
    /// keys
    private const string KeyPrefix = "Fuel_";

	private const string FIELD_MAX_NUM_TIER = "MaxNumTier";
	private const string FIELD_LAST_DATETIME = "LastDatetime";
	private const string FIELD_LAST_AMOUNT = "LastAmount";

    override protected void Awake()
    {
        base.Awake();
    }

	public void SetMaxNumTier(int value)
	{
	 	string key = GenKey(FIELD_MAX_NUM_TIER);
		PreviewLabs.PlayerPrefs.SetInt(key, value);
        PreviewLabs.PlayerPrefs.Flush();
	}

	public int GetMaxNumTier()
	{
		string key = GenKey(FIELD_MAX_NUM_TIER);
		return PreviewLabs.PlayerPrefs.GetInt(key, 0);
	}

	public void SetLastDatetime(string value)
	{
	 	string key = GenKey(FIELD_LAST_DATETIME);
		PreviewLabs.PlayerPrefs.SetString(key, value);
        PreviewLabs.PlayerPrefs.Flush();
	}

    public void SetLastDatetimeNow(double seconds = 0)
    {
        // The offset is added to the current UTC time before formatting, so 60 stores a time one
        // minute ahead and the default of 0 stores now.
        SetLastDatetime(DateTimeFormatNow(seconds));
    }

	public string GetLastDatetime()
	{
		string key = GenKey(FIELD_LAST_DATETIME);
        // A missing value returns the epoch start in the same format, so the result always has
        // DateTimeFormat's shape.
        return PreviewLabs.PlayerPrefs.GetString(key, DateTimeFormat19700101());
	}

	public void SetLastAmount(int value)
	{
	 	string key = GenKey(FIELD_LAST_AMOUNT);
		PreviewLabs.PlayerPrefs.SetInt(key, value);
        PreviewLabs.PlayerPrefs.Flush();
	}

	public int GetLastAmount()
	{
		string key = GenKey(FIELD_LAST_AMOUNT);
		return PreviewLabs.PlayerPrefs.GetInt(key, 0);
	}

	string GenKey(string field)
	{
		return KeyPrefix + field;
	}

    protected string DateTimeFormat19700101()
    {
        return DateTimeFormat(new DateTime(1970, 1, 1));
    }

	protected string DateTimeFormatNow()
	{
		return DateTimeFormat(DateTime.UtcNow);
	}

	protected string DateTimeFormatNow(double seconds)
	{
        return DateTimeFormat(DateTime.UtcNow.AddSeconds(seconds));
	}

	protected string DateTimeFormat(DateTime datetime)
	{
		datetime.ToUniversalTime();
		// The parts are unpadded: month 3 prints as 3 and millisecond 7 as 7.
		string format = "{0}-{1}-{2} {3}:{4}:{5}.{6}";
		return string.Format(format, datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);
	}
}
