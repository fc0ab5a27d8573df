// Stand-in for Xam.Plugins.Notifier (not served here): a local notification is shown through
// Stubs.Phone when its time comes, unless it was cancelled or replaced under the same id.
using System;
using System.Collections.Generic;
using System.Threading;
using Plugin.LocalNotifications.Abstractions;
using Stubs;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id, DateTime notifyTime);
        void Cancel(int id);
    }
}

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new Notifier();
    }

    public class Notifier : ILocalNotifications
    {
        private readonly Dictionary<int, Timer> pending = new Dictionary<int, Timer>();

        /// <summary>The notifications waiting for their time, by id: when, title and text.</summary>
        public static readonly Dictionary<int, Tuple<DateTime, string, string>> Scheduled = new Dictionary<int, Tuple<DateTime, string, string>>();

        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            lock (pending)
            {
                Cancel(id);
                var due = notifyTime - DateTime.Now;
                Scheduled[id] = Tuple.Create(notifyTime, title, body);
                pending[id] = new Timer(_ =>
                {
                    lock (pending) { pending.Remove(id); Scheduled.Remove(id); }
                    Phone.Say("Notification: " + title + ": " + body);
                }, null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
            }
        }

        public void Cancel(int id)
        {
            lock (pending)
            {
                if (pending.TryGetValue(id, out var timer))
                    timer.Dispose();
                pending.Remove(id);
                Scheduled.Remove(id);
            }
        }
    }
}
