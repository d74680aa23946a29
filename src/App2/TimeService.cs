using System.Diagnostics;

namespace App2
{
    /**
     * Real time of the application, independent of the game's time scale.
     */
    public static class TimeService
    {
        public static readonly RealClock Clock = new RealClock();

        /**
         * Ends the application.
         */
        public static void Quit()
        {
            UnityEngine.Application.Quit();
        }

        public class RealClock
        {
            private readonly Stopwatch watch = new Stopwatch();

            public void Start()
            {
                if (!watch.IsRunning)
                {
                    watch.Start();
                }
            }

            /**
             * Seconds since Start.
             */
            public double GetTime()
            {
                return watch.Elapsed.TotalSeconds;
            }
        }
    }
}
