using System;
using Startup;
using UnityEngine;

namespace K
{
    /// <summary>
    /// Presses a key once the state is active; KeyCode.None taps the middle of the screen.
    /// </summary>
    public class KeyEntry : MenuEntry
    {
        public readonly KeyCode Key;

        public KeyEntry(Type stateType, KeyCode key, string label) : base(stateType, label)
        {
            Key = key;
        }

        public override bool Run(SceneState state)
        {
            if (Key == KeyCode.None)
            {
                Core.Logger.Log("runcheck: tap screen in " + StateType.Name);
                Input.QueueTap(Screen.width * 0.5f, Screen.height * 0.5f);
            }
            else
            {
                Core.Logger.Log("runcheck: key " + Key + " in " + StateType.Name);
                Input.QueueKey(Key);
            }
            return true;
        }
    }
}
