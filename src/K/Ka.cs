using System;
using System.Collections.Generic;
using App2;
using Core;
using Startup;
using UnityEngine;

namespace K
{
    /// <summary>
    /// Runs the menu walk of a MenuProviderBase when the application was started with the run
    /// check (AppContext.RunCheckEnabled). Each frame the current entry waits until a state of its
    /// type is active, then runs on it; after an entry is done the walk pauses a moment so the
    /// screens can change. An entry whose state has no such control is reported and skipped. When
    /// a state does not come within the timeout, the walk reports it and goes on at the next entry
    /// whose state is active; when there is none, the walk stops.
    /// </summary>
    public class Ka : MonoBehaviour
    {
        private const float PauseSeconds = 1f;
        private const float TimeoutSeconds = 30f;

        private MenuEntry[] entries;
        private int index;
        private bool begun;
        private float waitStart;
        private float pauseUntil;

        /// <summary>
        /// Starts the walk when the run check is on; otherwise does nothing.
        /// </summary>
        public static void A(MenuProviderBase provider, j.MenuContext context)
        {
            if (!App2.AppContext.RunCheckEnabled)
            {
                return;
            }
            GameObject host = new GameObject("_MenuWalk");
            UnityEngine.Object.DontDestroyOnLoad(host);
            Ka walk = host.AddComponent<Ka>();
            walk.entries = provider.CreateEntries(context);
            Core.Logger.Log("runcheck: menu walk of " + walk.entries.Length + " entries");
        }

        private void Update()
        {
            if (entries == null || index >= entries.Length || Time.time < pauseUntil)
            {
                return;
            }
            MenuEntry entry = entries[index];
            if (!begun)
            {
                begun = true;
                waitStart = Time.time;
                if (!string.IsNullOrEmpty(entry.Label))
                {
                    Core.Logger.Log("runcheck: " + entry.Label);
                }
                entry.Begin();
            }
            SceneState state = null;
            if (entry.StateType != null)
            {
                state = FindActiveState(entry.StateType);
            }
            if (state != null && entry.ControlName != null && state.GetType().GetField(entry.ControlName) == null)
            {
                Core.Logger.LogError("runcheck: entry " + index + ": " + state.GetType().Name + " has no control " + entry.ControlName + ", skipped");
                GoTo(index + 1);
                return;
            }
            if ((entry.StateType == null || state != null) && entry.Run(state))
            {
                GoTo(index + 1);
                pauseUntil = Time.time + PauseSeconds;
                return;
            }
            if (Time.time - waitStart > TimeoutSeconds)
            {
                int next = index + 1;
                while (next < entries.Length && entries[next].StateType != null && FindActiveState(entries[next].StateType) == null)
                {
                    next++;
                }
                if (next == entries.Length)
                {
                    Core.Logger.LogError("runcheck: entry " + index + " (" + entry + ") timed out, menu walk stopped");
                    entries = null;
                    return;
                }
                Core.Logger.LogError("runcheck: entry " + index + " (" + entry + ") timed out, going on at entry " + next);
                GoTo(next);
            }
        }

        private void GoTo(int next)
        {
            index = next;
            begun = false;
            if (index == entries.Length)
            {
                Core.Logger.Log("runcheck: menu walk finished");
            }
        }

        /// <summary>
        /// The state of the type that is linked to the root and enabled, or null; no state is made.
        /// </summary>
        private static SceneState FindActiveState(Type type)
        {
            GameRoot root = ControlNode.GetRoot();
            if (root == null)
            {
                return null;
            }
            List<TrackedComponent> nodes = root.OnChildRemoved(type);
            foreach (TrackedComponent node in nodes)
            {
                SceneState state = node as SceneState;
                if (state != null && state.enabled && state.IsActive())
                {
                    return state;
                }
            }
            return null;
        }
    }
}
