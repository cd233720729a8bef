// Test harness: starts the exhibition as the Player does (Anfitrion), on a fixed clock of 1/60 s,
// and gives the tests the user's keys, clicks, buttons and screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Paseo.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Paseo.Pruebas
{
    public static class Exposicion
    {
        public const float Paso = 1f / 60f;
        /// <summary>Lo que el programa escribió en el registro desde el último Arrancar, "tipo: texto".</summary>
        public static readonly List<string> Registro = new List<string>();

        static Exposicion()
        {
            Debug.EnConsola = false;
            Debug.AlEscribir += (tipo, texto) => Registro.Add(tipo + ": " + texto);
        }

        /// <summary>Arranca la escena "Paseo" desde cero y espera al "Listo" de Arranque
        /// (sin foto: al fotomatón le dice "Ahora no").</summary>
        public static Recorrido Arrancar(bool esperarListo = true)
        {
            Motor.Reiniciar();
            Registro.Clear();
            Anfitrion.Preparar();
            if (!esperarListo) return null;
            Assert.True(Hasta(() =>
            {
                if (Anfitrion.Pantalla().Contains("Ahora no")) Boton("Ahora no");
                return Registrado("[Paseo] Listo");
            }, 60f), "no llegó al Listo:\n" + string.Join("\n", Registro));
            return UnityEngine.Object.FindAnyObjectByType<Recorrido>();
        }

        /// <summary>Arranca y espera a que termine la intro y la visita guiada llegue a la primera sala.</summary>
        public static Recorrido ArrancarEnLaPrimeraSala()
        {
            var rec = Arrancar();
            Assert.True(Hasta(() => !rec.EnIntro && !rec.Viajando && rec.Pieza != null, 90f), "no llegó a la primera sala");
            return rec;
        }

        /// <summary>Corre el Player aparte, en esa carpeta, con esos argumentos y esa entrada;
        /// da su código de salida y lo que escribió.</summary>
        public static (int codigo, string registro) Player(string carpeta, string entrada, params string[] argumentos)
        {
            string dotnet = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
            var info = new System.Diagnostics.ProcessStartInfo(dotnet)
            {
                WorkingDirectory = carpeta,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
            foreach (var a in argumentos) info.ArgumentList.Add(a);
            info.Environment["PASEO_RELOJ_FIJO"] = "1";
            var registro = new StringBuilder();
            using var p = new System.Diagnostics.Process { StartInfo = info };
            p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (registro) registro.AppendLine(e.Data); };
            p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (registro) registro.AppendLine(e.Data); };
            p.Start();
            p.BeginOutputReadLine(); p.BeginErrorReadLine();
            p.StandardInput.Write(entrada);
            p.StandardInput.Close();
            if (!p.WaitForExit(150_000)) { p.Kill(true); Assert.Fail("el Player no terminó:\n" + registro); }
            p.WaitForExit();
            return (p.ExitCode, registro.ToString());
        }

        public static bool Registrado(string texto) => Registro.Exists(l => l.Contains(texto));

        public static void Cuadro()
        {
            Anfitrion.AntesDelCuadro();
            Motor.Paso(Paso);
        }

        public static void Esperar(float segundos)
        {
            for (float t = 0; t < segundos; t += Paso) Cuadro();
        }

        /// <summary>Avanza cuadros hasta que se cumpla la condición o pase el tiempo; dice si se cumplió.</summary>
        public static bool Hasta(Func<bool> condicion, float segundos)
        {
            for (float t = 0; t < segundos; t += Paso)
            {
                if (condicion()) return true;
                Cuadro();
            }
            return condicion();
        }

        /// <summary>Una orden del Player ("tecla M", "clic 640 360", "mantener W 2", ...) y un cuadro.</summary>
        public static void Orden(string linea)
        {
            float espera = Anfitrion.Ordenar(linea, TextWriter.Null);
            Cuadro();
            if (espera > 0) Esperar(espera);
        }

        public static void Tecla(Key k) { Keyboard.current.Pulsar(k); Cuadro(); Cuadro(); }

        public static void Boton(string texto) { Anfitrion.Boton(texto, TextWriter.Null); Cuadro(); }

        public static List<string> Pantalla() => Anfitrion.Pantalla();

        public static bool Muestra(string texto) => Pantalla().Exists(t => t.Contains(texto));
    }
}
