using System;

namespace GARVETOR
{
    /// <summary>
    /// Utility class that allow you create single timer and use it to count an interval.
    /// </summary>
    class GarvetorTimer
    {
        #region Fields

        /// <summary>
        /// system tick at which the timer was started, -1 when stopped.
        /// </summary>
        private long lastTick = -1;

        /// <summary>
        /// length of the interval in system ticks.
        /// </summary>
        private long interval = -1;

        #endregion

        public GarvetorTimer(long us)
        {
            // DateTime ticks are 100 ns, so microseconds times 10 gives ticks. For example,
            // 5000000 us becomes 50,000,000 ticks, which is 5 s.
            interval = us * 10;
        }

        public void start(long us)
        {
            interval = us *10;
            restart();
        }

        public void restart()
        {
            lastTick = DateTime.Now.Ticks;
        }

        public void wait(long us)
        {
            start(us);
            // Spins the calling thread until the interval has passed.
            while (!isTimeout())
            {
            }
        }

        public void stop()
        {
            lastTick = -1;
        }

        public Boolean isTimeout()
        {
            Boolean isTimeout = false;

            // A stopped timer (lastTick -1) never reports a timeout.
            if (lastTick != -1)
            {
                isTimeout = (DateTime.Now.Ticks > (lastTick + interval));
            }

            return isTimeout;
        }

        public static long getUs()
        {
            return (DateTime.Now.Ticks / 10);
        }
    }

}
