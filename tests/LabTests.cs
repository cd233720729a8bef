// Pruebas del laboratorio: el recorrido automático (-labTour), los fragmentos (-labClips) y
// LabSceneSwitcher. Lo que lee la línea de órdenes se prueba corriendo el Player aparte, con el
// reloj fijo (PASEO_RELOJ_FIJO=1), como se lo corre a mano.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Paseo.Pruebas
{
    public sealed class LabTests : IDisposable
    {
        /// <summary>Una carpeta propia por prueba, con ruta absoluta, como la pasa quien corre el laboratorio.</summary>
        readonly string carpeta = Path.Combine(Path.GetTempPath(), "paseo-lab-" + Guid.NewGuid().ToString("N"));

        public LabTests() => Directory.CreateDirectory(carpeta);

        public void Dispose() => Directory.Delete(carpeta, true);

        (int codigo, string registro) Player(string entrada, params string[] argumentos) =>
            Exposicion.Player(carpeta, entrada, argumentos);

        static void SinExcepciones(string registro) => Assert.DoesNotContain("Exception", registro);

        [Fact]
        public void ElRecorridoDeLaboratorioPasaPorTodoYCierra()
        {
            string foto = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Paseo", "obras", "impresion.png");
            var (codigo, registro) = Player("", "-labTour", carpeta, "-labTourSpeed", "14", "-labFotoPrueba", foto);
            Assert.Equal(0, codigo);
            SinExcepciones(registro);
            string[] lineas = File.ReadAllLines(Path.Combine(carpeta, "recorrido.txt"));
            string texto = string.Join("\n", lineas);
            Assert.EndsWith("fin del recorrido", lineas[^1]);

            // La foto de prueba entra por el fotomatón y cada captura anotada quedó escrita.
            Assert.Contains("con la foto del fotomatón", registro);
            Assert.True(File.Exists(Path.Combine(carpeta, "00-fotomaton-3-sticker.png")));
            var capturas = lineas.Select(l => Regex.Match(l, @"captura (\S+) \(")).Where(m => m.Success).ToList();
            Assert.True(capturas.Count > 80);
            foreach (var m in capturas)
                Assert.True(File.Exists(Path.Combine(carpeta, m.Groups[1].Value + ".png")), m.Groups[1].Value);

            // Las nueve paradas; las seis abiertas, con sus cinco encuadres; las dos cerradas, con su panel.
            for (int k = 1; k <= 9; k++) Assert.Contains($"viaje a la parada {k} (", texto);
            for (int k = 1; k <= 6; k++)
                for (int i = 0; i <= 4; i++)
                    Assert.Single(Directory.GetFiles(carpeta, $"p{k}-{i}-*.png"));
            Assert.Equal(6, lineas.Count(l => l.Contains("  llegada: ")));
            Assert.Equal(2, lineas.Count(l => l.Contains("cerrada (") && l.EndsWith("panel True · sin obra True")));

            // Los juegos terminan.
            Assert.Contains("rompecabezas armado: True", texto);
            Assert.Contains("memoria: 6 pares, terminada True", texto);
            Assert.Matches(@"tragamonedas: virales [1-9]", texto);
            Assert.Contains("(en la nube 10)", texto);
            Assert.Contains("escondidas: 4 de 4", texto);
            Assert.Matches(@"toque: recibidos [1-9]", texto);

            // La caminata libre avanza por la malla y los saltos fotografían dos paradas.
            var caminata = Regex.Match(texto, @"en la malla True, se movió (\d+\.\d) m");
            Assert.True(caminata.Success && float.Parse(caminata.Groups[1].Value, CultureInfo.InvariantCulture) > 1.5f, texto);
            Assert.True(File.Exists(Path.Combine(carpeta, "saltos-2.png")));

            // Con el pasto caro el camino da la vuelta por las baldosas.
            var medida = Regex.Matches(texto, @"navegación con pasto a costo (\d+): (\d+) m \(en línea recta (\d+) m\), (\d+) %")
                .Select(m => m.Groups.Values.Skip(1).Select(g => int.Parse(g.Value)).ToArray()).ToList();
            Assert.Equal(2, medida.Count);
            Assert.Equal(new[] { 3, 1 }, medida.Select(m => m[0]));
            Assert.True(medida[0][1] > medida[1][1] && medida[0][3] > medida[1][3], texto);
        }

        [Fact]
        public void LosFragmentosGrabanSusSieteSecuenciasYCierran()
        {
            var (codigo, registro) = Player("", "-labClips", carpeta);
            Assert.Equal(0, codigo);
            SinExcepciones(registro);
            // Sin el umbral: el museo se graba ya levantado.
            Assert.DoesNotContain("[Paseo] umbral:", registro);
            string texto = File.ReadAllText(Path.Combine(carpeta, "fragmentos.txt"));
            foreach (var (nombre, cuadros) in new[] { ("aereo", 150), ("estandartes", 100), ("llegada", 70), ("cuadro", 45),
                                                      ("bosque", 100), ("plato", 60), ("tendedero", 75) })
            {
                Assert.Contains($"fragmento {nombre}: {cuadros} cuadros", texto);
                var archivos = Directory.GetFiles(Path.Combine(carpeta, nombre), "*.png");
                Assert.Equal(cuadros, archivos.Length);
                Assert.True(File.Exists(Path.Combine(carpeta, nombre, $"f{cuadros - 1:0000}.png")));
            }
            Assert.EndsWith("fin de los fragmentos", texto.TrimEnd());
        }

        [Fact]
        public void LabSceneSwitcherCapturaGrabaYCierraSolo()
        {
            string foto = Path.Combine(carpeta, "escena.png");
            var (codigo, registro) = Player("", "-labScene", "Paseo", "-labScreenshot", foto, "-labScreenshotDelay", "1", "-labQuitAfter", "5");
            Assert.Equal(0, codigo);
            Assert.Contains("[Lab] Captura solicitada: " + foto, registro);
            Assert.Contains("[Lab] Cierre automático", registro);

            // El video: 1.5 s a 10 cuadros por segundo, después de medio segundo, y cierra.
            string video = Path.Combine(carpeta, "video");
            (codigo, registro) = Player("", "-labVideo", video, "-labVideoFps", "10", "-labVideoSeconds", "1.5", "-labVideoDelay", "0.5");
            Assert.Equal(0, codigo);
            SinExcepciones(registro);
            Assert.Contains("[Lab] Video: 15 cuadros en " + video, registro);
            Assert.Equal(15, Directory.GetFiles(video, "f*.png").Length);
            Assert.True(File.Exists(Path.Combine(video, "f0014.png")));
        }

        [Fact]
        public void UnaEscenaQueNoEstaSoloSeAnotaYSinRutaNoHayCaptura()
        {
            // La escena pedida no existe, y -labScreenshot llega último, sin ruta.
            var (codigo, registro) = Player("", "-labScene", "Nada", "-labQuitAfter", "3", "-labScreenshot");
            Assert.Equal(0, codigo);
            Assert.Contains("Error: [Lab] Escena no encontrada: Nada", registro);
            Assert.DoesNotContain("[Lab] Captura solicitada", registro);
            Assert.Contains("[Lab] Cierre automático", registro);
            Assert.Empty(Directory.GetFileSystemEntries(carpeta));
        }

        [Fact]
        public void ElMenuDeF1CargaLaEscenaYSale()
        {
            var antes = Exposicion.Arrancar();
            Assert.True(Exposicion.Muestra("F1: selector de escenas"));
            Exposicion.Tecla(Key.F1);
            Assert.True(Exposicion.Muestra("Escenas del build — F1 para cerrar"));
            Assert.True(Exposicion.Muestra("> 0. Paseo"));

            // Cargar la escena la arma de nuevo desde cero, y el menú se cierra.
            Exposicion.Boton("0. Paseo");
            Exposicion.Cuadro();
            Assert.True(antes == null);
            Assert.False(Exposicion.Muestra("Escenas del build"));
            Assert.True(Exposicion.Hasta(() =>
            {
                if (Exposicion.Muestra("Ahora no")) Exposicion.Boton("Ahora no");
                return Exposicion.Registro.Count(l => l.Contains("[Paseo] Listo")) == 2;
            }, 60f));
            Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<Recorrido>());

            Exposicion.Tecla(Key.F1);
            Exposicion.Boton("Salir");
            Assert.True(Motor.Salir);
        }
    }
}
