/// <summary>
/// What a multiplay message is about. The numbers are part of the protocol.
/// </summary>
public enum MultiplayMessageHeaderEvent
{
    None = 0,
    CoinToss = 1,
    SelectStage = 3,
    SendPlayerRating = 4,
    SendCarName = 5,
    SendPlayerData = 6,
    SendSharedData = 7,
    ReadyToStart = 8,
    StartIn = 9,
    PlayerStatus = 10,
    PlayerTransform = 11,
    OpenFireMachinegun = 12,
    StopFireMachinegun = 13,
    OpenFireRocket = 14,
    StopFireRocket = 15,
    ApplyDamage = 16,
    TakenDamage = 17,
    Finish = 21,
    ExitRoom = 22,
}
