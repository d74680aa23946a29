// Stand-in for the Unity engine's UnityEngine.Input, Touch and TouchPhase: per-frame key, mouse and touch states fed by the host.
using System.Collections.Generic;

namespace UnityEngine {
    public enum TouchPhase {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input {
        struct Tap {
            public float x;
            public float y;
        }

        static readonly Queue<Tap> s_Taps = new Queue<Tap>();
        static readonly Queue<KeyCode> s_Keys = new Queue<KeyCode>();
        static readonly Queue<string> s_Texts = new Queue<string>();

        // Mouse position in GUI coordinates (origin top-left, y down).
        static float s_MouseX;
        static float s_MouseY;

        static readonly bool[] s_ButtonHeld = new bool[3];
        static readonly bool[] s_ButtonDown = new bool[3];
        static readonly bool[] s_ButtonUp = new bool[3];

        static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();

        static bool s_TapPressed;
        // A finger held down (id 1) at a point, and keys held, from Hold/HoldKey till Release/ReleaseKey.
        static Vector2? s_Hold;
        static int s_HoldFrames;
        static bool s_HoldEnded;
        static readonly HashSet<KeyCode> s_KeysHolding = new HashSet<KeyCode>();
        static Touch[] s_Touches = new Touch[0];
        static string s_InputString = "";
        static Vector3 s_Acceleration;

        // ---- host feed ----

        /// Moves the mouse to a point in GUI coordinates (origin top-left, y down).
        public static void SetMousePosition(float x, float y) {
            s_MouseX = x;
            s_MouseY = y;
        }

        /// Queues a tap (GUI coordinates): pressed in one frame, released in the next.
        public static void QueueTap(float x, float y) {
            s_Taps.Enqueue(new Tap { x = x, y = y });
        }

        /// Queues a key press: down in one frame, up in the next.
        public static void QueueKey(KeyCode key) {
            s_Keys.Enqueue(key);
        }

        /// Queues typed text, delivered in one frame to Input.inputString and the focused text field.
        public static void QueueText(string text) {
            s_Texts.Enqueue(text ?? "");
        }

        /// Puts a finger (id 1; on a desktop the mouse's left button) down at a point (GUI
        /// coordinates) and keeps it there till Release; a further Hold while it is down moves it
        /// there (a swipe).
        public static void Hold(float x, float y) {
            if (!s_Hold.HasValue || s_HoldEnded) {
                s_HoldFrames = 0;
            }
            s_Hold = new Vector2(x, y);
        }

        /// Lifts the finger of Hold in the next frame.
        public static void Release() {
            if (s_Hold.HasValue) {
                s_HoldEnded = true;
            }
        }

        /// Keeps a key held from the next frame till ReleaseKey.
        public static void HoldKey(KeyCode key) {
            s_KeysHolding.Add(key);
        }

        public static void ReleaseKey(KeyCode key) {
            s_KeysHolding.Remove(key);
        }

        /// Sets the device tilt read by Input.acceleration.
        public static void SetAcceleration(Vector3 acceleration) {
            s_Acceleration = acceleration;
        }

        /// Called by Engine.Step at the start of a frame: turns queued input into this frame's states.
        public static void BeginFrame() {
            List<Touch> touches = new List<Touch>();
            bool touchPlatform = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

            if (s_TapPressed) {
                s_TapPressed = false;
                s_ButtonHeld[0] = false;
                s_ButtonUp[0] = true;
                if (touchPlatform) {
                    touches.Add(MakeTouch(TouchPhase.Ended));
                }
            } else if (s_Taps.Count > 0) {
                Tap tap = s_Taps.Dequeue();
                s_MouseX = tap.x;
                s_MouseY = tap.y;
                s_TapPressed = true;
                s_ButtonHeld[0] = true;
                s_ButtonDown[0] = true;
                if (touchPlatform) {
                    touches.Add(MakeTouch(TouchPhase.Began));
                }
            }
            if (s_Hold.HasValue) {
                Touch held = new Touch();
                held.fingerId = 1;
                held.position = new Vector2(s_Hold.Value.x, Screen.height - s_Hold.Value.y);
                held.tapCount = 1;
                held.phase = s_HoldEnded ? TouchPhase.Ended : (s_HoldFrames++ == 0 ? TouchPhase.Began : TouchPhase.Stationary);
                if (touchPlatform) {
                    touches.Add(held);
                }
                // Unity mirrors the touch to the mouse (Input.simulateMouseWithTouches), as for a
                // tap; on a desktop the finger is the mouse's button.
                s_MouseX = s_Hold.Value.x;
                s_MouseY = s_Hold.Value.y;
                s_ButtonDown[0] |= held.phase == TouchPhase.Began;
                s_ButtonUp[0] |= held.phase == TouchPhase.Ended;
                s_ButtonHeld[0] = held.phase != TouchPhase.Ended;
            }
            if (s_HoldEnded) {
                s_Hold = null;
                s_HoldEnded = false;
            }
            s_Touches = touches.ToArray();

            foreach (KeyCode key in s_KeysHeld) {
                if (!s_KeysHolding.Contains(key)) {
                    s_KeysUp.Add(key);
                }
            }
            foreach (KeyCode key in s_KeysHolding) {
                if (!s_KeysHeld.Contains(key)) {
                    s_KeysDown.Add(key);
                }
            }
            s_KeysHeld.Clear();
            s_KeysHeld.UnionWith(s_KeysHolding);
            if (s_Keys.Count > 0) {
                KeyCode key = s_Keys.Dequeue();
                s_KeysHeld.Add(key);
                s_KeysDown.Add(key);
                s_KeysUp.Remove(key);
            }

            s_InputString = s_Texts.Count > 0 ? s_Texts.Dequeue() : "";
        }

        /// Called by Engine.Step at the end of a frame: clears the one-frame states.
        public static void EndFrame() {
            for (int i = 0; i < 3; i++) {
                s_ButtonDown[i] = false;
                s_ButtonUp[i] = false;
            }
            s_KeysDown.Clear();
            s_KeysUp.Clear();
            s_InputString = "";
        }

        /// Clears all input state and queues.
        public static void Reset() {
            s_Taps.Clear();
            s_Keys.Clear();
            s_Texts.Clear();
            s_MouseX = 0f;
            s_MouseY = 0f;
            for (int i = 0; i < 3; i++) {
                s_ButtonHeld[i] = false;
                s_ButtonDown[i] = false;
                s_ButtonUp[i] = false;
            }
            s_KeysHeld.Clear();
            s_KeysDown.Clear();
            s_KeysUp.Clear();
            s_TapPressed = false;
            s_Hold = null;
            s_HoldEnded = false;
            s_KeysHolding.Clear();
            s_Touches = new Touch[0];
            s_InputString = "";
            s_Acceleration = Vector3.zero;
        }

        static Touch MakeTouch(TouchPhase phase) {
            Touch touch = new Touch();
            touch.fingerId = 0;
            touch.position = new Vector2(s_MouseX, Screen.height - s_MouseY);
            touch.deltaPosition = Vector2.zero;
            touch.tapCount = 1;
            touch.phase = phase;
            return touch;
        }

        /// The mouse position in GUI coordinates (origin top-left), as GUI compares it with rects.
        internal static Vector2 GuiMousePosition {
            get { return new Vector2(s_MouseX, s_MouseY); }
        }

        // ---- Unity API ----

        public static Vector3 mousePosition {
            get { return new Vector3(s_MouseX, Screen.height - s_MouseY, 0f); }
        }

        public static Touch[] touches {
            get { return (Touch[])s_Touches.Clone(); }
        }

        public static Vector3 acceleration {
            get { return s_Acceleration; }
        }

        public static string inputString {
            get { return s_InputString; }
        }

        public static bool GetMouseButton(int button) {
            return button >= 0 && button < 3 && s_ButtonHeld[button];
        }

        public static bool GetMouseButtonDown(int button) {
            return button >= 0 && button < 3 && s_ButtonDown[button];
        }

        public static bool GetMouseButtonUp(int button) {
            return button >= 0 && button < 3 && s_ButtonUp[button];
        }

        public static bool GetKey(KeyCode key) {
            return s_KeysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key) {
            return s_KeysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key) {
            return s_KeysUp.Contains(key);
        }
    }
}
