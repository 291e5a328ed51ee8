// Stand-in for the Unity engine: Debug (writes to the console and raises Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static bool _raising;

        public static bool isDebugBuild { get; private set; } = true;

        /// <summary>Not part of Unity: a development or a release build.</summary>
        public static void SetDebugBuild(bool value) => isDebugBuild = value;

        public static void Log(object message) => Write(LogType.Log, message, "");

        public static void LogWarning(object message) => Write(LogType.Warning, message, "");

        public static void LogError(object message) => Write(LogType.Error, message, Environment.StackTrace);

        public static void LogException(Exception exception) =>
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            if (_raising)
            {
                return;
            }
            _raising = true;
            try
            {
                Application.RaiseLog(text, stackTrace, type);
            }
            finally
            {
                _raising = false;
            }
        }
    }
}
