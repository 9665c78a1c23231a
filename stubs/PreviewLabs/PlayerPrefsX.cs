// Replacement for the PlayerPrefsX array helper: colour arrays kept as text in PreviewLabs
// PlayerPrefs.
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace PreviewLabs
{
    public static class PlayerPrefsX
    {
        public static void SetColorArray(string key, Color[] colors)
        {
            PlayerPrefs.SetString(key, string.Join(";", colors.Select(c => string.Join(",",
                new[] { c.r, c.g, c.b, c.a }.Select(f => f.ToString("R", CultureInfo.InvariantCulture))))));
        }

        /// <summary>An empty array for a missing key.</summary>
        public static Color[] GetColorArray(string key)
        {
            var text = PlayerPrefs.GetString(key, "");
            if (text.Length == 0) return new Color[0];
            return text.Split(';').Select(s =>
            {
                var f = s.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                return new Color(f[0], f[1], f[2], f[3]);
            }).ToArray();
        }
    }
}
