/*
 * Matching is simulated locally. JoinRTMLobby starts a one-second coroutine that creates an
 * opponent PlayerInfo with a random id and a persistent object carrying the fake opponent, then
 * raises the participant and match events. Sends serialize a DataFormat and pass the bytes to
 * MultiplayFakeClient from the local player to the opponent. Replies come back through
 * HandleSentDataReceived_Fake. LeaveRoom clears opponentInfo, which both marks an open room and
 * gates sends and new searches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Real-time matches. The network service is not rebuilt: a room is joined by the game's own
/// fake opponent (MultiplayBattlePlayer_Fake), and every message goes through the loopback
/// MultiplayFakeClient.
/// </summary>
public class MultiplayManager : MonoSingleton<MultiplayManager>
{
    /// <summary>
    /// Each event starts as an empty lambda, so invoking it before any handler is added does
    /// nothing instead of throwing.
    /// </summary>
    public static Action<List<GameCentersManager.PlayerInfo>> OnMatchStarted = (participants) => { };
    public static Action<GameCentersManager.PlayerInfo, bool> OnParticipantStateChanged = (participant, isConnected) => { };
    public static Action<GameCentersManager.PlayerInfo, byte[]> OnDataReceived = (participant, data) => { };
    public static Action OnLocalPlayerLeftRoom = () => { };
    public static Action<bool> OnConnectionSuccess = (success) => { };
    public static Action OnMatchFailed = () => { };

    public string roomStatusMessage = string.Empty;

    private const float matchingTime = 1.0f;
    /// <summary>
    /// Non-null exactly while a room is open: set when a match is made, cleared by LeaveRoom.
    /// </summary>
    private GameCentersManager.PlayerInfo opponentInfo;
    private MultiplayBattlePlayer_Fake opponent;
    private bool isSearching;

    void Awake()
    {
        // The manager outlives scene loads, like the opponent object made in Match.
        DontDestroyOnLoad(gameObject);
    }

    public void Connect()
    {
        MultiplayFakeClient.Instance.Init();
        roomStatusMessage = "Connected";
        OnConnectionSuccess(true);
    }

    /// <summary>
    /// Starts no second search while one is running or a room is open.
    /// </summary>
    public void JoinRTMLobby(int minPlayers, int maxPlayers, int group, int attributes)
    {
        // After LeaveRoom clears opponentInfo, a new search can start.
        if (isSearching || opponentInfo != null)
        {
            return;
        }
        isSearching = true;
        roomStatusMessage = "Searching for an opponent";
        StartCoroutine(Match());
    }

    IEnumerator Match()
    {
        yield return new WaitForSeconds(matchingTime);
        isSearching = false;
        opponentInfo = new GameCentersManager.PlayerInfo();
        // Random.Range with ints excludes the upper bound, so ids run from Fake:1000 to Fake:9998.
        opponentInfo.PlayerId = "Fake:" + UnityEngine.Random.Range(1000, 9999);
        opponentInfo.IsConnected = true;
        var go = new GameObject("MultiplayBattlePlayer_Fake");
        // The opponent survives scene changes until LeaveRoom destroys it.
        DontDestroyOnLoad(go);
        opponent = go.AddComponent<MultiplayBattlePlayer_Fake>();
        opponent.PlayerId = opponentInfo.PlayerId;
        roomStatusMessage = "Matched";
        // Listeners get the participant's connection before the match-started list.
        OnParticipantStateChanged(opponentInfo, true);
        OnMatchStarted(new List<GameCentersManager.PlayerInfo> { opponentInfo });
    }

    public MultiplayBattlePlayer_Fake Opponent
    {
        get { return opponent; }
    }

    public void SendReliableDataToAll(MultiplayMessageProtocol.DataFormat data)
    {
        if (opponentInfo == null)
        {
            return;
        }
        // The whole DataFormat is serialized. With no open room the message is dropped.
        MultiplayFakeClient.Instance.HandleSentDataReceived(
            GameCentersManager.Instance.LocalPlayerInfo, opponentInfo, BinarySerializer.Serialize(data));
    }

    public void SendUnreliableDataToAll(MultiplayMessageProtocol.DataFormat data)
    {
        // There is no separate unreliable channel, so both kinds take the same path.
        SendReliableDataToAll(data);
    }

    /// <summary>
    /// What the fake opponent sends arrives here, as from a participant of the room.
    /// </summary>
    public void HandleSentDataReceived_Fake(string senderId, byte[] data)
    {
        // Data from any other sender, or arriving after LeaveRoom, is ignored.
        if (opponentInfo != null && senderId == opponentInfo.PlayerId)
        {
            OnDataReceived(opponentInfo, data);
        }
    }

    public void LeaveRoom()
    {
        if (opponent != null)
        {
            Destroy(opponent.gameObject);
        }
        opponent = null;
        opponentInfo = null;
        roomStatusMessage = "Left the room";
        OnLocalPlayerLeftRoom();
    }
}
