// Part of the engine stand-in: immediate-mode GUI events. The host sets Event.current while it hands an
// event to OnGUI; it is null otherwise.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public class Event
    {
        public EventType type;
        public KeyCode keyCode;

        public static Event current { get; set; }
    }
}
