// Stand-in for the LocalNotification plugin (global class): scheduled notifications, cancelled ids and
// clears are recorded in LocalNotification.Scheduled / CancelledIds / ClearCount; nothing is shown.
using System.Collections.Generic;
using UnityEngine;

// one scheduled notification; TimeoutMs is the repeat interval, 0 when it does not repeat
public sealed record ScheduledNotification(int Id, long DelayMs, long TimeoutMs, string Title, string Message, string Channel);

public class LocalNotification
{
    public class Action { }

    public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();
    public static readonly List<int> CancelledIds = new List<int>();
    public static int ClearCount { get; private set; }

    public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor,
        bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string soundName = null,
        string channel = "default", params Action[] actions)
    {
        Scheduled.Add(new ScheduledNotification(id, delayMs, 0, title, message, channel));
    }

    public static void SendRepeatingNotification(int id, long delayMs, long timeoutMs, string title, string message,
        Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "",
        string soundName = null, string channel = "default", params Action[] actions)
    {
        Scheduled.Add(new ScheduledNotification(id, delayMs, timeoutMs, title, message, channel));
    }

    public static void CancelNotification(int id) => CancelledIds.Add(id);

    public static void ClearNotifications() => ClearCount++;
}
