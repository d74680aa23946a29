/*
 * Runs actions after a delay in game seconds. The first request creates a hidden host object that
 * survives scene loads, and its Runner checks the shared static list each frame. A() drops every
 * pending call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App
{
    /// <summary>
    /// Calls actions after a delay in game seconds; A() cancels every call still pending.
    /// </summary>
    public static class AudioService
    {
        private static readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();
        private static Runner runner;

        public static void A(Action action, double seconds)
        {
            if (runner == null)
            {
                GameObject host = new GameObject("_AudioService");
                UnityEngine.Object.DontDestroyOnLoad(host);
                runner = host.AddComponent<Runner>();
            }
            // The due time is absolute. For example, a call at Time.time 10 with 0.5 seconds
            // becomes due at 10.5.
            pending.Add(new KeyValuePair<float, Action>(Time.time + (float)seconds, action));
        }

        public static void InvokeLater(Action action, double seconds)
        {
            A(action, seconds);
        }

        public static void A()
        {
            pending.Clear();
        }

        /// <summary>
        /// Runs the due calls each frame, in the order they were asked for.
        /// </summary>
        private class Runner : MonoBehaviour
        {
            private void Update()
            {
                for (int i = 0; i < pending.Count; )
                {
                    if (pending[i].Key <= Time.time)
                    {
                        Action action = pending[i].Value;
                        // The entry is removed before it runs. An action can then schedule or
                        // clear calls without breaking the index, and new calls with zero delay
                        // run in this same pass.
                        pending.RemoveAt(i);
                        action();
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            private void OnDestroy()
            {
                // Clearing the static reference makes the next request create a new host.
                if (runner == this)
                {
                    runner = null;
                }
            }
        }
    }
}
