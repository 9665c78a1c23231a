// Stand-in for Unity's small engine services: Color, Time, Debug, Application (scene loads, data
// folders and reachability from settings), Resources (files under Resources/ and the prefabs the
// player registers), assets, Screen, Input and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color green { get { return new Color(0, 1, 0, 1); } }
        public static Color blue { get { return new Color(0, 0, 1, 1); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1); } }
        public static Color grey { get { return gray; } }
        public static Color cyan { get { return new Color(0, 1, 1, 1); } }
        public static Color magenta { get { return new Color(1, 0, 1, 1); } }
        public static Color clear { get { return new Color(0, 0, 0, 0); } }
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        public static Color operator *(Color c, float f) { return new Color(c.r * f, c.g * f, c.b * f, c.a * f); }
        public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
        public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
        public static bool operator ==(Color a, Color b) { return Math.Abs(a.r - b.r) < 1e-5f && Math.Abs(a.g - b.g) < 1e-5f && Math.Abs(a.b - b.b) < 1e-5f && Math.Abs(a.a - b.a) < 1e-5f; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        public override bool Equals(object o) { return o is Color c && this == c; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color32(Color c)
        {
            return new Color32(To(c.r), To(c.g), To(c.b), To(c.a));
        }
        static byte To(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// This is Engine.Step times timeScale, the same every frame, whereas Unity uses the
        /// measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return Engine.Step * timeScale; } }
        public static float fixedDeltaTime { get; set; } = Engine.Step;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Both properties give time here, whereas in Unity realtimeSinceStartup counts real
        /// seconds regardless of timeScale and timeSinceLevelLoad restarts at each scene load.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static float timeSinceLevelLoad { get { return time; } }
        public static float unscaledDeltaTime { get { return Engine.Step; } }
        public static int frameCount { get { return Engine.FrameCount; } }
    }

    public static class Debug
    {
        /// <summary>Where log lines go; the player prints them as they come.</summary>
        public static Action<string> Sink = line => Console.WriteLine(line);
        public static void Log(object message) { Sink(Convert.ToString(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Sink("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Sink("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Sink("Exception: " + e); }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c) { }
        public static void Break() { }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }
        /// <summary>
        /// Always 0 here, whereas Unity gives the build index of the loaded scene.
        /// </summary>
        public static int loadedLevel { get { return 0; } }

        /// <summary>The data folder: the setting UNITY_DATA_PATH, else ./data.</summary>
        public static string persistentDataPath
        {
            get { return Folder(Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "data")); }
        }

        public static string temporaryCachePath { get { return Folder(Path.Combine(persistentDataPath, "cache")); } }

        public static string dataPath { get { return AppContext.BaseDirectory; } }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        static string Folder(string path) { Directory.CreateDirectory(path); return path; }

        /// <summary>The setting UNITY_NETWORK=off makes the network unreachable.</summary>
        public static NetworkReachability internetReachability
        {
            get { return Environment.GetEnvironmentVariable("UNITY_NETWORK") == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static string version { get { return "1.1.1"; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        public static bool isQuitting { get; internal set; }

        public static void LoadLevel(string name) { Engine.LoadLevel(name); }

        /// <summary>
        /// This only writes a log line, whereas Unity opens the address in the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Sink("OpenURL: " + url); }

        public static void Quit()
        {
            // The program keeps running after this, whereas Unity's Quit closes the player.
            isQuitting = true;
            Debug.Sink("Application.Quit");
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml", ".html" };
        static readonly string[] imageExtensions = { ".png", ".jpg" };

        /// <summary>Folder of the resource files: Resources/ beside the program.</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Registers a prefab (an asset) under a path, as the player does.</summary>
        public static void Register(string path, Object asset) { registered[path] = asset; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            // A registered path hides any file of that path; another type, or a GameObject lacking
            // the asked-for component, gives null.
            if (registered.TryGetValue(path, out var asset))
            {
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                return null;
            }
            var file = Path.Combine(Root, path);
            if (type == typeof(Object) || typeof(TextAsset).IsAssignableFrom(type))
                foreach (var ext in textExtensions)
                    if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) };
            if (type == typeof(Object) || typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite))
                foreach (var ext in imageExtensions)
                    if (File.Exists(file + ext))
                    {
                        var tex = new Texture2D(1, 1) { name = Path.GetFileName(path) };
                        tex.LoadImage(File.ReadAllBytes(file + ext));
                        return type == typeof(Sprite) ? (Object)Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero) : tex;
                    }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            // Only files on disk are listed here, not prefabs given to Register.
            return Directory.GetFiles(dir).Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f))))
                .Where(o => o != null).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(byte[] data) { this.data = data; }
        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    /// <summary>A picture that holds only its size and its encoded bytes; nothing is drawn.</summary>
    public class Texture2D : Texture
    {
        byte[] encoded = new byte[0];
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public bool LoadImage(byte[] data)
        {
            encoded = data ?? new byte[0];
            // Only PNG data sets the size, read from its header; other data keeps the
            // constructor's size, whereas Unity decodes both PNG and JPG.
            if (encoded.Length > 24 && encoded[0] == 0x89 && encoded[1] == (byte)'P')
            {
                width = encoded[16] << 24 | encoded[17] << 16 | encoded[18] << 8 | encoded[19];
                height = encoded[20] << 24 | encoded[21] << 16 | encoded[22] << 8 | encoded[23];
            }
            // Always true here, whereas Unity returns false when the data cannot be loaded as an
            // image.
            return true;
        }
        /// <summary>
        /// This gives back the last loaded bytes unchanged, JPG ones too, or else the blank PNG, so
        /// pixel changes never show, unlike Unity.
        /// </summary>
        public byte[] EncodeToPNG() { return encoded.Length > 0 ? encoded : BlankPng; }
        public byte[] EncodeToJPG() { return EncodeToPNG(); }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void SetPixel(int x, int y, Color c) { }
        /// <summary>
        /// Always white here, and the pixel calls around it do nothing, whereas Unity reads and
        /// writes real pixel data.
        /// </summary>
        public Color GetPixel(int x, int y) { return Color.white; }
        public void Apply() { }
        public void Resize(int w, int h) { width = w; height = h; }

        /// <summary>A 1x1 white PNG: the blank picture of this stand-in.</summary>
        public static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped here, whereas Unity keeps it as the sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1136;
        public static int height { get; set; } = 640;
        /// <summary>
        /// A fixed value here, whereas Unity reports the display's density.
        /// </summary>
        public static float dpi { get { return 326f; } }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Alpha1 = 49, A = 97, B = 98, D = 100, S = 115, W = 119, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Mouse0 = 323 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>Keys, axes and touches that the player sets for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static void PressKey(KeyCode key) { keysDown.Add(key); }
        public static void SetAxis(string name, float value) { axes[name] = value; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// True only in the frame the player pressed the key, since EndFrame clears it, whereas
        /// Unity's GetKey stays true while the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Always false, as are the mouse buttons and touchCount, whereas Unity reports real key
        /// releases, clicks and touches.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static float GetAxis(string name) { return axes.TryGetValue(name, out var v) ? v : 0f; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return 0; } }
        internal static void EndFrame() { keysDown.Clear(); }
        internal static void Reset() { keysDown.Clear(); axes.Clear(); }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int l) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int a, int b) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string m) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string m) { } }
    public class PropertyAttribute : Attribute { }
}
