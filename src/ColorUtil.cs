using System.Globalization;
using UnityEngine;

public static class ColorUtil
{
    /// <summary>
    /// "RRGGBB" (or "RRGGBBAA") as a colour; a string that is not hex gives black.
    /// </summary>
    public static Color HexToColor(this string hex)
    {
        uint value;
        if (!uint.TryParse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
        {
            return Color.black;
        }
        if (hex.TrimStart('#').Length <= 6)
        {
            value = (value << 8) | 0xFF;
        }
        return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }
}
