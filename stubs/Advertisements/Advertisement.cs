// Stand-in for Unity Ads: the ad service is not rebuilt. It is supported but never ready, so no
// ad is shown and no result is reported.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }
        public static bool IsReady(string zoneId) { return false; }
        public static void Show(string zoneId, ShowOptions options) { Debug.Log("Ads: no ad is ready for " + zoneId); }
    }
}
