// Stand-in of Unity's IMGUI (GUI, GUILayout, GUISkin, GUIStyle): not the engine; nothing is drawn,
// the labels and buttons of each frame are recorded for the host, and the host can press a button.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class GUIStyle { }

    public class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUI
    {
        public static int depth { get; set; }
        public static GUISkin skin { get; } = new GUISkin();

        private static readonly List<string> dibujado = new List<string>();
        private static string pedido, pedidoDelCuadro;

        /// <summary>
        /// Host: the labels and buttons drawn in the last frame's OnGUI, in order; a button reads
        /// "[label]".
        /// </summary>
        public static IReadOnlyList<string> Pantalla => dibujado;

        /// <summary>Host: whether the last frame drew a button whose label contains texto.</summary>
        public static bool HayBoton(string texto)
        {
            foreach (var d in dibujado)
                if (d.StartsWith("[") && d.Contains(texto)) return true;
            return false;
        }

        /// <summary>
        /// Host: in the next frame's OnGUI, the first GUILayout.Button whose label contains texto
        /// returns true (once). Unmatched, the request is dropped after that frame.
        /// </summary>
        public static void PulsarBoton(string texto) { pedido = texto; }

        public static void Label(Rect position, string text) { dibujado.Add(text); }

        internal static bool Boton(string text)
        {
            dibujado.Add("[" + text + "]");
            if (pedidoDelCuadro == null || !text.Contains(pedidoDelCuadro)) return false;
            pedidoDelCuadro = null;
            return true;
        }

        // Before OnGUI: a fresh list, the host's press request, and Event.current (a KeyDown when a
        // key went down this frame, else a Repaint).
        private static void AntesDeGUI()
        {
            dibujado.Clear();
            pedidoDelCuadro = pedido;
            pedido = null;
            var tecla = InputSystem.Keyboard.current?.PrimeraPulsada() ?? InputSystem.Key.None;
            Event.current = tecla != InputSystem.Key.None
                ? new Event(EventType.KeyDown, tecla == InputSystem.Key.F1 ? KeyCode.F1 : KeyCode.None)
                : new Event(EventType.Repaint, KeyCode.None);
        }

        private static void DespuesDeGUI() { pedidoDelCuadro = null; }

        // Hooked when the library loads, so every frame's OnGUI finds Event.current ready.
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Enganchar()
        {
            Motor.AntesDeGUI += AntesDeGUI;
            Motor.DespuesDeGUI += DespuesDeGUI;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Label(default, text); }
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Boton(text);
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
    }
}
