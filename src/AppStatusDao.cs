using System;

/// <summary>
/// App status values stored under keys like "AppStatus_Version"; each setter flushes at once.
/// </summary>
public class AppStatusDao : AbstractDao<AppStatusDao>
{
    /// keys
    public const string KeyPrefix = "AppStatus_";

    /// fields
    private const string FIELD_VERSION = "Version";
    private const string FIELD_REVIEW_VERSION = "ReviewVersion";
    private const string FIELD_BACKUP_VERSION = "BackupVersion";
    private const string FIELD_LAUNCH_NUMBER = "LaunchNumber";
    private const string FIELD_LAST_LAUNCHED_DATE = "LastLaunchedDate";

    override protected void Awake()
    {
        base.Awake();

    }
    /// <summary>
    /// Sets the version.
    /// </summary>
    /// <param name="value">Value.</param>
    public void SetVersion(string value)
    {
        string key = GenKey(FIELD_VERSION);
        PreviewLabs.PlayerPrefs.SetString(key, value);
        PreviewLabs.PlayerPrefs.Flush();
    }
    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <returns>The version.</returns>
    public string GetVersion()
    {
        string key = GenKey(FIELD_VERSION);
        // Defaults to "1.0" when no version has ever been stored, so callers cannot tell a missing
        // key from a real "1.0" without HasVersion.
        return PreviewLabs.PlayerPrefs.GetString(key, "1.0");
    }
    /// <summary>
    /// Determines if has the version.
    /// </summary>
    /// <returns><c>true</c> if has version; otherwise, <c>false</c>.</returns>
    public bool HasVersion()
    {
        string key = GenKey(FIELD_VERSION);
        return PreviewLabs.PlayerPrefs.HasKey(key);
    }
    /// <summary>
    /// Determines if has the review version.
    /// </summary>
    /// <returns><c>true</c> if has review version; otherwise, <c>false</c>.</returns>
    public bool HasReviewVersion()
    {
        string key = GenKey(FIELD_REVIEW_VERSION);
        return PreviewLabs.PlayerPrefs.HasKey(key);
    }
    /// <summary>
    /// Sets the review version.
    /// </summary>
    /// <param name="value">Value.</param>
    public void SetReviewVersion(string value)
    {
        string key = GenKey(FIELD_REVIEW_VERSION);
        PreviewLabs.PlayerPrefs.SetString(key, value);
        PreviewLabs.PlayerPrefs.Flush();
    }
    /// <summary>
    /// Gets the review version.
    /// </summary>
    /// <returns>The review version.</returns>
    public string GetReviewVersion()
    {
        string key = GenKey(FIELD_REVIEW_VERSION);
        // Empty string means no review version stored.
        return PreviewLabs.PlayerPrefs.GetString(key, string.Empty);
    }
    /// <summary>
    /// Determines if has backup version.
    /// </summary>
    /// <returns><c>true</c> if has BACKUP version; otherwise, <c>false</c>.</returns>
    public bool HasBackupVersion()
    {
        //キーの有無でデータを取得できるようにする
        string key = GenKey(FIELD_BACKUP_VERSION);
        return PreviewLabs.PlayerPrefs.HasKey(key);
    }

    public void SetBackupVersion(string value)
    {
        string key = GenKey(FIELD_BACKUP_VERSION);
        PreviewLabs.PlayerPrefs.SetString(key, value);
        PreviewLabs.PlayerPrefs.Flush();
    }

    public string GetBackupVersion()
    {
        string key = GenKey(FIELD_BACKUP_VERSION);
        // Empty string when unset; use HasBackupVersion to tell missing from empty.
        return PreviewLabs.PlayerPrefs.GetString(key, string.Empty);
    }

	public void SetLaunchNumber(int value)
	{
	 	string key = GenKey(FIELD_LAUNCH_NUMBER);
		PreviewLabs.PlayerPrefs.SetInt(key, value);
        PreviewLabs.PlayerPrefs.Flush();
	}

	public int GetLaunchNumber()
	{
		string key = GenKey(FIELD_LAUNCH_NUMBER);
		// Zero before the first launch has been recorded.
		return PreviewLabs.PlayerPrefs.GetInt(key, 0);
	}

	public void SetLastLaunchedDate(DateTime value)
	{
	 	string key = GenKey(FIELD_LAST_LAUNCHED_DATE);
		// Stored as ticks, so the DateTimeKind is lost on reload.
		long ticks = value.Ticks;
		PreviewLabs.PlayerPrefs.SetLong(key, ticks);
        PreviewLabs.PlayerPrefs.Flush();
	}

	public DateTime GetLastLaunchedDate()
	{
		string key = GenKey(FIELD_LAST_LAUNCHED_DATE);
		// A missing key gives 0 ticks, which is DateTime.MinValue.
		long ticks = PreviewLabs.PlayerPrefs.GetLong(key, 0);
		DateTime date = new DateTime(ticks);
		return date;
	}

	string GenKey(string field)
	{
		return KeyPrefix + field;
	}
}
