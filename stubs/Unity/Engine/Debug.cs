// Stand-in of Unity's Debug: not the engine, only what src/ calls. Writes to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every message: (kind: "Log", "Warning", "Error" or "Exception", text).</summary>
        public static event Action<string, string> AlEscribir;
        /// <summary>False keeps messages off the console (they still reach AlEscribir).</summary>
        public static bool EnConsola { get; set; } = true;

        public static void Log(object message) => Escribir("Log", message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Escribir("Warning", message?.ToString() ?? "Null");
        public static void LogError(object message) => Escribir("Error", message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Escribir("Exception", exception?.ToString() ?? "Null");

        static void Escribir(string tipo, string texto)
        {
            if (EnConsola)
            {
                if (tipo == "Log") Console.Out.WriteLine(texto);
                else Console.Error.WriteLine((tipo == "Warning" ? "Warning: " : tipo == "Error" ? "Error: " : "") + texto);
            }
            AlEscribir?.Invoke(tipo, texto);
        }
    }
}
