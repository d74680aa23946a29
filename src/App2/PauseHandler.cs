/*
 * A lazily created shared instance holds the pause flag and passes every SetPaused value to its
 * subscribers, even when it equals the current one.
 */
using System;

namespace App2
{
    /**
     * Tells its listeners when the application is paused or resumed.
     */
    public class PauseHandler
    {
        private static PauseHandler instance;

        public event Action<bool> PauseChanged;

        public bool IsPaused { get; private set; }

        public static PauseHandler GetInstance()
        {
            return instance ?? (instance = new PauseHandler());
        }

        public void SetPaused( bool paused )
        {
            // Set before notifying, so a handler that reads IsPaused sees the new value.
            IsPaused = paused;
            if (PauseChanged != null)
            {
                PauseChanged( paused );
            }
        }
    }
}
