// Stand-in of Unity's IMGUI Event and KeyCode: not the engine; one event a frame, a KeyDown when a key came in.
namespace UnityEngine
{
    public enum EventType { KeyDown, Repaint, Used }

    // Named like the Input System keys, except Alpha0-9, Keypad0-9, Return, Left/RightControl.
    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        Space, Return, Escape, Backspace, Tab,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        PageUp, PageDown, Home, End, Insert, Delete,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
    }

    public sealed class Event
    {
        // Set by GUI before each frame's OnGUI.
        public static Event current { get; internal set; } = new Event(EventType.Repaint, KeyCode.None);

        public EventType type { get; private set; }
        public KeyCode keyCode { get; }

        internal Event(EventType type, KeyCode keyCode) { this.type = type; this.keyCode = keyCode; }

        // A used event reads as Used, so later OnGUI code does not handle it again.
        public void Use() { type = EventType.Used; }

        // Input System key name to KeyCode name: "Digit1" -> Alpha1, "Numpad1" -> Keypad1, "Enter" -> Return.
        internal static KeyCode Codigo(InputSystem.Key tecla)
        {
            string nombre = tecla.ToString();
            if (nombre.StartsWith("Digit")) nombre = "Alpha" + nombre.Substring(5);
            else if (nombre.StartsWith("Numpad")) nombre = "Keypad" + nombre.Substring(6);
            else if (nombre == "Enter") nombre = "Return";
            else nombre = nombre.Replace("Ctrl", "Control");
            return System.Enum.TryParse(nombre, out KeyCode codigo) ? codigo : KeyCode.None;
        }
    }
}
