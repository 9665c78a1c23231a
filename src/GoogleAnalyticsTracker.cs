using UnityEngine;

/// <summary>
/// The game's analytics calls, sent through the analytics stand-in.
/// </summary>
public static class GoogleAnalyticsTracker
{
    /// <summary>
    /// An empty name stands for the loaded scene.
    /// </summary>
    public static void TrackAppviewByLevelName(string name)
    {
        GoogleAnalyticsService.Send("appview", string.IsNullOrEmpty(name) ? Application.loadedLevelName : name);
    }

    public static void LogEvent(string category, string action, string label, long value)
    {
        GoogleAnalyticsService.Send("event", category, action, label, value);
    }

    public static void LogItem(string transactionId, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
        GoogleAnalyticsService.Send("item", transactionId, name, sku, category, price, quantity, currencyCode);
    }

    public static void TrackOpenUrl(string url)
    {
        GoogleAnalyticsService.Send("event", "OpenUrl", url);
    }
}
