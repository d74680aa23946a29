// Stand-in for the Unity engine's UnityEngine.Event and EventType: the GUI event of the current OnGUI pass (always Repaint here).
namespace UnityEngine {
    public enum EventType {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        DragExited = 15,
        ContextClick = 16
    }

    public class Event {
        public Event() {
        }

        public Event(EventType type) {
            this.type = type;
        }

        public EventType type { get; set; }

        /// The event being processed; set by GUI.BeginFrame, null outside OnGUI.
        public static Event current { get; set; }
    }
}
