/*
 * Measures frame rate in three phases: the first active frame records game time, real time and
 * frame count; later frames wait for Seconds of game time; then the frame delta is divided by
 * elapsed real time and logged.
 */
using System;
using Startup;
using UnityEngine;

namespace K
{
    /// <summary>
    /// Counts the frames drawn in the given seconds of game time while the state is active and
    /// logs the frames per real second under Prefix + Name.
    /// </summary>
    public class FpsEntry : MenuEntry
    {
        public readonly float Seconds;
        public readonly string Prefix;
        public readonly string Name;

        private float startTime = -1f;
        private float startRealTime;
        private int startFrame;

        public FpsEntry(Type stateType, float seconds, string prefix, string name) : base(stateType, string.Empty)
        {
            Seconds = seconds;
            Prefix = prefix;
            Name = name;
        }

        public override void Begin()
        {
            // The negative marker makes the next Run start a fresh sample whenever the walk
            // reaches this entry.
            startTime = -1f;
        }

        public override bool Run(SceneState state)
        {
            if (startTime < 0f)
            {
                startTime = Time.time;
                startRealTime = Core.Logger.GetRealTime();
                startFrame = Time.frameCount;
                return false;
            }
            if (Time.time - startTime < Seconds)
            {
                return false;
            }
            float realSeconds = Core.Logger.GetRealTime() - startRealTime;
            int frames = Time.frameCount - startFrame;
            // For example, 300 frames over 5.0 real seconds gives 60.0 fps; a zero real interval
            // logs 0 rather than dividing by zero.
            float fps = realSeconds > 0f ? frames / realSeconds : 0f;
            Core.Logger.Log("runcheck: " + Prefix + Name + " = " + fps.ToString("0.0") + " fps (" + frames + " frames in " + realSeconds.ToString("0.00") + " s)");
            return true;
        }
    }
}
