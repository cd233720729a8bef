// Stand-in of the Input System's Key enum: not the package, only the keys src/ and the Player use.
namespace UnityEngine.InputSystem
{
    // Each run of digits is consecutive, so Key.Digit1 + i and Key.Numpad1 + i work for i 0..8.
    public enum Key
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        Space, Enter, Escape, Backspace, Tab,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        PageUp, PageDown, Home, End, Insert, Delete,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt,
    }
}
