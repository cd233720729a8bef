/*
 * Holds the Plaza helpers shared by both game test classes, and end-to-end tests for the six
 * square games. Llegar brings the tour to the square, and Jugar enters a game from its list button
 * and waits for the camera blend. Clic and Arrastrar turn world points into screen coordinates
 * with Camera.main and send them as Player command lines, so input takes the same path as in the
 * Player. Lugar and Sobre compute where puzzle pieces are taken from and dropped. Each test starts
 * from Llegar, so it begins on a freshly started exhibition.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Paseo.Pruebas
{
    /// <summary>Para las pruebas de los juegos: llegar a la plaza, entrar a un juego, tocar y arrastrar lo que se ve.</summary>
    static class Plaza
    {
        /// <summary>Arranca, pasa a Saltos durante la intro y salta a la plaza con «Atracciones».</summary>
        public static Recorrido Llegar()
        {
            // Each Tecla call holds the key for two frames.
            var rec = Exposicion.Arrancar();
            Exposicion.Tecla(Key.M); Exposicion.Tecla(Key.M);
            Assert.True(Exposicion.Hasta(() => !rec.EnIntro, 20f));
            Exposicion.Boton("Atracciones");
            // Up to 10 s for the square to become current and any jump to finish; a further second
            // lets the scene settle.
            Assert.True(Exposicion.Hasta(() => Juegos.Instancia.EnPlaza && !rec.Saltando, 10f));
            Exposicion.Esperar(1f);
            return rec;
        }

        /// <summary>Entra por la lista de la plaza y espera a que llegue la cámara del juego.</summary>
        public static T Jugar<T>(Recorrido rec, string boton) where T : Juego
        {
            Exposicion.Boton(boton);
            // Assert.IsType fails unless the active game is exactly of type T, and returns it
            // already typed.
            var j = Assert.IsType<T>(Juegos.Instancia.Activo);
            Assert.True(Exposicion.Hasta(() => !rec.Mezclando, 5f));
            Exposicion.Esperar(0.3f);
            return j;
        }

        /// <summary>
        /// The result uses whatever Camera.main shows at call time and drops the depth, so callers
        /// convert only after the camera has settled.
        /// </summary>
        public static Vector2 EnPantalla(Vector3 mundo)
        { var p = Camera.main.WorldToScreenPoint(mundo); return new Vector2(p.x, p.y); }

        public static void Clic(Vector3 mundo)
        {
            var p = EnPantalla(mundo);
            // Invariant formatting writes decimals with a dot, for example "clic 640.5 360.25",
            // whatever the machine's culture; the two extra frames let the click take effect.
            Exposicion.Orden(FormattableString.Invariant($"clic {p.x} {p.y}"));
            Exposicion.Cuadro(); Exposicion.Cuadro();
        }

        public static void Arrastrar(Vector3 desde, Vector3 hasta)
        {
            Vector2 a = EnPantalla(desde), b = EnPantalla(hasta);
            // A single "arrastrar" command carries both ends, and the 0.4 s wait lets the drop and
            // any snap finish before the caller checks.
            Exposicion.Orden(FormattableString.Invariant($"arrastrar {a.x} {a.y} {b.x} {b.y}"));
            Exposicion.Esperar(0.4f);
        }

        /// <summary>
        /// Inactive children are included, and c's own transform is checked too; First throws if no
        /// such name exists.
        /// </summary>
        public static Transform Hijo(Component c, string nombre) =>
            c.GetComponentsInChildren<Transform>(true).First(t => t.name == nombre);

        /// <summary>
        /// Returns null when no screen text contains the fragment, which the tests use to check
        /// that a caption has gone.
        /// </summary>
        public static string Texto(string contiene) => Exposicion.Pantalla().FirstOrDefault(t => t.Contains(contiene));

        public static void Ve(string texto) => Assert.True(Exposicion.Muestra(texto), "no se ve «" + texto + "»");

        /// <summary>Dónde va la pieza k de n en la bandeja, a la altura en que se la arrastra.</summary>
        public static Vector3 Lugar(Rompecabezas r, int k, int n, float dx = 0f)
        {
            // The rows are the largest divisor of n not above √n. For 24, √24 ≈ 4.9 gives 4 rows
            // and 6 columns, so slot 1 lands at x = -0.32 + 1.5 × 0.64 / 6 = -0.16 and z = -0.24 +
            // 0.5 × 0.64 / 4 = -0.16. A prime such as 5 falls to 1 row of 5.
            int filas = Mathf.FloorToInt(Mathf.Sqrt(n));
            while (n % filas != 0) filas--;
            int cols = n / filas;
            return r.transform.TransformPoint(new Vector3(-0.32f + (k % cols + 0.5f) * 0.64f / cols + dx, 0.86f,
                                                          -0.24f + (k / cols + 0.5f) * 0.64f / filas));
        }

        /// <summary>
        /// The piece keeps its x and z, but the height is the tray's local 0.86, so a drag starts
        /// on the same plane that Lugar targets.
        /// </summary>
        public static Vector3 Sobre(Rompecabezas r, Transform pieza) =>
            new Vector3(pieza.position.x, r.transform.TransformPoint(new Vector3(0f, 0.86f, 0f)).y, pieza.position.z);

        /// <summary>
        /// A card counts as face up when its local up axis points above the horizon in world space.
        /// </summary>
        public static bool BocaArriba(Transform carta) => carta.up.y > 0f;
    }

    public class JuegosTests
    {
        [Fact]
        public void LaPlazaListaLosJuegosYSeEntraPorLaListaLaEstacionYLaE()
        {
            var rec = Plaza.Llegar();
            var juegos = Juegos.Instancia;
            // The square lists six games, each on a line "Nombre  ·  Linea" with two spaces around
            // the dot.
            Assert.Equal(6, juegos.Lista.Count);
            Assert.All(juegos.Lista, j => Plaza.Ve(j.Nombre + "  ·  " + j.Linea));

            // Por la lista y Esc; un clic en la estación y Backspace.
            Plaza.Jugar<Memoria>(rec, "Memoria");
            Assert.False(juegos.EnPlaza);
            Plaza.Ve("Pares 0 de");
            Exposicion.Tecla(Key.Escape);
            // Escape returns straight to the square; the camera blend has to end before the next
            // command aims at a station.
            Assert.True(juegos.Activo == null && juegos.EnPlaza);
            Assert.True(Exposicion.Hasta(() => !rec.Mezclando, 5f));
            // This command names a station instead of giving coordinates, and one frame is enough
            // for it to make the slot machine active.
            Exposicion.Orden("clic Tragamonedas");
            Exposicion.Cuadro();
            Assert.Same(juegos.Buscar<Tragamonedas>(), juegos.Activo);
            // Backspace leaves the game just as Escape does.
            Exposicion.Tecla(Key.Backspace);
            Assert.True(juegos.Activo == null && juegos.EnPlaza);

            // A pie: E al lado de la nube; «Volver al parque» deja al caminante frente a ella, con su vista.
            Exposicion.Boton("Caminata libre");
            // W is held for up to 15 s until the prompt appears. It is released before the assert,
            // so the key is not left held down when the wait fails.
            Keyboard.current.Mantener(Key.W);
            bool aviso = Exposicion.Hasta(() => Exposicion.Muestra("E · Jugar: La nube"), 15f);
            Keyboard.current.Soltar(Key.W);
            Assert.True(aviso);
            Exposicion.Tecla(Key.E);
            var nube = Assert.IsType<Nube>(juegos.Activo);
            Exposicion.Esperar(0.8f);
            Exposicion.Boton("Volver al parque");
            Assert.Null(juegos.Activo);
            Assert.Equal(Modo.Libre, rec.Modo);
            // Leaving puts the walker within 0.5 of the cloud's Frente point, and once the blend
            // ends the camera is within 2 units of the walker.
            Assert.True(Vector3.Distance(rec.PosicionCaminante, nube.Frente) < 0.5f);
            Assert.True(Exposicion.Hasta(() => !rec.Mezclando, 5f));
            Assert.True(Vector3.Distance(Camera.main.transform.position, rec.PosicionCaminante) < 2f);
        }

        [Fact]
        public void ElRompecabezasSeArmaArrastrandoYDaSuPremio()
        {
            var rec = Plaza.Llegar();
            var r = Plaza.Jugar<Rompecabezas>(rec, "Rompecabezas");
            Exposicion.Boton("4 piezas");
            Exposicion.Esperar(0.3f);
            Plaza.Ve("puestas 0 de 4");
            var piezas = Plaza.Hijo(r, "piezas");
            // Dragging each of the four pieces to its own slot counts one move each, hence "4
            // movimientos".
            for (int k = 0; k < 4; k++)
                Plaza.Arrastrar(Plaza.Sobre(r, piezas.Cast<Transform>().ElementAt(k)), Plaza.Lugar(r, k, 4));
            Assert.True(r.Terminado && r.Faltan == 0);
            Plaza.Ve("¡Armado!");
            Plaza.Ve("4 piezas · 4 movimientos");
            Plaza.Ve("Seguir con 8 piezas");
            // The finished picture appears as a Pieza under the puzzle as the prize.
            Assert.NotNull(r.GetComponentInChildren<Pieza>());   // el cuadro armado, de premio

            // «Otra imagen» y R: otro cuadro, con las piezas otra vez desparramadas.
            var imagen = piezas.Cast<Transform>().First().GetComponent<Renderer>().sharedMaterial;
            var antes = imagen.mainTexture;
            Exposicion.Boton("Otra imagen");
            Exposicion.Esperar(0.8f);
            Assert.Null(Plaza.Texto("¡Armado!"));
            Assert.Null(r.GetComponentInChildren<Pieza>());
            Assert.Equal(4, r.Faltan);
            Assert.NotSame(antes, imagen.mainTexture);
            // One piece put back after the new image must lower Faltan from 4 to 3.
            Plaza.Arrastrar(Plaza.Sobre(r, piezas.Cast<Transform>().First()), Plaza.Lugar(r, 0, 4));
            Assert.Equal(3, r.Faltan);
            // R scatters the pieces again (Faltan back to 4) and brings back the first image, the
            // same texture object as before.
            Exposicion.Tecla(Key.R);
            Assert.Equal(4, r.Faltan);
            Assert.Same(antes, imagen.mainTexture);
        }

        [Fact]
        public void LaMemoriaDejaArribaLosParesYDaVueltaLosOtros()
        {
            var rec = Plaza.Llegar();
            var m = Plaza.Jugar<Memoria>(rec, "Memoria");
            // The game opens with 12 cards; "3 pares" rebuilds it with 6.
            Assert.Equal(12, m.Cantidad);
            Exposicion.Boton("3 pares");
            Exposicion.Esperar(0.3f);
            Assert.Equal(6, m.Cantidad);
            var cartas = Plaza.Hijo(m, "cartas");
            Transform Carta(int i) => cartas.Cast<Transform>().ElementAt(i);

            // Dos distintas se ven y vuelven a taparse; los pares quedan arriba.
            int otra = m.OtraDistinta(0);
            Plaza.Clic(Carta(0).position); Plaza.Clic(Carta(otra).position);
            Exposicion.Esperar(0.5f);
            Assert.True(Plaza.BocaArriba(Carta(0)) && Plaza.BocaArriba(Carta(otra)));
            // Half a second after the second card both are up, and 1.2 s later both are face down
            // again.
            Exposicion.Esperar(1.2f);
            Assert.False(Plaza.BocaArriba(Carta(0)) || Plaza.BocaArriba(Carta(otra)));
            Plaza.Ve("Pares 0 de 3 · intentos 1");
            // Each card still face down is clicked together with its partner. The partner is then
            // up, so the loop skips it. Three pairs are three tries, which makes 4 with the
            // earlier miss.
            for (int i = 0; i < 6; i++)
                if (!Plaza.BocaArriba(Carta(i)))
                { Plaza.Clic(Carta(i).position); Plaza.Clic(Carta(m.ParDe(i)).position); Exposicion.Esperar(0.5f); }
            Exposicion.Esperar(1.5f);
            Assert.Equal(3, m.Pares);
            Assert.True(Enumerable.Range(0, 6).All(i => Plaza.BocaArriba(Carta(i))));
            Plaza.Ve("¡Todos los pares!");
            Plaza.Ve("3 pares en 4 intentos");
            Plaza.Ve("Seguir con 6 pares");

            // "Barajar de nuevo" turns every card face down and clears the finished state.
            Exposicion.Boton("Barajar de nuevo");
            Exposicion.Esperar(0.8f);
            Assert.False(m.Terminado);
            Assert.Null(Plaza.Texto("¡Todos los pares!"));
            Assert.DoesNotContain(Enumerable.Range(0, 6), i => Plaza.BocaArriba(Carta(i)));
            // A matching pair counts as soon as the second card is clicked, without waiting; R
            // then sets Pares back to 0.
            Plaza.Clic(Carta(0).position); Plaza.Clic(Carta(m.ParDe(0)).position);
            Assert.Equal(1, m.Pares);
            Exposicion.Tecla(Key.R);
            Assert.Equal(0, m.Pares);
        }

        [Fact]
        public void LaTragamonedasTiraConCadaMandoYUnTrioDaElPremio()
        {
            var rec = Plaza.Llegar();
            var tm = Plaza.Jugar<Tragamonedas>(rec, "Tragamonedas");
            // The reels are the transforms named "rodillo", in the order GetComponentsInChildren
            // returns them; the stop-order check below reads this order as left to right.
            var rodillos = tm.GetComponentsInChildren<Transform>(true).Where(t => t.name == "rodillo").ToArray();
            var obras = Juegos.Instancia.Datos.tragamonedas.obras;
            // Titulo turns a face index into the quoted title of the matching work from the
            // machine's data.
            string Titulo(int cara) => "«" + Juegos.Instancia.Obra(obras[cara]).titulo + "»";

            // This point, in the machine's local space, lies beside it; clicking there must not
            // start a spin.
            Plaza.Clic(tm.transform.TransformPoint(new Vector3(2.5f, 0f, -1f)));   // al lado de la máquina: no tira
            Assert.False(tm.Girando);
            // The loop runs at most 12 pulls and stops after the first triple. The remainder picks
            // the control: 1 Space, 2 Enter, 3 the button, 0 a click on the lever, so pull 5 goes
            // back to Space.
            for (int tirada = 1; tirada <= 12 && tm.Virales == 0; tirada++)
            {
                if (tirada % 4 == 1) Exposicion.Tecla(Key.Space);
                else if (tirada % 4 == 2) Exposicion.Tecla(Key.Enter);
                else if (tirada % 4 == 3) Exposicion.Boton("Tirar de la palanca");
                else Plaza.Clic(tm.transform.TransformPoint(new Vector3(0f, 0.85f, -0.3f)));
                Assert.True(tm.Girando);
                // Space while the reels spin must not add a pull; the "tiradas N" label below
                // depends on that.
                Exposicion.Tecla(Key.Space);   // mientras giran, otra tirada no cuenta
                var antes = rodillos.Select(t => t.localRotation).ToArray();
                var paro = new float[3];
                // The lambda runs every frame for up to 5 s and stores, for each reel, the
                // Time.time of the last frame in which its rotation changed, which is when it
                // stopped.
                Assert.True(Exposicion.Hasta(() =>
                {
                    for (int k = 0; k < 3; k++)
                        if (rodillos[k].localRotation != antes[k]) { paro[k] = Time.time; antes[k] = rodillos[k].localRotation; }
                    return !tm.Girando;
                }, 5f));
                // The comparison is strict, so two reels stopping in the same frame also fail.
                Assert.True(paro[0] < paro[1] && paro[1] < paro[2], "los rodillos paran de izquierda a derecha");
                Exposicion.Cuadro();

                // Lo que dice la máquina es lo que muestran los rodillos: la cara n queda a -120·n grados.
                var caras = rodillos.Select(t => Enumerable.Range(0, 3).First(n =>
                    Quaternion.Angle(t.localRotation, Quaternion.Euler(-120f * n, 0f, 0f)) < 1f)).ToArray();
                string estado = Plaza.Texto("tiradas " + tirada + " ·");
                // The most common face decides the message. For faces [2, 0, 2] the group of face
                // 2 has count 2, so the line must start "Dos «…»: ¡casi viral!".
                var par = caras.GroupBy(c => c).OrderByDescending(g => g.Count()).First();
                if (par.Count() == 3)
                {
                    Assert.StartsWith("¡Tres " + Titulo(par.Key) + ": se hizo viral!", estado);
                    // The prize piece is named "pieza-" followed by the work's id from the
                    // machine's data.
                    Assert.Equal("pieza-" + obras[par.Key], tm.GetComponentInChildren<Pieza>().name);
                    Plaza.Ve("¡Viral!");
                }
                else if (par.Count() == 2) Assert.StartsWith("Dos " + Titulo(par.Key) + ": ¡casi viral!", estado);
                else Assert.StartsWith("Nada esta vez.", estado);
            }
            // Exactly one triple must have come up within the twelve pulls.
            Assert.Equal(1, tm.Virales);
        }

        [Fact]
        public void LaNubeSumaStickersYSeCaeElMenosReenviadoPasandoDiez()
        {
            var rec = Plaza.Llegar();
            var nube = Plaza.Jugar<Nube>(rec, "La nube");
            // Inactive stickers are included, so the array holds loose ones as well as those in
            // the cloud.
            var stickers = Plaza.Hijo(nube, "stickers").GetComponentsInChildren<Pieza>(true);
            // A sticker counts as in the cloud when it is more than 2 units above the cloud game's
            // origin, in its local space.
            bool Arriba(Pieza p) => nube.transform.InverseTransformPoint(p.transform.position).y > 2f;
            // This reads the number after "reenvíos " in the screen line that contains "En la
            // nube"; the count must grow within one second without any input.
            int Reenvios() => int.Parse(Regex.Match(Plaza.Texto("En la nube"), @"reenvíos (\d+)").Groups[1].Value);
            Assert.Equal(5, nube.EnNube);
            int reenvios = Reenvios();
            Exposicion.Esperar(1f);
            Assert.True(Reenvios() > reenvios);

            // Espacio, el botón y un clic en un sticker suelto lo suben a la nube.
            Exposicion.Tecla(Key.Space);
            Assert.Equal(6, nube.EnNube);
            Plaza.Ve("entró a la nube");
            Exposicion.Boton("Sumar un sticker suelto");
            Assert.Equal(7, nube.EnNube);
            Exposicion.Esperar(1f);
            // The first sticker still below is clicked, and after 5.5 s it must have risen.
            var suelto = stickers.First(p => !Arriba(p));
            Plaza.Clic(suelto.Foco.position);
            Assert.Equal(8, nube.EnNube);
            Exposicion.Esperar(5.5f);
            Assert.True(Arriba(suelto));

            // Un clic en uno de la nube dice cuánto se reenvía y en qué puesto va.
            Plaza.Clic(stickers.First(p => p != suelto && Arriba(p)).Foco.position);
            var textos = Exposicion.Pantalla();
            int i = textos.FindIndex(t => t.Contains("reenvíos · puesto"));
            // Resumen gives "id count" entries separated by ", ", and the rank is the position in
            // that list. For "a 12, b 9", clicking b must show "9 reenvíos · puesto 2 de 8".
            var ranking = nube.Resumen().Split(", ").Select(s => s.Split(' ')).ToList();
            int puesto = ranking.FindIndex(s => "«" + Juegos.Instancia.Obra(s[0]).titulo + "»" == textos[i - 1]);
            Assert.Equal($"{ranking[puesto][1]} reenvíos · puesto {puesto + 1} de 8", textos[i]);

            // Pasando diez se cae el menos reenviado de los que están hace rato, nunca uno recién llegado.
            var viejos = ranking.ToDictionary(s => s[0], s => int.Parse(s[1]));
            // Three Enters raise the cloud from 8 to 11. One old sticker must fall, leaving 10:
            // the three new ones and seven of the old.
            for (int k = 0; k < 3; k++) Exposicion.Tecla(Key.Enter);
            Exposicion.Esperar(1f);
            Assert.Equal(10, nube.EnNube);
            Plaza.Ve("se cayó de la nube");
            var quedan = nube.Resumen().Split(", ").Select(s => s.Split(' ')[0]).ToList();
            var caido = Assert.Single(viejos.Keys, id => !quedan.Contains(id));
            Assert.Equal(3, quedan.Count(id => !viejos.ContainsKey(id)));
            // The sticker that fell had a count, at snapshot time, no higher than that of any
            // other old sticker.
            Assert.True(viejos[caido] <= viejos.Where(v => v.Key != caido).Min(v => v.Value), caido + " no era el menos reenviado");
            Exposicion.Esperar(3f);
            Assert.False(Arriba(stickers.First(p => p.Datos.id == caido)));
        }

        [Fact]
        public void LasEscondidasCuentanSeEscondenYSeEncuentranConClicYConE()
        {
            var rec = Plaza.Llegar();
            var es = Plaza.Jugar<Escondidas>(rec, "Escondidas");
            var stickers = es.GetComponentsInChildren<Escondido>(true);
            // Four hide, and the walker is switched to free mode when the search starts.
            Assert.Equal(4, es.Cantidad);
            Exposicion.Esperar(1f);
            Plaza.Ve("Contando… ¡se esconden!");
            Assert.True(Exposicion.Hasta(() => es.Buscando, 12f));
            Plaza.Ve("¡Listos o no, allá voy!");
            Assert.Equal(Modo.Libre, rec.Modo);
            // Each hider has stopped flying at exactly its Lugar, and on the ground plane it lies
            // within a tree's alto plus 0.2 of that tree.
            Assert.All(stickers, e => Assert.True(!e.Volando && e.transform.position == e.Lugar   // junto a un árbol
                && Mundo.ArbolesPos.Exists(a => Vector2.Distance(new Vector2(a.pos.x, a.pos.z), new Vector2(e.Lugar.x, e.Lugar.z)) < a.alto + 0.2f)));

            // Parado a unos pasos de cada uno, mirándolo: el primero con un clic, los demás con E.
            for (int i = 0; i < stickers.Length; i++)
            {
                var e = stickers[i];
                // The walker stands 4 m from the hider on the side toward the game's origin,
                // looking at its focus.
                var lejos = e.Lugar - es.transform.position; lejos.y = 0f;
                rec.Caminar(e.Lugar - lejos.normalized * 4f, e.Pieza.Foco.position);
                Exposicion.Esperar(0.3f);
                if (i == 0) Plaza.Clic(e.Pieza.Foco.position);
                else { Plaza.Ve("E · ¡Piedra libre!"); Exposicion.Tecla(Key.E); }
                Assert.True(e.Hallado);
                Assert.Equal(i + 1, es.Hallados);
                Plaza.Ve("¡Piedra libre!");
            }
            Exposicion.Esperar(4f);
            // Four seconds after the last find, each hider is back within 1 cm of its Casa.
            Assert.All(stickers, e => Assert.True(Vector3.Distance(e.transform.position, e.Casa) < 0.01f));
            Plaza.Ve("¡Los encontraste a todos!");
            Exposicion.Boton("Terminar");
            Assert.Null(Juegos.Instancia.Activo);
        }

        [Fact]
        public void ElToqueVuelveYHaceTemblarAlCelularYALaCamara()
        {
            var rec = Plaza.Llegar();
            var toque = Plaza.Jugar<Toque>(rec, "Un toque");
            var celular = Plaza.Hijo(toque, "celular");
            // Resting positions of the phone and the camera, compared after the shaking ends.
            Vector3 cel0 = celular.localPosition, cam0 = Camera.main.transform.position;

            Exposicion.Boton("Dar un toque");
            Assert.True(toque.Esperando);
            // While a reply is pending, Space sends nothing, so "dados" stays at 1.
            Exposicion.Tecla(Key.Space);   // ya se espera una respuesta: no se manda otro
            Plaza.Ve("dados 1 · recibidos 0");
            Assert.True(Exposicion.Hasta(() => toque.Recibidos == 1, 5f));
            Assert.True(toque.Temblando);
            Exposicion.Esperar(0.1f);
            Assert.NotEqual(cel0, celular.localPosition);
            Assert.NotEqual(cam0, Camera.main.transform.position);
            Plaza.Ve("¡Te dieron un toque!");
            Plaza.Ve("te devolvió el toque");
            Assert.NotNull(toque.GetComponentInChildren<Pieza>());
            // About 1.4 s after the reply the shaking has stopped, and phone and camera are back
            // exactly at their resting positions.
            Exposicion.Esperar(1.3f);
            Assert.False(toque.Temblando);
            Assert.Equal(cel0, celular.localPosition);
            Assert.Equal(cam0, Camera.main.transform.position);

            // Un clic en el cuarto también da un toque; y sin hacer nada, alguien te da uno a los 14 s.
            Plaza.Clic(toque.transform.TransformPoint(new Vector3(0f, 1.25f, 1.3f)));
            Assert.True(toque.Esperando);
            Assert.True(Exposicion.Hasta(() => toque.Recibidos == 2, 5f));
            // With no input, no third touch arrives within 13.5 s, and one does within the next
            // second; "dados 2" counts only the two touches the test gave.
            Assert.False(Exposicion.Hasta(() => toque.Recibidos == 3, 13.5f));
            Assert.True(Exposicion.Hasta(() => toque.Recibidos == 3, 1f));
            Plaza.Ve("te dio un toque");
            Plaza.Ve("dados 2 · recibidos 3");
        }
    }
}
