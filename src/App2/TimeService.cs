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
            private double startTime;

            public void Start()
            {
                startTime = UnityEngine.Time.realtimeSinceStartup;
            }

            /**
             * Seconds since Start.
             */
            public double GetTime()
            {
                return UnityEngine.Time.realtimeSinceStartup - startTime;
            }
        }
    }
}
