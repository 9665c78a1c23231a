// Stand-in for Unity's immediate-mode GUI: each OnGUI call records its labels and buttons, so the
// player can list them and press a button by its label on the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle { }
    public class GUILayoutOption { }
    public class GUIContent { public string text; public GUIContent(string text) { this.text = text; } }

    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();
        internal static readonly List<string> buttons = new List<string>();
        static readonly HashSet<string> pressed = new HashSet<string>();
        static int recordedFrame = -1;

        /// <summary>Labels and buttons drawn in the last frame.</summary>
        public static IReadOnlyList<string> Labels { get { return labels; } }
        public static IReadOnlyList<string> Buttons { get { return buttons; } }

        /// <summary>Presses the IMGUI button with this label in the next OnGUI.</summary>
        public static void Press(string label) { pressed.Add(label); }

        static void Record()
        {
            if (recordedFrame == Time.frameCount) return;
            recordedFrame = Time.frameCount;
            labels.Clear();
            buttons.Clear();
        }

        internal static void Label(string text) { Record(); labels.Add(text); }

        internal static bool Button(string text)
        {
            Record();
            buttons.Add(text);
            return pressed.Remove(text);
        }

        public static bool Button(Rect position, string text) { return Button(text); }
        public static void Label(Rect position, string text) { Label(text); }
        public static Color color { get; set; }
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(text); }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(text); }
        public static void BeginArea(Rect area) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 position, params GUILayoutOption[] options) { return position; }
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float h) { return new GUILayoutOption(); }
    }
}
