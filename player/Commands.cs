// Turns typed commands into what a person does on the screen: clicks, typing, slides, taps,
// drags, keys, and a look at what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace Player
{
    /// <summary>
    /// Each typed line becomes a verb and its arguments. Run acts on the screen's components or on
    /// input, and Execute then lets frames pass so the game reacts before the next line.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Returned by help and appended to the error for an unknown verb.
        /// </summary>
        public const string Help = "click NAME[#N] | type NAME TEXT | slide NAME VALUE | tap X Y | drag X1 Y1 X2 Y2 | key NAME | axis NAME VALUE | press NAME | wait SECONDS | look | quit";

        /// <summary>Runs a command and the frames after it (none after a look, which changes nothing);
        /// returns what it has to say.</summary>
        public string Execute(string line)
        {
            var trimmed = line.Trim();
            // drag and tap split on every space because all their arguments are numbers. Other
            // lines split into at most three parts, so the last argument keeps its spaces: "type
            // Name hello world" gives Name and "hello world".
            var parts = trimmed.StartsWith("drag") || trimmed.StartsWith("tap")
                ? trimmed.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                : trimmed.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank line returns an empty reply and runs no frames.
            if (parts.Length == 0) return "";
            string result;
            try
            {
                result = Run(parts[0], parts.Skip(1).ToArray());
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                return e.Message;
            }
            if (parts[0] != "look") Settle();
            return result;
        }

        string Run(string verb, string[] args)
        {
            switch (verb)
            {
                case "look": return Look();
                case "help": return Help;
                // The arguments are rejoined, so a button name or label with spaces, split apart
                // above, matches whole.
                case "click": Click(string.Join(" ", args)); return "";
                // The text is optional; "type Name" alone types the empty string.
                case "type": Type(args[0], args.Length > 1 ? args[1] : ""); return "";
                // The value is set directly rather than dragged, and the slider must be uncovered,
                // as for a click.
                case "slide": Uncovered(Find<Slider>(args[0])).value = Number(args[1]); return "";
                // The key name is parsed ignoring case, and one frame runs while the key is
                // pressed, before the settle.
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), args[0], true)); Engine.Frame(); return "";
                case "tap": Drag(new Vector2(Number(args[0]), Number(args[1])), new Vector2(Number(args[0]), Number(args[1]))); return "";
                case "drag": Drag(new Vector2(Number(args[0]), Number(args[1])), new Vector2(Number(args[2]), Number(args[3]))); return "";
                case "axis":
                    var words = string.Join(" ", args);
                    // The axis name may hold spaces, so the value is the last word: "axis Mouse X
                    // 0.5" gives the name "Mouse X" and 0.5. With no space, Substring(0, -1)
                    // throws an ArgumentOutOfRangeException, which Execute returns as text because
                    // it is an ArgumentException.
                    var name = words.Substring(0, words.LastIndexOf(' '));
                    var value = Number(words.Substring(name.Length + 1));
                    // The value is set on both inputs, so scripts reading either
                    // CrossPlatformInputManager or Input see the same value.
                    CrossPlatformInputManager.SetAxis(name, value);
                    Input.SetAxis(name, value);
                    return "";
                case "press": Press(args[0]); return "";
                // Runs the given seconds of frames; Execute's settle then adds half a second more.
                case "wait": Engine.Run(Number(args[0])); return "";
                default: throw new ArgumentException("Unknown command '" + verb + "'. " + Help);
            }
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same whatever the machine's locale.
        /// </summary>
        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>Runs frames until a scene load or a short wait has settled.</summary>
        public void Settle()
        {
            // Program calls this once after the first scene is built; Execute and Press call it
            // after commands.
            Engine.Run(0.5f);
        }

        /// <summary>A finger on the scene from one point to another, moving a few pixels a frame; a tap
        /// when both are the same. Touching the scene leaves any selected UI element. As on a phone,
        /// the finger's movement each frame also moves the "Mouse X" and "Mouse Y" axes (a tenth of
        /// its pixels, Unity's default sensitivity), and they go back to 0 when it lifts.</summary>
        public void Drag(Vector2 from, Vector2 to)
        {
            EventSystem.current.SetSelectedGameObject(null);
            TouchScript.TouchManager.Begin(from);
            Engine.Frame();
            // One step for every 8 pixels, rounded up. From (0, 0) to (100, 0) is 100 / 8 = 12.5,
            // so 13 steps of about 7.7 pixels, each setting "Mouse X" to about 0.77. A tap has 0
            // steps, so it is Begin, one frame, then End.
            int steps = Mathf.CeilToInt(Vector2.Distance(from, to) / 8f);
            for (int i = 1; i <= steps; i++)
            {
                // The last step has i equal to steps, so the finger ends exactly on the target
                // point.
                TouchScript.TouchManager.Move(Vector2.Lerp(from, to, (float)i / steps));
                Input.SetAxis("Mouse X", (to.x - from.x) / steps * 0.1f);
                Input.SetAxis("Mouse Y", (to.y - from.y) / steps * 0.1f);
                Engine.Frame();
            }
            Input.SetAxis("Mouse X", 0f);
            Input.SetAxis("Mouse Y", 0f);
            // No frame runs after the lift here; Execute's settle supplies the frames that see it.
            TouchScript.TouchManager.End();
        }

        /// <summary>Holds a button down for the frames that follow the command.</summary>
        void Press(string name)
        {
            // The button stays down for the whole half-second settle, and the settle Execute runs
            // afterwards is the first to see it up.
            CrossPlatformInputManager.SetButtonDown(name);
            Settle();
            CrossPlatformInputManager.SetButtonUp(name);
        }

        public void Click(string name)
        {
            // Immediate-mode GUI buttons are checked first, by exact name only, and they skip the
            // covered and interactable checks.
            if (GUI.Buttons.Contains(name))
            {
                GUI.Press(name);
                return;
            }
            var button = Uncovered(Find<Button>(name));
            if (!button.interactable) throw new ArgumentException(name + " is not interactable");
            button.Press();
        }

        void Type(string name, string text)
        {
            var field = Uncovered(Find<InputField>(name));
            if (!field.interactable) throw new ArgumentException(name + " is not interactable");
            field.Type(text);
        }

        /// <summary>The open alert or input panel drawn last covers the screen: only its own elements take input.</summary>
        static T Uncovered<T>(T element) where T : Component
        {
            // The last alert or input panel among the enabled behaviours counts as the top one.
            // IsChildOf is also true for the panel itself, so anything inside the panel still
            // works, while any other element raises an error naming what covers it.
            var panel = Active<MonoBehaviour>().LastOrDefault(c => c is UIAlertPanel || c is UIInputPanel);
            if (panel != null && !element.transform.IsChildOf(panel.transform))
                throw new ArgumentException(Name(element) + " is covered by the open " + (panel is UIAlertPanel ? "alert" : "input panel"));
            return element;
        }

        /// <summary>The active element of that name (or path end, or, for a button, the words on it)
        /// that is drawn last, as a tap would hit; NAME#N takes the Nth of them.</summary>
        public static T Find<T>(string name) where T : Component
        {
            int index = 0;
            var hash = name.LastIndexOf('#');
            // The "#N" suffix counts only when '#' is not the first character and the rest is a
            // whole number. Otherwise the whole string is the name: "Item#2" means the second
            // Item, while "#2" is looked up as it stands.
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index)) name = name.Substring(0, hash);
            // An element matches by its name without "(Clone)", by the end of its path, or, for a
            // button, by the exact text of any of its labels.
            var matches = Active<T>().Where(c => Name(c) == name || Path(c.transform).EndsWith("/" + name)
                || (c is Button && c.GetComponentsInChildren<Text>().Any(t => t.text == name))).ToList();
            // With 2 matches, "#3" is an error, while "#0" and no suffix both take the last match.
            if (matches.Count == 0 || index > matches.Count) throw new ArgumentException("No " + typeof(T).Name + " named " + name + " on screen");
            // N counts from 1, in the order Active finds the elements.
            return index > 0 ? matches[index - 1] : matches[matches.Count - 1];
        }

        static IEnumerable<T> Active<T>() where T : Component
        {
            // Walks every root object and its children. GetComponentsInChildren leaves out
            // inactive objects, disabled behaviours are dropped, and components that are not
            // behaviours pass.
            return UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null)
                .SelectMany(g => g.GetComponentsInChildren<T>()).Where(c => !(c is Behaviour b) || b.enabled);
        }

        /// <summary>
        /// Builds a path such as "Canvas/ShopPanel/CloseButton". Find compares it with "/" plus the
        /// name, so a partial path like "ShopPanel/CloseButton" picks out one of several buttons
        /// with the same name.
        /// </summary>
        static string Path(Transform t) { return t.parent == null ? Name(t) : Path(t.parent) + "/" + Name(t); }

        /// <summary>An object's name as a person reads it: copies drop Unity's "(Clone)".</summary>
        static string Name(Component c) { return c.name.Replace("(Clone)", ""); }

        static string Hex(Color c)
        {
            Color32 c32 = c;
            // Red, green and blue as six hex digits, with alpha dropped; white gives FFFFFF.
            return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
        }

        public string Look()
        {
            var s = new StringBuilder("Scene: " + Application.loadedLevelName + "\n");
            // Texts under a button are left out here because they appear as that button's label
            // below. Empty texts are skipped, and line breaks are shown as " / ".
            foreach (var text in Active<Text>().Where(t => t.GetComponentInParent<Button>() == null))
                if (text.text.Length > 0) s.Append("  text ").Append(Name(text)).Append(": ").Append(text.text.Replace("\n", " / ")).Append('\n');
            foreach (var field in Active<InputField>()) s.Append("  input ").Append(field.name).Append(": ").Append(field.text).Append('\n');
            foreach (var slider in Active<Slider>()) s.Append("  slider ").Append(slider.name).Append(": ").Append(slider.value.ToString(CultureInfo.InvariantCulture)).Append('\n');
            var buttons = Active<Button>().Select(b =>
            {
                var label = string.Join(" / ", b.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t.Length > 0 && t != Name(b)));
                return Name(b) + (label.Length > 0 ? " [" + label + "]" : "") + (b.interactable ? "" : " (off)");
            }).GroupBy(b => b).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key);
            s.Append("  buttons: ").Append(string.Join(", ", buttons)).Append('\n');
            // Lists only the direct children of the object named Artifact that carry a Block, each
            // with the rounded screen point of its position plus BlockHelper.GetCenter.
            var artifact = GameObject.Find("Artifact");
            if (artifact != null && Camera.main != null)
                foreach (Transform child in artifact.transform)
                {
                    var block = child.GetComponent<Block>();
                    if (block == null) continue;
                    var screen = Camera.main.WorldToScreenPoint(child.position + BlockHelper.GetCenter(child));
                    s.Append("  block ").Append(block.displayName).Append(' ').Append(Hex(block.color)).Append(" at ").Append(MathUtil.FormatVector3(child.position))
                        .Append(", on screen ").Append(Mathf.RoundToInt(screen.x)).Append(' ').Append(Mathf.RoundToInt(screen.y)).Append('\n');
                }
            // Swatches are numbered from 1 in the order found, and marked as stored when they sit
            // inside the stored-colour panel.
            var swatches = Active<UIColorPaletteItem>().Select((c, i) => "#" + (i + 1) + " " + Hex(c.Color) + (c.GetComponentInParent<UIColorStorePanel>() != null ? " stored" : ""));
            if (swatches.Any()) s.Append("  colour items: ").Append(string.Join(", ", swatches)).Append('\n');
            foreach (var car in UnityEngine.Object.FindObjectsOfType<CarManager>())
            {
                var damage = car.GetComponent<DamageManager>();
                s.Append("  car ").Append(Name(car)).Append(car.CompareTag("Player") ? " (yours)" : "").Append(" at ").Append(MathUtil.FormatVector3(MathUtil.TruncateVector3(car.transform.position, 10)))
                    .Append(", HP ").Append(damage.HP).Append(" / ").Append(damage.MaxHP).Append('\n');
            }
            if (Camera.main != null)
            {
                // Yaw and pitch are the camera's Euler angles rounded to whole degrees, so they
                // read from 0 to 360 rather than as signed values.
                var angles = Camera.main.transform.eulerAngles;
                s.Append("  camera at ").Append(MathUtil.FormatVector3(MathUtil.TruncateVector3(Camera.main.transform.position, 10)))
                    .Append(", yaw ").Append(Mathf.RoundToInt(angles.y)).Append(", pitch ").Append(Mathf.RoundToInt(angles.x)).Append('\n');
            }
            var light = UnityEngine.Object.FindObjectOfType<Light>();
            if (light != null)
                s.Append("  light at angles ").Append(MathUtil.FormatVector3(MathUtil.TruncateVector3(light.transform.eulerAngles, 1)))
                    .Append(", intensity ").Append(light.intensity.ToString(CultureInfo.InvariantCulture))
                    .Append(", skybox ").Append(RenderSettings.skybox == null ? "none" : RenderSettings.skybox.name).Append('\n');
            // Lists only looping sounds that are playing, which leaves one-shot effects out; a
            // silent loop still appears, with volume 0.
            var sounds = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying && a.loop)
                .Select(a => (a.clip != null ? a.clip.name : Name(a)) + " " + a.volume.ToString("0.##", CultureInfo.InvariantCulture));
            s.Append("  sounds: ").Append(sounds.Any() ? string.Join(", ", sounds) : "none").Append('\n');
            foreach (var label in GUI.Labels) s.Append("  label: ").Append(label).Append('\n');
            if (GUI.Buttons.Count > 0) s.Append("  gui buttons: ").Append(string.Join(", ", GUI.Buttons)).Append('\n');
            if (UIAlertManager.HasInstance && UIAlertManager.Instance.IsShown) s.Append("  an alert is open\n");
            if (UIInputPanelManager.HasInstance && UIInputPanelManager.Instance.IsShown) s.Append("  an input panel is open\n");
            return s.ToString().TrimEnd();
        }
    }
}
