// The frame loop of the Unity stand-in: the objects of the loaded scene, the life-cycle messages
// (Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy), coroutines,
// Invoke, deferred Destroy and the scene load that Application.LoadLevel asks for. The player (or
// a test) builds scenes through SceneBuilder and drives the loop with Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly List<(MonoBehaviour mb, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static string pendingLevel;
        static int loadedAt;
        static int assetDepth;

        /// <summary>Builds the scene of the given name; set by the player (or a test).</summary>
        public static Action<string> SceneBuilder = name => { };

        /// <summary>Whether a scene of that name can be built; a load of any other is refused with an error.</summary>
        public static Func<string, bool> HasScene = name => true;

        /// <summary>Fixed frame step in seconds.</summary>
        public const float Step = 1f / 30f;

        public static int FrameCount { get; private set; }

        internal static bool BuildingAssets { get { return assetDepth > 0; } }

        /// <summary>Objects created inside <paramref name="build"/> are assets (prefabs): they are not
        /// in the scene and run no scripts until instantiated.</summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            assetDepth++;
            try { return build(); } finally { assetDepth--; }
        }

        /// <summary>Destroys every object and forgets all state: a fresh engine for a test.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); coroutines.Clear(); pendingDestroy.Clear(); invokes.Clear();
            pendingLevel = null;
            Time.time = 0; FrameCount = 0;
            Application.loadedLevelName = null;
            Application.isQuitting = false;
            Input.Reset();
        }

        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(o => !o.destroyed && !o.isAsset).ToArray(); }

        internal static void Register(GameObject go) { if (!objects.Contains(go)) objects.Add(go); }

        internal static void Adopt(GameObject root)
        {
            var all = root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
            foreach (var go in all) { go.isAsset = false; Register(go); }
            foreach (var go in all)
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToArray()) Awaken(c);
        }

        internal static void Awaken(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || c.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake", null);
            }
            if (mb.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Send(mb, "OnEnable", null);
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                if (t.gameObject != go && !t.gameObject.activeSelf) continue;
                if (t.gameObject != go && !IsActivePath(t, go)) continue;
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (nowActive) Awaken(c);
                    else if (c is MonoBehaviour mb && mb.awoken && mb.enabled)
                    {
                        Send(mb, "OnDisable", null);
                        StopCoroutines(mb, null);
                    }
                }
            }
        }

        static bool IsActivePath(Transform t, GameObject top)
        {
            for (; t != null && t.gameObject != top; t = t.parent) if (!t.gameObject.activeSelf) return false;
            return true;
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[key] = m;
        }

        internal static void Send(Component c, string message, object arg)
        {
            if (!(c is MonoBehaviour)) return;
            var m = FindMethod(c.GetType(), message, arg == null ? 0 : 1) ?? (arg == null ? null : FindMethod(c.GetType(), message, 0));
            if (m == null) return;
            try
            {
                var result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Only a Start that returns an IEnumerator becomes a coroutine here. Unity also
                // runs collision and trigger messages, such as OnCollisionEnter, as coroutines
                // when they return one.
                if (result is IEnumerator routine && (message == "Start")) StartCoroutine((MonoBehaviour)c, routine, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void QueueDestroy(Object obj, float at) { pendingDestroy.Add((obj, at)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (wasActive && mb.enabled) Send(mb, "OnDisable", null);
                        Send(mb, "OnDestroy", null);
                    }
                    StopCoroutines(c as MonoBehaviour, null);
                    c.destroyed = true;
                }
                if (go.transform.parent != null && !go.transform.parent.destroyed) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (c.gameObject.activeInHierarchy && mb.enabled) Send(mb, "OnDisable", null);
                    Send(mb, "OnDestroy", null);
                }
                StopCoroutines(c as MonoBehaviour, null);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static void LoadLevel(string name)
        {
            if (HasScene(name)) pendingLevel = name;
            else Debug.LogError("Level '" + name + "' couldn't be loaded because it is not in the build");
        }

        /// <summary>Loads a scene at once: what LoadLevel does at the end of a frame.</summary>
        public static void LoadScene(string name)
        {
            foreach (var go in SceneObjects().Where(g => g.transform.parent == null && !g.keptOnLoad).ToArray()) DestroyNow(go);
            Application.loadedLevelName = name;
            loadedAt = FrameCount;
            SceneBuilder(name);
            // OnLevelWasLoaded always gets 0 as its level argument in this stub, whereas Unity
            // passes the build index of the scene just loaded.
            foreach (var go in SceneObjects().Where(g => g.keptOnLoad).ToArray())
                foreach (var c in go.GetComponentsInChildren<MonoBehaviour>()) Send(c, "OnLevelWasLoaded", 0);
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            FrameCount++;
            FlushDestroys();
            var live = SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>()
                .Where(m => m.awoken && m.enabled).ToList();
            foreach (var mb in live.Where(m => !m.started).ToList())
                if (IsLive(mb)) { mb.started = true; Send(mb, "Start", null); }
            // FixedUpdate runs exactly once per Frame here, whereas Unity runs it zero or more
            // times per rendered frame, once for each fixed step that has elapsed.
            foreach (var mb in live) if (IsLive(mb)) Send(mb, "FixedUpdate", null);
            Physics.SendTriggers();
            foreach (var mb in live) if (IsLive(mb)) Send(mb, "Update", null);
            RunInvokes();
            RunCoroutines();
            foreach (var mb in live) if (IsLive(mb)) Send(mb, "LateUpdate", null);
            foreach (var mb in live) if (IsLive(mb)) Send(mb, "OnGUI", null);
            FlushDestroys();
            // Game time advances by the fixed Step each frame, however much real time has passed,
            // unlike Unity, where Time.time follows the clock.
            Time.time += Step;
            Input.EndFrame();
            if (pendingLevel != null)
            {
                var level = pendingLevel;
                pendingLevel = null;
                LoadScene(level);
            }
        }

        /// <summary>Destroys what is due: at the end of a frame, and at the start of the next for
        /// what a click between frames destroyed.</summary>
        static void FlushDestroys()
        {
            foreach (var d in pendingDestroy.Where(d => d.at <= Time.time + 1e-4f).ToList())
            {
                pendingDestroy.Remove(d);
                DestroyNow(d.obj);
            }
        }

        /// <summary>Runs frames for the given seconds of game time, one more when the last loaded a
        /// scene (so its scripts have started), and on while a coroutine waits for a request, until
        /// it has resumed with the answer (up to 20 seconds of real time): the frame loop runs faster
        /// than real time, the network does not.</summary>
        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += Step) Frame();
            if (Application.loadedLevelName != null && loadedAt == FrameCount) Frame();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (coroutines.Any(c => !c.done && c.waiting is IAsync) && clock.ElapsedMilliseconds < 20000)
            {
                System.Threading.Thread.Sleep(5);
                Frame();
            }
        }

        static bool IsLive(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var co = new Coroutine { routine = routine, owner = owner, methodName = name, frame = FrameCount };
            Advance(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogException(e);
                return;
            }
            var y = co.routine.Current;
            if (y is WaitForSeconds w) co.waiting = Time.time + w.seconds;
            else if (y is IEnumerator nested) co.waiting = StartCoroutine(co.owner, nested, null);
            else co.waiting = y;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waiting)
            {
                case float at: return Time.time >= at - 1e-4f;
                case Coroutine c: return c.done;
                case IAsync op: return op.isDone;
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !coroutines.Contains(co) || co.frame == FrameCount) continue;
                if (co.owner != null && !IsLive(co.owner) && co.owner.destroyed) { co.done = true; continue; }
                if (!Ready(co)) continue;
                co.frame = FrameCount;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            if (owner == null) return;
            foreach (var co in coroutines.Where(c => c.owner == (object)owner && (name == null || c.methodName == name))) co.done = true;
        }

        internal static void StopCoroutine(Coroutine co) { if (co != null) co.done = true; }

        internal static void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.routine == routine)) co.done = true;
        }

        /// <summary>Whether any coroutine still waits (a request in flight, say).</summary>
        public static bool Busy { get { return coroutines.Any(c => !c.done) || pendingLevel != null; } }

        internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat) { invokes.Add((mb, method, Time.time + time, repeat)); }

        internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.mb == (object)mb && (method == null || i.method == method)); }

        internal static bool IsInvoking(MonoBehaviour mb, string method) { return invokes.Any(i => i.mb == (object)mb && i.method == method); }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.at > Time.time + 1e-4f || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                if (i.repeat >= 0) invokes.Add((i.mb, i.method, i.at + Math.Max(i.repeat, Step), i.repeat));
                if (!i.mb.destroyed) Send(i.mb, i.method, null);
            }
        }
    }

    internal interface IAsync { bool isDone { get; } }

    public class AsyncOperation : YieldInstruction, IAsync
    {
        /// <summary>
        /// A new AsyncOperation is already done in this stub, and progress is only ever 0 or 1,
        /// whereas Unity reports fractional progress while an operation runs.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
    }
}
