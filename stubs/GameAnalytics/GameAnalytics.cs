// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): records the design, resource and
// progression events it is sent in GameAnalytics.SentEvents, as the text the event would carry.
using System.Collections.Generic;
using System.Globalization;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Undefined,
        Source,
        Sink
    }

    public enum GAProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }

    /// <summary>The SDK's settings (game key and secret are set up in the project).</summary>
    public class Settings
    {
    }

    public static class GameAnalytics
    {
        public static readonly List<string> SentEvents = new List<string>();

        public static Settings SettingsGA { get; } = new Settings();

        public static bool Initialized { get; private set; }

        public static void Initialize()
        {
            Initialized = true;
        }

        public static void NewDesignEvent(string eventName)
        {
            Record("design:" + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Record("design:" + eventName + "=" + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Record("resource:" + flowType + ":" + currency + ":" + itemType + ":" + itemId + "=" + amount.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Record("progression:" + progressionStatus + ":" + progression01 + ":" + progression02);
        }

        private static void Record(string gaEvent)
        {
            // Events sent before Initialize are dropped, as the SDK does.
            if (Initialized)
            {
                SentEvents.Add(gaEvent);
            }
        }
    }
}
