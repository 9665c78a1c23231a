// Stand-in for the TouchScript library: the touch manager's events and the tap, pan, press and
// release gestures, fed by the player's tap and drag commands. A touch goes to the gestures of
// the object under it (a ray from the main camera), else to those of the fullscreen layer.
using System;
using System.Collections.Generic;
using System.Linq;
using TouchScript.Gestures;
using UnityEngine;

namespace TouchScript
{
    public interface ITouch
    {
        int Id { get; }
        Vector2 Position { get; }
        Vector2 PreviousPosition { get; }
    }

    class Touch : ITouch
    {
        public int Id { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 PreviousPosition { get; set; }
    }

    public class TouchEventArgs : EventArgs
    {
        public IList<ITouch> Touches { get; private set; }
        public TouchEventArgs(IList<ITouch> touches) { Touches = touches; }
    }

    public interface ITouchManager
    {
        event EventHandler<TouchEventArgs> TouchesBegan, TouchesMoved, TouchesEnded, TouchesCancelled;
        IList<ITouch> ActiveTouches { get; }
        int NumberOfTouches { get; }
    }

    public class TouchManager : ITouchManager
    {
        static readonly TouchManager instance = new TouchManager();
        readonly List<ITouch> active = new List<ITouch>();
        int nextId;

        public static ITouchManager Instance { get { return instance; } }

        public event EventHandler<TouchEventArgs> TouchesBegan, TouchesMoved, TouchesEnded, TouchesCancelled;

        public IList<ITouch> ActiveTouches { get { return active; } }
        public int NumberOfTouches { get { return active.Count; } }

        /// <summary>A finger down at p, moved through the points, and lifted.</summary>
        public static void Touch(Vector2 p, params Vector2[] path)
        {
            var touch = new Touch { Id = instance.nextId++, Position = p, PreviousPosition = p };
            var args = new TouchEventArgs(new List<ITouch> { touch });
            var gestures = Target(p);
            instance.active.Add(touch);
            instance.TouchesBegan?.Invoke(instance, args);
            foreach (var g in gestures) g.Began(touch);
            foreach (var q in path)
            {
                touch.PreviousPosition = touch.Position;
                touch.Position = q;
                instance.TouchesMoved?.Invoke(instance, args);
                foreach (var g in gestures) g.Moved(touch);
            }
            instance.TouchesEnded?.Invoke(instance, args);
            foreach (var g in gestures) g.Ended(touch, path.Length == 0);
            instance.active.Remove(touch);
        }

        static List<Gesture> Target(Vector2 p)
        {
            var camera = Camera.main;
            RaycastHit hit;
            Transform t = null;
            if (camera != null && Physics.Raycast(camera.ScreenPointToRay(p), out hit, Mathf.Infinity, Physics.DefaultRaycastLayers))
                for (t = hit.transform; t != null && t.GetComponent<Gesture>() == null; t = t.parent) { }
            if (t == null)
            {
                var layer = UnityEngine.Object.FindObjectOfType<FullscreenLayer>();
                t = layer == null ? null : layer.transform;
            }
            return t == null ? new List<Gesture>() : t.GetComponents<Gesture>().Where(g => g.enabled).ToList();
        }
    }

    /// <summary>Marks the object whose gestures get the touches that hit nothing else.</summary>
    public class FullscreenLayer : MonoBehaviour { }
}

namespace TouchScript.Gestures
{
    public abstract class Gesture : MonoBehaviour
    {
        readonly List<ITouch> touches = new List<ITouch>();
        public Vector2 ScreenPosition { get; private set; }
        public Vector2 PreviousScreenPosition { get; private set; }
        public IList<ITouch> ActiveTouches { get { return touches; } }

        internal virtual void Began(ITouch t) { touches.Add(t); ScreenPosition = PreviousScreenPosition = t.Position; }
        internal virtual void Moved(ITouch t) { PreviousScreenPosition = t.PreviousPosition; ScreenPosition = t.Position; }
        internal virtual void Ended(ITouch t, bool still) { touches.Remove(t); }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;
        internal override void Ended(ITouch t, bool still) { base.Ended(t, still); if (still) Tapped?.Invoke(this, EventArgs.Empty); }
    }

    public class PanGesture : Gesture
    {
        public event EventHandler<EventArgs> PanStarted, Panned, PanCompleted;
        bool panning;
        internal override void Began(ITouch t) { base.Began(t); panning = false; }
        internal override void Moved(ITouch t)
        {
            base.Moved(t);
            if (!panning) { panning = true; PanStarted?.Invoke(this, EventArgs.Empty); }
            Panned?.Invoke(this, EventArgs.Empty);
        }
        internal override void Ended(ITouch t, bool still)
        {
            base.Ended(t, still);
            if (panning) PanCompleted?.Invoke(this, EventArgs.Empty);
            panning = false;
        }
    }

    public class PressGesture : Gesture
    {
        public event EventHandler<EventArgs> Pressed;
        internal override void Began(ITouch t) { base.Began(t); Pressed?.Invoke(this, EventArgs.Empty); }
    }

    public class ReleaseGesture : Gesture
    {
        public event EventHandler<EventArgs> Released;
        internal override void Ended(ITouch t, bool still) { base.Ended(t, still); Released?.Invoke(this, EventArgs.Empty); }
    }
}
