using System;

/// <summary>
/// A player's HP after a hit, and the damage of that hit.
/// </summary>
[Serializable]
public class MultiplayMessageBodyTypePlayerStatus : IMultiplayMessageBodyType
{
    public string PlayerId;
    public int HP;
    public int Damage;

    public MultiplayMessageBodyTypePlayerStatus(string playerId, int hp, int damage)
    {
        PlayerId = playerId;
        HP = hp;
        Damage = damage;
    }
}
