/*
 * Two fixed key lists, the arrows plus Space and a set of debug keys, and a wrapper over Unity's
 * key-down test.
 */
using UnityEngine;

namespace App2
{
    /**
     * The keys the root turns into key events.
     */
    public static class KeyInput
    {
        public static readonly KeyCode[] WatchedKeys = { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Space };

        public static readonly KeyCode[] DebugKeys = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.F5, KeyCode.R, KeyCode.Plus, KeyCode.Minus, KeyCode.KeypadPlus, KeyCode.KeypadMinus };

        /// <summary>
        /// True only in the frame the key went down, not while it is held.
        /// </summary>
        public static bool IsKeyDown( KeyCode key )
        {
            return Input.GetKeyDown( key );
        }
    }
}
