// Helpers that build the objects of a scene the way the editor would: UI elements, inspector
// references and button wiring.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Ui
    {
        public static GameObject Make(string name, Transform parent = null, params Type[] components)
        {
            var go = new GameObject(name, components);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component
        {
            return Make(name, parent, typeof(T)).GetComponent<T>();
        }

        public static Canvas Canvas()
        {
            return Make("Canvas", null, typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
        }

        public static Text Text(string name, Transform parent, string text = "")
        {
            var t = Add<Text>(name, parent);
            t.text = text;
            return t;
        }

        /// <summary>A button with a label, its onClick wired to a method of the target as in the inspector.</summary>
        public static Button Button(string name, Transform parent, UnityEngine.Object target = null, string method = null, string label = null)
        {
            var b = Make(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            Text("Text", b.transform, label ?? name);
            if (target != null) b.onClick.AddPersistentListener(target, method);
            return b;
        }

        /// <summary>
        /// Fills the empty inspector references of a component: from a child object named after the
        /// field, else a new child of the field's type, for UI and other plain component fields.
        /// </summary>
        public static T Wire<T>(T component) where T : Component
        {
            foreach (var f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.GetValue(component) as UnityEngine.Object != null) continue;
                var child = component.transform.Find(f.Name) ?? Make(f.Name, component.transform, f.FieldType).transform;
                var c = child.GetComponent(f.FieldType) ?? child.gameObject.AddComponent(f.FieldType);
                if (c is Button && child.Find("Text") == null) Text("Text", child, f.Name);
                f.SetValue(component, c);
            }
            return component;
        }

        public static GameObject Prefab(string path, Func<GameObject> build)
        {
            var go = Engine.BuildAsset(build);
            Resources.Register(path, go);
            return go;
        }
    }
}
