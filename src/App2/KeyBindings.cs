using System.Linq;
using UnityEngine;

namespace App2
{
    /**
     * Whether the player presses something: one of the keys zW, the mouse button or a touch.
     */
    public static class KeyBindings
    {
        public static readonly KeyCode[] zW = { KeyCode.Space, KeyCode.Return, KeyCode.KeypadEnter, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow };

        /**
         * True while the key is held.
         */
        public static bool a( KeyCode key )
        {
            return Input.GetKey( key );
        }

        /**
         * True while any key of zW, the mouse button or a touch is held.
         */
        public static bool b()
        {
            return zW.Any( a ) || Input.GetMouseButton( 0 ) || Input.touches.Length > 0;
        }

        /**
         * The start input of a race: the same as b().
         */
        public static bool B()
        {
            return b();
        }

        /**
         * True in the frame a key of zW is released or text was typed.
         */
        public static bool GetKeyUp()
        {
            return zW.Any( Input.GetKeyUp ) || !string.IsNullOrEmpty( Input.inputString );
        }
    }
}
