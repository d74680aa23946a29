/*
 * A menu-walk step that calls the supplied delegate on the first frame its state is active and is
 * finished at once; the state is not used.
 */
using System;
using Startup;

namespace K
{
    /// <summary>
    /// Runs an action once the state is active.
    /// </summary>
    public class ActionButtonEntry : MenuEntry
    {
        private readonly Action action;

        /// <summary>
        /// With an empty label the walk logs no line for this step.
        /// </summary>
        public ActionButtonEntry(Type stateType, Action action) : this(stateType, action, string.Empty)
        {
        }

        public ActionButtonEntry(Type stateType, Action action, string label) : base(stateType, label)
        {
            this.action = action;
        }

        public override bool Run(SceneState state)
        {
            action();
            return true;
        }
    }
}
