// Stand-in for the sign-in and leaderboard service (Game Center through the iOS native plug-in):
// the service is not rebuilt. Signing in always succeeds for a local player whose id is kept in
// the data folder; leaderboards are only announced, and the player's score is the one kept in
// the data folder (none is ever reported, so it reads 0).
using System;
using System.IO;
using UnityEngine;

public class GK_Player
{
    public string Id { get; private set; }
    public string Alias { get; private set; }
    public GK_Player(string id, string alias) { Id = id; Alias = alias; }
}

public static class GameCenterManager
{
    public static event Action<ISN_Result> OnAuthFinished = r => { };
    static string signedInFolder;

    /// <summary>Signed in on this device (data folder) since the service started.</summary>
    public static bool IsPlayerAuthenticated { get { return signedInFolder == Application.persistentDataPath; } }
    public static GK_Player Player { get; private set; }

    static string PlayerFile { get { return Path.Combine(Application.persistentDataPath, "gamecenter_player.txt"); } }

    public static void Init()
    {
        if (!File.Exists(PlayerFile)) File.WriteAllText(PlayerFile, "G:" + Guid.NewGuid().ToString("N").Substring(0, 10));
        Player = new GK_Player(File.ReadAllText(PlayerFile).Trim(), "Player");
        signedInFolder = Application.persistentDataPath;
        OnAuthFinished(new ISN_Result(true));
    }

    public static void ShowLeaderboards() { Debug.Log("Game Center: leaderboards shown"); }

    public static void LoadCurrentPlayerScore(string leaderboardId, Action<long> callback)
    {
        var file = Path.Combine(Application.persistentDataPath, "gamecenter_score_" + leaderboardId + ".txt");
        callback(File.Exists(file) ? long.Parse(File.ReadAllText(file).Trim()) : 0L);
    }
}
