// Stand-in for the Android native plug-in's share and mail intents: nothing is sent; what would
// be sent is printed.
using UnityEngine;

public static class AndroidSocialGate
{
    public static void SendMail(string caption, string message, string subject, string recipients, Texture2D texture = null)
    {
        Debug.Log("Mail to " + recipients + ": " + subject + "\n" + message);
    }

    public static void StartShareIntent(string caption, string message, Texture2D texture, string facebookId = "")
    {
        Debug.Log("Share (" + caption + "): " + message + (texture == null ? "" : " [picture]"));
    }

    public static void StartShareIntent(string caption, string message, string facebookId = "")
    {
        Debug.Log("Share (" + caption + "): " + message);
    }
}
