// Stand-in for Unity Standard Assets' CrossPlatformInput: axes and buttons that the player sets
// with its axis and press commands.
using System.Collections.Generic;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttons = new HashSet<string>();

        public static void SetAxis(string name, float value) { axes[name] = value; }
        public static void SetButtonDown(string name) { buttons.Add(name); }
        public static void SetButtonUp(string name) { buttons.Remove(name); }

        public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
        public static bool GetButton(string name) { return buttons.Contains(name); }
    }
}
