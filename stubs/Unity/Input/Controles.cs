// Stand-in of the Input System's controls: not the package, only what src/ reads plus the Player's setters.
namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl<TValue> where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    // A button or key. The Player sets what it wants for the next frame; Fijar, at the start of the
    // frame, makes it the state that src/ reads during the whole frame.
    public class ButtonControl
    {
        private bool abajo, antes, sostenido;
        private int pendientes;

        public bool isPressed => abajo;
        public bool wasPressedThisFrame => abajo && !antes;

        /// <summary>Host: press for one frame (the next one), then release.</summary>
        public void Pulsar() { pendientes++; }

        /// <summary>Host: hold down from the next frame until Soltar.</summary>
        public void Mantener() { sostenido = true; }

        /// <summary>Host: release from the next frame.</summary>
        public void Soltar() { sostenido = false; }

        internal void Fijar()
        {
            antes = abajo;
            if (sostenido) { pendientes = 0; abajo = true; return; }
            // Two one-frame presses in a row get an up frame between them, so each one is seen.
            if (pendientes > 0 && !antes) { pendientes--; abajo = true; }
            else abajo = false;
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        private Vector2 valor, pedido;
        // A scroll lasts one frame and goes back to zero; a position stays.
        private readonly bool unCuadro;

        internal Vector2Control(bool unCuadro = false) { this.unCuadro = unCuadro; }

        public override Vector2 ReadValue() => valor;

        internal void Pedir(Vector2 v) { pedido = v; }

        internal void Fijar()
        {
            valor = pedido;
            if (unCuadro) pedido = Vector2.zero;
        }
    }

    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public bool isInProgress => press.isPressed;
    }
}
