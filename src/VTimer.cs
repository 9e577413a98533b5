using System.Windows.Threading;

namespace ZalveLix
{
    public static class VTimer
    {
        /// <summary>
        /// Starts a UI-thread timer at once; the tick gets the timer so it can stop it.
        /// </summary>
        public static DispatcherTimer Timer(int intervalMs, Action<DispatcherTimer> tick)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(intervalMs) };
            timer.Tick += (_, _) => tick(timer);
            timer.Start();
            return timer;
        }
    }
}
