/*
 * One posted car in the gallery: its texts, links, prices, counters and the car's measures, filled
 * from the server's JSON by field name.
 */
using System;

/// <summary>
/// A car posted to the gallery, as the gallery server lists it.
/// </summary>
[Serializable]
public class CraftDataItem
{
    public string id = string.Empty;
    public string title = string.Empty;
    public string description = string.Empty;
    public string thumbnailUrl = string.Empty;
    public string contentUrl = string.Empty;
    public string url = string.Empty;
    /// <summary>
    /// A field missing from the JSON keeps its initial value here: an empty string, "1.0" for
    /// appVersion, or zero and false.
    /// </summary>
    public string appVersion = "1.0";
    public long costMoney;
    public long costGold;
    public int totalBookmarks;
    public int totalDownloads;
    public float weight;
    public float length;
    public float width;
    public float height;
    public float offense;
    public float defense;
    public float toughness;
    public float thrust;
    public float output;
    public bool isSale;
    public bool isDeleted;
}
