/*
 * Builds the whole exhibition in one startup coroutine that reads, then builds, then hands over.
 * It reads the catalogue and the optional games data, then loads textures one file at a time:
 * every piece, the game resources, the decoration, the ground sprites, the map, and the posters
 * and fragments of the upcoming rooms. Once everything is loaded it builds the path, ground, door,
 * rooms, plaza, trees, light and navigation, and finally starts the tour. The static properties
 * are filled along the way and read by other classes, so they stay null or empty until their step
 * has run. Loading progress goes to the Interfaz added at the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Paseo
{
    // Carga el catálogo y las texturas desde disco, arma terreno, salas y puerta.
    public class Arranque : MonoBehaviour
    {
        // Datos armados en el inspector
        public Material lamina, opaco, tela, halo;
        public Font fuenteRegular, fuenteNegrita;

        /// <summary>
        /// Set once in Start, right after parsing, and null before that or when paseo.json is
        /// missing.
        /// </summary>
        public static PaseoDatos Catalogo { get; private set; }
        public static Camino Camino { get; private set; }
        public static Materiales Mat { get; private set; }
        public static JuegosDatos DatosJuegos { get; private set; }
        // Texturas por id, para que la plaza de juegos presente cada obra
        // con las mismas texturas que ya cargaron sus salas
        public static Dictionary<string, TexturasPieza> TexturasObras { get; private set; }
        // Decoración de las paredes (el tendedero de celulares)
        public static readonly Dictionary<string, Texture2D> Decoracion =
            new Dictionary<string, Texture2D>();
        // Las piezas del catálogo, por id, para el diario
        public static readonly Dictionary<string, PiezaDatos> Obras =
            new Dictionary<string, PiezaDatos>();
        // Fotos de los lugares donde nacieron las obras del fondo del paseo
        public static Texture2D[] Fragmentos { get; private set; } = new Texture2D[0];

        /// <summary>
        /// Unity runs this as a coroutine, and each yield on a nested IEnumerator waits for it to
        /// finish, so files are read strictly in sequence.
        /// </summary>
        IEnumerator Start()
        {
            // El recorrido se diseñó para 60 cuadros por segundo.
            Application.targetFrameRate = 60;
            var ui = gameObject.AddComponent<Interfaz>();
            ui.Armar(fuenteRegular, fuenteNegrita);
            ui.Cargando("Leyendo el catálogo…", 0f);
            // Yielding one frame lets the loading message render before the first read.
            yield return null;

            byte[] json = null;
            yield return Archivos.Leer("paseo.json", b => json = b);
            // Without the catalogue nothing else is built, and the error message stays on screen.
            if (json == null)
            {
                ui.Cargando("No se encontró StreamingAssets/Paseo/paseo.json " +
                            "(correr herramientas/paseo.py)", 0f);
                yield break;
            }
            Catalogo = JsonUtility.FromJson<PaseoDatos>(Encoding.UTF8.GetString(json));
            byte[] jsonJuegos = null;
            yield return Archivos.Leer("juegos.json", b => jsonJuegos = b);
            // The games file is optional. When it is absent, DatosJuegos is null, and the photo
            // booth, the game resources and the plaza are all skipped.
            DatosJuegos = jsonJuegos != null
                ? JsonUtility.FromJson<JuegosDatos>(Encoding.UTF8.GetString(jsonJuegos)) : null;
            Mat = new Materiales(lamina, opaco, tela, halo);
            Sonido.Crear(transform);
            ui.Completar();
            ui.SonidoCambiado(Sonido.Instancia.Activo);

            // La foto de hoy: si el fotomatón está activo, se toma ahora
            Fotomaton foto = null;
            // The booth runs as its own coroutine in parallel with the texture loading below. Its
            // result is only awaited after the rooms are built.
            if (DatosJuegos != null && DatosJuegos.fotomaton != null
                && DatosJuegos.fotomaton.activo)
            {
                foto = gameObject.AddComponent<Fotomaton>();
                StartCoroutine(foto.Correr(ui));
            }

            // Todas las obras se cargan de entrada, no al pasar
            int total = 0, hechas = 0;
            var aCargar = new List<PiezaDatos>();
            foreach (var p in Catalogo.paradas)
            {
                total += p.piezas.Length;
                aCargar.AddRange(p.piezas);
            }
            if (Catalogo.deposito != null) aCargar.AddRange(Catalogo.deposito);
            var texturas = new Dictionary<string, TexturasPieza>();
            foreach (var c in aCargar)
            {
                var t = new TexturasPieza();
                // Cargar always calls its callback, with a white texture when the file is missing,
                // so these four fields are never left unset.
                yield return Cargar(c.impresion, x => t.impresion = x);
                yield return Cargar(c.silueta, x => t.silueta = x);
                yield return Cargar(c.dorso, x => t.dorso = x);
                yield return Cargar(c.cartela, x => t.cartela = x);
                if (!string.IsNullOrEmpty(c.estandarte))
                {
                    yield return Cargar(c.estandarte, x => t.estandarte = x);
                    yield return Cargar(c.estandarteDorso, x => t.estandarteDorso = x);
                }
                if (!string.IsNullOrEmpty(c.fondo))     // reinterpretación o collage
                {
                    yield return Cargar(c.fondo, x => t.fondo = x);
                }
                // A repeated id overwrites the earlier entry both here and in Obras.
                texturas[c.id] = t;
                Obras[c.id] = c;
                // Progress covers 0 to 0.85 for this stage. For example, 17 of 40 gives 0.85 × 17
                // / 40 = 0.36. With no pieces the loop never runs, so there is no division by
                // zero.
                ui.Cargando($"Colgando las obras: {++hechas} de {aCargar.Count}",
                            0.85f * hechas / aCargar.Count);
                yield return null;
            }

            // Las texturas de los juegos de hoy: van por ruta, que cada uno
            // baja de paues.js y no tiene por qué ser una obra del catálogo
            var recursos = new Dictionary<string, Texture2D>();
            if (DatosJuegos != null)
            {
                ui.Cargando("Armando el parque de atracciones…", 0.86f);
                // Textures are keyed by their path, and the later game and plaza steps look them
                // up by those same paths.
                foreach (var r in RecursosJuegos(DatosJuegos))
                    yield return Cargar(r, x => recursos[r] = x);
            }
            // Las fotos de pantalla de celular también van por ruta: la
            // decoración no deriva de las obras del paseo.
            if (Array.Exists(Catalogo.paradas, x => x.tipo == "tendedero"))
                foreach (var n in Tendal.Pantallas)
                {
                    // The path is declared inside the loop so each callback writes under its own
                    // key.
                    string ruta = "decoracion/celular-" + n + ".png";
                    yield return Cargar(ruta, x => Decoracion[ruta] = x);
                }
            // Published only after all piece textures are in, so readers never see a half-filled
            // table.
            TexturasObras = texturas;

            // Los sprites del aire libre van por ruta: no son obras del
            // catálogo, así que no pasan por PiezaDatos.
            Texture2D pasto = null, baldosa = null, plano = null;
            // The third argument turns on repeat wrapping so the ground sprites can tile.
            yield return Cargar("suelo/pasto.png", x => pasto = x, true);
            yield return Cargar("suelo/baldosa.png", x => baldosa = x, true);
            // El plano de la puerta: del catálogo, no de una ruta fija, para
            // que un museo nuevo pueda poner el suyo.
            if (!string.IsNullOrEmpty(Catalogo.mapa))
                yield return Cargar(Catalogo.mapa, x => plano = x);

            // Las puertas de las salas que llegan: el cartel de la pared y el
            // fondo de su plaza. Se cargan antes del mundo para colgarlos
            // como a cualquier otra obra.
            var proximas = Catalogo.proximamente ?? new ParadaDatos[0];
            // Keyed by file path, so two upcoming rooms sharing a poster share one entry.
            var cartelesProximas = new Dictionary<string, Texture2D>();
            var fragmentos = new List<Texture2D>();
            foreach (var x in proximas)
            {
                yield return Cargar(x.cartel, t => cartelesProximas[x.cartel] = t);
                yield return Cargar(x.valla, t => cartelesProximas[x.valla] = t);
                // Los fragmentos del fondo de todas las salas por venir se
                // juntan en una sola lista.
                foreach (var f in x.fragmentos ?? new string[0])
                    yield return Cargar(f, t => fragmentos.Add(t));
            }
            // Fragments from all upcoming rooms, kept in room order and then file order.
            Fragmentos = fragmentos.ToArray();

            // Las voces y el piano se cargan antes que el mundo.
            ui.Cargando("Afinando las voces y el piano…", 0.88f);
            if (Catalogo.audio != null)
                yield return Sonido.Instancia.Cargar(Catalogo.audio);

            ui.Cargando("Trazando el recorrido…", 0.9f);
            yield return null;

            // Everything built below is parented under this object.
            var mundo = new GameObject("Mundo");
            Camino = new GameObject("Camino").AddComponent<Camino>();
            Camino.transform.SetParent(mundo.transform, false);
            // Armar builds the path's distance table before the path is handed to the ground, door
            // and room builders.
            Camino.Armar(Catalogo.camino);
            Mundo.Suelo(mundo.transform, pasto, Mat);
            Mundo.Camino(mundo.transform, Camino, baldosa, Mat);
            Puerta.Armar(mundo.transform, Camino, plano, Mat);

            var paradas = new List<Parada>();
            for (int i = 0; i < Catalogo.paradas.Length; i++)
            {
                var datos = Catalogo.paradas[i];
                Texture2D cartel = null, ojos = null;
                yield return Cargar(datos.cartel, x => cartel = x);
                // Los ojos de los pabellones que los asoman por la pared
                if (!string.IsNullOrEmpty(datos.ojos))
                    yield return Cargar(datos.ojos, x => ojos = x);
                // Stops are numbered from 1 in catalogue order. The plaza and the upcoming rooms
                // take the numbers that follow.
                var obj = new GameObject($"Sala {i + 1} - {datos.nombre}");
                obj.transform.SetParent(mundo.transform, false);
                var parada = obj.AddComponent<Parada>();
                parada.Armar(datos, i + 1, Camino, texturas, Mat, cartel, baldosa, ojos);
                // Every room centre is registered before Mundo.Arboles runs at the end of the
                // building steps.
                Mundo.Ocupar(parada.Centro);
                paradas.Add(parada);
            }
            // Se espera a que la foto termine; si la hay, se cuelga como una
            // obra más en el tendedero.
            if (foto != null)
                while (!foto.Terminado) yield return null;
            PiezaDatos fotoDatos = null;
            if (foto != null && foto.HayFoto)
            {
                // These keys are always in recursos, because the booth only exists when
                // DatosJuegos does, and RecursosJuegos always lists both paths.
                var (datosF, texF) = foto.Pieza(
                    recursos["juegos/foto/dorso.png"],
                    recursos["juegos/foto/cartela.png"]);
                fotoDatos = datosF;
                texturas[datosF.id] = texF;
                // Only the first tendedero stop gets the photo. With none, the null-conditional
                // skips the call.
                paradas.Find(p => p.Datos.tipo == "tendedero")?.AgregarFoto(datosF);
            }

            // La plaza de juegos: una sala más, recorrida como las demás
            Juegos juegos = null;
            if (DatosJuegos != null && DatosJuegos.plaza != null)
            {
                var pl = DatosJuegos.plaza;
                // Overwrites the loaded plaza data: no pieces, and a fixed poster path that
                // RecursosJuegos always loads.
                pl.piezas = new PiezaDatos[0];           // la sala no exhibe obras
                pl.cartel = "carteles/juegos.png";
                var obj = new GameObject($"Sala {paradas.Count + 1} - {pl.nombre}");
                obj.transform.SetParent(mundo.transform, false);
                var parada = obj.AddComponent<Parada>();
                parada.Armar(pl, paradas.Count + 1, Camino, texturas, Mat,
                             recursos[pl.cartel], baldosa);
                Mundo.Ocupar(parada.Centro);
                paradas.Add(parada);

                // Las obras que ya cuelgan en las salas de arte, para armarse los juegos
                var catalogo = new Dictionary<string, PiezaDatos>();
                // Every loaded piece, deposit included, plus the booth photo, indexed by id for
                // the games.
                foreach (var p in aCargar) catalogo[p.id] = p;
                if (fotoDatos != null) catalogo[fotoDatos.id] = fotoDatos;
                juegos = obj.AddComponent<Juegos>();
                juegos.Armar(DatosJuegos, parada, texturas, catalogo, recursos,
                             fotoDatos, Mat);
            }

            // Las salas que llegan: una caja cerrada por la que nadie pasa
            // todavía, recorrida como las demás.
            foreach (var x in proximas)
            {
                // Emptied so the room is built as a closed box with nothing on show.
                x.piezas = new PiezaDatos[0];            // todavía no hay nada
                var obj = new GameObject($"Sala {x.numero} - {x.nombre}");
                obj.transform.SetParent(mundo.transform, false);
                var parada = obj.AddComponent<Parada>();
                // The build index is the next position along the tour, while the object name uses
                // the room's own numero from the data.
                parada.Armar(x, paradas.Count + 1, Camino, texturas, Mat,
                             cartelesProximas[x.cartel], baldosa, null,
                             cartelesProximas[x.valla]);
                Mundo.Ocupar(parada.Centro);
                paradas.Add(parada);
            }
            Mundo.Arboles(mundo.transform, Camino, paradas, Mat);
            Mundo.Luz(mundo.transform);

            ui.Cargando("Calculando por dónde se puede caminar…", 0.97f);
            yield return null;
            // Los colliders de todo el mundo recién instanciado: el suelo y las
            // paredes tienen que existir ya para que la navegación los note.
            Physics.SyncTransforms();
            Mundo.Navegacion(mundo);

            // Umbral is left out while RecorridoLab is recording clips.
            if (!RecorridoLab.GrabandoClips())
                Umbral.Armar(mundo.transform);

            var recorrido = gameObject.AddComponent<Recorrido>();
            ui.Conectar(recorrido);
            // El laboratorio de ángulos guía su propio recorrido, así que
            // con él no arranca solo.
            bool lab = RecorridoLab.Pedido();
            // With the angle lab the tour does not start by itself. The lab is added last and
            // drives it.
            recorrido.AutoInicio = !lab;
            recorrido.Iniciar(paradas, Camino, ui);
            if (juegos != null) juegos.Conectar(recorrido, ui);
            ui.Listo();
            // For example: "Listo: 6 salas, 80 obras, camino de 412 m, …".
            Debug.Log($"[Paseo] Listo: {paradas.Count} salas, {total} obras, camino de " +
                      $"{Camino.Largo:0} m{(juegos != null ? $", plaza de juegos con {juegos.Lista.Count} juegos" : "")}{(fotoDatos != null ? ", con la foto del fotomatón" : "")}, " +
                      $"{aCargar.Count - total} obras en el depósito" +
                      (Sonido.Instancia != null ? $", {Sonido.Instancia.Resumen}" : ""));
            if (lab) gameObject.AddComponent<RecorridoLab>().Empezar(recorrido);
        }

        // Todas las texturas que leen los juegos de hoy, por la ruta con la
        // que las baja paues.js y con la que se las pide a Archivos.
        static List<string> RecursosJuegos(JuegosDatos j)
        {
            // Fixed paths that the games always read, plus paths derived from the day's data
            // below.
            var r = new List<string>
            {
                "carteles/juegos.png", "juegos/cartas/dorso.png",
                "juegos/rodillo.png", "juegos/marquesina.png",
                "juegos/foto/dorso.png", "juegos/foto/cartela.png",
                "juegos/neon.png"
            };
            // Rompecabezas and memoria must be present. Each listed id adds one texture path.
            foreach (var id in j.rompecabezas.obras) r.Add("juegos/rompecabezas/" + id + ".png");
            foreach (var id in j.memoria.obras)       r.Add("juegos/cartas/" + id + ".png");
            foreach (var m in new[] { "rompecabezas", "memoria", "tragamonedas",
                                      "nube", "escondidas" }) r.Add("juegos/rotulos/" + m + ".png");
            // The toque game is optional and only adds its label and screens when it is present.
            if (j.toque != null)
            {
                // El toque también pide su rótulo y sus pantallas.
                r.Add("juegos/rotulos/toque.png");
                foreach (var p in Toque.Pantallas) r.Add("juegos/toque/" + p + ".png");
            }
            return r;
        }

        /// <summary>
        /// Reads one file and always invokes the callback, passing a white texture when the file is
        /// missing.
        /// </summary>
        static IEnumerator Cargar(string ruta, Action<Texture2D> listo, bool repetir = false)
        {
            byte[] datos = null;
            yield return Archivos.Leer(ruta, b => datos = b);
            listo(Archivos.Textura(datos, ruta, repetir));
        }
    }
}
