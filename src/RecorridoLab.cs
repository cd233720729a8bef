/*
 * Drives an automated test pass over a guided museum tour, chosen by command-line flags. Empezar
 * picks one of two coroutines. Clips records fixed-length frame sequences at a locked frame rate.
 * Recorrer visits every stop, runs the mini-games through ProbarJuegos, checks per-stop extras in
 * ProbarParada, then tries free walking, jumps and a navigation-mesh measurement in MedirCamino.
 * Both coroutines share the folder in carpeta, the start time in inicio and the text log in
 * registro, which Anotar fills and which is written to disk only at the end, just before the
 * application quits. Most waits poll flags on the Recorrido instance with a real-time limit and
 * move on when it runs out, so the log and photos show whatever state was reached.
 */
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.AI;

namespace Paseo
{
    /// <summary>
    /// Laboratorio de pruebas: si Unity arranca con -labTour CARPETA, baja varias
    /// fotografías (definición-juego) por cada parada y cierra. Ni se ve a menos que
    /// se lo pida adrede.
    /// </summary>
    public class RecorridoLab : MonoBehaviour
    {
        /// <summary>
        /// Set by Empezar; until then Update skips its status line, and every coroutine reads and
        /// drives the tour through it.
        /// </summary>
        Recorrido rec;
        /// <summary>
        /// Collects every line passed to Anotar; it is saved as recorrido.txt or fragmentos.txt
        /// only when the matching coroutine reaches its end, so a run that stops early leaves no
        /// text log.
        /// </summary>
        readonly StringBuilder registro = new StringBuilder();
        /// <summary>
        /// Frames per second given to Time.captureFramerate in clip mode: game time then advances
        /// 1/25 s per rendered frame however slow the capture is, so 100 captured frames always
        /// cover 4 s of scene time.
        /// </summary>
        const int Cps = 25;

        /// <summary>
        /// True when either -labTour or -labClips is given with a value; when both are, Empezar
        /// takes the clip branch.
        /// </summary>
        public static bool Pedido() => Carpeta() != null || CarpetaClips() != null;

        public static bool GrabandoClips() => CarpetaClips() != null;

        /// <summary>
        /// Reads -labClips and passes the value through RutaWine, so an absolute Unix path becomes
        /// a Wine drive path.
        /// </summary>
        static string CarpetaClips() => RutaWine(Argumento("-labClips"));
        static string Argumento(string nombre)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            // Stops one short of the end because a flag needs a value after it: a flag given as
            // the last argument yields null, and with repeated flags the first occurrence wins.
            // Example: arguments "-labTour /tmp/a" return "/tmp/a".
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == nombre) return args[i + 1];
            return null;
        }

        /// <summary>Foto suelta para pruebas de pantalla (sin recorrido).</summary>
        public static string FotoPrueba() => RutaWine(Argumento("-labFotoPrueba"));

        /// <summary>
        /// Gives outside callers the tour folder after the same Wine path conversion.
        /// </summary>
        public static string CarpetaTour() => Carpeta();

        /// <summary>Ruta del Unix (/tmp/...) a la del Windows de Wine (Z:\tmp\...).</summary>
        static string RutaWine(string c)
        {
            // Only absolute paths on the Windows player (under Wine) are changed; relative paths
            // and other platforms pass through unchanged. Example: "/home/lab/out" becomes
            // "Z:\home\lab\out".
            if (c != null && Application.platform == RuntimePlatform.WindowsPlayer && c.StartsWith("/"))
                c = "Z:" + c.Replace('/', '\\');
            return c;
        }

        static string Carpeta()
        {
            // Applies the same conversion as RutaWine to the -labTour value.
            string c = Argumento("-labTour");
            // Los caminos Unix como /tmp/x no existen en el Windows de Wine; los pasa a Z:\tmp\x.
            if (c != null && Application.platform == RuntimePlatform.WindowsPlayer && c.StartsWith("/"))
                c = "Z:" + c.Replace('/', '\\');
            return c;
        }

        /// <summary>
        /// Starts the run; it is meant to be called once, since each call starts another coroutine
        /// over the same folder and log.
        /// </summary>
        public void Empezar(Recorrido r)
        {
            rec = r;
            // Clip mode is checked first and returns early, so the tour speed parsing and the
            // system header line apply only to the tour.
            if (CarpetaClips() != null)
            {
                carpeta = CarpetaClips();
                Directory.CreateDirectory(carpeta);
                // Anotar timestamps are measured from this moment, so it is set before the first
                // log line in each branch.
                inicio = Time.realtimeSinceStartup;
                StartCoroutine(Clips());
                return;
            }
            // Carpeta() is null without -labTour, and Directory.CreateDirectory throws on null, so
            // this branch relies on the flag being present.
            carpeta = Carpeta();
            Directory.CreateDirectory(carpeta);
            // Parsed with the invariant culture so "12.5" reads as 12.5 on any system locale; an
            // absent or unreadable value leaves the guided speed at 7.
            if (float.TryParse(Argumento("-labTourSpeed"),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float v))
                rec.VelocidadGuiado = v;
            else rec.VelocidadGuiado = 7f;
            inicio = Time.realtimeSinceStartup;
            // The first log line records engine version, platform, resolution and graphics device,
            // so logs from different machines can be compared.
            Anotar($"Unity {Application.unityVersion} · {Application.platform} · {Screen.width}x{Screen.height}" +
                   $" · {SystemInfo.graphicsDeviceName} ({SystemInfo.graphicsDeviceVersion})");
            StartCoroutine(Recorrer());
        }

        /// <summary>
        /// Frames counted by Update since the component first updated, which can be before Empezar;
        /// Foto divides it by the time since inicio for its average.
        /// </summary>
        int cuadros;
        /// <summary>
        /// Real time of the next status line; starting at zero makes the first line appear on the
        /// first frame after rec is set.
        /// </summary>
        float proximoEstado;

        void Update()
        {
            cuadros++;
            // Throttles the status line to about one per real second, independent of
            // captureFramerate and timeScale.
            if (Time.realtimeSinceStartup >= proximoEstado && rec != null)
            {
                proximoEstado = Time.realtimeSinceStartup + 1f;
                var cam = rec.Camara.transform;
                // Logs the camera pose, the current piece and its rotation (or "-" when there is
                // none), the tour mode, the blending flag, and both scaled and unscaled frame
                // times, which differ when captureFramerate or timeScale is set.
                Debug.Log($"[PaseoLab] estado t={Time.realtimeSinceStartup:0.0} cam={cam.position.ToString("F2")} " +
                          $"rot={cam.eulerAngles.ToString("F1")} pieza={(rec.Pieza != null ? rec.Pieza.Datos.id + " giro=" + rec.Pieza.Raiz.localEulerAngles.ToString("F1") : "-")} " +
                          $"modo={rec.Modo} mezcla={rec.Mezclando} dt={Time.deltaTime:0.000} dtSinEscala={Time.unscaledDeltaTime:0.000}");
            }
        }

        /// <summary>
        /// Set in Empezar before either coroutine starts; all log timestamps and the frame-rate
        /// average are measured from it.
        /// </summary>
        float inicio;

        void Anotar(string s)
        {
            float t = Time.realtimeSinceStartup - inicio;
            // Example: 12.34 s after inicio gives "012.3" followed by two spaces and the text; the
            // invariant culture keeps the decimal point a dot.
            registro.AppendLine(t.ToString("000.0", System.Globalization.CultureInfo.InvariantCulture) + "  " + s);
            Debug.Log($"[PaseoLab] {s}");
        }

        IEnumerator Foto(string nombre)
        {
            // Un fotograma entero después de renderizar, para que la captura salga completa.
            yield return new WaitForEndOfFrame();
            // Captures after the frame is composed; the file is the given name plus .png inside
            // carpeta.
            ScreenCapture.CaptureScreenshot(Path.Combine(carpeta, nombre + ".png"));
            // Dos margenes para que el archivo quede escrito.
            yield return null; yield return null;
            // Example: 600 frames counted over 20 s since inicio give "30.0 cuadros/s"; the 0.1 s
            // floor keeps the division finite right after the start.
            float seg = Time.realtimeSinceStartup - inicio;
            Anotar($"captura {nombre} ({cuadros / Mathf.Max(0.1f, seg):0.0} cuadros/s en promedio)");
        }

        static IEnumerator Esperar(System.Func<bool> listo, float maximo)
        {
            // Ends when the condition holds or the real-time limit passes, whichever comes first;
            // callers are not told which, so later log lines record the state actually reached.
            float limite = Time.realtimeSinceStartup + maximo;
            while (Time.realtimeSinceStartup < limite && !listo()) yield return null;
        }

        /// <summary>Espera a que esté quieto y apunta la fotografía, siempre igual para
        ///          probar lo que realmente va a mirar la persona.</summary>
        IEnumerator Quieto(float extra = 0.35f)
        {
            // Waits up to 8 real seconds for the tour to report its view angle settled, then adds
            // the extra seconds so easing motion has finished.
            yield return Esperar(() => rec.AnguloListo, 8f);
            yield return new WaitForSecondsRealtime(extra);
        }

        /// <summary>
        /// Output folder chosen in Empezar; Foto and Grabar write under it, and both coroutines
        /// save their log there.
        /// </summary>
        string carpeta;

        /// <summary>
        /// The cuadros parameter here is the frame count and hides the field of the same name.
        /// </summary>
        IEnumerator Grabar(string nombre, int cuadros, System.Action porCuadro = null)
        {
            string dir = Path.Combine(carpeta, nombre);
            Directory.CreateDirectory(dir);
            // Writes one file per frame, named f0000.png, f0001.png and so on; 150 frames end at
            // f0149.png.
            for (int i = 0; i < cuadros; i++)
            {
                // Runs before the frame is rendered, so a per-frame nudge such as an orbit turn
                // shows up in that frame's capture.
                porCuadro?.Invoke();
                // Se captura al final de cada fotograma, ya compuesto, uno por uno.
                yield return new UnityEngine.WaitForEndOfFrame();
                ScreenCapture.CaptureScreenshot(Path.Combine(dir, "f" + i.ToString("0000") + ".png"));
                // Moves to the next frame, so each loop pass captures exactly one distinct frame.
                yield return null;
            }
            Anotar($"fragmento {nombre}: {cuadros} cuadros");
        }

        static IEnumerator Cuadros(int n)
        {
            // Counts frames rather than seconds; in clip mode 50 frames equal 2 s of game time at
            // 25 frames per second.
            for (int i = 0; i < n; i++) yield return null;
        }

        /// <summary>Viaje a una parada y espera a que termine de llegar.</summary>
        IEnumerator Llegar(int k)
        {
            // The wait for arrival has no time limit, and the extra 50 frames let the camera
            // finish settling before any recording starts.
            rec.ViajarA(k);
            while (rec.Viajando) yield return null;
            yield return Cuadros(50);
        }

        /// <summary>
        /// Records seven named clips in a fixed order, moving the tour between stop indices 0 and 5
        /// so each clip starts at a known place.
        /// </summary>
        IEnumerator Clips()
        {
            // Cuadro a cuadro, sincronizado con la grabación, así cada cuadro se renderiza
            // entero y queda parejo en todos ellos.
            Time.captureFramerate = Cps;
            // Calls Ocultar(true) on the tour's interface before any frame is recorded.
            rec.Ui.Ocultar(true);
            // A slower guided speed than the tour default of 7 set in Empezar, so travel clips
            // cover less distance per frame.
            rec.VelocidadGuiado = 4f;

            // 1. El vuelo: el museo entero desde arriba, hasta que baje.
            yield return Grabar("aereo", 150);
            while (rec.EnIntro) yield return null;

            // 2. Las banderas, a mitad del viaje a la primera parada.
            rec.ViajarA(0);
            while (rec.ProgresoViaje < 0.45f) yield return null;
            // Recording starts once the trip to stop index 0 passes 45 % progress, so the clip
            // shows the middle of the trip; the trip is then allowed to finish before moving on.
            yield return Grabar("estandartes", 100);
            while (rec.Viajando) yield return null;
            yield return Llegar(1);

            // 3. La llegada simulada de una obra.
            rec.SimularLlegada();
            yield return Grabar("llegada", 70);

            // 4. La cara de atrás se lee dando la vuelta la pieza.
            yield return Llegar(2);
            rec.DarVuelta();
            yield return Grabar("cuadro", 45);

            // 5. El bosque, con la cámara orbitando entre los árboles.
            yield return Llegar(3);
            // Each of the 100 frames calls GirarOrbita(1.1f, 0) before capture, giving a steady
            // orbit across the clip.
            yield return Grabar("bosque", 100, () => rec.GirarOrbita(1.1f, 0));

            // 6. El plato: una obra anterior se desvanece y baja la siguiente.
            yield return Llegar(4);
            // Switches to the next piece just before recording, so the 60 frames catch the change
            // from one piece to the next.
            rec.OtraPieza(1);
            yield return Grabar("plato", 60);

            // 7. El tendedero.
            yield return Llegar(5);
            yield return Grabar("tendedero", 75);

            Anotar("fin de los fragmentos");
            File.WriteAllText(Path.Combine(carpeta, "fragmentos.txt"), registro.ToString());
            // Reset to 0 so game time follows real time again during the final real-time pause.
            Time.captureFramerate = 0;
            yield return new WaitForSecondsRealtime(0.5f);
            // Application.Quit has no effect in the editor, so there the run ends with the player
            // still running.
            Application.Quit();
        }

        // ------------------ pruebas de los juegos ------------------

        IEnumerator Entrar(Juego j)
        {
            Juegos.Instancia.Entrar(j);
            Anotar("juego: " + j.Nombre);
            // Fixed pauses of 3 s after entering, and 2.5 s after leaving in Salir, give each
            // game's transition time before the next action or photo.
            yield return new WaitForSecondsRealtime(3f);
        }

        IEnumerator Salir()
        {
            Juegos.Instancia.Salir();
            yield return new WaitForSecondsRealtime(2.5f);
        }

        IEnumerator ProbarJuegos()
        {
            Juegos j = Juegos.Instancia;
            // Without a game hub the check logs one line and returns, and Recorrer carries on with
            // the next stop.
            if (j == null) { Anotar("sin plaza de juegos"); yield break; }

            // El rompecabezas, de lo más fácil a lo más difícil: 8, apenas la mitad hecha,
            // el armado, y 24 piezas giradas.
            Rompecabezas rompe = j.Buscar<Rompecabezas>();
            yield return Entrar(rompe);
            rompe.Nivel(2);
            yield return new WaitForSecondsRealtime(1.5f);
            yield return Foto("j1-rompecabezas-8");
            // Solving four pieces before the photo gives a half-done puzzle.
            for (int i = 0; i < 4; i++) rompe.ResolverUna();
            yield return new WaitForSecondsRealtime(1.5f);
            yield return Foto("j1-rompecabezas-mitad");
            while (rompe.Faltan > 0) rompe.ResolverUna();
            // The loop above ends only if each ResolverUna lowers Faltan; the log then records
            // whether the puzzle reports itself finished.
            Anotar("rompecabezas armado: " + rompe.Terminado);
            yield return new WaitForSecondsRealtime(3f);    // lo que dure la foto
            yield return Foto("j1-rompecabezas-armado");
            rompe.Nivel(4);
            yield return new WaitForSecondsRealtime(1.5f);
            yield return Foto("j1-rompecabezas-24-giradas");
            yield return Salir();

            Memoria mem = j.Buscar<Memoria>();
            yield return Entrar(mem);
            mem.Nivel(1);   // 3x4
            yield return new WaitForSecondsRealtime(1f);
            yield return Foto("j2-memoria");
            // Touching card 0 and then the card ParDe(0) returns makes a matched pair first.
            mem.Tocar(0); mem.Tocar(mem.ParDe(0));                  // un par de entrada
            int distinta = mem.Tapada();    // una carta tapada que sí tiene par
            // Then a covered card that has a pair, and the card OtraDistinta picks for it, are
            // touched, so two cards that do not match are face up together.
            mem.Tocar(distinta);
            mem.Tocar(mem.OtraDistinta(distinta));
            yield return new WaitForSecondsRealtime(0.7f);  // antes de que se den vuelta
            yield return Foto("j2-memoria-un-par-y-dos-distintas");
            yield return new WaitForSecondsRealtime(1.5f);
            // ResolverTodo finishes the board so the log can set Pares beside Terminado.
            mem.ResolverTodo();
            Anotar("memoria: " + mem.Pares + " pares, terminada " + mem.Terminado);
            yield return new WaitForSecondsRealtime(2f);    // que muestre la cara de ganada
            yield return Foto("j2-memoria-ganada");
            yield return Salir();

            Tragamonedas tm = j.Buscar<Tragamonedas>();
            yield return Entrar(tm);
            // Tirar(false) is a normal spin; the photo 0.8 s later catches the reels still moving.
            tm.Tirar(false);
            yield return new WaitForSecondsRealtime(0.8f);
            yield return Foto("j3-tragamonedas-girando");
            // Waits up to 20 s for the reels to stop before the result photo.
            yield return Esperar(() => !tm.Girando, 20f);
            yield return new WaitForSecondsRealtime(0.8f);
            yield return Foto("j3-tragamonedas-resultado");
            // Y un viral forzado, para que también se vea.
            tm.Tirar(true);
            yield return Esperar(() => !tm.Girando, 20f);
            // Virales is logged after both spins have stopped or timed out.
            Anotar("tragamonedas: virales " + tm.Virales);
            yield return new WaitForSecondsRealtime(1.5f);
            yield return Foto("j3-tragamonedas-viral");
            yield return Salir();

            // La nube: los cartones se amontonan, no solo se apilan.
            Nube nube = j.Buscar<Nube>();
            yield return Entrar(nube);
            // Resumen is logged on entry and after each batch, so the log traces how the pile
            // changes.
            Anotar("nube al entrar: " + nube.Resumen());
            yield return Foto("j4-nube");
            // Dos cartas nuevas, para ver que caen y reacomodan a las que están.
            nube.SumarSuelto();
            nube.SumarSuelto();
            // Seven seconds let the two new cards fall and settle before the photo.
            yield return new WaitForSecondsRealtime(7f);
            Anotar("nube con dos nuevos: " + nube.Resumen());
            yield return Foto("j4-nube-reacomodada");
            // Y tres tandas más, que se desbordan, se reacomodan y una de las de arriba se cae.
            for (int i = 0; i < 3; i++) { nube.SumarSuelto(); yield return new WaitForSecondsRealtime(2f); }
            // After three batches two seconds apart, a further 6 s passes before the count in the
            // cloud is logged beside the summary.
            yield return new WaitForSecondsRealtime(6f);
            Anotar("nube llena: " + nube.Resumen() + " (en la nube " + nube.EnNube + ")");
            yield return Foto("j4-nube-se-cae-uno");
            yield return Salir();

            Escondidas esc = j.Buscar<Escondidas>();
            yield return Entrar(esc);
            yield return Foto("j5-escondidas-contando");    // recién entra el niño
            // Waits up to 30 s for the counting phase to end and the search to begin.
            yield return Esperar(() => esc.Buscando, 30f);
            yield return new WaitForSecondsRealtime(4f);
            yield return Foto("j5-escondidas-a-buscar");
            // Se acerca a una junto a su pieza, para ver cómo se la ve.
            Escondido escondido = esc.Primero();
            // Primero may return null, in which case the close-up and hint photos are skipped.
            if (escondido != null)
            {
                // Vector3.back rotated by RotLugar and flattened gives a horizontal offset.
                // Example: the identity rotation gives (0,0,-1), so the walker stands 5 m toward
                // negative z from Lugar, at Lugar's height, looking at the piece's Foco.
                Vector3 frente = escondido.RotLugar * Vector3.back; frente.y = 0;
                rec.ColocarCaminanteEn(escondido.Lugar + frente.normalized * 5f, escondido.Pieza.Foco.position);
                yield return new WaitForSecondsRealtime(2f);
                yield return Foto("j5-escondidas-a-la-vista");
                esc.Pista();
                yield return new WaitForSecondsRealtime(0.8f);
                yield return Foto("j5-escondidas-pista");
            }
            // HallarTodos marks every hider found so the log can set Hallados beside Cantidad.
            esc.HallarTodos();
            Anotar("escondidas: " + esc.Hallados + " de " + esc.Cantidad);
            yield return new WaitForSecondsRealtime(3f);
            yield return Foto("j5-escondidas-todos");
            yield return Salir();

            // El toque: solo si el juego está.
            Toque toque = j.Buscar<Toque>();
            // When no Toque game is found, its five photos are skipped.
            if (toque != null)
            {
                yield return Entrar(toque);
                yield return Foto("j6-toque");
                toque.DarToque();
                yield return new WaitForSecondsRealtime(0.6f);
                yield return Foto("j6-toque-enviado");
                // Waits up to 15 s for a received touch after DarToque; the tremor photo follows
                // 0.2 s later.
                yield return Esperar(() => toque.Recibidos > 0, 15f);
                yield return new WaitForSecondsRealtime(0.2f);  // el mensaje está brotando
                yield return Foto("j6-toque-temblor");
                yield return new WaitForSecondsRealtime(1.5f);
                Anotar("toque: recibidos " + toque.Recibidos);
                yield return Foto("j6-toque-recibido");
                yield return Salir();
            }

            // De vuelta al recorrido.
            rec.CambiarModo(Modo.Guiado);
            // Switching back to guided mode may start a trip; up to 90 s is allowed for it to end
            // before the next stop.
            yield return Esperar(() => !rec.Viajando, 90f);
        }

        /// <summary>Lo que toca ver en cada tipo de parada, una sola vez.</summary>
        IEnumerator ProbarParada(Parada pa, string pre)
        {
            // Each branch is picked by the stop's tipo string, and a stop of any other type gets
            // no extra photos. The banner branch needs at least two pieces because it moves to the
            // next one.
            if (pa.Datos.tipo == "estandartes" && pa.Piezas.Count > 1)
            {
                rec.OtraPieza(1);                      // la banderola de arriba
                yield return Quieto(0.6f);
                rec.DarVuelta();
                yield return new WaitForSecondsRealtime(1.6f);
                Anotar("dorso de la bandera " + rec.Pieza.Datos.id);
                yield return Foto(pre + "-8-bandera-dorso");
                // Flipping back and stepping to the previous piece returns the stop to the piece
                // and side it had before the branch.
                rec.DarVuelta(); rec.OtraPieza(-1);
                yield return Quieto(0.35f);
            }
            else if (pa.Datos.tipo == "pedestal")
            {
                // El monumento se mira aparte, desde adelante.
                Pieza m = pa.Piezas.Find(x => x.Datos.lugar == "monumento");
                // Find returns null when no piece has lugar "monumento", and then the branch does
                // nothing.
                if (m != null)
                {
                    rec.Inspeccionar(m, false, false);
                    yield return Quieto(0.6f);
                    Anotar("monumento: " + m.Datos.id);
                    yield return Foto(pre + "-8-monumento");
                }
            }
            else if (pa.Datos.tipo == "bosque")
            {
                // El dragón de espaldas primero; después el fuego aparece, sube y se apaga.
                var dragon = pa.GetComponentInChildren<Dragon>();
                // Only the first Dragon among the stop's children is used; without one the branch
                // is skipped.
                if (dragon != null)
                {
                    rec.Inspeccionar(dragon.Pieza, false, false);
                    yield return Quieto(0.4f);
                    // Waits up to 6 s for any earlier throw and its fire to end, so Lanzar starts
                    // a fresh one.
                    yield return Esperar(() => !dragon.Lanzando && !rec.Ui.HayFuego, 6f);
                    dragon.Lanzar();
                    yield return new WaitForSecondsRealtime(0.6f);   // a mitad de la subida
                    yield return Foto(pre + "-8-dragon-de-espaldas");
                    // Up to 3 s is allowed for the interface to report fire before the fire photo.
                    yield return Esperar(() => rec.Ui.HayFuego, 3f);
                    yield return new WaitForSecondsRealtime(0.5f);   // el fuego está iluminando
                    yield return Foto(pre + "-9-fuego");
                    Anotar("dragón: tiró fuego " + dragon.Veces + " veces");
                    yield return new WaitForSecondsRealtime(2.5f);   // se apaga del todo
                }
            }
            else if (pa.Datos.tipo == "tendedero" && pa.Tendal != null)
            {
                // Uno se suelta; después se migra el tendal entero y se restaura una copia.
                var tendal = pa.Tendal;
                // SoltarAlguno reports whether a piece actually fell, and that result is logged
                // beside the hung and fallen counts.
                bool cayo = tendal.SoltarAlguno();
                yield return new WaitForSecondsRealtime(1.6f);
                Anotar($"tendal: se soltó uno {cayo} · colgados {tendal.Colgados} · caídos {tendal.Caidos}");
                yield return Foto(pre + "-8-se-cayo-uno");
                pa.Accion?.Invoke();                 // migrar el tendal entero
                yield return new WaitForSecondsRealtime(2f);
                yield return Foto(pre + "-9-migrando");
                // Ocupado is polled with limits of 20 s here and 10 s further down, so the photos
                // follow once the clothesline is idle or the limit passes.
                yield return Esperar(() => !tendal.Ocupado, 20f);
                yield return new WaitForSecondsRealtime(0.5f);
                Anotar($"tendal migrado: colgados {tendal.Colgados} · caídos {tendal.Caidos} · migraciones {tendal.Migraciones}");
                yield return Foto(pre + "-10-tendal-vacio");
                pa.Accion?.Invoke();                 // copia nueva con las obras que había
                yield return new WaitForSecondsRealtime(1.8f);
                Anotar($"copia restaurada: colgados {tendal.Colgados} · caídos {tendal.Caidos}");
                yield return Foto(pre + "-11-copia-restaurada");
                yield return new WaitForSecondsRealtime(3f);
                tendal.LevantarTodos();              // vuelve a la obra que estaba
                yield return Esperar(() => !tendal.Ocupado, 10f);
                yield return Quieto(0.5f);
                yield return Foto(pre + "-12-de-vuelta-a-la-obra");
            }
        }

        /// <summary>Mide el camino por la malla entre dos puntos, con el costo del pasto
        ///          como está y con el costo normal, y cuánto de él va sobre baldosas.</summary>
        void MedirCamino(Vector3 desde, Vector3 hasta)
        {
            // Both points are snapped to the nearest mesh position within 4 m; if either has none,
            // the measurement is logged as not found and skipped.
            if (!NavMesh.SamplePosition(desde, out var a, 4f, NavMesh.AllAreas) ||
                !NavMesh.SamplePosition(hasta, out var b, 4f, NavMesh.AllAreas))
            { Anotar("navegación: no se encontraron los puntos"); return; }

            // Area 0's current cost is kept so it can be put back after the second pass.
            float costo0 = NavMesh.GetAreaCost(0);
            // Primero como estaba ahora; después con el pasto al costo normal.
            foreach (float c in new[] { costo0, 1f })
            {
                NavMesh.SetAreaCost(0, c);
                var ca = new NavMeshPath();
                // When no path is found the corner list is empty, so the line reports 0 m and 0 %.
                NavMesh.CalculatePath(a.position, b.position, NavMesh.AllAreas, ca);
                float total = 0, sobreBaldosas = 0;
                for (int i = 1; i < ca.corners.Length; i++)
                {
                    Vector3 p = ca.corners[i - 1], q = ca.corners[i];
                    float tramo = Vector3.Distance(p, q);
                    // Each leg is cut into pieces of at most 0.5 m, and each piece's midpoint is
                    // tested. Example: a 1.2 m leg gives ceil(2.4) = 3 pieces of 0.4 m, tested at
                    // 1/6, 3/6 and 5/6 of the way; each midpoint within 0.35 m of area 4 (mask 1
                    // << 4) adds 0.4 m.
                    int trozitos = Mathf.Max(1, Mathf.CeilToInt(tramo / 0.5f));
                    for (int t = 0; t < trozitos; t++)
                        if (NavMesh.SamplePosition(Vector3.Lerp(p, q, (t + .5f) / trozitos),
                                out var h, 0.35f, 1 << 4))
                            sobreBaldosas += tramo / trozitos;
                    total += tramo;
                }
                // The percentage divides by at least 0.01, so an empty path does not divide by
                // zero.
                Anotar($"navegación con pasto a costo {c}: {total:0} m " +
                       $"(en línea recta {Vector3.Distance(a.position, b.position):0} m), " +
                       $"{100 * sobreBaldosas / Mathf.Max(.01f, total):0} % sobre baldosas");
            }
            // Restores the saved cost, since the loop's last pass leaves area 0 at cost 1 for the
            // rest of the run.
            NavMesh.SetAreaCost(0, costo0);
        }

        /// <summary>
        /// Runs the full tour in a fixed order: intro photos, every stop, free-mode views and
        /// walks, the path measurement, two jump views, then the log file and quit.
        /// </summary>
        IEnumerator Recorrer()
        {
            yield return new WaitForSecondsRealtime(1.2f);
            yield return Foto("00-dron");
            // Audio state is logged once, or "sin sonido" when Sonido has no instance.
            Anotar("audio: " + (Sonido.Instancia != null ? Sonido.Instancia.Resumen : "sin sonido"));
            // Se espera a la puerta antes de la primera foto de la entrada.
            yield return Esperar(() => Puerta.Instancia && Puerta.Instancia.Abierta, 20f);
            // The wait above treats an absent door as not open through Unity's object truth test,
            // so without a door it runs its full 20 s before this photo.
            yield return Foto("01-puerta-cerrada");
            yield return new WaitForSecondsRealtime(1.2f);
            yield return Foto("01b-puerta-abriendo");
            // Waits up to 20 s for the intro to end before the entrance photo.
            yield return Esperar(() => !rec.EnIntro, 20f);
            Anotar("puerta abierta: " + (Puerta.Instancia && Puerta.Instancia.Abierta));
            yield return Foto("01-entrada");

            // Cada parada se ve completa, en orden.
            for (int k = 0; k < rec.Paradas.Count; k++)
            {
                var pa = rec.Paradas[k];
                // Stop number k+1 prefixes every photo of that stop; k = 2 gives names like
                // "p3-a-llegando".
                string pre = "p" + (k + 1);
                rec.ViajarA(k);
                Anotar($"viaje a la parada {k + 1} ({pa.Datos.nombre})");
                // Para la del museo, lo primero que se comprueba es que brotó y se le ve la cara.
                if (k == 0 && Umbral.Instancia != null)
                {
                    // Only for the first stop, and only when a Umbral instance exists, up to 60 s
                    // is allowed for Cruzado before the sprouting photo.
                    yield return Esperar(() => Umbral.Cruzado, 60f);
                    Anotar($"museo a la vista: {Umbral.Cruzado}");
                    yield return new WaitForSecondsRealtime(0.6f);
                    yield return Foto("01c-brotando");
                }
                // The arrival photo is taken once trip progress passes 0.8, with up to 120 s
                // allowed, then up to 60 s more for the trip to end.
                yield return Esperar(() => rec.ProgresoViaje > 0.8f, 120f);
                yield return Foto(pre + "-a-llegando");
                yield return Esperar(() => !rec.Viajando, 60f);
                // Exactly one of three checks runs: the games hub, a closed room, or a normal stop
                // with a current piece.
                if (pa.EsJuegos)
                {
                    // La plaza de juegos se recorre adentro.
                    yield return new WaitForSecondsRealtime(3f);
                    yield return Foto(pre + "-plaza");
                    yield return ProbarJuegos();
                }
                else if (pa.Cerrada)
                {
                    yield return new WaitForSecondsRealtime(3f);
                    // The line logs whether the closed-room panel is visible and whether no piece
                    // is current.
                    Anotar($"sala {pa.Numero} cerrada ({pa.Datos.tipo}): {pa.Datos.nombre} · panel {rec.Ui.SalaCerradaVisible} · sin obra {rec.Pieza == null}");
                    yield return Foto(pre + "-sala-cerrada");
                }
                else
                {
                    // rec.Pieza is read directly here, so this branch requires every open,
                    // non-games stop to have a current piece on arrival.
                    Anotar($"llegada: {rec.Pieza.Datos.id}");
                    yield return Quieto(0.5f);
                    yield return Foto(pre + "-0-frente");
                    // Angle 0 is the front already photographed, so the loop starts at 1; names
                    // look like "p2-3-" plus that angle's lowercase label.
                    for (int i = 1; i < Recorrido.Angulos.Length; i++)
                    {
                        rec.PonerAngulo(i);
                        yield return Quieto(0.35f);
                        yield return Foto(pre + "-" + i + "-" + Recorrido.Angulos[i].ToLowerInvariant());
                    }
                    // Returns to angle 0 so the following checks start from the front view.
                    rec.PonerAngulo(0);
                    Anotar("vuelta al frente");
                    yield return Quieto(0.35f);

                    // La llegada simulada de una obra, en la segunda parada.
                    if (k == 1)
                    {
                        // Only the second stop (k == 1) gets the simulated arrival.
                        Anotar("simular la llegada de " + rec.Pieza.Datos.id);
                        rec.SimularLlegada();
                        yield return new WaitForSecondsRealtime(1.1f);
                        yield return Foto(pre + "-7-llegada");
                        yield return new WaitForSecondsRealtime(2f);
                    }

                    // La de atrás se lee dando vuelta la pieza.
                    if (k == 1 || pa.Datos.tipo == "cuadros")
                    {
                        // The second stop and any "cuadros" stop are flipped, photographed and
                        // flipped back, leaving the same side showing.
                        Anotar("dar vuelta " + rec.Pieza.Datos.id);
                        rec.DarVuelta();
                        yield return new WaitForSecondsRealtime(1.6f);
                        yield return Foto(pre + "-5-dada-vuelta");
                        rec.DarVuelta();
                    }

                    // El plato: la obra anterior se desvanece y se lee la que sigue.
                    if (pa.EsPlato)
                    {
                        // The plate stays on the next piece, and ProbarParada then runs from
                        // there.
                        rec.OtraPieza(+1);
                        yield return new WaitForSecondsRealtime(3f);
                        yield return Quieto(0.35f);
                        yield return Foto(pre + "-6-otra-obra-del-plato");
                    }

                    // Stop-type extras run last, after the standard angle photos.
                    yield return ProbarParada(pa, pre);
                }
            }

            // Vista de arriba del museo.
            rec.CambiarModo(Modo.Libre);
            // Puts the walker at the door's plan position and view in free mode for an overview
            // photo.
            rec.ColocarCaminanteEn(Puerta.PlanoPos, Puerta.PlanoMira);
            yield return new WaitForSecondsRealtime(2f);
            yield return Foto("libre-0-plano");

            // Las salas vistas desde afuera, por las vallas.
            foreach (var pa in rec.Paradas.FindAll(x => x.Sala != null))
            {
                // Only stops with a Sala are visited, each from its viewpoint, with 2.5 s to
                // settle.
                rec.ColocarCaminanteEn(pa.Sala.PuntoDeMirada, pa.Sala.Mira);
                yield return new WaitForSecondsRealtime(2.5f);
                yield return Foto("libre-sala-" + pa.Numero + "-por-la-valla");
            }

            // Libre: la cartela de un cuadro, de cerca, para ver que se lee.
            Pieza cuadro = rec.Paradas.Find(p => p.Datos.tipo == "cuadros")?.Piezas[0];
            // The first piece of the first "cuadros" stop is used, or null when there is no such
            // stop; the label photo also needs an Atril.
            if (cuadro != null && cuadro.Atril != null)
            {
                // Stands at the reading point, looking 0.95 m above the Atril.
                rec.ColocarCaminanteEn(cuadro.PuntoDeLectura, cuadro.Atril.position + Vector3.up * 0.95f);
                yield return new WaitForSecondsRealtime(2.5f);
                yield return Foto("libre-1-cartela");
            }

            // Caminata de verdad por la malla, por tierra, hacia el bosque.
            Parada bosque = rec.Paradas.Find(p => p.Datos.tipo == "bosque");
            if (bosque != null)
            {
                // Starts 30 % of the way from the stop's Punto to its Centro. Example: Punto
                // (0,0,0) and Centro (10,0,0) give (3,0,0), looking 1.5 m above the centre.
                Vector3 cerca = Vector3.Lerp(bosque.Punto, bosque.Centro, 0.3f);
                rec.ColocarCaminanteEn(cerca, bosque.Centro + Vector3.up * 1.5f);
                yield return new WaitForSecondsRealtime(1.5f);
                yield return Foto("libre-2-bosque");
                // CaminarA walks over the mesh toward the centre; the photo 4 s later shows the
                // walk in progress.
                rec.CaminarA(bosque.Centro);
                yield return new WaitForSecondsRealtime(4f);
                yield return Foto("libre-3-caminando");

                // Los ojos en el tronco, mirados de frente desde cerca.
                Mirador mirador = bosque.GetComponent<Mirador>();
                // HayOjos gives the trunk position and a height; the walker is placed 3.2 m from
                // the trunk toward the stop's centre and looks at that height on the trunk.
                if (mirador != null && mirador.HayOjos(out Vector3 tronco, out float alto))
                {
                    Vector3 lado = tronco + (bosque.Centro - tronco).normalized * 3.2f;
                    rec.ColocarCaminanteEn(lado, tronco + Vector3.up * alto);
                    yield return new WaitForSecondsRealtime(1.5f);
                    yield return Foto("libre-3b-ojos-en-el-tronco");
                }
            }

            // Libre: caminar hasta la plaza, que es alcanzable. Sirve también de prueba de
            // que, al pasar a libre cambiando de parada, la cámara no se queda parada.
            if (Juegos.Instancia != null)
            {
                // The first pass reaches the games hub from free mode; the second reaches it by
                // jumps and only then switches to free mode.
                rec.IrALaPlaza();
                yield return Esperar(() => !rec.Saltando, 10f);
                yield return new WaitForSecondsRealtime(1.5f);
                Anotar($"juegos desde la caminata: parada {rec.ParadaActual}, modo {rec.Modo}");
                yield return Foto("libre-4-plaza-caminando");

                // Lo mismo llegando a la plaza por saltos y pasando después a libre.
                rec.CambiarModo(Modo.Saltos);
                yield return Esperar(() => !rec.Saltando, 10f);
                rec.IrALaPlaza();
                yield return Esperar(() => !rec.Saltando, 10f);
                yield return new WaitForSecondsRealtime(1.5f);
                rec.CambiarModo(Modo.Libre);
                yield return new WaitForSecondsRealtime(0.5f);
                // Records the walker position, walks 3 m toward the current stop's centre and
                // after 2.5 s logs the distance moved, so a value near zero shows the walker
                // stayed put.
                Vector3 antes = rec.PosicionCaminante;
                rec.CaminarA(antes + (rec.Paradas[rec.ParadaActual].Centro - antes).normalized * 3f);
                yield return new WaitForSecondsRealtime(2.5f);
                float siguio = Vector3.Distance(antes, rec.PosicionCaminante);
                Anotar($"caminata desde la vista de la plaza: en la malla {rec.CaminanteEnLaMalla}, " +
                       $"se movió {siguio:0.0} m");
                yield return Foto("libre-5-desde-la-vista-de-la-plaza");
            }

            // El pasto se mide entre la sexta parada y la tercera.
            if (rec.Paradas.Count >= 6)
                MedirCamino(rec.Paradas[5].Centro, rec.Paradas[2].Centro);

            // Saltos: la parada actual y la siguiente.
            rec.CambiarModo(Modo.Saltos);
            // After switching to jump mode, waits for any jump to end and the view to settle
            // before each photo.
            yield return Esperar(() => !rec.Saltando, 10f);
            yield return Quieto(0.5f);
            yield return Foto("saltos-1");
            // Jumps one stop ahead of the current one for the second photo.
            rec.SaltarRelativo(+1);
            yield return Esperar(() => !rec.Saltando, 10f);
            yield return Quieto(0.5f);
            yield return Foto("saltos-2");

            Anotar("fin del recorrido");
            // The whole log is written in one go here; Application.Quit then ends the player after
            // half a second.
            File.WriteAllText(Path.Combine(carpeta, "recorrido.txt"), registro.ToString());
            yield return new WaitForSecondsRealtime(0.5f);
            Application.Quit();
        }
    }
}
