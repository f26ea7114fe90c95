// Stand-in for the Firebase SDK (Firebase, Firebase.Analytics): dependencies are always available; analytics
// events are recorded in FirebaseAnalytics.LoggedEvents while collection is enabled (it is by default).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public sealed class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    // ParameterName and ParameterValue are null for an event without a parameter
    public sealed record FirebaseEventRecord(string Name, string ParameterName, object ParameterValue);

    public static class FirebaseAnalytics
    {
        public static readonly List<FirebaseEventRecord> LoggedEvents = new List<FirebaseEventRecord>();
        public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();
        public static bool CollectionEnabled { get; private set; } = true;
        /// <summary>
        /// Both durations start at zero here and change nothing that is recorded, whereas
        /// Firebase's defaults are 10 seconds of engagement for a session and a 30-minute session
        /// timeout.
        /// </summary>
        public static TimeSpan MinimumSessionDuration { get; private set; }
        public static TimeSpan SessionTimeoutDuration { get; private set; }

        public static void SetAnalyticsCollectionEnabled(bool enabled) => CollectionEnabled = enabled;
        public static void SetUserProperty(string name, string property) => UserProperties[name] = property;
        public static void SetMinimumSessionDuration(TimeSpan duration) => MinimumSessionDuration = duration;
        public static void SetSessionTimeoutDuration(TimeSpan duration) => SessionTimeoutDuration = duration;
        public static void LogEvent(string name) => Record(name, null, null);
        public static void LogEvent(string name, string parameterName, long parameterValue) => Record(name, parameterName, parameterValue);
        public static void LogEvent(string name, string parameterName, double parameterValue) => Record(name, parameterName, parameterValue);

        private static void Record(string name, string parameterName, object parameterValue)
        {
            if (CollectionEnabled)
                LoggedEvents.Add(new FirebaseEventRecord(name, parameterName, parameterValue));
        }
    }
}
