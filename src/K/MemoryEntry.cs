using System;
using Startup;

namespace K
{
    /// <summary>
    /// Logs the memory in use once the state is active, under Prefix + Name.
    /// </summary>
    public class MemoryEntry : MenuEntry
    {
        public readonly string Prefix;
        public readonly string Name;

        public MemoryEntry(Type stateType, string prefix, string name) : base(stateType, string.Empty)
        {
            Prefix = prefix;
            Name = name;
        }

        public override bool Run(SceneState state)
        {
            long managed = GC.GetTotalMemory(false);
            long process = Environment.WorkingSet;
            Core.Logger.Log("runcheck: " + Prefix + Name + " = " + Core.Logger.FormatSize(process) + " (managed " + Core.Logger.FormatSize(managed) + ")");
            return true;
        }
    }
}
