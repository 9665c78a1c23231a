// Stand-in for Unity's uGUI and events: UnityEvent (with persistent listeners that follow an
// Instantiate, as inspector wiring does), Canvas, Text, Image, RawImage, Button, InputField,
// Slider, ScrollRect and EventSystem.current. Nothing is drawn: the player lists and clicks them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener wired as in the inspector: a target object and a method name.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>Wires a method of a target, the way the inspector does.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        public int GetPersistentEventCount() { return persistentCalls.Count; }

        protected void InvokePersistent(object dynamicArg)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (call.target == null) continue;
                object arg = call.argument ?? dynamicArg;
                var m = Engine.FindMethod(call.target.GetType(), call.methodName, arg == null ? 0 : 1) ?? Engine.FindMethod(call.target.GetType(), call.methodName, 0);
                m.Invoke(call.target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] UnityAction calls;
        public void AddListener(UnityAction call) { calls += call; }
        public void RemoveListener(UnityAction call) { calls -= call; }
        public void RemoveAllListeners() { calls = null; }
        public void Invoke() { InvokePersistent(null); if (calls != null) calls(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) { calls += call; }
        public void RemoveListener(UnityAction<T0> call) { calls -= call; }
        public void RemoveAllListeners() { calls = null; }
        public void Invoke(T0 arg) { InvokePersistent(arg); if (calls != null) calls(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem currentValue;

        /// <summary>The scene's event system; one is made when the scene has none.</summary>
        public static EventSystem current
        {
            get
            {
                // Makes an EventSystem when the scene has none, unlike Unity, where current is
                // null in that case.
                if (currentValue == null) currentValue = Object.FindObjectOfType<EventSystem>() ?? new GameObject("EventSystem").AddComponent<EventSystem>();
                return currentValue;
            }
            set { currentValue = value; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        /// <summary>Whether the pointer is over a UI element; the player's taps and drags are on the scene.</summary>
        public bool IsPointerOverGameObject() { return false; }
    }

    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 delta;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual void SetAllDirty() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
        public Font font;
        public TextAnchor alignment;
        /// <summary>
        /// A guess of half the font size per character, unlike Unity, which measures the font's
        /// glyphs.
        /// </summary>
        public float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public Material material;
        public float fillAmount = 1f;
        public Type type;
        public bool preserveAspect;
        public enum Type { Simple, Sliced, Tiled, Filled }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } }
        /// <summary>
        /// Reads only this flag, unlike Unity, which also takes parent CanvasGroups into account.
        /// </summary>
        public bool IsInteractable() { return interactable; }
        public virtual void Select() { EventSystem.current.SetSelectedGameObject(gameObject); }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>What a tap on the button does: selects it and raises onClick.</summary>
        public void Press()
        {
            if (!interactable || !isActiveAndEnabled) return;
            Select();
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn { get { return on; } set { if (on != value) { on = value; onValueChanged.Invoke(value); } } }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChange = new OnChangeEvent();
        public Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public string text = "";
        /// <summary>
        /// Always false, since nothing here takes focus.
        /// </summary>
        public bool isFocused { get { return false; } }

        /// <summary>What typing does: the new text, then the end of the edit.</summary>
        public void Type(string value)
        {
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            text = value;
            if (textComponent != null) textComponent.text = value;
            onValueChange.Invoke(value);
            onEndEdit.Invoke(value);
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        float current;
        public float value
        {
            get { return current; }
            set
            {
                var v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        public float normalizedValue { get { return maxValue == minValue ? 0 : (current - minValue) / (maxValue - minValue); } set { this.value = minValue + value * (maxValue - minValue); } }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal, vertical = true;
        public Vector2 normalizedPosition;
        public float verticalNormalizedPosition = 1f, horizontalNormalizedPosition;
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight, preferredHeight, minWidth, preferredWidth;
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class Font : Object { }
    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Shader shader;
        public Material() { }
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; shader = source.shader; name = source.name; }
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Only _Color is stored, and every other property is dropped, unlike Unity.
        /// </summary>
        public void SetColor(string property, Color c) { if (property == "_Color") color = c; }
        public bool HasProperty(string property) { return property == "_Color" || property == "_MainTex"; }
        /// <summary>
        /// Gives the main color whatever property is named, unlike Unity.
        /// </summary>
        public Color GetColor(string property) { return color; }
        public void SetFloat(string property, float v) { }
        /// <summary>
        /// Any property name sets mainTexture here, unlike Unity.
        /// </summary>
        public void SetTexture(string property, Texture t) { mainTexture = t; }
    }
    public class Shader : Object
    {
        /// <summary>
        /// Gives a shader for any name, unlike Unity, which returns null when no shader has that
        /// name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }
}
