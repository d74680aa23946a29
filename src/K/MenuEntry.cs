using System;
using Startup;

namespace K
{
    /// <summary>
    /// One step of the menu walk. It waits until a state of StateType is active and then runs on
    /// it; a step without a state type runs at once.
    /// </summary>
    public abstract class MenuEntry
    {
        public readonly Type StateType;
        public readonly string Label;

        protected MenuEntry(Type stateType, string label)
        {
            StateType = stateType;
            Label = label;
        }

        /// <summary>
        /// Called once when the walk reaches this entry, before its state is active.
        /// </summary>
        public virtual void Begin()
        {
        }

        /// <summary>
        /// Called each frame while the state is active until it returns true.
        /// </summary>
        public abstract bool Run(SceneState state);

        /// <summary>
        /// The name of the control the entry uses on its state, or null when it uses none.
        /// </summary>
        public virtual string ControlName
        {
            get { return null; }
        }

        /// <summary>
        /// The public field of the state named name, or null while it is not bound. The walk skips
        /// an entry whose state has no such field before it runs.
        /// </summary>
        protected static T GetControl<T>(SceneState state, string name) where T : class
        {
            return state.GetType().GetField(name).GetValue(state) as T;
        }

        public override string ToString()
        {
            return GetType().Name + (StateType != null ? " " + StateType.Name : string.Empty);
        }
    }
}
