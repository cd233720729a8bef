// Stand-in of the Input System's Key enum: not the package, only the keys src/ and the Player use.
namespace UnityEngine.InputSystem
{
    // Each run of digits is consecutive, so Key.Digit1 + i and Key.Numpad1 + i work for i 0..4.
    public enum Key
    {
        None,
        A, D, E, F, H, L, M, N, P, R, S, V, W,
        Digit1, Digit2, Digit3, Digit4, Digit5,
        Numpad1, Numpad2, Numpad3, Numpad4, Numpad5,
        Space, Enter, Escape, Backspace,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        PageUp, PageDown, F1,
    }
}
