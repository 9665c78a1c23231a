/*
 * Tracks launch state by comparing the app's bundle version, CurrentBundleVersion.version, with
 * versions saved through AppStatusDao. A saved install version decides first launch and update
 * launch. Separate saved review and backup versions record whether those actions already happened
 * for the current build. The checks must run before SetCurrentVersion, because once the current
 * version is saved IsFirstLaunch returns false and IsUpdateUser sees equal versions. It also
 * counts launches and stamps each one with the UTC time.
 */
using UnityEngine;
using System;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

/// <summary>
/// アプリステータス管理
/// </summary>
public class AppStatusDataManager : MonoSingleton<AppStatusDataManager>
{
    public string GetVersion()
    {
        var dao = AppStatusDao.Instance;

        return dao.GetVersion();
    }

    public bool IsMaintenanceVersion()
    {
        return VersionUtil.IsMaintananceVersion(CurrentBundleVersion.version);
    }

	public void SetCurrentVersion()
	{
		string currentVersion = CurrentBundleVersion.version;

		var dao = AppStatusDao.Instance;

		dao.SetVersion(currentVersion);
	}

	/// <summary>
	/// 初回起動かどうかを返す
	/// </summary>
	public bool IsFirstLaunch()
	{
		var dao = AppStatusDao.Instance;
		
		// Any saved version, even an older one, means the app has run before.
		if( dao.HasVersion() )
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// 初回起動時にBuildDataが存在ししている場合はBetaテストユーザと判断する
	/// </summary>
	public bool IsBetaUserFirstLaunch()
	{
		BuildDataDataManager buildDataManager = BuildDataDataManager.Instance;
			
		// Both conditions must hold: no version is saved yet, and at least one car is found in the
		// build slots.
		if( IsFirstLaunch() && buildDataManager.GetAll().Count > 0 )
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// アップデート起動かどうか
	/// </summary>
	public bool IsUpdateUser()
	{
		var dao = AppStatusDao.Instance;
        
        if( !dao.HasVersion() )
        {
            return false;
        }
        
        // System.Version parses dotted numbers, so installed 1.2.0 and bundle 1.3.0 compare as
        // positive and this returns true; an equal or lower bundle version returns false.
        var installedVersion = new Version(GetVersion());
        var currentVersion = new Version(CurrentBundleVersion.version);
		// バンドルバージョンがインストールバージョンより大きい => アップデートユーザ
        if( currentVersion.CompareTo(installedVersion) > 0 )
        {
            return true;
        }
        
        return false;

	}
	
	/// <summary>
	/// Call this before SetCurrentVersion, because afterwards IsBetaUserFirstLaunch is always
	/// false. DeleteAll clears every PreviewLabs PlayerPrefs key, saved cars included.
	/// </summary>
	public void InitializeBetaDeta()
	{
		if(IsBetaUserFirstLaunch())
		{
			// 全てのデータ削除
			PlayerPrefs.DeleteAll();
		}
	}
	
	public bool DidReviewInCurrentVersion()
	{
		var dao = AppStatusDao.Instance;
		
		string reviewVersion = dao.GetReviewVersion();
		string currentVersion = CurrentBundleVersion.version;
		
		// Plain string equality: a review saved under any other version string, or none at all,
		// gives false.
		if(reviewVersion == currentVersion)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public bool DidBackupInCurrentVersion()
	{
		var dao = AppStatusDao.Instance;
		
		string backupVersion = dao.GetBackupVersion();
		string currentVersion = CurrentBundleVersion.version;
		
		if(backupVersion == currentVersion)
		{
			return true;
		}
		else
		{
			return false;
		}	
	}
	
	public void SetCurrentBackupVersion()
	{
		string currentVersion = CurrentBundleVersion.version;
		
		var dao = AppStatusDao.Instance;
		
		dao.SetBackupVersion(currentVersion);
	}
	
	public void SetCurrentReviewVersion()
	{
		string currentVersion = CurrentBundleVersion.version;
		
		var dao = AppStatusDao.Instance;
		
		dao.SetReviewVersion(currentVersion);
	}
	
	public void IncreaseLaunchNumber()
	{
		var dao = AppStatusDao.Instance;
		// The count is read, incremented and written back, and the launch time is saved in UTC
		// alongside it.
		int launchedNumber = dao.GetLaunchNumber();
		DateTime utcNow = DateTime.UtcNow;
		
		launchedNumber ++;
		
		dao.SetLaunchNumber(launchedNumber);
		dao.SetLastLaunchedDate(utcNow);
	}
	
	public int GetLaunchNumber()
	{
		return AppStatusDao.Instance.GetLaunchNumber();
	}
	
	public DateTime GetLastLaunchedDate()
	{
		return AppStatusDao.Instance.GetLastLaunchedDate();
	}
}
