/*
 * Runs the online multiplayer lobby scene: on start it connects to the multiplayer service, then
 * starts matchmaking from one of four buttons, and it loads the battle terrain once the match has
 * reported both a stage and local readiness. Each button handler runs the same sequence: a
 * reachability check, building a room group value, a sign-in check, an optional fuel check,
 * storing the group in BattleSettings, a store version check, and only then joining the lobby.
 * Static events from MultiplayManager and MultiplayBattleManager set the private flags, and Update
 * polls those flags each frame so the scene switch happens on the main loop. The back button
 * destroys the battle manager before returning to the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MultiplayLobbyController : MonoBehaviour 
{
    public UnityEngine.UI.Text carNameText;
    public UnityEngine.UI.Button multiplayButton;

    /// <summary>
    /// Set to true only when BattleSettings exists and has a player car; Start resets it to false
    /// before checking.
    /// </summary>
    private bool isReady;
    private bool inProcess;
    /// <summary>
    /// Set by HandleLocalPlayerReady; together with a chosen field it lets Update start the scene
    /// load.
    /// </summary>
    private bool isQuiting;
    /// <summary>
    /// Guards Update so GoToBattleScene runs once, even though the trigger condition stays true on
    /// later frames.
    /// </summary>
    private bool isLoadingScene;

    /// <summary>
    /// Stays None until MultiplayBattleManager reports a stage; Update waits while it is None.
    /// </summary>
    private BattleSceneConfig.Field selectedBattleField = BattleSceneConfig.Field.None;
    /// <summary>
    /// Filled by Log, which appends one entry per call in arrival order.
    /// </summary>
    private Queue<string> logQueue = new Queue<string>();

    void Start()
    {
        
        // Releases assets left unreferenced by the previous scene before the lobby sets up.
        Resources.UnloadUnusedAssets();
        isReady = false;

        // The car name label is filled only when settings and a player car both exist; otherwise
        // the label keeps its scene value and isReady stays false.
        if (BattleSettings.HasInstance)
        {
            var playerCar = BattleSettings.Instance.playerCarEntity;
            if (playerCar != null)
            {
                carNameText.text = playerCar.name;
                isReady = true;
            }    
        }

        // The flag is set before Connect, so multiplayer mode is already in place if connection
        // events arrive.
        BattleSettings.Instance.isMultiplay = true;
        MultiplayManager.Instance.Connect();

        MultiplayBattleManager.Instance.Init();
        // DontDestroyOnLoad keeps the initialised battle manager alive when GoToBattleScene loads
        // the terrain scene; HandleBackButtonClicked destroys it instead when leaving for the
        // menu.
        DontDestroyOnLoad(MultiplayBattleManager.Instance);

        GoogleAnalyticsTracker.TrackAppviewByLevelName(string.Empty);
    }

    void Update()
    {
        // Loading needs both events, which can arrive in either order: HandleLocalPlayerReady sets
        // isQuiting and HandleStageSelected sets the field. Example: if the stage arrives first,
        // Update keeps waiting, and on the first frame after ready arrives it loads the terrain.
        // Escape is checked only on frames where this branch is not taken.
        if (isQuiting
            && selectedBattleField != BattleSceneConfig.Field.None
            && isLoadingScene == false)
        {
            isLoadingScene = true;
            GoToBattleScene(selectedBattleField);
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            HandleBackButtonClicked();
        }
    }

    void OnEnable()
    {
        // These are static events, so every subscription here must be removed in OnDisable, or the
        // handlers keep running on a disabled or destroyed lobby.
        MultiplayManager.OnConnectionSuccess += HandlePlayerConnectionSuccess;
        MultiplayManager.OnMatchFailed += HandleMatchFailed;
        MultiplayManager.OnMatchStarted += HandleMatchStarted;
        MultiplayManager.OnParticipantStateChanged += HandleParticipantStateChanged;
        MultiplayManager.OnLocalPlayerLeftRoom += HandleLocalPlayerLeftRoom;

        MultiplayBattleManager.OnStageSelected += HandleStageSelected;
        MultiplayBattleManager.OnLocalPlayerReady += HandleLocalPlayerReady;
    }

    void OnDisable()
    {
        MultiplayManager.OnConnectionSuccess -= HandlePlayerConnectionSuccess;
        MultiplayManager.OnMatchFailed -= HandleMatchFailed;
        MultiplayManager.OnMatchStarted -= HandleMatchStarted;
        MultiplayManager.OnParticipantStateChanged -= HandleParticipantStateChanged;
        MultiplayManager.OnLocalPlayerLeftRoom -= HandleLocalPlayerLeftRoom;

        MultiplayBattleManager.OnStageSelected -= HandleStageSelected;
        MultiplayBattleManager.OnLocalPlayerReady -= HandleLocalPlayerReady;
    }

    void Log(string str)
    {
        logQueue.Enqueue(str);
    }

    void HandlePlayerConnectionSuccess(bool success)
    {
        
    }

    void HandleMatchFailed()
    {
        // Alert Message
        Log("Match Failed");
        // Passes the localisation key to UIAlertManager.Instance.__; the other handlers pass their
        // own keys the same way.
        UIAlertManager.Instance.__("MULTIPLAY_MATCH_FAILED");
    }

    void HandleMatchStarted(List<GameCentersManager.PlayerInfo> participants)
    {
        inProcess = true;
        Debug.Log("LobbyMatchStarted");

        // Fuel is taken here at match start, unless BattleSettings reports a free room.
        if (BattleSettings.Instance.IsFreeRoom == false)
        {
            FuelDataManager.Instance.Consume(BattleHelper.FUEL_CONSUMPTION);
        }
    }

    void HandleDataReceived(GameCentersManager.PlayerInfo participant, byte[] bytes)
    {
        // BinarySerializer.Deserialize returns null when reading throws, and the check below turns
        // that into a logged early return.
        MultiplayMessageProtocol.DataFormat data = (MultiplayMessageProtocol.DataFormat)BinarySerializer.Deserialize(bytes);
        if (data == null)
        {
            Debug.Log("Invalid data");
            return;
        }

        var log = "Lobby:" + participant.PlayerId + " data:" + bytes.Length + " bytes " +  data.EventId;
        Log(log);
    }

    void HandleParticipantStateChanged(GameCentersManager.PlayerInfo participant, bool isConnected)
    {
        var log = participant.PlayerId + " connect:" + isConnected;
        Log(log);
    }

    void HandleLocalPlayerLeftRoom()
    {

    }

    void HandleStageSelected(BattleSceneConfig.Field field)
    {
        selectedBattleField = field;
    }

    void HandleLocalPlayerReady()
    {
        isQuiting = true;
    }

    /// <summary>
    /// Rated matchmaking: the room group combines normal mode with a rating group set from the
    /// online medal count. Steps run in this order: offline check, group build, click sound,
    /// sign-in check, fuel check, saving the group to BattleSettings, store version check, then
    /// JoinRTMLobby with a minimum and maximum of two players.
    /// </summary>
    public void HandleConnectButtonClicked()
    {
        // An offline tap returns before the click sound plays.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        int onlineMedalCount = StatsDataManager.Instance.GetOnlineMedal();
        int minPlayerNum = 2;
        int maxPlayerNum = 2;

        int playerGroup = 0;
        int playerAttributes = 0;
        MultiplayRoomHelper.SetNormalModeGroup(ref playerGroup);
        MultiplayRoomHelper.SetRatingGroupByRating(ref playerGroup, onlineMedalCount);

        AudioManager.Instance.Play("Click");

        if (!GameCentersManager.Instance.IsAuthenticated)
        {
            UIAlertManager.Instance.__("NEED_TO_LOGIN_PLAYGAMESERVICE");
            return;
        }

        // Nothing further happens when isFueled is false; the group is saved to BattleSettings
        // only after fuel is confirmed.
        BattleHelper.Instance.ConsumeOrRefuel(isFueled =>
        {
            if (isFueled)
            {
                BattleSettings.Instance.SetMultiplayRoomGroup(playerGroup);
                StoreVersionChecker.Instance.IsLatest(CurrentBundleVersion.version, isLatest =>
                {
                    if (isLatest)
                    {
                        MultiplayManager.Instance.JoinRTMLobby(minPlayerNum, maxPlayerNum, playerGroup, playerAttributes);
                    }
                    else
                    {
                        // An outdated build never joins the lobby; the alert's callback opens the
                        // store.
                        UIAlertManager.Instance.__("NEWVERSION_AVAILABLE", () => {
                            StoreVersionChecker.Instance.OpenStore();
                        });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Same sequence as HandleConnectButtonClicked, but with the open rating group, so the medal
    /// count is not read.
    /// </summary>
    public void HandleMultiplayOpenButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        int minPlayerNum = 2;
        int maxPlayerNum = 2;

        int playerGroup = 0;
        int playerAttributes = 0;

        MultiplayRoomHelper.SetNormalModeGroup(ref playerGroup);
        MultiplayRoomHelper.SetOpenRatingGroup(ref playerGroup);

        AudioManager.Instance.Play("Click");

        if (!GameCentersManager.Instance.IsAuthenticated)
        {
            UIAlertManager.Instance.__("NEED_TO_LOGIN_PLAYGAMESERVICE");
            return;
        }

        BattleHelper.Instance.ConsumeOrRefuel(isFueled =>
        {
            if (isFueled)
            {
                BattleSettings.Instance.SetMultiplayRoomGroup(playerGroup);
                StoreVersionChecker.Instance.IsLatest(CurrentBundleVersion.version, isLatest =>
                {
                    if (isLatest)
                    {
                        MultiplayManager.Instance.JoinRTMLobby(minPlayerNum, maxPlayerNum, playerGroup, playerAttributes);
                    }
                    else
                    {
                        UIAlertManager.Instance.__("NEWVERSION_AVAILABLE", () => {
                            StoreVersionChecker.Instance.OpenStore();
                        });
                    }
                });
            }
        });

    }

    /// <summary>
    /// No-reward variant: it uses the no-reward mode group and skips ConsumeOrRefuel, going
    /// straight from the sign-in check to saving the group and the version check.
    /// </summary>
    public void HandleMultiplayNoRewardButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        int minPlayerNum = 2;
        int maxPlayerNum = 2;

        int playerGroup = 0;
        int playerAttributes = 0;

        MultiplayRoomHelper.SetNoRewardModeGroup(ref playerGroup);
        MultiplayRoomHelper.SetOpenRatingGroup(ref playerGroup);

        AudioManager.Instance.Play("Click");

        if (!GameCentersManager.Instance.IsAuthenticated)
        {
            UIAlertManager.Instance.__("NEED_TO_LOGIN_PLAYGAMESERVICE");
            return;
        }

        BattleSettings.Instance.SetMultiplayRoomGroup(playerGroup);
        StoreVersionChecker.Instance.IsLatest(CurrentBundleVersion.version, isLatest =>
        {
            if (isLatest)
            {
                MultiplayManager.Instance.JoinRTMLobby(minPlayerNum, maxPlayerNum, playerGroup, playerAttributes);
            }
            else
            {
                UIAlertManager.Instance.__("NEWVERSION_AVAILABLE", () => {
                    StoreVersionChecker.Instance.OpenStore();
                });
            }
        });

    }

    /// <summary>
    /// Same as the open button, except that the room group starts from the normal test mode group.
    /// </summary>
    public void HandleMultiplayTestButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIAlertManager.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        int minPlayerNum = 2;
        int maxPlayerNum = 2;

        int playerGroup = 0;
        int playerAttributes = 0;

        MultiplayRoomHelper.SetNormalTestModeGroup(ref playerGroup);
        MultiplayRoomHelper.SetOpenRatingGroup(ref playerGroup);

        AudioManager.Instance.Play("Click");

        if (!GameCentersManager.Instance.IsAuthenticated)
        {
            UIAlertManager.Instance.__("NEED_TO_LOGIN_PLAYGAMESERVICE");
            return;
        }

        BattleHelper.Instance.ConsumeOrRefuel(isFueled =>
        {
            if (isFueled)
            {
                BattleSettings.Instance.SetMultiplayRoomGroup(playerGroup);
                StoreVersionChecker.Instance.IsLatest(CurrentBundleVersion.version, isLatest =>
                {
                    if (isLatest)
                    {
                        MultiplayManager.Instance.JoinRTMLobby(minPlayerNum, maxPlayerNum, playerGroup, playerAttributes);
                    }
                    else
                    {
                        UIAlertManager.Instance.__("NEWVERSION_AVAILABLE", () => {
                            StoreVersionChecker.Instance.OpenStore();
                        });
                    }
                });
            }
        });

    }

    public void HandleBackButtonClicked()
    {
        AudioManager.Instance.Play("Click");

        UILoadingManager.Instance.Show();
        // The battle manager was kept across scenes by DontDestroyOnLoad in Start, so it is
        // destroyed here before Menu loads.
        MultiplayBattleManager.DestroyInstance();
        Application.LoadLevel("Menu");
    }

    void GoToBattleScene(BattleSceneConfig.Field field)
    {
        string destTerrainName = string.Empty;

        // An invalid field is logged and the match-failed key is passed instead of loading;
        // isLoadingScene stays true, so Update will not retry.
        if (field.IsValid())
        {
            UILoadingManager.Instance.Show();
            // The scene name comes from the field through TerrainName, the same mapping
            // SelectBattleController uses.
            destTerrainName = BattleSceneConfigExtension.TerrainName(field);
            Application.LoadLevel(destTerrainName);
        }
        else
        {
            Debug.Log("Invalid sceneName:" + field.ToString());
            UIAlertManager.Instance.__("MULTIPLAY_MATCH_FAILED");
        }
    }
}
