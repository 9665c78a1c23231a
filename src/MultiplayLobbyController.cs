using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MultiplayLobbyController : MonoBehaviour 
{
    public UnityEngine.UI.Text carNameText;
    public UnityEngine.UI.Button multiplayButton;

    private bool isReady;
    private bool inProcess;
    private bool isQuiting;
    private bool isLoadingScene;

    private BattleSceneConfig.Field selectedBattleField = BattleSceneConfig.Field.None;
    private Queue<string> logQueue = new Queue<string>();

    void Start()
    {
        
        Resources.UnloadUnusedAssets();
        isReady = false;

        if (MonoSingleton<BattleSettings>.HasInstance)
        {
            var playerCar = MonoSingleton<BattleSettings>.Instance.playerCarEntity;
            if (playerCar != null)
            {
                carNameText.text = playerCar.name.ToString();
                isReady = true;
            }    
        }

        MonoSingleton<BattleSettings>.Instance.isMultiplay = true;
        MonoSingleton<MultiplayManager>.Instance.Connect();

        MonoSingleton<MultiplayBattleManager>.Instance.Init();
        DontDestroyOnLoad(MonoSingleton<MultiplayBattleManager>.Instance);

        GoogleAnalyticsTracker.TrackAppviewByLevelName(string.Empty);
    }

    void Update()
    {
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
        MonoSingleton<UIAlertManager>.Instance.__("MULTIPLAY_MATCH_FAILED");
    }

    void HandleMatchStarted(List<GameCentersManager.PlayerInfo> participants)
    {
        inProcess = true;
        Debug.Log("LobbyMatchStarted");

        if (MonoSingleton<BattleSettings>.Instance.IsFreeRoom == false)
        {
            MonoSingleton<FuelDataManager>.Instance.Consume(1);
        }
    }

    void HandleDataReceived(GameCentersManager.PlayerInfo participant, byte[] bytes)
    {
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

    public void HandleConnectButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MonoSingleton<UIAlertManager>.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        int onlineMedalCount = MonoSingleton<StatsDataManager>.Instance.GetOnlineMedal();
        int minPlayerNum = 2;
        int maxPlayerNum = 2;

        int playerGroup = 0;
        int playerAttributes = 0;
        MultiplayRoomHelper.SetNormalModeGroup(ref playerGroup);
        MultiplayRoomHelper.SetRatingGroupByRating(ref playerGroup, onlineMedalCount);

        AudioManager.Instance.Play("Click");

        if (!MonoSingleton<GameCentersManager>.Instance.IsAuthenticated)
        {
            MonoSingleton<UIAlertManager>.Instance.__("NEED_TO_LOGIN_PLAYGAMESERVICE");
            return;
        }

        MonoSingleton<BattleHelper>.Instance.ConsumeOrRefuel(b =>
        {
            if (b)
            {
                MonoSingleton<BattleSettings>.Instance.SetMultiplayRoomGroup(playerGroup);
                MonoSingleton<StoreVersionChecker>.Instance.IsLatest(CurrentBundleVersion.version, isLatest =>
                {
                    if (isLatest)
                    {
                        MonoSingleton<MultiplayManager>.Instance.JoinRTMLobby(minPlayerNum, maxPlayerNum, playerGroup, playerAttributes);
                    }
                    else
                    {
                        MonoSingleton<UIAlertManager>.Instance.__("NEWVERSION_AVAILABLE", () => {
                            MonoSingleton<StoreVersionChecker>.Instance.OpenStore();
                        });
                    }
                });
            }
        });
    }

    public void HandleMultiplayOpenButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MonoSingleton<UIAlertManager>.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        int minPlayerNum = 2;
        int maxPlayerNum = 2;

        int playerGroup = 0;
        int playerAttributes = 0;

        MultiplayRoomHelper.SetNormalModeGroup(ref playerGroup);
        MultiplayRoomHelper.SetOpenRatingGroup(ref playerGroup);

        AudioManager.Instance.Play("Click");

        if (!MonoSingleton<GameCentersManager>.Instance.IsAuthenticated)
        {
            MonoSingleton<UIAlertManager>.Instance.__("NEED_TO_LOGIN_PLAYGAMESERVICE");
            return;
        }

        MonoSingleton<BattleHelper>.Instance.ConsumeOrRefuel(b =>
        {
            if (b)
            {
                MonoSingleton<BattleSettings>.Instance.SetMultiplayRoomGroup(playerGroup);
                MonoSingleton<StoreVersionChecker>.Instance.IsLatest(CurrentBundleVersion.version, isLatest =>
                {
                    if (isLatest)
                    {
                        MonoSingleton<MultiplayManager>.Instance.JoinRTMLobby(minPlayerNum, maxPlayerNum, playerGroup, playerAttributes);
                    }
                    else
                    {
                        MonoSingleton<UIAlertManager>.Instance.__("NEWVERSION_AVAILABLE", () => {
                            MonoSingleton<StoreVersionChecker>.Instance.OpenStore();
                        });
                    }
                });
            }
        });

    }

    public void HandleMultiplayNoRewardButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MonoSingleton<UIAlertManager>.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        int minPlayerNum = 2;
        int maxPlayerNum = 2;

        int playerGroup = 0;
        int playerAttributes = 0;

        MultiplayRoomHelper.SetNoRewardModeGroup(ref playerGroup);
        MultiplayRoomHelper.SetOpenRatingGroup(ref playerGroup);

        AudioManager.Instance.Play("Click");

        if (!MonoSingleton<GameCentersManager>.Instance.IsAuthenticated)
        {
            MonoSingleton<UIAlertManager>.Instance.__("NEED_TO_LOGIN_PLAYGAMESERVICE");
            return;
        }

        MonoSingleton<BattleSettings>.Instance.SetMultiplayRoomGroup(playerGroup);
        MonoSingleton<StoreVersionChecker>.Instance.IsLatest(CurrentBundleVersion.version, isLatest =>
        {
            if (isLatest)
            {
                MonoSingleton<MultiplayManager>.Instance.JoinRTMLobby(minPlayerNum, maxPlayerNum, playerGroup, playerAttributes);
            }
            else
            {
                MonoSingleton<UIAlertManager>.Instance.__("NEWVERSION_AVAILABLE", () => {
                    MonoSingleton<StoreVersionChecker>.Instance.OpenStore();
                });
            }
        });

    }

    public void HandleMultiplayTestButtonClicked()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            MonoSingleton<UIAlertManager>.Instance.__("NO_INTERNET_CONNECTION");
            return;
        }

        int minPlayerNum = 2;
        int maxPlayerNum = 2;

        int playerGroup = 0;
        int playerAttributes = 0;

        MultiplayRoomHelper.SetNormalTestModeGroup(ref playerGroup);
        MultiplayRoomHelper.SetOpenRatingGroup(ref playerGroup);

        AudioManager.Instance.Play("Click");

        if (!MonoSingleton<GameCentersManager>.Instance.IsAuthenticated)
        {
            MonoSingleton<UIAlertManager>.Instance.__("NEED_TO_LOGIN_PLAYGAMESERVICE");
            return;
        }

        MonoSingleton<BattleHelper>.Instance.ConsumeOrRefuel(b =>
        {
            if (b)
            {
                MonoSingleton<BattleSettings>.Instance.SetMultiplayRoomGroup(playerGroup);
                MonoSingleton<StoreVersionChecker>.Instance.IsLatest(CurrentBundleVersion.version, isLatest =>
                {
                    if (isLatest)
                    {
                        MonoSingleton<MultiplayManager>.Instance.JoinRTMLobby(minPlayerNum, maxPlayerNum, playerGroup, playerAttributes);
                    }
                    else
                    {
                        MonoSingleton<UIAlertManager>.Instance.__("NEWVERSION_AVAILABLE", () => {
                            MonoSingleton<StoreVersionChecker>.Instance.OpenStore();
                        });
                    }
                });
            }
        });

    }

    public void HandleBackButtonClicked()
    {
        AudioManager.Instance.Play("Click");

        MonoSingleton<UILoadingManager>.Instance.Show();
        MonoSingleton<MultiplayBattleManager>.DestroyInstance();
        Application.LoadLevel("Menu");
    }

    void GoToBattleScene(BattleSceneConfig.Field field)
    {
        string destTerrainName = string.Empty;

        if (field.IsValid())
        {
            MonoSingleton<UILoadingManager>.Instance.Show();
            destTerrainName = BattleSceneConfigExtension.TerrainName(field);
            Application.LoadLevel(destTerrainName);
        }
        else
        {
            Debug.Log("Invalid sceneName:" + field.ToString());
            MonoSingleton<UIAlertManager>.Instance.__("MULTIPLAY_MATCH_FAILED");
        }
    }
}
