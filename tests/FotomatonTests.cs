/*
 * Drives the photo-booth question that appears at startup through the Exposicion harness, and
 * checks both ways out of it. Preguntar restarts without the harness answering for the visitor.
 * Posar waits through the countdown to the three result buttons. Listo waits for the "[Paseo]
 * Listo" log line and fetches the Recorrido. The accepted path checks the printed sticker texture,
 * that the photo hangs hidden as the clothesline stop's arrival surprise and sits loose in the
 * cloud game, and that it shows when the tour jumps there. The two declining paths check that no
 * photo is kept anywhere.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Paseo.Pruebas
{
    public class FotomatonTests
    {
        /// <summary>Arranca sin contestar por el visitante y espera la pregunta del fotomatón.</summary>
        static void Preguntar()
        {
            // With false, Arrancar returns before its waiting loop, so nobody presses "Ahora no"
            // and the question stays up for the test to answer.
            Exposicion.Arrancar(false);
            Assert.True(Exposicion.Hasta(() => Exposicion.Muestra("Sacarme una foto"), 10f));
            Assert.True(Exposicion.Muestra("Fotomatón"));
        }

        /// <summary>Con la cámara prendida: la cuenta 3, 2, 1 y la foto, con sus tres botones.</summary>
        static void Posar()
        {
            Assert.True(Exposicion.Hasta(() => Exposicion.Muestra("Mirá a la cámara"), 5f));
            foreach (var n in new[] { "3", "2", "1" })
                Assert.True(Exposicion.Hasta(() => Exposicion.Pantalla().Contains(n), 1.5f), "la cuenta no pasó por " + n);
            Assert.True(Exposicion.Hasta(() => Exposicion.Muestra("¡Listo!"), 2f));
            Assert.True(Exposicion.Muestra("¡Me gusta!") && Exposicion.Muestra("Otra vez") && Exposicion.Muestra("Mejor no"));
        }

        /// <summary>
        /// This is the same wait as in Arrancar but without answering the booth: the caller has
        /// already pressed a button, so the Listo line can only follow that choice.
        /// </summary>
        static Recorrido Listo()
        {
            Assert.True(Exposicion.Hasta(() => Exposicion.Registrado("[Paseo] Listo"), 60f));
            return UnityEngine.Object.FindAnyObjectByType<Recorrido>();
        }

        [Fact]
        public void LaFotoAceptadaCuelgaEnElTendederoYEntraALosJuegos()
        {
            Preguntar();
            Exposicion.Boton("Sacarme una foto");
            Posar();
            var foto = UnityEngine.Object.FindAnyObjectByType<Fotomaton>();
            Assert.True(foto.HayFoto);
            // "Otra vez" must start a fresh countdown, so the second Posar again waits for "Mirá a
            // la cámara" and 3, 2, 1.
            Exposicion.Boton("Otra vez");
            Exposicion.Cuadro();
            Posar();
            Exposicion.Boton("¡Me gusta!");
            var rec = Listo();
            Assert.True(foto.Terminado && foto.HayFoto);
            Assert.True(Exposicion.Registrado("con la foto del fotomatón"));
            Exposicion.Esperar(1f);
            // One second after startup has finished, the booth's own "¡Listo!" caption must be
            // gone from the screen.
            Assert.False(Exposicion.Muestra("¡Listo!"));

            // El sticker: la cara que dio la cámara, el borde de papel y afuera transparente.
            var px = Arranque.TexturasObras[Fotomaton.Id].impresion.GetPixels32();
            // 512 × 512 is 262144 pixels. GetPixels32 is row by row, so 256 * 512 + 256 is the
            // centre pixel (row 256, column 256), which must be the camera's grey. Adding 225
            // moves to column 481 of the same row, which falls on the white paper border. px[0] is
            // a corner and must be fully transparent.
            Assert.Equal(512 * 512, px.Length);
            Assert.Equal(new Color32(128, 128, 128, 255), px[256 * 512 + 256]);
            Assert.Equal(new Color32(255, 255, 255, 255), px[256 * 512 + 256 + 225]);
            Assert.Equal(0, px[0].a);

            // Cuelga escondida en el tendedero, como sorpresa de la llegada, y la nube la tiene suelta.
            var tendedero = rec.Paradas.First(p => p.Datos.tipo == "tendedero");
            // First throws if no stop has the type "tendedero", so a missing clothesline fails
            // here.
            Assert.Equal(Fotomaton.Id, tendedero.Sorpresa.Datos.id);
            var sorpresa = tendedero.Sorpresa;
            // Assert.Same requires the surprise to be the very object the stop uses as its arrival
            // piece, not merely an equal one.
            Assert.Same(sorpresa, tendedero.Llegada);
            // Passing true also includes inactive children; the photo is hidden only if none of
            // its renderers is enabled.
            Assert.DoesNotContain(sorpresa.GetComponentsInChildren<Renderer>(true), r => r.enabled);
            Assert.Equal(Fotomaton.Id, Juegos.Instancia.Foto.id);
            var nube = Juegos.Instancia.Buscar<Nube>();
            Assert.Contains(nube.GetComponentsInChildren<Pieza>(true), p => p.Datos.id == Fotomaton.Id);

            // Al llegar al tendedero es la primera que se mira, y aparece.
            Assert.True(Exposicion.Hasta(() => !rec.EnIntro, 30f));
            // The test jumps through the "Saltos" menu and then the "6 Tendedero" button. Before
            // each click it waits until no jump is in progress and the label is on screen.
            foreach (var b in new[] { "Saltos", "6 Tendedero" })
            {
                Assert.True(Exposicion.Hasta(() => !rec.Saltando && Exposicion.Muestra(b), 5f));
                Exposicion.Boton(b);
            }
            Assert.True(Exposicion.Hasta(() => rec.Pieza == sorpresa && Exposicion.Muestra("Vos, en el Museo"), 5f));
            // Arrival must select the surprise and show its caption; the next wait then needs at
            // least one of its renderers to turn on within 3 s.
            Assert.True(Exposicion.Hasta(() => sorpresa.GetComponentsInChildren<Renderer>(true).Any(r => r.enabled), 3f));
        }

        [Fact]
        public void AhoraNoYMejorNoSiguenLaVisitaSinFoto()
        {
            Preguntar();
            Exposicion.Boton("Ahora no");
            Listo();
            // After "Ahora no" the booth object still exists but holds no photo.
            Assert.False(UnityEngine.Object.FindAnyObjectByType<Fotomaton>().HayFoto);
            Assert.False(Exposicion.Registrado("con la foto"));
            Assert.Null(Juegos.Instancia.Foto);

            // Preguntar restarts through Motor.Reiniciar, so this second round starts from a fresh
            // scene and "Registro" no longer holds the first round's lines.
            Preguntar();
            Exposicion.Boton("Sacarme una foto");
            Posar();
            Exposicion.Boton("Mejor no");
            var rec = Listo();
            Assert.False(UnityEngine.Object.FindAnyObjectByType<Fotomaton>().HayFoto);
            Assert.False(Exposicion.Registrado("con la foto"));
            Assert.Null(Juegos.Instancia.Foto);
            // With "Mejor no" after a real countdown, the clothesline also gets no surprise.
            Assert.Null(rec.Paradas.First(p => p.Datos.tipo == "tendedero").Sorpresa);
        }
    }
}
