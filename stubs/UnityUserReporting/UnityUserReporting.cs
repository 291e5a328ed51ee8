// Stand-in for Unity Cloud user reporting: a configured client keeps the events logged to it
// (level and message) for the next report instead of sending them.
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting
{
    public enum UserReportEventLevel
    {
        Info,
        Warning,
        Error
    }
}

namespace Unity.Cloud.UserReporting.Client
{
    public class UserReportingClientConfiguration
    {
    }

    public class UserReportingClient
    {
        public List<KeyValuePair<UserReportEventLevel, string>> Events { get; } = new List<KeyValuePair<UserReportEventLevel, string>>();

        public void LogEvent(UserReportEventLevel level, string message)
        {
            Events.Add(new KeyValuePair<UserReportEventLevel, string>(level, message));
        }
    }
}

namespace Unity.Cloud.UserReporting.Plugin
{
    using Unity.Cloud.UserReporting.Client;

    public static class UnityUserReporting
    {
        public static UserReportingClient CurrentClient { get; private set; }

        public static void Configure(UserReportingClientConfiguration configuration)
        {
            CurrentClient = new UserReportingClient();
        }
    }
}
