// Stand-in for the Unity engine: the player loop (messages found by reflection, frame order, end-of-frame destroys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Not part of Unity: the host and the tests run the frames with Step().</summary>
    public static class PlayerLoop
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _pending = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, double>> _destroyQueue = new List<KeyValuePair<Object, double>>();
        private static readonly List<AsyncOperation> _asyncOps = new List<AsyncOperation>();
        private static readonly List<Action> _nextFrame = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static int _deferDepth;
        private static int _deferStart;

        public static float FrameTime { get; set; } = 1f / 30f;

        /// <summary>Raised each frame after the coroutines and before LateUpdate (tweens tick here).</summary>
        public static event Action Ticking;

        internal static bool InStep { get; private set; }

        internal static bool PastEndOfFrame { get; private set; }

        public static void Step()
        {
            if (InStep)
            {
                throw new InvalidOperationException("PlayerLoop.Step() called from inside a frame");
            }
            InStep = true;
            PastEndOfFrame = false;
            try
            {
                Input.BeginFrame();
                Action[] queued = _nextFrame.ToArray();
                _nextFrame.Clear();
                foreach (Action a in queued)
                {
                    a();
                }
                Flush(0);
                foreach (AsyncOperation op in _asyncOps.ToArray())
                {
                    if (op.TryFinish())
                    {
                        _asyncOps.Remove(op);
                        Guard(op.Finish);
                    }
                }
                foreach (MonoBehaviour mb in _behaviours.ToArray())
                {
                    if (!mb._started && mb._onEnableCalled && !mb._destroyed && mb.isActiveAndEnabled)
                    {
                        mb._started = true;
                        object r = Send(mb, "Start");
                        if (r is IEnumerator routine)
                        {
                            Coroutines.Start(mb, routine);
                        }
                    }
                }
                // This loop sends no FixedUpdate or OnGUI, which Unity's frame also includes, so
                // behaviours that rely on them do nothing here.
                RunUpdate("Update");
                Coroutines.Resume(false);
                foreach (Delegate tick in Ticking?.GetInvocationList() ?? new Delegate[0])
                {
                    Guard((Action)tick);
                }
                RunUpdate("LateUpdate");
                PastEndOfFrame = true;
                Coroutines.Resume(true);
                // Queued destroys run after the end-of-frame coroutines, whereas Unity destroys
                // objects after the Update loop and before rendering. A coroutine waiting for the
                // end of the frame therefore still sees an object destroyed in this frame as alive
                // here, but as gone in Unity.
                foreach (KeyValuePair<Object, double> d in _destroyQueue.ToArray())
                {
                    if (d.Value <= Time._time + 1e-5)
                    {
                        _destroyQueue.Remove(d);
                        DestroyNow(d.Key);
                    }
                }
            }
            finally
            {
                InStep = false;
                Time.Advance();
            }
        }

        public static void Reset()
        {
            // OnDestroy may create objects: destroy until none is left.
            for (int pass = 0; pass < 5 && _objects.Any(g => !g._destroyed && !g.transform.root._gameObject._isPrefab); pass++)
            {
                foreach (GameObject go in _objects.ToArray())
                {
                    if (!go._destroyed && go.transform._parent == null && !go._isPrefab)
                    {
                        DestroyNow(go);
                    }
                }
            }
            _objects.RemoveAll(g => g._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);
            _pending.ForEach(p => p._pending = false);
            _pending.Clear();
            _destroyQueue.Clear();
            _asyncOps.Clear();
            _nextFrame.Clear();
            _deferDepth = 0;
            Coroutines.Clear();
            SceneManager.Clear();
            Resources.ClearCache();
            Time.Clear();
            Input.Clear();
            PlayerPrefs.ClearCache();
            Application.Clear();
        }

        private static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static List<GameObject> SceneObjects() =>
            _objects.Where(g => !g._destroyed && !g.transform.root._gameObject._isPrefab).ToList();

        internal static void NextFrame(Action a) => _nextFrame.Add(a);

        internal static void AddAsync(AsyncOperation op) => _asyncOps.Add(op);

        /// <summary>Defers Awake/OnEnable of new components until the matching EndDefer (scene builds, Instantiate).</summary>
        internal static void BeginDefer()
        {
            if (_deferDepth++ == 0)
            {
                _deferStart = _pending.Count;
            }
        }

        internal static void EndDefer()
        {
            if (--_deferDepth == 0)
            {
                Flush(_deferStart);
            }
        }

        private static void Flush(int start)
        {
            for (int i = start; i < _pending.Count; i++)
            {
                MonoBehaviour mb = _pending[i];
                if (!mb._pending)
                {
                    continue;
                }
                mb._pending = false;
                if (!mb._destroyed && mb.gameObject.activeInHierarchy)
                {
                    Activate(mb);
                }
            }
            if (start < _pending.Count)
            {
                _pending.RemoveRange(start, _pending.Count - start);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb))
            {
                return;
            }
            _behaviours.Add(mb);
            if (_deferDepth > 0)
            {
                mb._pending = true;
                _pending.Add(mb);
            }
            else if (mb.gameObject.activeInHierarchy)
            {
                Activate(mb);
            }
        }

        private static void Activate(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
            }
            if (mb._enabled && !mb._onEnableCalled && !mb._destroyed && mb.gameObject.activeInHierarchy)
            {
                mb._onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            if (mb._onEnableCalled)
            {
                mb._onEnableCalled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb._pending || mb._destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb._enabled)
            {
                Activate(mb);
            }
            else
            {
                Deactivate(mb);
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            foreach (MonoBehaviour mb in Subtree(go).SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList())
            {
                if (mb._pending && now)
                {
                    // Deferred objects wake in the order they are activated.
                    _pending.Remove(mb);
                    _pending.Add(mb);
                }
                if (mb._pending || mb._destroyed)
                {
                    continue;
                }
                if (now && mb.gameObject.activeInHierarchy)
                {
                    Activate(mb);
                }
                else if (!now)
                {
                    Deactivate(mb);
                    Coroutines.StopAll(mb);
                }
            }
        }

        /// <summary>The object and its descendants that share its activity (children with activeSelf false are skipped).</summary>
        private static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child._gameObject._activeSelf)
                {
                    foreach (GameObject g in Subtree(child._gameObject))
                    {
                        yield return g;
                    }
                }
            }
        }

        private static IEnumerable<GameObject> AllDescendants(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform._children.ToArray())
            {
                foreach (GameObject g in AllDescendants(child._gameObject))
                {
                    yield return g;
                }
            }
        }

        private static void RunUpdate(string message)
        {
            // Behaviours run in the order they were added to the loop; Unity follows its Script
            // Execution Order settings instead, so the order across scripts can differ.
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled)
                {
                    Send(mb, message);
                }
            }
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            _destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time._time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    List<GameObject> all = AllDescendants(go).ToList();
                    List<MonoBehaviour> mbs = all.SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
                    if (go.activeInHierarchy)
                    {
                        mbs.ForEach(Deactivate);
                    }
                    foreach (MonoBehaviour mb in mbs)
                    {
                        Coroutines.StopAll(mb);
                        if (mb._awoken && !mb._destroyed)
                        {
                            Send(mb, "OnDestroy");
                        }
                    }
                    go.transform._parent?._children.Remove(go.transform);
                    foreach (GameObject g in all)
                    {
                        g._destroyed = true;
                        g._components.ForEach(c => c._destroyed = true);
                        _objects.Remove(g);
                    }
                    mbs.ForEach(mb => _behaviours.Remove(mb));
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        Deactivate(m);
                        Coroutines.StopAll(m);
                        if (m._awoken)
                        {
                            Send(m, "OnDestroy");
                        }
                        _behaviours.Remove(m);
                    }
                    c._destroyed = true;
                    c.gameObject._components.Remove(c);
                    break;
                case ScriptableObject so:
                    Send(so, "OnDisable");
                    Send(so, "OnDestroy");
                    so._destroyed = true;
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        /// <summary>Calls the message method (any access, declared in the class or a base) if there is one.</summary>
        internal static object Send(Object target, string message, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), message, args.Length == 0 ? Type.EmptyTypes : args.Select(a => a.GetType()).ToArray());
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string message, Type[] args)
        {
            if (_messages.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, args, null);
                if (found != null)
                {
                    break;
                }
            }
            _messages[(type, message)] = found;
            return found;
        }

        /// <summary>Sends a message to every active, enabled behaviour (OnApplicationFocus, OnApplicationPause...).</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb._destroyed && mb.isActiveAndEnabled && mb._awoken)
                {
                    Send(mb, message, args);
                }
            }
        }
    }
}
