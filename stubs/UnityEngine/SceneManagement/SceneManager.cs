// Stand-in for the Unity engine: scenes, built in code by builders that the host registers by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        public string name => SceneManager.NameOf(_handle);

        public bool IsValid() => _handle != 0;

        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;

        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;

        public override bool Equals(object other) => other is Scene s && s._handle == _handle;

        public override int GetHashCode() => _handle;
    }

    public static class SceneManager
    {
        private const int DontDestroyHandle = -1;
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static readonly Dictionary<int, string> _names = new Dictionary<int, string> { { DontDestroyHandle, "DontDestroyOnLoad" } };
        private static readonly List<int> _loaded = new List<int>();
        private static int _nextHandle = 1;
        private static Scene _active;
        private static Scene? _building;

        internal static Scene DontDestroyOnLoadScene => new Scene(DontDestroyHandle);

        internal static Scene SceneForNewObjects
        {
            get
            {
                if (_building.HasValue)
                {
                    return _building.Value;
                }
                // With no scene yet, the first new object or GetActiveScene call makes one named
                // Untitled, whereas Unity always starts play with a loaded scene.
                if (!_active.IsValid())
                {
                    _active = NewScene("Untitled");
                }
                return _active;
            }
        }

        internal static string NameOf(int handle) => _names.TryGetValue(handle, out string n) ? n : null;

        /// <summary>Not part of Unity: the host registers the code that builds a scene.</summary>
        public static void Register(string sceneName, Action build) => _builders[sceneName] = build;

        public static Scene GetActiveScene() => SceneForNewObjects;

        public static Scene GetSceneByName(string name) =>
            new Scene(_loaded.FirstOrDefault(h => _names[h] == name));

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Check(sceneName))
            {
                return;
            }
            if (PlayerLoop.InStep)
            {
                PlayerLoop.NextFrame(() => Load(sceneName, mode));
            }
            else
            {
                Load(sceneName, mode);
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Check(sceneName))
            {
                return null;
            }
            var op = new AsyncOperation();
            op._tryFinish = o =>
            {
                if (!o.allowSceneActivation)
                {
                    o.progress = 0.9f;
                    return false;
                }
                Load(sceneName, mode);
                return true;
            };
            PlayerLoop.AddAsync(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // An unloaded or invalid scene logs this error and returns null, where Unity throws an
            // ArgumentException with the same message.
            if (!_loaded.Contains(scene._handle))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var op = new AsyncOperation();
            op._tryFinish = o =>
            {
                Unload(scene._handle);
                return true;
            };
            PlayerLoop.AddAsync(op);
            return op;
        }

        private static bool Check(string sceneName)
        {
            if (_builders.ContainsKey(sceneName))
            {
                return true;
            }
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            return false;
        }

        private static Scene NewScene(string name)
        {
            var scene = new Scene(_nextHandle++);
            _names[scene._handle] = name;
            _loaded.Add(scene._handle);
            return scene;
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in PlayerLoop.SceneObjects())
                {
                    if (go.transform._parent == null && go._scene._handle != DontDestroyHandle)
                    {
                        PlayerLoop.DestroyNow(go);
                    }
                }
                _loaded.Clear();
            }
            Scene scene = NewScene(sceneName);
            if (mode == LoadSceneMode.Single || !_active.IsValid())
            {
                _active = scene;
            }
            Scene? previous = _building;
            _building = scene;
            PlayerLoop.BeginDefer();
            try
            {
                _builders[sceneName]();
            }
            finally
            {
                _building = previous;
                PlayerLoop.EndDefer();
            }
        }

        private static void Unload(int handle)
        {
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (go.transform._parent == null && go._scene._handle == handle)
                {
                    PlayerLoop.DestroyNow(go);
                }
            }
            _loaded.Remove(handle);
            // Unloading the last loaded scene is allowed here and leaves the active scene invalid
            // until SceneForNewObjects makes a new Untitled one. Unity refuses to unload the last
            // loaded scene.
            if (_active._handle == handle)
            {
                _active = _loaded.Count > 0 ? new Scene(_loaded[0]) : default;
            }
        }

        internal static void Clear()
        {
            _loaded.Clear();
            _active = default;
            _building = null;
        }
    }
}
