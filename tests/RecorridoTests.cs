// El recorrido como lo usa la visitante: la intro, la visita guiada, la inspección de una obra,
// los modos, la caminata libre, los saltos, las atracciones, el sonido y la ayuda.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Paseo.Pruebas
{
    public class RecorridoTests
    {
        static void Hasta(Func<bool> condicion, float segundos, string falla = "no pasó a tiempo") =>
            Assert.True(Exposicion.Hasta(condicion, segundos), falla);

        static void Tecla(Key k) => Exposicion.Tecla(k);

        static bool Muestra(string texto) => Exposicion.Muestra(texto);

        /// <summary>Arranca, deja terminar la intro y salta (M, M y luego N) hasta la parada k.</summary>
        static Recorrido EnLaSala(int k)
        {
            var rec = Exposicion.Arrancar();
            Hasta(() => !rec.EnIntro, 20f, "la intro no terminó");
            Tecla(Key.M);
            Tecla(Key.M);
            for (int i = 0; i < 12; i++)
            {
                Hasta(() => !rec.Saltando, 5f, "el salto no terminó");
                if (rec.ParadaActual == k) return rec;
                Tecla(Key.N);
            }
            throw new Exception("no llegó a la parada " + k);
        }

        /// <summary>La fuente de los efectos de Sonido: la única sin clip propio (suena a puro PlayOneShot).</summary>
        static AudioSource Efectos() =>
            Sonido.Instancia.GetComponentsInChildren<AudioSource>(true).Single(s => s.clip == null);

        static Vector2 EnPantalla(Vector3 p)
        {
            var s = Camera.main.WorldToScreenPoint(p);
            Assert.True(s.z > 0 && s.x > 0 && s.x < Screen.width && s.y > 0 && s.y < Screen.height, "no se ve " + p);
            return new Vector2(s.x, s.y);
        }

        /// <summary>Un clic en el punto de la pantalla: aprieta en un cuadro y suelta en el siguiente.</summary>
        static void Clic(Vector2 p)
        {
            Exposicion.Orden($"clic {p.x:0} {p.y:0}");
            Exposicion.Cuadro();
        }

        static Vector3 Camara => Camera.main.transform.position;

        [Fact]
        public void LaIntroVuelaElDronAbreLaPuertaYElMuseoBrotaAlCruzarla()
        {
            var rec = Exposicion.Arrancar();
            var puerta = Puerta.Instancia;
            var sala = rec.Paradas[0];
            var mundo = sala.transform.parent;
            var pieza = sala.Piezas[0].GetComponentInChildren<Renderer>();
            // El dron, alto sobre la puerta cerrada; el museo, escondido del otro lado.
            Exposicion.Cuadro();
            Assert.True(rec.EnIntro);
            Assert.True(Camara.y > 8f, "la intro no empieza en el dron");
            Assert.False(puerta.Abierta || Umbral.Cruzado || pieza.enabled);
            // La puerta y el paisaje se quedan; el plano del museo mira hacia donde llega el visitante.
            Assert.All(puerta.GetComponentsInChildren<Renderer>(true), r => Assert.True(r.enabled));
            Assert.True(mundo.Cast<Transform>().First(t => t.name == "arbol").GetComponentInChildren<Renderer>().enabled);
            var plano = mundo.GetComponentsInChildren<Transform>(true).First(t => t.name == "plano");
            var llega = Arranque.Camino.Posicion(Arranque.Camino.Normalizar(-6f));
            Assert.True(Vector3.Angle(-plano.forward, Vector3.ProjectOnPlane(llega - plano.position, Vector3.up)) < 1f);

            // La mezcla baja al riel, a la altura de los ojos, y la puerta se abre.
            Hasta(() => puerta.Abierta, 10f, "la puerta no se abrió");
            Assert.True(rec.EnIntro);
            Assert.InRange(Camara.y, 1.4f, 1.9f);
            Exposicion.Esperar(1.7f);
            Assert.Equal(-105f, Mathf.DeltaAngle(0, puerta.transform.Cast<Transform>().Single(t => t.name == "hoja").localEulerAngles.y), 0);
            Assert.False(Umbral.Cruzado);

            // La visita empieza sola; al cruzar la puerta el camino está enseguida y el museo brota hasta su lugar.
            Hasta(() => !rec.EnIntro, 5f);
            Assert.True(rec.Viajando, "la visita guiada no empezó sola");
            Hasta(() => Umbral.Cruzado, 10f, "no cruzó la puerta");
            Assert.True(Exposicion.Registrado("[Paseo] el museo aparece (cruzando la puerta)"));
            var camino = mundo.Cast<Transform>().Single(t => t.name == "camino");
            Assert.True(camino.GetComponent<Renderer>().enabled && camino.localPosition == Vector3.zero);
            var basePos = sala.transform.localPosition;
            Hasta(() => pieza.enabled, 5f, "la sala no apareció");
            Assert.True(sala.transform.localPosition.y < basePos.y - 1f, "la sala no brota desde abajo");
            Hasta(() => sala.transform.localPosition == basePos, 5f, "la sala no llegó a su lugar");
            Hasta(() => rec.ParadaActual == 0 && rec.Pieza == sala.Llegada, 40f, "no llegó a la primera sala");
        }

        [Fact]
        public void ConMDuranteLaIntroLaAyudaDeCaminarSaleAlTerminar()
        {
            var rec = Exposicion.Arrancar();
            Exposicion.Cuadro();
            Assert.True(rec.EnIntro);
            Tecla(Key.M);
            Assert.Equal(Modo.Libre, rec.Modo);
            Hasta(() => !rec.EnIntro, 20f, "la intro no terminó");
            Exposicion.Cuadro();
            Assert.True(Muestra("WASD o flechas: caminar"), "sin la ayuda de la caminata libre");
        }

        [Fact]
        public void LaVisitaGuiadaSigueALaSalaSiguiente()
        {
            var rec = EnLaSala(0);
            Tecla(Key.M);
            Assert.Equal(Modo.Guiado, rec.Modo);

            void Seguir(Action orden, int k)
            {
                orden();
                Assert.True(rec.Viajando);
                Assert.True(Muestra("Hacia la sala " + (k + 1) + " · " + rec.Paradas[k].Datos.nombre));
                Hasta(() => rec.ProgresoViaje > 0.95f, 40f);
                Assert.False(Efectos().isPlaying);
                Hasta(() => !rec.Viajando, 5f, "no llegó a la sala " + (k + 1));
                // Al llegar: la obra de llegada, la campana y la voz de la sala.
                Assert.Equal(k, rec.ParadaActual);
                Assert.Same(rec.Paradas[k].Llegada, rec.Pieza);
                Assert.True(Efectos().isPlaying, "no sonó la campana");
                Assert.True(Exposicion.Registrado("[Paseo] voz: sala-" + (k + 1)));
                Exposicion.Esperar(0.5f);
                Assert.True(Muestra(rec.Pieza.Datos.titulo));
            }
            Seguir(() => Tecla(Key.Space), 1);
            Seguir(() => Exposicion.Boton("Seguir la visita"), 2);
            Seguir(() => Tecla(Key.Enter), 3);
        }

        [Fact]
        public void SinObrasLaParadaMuestraLaPlazaOLaSalaCerrada()
        {
            var rec = EnLaSala(6);
            Assert.Null(rec.Pieza);
            Exposicion.Esperar(1f);
            Assert.True(Muestra("Elegí un juego o tocá una estación") && Muestra("Rompecabezas"));

            // Sin obra delante, la visita guiada retoma el riel hacia la parada que sigue: la sala en montaje.
            Tecla(Key.M);
            Assert.True(rec.Viajando);
            Hasta(() => !rec.Viajando, 40f);
            Assert.Equal(7, rec.ParadaActual);
            Assert.True(rec.Ui.SalaCerradaVisible);
            Exposicion.Esperar(1f);
            Assert.True(Muestra("Sala cerrada por ahora"));
        }

        [Fact]
        public void LaInspeccionGiraCambiaDeObraYMuestraLaFicha()
        {
            var rec = EnLaSala(1);
            // En la visita guiada: en saltos, arrastrar rápido de lado pasa de sala.
            Tecla(Key.M);
            var sala = rec.Paradas[1];
            var p = sala.Piezas;
            Assert.Same(p[0], rec.Pieza);
            Exposicion.Esperar(1f);
            foreach (var texto in new[] { "SALA 2 DE 9 · SALA DEL PEDESTAL", p[0].Datos.titulo, p[0].Datos.detalle, p[0].Datos.autor,
                                          "Licencia CC BY 4.0 · Colección del museo", sala.Datos.texto, "Obra 1 de 4 en esta sala" })
                Assert.True(Muestra(texto), "la ficha no muestra " + texto);

            // Los encuadres, por tecla y por botón; desde arriba, la cámara queda sobre la obra.
            Tecla(Key.Digit2);
            Assert.Equal(1, rec.Angulo);
            Exposicion.Boton("4 Arriba");
            Assert.Equal(3, rec.Angulo);
            Hasta(() => rec.AnguloListo, 5f);
            Assert.True(Camara.y > rec.Pieza.Foco.position.y + 1f, "Arriba no mira desde arriba");

            // F y «Dar vuelta»: media vuelta y de nuevo al frente.
            Tecla(Key.F);
            Assert.True(rec.Pieza.DadaVuelta && Muestra("Volver al frente"));
            Exposicion.Esperar(1.5f);
            Assert.InRange(rec.Pieza.Raiz.localEulerAngles.y, 179f, 181f);
            Exposicion.Boton("Volver al frente");
            Assert.False(rec.Pieza.DadaVuelta);
            Assert.True(Muestra("Dar vuelta"));

            // Flechas y botones: otra obra de la sala, dando la vuelta en los extremos.
            Tecla(Key.RightArrow);
            Assert.Same(p[1], rec.Pieza);
            // La segunda es nueva: su historia en lugar del texto de la sala.
            Assert.True(Muestra("NUEVA · SALA 2 DE 9") && Muestra("Un collage nuevo.") && Muestra("Obra 2 de 4 en esta sala"));
            Assert.False(Muestra(sala.Datos.texto));
            Exposicion.Boton("Obra ›");
            Assert.Same(p[2], rec.Pieza);
            Exposicion.Boton("‹ Obra");
            Tecla(Key.LeftArrow);
            Tecla(Key.LeftArrow);
            Assert.Same(p[3], rec.Pieza);

            // L: la obra aparece, creciendo desde nada.
            Tecla(Key.L);
            Exposicion.Esperar(0.1f);
            Assert.True(rec.Pieza.Raiz.localScale.x < 0.5f);
            Exposicion.Esperar(2.5f);
            Assert.Equal(1f, rec.Pieza.Raiz.localScale.x, 3);

            // Arrastrar gira, la rueda acerca y el doble clic vuelve al frente.
            Tecla(Key.Digit1);
            Hasta(() => rec.AnguloListo, 5f);
            var foco = rec.Pieza.Foco.position;
            var desde = Camara;
            Exposicion.Orden("arrastrar 400 300 800 300");
            Exposicion.Esperar(0.5f);
            Assert.Equal(-1, rec.Angulo);
            Assert.True(Vector3.Distance(desde, Camara) > 0.5f, "arrastrar no giró la órbita");
            float lejos = Vector3.Distance(foco, Camara);
            Exposicion.Orden("rueda 1");
            Exposicion.Esperar(1.5f);
            Assert.True(Vector3.Distance(foco, Camara) < lejos * 0.95f, "la rueda no acercó");
            Clic(new Vector2(640, 360));
            Clic(new Vector2(640, 360));
            Assert.Equal(0, rec.Angulo);

            // Un clic en el cielo no cambia nada; desde el dorso se ven las otras, y un clic en una la inspecciona.
            Hasta(() => rec.AnguloListo, 5f);
            Clic(new Vector2(640, 710));
            Assert.Same(p[3], rec.Pieza);
            Assert.Equal(0, rec.Angulo);
            Tecla(Key.Digit3);
            Hasta(() => rec.AnguloListo, 5f);
            Clic(EnPantalla(p[1].Foco.position));
            Assert.Same(p[1], rec.Pieza);
        }

        [Fact]
        public void LaTeclaMYLosBotonesCambianDeModo()
        {
            var rec = Exposicion.Arrancar();
            Hasta(() => !rec.EnIntro, 20f);
            Assert.Equal(Modo.Guiado, rec.Modo);
            Tecla(Key.M);
            Assert.Equal(Modo.Libre, rec.Modo);
            Assert.True(Muestra("WASD o flechas: caminar"));
            Tecla(Key.M);
            Assert.Equal(Modo.Saltos, rec.Modo);
            // Mientras dura el salto, otro M no hace nada.
            Assert.True(rec.Saltando);
            Tecla(Key.M);
            Assert.Equal(Modo.Saltos, rec.Modo);
            Hasta(() => !rec.Saltando, 3f);
            Exposicion.Esperar(0.5f);
            Assert.True(Muestra("1 Avenida"));
            Tecla(Key.M);
            Assert.Equal(Modo.Guiado, rec.Modo);

            Exposicion.Boton("Caminata libre");
            Assert.Equal(Modo.Libre, rec.Modo);
            Exposicion.Boton("Saltos");
            Assert.Equal(Modo.Saltos, rec.Modo);
            Hasta(() => !rec.Saltando, 3f);
            Exposicion.Boton("Visita guiada");
            Assert.Equal(Modo.Guiado, rec.Modo);
            Exposicion.Esperar(0.5f);
            Assert.True(Muestra("Seguir la visita"));
        }

        [Fact]
        public void LaCaminataLibreAndaMiraYVaHastaLasObras()
        {
            var rec = EnLaSala(0);
            var sala = rec.Paradas[0];
            var bandera = sala.Piezas[0];
            Exposicion.Boton("Caminata libre");
            Assert.Equal(Modo.Libre, rec.Modo);
            Assert.Null(rec.Pieza);

            // Delante de la obra que miraba: E la mira de cerca; Esc, Retroceso y el botón vuelven a caminar.
            Exposicion.Esperar(0.5f);
            Assert.True(Muestra("E · Mirar de cerca: «" + bandera.Datos.titulo + "»"));
            foreach (Action salir in new Action[] { () => Tecla(Key.Escape), () => Tecla(Key.Backspace), () => Exposicion.Boton("Volver a caminar") })
            {
                Tecla(Key.E);
                Assert.Same(bandera, rec.Pieza);
                salir();
                Assert.Null(rec.Pieza);
                Exposicion.Esperar(0.3f);
            }

            // D va de lado, S sale de la sala de espaldas y W avanza hacia donde mira.
            int anuncios = Exposicion.Registro.Count(l => l == "Log: [Paseo] voz: sala-1");
            var frente = Vector3.ProjectOnPlane(Camera.main.transform.forward, Vector3.up);
            var antes = rec.PosicionCaminante;
            Exposicion.Orden("mantener D 0.5");
            Exposicion.Esperar(0.7f);
            var paso = Vector3.ProjectOnPlane(rec.PosicionCaminante - antes, Vector3.up);
            Assert.True(Vector3.Angle(Camera.main.transform.right, paso) < 10f, "D no anduvo a la derecha");
            antes = rec.PosicionCaminante;
            Exposicion.Orden("mantener S 2");
            Exposicion.Esperar(2.2f);
            paso = Vector3.ProjectOnPlane(rec.PosicionCaminante - antes, Vector3.up);
            Assert.InRange(paso.magnitude, 3.5f, 5.5f);
            Assert.True(Vector3.Angle(-frente, paso) < 10f, "S no anduvo hacia atrás");
            antes = rec.PosicionCaminante;
            Exposicion.Orden("mantener W 0.5");
            Exposicion.Esperar(0.7f);
            paso = Vector3.ProjectOnPlane(rec.PosicionCaminante - antes, Vector3.up);
            Assert.InRange(paso.magnitude, 0.8f, 1.6f);
            Assert.True(Vector3.Angle(frente, paso) < 10f, "W no anduvo hacia delante");
            Assert.True(Vector3.Distance(rec.PosicionCaminante, sala.Centro) > sala.Radio + 1.5f, "no salió de la sala");

            // Un clic en la obra camina hasta ella, la sala se anuncia al entrar, y la mira de cerca.
            Clic(EnPantalla(bandera.Foco.position));
            Assert.Null(rec.Pieza);
            Hasta(() => rec.Pieza == bandera, 10f, "no fue a ver la obra");
            Assert.True(Vector3.Distance(rec.PosicionCaminante, antes) > 2f, "no caminó hasta la obra");
            Assert.Equal(anuncios + 1, Exposicion.Registro.Count(l => l == "Log: [Paseo] voz: sala-1"));
            Tecla(Key.Escape);

            // Arrastrar mira a un costado y hacia abajo; un clic en el piso va hasta ahí.
            Hasta(() => !rec.Mezclando, 3f);
            var mira = Camera.main.transform.forward;
            Exposicion.Orden("arrastrar 300 500 900 300");
            Exposicion.Esperar(0.3f);
            Assert.True(Vector3.Angle(mira, Camera.main.transform.forward) > 30f, "arrastrar no giró la mirada");
            Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(640, 150)), out var piso, 250f));
            Clic(new Vector2(640, 150));
            Hasta(() => Vector3.Distance(rec.PosicionCaminante, piso.point) < 0.4f, 10f, "no fue al punto del piso");
        }

        [Fact]
        public void DeEspaldasALasObrasLaEHaceLaAccionDeLaParada()
        {
            var rec = EnLaSala(5);
            var tendedero = rec.Paradas[5];
            Exposicion.Boton("Caminata libre");
            // Media vuelta junto al celular del tendedero: ninguna obra a la vista.
            Exposicion.Orden("arrastrar 50 360 1228 360");
            Exposicion.Esperar(0.5f);
            Assert.Null(rec.Cercana);
            Assert.True(Muestra("E · Cambiar de celular"));
            Tecla(Key.E);
            Assert.Equal("Migrando…", tendedero.AccionTexto);
            Exposicion.Esperar(0.3f);
            Assert.True(Muestra("Cambiando de celular"));
        }

        [Fact]
        public void LosSaltosVanDeSalaEnSala()
        {
            var rec = EnLaSala(0);
            void Salto(Action orden, int k)
            {
                orden();
                Hasta(() => rec.Saltando, 0.5f, "no saltó hacia la parada " + k);
                Hasta(() => !rec.Saltando, 3f);
                Assert.Equal(k, rec.ParadaActual);
            }
            Salto(() => Tecla(Key.N), 1);
            Assert.Same(rec.Paradas[1].Llegada, rec.Pieza);
            Salto(() => Tecla(Key.PageDown), 2);
            Salto(() => Tecla(Key.P), 1);
            Salto(() => Tecla(Key.PageUp), 0);
            // Antes de la primera, la última: una sala cerrada, con su panel.
            Salto(() => Exposicion.Boton("Sala anterior"), rec.Paradas.Count - 1);
            Assert.Null(rec.Pieza);
            Assert.True(rec.Ui.SalaCerradaVisible);
            // Con la sala cerrada, la ficha y sus botones se apagan: se sigue por la barra.
            Salto(() => Exposicion.Boton("1 Avenida"), 0);
            Salto(() => Exposicion.Boton("Sala siguiente"), 1);
            Salto(() => Exposicion.Boton("4 Bosque"), 3);
            Salto(() => Exposicion.Orden("arrastrar 900 360 400 360"), 4);
            Salto(() => Exposicion.Orden("arrastrar 400 360 900 360"), 3);
            Assert.Same(rec.Paradas[3].Llegada, rec.Pieza);
        }

        [Fact]
        public void AtraccionesLlevaALaPlazaDesdeCadaModo()
        {
            var rec = Exposicion.Arrancar();
            int plaza = rec.Paradas.FindIndex(p => p.EsJuegos);
            // Durante la intro, el botón no hace nada.
            Exposicion.Esperar(1f);
            Exposicion.Boton("Atracciones");
            Assert.False(rec.Viajando);
            Hasta(() => !rec.EnIntro, 20f);

            Exposicion.Boton("Atracciones");
            Assert.True(rec.Viajando);
            Assert.True(Muestra("Hacia la sala " + (plaza + 1) + " · Plaza de juegos"));

            // A pie, un fundido deja al caminante en la plaza.
            Tecla(Key.M);
            Exposicion.Boton("Atracciones");
            Assert.True(rec.Saltando);
            Hasta(() => !rec.Saltando, 3f);
            Assert.Equal(Modo.Libre, rec.Modo);
            Assert.Equal(plaza, rec.ParadaActual);
            Assert.True(Vector3.Distance(rec.PosicionCaminante, rec.Paradas[plaza].Centro) < rec.Paradas[plaza].Radio);

            Tecla(Key.M);
            Hasta(() => !rec.Saltando, 3f);
            Tecla(Key.N);
            Hasta(() => !rec.Saltando, 3f);
            Assert.Equal(plaza + 1, rec.ParadaActual);
            Exposicion.Boton("Atracciones");
            Hasta(() => !rec.Saltando, 3f);
            Assert.Equal(plaza, rec.ParadaActual);
            Exposicion.Esperar(1f);
            Assert.True(Muestra("Elegí un juego o tocá una estación"));
        }

        [Fact]
        public void VYSonidoEnmudecenYHMuestraLaAyuda()
        {
            var rec = Exposicion.Arrancar();
            Hasta(() => !rec.EnIntro, 20f);
            const string ayuda = "M: cambiar de modo · V: sonido · H: ocultar la ayuda";
            Assert.True(Muestra(ayuda));
            Tecla(Key.H);
            Assert.False(Muestra(ayuda));
            Tecla(Key.H);
            Assert.True(Muestra(ayuda));

            Tecla(Key.V);
            Assert.False(Sonido.Instancia.Activo);
            Assert.Equal(0f, AudioListener.volume);
            Assert.True(Muestra("Sonido: no"));
            Exposicion.Boton("Sonido: no");
            Assert.True(Sonido.Instancia.Activo);
            Assert.Equal(1f, AudioListener.volume);
            Assert.True(Muestra("Sonido: sí"));
        }

        [Fact]
        public void ConLabSilencioElBotonDiceSonidoNoDesdeElArranque()
        {
            // -labSilencio llega por la línea de órdenes: se corre el Player aparte.
            var (codigo, registro) = Exposicion.Player(System.IO.Path.GetTempPath(),
                "esperar 5\nboton Ahora no\nesperar 30\npantalla\ntecla V\nesperar 0.1\npantalla\nsalir\n", "-labSilencio");
            Assert.Equal(0, codigo);
            int mudo = registro.IndexOf("> Sonido: no"), sonando = registro.IndexOf("> Sonido: sí");
            Assert.True(mudo >= 0 && sonando > mudo, registro);
        }

        [Fact]
        public void EnUnJuegoSoloSiguenValiendoHYV()
        {
            var rec = EnLaSala(6);
            Exposicion.Esperar(0.5f);
            Exposicion.Boton("Memoria");
            Assert.True(Juegos.Instancia.AlMando);
            const string ayuda = "Tocá dos cartas para darlas vuelta";
            Assert.True(Muestra(ayuda));
            // Las teclas del recorrido no cambian de modo ni de sala mientras se juega.
            Tecla(Key.M);
            Tecla(Key.N);
            Assert.Equal(Modo.Saltos, rec.Modo);
            Assert.False(rec.Saltando);
            Assert.Equal(6, rec.ParadaActual);
            Tecla(Key.H);
            Assert.False(Muestra(ayuda));
            Tecla(Key.H);
            Assert.True(Muestra(ayuda));
            Tecla(Key.V);
            Assert.False(Sonido.Instancia.Activo);
        }
    }
}
