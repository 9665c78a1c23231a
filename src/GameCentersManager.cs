using System;

/// <summary>
/// Signing in to the platform's game service and its leaderboards, over the sign-in stand-in.
/// </summary>
public class GameCentersManager : MonoSingleton<GameCentersManager>
{
    /// <summary>
    /// A player of a match: the local one or a participant.
    /// </summary>
    public class PlayerInfo
    {
        public string PlayerId = string.Empty;
        public bool IsConnected;

        public PlayerInfo()
        {
        }

        public PlayerInfo(PlayerInfo info)
        {
            PlayerId = info.PlayerId;
            IsConnected = info.IsConnected;
        }
    }

    private PlayerInfo localPlayerInfo = new PlayerInfo();

    /// <summary>
    /// The signed-in player, whichever scene signed in.
    /// </summary>
    public PlayerInfo LocalPlayerInfo
    {
        get
        {
            if (IsAuthenticated)
            {
                localPlayerInfo.PlayerId = GameCenterManager.Player.Id;
                localPlayerInfo.IsConnected = true;
            }
            return localPlayerInfo;
        }
    }

    public bool IsAuthenticated
    {
        get { return GameCenterManager.IsPlayerAuthenticated; }
    }

    public void Init()
    {
        GameCenterManager.Init();
    }

    public void ShowLeaderBoards()
    {
        GameCenterManager.ShowLeaderboards();
    }

    public void LoadCurrentPlayerScore(string leaderboardId, Action<long> callback)
    {
        GameCenterManager.LoadCurrentPlayerScore(leaderboardId, callback);
    }
}
