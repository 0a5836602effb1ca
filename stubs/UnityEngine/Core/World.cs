// Stand-in for the Unity engine: the scene, the lifecycle of scripts, destruction, level loading and
// the frame loop (headless).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        // The most derived declaration with that name, private ones included, as the engine finds it.
        internal static MethodInfo Find(Type type, string name)
        {
            if (_cache.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
            return _cache[(type, name)] = found;
        }
    }

    internal static class World
    {
        internal enum FramePhase { Idle, Update, EndOfFrame }

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, double at)> _pendingDestroy = new List<(Object, double)>();
        static readonly Dictionary<MonoBehaviour, (Action update, Action late)> _hot = new Dictionary<MonoBehaviour, (Action, Action)>();
        static List<GameObject> _batch;
        static int _batchDepth;
        internal static int AssetDepth;
        internal static int PendingLevel = -1;
        internal static int LoadedLevel = -1;
        internal static FramePhase Phase = FramePhase.Idle;
        internal static readonly Dictionary<int, Action> LevelBuilders = new Dictionary<int, Action>();

        internal static bool CreatingAssets { get { return AssetDepth > 0; } }

        static GameObject[] _snapshot;

        // Destroyed objects leave the list at once; the snapshot lasts until the scene changes.
        internal static GameObject[] SceneObjects() { return _snapshot ?? (_snapshot = _objects.ToArray()); }

        internal static void Register(GameObject go)
        {
            if (go._isAsset) return;
            _objects.Add(go);
            _snapshot = null;
            if (_batchDepth > 0) _batch.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObject;
            if (go._isAsset || !(c is MonoBehaviour mb)) return;
            _behaviours.Add(mb);
            if (_batchDepth == 0) Refresh(mb);
        }

        // Objects created inside a batch (a level being built, an Instantiate) wake together at its end.
        internal static void BeginBatch()
        {
            if (_batchDepth++ == 0) _batch = new List<GameObject>();
        }

        internal static void EndBatch()
        {
            if (--_batchDepth > 0) return;
            List<GameObject> batch = _batch;
            _batch = null;
            foreach (GameObject go in batch)
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().ToArray())
                    Refresh(mb);
        }

        internal static void HierarchyChanged(GameObject go)
        {
            if (go._isAsset || go._destroyed || _batchDepth > 0) return;
            foreach (GameObject g in Subtree(go))
                foreach (MonoBehaviour mb in g._components.OfType<MonoBehaviour>().ToArray())
                    Refresh(mb);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && !b.gameObject._isAsset && _batchDepth == 0) Refresh(mb);
        }

        // Awake once the object is first active, then OnEnable and OnDisable as the script's
        // enabled state in an active object changes; coroutines stop with their object.
        static void Refresh(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            GameObject go = mb.gameObject;
            if (go.activeInHierarchy && !mb._awoken)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            bool on = !mb._destroyed && mb._awoken && mb.m_Enabled && go.activeInHierarchy;
            if (on && !mb._onEnabled)
            {
                mb._onEnabled = true;
                Call(mb, "OnEnable");
            }
            else if (!on && mb._onEnabled)
            {
                mb._onEnabled = false;
                Call(mb, "OnDisable");
            }
            if (!go.activeInHierarchy) Scheduler.StopAll(mb);
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                list.Add(t.gameObject);
                foreach (Transform child in t._children.ToArray()) Walk(child);
            }
            Walk(root.transform);
            return list;
        }

        internal static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Lifecycle.Find(mb.GetType(), name);
            if (m == null) return null;
            object result = Invoke(mb, m, m.GetParameters().Length == 0 ? null : args);
            if (result is System.Collections.IEnumerator routine) Scheduler.Start(mb, routine);
            return result;
        }

        // An exception in a script is logged and the frame goes on, as in the engine.
        internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            _pendingDestroy.Add((obj, Time._time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = Subtree(go);
                var scripts = all.SelectMany(g => g._components.OfType<MonoBehaviour>()).ToArray();
                foreach (MonoBehaviour mb in scripts)
                    if (mb._onEnabled) { mb._onEnabled = false; Call(mb, "OnDisable"); }
                foreach (MonoBehaviour mb in scripts)
                    if (mb._awoken && !mb._destroyed) Call(mb, "OnDestroy");
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components) Forget(c);
                    g._destroyed = true;
                    _objects.Remove(g);
                    _snapshot = null;
                }
                Transform t = go.transform;
                if (t._parent != null) t._parent._children.Remove(t);
                t._parent = null;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the Transform component is not allowed."); return; }
                if (c is MonoBehaviour mb)
                {
                    if (mb._onEnabled) { mb._onEnabled = false; Call(mb, "OnDisable"); }
                    if (mb._awoken) Call(mb, "OnDestroy");
                }
                Forget(c);
                c.gameObject._components.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c._destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Scheduler.StopAll(mb);
                _behaviours.Remove(mb);
                _hot.Remove(mb);
            }
        }

        internal static void ProcessDestroys()
        {
            while (true)
            {
                var due = _pendingDestroy.Where(p => p.at <= Time._time + 1e-6).ToArray();
                if (due.Length == 0) return;
                foreach (var p in due)
                {
                    _pendingDestroy.Remove(p);
                    DestroyNow(p.obj);
                }
            }
        }

        // Every object not kept by DontDestroyOnLoad goes, the level's builder makes the new one,
        // then OnLevelWasLoaded reaches every script.
        internal static void LoadLevel(int level)
        {
            PendingLevel = -1;
            foreach (GameObject go in SceneObjects().Where(o => o.transform._parent == null && !o._dontDestroyOnLoad))
                DestroyNow(go);
            _pendingDestroy.RemoveAll(p => p.obj == null);
            LoadedLevel = level;
            Time._levelStart = Time._time;
            if (!LevelBuilders.TryGetValue(level, out Action builder))
                throw new InvalidOperationException("Level " + level + " has no builder");
            BeginBatch();
            try { builder(); }
            finally { EndBatch(); }
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!mb._destroyed && mb._awoken && mb.gameObject.activeInHierarchy) Call(mb, "OnLevelWasLoaded", level);
        }

        static void RunStarts()
        {
            while (true)
            {
                var pending = _behaviours.Where(b => b._onEnabled && !b._started).ToArray();
                if (pending.Length == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb._started || !mb._onEnabled) continue;
                    mb._started = true;
                    Call(mb, "Start");
                }
            }
        }

        static (Action update, Action late) Hot(MonoBehaviour mb)
        {
            if (_hot.TryGetValue(mb, out var hot)) return hot;
            Action Make(string name)
            {
                MethodInfo m = Lifecycle.Find(mb.GetType(), name);
                if (m == null || m.GetParameters().Length != 0) return null;
                return (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
            }
            return _hot[mb] = (Make("Update"), Make("LateUpdate"));
        }

        // The input is what the event system hands over in this frame: after the frame's pending
        // Starts and the physics, before the Updates.
        internal static void Frame(float frameTime, Action input)
        {
            Time.BeginFrame(frameTime);
            Phase = FramePhase.Update;
            RunStarts();
            Physics.Simulate();
            if (input != null) Run(input);
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (mb._onEnabled && mb._started && !mb._destroyed && Hot(mb).update != null) Run(Hot(mb).update);
            Scheduler.Resume(false);
            Animator.UpdateAll(Time.deltaTime);
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (mb._onEnabled && mb._started && !mb._destroyed && Hot(mb).late != null) Run(Hot(mb).late);
            Phase = FramePhase.EndOfFrame;
            Scheduler.Resume(true);
            ProcessDestroys();
            if (PendingLevel >= 0)
            {
                LoadLevel(PendingLevel);
                ProcessDestroys();
            }
            Phase = FramePhase.Idle;
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!mb._destroyed && mb._onEnabled) Call(mb, message, arg);
        }

        // Everything goes, kept objects included, for a fresh start in the same process.
        internal static void Clear()
        {
            foreach (GameObject go in SceneObjects().Where(o => o.transform._parent == null).ToArray()) DestroyNow(go);
            _objects.Clear();
            _snapshot = null;
            _behaviours.Clear();
            _hot.Clear();
            _pendingDestroy.Clear();
            Scheduler.Clear();
            PendingLevel = -1;
            LoadedLevel = -1;
            AssetDepth = 0;
            _batchDepth = 0;
            LevelBuilders.Clear();
        }
    }
}
