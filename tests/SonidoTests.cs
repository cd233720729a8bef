// Pruebas del sonido (Sonido.cs): el ambiente y los efectos hechos al arrancar, los pasos que
// cruzan, las voces y la música leídas de OGG, los anuncios y la música que baja bajo una voz
// (la campana, las voces de cada sala y la tecla V las prueba RecorridoTests).
using System.Linq;
using UnityEngine;
using Xunit;

namespace Paseo.Pruebas
{
    public class SonidoTests
    {
        static AudioSource[] Fuentes() => Sonido.Instancia.GetComponentsInChildren<AudioSource>(true);

        static AudioSource Fuente(string clip) => Fuentes().Single(f => f.clip != null && f.clip.name == clip && f.loop);

        /// <summary>La fuente de las voces: la única del sonido con clip y sin bucle.</summary>
        static AudioSource Voz() => Fuentes().Single(f => f.clip != null && !f.loop);

        [Fact]
        public void ElSitioSuenaYLaMusicaSeCorreBajoLaVozDeLaSala()
        {
            Exposicion.ArrancarEnLaPrimeraSala();
            Assert.True(Exposicion.Registrado("10 voces, música de 0:02"));
            var ambiente = Fuente("ambiente");
            Assert.True(ambiente.isPlaying);
            Assert.Equal(24f, ambiente.clip.length, 2);
            var musica = Fuente("audio/piano.ogg");
            Assert.True(musica.isPlaying);

            // Al llegar a la primera sala habla su voz: la música baja mientras dura, y vuelve.
            var voz = Voz();
            Assert.Equal("audio/sala-1.ogg", voz.clip.name);
            Assert.True(Exposicion.Hasta(() => musica.volume <= 0.06f, 0.5f), "la música no bajó: " + musica.volume);
            Assert.True(voz.isPlaying);
            Assert.True(Exposicion.Hasta(() => !voz.isPlaying, 10f));
            Assert.True(Exposicion.Hasta(() => musica.volume >= 0.2f, 0.5f), "la música no volvió: " + musica.volume);

            // Unos pasos cruzan cerca de quien escucha, con los tacos hechos al arrancar.
            Assert.True(Exposicion.Hasta(() => Motor.Activos<AudioSource>()
                .Any(f => f.clip != null && f.clip.name.StartsWith("taco-") && f.isPlaying), 75f), "no cruzaron pasos");
        }

        [Fact]
        public void CargarSumaLasVocesQueLeeYSaltaLasQueFaltan()
        {
            Exposicion.Arrancar();
            var s = Sonido.Instancia;
            var datos = new AudioDatos
            {
                voces = new[]
                {
                    new VozDatos { id = "despedida", archivo = "audio/bienvenida.ogg" },
                    new VozDatos { id = "sala-1", archivo = "audio/sala-2.ogg" },   // la misma id: queda la última
                    new VozDatos { id = "perdida", archivo = "audio/no-esta.ogg" },
                },
                musica = "audio/tampoco-esta.ogg",
            };
            s.StartCoroutine(s.Cargar(datos));
            Assert.True(Exposicion.Hasta(() => Exposicion.Registrado("audio/tampoco-esta.ogg"), 2f));
            Assert.True(Exposicion.Registrado("Warning: [Paseo] No se pudo cargar el audio audio/no-esta.ogg"));
            Assert.True(Exposicion.Registrado("Warning: [Paseo] No se pudo cargar el audio audio/tampoco-esta.ogg"));
            Assert.False(Exposicion.Registrado("Exception"));
            // Una voz más, ninguna por la que falta, y la música que ya sonaba sigue.
            Assert.Equal("11 voces, música de 0:02", s.Resumen);
            Assert.True(Fuente("audio/piano.ogg").isPlaying);

            s.Anunciar("despedida");
            Assert.True(Exposicion.Registrado("[Paseo] voz: despedida"));
            Assert.Equal("audio/bienvenida.ogg", Voz().clip.name);
            s.Anunciar("sala-1");
            Assert.Equal("audio/sala-2.ogg", Voz().clip.name);
            Exposicion.Cuadro();
            // La que no se pudo leer no suena ni corta a la que habla.
            s.Anunciar("perdida");
            Exposicion.Cuadro();
            Assert.False(Exposicion.Registrado("voz: perdida"));
            Assert.True(Voz().isPlaying);
            Assert.Equal("audio/sala-2.ogg", Voz().clip.name);
        }
    }
}
