/// <summary>
/// Holds the app's bundle identifier and version string as static fields.
/// </summary>
public class CurrentBundleVersion {
    public static readonly string bundleIdentifier = "com.dordevo.battlecarcraft";
    public static string version = "1.1.1";
}
