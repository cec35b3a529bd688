using System.Collections.Generic;
using System.Threading;

namespace AlroVo
{
    /// <summary>
    /// One-shot watchdogs: Watch calls the user back once after the given time, unless
    /// StopWatching comes first. A user has one watch at a time; a new Watch replaces it.
    /// </summary>
    internal static class ZalmetroTimer
    {
        private static readonly Dictionary<IZalmetroTimerUser, Timer> watches = new Dictionary<IZalmetroTimerUser, Timer>();

        public static void Watch(IZalmetroTimerUser user, int milliseconds)
        {
            Watch(user, milliseconds, 0);
        }

        public static void Watch(IZalmetroTimerUser user, int milliseconds, int callbackArg)
        {
            lock (watches)
            {
                StopWatching(user);
                Timer timer = null;
                timer = new Timer(delegate
                {
                    lock (watches)
                    {
                        Timer current;
                        if (!watches.TryGetValue(user, out current) || current != timer) return;
                        watches.Remove(user);
                        timer.Dispose();
                    }
                    user.ZalmetroTimerElapsed(callbackArg);
                });
                watches[user] = timer;
                timer.Change(milliseconds, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Returns true when a watch was pending.
        /// </summary>
        public static bool StopWatching(IZalmetroTimerUser user)
        {
            lock (watches)
            {
                Timer timer;
                if (!watches.TryGetValue(user, out timer)) return false;
                watches.Remove(user);
                timer.Dispose();
                return true;
            }
        }
    }
}
