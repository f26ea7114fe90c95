// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): progression and design events are recorded
// in GameAnalytics.ProgressionEvents / DesignEvents once Initialize has been called (earlier ones are dropped, as the SDK does).
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    public sealed record GAProgressionEventRecord(GAProgressionStatus Status, string Progression01, int Score);
    public sealed record GADesignEventRecord(string EventName, float? Value);

    public static class GameAnalytics
    {
        public static readonly List<GAProgressionEventRecord> ProgressionEvents = new List<GAProgressionEventRecord>();
        public static readonly List<GADesignEventRecord> DesignEvents = new List<GADesignEventRecord>();
        public static bool Initialized { get; private set; }

        public static void Initialize() => Initialized = true;

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
        {
            if (Initialized)
                ProgressionEvents.Add(new GAProgressionEventRecord(progressionStatus, progression01, score));
        }

        public static void NewDesignEvent(string eventName) => Design(eventName, null);
        public static void NewDesignEvent(string eventName, float eventValue) => Design(eventName, eventValue);

        /// <summary>
        /// Any name is recorded, even an empty one, whereas the SDK checks design event ids (up to
        /// five parts split by ':') and drops malformed events.
        /// </summary>
        private static void Design(string eventName, float? value)
        {
            if (Initialized)
                DesignEvents.Add(new GADesignEventRecord(eventName, value));
        }
    }
}
