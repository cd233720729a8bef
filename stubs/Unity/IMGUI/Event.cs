// Stand-in of Unity's IMGUI Event and KeyCode: not the engine; one event a frame, a KeyDown when a key came in.
namespace UnityEngine
{
    public enum EventType { KeyDown, Repaint, Used }

    // Only the key src/ reads; every other key comes in as None.
    public enum KeyCode { None, F1 }

    public sealed class Event
    {
        // Set by GUI before each frame's OnGUI.
        public static Event current { get; internal set; }

        public EventType type { get; private set; }
        public KeyCode keyCode { get; }

        internal Event(EventType type, KeyCode keyCode) { this.type = type; this.keyCode = keyCode; }

        // A used event reads as Used, so later OnGUI code does not handle it again.
        public void Use() { type = EventType.Used; }
    }
}
