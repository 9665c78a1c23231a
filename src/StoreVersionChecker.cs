using System;
using System.Collections;

/// <summary>
/// Asks the app store for its newest version of the game and opens the game's store page.
/// </summary>
public class StoreVersionChecker : MonoSingleton<StoreVersionChecker>
{
    /// <summary>
    /// True unless the store knows a newer version than the one given. The store answers in a
    /// later frame, as a look-up over the network does.
    /// </summary>
    public void IsLatest(string version, Action<bool> callback)
    {
        StartCoroutine(AskStore(version, callback));
    }

    private IEnumerator AskStore(string version, Action<bool> callback)
    {
        yield return null;
        string latest = AppStore.LatestVersion(CurrentBundleVersion.bundleIdentifier);
        Version storeVersion;
        if (string.IsNullOrEmpty(latest) || !Version.TryParse(latest, out storeVersion))
        {
            callback(true);
            yield break;
        }
        callback(new Version(version).CompareTo(storeVersion) >= 0);
    }

    public void OpenStore()
    {
        AppStore.OpenAppPage(CurrentBundleVersion.bundleIdentifier);
    }
}
