/*
 * Acts as a scripted opponent on the local message bus. It listens to
 * MultiplayFakeClient.OnDataReceived and handles only messages addressed to its PlayerId. A
 * CoinToss message runs the handshake: it tosses its own coin, picks a stage if it became match
 * owner, then sends rating, car name, build data and ready. ReadyToStart hooks up both damage
 * managers, and the owner sends StartIn at once. During battle it streams its transform every
 * frame, and the owner alone decides the winner. Every outgoing message leaves after its own
 * random delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayBattlePlayer_Fake : MonoBehaviour {

    public enum State {
        None = -1,
        CoinToss = 0,
        SelectStage = 1,
        SendPlayerData = 2,
        ReadyToStart = 3,
        StartIn = 4,
        Finish = 5,
        ExitRoom = 6,
    }
    public State CurrentState = State.None;
    /// <summary>
    /// As match owner this clock runs clockTimeOffSec (10) seconds ahead of UTC. Otherwise it
    /// borrows the manager's shared clock. Every outgoing timestamp is taken from here.
    /// </summary>
    public DateTime WrongDateTime {
        get {
            if (isMatchOwner) {
                return DateTime.UtcNow.AddSeconds(clockTimeOffSec);
            } else {
                return MultiplayBattleManager.Instance.CommonDateTime;
            }
        }
    }
    public string PlayerId;
    public Transform PlayerTransform;
    public Transform LocalPlayerTransform;
    private MultiplayDamageManager damageManager;
    private MultiplayDamageManager localPlayerDamageManager;
    private int localPlayerCoinTossValue;
    private int playerHP;
    private bool isMatchOwner;
    private bool isInBattle;
    private bool isFinished;
    private bool isExit;
    private string winnerPlayerId = string.Empty;
    private long clockTimeOffSec = 10;

    void Start()
    {
    }

    void Update()
    {
        if (isExit) {
            return;
        }
        // Only the owner judges the result, and isFinished makes it send Finish once. If the local
        // player is dead, this fake player wins. If the fake player is dead, the local player
        // wins. Otherwise, on timeout, the scene picks the winner. Both damage managers come from
        // the ReadyToStart handling, which runs before isInBattle is set.
        if (isInBattle && isMatchOwner && !isFinished) {
            if (localPlayerDamageManager.IsDead) {
                winnerPlayerId = PlayerId;
                isFinished = true;
                SendFinish();
            } else if (damageManager.IsDead) {
                winnerPlayerId = MultiplayBattleManager.Instance.LocalPlayerInfo.PlayerId;
                isFinished = true;
                SendFinish();
            } else if (BattleSceneController.Instance.RemainingTime <= 0f) {
                // timeouted.
                winnerPlayerId = BattleSceneController.Instance.GetWinnerPlayerId();
                isFinished = true;
                SendFinish();
            }
        }

        // Each frame schedules one more delayed transform message until the battle finishes.
        if (isInBattle && !isFinished) {
            SendPlayerTransform();
        }
    }

    void OnEnable()
    {
        MultiplayFakeClient.OnDataReceived += HandleDataReceived;
    }

    void OnDisable()
    {
        MultiplayFakeClient.OnDataReceived -= HandleDataReceived;
    }

    private void HandleDataReceived(string senderId, string receiverId, byte[] data)
    {
        if (isExit) {
            return;
        }
        // The payload is decoded before the receiver check, so messages meant for other players
        // are decoded as well.
        var dataFormat = (MultiplayMessageProtocol.DataFormat)BinarySerializer.Deserialize(data);
        if (receiverId != PlayerId) {
            Debug.Log(receiverId + " is not " + PlayerId);
            return;
        }

        switch ((MultiplayMessageHeaderEvent)dataFormat.EventId) {
        case MultiplayMessageHeaderEvent.CoinToss:
            // The body carries the local player's toss value. DoCoinToss must run before the owner
            // check, because it sets isMatchOwner.
            localPlayerCoinTossValue = (int)BinarySerializer.Deserialize(dataFormat.Body);
            DoCoinToss();
            if (isMatchOwner) {
                SelectStage();
            }

            SendPlayerRating();
            SendCarName();
            SendBuildData();
            SendReady();
            break;
        case MultiplayMessageHeaderEvent.SelectStage:
            break;
        case MultiplayMessageHeaderEvent.SendPlayerData:
            break;
        case MultiplayMessageHeaderEvent.ReadyToStart:
            // Damage hookup waits until ReadyToStart, when the transforms are assigned. playerHP
            // starts from the damage manager's HP, and HandleAppliedDamage then lowers it.
            if (PlayerTransform) {
                damageManager = PlayerTransform.GetComponent<MultiplayDamageManager>();
                playerHP = damageManager.HP;
                damageManager.OnAppliedDamage += HandleAppliedDamage;
            }
            if (LocalPlayerTransform) {
                localPlayerDamageManager = LocalPlayerTransform.GetComponent<MultiplayDamageManager>();
            }
            // The owner enters battle as soon as it sends StartIn. A non-owner waits for the
            // StartIn case below.
            if (isMatchOwner) {
                SendStartIn();
                isInBattle = true;
            }
            break;
        case MultiplayMessageHeaderEvent.StartIn:
            isInBattle = true;
            break;
        case MultiplayMessageHeaderEvent.PlayerTransform:
            break;
        case MultiplayMessageHeaderEvent.Finish:
            // A Finish from the other side stops both outcome checks and transform streaming.
            isFinished = true;
            break;
        }
    }

    private void SendData(MultiplayMessageProtocol.DataFormat dataFormat)
    {
        StartCoroutine(_SendData(dataFormat));
    }

    private IEnumerator _SendData(MultiplayMessageProtocol.DataFormat dataFormat)
    {
        // dirty, but is necessary for time synchronization
        var fluctuation = UnityEngine.Random.value * 1.0f;
        // Delays fall anywhere from 0 to 1 second, so messages queued in the same frame can be
        // sent in a different order than they were queued.
        yield return new WaitForSeconds(fluctuation);

        MultiplayFakeClient.Instance.SendReliableDataToAll(PlayerId, dataFormat);
    }

    private void DoCoinToss()
    {
        var coinTossValue = MultiplayBattleManager.Instance.GetRandomValue();
        // Ownership needs a strictly greater value. For example, 7 against 5 makes this player
        // owner, while a tie of 5 and 5 leaves it non-owner.
        if (coinTossValue > localPlayerCoinTossValue) {
            isMatchOwner = true;
        }
        Debug.Log("FakePlayer:" + PlayerId + " did CoinTss" + coinTossValue);
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.CoinToss, coinTossValue);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void SendCarName() {
        // The first stored build is always used as this player's car.
        var car = BuildDataDataManager.Instance.GetAll()[0];
        var carName = car.name;
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SendCarName, carName);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void SendPlayerRating()
    {
        var onlineMedal = StatsDataManager.Instance.GetOnlineMedal();
        // The rating is a random fraction of the stored online medal count, passed through
        // MathUtil.TruncateInt with 1.
        var rating = MathUtil.TruncateInt((UnityEngine.Random.value * onlineMedal), 1);
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SendPlayerRating, rating);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void SendBuildData()
    {
        Debug.Log("FakePlayer:" + PlayerId + " sent player data");
        var car = BuildDataDataManager.Instance.GetAll()[0];
        var buildData = car.data;
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SendPlayerData, buildData);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void SelectStage()
    {
        var fields = BattleSceneConfig.GetAllFields();
        // Random.Range with integer bounds excludes the maximum, so any index from 0 to Count - 1
        // can be picked.
        var selectedIndex = UnityEngine.Random.Range(0, fields.Count);
        var stage = fields[selectedIndex];
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.SelectStage, stage);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void SendReady()
    {
        Debug.Log("FakePlayer:" + PlayerId + " ready");
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.ReadyToStart, true);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void SendStartIn()
    {
        // The start is 5 seconds past this player's clock, which for an owner is itself 10 seconds
        // ahead of UTC.
        var startTimestamp = WrongDateTime.AddSeconds(5.0f).Ticks;
        Debug.Log("FakePlayer:" + PlayerId + " send startIn");
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.StartIn, startTimestamp);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void SendPlayerTransform()
    {
        if (PlayerTransform == null) {
            return;
        }

        var allStatus = MultiplayBattleManager.PlayerStatus.None;
        // Machinegun fire is always flagged, so the receiver sees it firing continuously. The
        // input axis is zero, and HP is the locally tracked playerHP.
        FlagsUtil.Set(ref allStatus, MultiplayBattleManager.PlayerStatus.FiringMachinegun);
        var body = new MultiplayMessageBodyTypeRigidboyTransform(PlayerTransform, Vector2.zero, (int)allStatus, playerHP);
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.PlayerTransform, (IMultiplayMessageBodyType)body);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void SendFinish()
    {
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.Finish, winnerPlayerId);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }

    private void OperatePlayerTransform()
    {
    }

    private void HandleAppliedDamage(int damage)
    {
        // Damage reported by the opponent's damage manager is subtracted with no lower clamp, so
        // playerHP can drop below zero.
        playerHP = playerHP - damage;
    }

    private void HandlePlayerAppliedDamage(int damage)
    {
    }

    private void ExitRoom()
    {
        // The early return sends ExitRoom at most once. Once isExit is set, Update and
        // HandleDataReceived return immediately.
        if (isExit) {
            return;
        }
        isExit = true;
        var dataFormat = new MultiplayMessageProtocol.DataFormat((int)MultiplayMessageHeaderEvent.ExitRoom);
        dataFormat.Timestamp = WrongDateTime.Ticks;
        SendData(dataFormat);
    }
}
