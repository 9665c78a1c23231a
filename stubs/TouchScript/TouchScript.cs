// Stand-in for the TouchScript library: the touch manager's events and the tap, pan, press and
// release gestures, fed by the player's tap and drag commands. A touch goes to the gestures of
// the object under it (a ray from the camera that shows that point), else to those of the
// fullscreen layer.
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

        Touch current;
        List<Gesture> gestures;

        /// <summary>A finger down at p: the gestures under it see it first, then the manager's listeners.</summary>
        public static void Begin(Vector2 p)
        {
            // Only one touch is followed at a time, because current and gestures are single
            // fields, whereas TouchScript tracks many touches at once.
            var touch = new Touch { Id = instance.nextId++, Position = p, PreviousPosition = p };
            instance.current = touch;
            instance.gestures = Target(p);
            instance.active.Add(touch);
            foreach (var g in instance.gestures) g.Began(touch);
            instance.TouchesBegan?.Invoke(instance, Args(touch));
        }

        public static void Move(Vector2 p)
        {
            var touch = instance.current;
            if (touch == null) return;
            touch.PreviousPosition = touch.Position;
            touch.Position = p;
            instance.moved = true;
            foreach (var g in instance.gestures) g.Moved(touch);
            instance.TouchesMoved?.Invoke(instance, Args(touch));
        }

        public static void End()
        {
            var touch = instance.current;
            if (touch == null) return;
            foreach (var g in instance.gestures) g.Ended(touch, !instance.moved);
            instance.TouchesEnded?.Invoke(instance, Args(touch));
            instance.active.Remove(touch);
            instance.current = null;
            instance.moved = false;
        }

        bool moved;

        static TouchEventArgs Args(ITouch touch) { return new TouchEventArgs(new List<ITouch> { touch }); }

        /// <summary>The gestures of the first object a camera sees under the point, nearest camera
        /// (highest depth) first, else those of the fullscreen layer.</summary>
        static List<Gesture> Target(Vector2 p)
        {
            foreach (var camera in UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderByDescending(c => c.depth))
            {
                RaycastHit hit;
                if (!camera.pixelRect.Contains(p) || !Physics.Raycast(camera.ScreenPointToRay(p), out hit, Mathf.Infinity, camera.cullingMask)) continue;
                for (var t = hit.transform; t != null; t = t.parent)
                    if (t.GetComponent<Gesture>() != null) return Enabled(t);
            }
            var layer = UnityEngine.Object.FindObjectOfType<FullscreenLayer>();
            return layer == null ? new List<Gesture>() : Enabled(layer.transform);
        }

        static List<Gesture> Enabled(Transform t) { return t.GetComponents<Gesture>().Where(g => g.enabled).ToList(); }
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
        /// <summary>
        /// Fires whenever the touch ended without a move, however long or far it went, whereas
        /// TouchScript's tap also has time and distance limits.
        /// </summary>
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
            // Any first move starts the pan, whereas TouchScript's pan waits for the touch to pass
            // a movement threshold.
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
