using UnityEngine;

using PreviewLabs;

/// <summary>
/// Keeps the player's gem balance as a long under the key "Gem". Increase adds to it and Consume
/// subtracts from it, and each flushes and returns the new balance.
/// </summary>
public class GemDao : AbstractDao<GemDao> {

    public const string GemKey = "Gem";

    override protected void Awake() {
        base.Awake();
    }
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public long Get()
    {
        return PreviewLabs.PlayerPrefs.GetLong(GemKey, 0);
    }

    public long Increase(long value)
    {
        long gem = PreviewLabs.PlayerPrefs.GetLong(GemKey, 0);
        gem += value;
        PreviewLabs.PlayerPrefs.SetLong(GemKey, gem);
        PreviewLabs.PlayerPrefs.Flush();
        return gem;
    }

    public long Consume(long value)
    {
        long gem = PreviewLabs.PlayerPrefs.GetLong(GemKey, 0);
        // A shortfall throws and leaves the stored balance as it was: with 5 gems, consuming 8
        // throws, while consuming 5 leaves 0.
        if (gem >= value) {
            gem -= value;
            PreviewLabs.PlayerPrefs.SetLong(GemKey, gem);
            PreviewLabs.PlayerPrefs.Flush();
        } else {
            throw new UnityException("Can't consume because of lacking of money");
        }
        return gem;
    }

}
