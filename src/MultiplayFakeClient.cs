/*
 * In-process message bus for offline play. Sends are handed to MultiplayManager's fake receive
 * handler, and inbound messages are broadcast to every OnDataReceived subscriber along with sender
 * and receiver ids. Awake keeps the singleton instance across scene loads and destroys duplicates.
 */
using System;
using UnityEngine;

public class MultiplayFakeClient : MonoSingleton<MultiplayFakeClient> {

    /// <summary>
    /// This delegate is static and starts empty, so invoking it is safe with no subscribers. It
    /// outlives scene objects, so they must unsubscribe themselves.
    /// </summary>
    static public Action<string, string, byte[]> OnDataReceived = delegate (string senderId, string receiverId, byte[] data) {
    };

    void Awake()
    {
        if (MultiplayFakeClient.Instance == this) {
            DontDestroyOnLoad(this);
        } else {
            Destroy(gameObject);
        }
    }

    public void Init()
    {
    }

    public void SendReliableDataToAll(string senderId, byte[] data)
    {
        MultiplayManager.Instance.HandleSentDataReceived_Fake(senderId, data);
    }

    public void SendReliableDataToAll(string senderId, MultiplayMessageProtocol.DataFormat dataFormat)
    {
        var data = BinarySerializer.Serialize(dataFormat);
        SendReliableDataToAll(senderId, data);
    }

    public void SendUnReliableDataToAll(string senderId, byte[] data)
    {
        // Unreliable sends take the same path as reliable ones.
        SendReliableDataToAll(senderId, data);
    }

    public void HandleSentDataReceived(GameCentersManager.PlayerInfo sender,
                                       GameCentersManager.PlayerInfo receiver,
                                       byte[] data)
    {
        OnDataReceived(sender.PlayerId, receiver.PlayerId, data);
    }

    public void HandleSentDataReceived(string senderId, string receiverId, byte[] data)
    {
        OnDataReceived(senderId, receiverId, data);
    }
}
