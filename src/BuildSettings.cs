using UnityEngine;

/// <summary>
/// The car the Build scene opens, handed on from the Menu; kept across scenes like BattleSettings.
/// </summary>
public class BuildSettings : MonoSingleton<BuildSettings>
{
    public bool isNew;

    public CarEntity playerCarEntity;

    void Awake()
    {
        if (BuildSettings.Instance == this)
        {
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public bool HasData()
    {
        return playerCarEntity != null;
    }

    public void Reset()
    {
        isNew = false;
        playerCarEntity = null;
    }
}
