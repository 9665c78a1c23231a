/*
 * Runs the multiplayer battle lifecycle on top of MultiplayManager. When a match starts it resets
 * state, registers the remote participants and broadcasts a random coin-toss number. Update then
 * drives a Preparing step: it picks the player with the highest number as match owner, derives
 * start positions, exchanges rating, car name and fragmented build data, and waits for everyone to
 * be ready. Only the owner chooses the stage and broadcasts the start time, and the owner's
 * coin-toss timestamp offsets the local clock behind CommonDateTime. Incoming messages go through
 * HandleDataReceived into per-player PlayerData records that Update polls, and results reach other
 * code through the static Action events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The local player lives in localPlayerData and only remote players live in currentParticipants.
/// Every "received from all" check below therefore counts remote players only, and the local side
/// is tracked by its own flags.
/// </summary>
public class MultiplayBattleManager : MonoSingleton<MultiplayBattleManager>
{
    /// <summary>
    /// Per-player record for one match. The received flags turn true as each kind of message
    /// arrives, and they are what the count properties poll.
    /// </summary>
    public class PlayerData
    {
        public GameCentersManager.PlayerInfo info = new GameCentersManager.PlayerInfo();
        public byte[] buildData = null;
        /// <summary>
        /// Holds build data fragments keyed by their 1-based sequence number until all have
        /// arrived. It is set to null once buildData has been assembled.
        /// </summary>
        public Dictionary<int,byte[]> buildDataBuffer = new Dictionary<int, byte[]>();
        /// <summary>
        /// Running total of fragment lengths, used to size buildData when the fragments are joined.
        /// </summary>
        public int buildDataSize = 0;
        public bool receivedBuildData = false;
        public bool isReady = false;
        public bool isFinished = false;
        public int coinTossNumber = 0;
        public bool receivedCoinTossNumber = false;
        /// <summary>
        /// Ticks timestamp that came with this player's coin toss message. The owner's value is
        /// compared with the local one to derive clockTicksDiff.
        /// </summary>
        public long coinTossTimeStamp = 0;
        public int playerRating = 0;
        public bool receivedPlayerRating = false;
        public string carName = string.Empty;
        public bool receivedCarName = false;
        public bool isConnected = false;
        /// <summary>
        /// Seconds since the last message of any kind from this player. HandleDataReceived resets
        /// it to zero and UpdateParticipantsWaitingTime grows it each frame.
        /// </summary>
        public float waitingResponseTime = 0;
    }
    /// <summary>
    /// Seconds a remote player may stay silent before being marked disconnected while the match is
    /// still being prepared.
    /// </summary>
    private const float PREPARING_LIMIT_TIME = 20.0f;
    /// <summary>
    /// Silence limit in seconds during Running, much shorter than while preparing.
    /// </summary>
    private const float WAITING_LIMIT_TIME = 3.0f;
    /// <summary>
    /// Longest app pause in seconds tolerated during Running before the local player leaves the
    /// room.
    /// </summary>
    private const float PAUSING_LIMIT_TIME = 2.0f;
    /// <summary>
    /// SendPlayerData uses this value as the fragment size in bytes for build data.
    /// </summary>
    private const int MAX_POSITION_STACK_LENGTH = 100;

    /// <summary>
    /// Each event starts with an empty handler, so raising it with no subscribers never throws a
    /// null reference.
    /// </summary>
    public static Action<Dictionary<string, int>> OnAllRatingsReceived = (obj) => { };
    public static Action<Dictionary<string, string>> OnAllCarNamesReceived = (obj) => { };
    public static Action<Dictionary<string, byte[]>> OnAllBuildDataReceived = (obj) => { };
    public static Action<string> OnMatchOwnerDetermined = (s) => { };
    public static Action<BattleSceneConfig.Field> OnStageSelected = (field) => { };
    public static Action<Dictionary<string, int>> OnStartPositionsDetermined = (obj) => { };
    public static Action OnLocalPlayerReady = () => { };
    public static Action OnEveryoneReady = () => { };
    public static Action<long> OnStartIn = (t) => { };
    public static Action<string> OnParticipantLeft = (s) => { };
    public static Action OnLocalPlayerLeft = () => { };
    public static Action<string, PlayerTransform> OnPlayerTransformReceived = (playerId, playerTransform) => { };
    public static Action<string, int, int> OnApplyDamage = (playerId, hp, damage) => { };
    public static Action<string, int, int> OnTakenDamage = (playerId, hp, damage) => { };
    public static Action<string> OnFinish = (winnerPlayerId) => { };

    private bool isAllRatingsReceived = false;
    private bool isAllCarNamesReceived = false;
    private bool isAllBuildDataReceived = false;

    private bool isMatchOwnerDetermined = false;
    private bool isStageSelected = false;
    private bool isCoinTossed = false;
    private bool isStartPositionsDetermined = false;
    private bool isEveryoneReady = false;
    private bool isEveryoneFinished = false;

    public bool IsStartPositionsDetermined{
        get{ return isStartPositionsDetermined;}
    }

    private bool isLocalPlayerMatchOwner = false;

    public GameCentersManager.PlayerInfo LocalPlayerInfo{
        get{ return localPlayerData.info;}
        set{ localPlayerData.info = new GameCentersManager.PlayerInfo(value);}
    }
    public Dictionary<string,PlayerData> CurrentParticipants{
        get{ return currentParticipants;}
    }
    /// <summary>
    /// Counts only remote participants whose isConnected is true. The local player is not in this
    /// dictionary.
    /// </summary>
    public int ConnectedParticipantCount{
        get { return currentParticipants.Where(p => (p.Value.isConnected == true)).Count(); }
    }
    public int ReceivedCoinTossNumberParticipantCount{
        get { return currentParticipants.Where(p => (p.Value.receivedCoinTossNumber == true)).Count(); }
    }
    public int ReceivedRatingParticipantCount{
        get { return currentParticipants.Where(p => (p.Value.receivedPlayerRating == true)).Count(); }
    }
    public int ReceivedCarNameParticipantCount{
        get { return currentParticipants.Where(p => (p.Value.receivedCarName == true)).Count(); }
    }
    public int ReceivedBuildDataParticipantCount{
        get { return currentParticipants.Where(p => (p.Value.receivedBuildData == true)).Count(); }
    }
    public int ReadyParticipantCount{
        get { return currentParticipants.Where(p => (p.Value.isReady == true)).Count(); }
    }
    public int FinishedParticipantCount{
        get { return currentParticipants.Where(p => (p.Value.isFinished == true)).Count(); }
    }
    
    /// <summary>
    /// Starts from the local player and replaces the candidate only on a strictly bigger number. On
    /// a tie the local player therefore keeps the role, and among tied remote players the first one
    /// met in the dictionary's enumeration wins. Example: local 40, A 90, B 90 gives whichever of A
    /// and B is enumerated first.
    /// </summary>
    public string BiggestCoinTossNumberPlayerId{
        get{ 
            int biggest = localPlayerData.coinTossNumber;
            string playerId = localPlayerData.info.PlayerId;

            foreach(var current in currentParticipants){
                if(biggest < current.Value.coinTossNumber){
                    biggest = current.Value.coinTossNumber;
                    playerId = current.Key;
                }
            }
            return playerId;
        }
    }
    /// <summary>
    /// Copies the remote participants, adds the local player, then sorts by coin toss number
    /// descending so the biggest number gets position 0. Example: A 90, local 50, B 10 gives A 0,
    /// local 1, B 2. Add throws if the local player's id is already among the participants.
    /// </summary>
    public Dictionary<string,int> StartPositionsByCoinTossNumber{
        get{
            Dictionary<string,PlayerData> data = new Dictionary<string, PlayerData>(currentParticipants);
            data.Add(localPlayerData.info.PlayerId,localPlayerData);
            var sortedList = data.OrderByDescending(p => p.Value.coinTossNumber);
            Dictionary<string,int> startPositions = new Dictionary<string, int>();
            int index = 0;
            foreach(var s in sortedList)
            {
                startPositions.Add(s.Key,index);
                index++;
            }
            return startPositions;
        }
    }
    /// <summary>
    /// Holds remote players only, keyed by player id.
    /// </summary>
    public Dictionary<string,int> AllRatings{
        get{
            return currentParticipants.ToDictionary(p => p.Key,p => p.Value.playerRating);
        }
    }
    public Dictionary<string,string> AllCarNames{
        get{
            return currentParticipants.ToDictionary(p => p.Key,p => p.Value.carName);
        }
    }
    public Dictionary<string,byte[]> AllBuildData{
        get{ 
            return currentParticipants.ToDictionary(p => p.Key, p => p.Value.buildData);
        }
    }
    /// <summary>
    /// Plain string comparison against the owner id that Update chooses from the coin toss.
    /// </summary>
    public bool IfMatchOwnerIs(string playerId){
        if(matchOwnerPlayerId == playerId){
            return true;
        }
        else{
            return false;
        }
    }
    public bool IfMatchOwnerIsLocalPlayer(){
        if(IfMatchOwnerIs(localPlayerData.info.PlayerId)){
            return true;
        }
        else{
            return false;
        }
    }
    /// <summary>
    /// True when every remote participant has sent a rating. With no remote participants both
    /// counts are zero, so this is already true.
    /// </summary>
    public bool IsReceivedAllRatings{
        get{ 
            if(currentParticipants.Count == ReceivedRatingParticipantCount){
                return true;
            }
            else{
                return false;
            }
        }
    }
    public bool IsReceivedAllCarNames{
        get{ 
            if(currentParticipants.Count == ReceivedCarNameParticipantCount){
                return true;
            }
            else{
                return false;
            }
        }
    }

    public bool IsReceivedAllData{
        get{
            if(currentParticipants.Count == ReceivedBuildDataParticipantCount){
                return true;
            }
            else{
                return false;
            }
        }
    }
    public bool IsReceivedAllCoinTossNumber{
        get{
            if(currentParticipants.Count == ReceivedCoinTossNumberParticipantCount){
                return true;
            }
            else{
                return false;
            }
        }
    }
    /// <summary>
    /// Counts remote players only. Update also checks localPlayerData.isReady before treating
    /// everyone as ready.
    /// </summary>
    public bool IsEveryoneReady{
        get{
            if(currentParticipants.Count == ReadyParticipantCount){
                return true;
            }
            else{
                return false;
            }
        }
    }
    public bool IsEveryoneFinished{
        get{
            if(currentParticipants.Count == FinishedParticipantCount){
                return true;
            }
            else{
                return false;
            }
        }
    }
    /// <summary>
    /// Reads the shared BattleSettings field, which is set by DoSelectStage or by a received
    /// SelectStage message.
    /// </summary>
    public string SelectedStageName{
        get{
            return BattleSettings.Instance.battleField.ToString();
        }
    }
    /// <summary>
    /// Bit flags, so both weapons firing at once combine to 3.
    /// </summary>
    [Flags]
    public enum PlayerStatus
    {
        None = 0,
        FiringMachinegun = 1 << 0,
        FiringRocket = 1 << 1,
    }
    private bool isLoadingScene = false;
    /// <summary>
    /// Ticks added to DateTime.UtcNow to estimate the match owner's clock. It stays 0 on the owner.
    /// </summary>
    private long clockTicksDiff = 0;
    /// <summary>
    /// Start time in UTC ticks. SendStartIn sets it on the owner, and other clients take it from
    /// the owner's StartIn message.
    /// </summary>
    private long startTimeTicks = 0;
    private PlayerData localPlayerData = new PlayerData();
    private Dictionary<string,PlayerData> currentParticipants = new Dictionary<string, PlayerData>();

    private long localPlayerPausingTicks = 0;

    private string matchOwnerPlayerId = string.Empty;
    private bool localPlayerPaused = false;
    private bool localPlayerExit = false;

    /// <summary>
    /// Example: with clockTicksDiff at 600,000 this reads 60 milliseconds ahead of the local UTC
    /// clock.
    /// </summary>
    public DateTime CommonDateTime
    {
        get
        {
            return DateTime.UtcNow.AddTicks(clockTicksDiff);
        }
    }

    /// <summary>
    /// One received physics snapshot of a remote car, filled from the transform message body and
    /// stamped with the message timestamp.
    /// </summary>
    public class PlayerTransform{
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector2 inputAxis;
        public int status;
        public int hp;
        public long timestamp;
    }

    private Dictionary<string,List<PlayerTransform>> participantPositions = new Dictionary<string, List<PlayerTransform>>();

    private void Awake()
    {
    }
    
    private void Start()
    {
       
    }

    /// <summary>
    /// None lasts one frame and then moves to WaitingMatch. HandleMatchStarted moves to Preparing,
    /// and Update moves to Running once everyone is ready.
    /// </summary>
    public enum Step{
        None = -1,
        WaitingMatch,
        Preparing,
        Running,
        Quiting
    }
    private Step currentStep = Step.None;
    
    private void Update()
    {
        switch(currentStep){
            case Step.None:
                currentStep = Step.WaitingMatch;
                break;
            case Step.WaitingMatch:
            break;
            case Step.Preparing:
                // Advances the silence timers even while waiting, so a player who never answers is
                // marked disconnected after the preparing limit.
                UpdateParticipantsWaitingTime(Time.deltaTime);

                // Runs only once, because isMatchOwnerDetermined blocks it afterwards. It waits
                // until every remote coin toss has arrived; the local one is already set by
                // DoCoinToss.
                if(!isMatchOwnerDetermined && IsReceivedAllCoinTossNumber){
                    Debug.Log("each coin toss completed");
                    matchOwnerPlayerId = BiggestCoinTossNumberPlayerId;
                    isMatchOwnerDetermined = true;
                    OnMatchOwnerDetermined(matchOwnerPlayerId);


                    isStartPositionsDetermined = true;
                    OnStartPositionsDetermined(StartPositionsByCoinTossNumber);

                    // Rating, car name and build data are sent only once the coin toss is settled.
                    // Update later waits for all three from every remote player.
                    SendPlayerRating();
                    SendCarName();
                    SendPlayerData();


                    // Only the owner picks the stage. Other clients wait for its SelectStage
                    // message to set isStageSelected.
                    if(IfMatchOwnerIsLocalPlayer()){
                        isLocalPlayerMatchOwner = true;
                        DoSelectStage();                    
                    }else{
                        PlayerData ownerData = currentParticipants[matchOwnerPlayerId];
                        // Both timestamps were taken when each side started the match, so their
                        // difference approximates the offset between the clocks. Example: owner
                        // 1,000,000 ticks and local 400,000 gives 600,000, or 0.06 s.
                        clockTicksDiff = ownerData.coinTossTimeStamp - localPlayerData.coinTossTimeStamp;
                        Debug.Log("diff:" + clockTicksDiff + ":" + (clockTicksDiff/TimeSpan.TicksPerSecond));
                    }
                }
                else if(isStageSelected){
                    // isLoadingScene makes this branch fire once. From then on the ready check in
                    // the else branch is evaluated each frame.
                    if(!isLoadingScene && IsReceivedAllRatings && IsReceivedAllCarNames && IsReceivedAllData){
                        Debug.Log("exchange data completed");
                        isLoadingScene = true;
                        isAllRatingsReceived = true;
                        isAllCarNamesReceived = true;
                        isAllBuildDataReceived = true;
                        OnAllRatingsReceived(AllRatings);
                        OnAllCarNamesReceived(AllCarNames);
                        OnAllBuildDataReceived(AllBuildData);
                        OnLocalPlayerReady();
                    
                    }else if(IsEveryoneReady && localPlayerData.isReady){
                        Debug.Log("everyone set ready completed");
                        isEveryoneReady = true;
                        OnEveryoneReady();

                        // Only the owner schedules the start. Other clients learn it from the
                        // StartIn message.
                        if(IfMatchOwnerIsLocalPlayer()){
                            SendStartIn();
                        }

                        currentStep = Step.Running;
                    }
                }
                break;
            case Step.Running:
                // The shorter limit applies here because UpdateParticipantsWaitingTime reads
                // currentStep.
                UpdateParticipantsWaitingTime(Time.deltaTime);
                break;
            case Step.Quiting:
                break;
        }
    }

    /// <summary>
    /// Subscriptions follow the component's enabled state, so a disabled manager receives no
    /// network events.
    /// </summary>
    private void OnEnable(){
        MultiplayManager.OnMatchStarted += HandleMatchStarted;
        MultiplayManager.OnParticipantStateChanged += HandleParticipantStateChanged;
        MultiplayManager.OnDataReceived += HandleDataReceived;
        MultiplayManager.OnLocalPlayerLeftRoom += HandleLocalPlayerLeftRoom;
    }
    private void OnDisable(){
        MultiplayManager.OnMatchStarted -= HandleMatchStarted;
        MultiplayManager.OnParticipantStateChanged -= HandleParticipantStateChanged;
        MultiplayManager.OnDataReceived -= HandleDataReceived;
        MultiplayManager.OnLocalPlayerLeftRoom -= HandleLocalPlayerLeftRoom;
    }   
    /// <summary>
    /// Destroying this manager also destroys the MultiplayManager object, if one exists.
    /// </summary>
    private void OnDestroy(){
        if(MultiplayManager.HasInstance){
            Destroy(MultiplayManager.Instance.gameObject);
        }
    }
    public void Init(){
        Reset();
    }
    /// <summary>
    /// Clears all per-match state and returns to Step.None. HandleMatchStarted calls it before
    /// registering the new players.
    /// </summary>
    public void Reset(){
        localPlayerData = new PlayerData();
        currentParticipants.Clear();
        participantPositions.Clear();
        isAllRatingsReceived = false;
        isAllBuildDataReceived = false;
        isMatchOwnerDetermined = false;
        isStartPositionsDetermined = false;
        isStageSelected = false;
        isCoinTossed = false;
        isLoadingScene = false;
        isEveryoneReady = false;
        matchOwnerPlayerId = string.Empty;
        isLocalPlayerMatchOwner = false;
        currentStep = Step.None;
        clockTicksDiff = 0;
        startTimeTicks = 0;

        localPlayerPaused = false;
        localPlayerPausingTicks = 0;

        localPlayerExit = false;
    }

    public int GetRandomValue(){
        // Reseeds Unity's shared random generator from a fresh GUID hash on every call, which also
        // changes the sequence that later Random calls such as DoSelectStage draw from.
        UnityEngine.Random.seed = Guid.NewGuid().GetHashCode();
        // Range with int bounds excludes the maximum, so Int32.MaxValue itself is never returned.
        int seed = UnityEngine.Random.Range(Int32.MinValue,Int32.MaxValue);
        return seed;
    }

    /// <summary>
    /// Marks the local number as received so BiggestCoinTossNumberPlayerId and the start positions
    /// can use it. The timestamp sent with it is kept for the clock offset.
    /// </summary>
    private int DoCoinToss(long timestamp){
        int coinNumber = GetRandomValue();

        localPlayerData.coinTossNumber = coinNumber;
        localPlayerData.receivedCoinTossNumber = true;
        isCoinTossed = true;

        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.CoinToss,coinNumber);
        sendData.Timestamp = timestamp;
        MultiplayManager.Instance.SendReliableDataToAll(sendData);
        // Read back after sending, so it holds the same timestamp the peers received.
        localPlayerData.coinTossTimeStamp = sendData.Timestamp;
        return coinNumber;
    }
    private void DoSelectStage(){
        List<BattleSceneConfig.Field> stages = BattleSceneConfig.GetAllFields();
        // Range with int bounds excludes the upper bound, so the index stays inside the list.
        int randomIndex = UnityEngine.Random.Range(0,stages.Count);
        BattleSceneConfig.Field stage = stages[randomIndex];
        BattleSettings.Instance.battleField = stage;
        isStageSelected = true;
        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SelectStage,stage);
        MultiplayManager.Instance.SendReliableDataToAll(sendData);

        Debug.Log("LocalPlayer DoSelectStage");

        // The owner raises OnStageSelected directly, while other clients raise it when the
        // SelectStage message arrives.
        OnStageSelected(stage);
    }
    private void SendPlayerRating(){
        int rating = StatsDataManager.Instance.GetOnlineMedal();
        localPlayerData.playerRating = rating;
        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SendPlayerRating,rating);
        MultiplayManager.Instance.SendReliableDataToAll(sendData);
    }
    private void SendCarName(){
        string carName = BattleSettings.Instance.playerCarEntity.name;
        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SendCarName,carName);
        MultiplayManager.Instance.SendReliableDataToAll(sendData);
    }
    /// <summary>
    /// Splits the build data into 100-byte fragments numbered from 1. Each fragment carries the
    /// total count, so receivers can reassemble them in order.
    /// </summary>
    private void SendPlayerData(){
        int fragmentSize = MAX_POSITION_STACK_LENGTH;
        // The local side counts as already holding its own build data.
        localPlayerData.receivedBuildData = true;

        byte[] sendData = BattleSettings.Instance.playerCarEntity.data;

        // Integer division already truncates, and the remainder check adds one for a partial last
        // fragment. Example: 250 bytes gives 2 plus 1, so 3 fragments of 100, 100 and 50 bytes.
        // Empty data gives 0 fragments and nothing is sent.
        int frags = Mathf.FloorToInt(sendData.Length / fragmentSize);
        
        if(sendData.Length % fragmentSize != 0){
            frags++;
        }
        
        for (int i=0;i<frags;i++){
            int sourceIndex = i * fragmentSize;
            int remain = sendData.Length - sourceIndex;
            // Only the last fragment can be shorter than fragmentSize.
            int restrictedSize = Mathf.Min(remain,fragmentSize);
            byte[] fragment = new byte[restrictedSize];
        
            Array.Copy(sendData,sourceIndex,fragment,0,restrictedSize);
            MultiplayMessageProtocol.DataFormat dataSegment = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SendPlayerData,fragment);
                       
            dataSegment.FlagmentSize = frags;
            dataSegment.FlagmentSequence = i + 1;
            MultiplayManager.Instance.SendReliableDataToAll(dataSegment);
        }
    }

    public void SendReady(){
        localPlayerData.isReady = true;
        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.ReadyToStart,true);
        MultiplayManager.Instance.SendReliableDataToAll(sendData);
    }
    public void SendPlayerTransform(Transform t,Vector2 input,int status,int hp){
        MultiplayMessageBodyTypeRigidboyTransform body = new MultiplayMessageBodyTypeRigidboyTransform(t,input,status,hp);

        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.PlayerTransform,body);
        // Transforms go over the unreliable channel, unlike every other message here, which uses
        // the reliable one.
        MultiplayManager.Instance.SendUnreliableDataToAll(sendData);
    }

    /// <summary>
    /// Receivers raise OnApplyDamage with the same id, hp and damage as sent.
    /// </summary>
    public void SendApplyDamage(string playerId,int hp,int damage){
        MultiplayMessageBodyTypePlayerStatus body = new MultiplayMessageBodyTypePlayerStatus(playerId,hp,damage);
        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.ApplyDamage,body);
        MultiplayManager.Instance.SendReliableDataToAll(sendData);
    }
    public void SendTakenDamage(string playerId,int hp,int damage){
        MultiplayMessageBodyTypePlayerStatus body = new MultiplayMessageBodyTypePlayerStatus(playerId,hp,damage);
        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.TakenDamage,body);
        MultiplayManager.Instance.SendReliableDataToAll(sendData);
    }
    public void SendSharedSituation(Dictionary<string,int> HPs){
    }    
    /// <summary>
    /// Marks the local player finished. Receivers raise OnFinish only when the sender is the match
    /// owner.
    /// </summary>
    public void SendFinish(string winnerPlayerId){
        localPlayerData.isFinished = true;
        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.Finish,winnerPlayerId);
        MultiplayManager.Instance.SendReliableDataToAll(sendData);
    }
    private void SendStartIn(float time = 5.0f){
        // Example: the default 5 seconds adds 50,000,000 ticks to the current UTC ticks.
        long startTimeTicks = DateTime.UtcNow.AddSeconds(time).Ticks;
        this.startTimeTicks = startTimeTicks;

        MultiplayMessageProtocol.DataFormat startInData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.StartIn,startTimeTicks);
        MultiplayManager.Instance.SendReliableDataToAll(startInData);
        
        OnStartIn(startTimeTicks);
    }

    /// <summary>
    /// Guarded by localPlayerExit, so repeated calls send the exit message, leave the room and
    /// raise OnLocalPlayerLeft only once.
    /// </summary>
    public void ExitRoom(){
        if(localPlayerExit){
            return;
        }

        localPlayerExit = true;

        // The exit message is sent before leaving the room, while the connection still exists.
        // Peers handle it like a disconnect.
        SendExitRoom();
        if(MultiplayManager.HasInstance){
            MultiplayManager.Instance.LeaveRoom();
        }
        OnLocalPlayerLeft();
    }
    private void SendExitRoom(){
        MultiplayMessageProtocol.DataFormat sendData = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.ExitRoom);
        MultiplayManager.Instance.SendReliableDataToAll(sendData);
    }

    /// <summary>
    /// Entry point of a match, raised by MultiplayManager with the list of remote participants.
    /// </summary>
    private void HandleMatchStarted(List<GameCentersManager.PlayerInfo> participants)
    {
        // Taken before Reset, so the coin toss timestamp marks the moment the match started on
        // this device.
        long coinTossTimestamp = DateTime.UtcNow.Ticks;

        Reset();

        // The setter builds a new PlayerInfo and the getter returns that stored object, so setting
        // IsConnected next changes localPlayerData.info.
        LocalPlayerInfo = new GameCentersManager.PlayerInfo(GameCentersManager.Instance.LocalPlayerInfo);
        LocalPlayerInfo.IsConnected = true;
        localPlayerData.isConnected = true;

        foreach(var participant in participants){
            PlayerData participantData = new PlayerData();
            participantData.info = new GameCentersManager.PlayerInfo(participant);
            participantData.info.IsConnected = true;
            participantData.isConnected = true;
            currentParticipants.Add(participant.PlayerId,participantData);
        }

        // The step changes to Preparing only after the coin toss is sent, so Update's owner check
        // always finds the local number already set.
        DoCoinToss(coinTossTimestamp);
        currentStep = Step.Preparing;
    }
    /// <summary>
    /// Deserializes one message, treats it as a sign of life from the sender, then acts by event
    /// id. Cases that store per-player data ignore senders that are not in currentParticipants.
    /// </summary>
    private void HandleDataReceived(GameCentersManager.PlayerInfo participant,byte[] bytes){


        MultiplayMessageProtocol.DataFormat receiveData = (MultiplayMessageProtocol.DataFormat)BinarySerializer.Deserialize(bytes);

        if(currentParticipants.ContainsKey(participant.PlayerId)){
            // Any message counts, so regular transform updates keep a player from timing out.
            currentParticipants[participant.PlayerId].waitingResponseTime = 0;
        }

        switch((MultiplayMessageHeaderEvent)receiveData.EventId)
        {
            case MultiplayMessageHeaderEvent.CoinToss:
                if(currentParticipants.ContainsKey(participant.PlayerId)){
                    currentParticipants[participant.PlayerId].coinTossNumber = (int)BinarySerializer.Deserialize(receiveData.Body);
                    currentParticipants[participant.PlayerId].receivedCoinTossNumber = true;
                    currentParticipants[participant.PlayerId].coinTossTimeStamp = receiveData.Timestamp;
                    
                }
                break;
            case MultiplayMessageHeaderEvent.SelectStage:
                // Accepted from the owner, or from anyone before this client has determined the
                // owner. This covers the owner's stage arriving before the last coin toss does.
                if((isMatchOwnerDetermined && IfMatchOwnerIs(participant.PlayerId)) || !isMatchOwnerDetermined){
                    int sceneNumber = (int)BinarySerializer.Deserialize(receiveData.Body);
                    BattleSceneConfig.Field stage = (BattleSceneConfig.Field)sceneNumber;
                    BattleSettings.Instance.battleField = stage;
                    isStageSelected = true;
                    OnStageSelected(stage);
                }else{
                    Debug.Log("Invalid player select scene data, ignore it");
                }
                break;
            case MultiplayMessageHeaderEvent.SendPlayerRating:
                if(currentParticipants.ContainsKey(participant.PlayerId)){
                    currentParticipants[participant.PlayerId].playerRating = (int)BinarySerializer.Deserialize(receiveData.Body);
                    currentParticipants[participant.PlayerId].receivedPlayerRating = true;
                }
                break;
            case MultiplayMessageHeaderEvent.SendCarName:
                if(currentParticipants.ContainsKey(participant.PlayerId)){
                    // Decoded as UTF-16 through Encoding.Unicode.
                    currentParticipants[participant.PlayerId].carName = System.Text.Encoding.Unicode.GetString(receiveData.Body);
                    currentParticipants[participant.PlayerId].receivedCarName = true;
                }
                break;
            case MultiplayMessageHeaderEvent.SendPlayerData:
                if(currentParticipants.ContainsKey(participant.PlayerId)){
                    int sequence = receiveData.FlagmentSequence;
                    // Fragments are keyed by sequence number, so they may arrive in any order.
                    currentParticipants[participant.PlayerId].buildDataBuffer[sequence] = receiveData.Body;
                    currentParticipants[participant.PlayerId].buildDataSize += receiveData.Body.Length;
                    // Complete once as many fragments are held as the count each fragment carries.
                    // They are then copied in order 1..N into one array. Example: fragments of
                    // 100, 100 and 50 bytes give a 250-byte buffer written at offsets 0, 100 and
                    // 200.
                    if(currentParticipants[participant.PlayerId].buildDataBuffer.Count == receiveData.FlagmentSize){
                        int bufferSize = currentParticipants[participant.PlayerId].buildDataSize;
                        int idx = 0;
                        currentParticipants[participant.PlayerId].buildData = new byte[bufferSize];
                        for(int i=1;i<=receiveData.FlagmentSize;i++){
                            byte[] bytesFlagment = currentParticipants[participant.PlayerId].buildDataBuffer[i];
                            Array.Copy(bytesFlagment,0,currentParticipants[participant.PlayerId].buildData,idx,bytesFlagment.Length);
                            idx += bytesFlagment.Length;
                        }
                        currentParticipants[participant.PlayerId].receivedBuildData = true;
                        // The buffer is dropped after assembly, and buildData now holds the
                        // result.
                        currentParticipants[participant.PlayerId].buildDataBuffer = null;
                    }
                }
                break;

            case MultiplayMessageHeaderEvent.SendSharedData:
                break;

            case MultiplayMessageHeaderEvent.ReadyToStart:
                if(currentParticipants.ContainsKey(participant.PlayerId)){
                    currentParticipants[participant.PlayerId].isReady = true;
                }
                break;

            case MultiplayMessageHeaderEvent.StartIn:{
                // Only the owner's start time is accepted.
                if(IfMatchOwnerIs(participant.PlayerId)){
                    long startTimeTicks = (long)BinarySerializer.Deserialize(receiveData.Body);
                    this.startTimeTicks = startTimeTicks;
                    OnStartIn(startTimeTicks);
                }
            }
            break;
            case MultiplayMessageHeaderEvent.PlayerStatus:
                break;
            case MultiplayMessageHeaderEvent.PlayerTransform:
            {
                MultiplayMessageBodyTypeRigidboyTransform body = (MultiplayMessageBodyTypeRigidboyTransform)BinarySerializer.Deserialize(receiveData.Body);

                PlayerTransform playerTransform = new PlayerTransform();
                playerTransform.position = body.p;
                playerTransform.rotation = body.r;
                playerTransform.velocity = body.v;
                playerTransform.angularVelocity = body.av;
                playerTransform.inputAxis = body.ia;
                playerTransform.status = body.st;
                playerTransform.hp = body.hp;
                // The timestamp comes from the message header, not from the body.
                playerTransform.timestamp = receiveData.Timestamp;
                OnPlayerTransformReceived(participant.PlayerId,playerTransform);
            }
            break;
            case MultiplayMessageHeaderEvent.OpenFireMachinegun:
                break;
            case MultiplayMessageHeaderEvent.StopFireMachinegun:
                break;
            case MultiplayMessageHeaderEvent.OpenFireRocket:
                break;
            case MultiplayMessageHeaderEvent.StopFireRocket:
                break;
            case MultiplayMessageHeaderEvent.ApplyDamage:
            {
                // Passed on as received. The player id inside the body is a separate value from
                // the sender's id.
                MultiplayMessageBodyTypePlayerStatus result = (MultiplayMessageBodyTypePlayerStatus)BinarySerializer.Deserialize(receiveData.Body);
                string playerId = result.PlayerId;
                int hp = result.HP;
                int damage = result.Damage;
                OnApplyDamage(playerId,hp,damage);
            }
                break;
            case MultiplayMessageHeaderEvent.TakenDamage:
            {
                MultiplayMessageBodyTypePlayerStatus result = (MultiplayMessageBodyTypePlayerStatus)BinarySerializer.Deserialize(receiveData.Body);
                string playerId = result.PlayerId;
                int hp = result.HP;
                int damage = result.Damage;
                OnTakenDamage(playerId,hp,damage);
            }
                break;
            case MultiplayMessageHeaderEvent.Finish:{
                // Only the owner's verdict counts, and its body is decoded as UTF-16.
                if(IfMatchOwnerIs(participant.PlayerId))
                {
                    string winnerPlayerId = System.Text.Encoding.Unicode.GetString(receiveData.Body);
                    OnFinish(winnerPlayerId);
                }
            }
                break;
            case MultiplayMessageHeaderEvent.ExitRoom:
                // An explicit exit is handled like a connection drop.
                HandleParticipantStateChanged(participant,false);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Acts only on real state changes of a known player. Going from connected to disconnected
    /// raises OnParticipantLeft once, while going back to connected just sets the flag without an
    /// event. Unknown ids and repeated states are ignored.
    /// </summary>
    private void HandleParticipantStateChanged(GameCentersManager.PlayerInfo participant,bool isConnected){
        if(currentParticipants.ContainsKey(participant.PlayerId)){
            if(currentParticipants[participant.PlayerId].isConnected == true){
                if(isConnected == false){
                    currentParticipants[participant.PlayerId].isConnected = isConnected;
                    OnParticipantLeft(participant.PlayerId);
                }
            }else if(currentParticipants[participant.PlayerId].isConnected == false){
                if(isConnected == true){
                    currentParticipants[participant.PlayerId].isConnected = isConnected;
                }   
            }
        }
    }
    private void HandleLocalPlayerLeftRoom(){
        OnLocalPlayerLeft();
    }    
    /// <summary>
    /// Only matters while Running, and the pause length is measured with CommonDateTime at both
    /// ends. Example: a 3 s pause gives 30,000,000 ticks, or 3.0 s, which is over the 2 s limit, so
    /// the player exits.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus){
        if(currentStep != Step.Running){
            return;
        }
        if(pauseStatus){
            localPlayerPaused = true;
            localPlayerPausingTicks = CommonDateTime.Ticks;
        }else{
            localPlayerPaused = false;

            var suspendTime = CommonDateTime.Ticks - localPlayerPausingTicks;

            if((float)suspendTime / TimeSpan.TicksPerSecond > PAUSING_LIMIT_TIME){
                // quit if wait too much
                ExitRoom();
            }
        }
    }
    /// <summary>
    /// Adds the frame time to every remote player's silence timer. A player whose timer exceeds 3 s
    /// in Running, or 20 s otherwise, is marked disconnected. The player stays in
    /// currentParticipants, so the count checks still include it.
    /// </summary>
    private void UpdateParticipantsWaitingTime(float time){
        foreach(var current in currentParticipants){
            string playerId = current.Key;
            PlayerData player = current.Value;
            player.waitingResponseTime += time;
            float limitTime = 0f;

            if(currentStep == Step.Running){
                limitTime = WAITING_LIMIT_TIME;
            }else{
                limitTime = PREPARING_LIMIT_TIME;
            }
            if(player.waitingResponseTime > limitTime){
                // The isConnected check keeps OnParticipantLeft from repeating each frame while
                // the timer keeps growing.
                if(player.isConnected){
                    player.isConnected = false;
                    OnParticipantLeft(playerId);                    
                }
            }
        }
    }
}
