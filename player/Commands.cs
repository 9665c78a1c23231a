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

namespace Player
{
    public class Commands
    {
        public const string Help = "click NAME | type NAME TEXT | slide NAME VALUE | key NAME | wait SECONDS | look | quit";

        /// <summary>Runs a command and the frames after it; returns what it has to say.</summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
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
            Settle();
            return result;
        }

        string Run(string verb, string[] args)
        {
            switch (verb)
            {
                case "look": return Look();
                case "help": return Help;
                case "click": Click(string.Join(" ", args)); return "";
                case "type": Find<InputField>(args[0]).Type(args.Length > 1 ? args[1] : ""); return "";
                case "slide": Find<Slider>(args[0]).value = Number(args[1]); return "";
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), args[0], true)); Engine.Frame(); return "";
                case "wait": Engine.Run(Number(args[0])); return "";
                default: throw new ArgumentException("Unknown command '" + verb + "'. " + Help);
            }
        }

        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>Runs frames until a scene load or a short wait has settled.</summary>
        public void Settle()
        {
            Engine.Run(0.5f);
        }

        public void Click(string name)
        {
            var button = Find<Button>(name);
            if (!button.interactable) throw new ArgumentException(name + " is not interactable");
            button.Press();
        }

        /// <summary>The active element of that name (or path end) that is drawn last, as a tap would hit.</summary>
        public static T Find<T>(string name) where T : Component
        {
            var found = Active<T>().LastOrDefault(c => c.name == name || Path(c.transform).EndsWith("/" + name));
            if (found == null) throw new ArgumentException("No " + typeof(T).Name + " named " + name + " on screen");
            return found;
        }

        static IEnumerable<T> Active<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null)
                .SelectMany(g => g.GetComponentsInChildren<T>()).Where(c => !(c is Behaviour b) || b.enabled);
        }

        static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

        public string Look()
        {
            var s = new StringBuilder("Scene: " + Application.loadedLevelName + "\n");
            foreach (var text in Active<Text>().Where(t => t.transform.parent == null || t.transform.parent.GetComponent<Button>() == null))
                if (text.text.Length > 0) s.Append("  text ").Append(text.name).Append(": ").Append(text.text.Replace("\n", " / ")).Append('\n');
            foreach (var field in Active<InputField>()) s.Append("  input ").Append(field.name).Append(": ").Append(field.text).Append('\n');
            foreach (var slider in Active<Slider>()) s.Append("  slider ").Append(slider.name).Append(": ").Append(slider.value.ToString(CultureInfo.InvariantCulture)).Append('\n');
            var buttons = Active<Button>().Select(b =>
            {
                var label = b.GetComponentInChildren<Text>();
                return b.name + (label != null && label.text != b.name && label.text.Length > 0 ? " [" + label.text + "]" : "") + (b.interactable ? "" : " (off)");
            });
            s.Append("  buttons: ").Append(string.Join(", ", buttons)).Append('\n');
            if (UIAlertManager.HasInstance && UIAlertManager.Instance.IsShown) s.Append("  an alert is open\n");
            if (UIInputPanelManager.HasInstance && UIInputPanelManager.Instance.IsShown) s.Append("  an input panel is open\n");
            return s.ToString().TrimEnd();
        }
    }
}
