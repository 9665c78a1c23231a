using System;

/// <summary>
/// Version strings such as "1.1.1". A maintenance version carries a fourth number above zero
/// ("1.1.1.1"): a fix release that is not counted as an update.
/// </summary>
public static class VersionUtil
{
    public static bool IsMaintananceVersion(string version)
    {
        Version parsed;
        if (!Version.TryParse(version, out parsed))
        {
            return false;
        }
        return parsed.Revision > 0;
    }
}
