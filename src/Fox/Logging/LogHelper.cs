/*
 * Keeps a tagged in-memory log beside the Unity console. Each level method formats once through
 * Keep, which stores a timestamped line and returns the tagged message for the console.
 * ConnectToOutput also captures console messages, and GetContainerAndClear packs the kept lines
 * into a container and empties the buffer for the next batch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fox
{
    /// <summary>
    /// A tagged logger: writes to the Unity log and keeps the lines until a log container takes them.
    /// </summary>
    [Serializable]
    public class LogHelper
    {
        [SerializeField] private string _tag;
        [SerializeField] private bool _autoSendOnException = true;

        /// <summary>
        /// Runtime only, so serialization never stores kept lines; it is created on first use
        /// through Lines.
        /// </summary>
        [NonSerialized] private List<string> _lines;

        public bool AutoSendOnException => _autoSendOnException;

        private List<string> Lines => _lines ?? (_lines = new List<string>());

        public static LogHelper CreateDefaults(string tag)
        {
            return new LogHelper { _tag = tag };
        }

        /// <summary>
        /// Debug lines are written to the Unity log in debug builds only; they are always kept.
        /// </summary>
        public void LogDebug(string format, params object[] arguments)
        {
            var message = Keep("DEBUG", format, arguments);
            if (Debug.isDebugBuild)
            {
                Debug.Log(message);
            }
        }

        public void LogInfo(string format, params object[] arguments)
        {
            Debug.Log(Keep("INFO", format, arguments));
        }

        public void LogWarning(string message)
        {
            Debug.LogWarning(Keep("WARNING", message, null));
        }

        public void LogError(string format, params object[] arguments)
        {
            Debug.LogError(Keep("ERROR", format, arguments));
        }

        /// <summary>
        /// Keeps every line of the Unity log from now on too.
        /// </summary>
        public void ConnectToOutput()
        {
            // Once connected, a message logged through this helper is kept twice: first by Keep,
            // then again here when Unity reports it.
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                Lines.Add($"{DateTime.UtcNow:HH:mm:ss} {type}: {condition}");
                if (type == LogType.Exception)
                {
                    // Only exceptions add their stack trace, so other entries stay one line each.
                    Lines.Add(stackTrace);
                }
            };
        }

        public ILogContainer GetContainerAndClear()
        {
            // With nothing kept, CompactLogs is empty and ContainsLogs is false.
            var container = new LogContainer(_tag, string.Join("\n", Lines));
            Lines.Clear();
            return container;
        }

        private string Keep(string level, string format, object[] arguments)
        {
            // Without arguments the text is used as given, so braces in a plain message need no
            // escaping.
            var text = arguments == null || arguments.Length == 0 ? format : string.Format(format, arguments);
            // The console gets the tag and the kept line gets the UTC time and level: tag Net,
            // level INFO and text hi give "[Net] hi" and "12:03:05 INFO: hi".
            var message = $"[{_tag}] {text}";
            Lines.Add($"{DateTime.UtcNow:HH:mm:ss} {level}: {text}");
            return message;
        }

        private class LogContainer : ILogContainer
        {
            public LogContainer(string tag, string compactLogs)
            {
                Tag = tag;
                CompactLogs = compactLogs;
                // Time and environment are taken when the container is made, not when its lines
                // were logged.
                TimeStamp = DateTime.UtcNow;
                AppName = Application.identifier;
                Environment = Debug.isDebugBuild ? "Development" : "Release";
            }

            public bool ContainsLogs => CompactLogs.Length > 0;

            public string Tag { get; }

            public DateTime TimeStamp { get; }

            public string AppName { get; }

            public string CompactLogs { get; }

            public string Environment { get; }
        }
    }
}
