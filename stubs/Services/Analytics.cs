// Stand-in for the analytics service (Google Analytics): hits are not sent anywhere; each one is
// printed.
using UnityEngine;

public static class GoogleAnalyticsService
{
    public static void Send(string hitType, params object[] values)
    {
        Debug.Log("Analytics " + hitType + ": " + string.Join(" | ", values));
    }
}
