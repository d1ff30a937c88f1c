// Stand-in for Unity's player loop: the deterministic frame loop that the Player and the tests
// step, the messages Unity sends by name (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate,
// OnDisable, OnDestroy, OnApplicationFocus, OnApplicationQuit), coroutines, Time and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>Game time of one frame; FixedUpdate runs at Time.fixedDeltaTime.</summary>
        public static float frameTime = 0.02f;
        public static readonly List<Exception> errors = new List<Exception>();
        public static bool quitRequested;
        internal static bool buildingAsset;
        internal static string pendingScene;
        internal static string activeScene = "";
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> _toStart = new List<MonoBehaviour>();
        static readonly List<Object> _toDestroy = new List<Object>();
        static float _fixedAccumulator;
        internal static int fixedSteps;

        internal static void Register(GameObject go) { _objects.Add(go); }
        public static IEnumerable<GameObject> SceneObjects() { return _objects.Where(o => !o.destroyed).ToList(); }
        public static IEnumerable<GameObject> RootObjects() { return SceneObjects().Where(o => o.transform.parent == null); }
        public static IEnumerable<T> FindAll<T>() { return SceneObjects().SelectMany(o => o.GetComponents<T>()); }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || b.awoken) return;
            b.awoken = true;
            if (!(c is MonoBehaviour mb)) return;
            _behaviours.Add(mb);
            Messages.Send(mb, "Awake");
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.awoken) { Awaken(mb); return; }
            if (mb.onEnableCalled) return;
            mb.onEnableCalled = true;
            Messages.Send(mb, "OnEnable");
            if (!mb.started && !_toStart.Contains(mb)) _toStart.Add(mb);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Messages.Send(mb, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (GameObject g in go.transform.SelfAndDescendants())
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (c.destroyed || !g.activeInHierarchy) continue;
                    if (c is Behaviour b && !b.awoken) Awaken(c);
                    else if (c is MonoBehaviour mb && mb.enabled) Enable(mb);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject g in go.transform.SelfAndDescendants())
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                        Disable(mb);
                    }
        }

        internal static void QueueDestroy(Object obj) { if (!_toDestroy.Contains(obj)) _toDestroy.Add(obj); }
        public static bool IsQueuedForDestroy(Object obj) { return _toDestroy.Contains(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                foreach (GameObject g in go.transform.SelfAndDescendants().Reverse())
                {
                    foreach (Component c in g.components.ToArray().Reverse()) DestroyComponent(c);
                    g.destroyed = true;
                }
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (mb.onEnableCalled) Disable(mb);
                if (mb.awoken) Messages.Send(mb, "OnDestroy");
                _behaviours.Remove(mb);
                _toStart.Remove(mb);
            }
            c.destroyed = true;
        }

        /// <summary>Calls Start on what is new, as Unity does before it handles input.</summary>
        public static void RunStarts()
        {
            for (int pass = 0; pass < 10 && _toStart.Count > 0; pass++)
                foreach (MonoBehaviour mb in _toStart.ToArray())
                {
                    _toStart.Remove(mb);
                    if (mb.destroyed || mb.started || !mb.isActiveAndEnabled || IsQueuedForDestroy(mb.gameObject)) continue;
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Messages.Send(mb, message);
        }

        /// <summary>Runs one frame of frameTime game seconds.</summary>
        public static void Frame()
        {
            // Every frame lasts exactly frameTime, and realtimeSinceStartup advances by the same
            // amount; Unity measures the time that actually passed.
            Time.deltaTime = frameTime * Time.timeScale;
            Time.unscaledDeltaTime = frameTime;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += frameTime;
            Time.frameCount++;
            WWW.WaitPending();
            RunStarts();
            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                fixedSteps++;
                Broadcast("FixedUpdate");
                Physics.Step();
                Coroutines.Resume(Coroutines.Phase.Fixed);
            }
            RunStarts();
            Broadcast("Update");
            Animator.Step();
            Coroutines.Resume(Coroutines.Phase.Update);
            Broadcast("LateUpdate");
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            EndFrame();
        }

        static void EndFrame()
        {
            while (_toDestroy.Count > 0)
            {
                Object o = _toDestroy[0];
                _toDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            _objects.RemoveAll(o => o.destroyed);
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (GameObject root in RootObjects().ToList())
                    if (!root.keepOnLoad) DestroyNow(root);
                _objects.RemoveAll(o => o.destroyed);
                activeScene = scene;
                // Unity writes no such log line on a scene load.
                Debug.Log("Loaded scene " + scene);
                SceneManager.RaiseLoaded(scene);
            }
        }

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds - frameTime * 0.5f;
            while (Time.time < end && !quitRequested) Frame();
        }

        /// <summary>Runs frames until the condition holds or the time is up; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end || quitRequested) return condition();
                Frame();
            }
            return true;
        }

        public static void SendToAll(string message, object arg = null)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!mb.destroyed && mb.isActiveAndEnabled) Messages.Send(mb, message, arg);
        }

        /// <summary>Ends the session: everything is destroyed, time starts again at 0.</summary>
        public static void Reset()
        {
            foreach (GameObject root in RootObjects().ToList()) DestroyNow(root);
            _objects.Clear(); _behaviours.Clear(); _toStart.Clear(); _toDestroy.Clear();
            Coroutines.Clear();
            errors.Clear();
            pendingScene = null; activeScene = ""; quitRequested = false;
            Time.time = 0; Time.realtimeSinceStartup = 0; Time.frameCount = 0; Time.timeScale = 1; _fixedAccumulator = 0;
            Input.mousePosition = Vector3.zero;
            PlayerPrefs.Reload();
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            errors.Add(e);
            Debug.LogException(e);
        }
    }

    /// <summary>Finds and calls Unity's messages by name, private ones too, as Unity does.</summary>
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (_cache.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsDefined(typeof(NotAMessage), true));
                if (m != null) break;
            }
            return _cache[(type, name)] = m;
        }

        public static bool Send(MonoBehaviour target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator routine && target.isActiveAndEnabled) target.StartCoroutine(routine);
            }
            catch (Exception e) { PlayerLoop.LogException(e); }
            return true;
        }
    }

    /// <summary>Marks a stand-in method that has a message's name but is no message.</summary>
    [AttributeUsage(AttributeTargets.Method)] public sealed class NotAMessage : Attribute { }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Coroutines.Phase phase;
        internal Func<bool> ready;
        internal void Stop() { done = true; }
    }

    internal static class Coroutines
    {
        internal enum Phase { Fixed, Update, EndOfFrame }
        static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            if (routine == null) { co.done = true; return co; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            _running.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { PlayerLoop.LogException(e); co.done = true; break; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                Wait(co, y);
                return;
            }
            _running.Remove(co);
        }

        static void Wait(Coroutine co, object y)
        {
            int frame = Time.frameCount;
            switch (y)
            {
                case WaitForSeconds w:
                    float until = Time.time + w.seconds;
                    co.phase = Phase.Update; co.ready = () => Time.frameCount > frame && Time.time >= until - 1e-5f; break;
                case WaitForEndOfFrame _:
                    co.phase = Phase.EndOfFrame; co.ready = () => true; break;
                case WaitForFixedUpdate _:
                    int step = PlayerLoop.fixedSteps;
                    co.phase = Phase.Fixed; co.ready = () => PlayerLoop.fixedSteps > step; break;
                case Coroutine other:
                    co.phase = Phase.Update; co.ready = () => other.done && Time.frameCount > frame; break;
                case WWW www:
                    co.phase = Phase.Update; co.ready = () => www.isDone; break;
                default:
                    co.phase = Phase.Update; co.ready = () => Time.frameCount > frame; break;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (Coroutine co in _running.ToArray())
            {
                if (co.done || co.owner.destroyed) { _running.Remove(co); continue; }
                if (co.phase == phase && co.ready()) Step(co);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in _running.ToArray()) if (co.owner == (object)owner && co.stack.Contains(routine)) co.done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in _running.ToArray()) if (ReferenceEquals(co.owner, owner)) co.done = true;
            _running.RemoveAll(c => c.done);
        }

        internal static void Clear() { _running.Clear(); }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float unscaledDeltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }
}
