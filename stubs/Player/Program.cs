// Stand-in of the Unity Player (not Unity): runs the scene's frames at Application.targetFrameRate
// until Application.Quit, and reads standard input as the user's devices and screen.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Paseo.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Con PASEO_RELOJ_FIJO=1 cada cuadro dura 1/60 s exactos y no se espera al reloj real.
            bool fijo = Environment.GetEnvironmentVariable("PASEO_RELOJ_FIJO") == "1";
            var ordenes = new BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = Console.In.ReadLine()) != null) ordenes.Add(l);
            }) { IsBackground = true }.Start();

            Anfitrion.Preparar();
            var reloj = Stopwatch.StartNew();
            double anterior = 0, proximo = 0;
            float seguirLeyendo = 0f;
            while (!Motor.Salir)
            {
                int cps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double ahora = reloj.Elapsed.TotalSeconds;
                // Con captureFramerate el motor no espera al reloj: cada cuadro avanza 1/cps del juego.
                if (!fijo && Time.captureFramerate <= 0 && ahora < proximo)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(proximo - ahora));
                    ahora = reloj.Elapsed.TotalSeconds;
                }
                proximo = Time.captureFramerate > 0 ? ahora : Math.Max(proximo + 1.0 / cps, ahora);
                float dt = fijo ? 1f / 60f : (float)(ahora - anterior);
                anterior = ahora;

                if (Time.realtimeSinceStartup >= seguirLeyendo && ordenes.TryTake(out var orden))
                {
                    // Una orden mal escrita (una tecla que no existe, un número que falta) no corta la visita.
                    try { seguirLeyendo = Time.realtimeSinceStartup + Anfitrion.Ordenar(orden, Console.Out); }
                    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                    { Console.WriteLine("[Player] No entiendo la orden \"" + orden + "\": " + e.Message); }
                }
                Anfitrion.AntesDelCuadro();
                Motor.Paso(dt);
            }
            return 0;
        }
    }
}
