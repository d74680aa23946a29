using System;
using Startup;
using UnityEngine;

namespace K
{
    /// <summary>
    /// Waits the given seconds of game time while the state is active.
    /// </summary>
    public class DelayEntry : MenuEntry
    {
        public readonly float Seconds;
        private float startTime = -1f;

        public DelayEntry(Type stateType, float seconds) : base(stateType, string.Empty)
        {
            Seconds = seconds;
        }

        public override void Begin()
        {
            startTime = -1f;
        }

        public override bool Run(SceneState state)
        {
            if (startTime < 0f)
            {
                startTime = Time.time;
            }
            return Time.time - startTime >= Seconds;
        }
    }
}
