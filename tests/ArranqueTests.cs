// El arranque: lee el catálogo, carga lo que haya (lo que falta queda en blanco y avisa),
// arma el museo y, sin paseo.json, deja el aviso en la pantalla de carga.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Paseo.Pruebas
{
    /// <summary>
    /// Each test gets its own temporary folder. Dispose restores streamingAssetsPath and deletes
    /// that folder, so a test that points the catalog elsewhere does not affect the next one.
    /// </summary>
    public class ArranqueTests : IDisposable
    {
        readonly string carpeta = Path.Combine(Path.GetTempPath(), "paseo-arranque-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read when the instance is built, before any test changes the path, so Dispose can put it
        /// back.
        /// </summary>
        readonly string streamingAssets = Application.streamingAssetsPath;

        public void Dispose()
        {
            Application.streamingAssetsPath = streamingAssets;
            // The folder exists only if the test created or filled it. The delete is recursive
            // because the copy keeps subfolders.
            if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
        }

        /// <summary>Una copia de StreamingAssets para este arranque.</summary>
        string CopiaDelCatalogo()
        {
            // This reads the current path, so it must run before the path is pointed at the copy.
            // In the test the call is evaluated before the assignment, which keeps that order.
            string origen = Application.streamingAssetsPath;
            foreach (var f in Directory.GetFiles(origen, "*", SearchOption.AllDirectories))
            {
                string destino = Path.Combine(carpeta, Path.GetRelativePath(origen, f));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                // File.Copy throws if the target already exists, so this runs at most once per
                // instance.
                File.Copy(f, destino);
            }
            return carpeta;
        }

        [Fact]
        public void ArmaElMuseoDelCatalogoAunqueFalteUnaTextura()
        {
            Exposicion.Arrancar(false);
            // Falta el archivo del fondo del cuadro c1.
            Application.streamingAssetsPath = CopiaDelCatalogo();
            File.Delete(Path.Combine(carpeta, "Paseo", "obras", "fondo.png"));

            // A set, because the same progress text is seen on many polls; only the distinct texts
            // are counted.
            var avance = new HashSet<string>();
            // On each poll the lambda records the loading texts, presses "Ahora no" whenever it is
            // shown, and finishes once the ready line is logged.
            Assert.True(Exposicion.Hasta(() =>
            {
                avance.UnionWith(Exposicion.Pantalla().Where(t => t.StartsWith("Colgando las obras")));
                if (Exposicion.Muestra("Ahora no")) Exposicion.Boton("Ahora no");
                return Exposicion.Registrado("[Paseo] Listo");
            }, 60f), "no llegó al Listo:\n" + string.Join("\n", Exposicion.Registro));
            // La pantalla de carga cuenta las obras (19 colgadas y 1 del depósito) hasta la última.
            Assert.Contains("Colgando las obras: 20 de 20", avance);
            // More than 5 distinct texts shows the count advanced step by step rather than jumping
            // to 20 of 20.
            Assert.True(avance.Count > 5, "la pantalla de carga no mostró el avance: " + string.Join(", ", avance));

            // 6 salas, la plaza y 2 por venir; 19 obras colgadas y 1 en el depósito.
            Assert.Contains(Exposicion.Registro, l => l.StartsWith("Log: [Paseo] Listo: 9 salas, 19 obras, camino de " +
                Arranque.Camino.Largo.ToString("0") + " m, plaza de juegos con 6 juegos, 1 obras en el depósito, 10 voces, música de 0:02"));
            Assert.Contains("Warning: [Paseo] Falta la textura obras/fondo.png", Exposicion.Registro);
            // Assert.Same checks identity: the missing background is the shared white texture
            // itself, not a copy.
            Assert.Same(Texture2D.whiteTexture, Arranque.TexturasObras["c1"].fondo);
            // The other texture of c1 still loaded from its file.
            Assert.NotSame(Texture2D.whiteTexture, Arranque.TexturasObras["c1"].impresion);
            Assert.Equal(2, Arranque.Obras["p4"].columnas);

            // Las salas del catálogo, la plaza y las que llegan, en ese orden.
            var rec = UnityEngine.Object.FindAnyObjectByType<Recorrido>();
            // Nine stop types, matching the "9 salas" in the ready line.
            Assert.Equal("estandartes pedestal cuadros bosque plato tendedero juegos montaje remodelacion",
                         string.Join(" ", rec.Paradas.Select(p => p.Datos.tipo)));
            // 19 pieces across the stops; the twentieth work is in the depot and belongs to no
            // stop.
            Assert.Equal(19, rec.Paradas.Sum(p => p.Piezas.Count));
            // The names of the path's siblings under the same parent, checked for the scenery
            // pieces.
            var mundo = Arranque.Camino.transform.parent.Cast<Transform>().Select(t => t.name).ToList();
            foreach (var nombre in new[] { "pasto", "camino", "puerta", "sol", "arbol" })
                Assert.Contains(nombre, mundo);
            Assert.True(rec.CaminanteEnLaMalla, "el caminante no está en la malla de navegación");
            // This has its own 2f limit after the ready line.
            Assert.True(Exposicion.Hasta(() => !Exposicion.Muestra("Calculando por dónde"), 2f), "la pantalla de carga no se fue");
        }

        [Fact]
        public void SinPaseoJsonElAvisoQuedaEnLaPantallaDeCarga()
        {
            Exposicion.Arrancar(false);
            // The folder exists but is empty, so Paseo/paseo.json is missing.
            Directory.CreateDirectory(carpeta);
            Application.streamingAssetsPath = carpeta;
            Exposicion.Esperar(3f);
            Assert.True(Exposicion.Muestra("No se encontró StreamingAssets/Paseo/paseo.json"), string.Join("\n", Exposicion.Pantalla()));
            // Nothing is built when the catalog is missing.
            Assert.True(UnityEngine.Object.FindAnyObjectByType<Recorrido>() == null);
            // Log lines carry their level as a prefix ("Log: ", "Warning: "), so this rules out
            // any exception or error entry.
            Assert.DoesNotContain(Exposicion.Registro, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }

        [Fact]
        public void UnaTexturaLeidaLlevaSuNombreYLaDelSueloSeRepite()
        {
            Motor.Reiniciar();
            byte[] leido = null;
            // Leer gives an enumerator; the loop below drives it to the end so the callback has
            // stored the bytes before they are used.
            var leer = Archivos.Leer("suelo/pasto.png", b => leido = b);
            while (leer.MoveNext()) { }
            var pasto = Archivos.Textura(leido, "suelo/pasto.png", true);
            Assert.Equal("suelo/pasto.png", pasto.name);
            Assert.Equal(TextureWrapMode.Repeat, pasto.wrapMode);
            Assert.Equal(TextureWrapMode.Clamp, Archivos.Textura(leido, "obra").wrapMode);
        }
    }
}
