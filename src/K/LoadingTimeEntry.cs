using System;
using Startup;

namespace K
{
    /// <summary>
    /// Measures the real time from reaching this entry (the tap before it starts the loading)
    /// until the state is active, and logs it under Prefix + Name.
    /// </summary>
    public class LoadingTimeEntry : MenuEntry
    {
        public readonly string Prefix;
        public readonly string Name;
        private float startRealTime;

        public LoadingTimeEntry(Type stateType, string prefix, string name) : base(stateType, string.Empty)
        {
            Prefix = prefix;
            Name = name;
        }

        public override void Begin()
        {
            startRealTime = Core.Logger.GetRealTime();
        }

        public override bool Run(SceneState state)
        {
            string key = Prefix + Name;
            Core.Logger.A(key, true);
            float seconds = Core.Logger.GetLoadTime(key) - startRealTime;
            Core.Logger.Log("runcheck: " + key + " = " + seconds.ToString("0.00") + " s");
            return true;
        }
    }
}
