// Stand-in of the Input System's devices (Keyboard, Mouse, Touchscreen, Gamepad): not the package,
// only what src/ reads plus the host's calls to create them and set their state.
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    // Host side: the devices exist only once the host creates them (the Player and tests do).
    // Their state, set between frames, is latched when a frame starts (Motor.AlEmpezarCuadro).
    public static class InputSystem
    {
        static InputSystem() { Motor.AlEmpezarCuadro += Fijar; }

        /// <summary>Host: make a new Keyboard.current and Mouse.current, all keys up.</summary>
        public static void CrearTecladoYRaton()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }

        private static void Fijar()
        {
            Keyboard.current?.Fijar();
            Mouse.current?.Fijar();
        }
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; }

        private readonly ButtonControl[] teclas;

        internal Keyboard()
        {
            teclas = new ButtonControl[(int)Key.F1 + 1];
            for (int i = 0; i < teclas.Length; i++) teclas[i] = new ButtonControl();
        }

        public ButtonControl this[Key key] => teclas[(int)key];

        public ButtonControl aKey => this[Key.A];
        public ButtonControl dKey => this[Key.D];
        public ButtonControl eKey => this[Key.E];
        public ButtonControl fKey => this[Key.F];
        public ButtonControl hKey => this[Key.H];
        public ButtonControl lKey => this[Key.L];
        public ButtonControl mKey => this[Key.M];
        public ButtonControl nKey => this[Key.N];
        public ButtonControl pKey => this[Key.P];
        public ButtonControl rKey => this[Key.R];
        public ButtonControl sKey => this[Key.S];
        public ButtonControl vKey => this[Key.V];
        public ButtonControl wKey => this[Key.W];
        public ButtonControl spaceKey => this[Key.Space];
        public ButtonControl enterKey => this[Key.Enter];
        public ButtonControl escapeKey => this[Key.Escape];
        public ButtonControl backspaceKey => this[Key.Backspace];
        public ButtonControl leftArrowKey => this[Key.LeftArrow];
        public ButtonControl rightArrowKey => this[Key.RightArrow];
        public ButtonControl upArrowKey => this[Key.UpArrow];
        public ButtonControl downArrowKey => this[Key.DownArrow];
        public ButtonControl pageUpKey => this[Key.PageUp];
        public ButtonControl pageDownKey => this[Key.PageDown];

        /// <summary>Host: press a key for the next frame only.</summary>
        public void Pulsar(Key key) { this[key].Pulsar(); }

        /// <summary>Host: hold a key down from the next frame until Soltar.</summary>
        public void Mantener(Key key) { this[key].Mantener(); }

        /// <summary>Host: release a held key from the next frame.</summary>
        public void Soltar(Key key) { this[key].Soltar(); }

        /// <summary>The first key that went down this frame, or None (IMGUI makes its KeyDown from it).</summary>
        internal Key PrimeraPulsada()
        {
            for (int i = 1; i < teclas.Length; i++)
                if (teclas[i].wasPressedThisFrame) return (Key)i;
            return Key.None;
        }

        internal void Fijar()
        {
            foreach (var t in teclas) t.Fijar();
        }
    }

    public abstract class Pointer
    {
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; internal set; }

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control scroll { get; } = new Vector2Control(unCuadro: true);

        internal Mouse() { }

        /// <summary>Host: the pointer's pixel position from the next frame on (origin bottom-left).</summary>
        public void Mover(Vector2 posicion) { position.Pedir(posicion); }

        /// <summary>Host: wheel movement for the next frame only (positive is forward).</summary>
        public void Rueda(float dy) { scroll.Pedir(new Vector2(0f, dy)); }

        // Buttons: leftButton.Mantener() / leftButton.Soltar() / leftButton.Pulsar(), same for rightButton.

        internal void Fijar()
        {
            position.Fijar();
            scroll.Fijar();
            leftButton.Fijar();
            rightButton.Fijar();
        }
    }

    // No touch screen in the stand-in: current stays null.
    public class Touchscreen
    {
        public static Touchscreen current { get; }

        private readonly TouchControl[] dedos = { new TouchControl(), new TouchControl() };

        private Touchscreen() { }

        public TouchControl primaryTouch => dedos[0];
        public ReadOnlyArray<TouchControl> touches => new ReadOnlyArray<TouchControl>(dedos);
    }

    // No gamepad in the stand-in: current stays null.
    public class Gamepad
    {
        public static Gamepad current { get; }

        private Gamepad() { }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency) { }
        public void ResetHaptics() { }
    }
}
