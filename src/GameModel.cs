using SimpleJSON;

/// <summary>
/// Data parsed once and shared by every car that CarCreator dresses.
/// </summary>
public static class GameModel
{
    public static JSONNode spoilersJSONNode;
}
