/*
 * Saves a per-block stock count as an int in PreviewLabs PlayerPrefs under "InventoryItemStock_"
 * plus the block id. Each overload pair takes either a Block or its id string and builds the same
 * key, so both reach one counter. Every write is flushed at once, and a missing key reads as 0.
 */
using UnityEngine;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class InventoryItemStockDao : AbstractDao<InventoryItemStockDao>
{
    public const string KeyPrefix = "InventoryItemStock_";

	public InventoryItemStockDao ()
	{
	
	}
    
    protected override void Awake()
    {
        base.Awake();
    }
    
    /// <summary>
    /// 指定したRegistItemのストック数を返す
    /// </summary>
    public int Get(Block block)
    {
        string key = GenKey(block);

        return PlayerPrefs.GetInt(key, 0);
    }
    public int Get(string blockId)
    {
        string key = GenKey(blockId);

        return PlayerPrefs.GetInt(key, 0);
    }
    
    public int Increase(Block block, int value)
    {
        string key = GenKey(block);
        int num = Get(block);

        // Any value is added as given, negative values included, and the new count is returned.
        num += value;
        
        PlayerPrefs.SetInt(key, num);
        PlayerPrefs.Flush();

        return num;

    }
    public int Increase(string blockId, int value)
    {
        string key = GenKey(blockId);
        int num = Get(blockId);

        num += value;

        PlayerPrefs.SetInt(key, num);
        PlayerPrefs.Flush();

        return num;

    }
    
    public int Consume(Block block, int value)
    {
        string key = GenKey(block);
        int num = PlayerPrefs.GetInt(key, 0);
        
        // Too little stock throws UnityException and leaves the stored count unchanged; on success
        // the remaining count is saved and returned.
        if(num >= value)
        {
            num -= value;
            PlayerPrefs.SetInt(key, num);
            PlayerPrefs.Flush();
        }
        else
        {
            throw new UnityException("Can't consume");
        }
        
        return num;
    }
    public int Consume(string blockId, int value)
    {
        string key = GenKey(blockId);
        int num = PlayerPrefs.GetInt(key, 0);
        
        if(num >= value)
        {
            num -= value;
            PlayerPrefs.SetInt(key, num);
            PlayerPrefs.Flush();
        }
        else
        {
            throw new UnityException("Can't consume");
        }
        
        return num;
    }
    
    public void Set(string blockId, int value)
    {
        string key = GenKey(blockId);
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Flush();

    }
    
    public void Remove(Block block)
    {
        string key = GenKey(block);
        // Resets the count to 0 rather than deleting the key; Get returns 0 either way.
        PlayerPrefs.SetInt(key, 0);
        PlayerPrefs.Flush();

    }

    private string GenKey(Block block)
    {
        // A block with id "A1" maps to the key "InventoryItemStock_A1".
        return KeyPrefix + block.id;
    }

    private string GenKey(string blockId)
    {
        return KeyPrefix + blockId;
    }
}
