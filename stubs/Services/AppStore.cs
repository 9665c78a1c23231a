// Stand-in for the app store: its version look-up answers the version set in STORE_VERSION (none
// known when unset), its pages are opened with Application.OpenURL, and its rating dialog is
// printed.
using System;
using UnityEngine;

public static class AppStore
{
    public static string LatestVersion(string bundleIdentifier)
    {
        return Environment.GetEnvironmentVariable("STORE_VERSION");
    }

    public static void OpenAppPage(string bundleIdentifier)
    {
        Application.OpenURL("https://apps.store.example/app/" + bundleIdentifier);
    }

    public static void OpenReviewPage(string bundleIdentifier)
    {
        Application.OpenURL("https://apps.store.example/app/" + bundleIdentifier + "/review");
    }

    public static void ShowRatingDialog(string bundleIdentifier)
    {
        Debug.Log("App store: rating dialog for " + bundleIdentifier);
    }
}
