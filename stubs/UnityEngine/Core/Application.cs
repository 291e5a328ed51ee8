// Stand-in for the Unity engine: Application (a mobile player; paths, URLs, quit, log event).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string _persistentDataPath;

        public static event LogCallback logMessageReceived;

        /// <summary>Settable (not in Unity): a test runs the game as in the editor; false again after a reset.</summary>
        public static bool isEditor { get; set; }

        public static bool isPlaying => true;

        public static bool isMobilePlatform => true;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("VALDARO_DATA_PATH");
                    _persistentDataPath = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "Valdaro") : env;
                }
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
        }

        /// <summary>Not part of Unity: points persistentDataPath (and PlayerPrefs) at a folder.</summary>
        public static void SetPersistentDataPath(string path)
        {
            _persistentDataPath = path;
            PlayerPrefs.ClearCache();
        }

        /// <summary>Settable (not in Unity): the project's Assets folder when a test runs the game as in the editor.</summary>
        public static string dataPath { get; set; } = DefaultDataPath;

        private static string DefaultDataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        public static string identifier { get; set; } = "com.valdaro.game";

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        /// <summary>Not part of Unity: the URLs the game opened, in order.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        /// <summary>Not part of Unity: set by Quit(); the host stops on it.</summary>
        public static bool HasQuit { get; private set; }

        public static void OpenURL(string url) => OpenedUrls.Add(url);

        public static void Quit() => HasQuit = true;

        /// <summary>Not part of Unity: the app gains or loses focus (OnApplicationFocus to every active behaviour).</summary>
        public static void SetFocus(bool focus) => PlayerLoop.Broadcast("OnApplicationFocus", focus);

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void Clear()
        {
            HasQuit = false;
            OpenedUrls.Clear();
            isEditor = false;
            dataPath = DefaultDataPath;
        }
    }
}
