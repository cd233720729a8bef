/*
 * Runs a stop where a phone migration knocks every hanging sticker to the floor, and a restore or
 * a tap brings them back. Agregar records each sticker's home pose. Each sticker then moves from
 * hanging to falling to fallen to rising: Caer and Colgar set a delayed start, and Update drives
 * the motion and the final state change. Migracion and Restaurar take turns as the stop's action
 * through Ofrecer. A fallen sticker gets a Caido component, so a tap on it calls Levantar. Armar
 * must run first, because it sets the stop, the screen materials, the bar, the camera and the
 * first spaced-fall time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Paseo {
    /// <summary>
    /// El tendal: llega una migración y todos los stickers se caen del tendal al piso. «Restaurar copia»
    /// recupera ~60%, elegidos al azar; el resto se queda en el suelo hasta que el alumno los ubique de nuevo.
    /// Además, cada tanto se cae solo un sticker, de forma espaciada.
    /// </summary>
    public class Tendal : MonoBehaviour {
        /// <summary>
        /// Cayendo and Subiendo are the only states Update animates; Caido is the only state a tap
        /// or a restore acts on.
        /// </summary>
        enum Estado { Colgado, Cayendo, Caido, Subiendo }
        /// <summary>
        /// Per-sticker record: casa/rotCasa is the home pose, desde/hasta the current animation
        /// endpoints, and t0/dur the start time (which may be in the future) and the length.
        /// </summary>
        class Trapito {
            public Pieza p;
            public Vector3 casa, desde, hasta;
            public Quaternion rotCasa, rDesde, rHasta;
            public Estado e;
            public float t0, dur;
        }

        readonly List<Trapito> trapitos = new List<Trapito>();
        public int Colgados => trapitos.FindAll(t => t.e == Estado.Colgado).Count;
        public int Caidos => trapitos.FindAll(t => t.e == Estado.Caido).Count;
        public int Migraciones { get; private set; }

        /// <summary>Hay una migración o stickers en movimiento: mientras tanto el celular no acepta clics.</summary>
        public bool Ocupado => migrando || trapitos.Exists(t => t.e == Estado.Cayendo || t.e == Estado.Subiendo);

        Parada parada;
        Renderer pantalla;
        Transform barra;
        /// <summary>
        /// One material per name in Pantallas, looked up by key whenever the screen changes.
        /// </summary>
        readonly Dictionary<string, Material> pantallas = new Dictionary<string, Material>();
        public static readonly string[] Pantallas = { "inicio", "migrando", "vacio" };

        /// <summary>
        /// Builds the phone, screen, bar and camera under this object and offers the first
        /// migration; it must run before Migrar or Update use parada or pantalla.
        /// </summary>
        public void Armar(Parada p, Materiales mat, Vector3 lugar, Vector3 linea, Vector3 frente) {
            parada = p;
            // The first spaced fall can come 35 to 60 seconds after setup.
            proximaCaida = Time.time + 35f + Random.value * 25f;

            // El celular va sobre un pie, mirando hacia el frente.
            Transform cel = new GameObject("celular").transform;
            cel.SetParent(transform, false);
            cel.position = lugar;
            cel.rotation = Formas.MirandoA(lugar, lugar + frente * 4f);
            cel.gameObject.AddComponent<CelularClic>().Tendal = this;
            Material oscuro = mat.Color(new Color(0.08f, 0.08f, 0.09f), 0.7f);
            Formas.Cilindro(cel, Vector3.zero, 0.05f, 1.15f, oscuro);            // tripié
            Formas.Cubo(cel, new Vector3(0, 0.03f, 0), new Vector3(0.5f, 0.06f, 0.35f), oscuro);
            Transform cuerpo = new GameObject("cuerpo").transform;
            cuerpo.SetParent(cel, false);
            cuerpo.localPosition = new Vector3(0, 1.62f, 0);
            cuerpo.localRotation = Quaternion.Euler(-8f, 0, 0);                  // con una leve inclinación
            Formas.Cubo(cuerpo, Vector3.zero, new Vector3(0.46f, 0.88f, 0.07f), oscuro);

            foreach (string k in Pantallas) {
                Texture2D textura;
                Arranque.Decoracion.TryGetValue("decoracion/celular-" + k + ".png", out textura);
                // A missing decoration texture falls back to plain white, so every key in
                // Pantallas always has a material.
                pantallas[k] = mat.Textura(textura != null ? textura : Texture2D.whiteTexture, false, 0.35f);
            }
            GameObject pant = Formas.Objeto("pantalla", cuerpo, Malla.Plano(0.40f, 0.80f), pantallas["inicio"]);
            pant.transform.localPosition = new Vector3(0, 0, -0.037f);
            pantalla = pant.GetComponent<Renderer>();

            // Barra de progreso, oculta hasta que empieza la migración.
            barra = new GameObject("barra").transform;
            barra.SetParent(cuerpo, false);
            barra.localPosition = new Vector3(-0.18f * 0.9f, -0.295f * 0.8f, -0.039f);
            Formas.Objeto("lleno", barra, Malla.Plano(0.324f, 0.026f, 0f, 0.5f), mat.Color(Formas.Rojo, 0.4f)).transform.localPosition = Vector3.zero;
            // The fill grows as the x scale goes from 0 to 1 during the migration.
            barra.localScale = new Vector3(0, 1, 1);
            barra.gameObject.SetActive(false);

            // Vista al celular: la cámara queda del lado de la puerta, mirando hacia donde está el celular.
            Vector3 centroVista = linea + (lugar - linea) * 0.35f; centroVista.y = 0;
            Vector3 camPos = centroVista + frente * 9.5f + Vector3.up * 4.6f;
            camTendal = new GameObject("Cam tendal").AddComponent<Unity.Cinemachine.CinemachineCamera>();
            var lens = Unity.Cinemachine.LensSettings.Default;
            lens.FieldOfView = 56f; lens.NearClipPlane = 0.1f; lens.FarClipPlane = 400f;
            camTendal.Lens = lens;
            camTendal.Priority = 0;
            camTendal.transform.SetPositionAndRotation(camPos, Quaternion.LookRotation(centroVista + Vector3.up * 1.2f - camPos));

            // The action must be set here so the first tap on the phone has something to invoke.
            Ofrecer("Cambiar de celular", Migrar);
            p.PuntoAccion = lugar;
        }

        /// <summary>
        /// Takes the sticker's current pose as its home, so it must be called once the sticker sits
        /// in its place on the line.
        /// </summary>
        public void Agregar(Pieza p) {
            trapitos.Add(new Trapito {
                p = p, casa = p.transform.position, rotCasa = p.transform.rotation, e = Estado.Colgado
            });
        }

        /// <summary>
        /// A null action leaves the stop with only the text, and a tap on the phone through
        /// CelularClic then invokes nothing.
        /// </summary>
        void Ofrecer(string texto, System.Action accion) {
            parada.AccionTexto = texto; parada.Accion = accion;
            Recorrido.Instancia?.Ui.RefrescarAccion();
        }
        Trapito De(Pieza p) => trapitos.Find(t => t.p == p);
        /// <summary>
        /// The sticker held by parada.Sorpresa is excluded from migrations and spaced falls.
        /// </summary>
        bool AlaVista(Trapito t) => t.p != parada.Sorpresa;

        /// <summary>
        /// The start pose is captured now, not when the delay ends; this is safe because the
        /// sticker does not move during the delay.
        /// </summary>
        void Caer(Trapito t, float demora) {
            t.e = Estado.Cayendo; t.t0 = Time.time + demora;
            t.desde = t.p.transform.position; t.rDesde = t.p.transform.rotation;
            // The landing spot is within 0.5 units of home, at y 0.09, lying flat with up to 50
            // degrees of random turn.
            Vector2 c = Random.insideUnitCircle * 0.5f;
            t.hasta = new Vector3(t.casa.x + c.x, 0.09f, t.casa.z + c.y);
            t.rHasta = Quaternion.Euler(90f, t.rotCasa.eulerAngles.y + Random.Range(-50f, 50f), 0);
            // Higher stickers fall longer: from y 2.25 the time is 0.55 + 0.28·1.5 ≈ 0.97 s, and
            // heights under 0.1 count as 0.1.
            t.dur = 0.55f + 0.28f * Mathf.Sqrt(Mathf.Max(0.1f, t.desde.y));
            t.p.Mece = false;             // se aflojan las vueltas
        }
        void Colgar(Trapito t, float demora) {
            t.e = Estado.Subiendo; t.t0 = Time.time + demora;
            t.desde = t.p.transform.position; t.rDesde = t.p.transform.rotation;
            t.hasta = t.casa; t.rHasta = t.rotCasa;
            t.dur = 0.8f;
            // Removing Caido right away stops further taps from re-hanging a sticker that is
            // already rising.
            Destroy(t.p.GetComponent<Caido>());
        }

        /// <summary>Tocar un sticker caído lo vuelve a colgar en el tendal.</summary>
        public void Levantar(Pieza p) {
            Trapito t = De(p);
            // Only fallen stickers react; a tap during a fall or a rise is ignored.
            if (t != null && t.e == Estado.Caido) { Colgar(t, 0f); Sonar(s => s.SonarClic()); }
        }

        /// <summary>Llamado desde <see cref="Recorrido.Inspeccionar"/> antes de mirar un sticker: si no está
        /// colgado, se vuelve a colgar antes de acercarle la cámara.</summary>
        public void AntesDeMirar(Pieza p) {
            Trapito t = De(p);
            if (t == null || t.e == Estado.Colgado) return;             // ya está en su lugar
            // This skips the animation and snaps any state, including mid-fall or mid-rise,
            // straight to home.
            Destroy(p.GetComponent<Caido>());
            p.transform.SetPositionAndRotation(t.casa, t.rotCasa);
            p.Mece = true;
            t.e = Estado.Colgado;
        }

        /// <summary>
        /// The guard keeps a second migration from overlapping a running one.
        /// </summary>
        public void Migrar() { if (!migrando) StartCoroutine(Migracion()); }

        bool migrando;
        Unity.Cinemachine.CinemachineCamera camTendal;
        bool vistaAncha;

        IEnumerator Migracion() {
            migrando = true;
            Ofrecer("Migrando…", null);
            // Si el alumno está mirando una pieza de esta parada, la cámara pasa a la vista del celular para que vea lo que pasa.
            Recorrido rec = Recorrido.Instancia;
            // The camera switches only when the inspected piece belongs to this stop; vistaAncha
            // remembers this so Restaurar can switch back.
            if (rec != null && rec.Pieza != null && rec.Pieza.Parada == parada) {
                vistaAncha = true;
                rec.ActivarCamara(camTendal);
            }
            pantalla.sharedMaterial = pantallas["migrando"];
            barra.gameObject.SetActive(true);
            rec?.Ui.Mensaje("Cambiando de celular", "Migrando chats, fotos y stickers…", 3.4f);

            float pip = 0f;
            // Over 3.6 s the bar fills while a pip sounds every 0.6 s of elapsed time, about six
            // in all, followed by a final distinct pip.
            for (float t = 0; t < 3.6f; t += Time.deltaTime) {
                barra.localScale = new Vector3(Mathf.Clamp01(t / 3.6f), 1f, 1f);
                if (t >= pip) { pip += 0.6f; Sonar(s => s.SonarPip(false)); }
                yield return null;
            }
            barra.localScale = Vector3.one;
            Sonar(s => s.SonarPip(true));

            // Todos los que estaban colgados se van cayendo uno por uno, con demora entre cada uno.
            List<Trapito> caen = trapitos.FindAll(t => t.e == Estado.Colgado && AlaVista(t));
            for (int i = caen.Count - 1; i > 0; i--) {       // Fisher-Yates, así no caen siempre en el mismo orden
                int j = Random.Range(0, i + 1);
                (caen[j], caen[i]) = (caen[i], caen[j]);
            }
            // Each sticker starts 0.07 s after the previous one; with 20 stickers the last one
            // starts at 1.33 s.
            for (int i = 0; i < caen.Count; i++) Caer(caen[i], i * 0.07f);
            // The wait covers the last start plus a 1.4 s margin for the fall itself.
            yield return new WaitForSeconds(caen.Count * 0.07f + 1.4f);

            barra.gameObject.SetActive(false);
            pantalla.sharedMaterial = pantallas["vacio"];
            Migraciones++;
            rec?.Ui.Mensaje("0 stickers", "Se cayó todo el tendal. «Restaurar copia» recupera algunos; los otros, tocalos para colgarlos.", 4.5f);
            migrando = false;
            Ofrecer("Restaurar copia", Restaurar);
        }

        /// <summary>Recupera una copia de seguridad: cerca del 40% se queda en el piso.</summary>
        public void Restaurar() {
            if (migrando) return;
            // Stickers still falling are not counted, so only ones already on the floor can be
            // restored.
            List<Trapito> caidos = trapitos.FindAll(t => t.e == Estado.Caido);
            for (int i = caidos.Count - 1; i > 0; i--) {
                int j = Random.Range(0, i + 1);
                (caidos[j], caidos[i]) = (caidos[i], caidos[j]);
            }
            // Rounds up: 5 fallen restores 3, 7 fallen restores 5, and 0 fallen restores none.
            int n = Mathf.CeilToInt(caidos.Count * 0.6f);
            for (int i = 0; i < n; i++) Colgar(caidos[i], i * 0.10f);

            pantalla.sharedMaterial = pantallas["inicio"];
            Recorrido.Instancia?.Ui.Mensaje("Copia restaurada",
                n + " de " + caidos.Count + " volvieron al tendal. Los otros se perdieron en la migración: tocalos para colgarlos.", 4f);
            Sonar(s => s.SonarLlegada(transform.position + Vector3.up * 2));
            // With n restored, the last rise starts at (n−1)·0.10 s and lasts 0.8 s, so the wait
            // of n·0.10 + 1.2 s leaves 0.5 s after it; for n = 3 the camera returns at 1.5 s.
            Ofrecer("Cambiar de celular", Migrar);

            // La vista ancha dura lo bastante para que se vean los stickers volverse a colgar; después, a la obra.
            if (vistaAncha) StartCoroutine(VolverALaObra(n * 0.10f + 1.2f));
        }

        IEnumerator VolverALaObra(float espera) {
            yield return new WaitForSeconds(espera);
            vistaAncha = false;
            Recorrido rec = Recorrido.Instancia;
            if (rec != null && rec.Pieza != null) rec.Inspeccionar(rec.Pieza, false, false);
        }

        // ------------------------------------------------------------------ caídas espaciadas

        float proximaCaida;

        /// <summary>
        /// Each frame advances every moving sticker, then checks the spaced-fall timer.
        /// </summary>
        void Update() {
            // Animación de colgar y de caer: pequeña en cada sticker, temporizada entre todos.
            foreach (Trapito t in trapitos) {
                if (t.e != Estado.Cayendo && t.e != Estado.Subiendo) continue;
                float u = (Time.time - t.t0) / t.dur;
                // A negative u means t0 has not arrived yet, so the sticker holds its pose.
                if (u < 0) continue;                                 // todavía en la demora
                u = Mathf.Clamp01(u);
                Vector3 pos;
                Quaternion rot;
                if (t.e == Estado.Cayendo) {
                    pos = Vector3.Lerp(t.desde, t.hasta, u);
                    // Horizontal motion is linear while height follows u², so the drop speeds up.
                    pos.y = Mathf.Lerp(t.desde.y, t.hasta.y, u * u);                        // cae acelerando
                    float pierde = 1f - u;                                                   // y se endereza poco a poco
                    // The sway makes one full sine period of up to 25° and fades with 1−u, so at u
                    // = 1 the pose is exactly rHasta.
                    rot = Quaternion.Slerp(t.rDesde, t.rHasta, Mathf.SmoothStep(0, 1, u))
                          * Quaternion.Euler(0, 0, Mathf.Sin(u * Mathf.PI * 2f) * 25f * pierde);
                } else {
                    // The rise uses a cubic ease-out plus an arc that peaks 0.4 units higher
                    // halfway through.
                    float k = 1f - Mathf.Pow(1f - u, 3f);            // sube con la mano
                    pos = Vector3.Lerp(t.desde, t.hasta, k) + Vector3.up * Mathf.Sin(u * Mathf.PI) * 0.4f;
                    rot = Quaternion.Slerp(t.rDesde, t.rHasta, 1f - Mathf.Pow(1f - u, 3f));  // endereza rápido
                }
                t.p.transform.SetPositionAndRotation(pos, rot);
                // The final pose is written before the state changes, so each sticker lands
                // exactly on hasta.
                if (u >= 1f) {
                    if (t.e == Estado.Cayendo) {
                        t.e = Estado.Caido;
                        Caido c = t.p.gameObject.AddComponent<Caido>();
                        c.Tendal = this; c.Pieza = t.p;
                        Vector3 donde = t.hasta;
                        Sonar(s => s.SonarCaida(donde));
                    } else {
                        t.e = Estado.Colgado; t.p.Mece = true;
                    }
                }
            }

            // Cada tanto (y solo con la cámara cerca de la parada) se cae un sticker de golpe.
            Recorrido rec = Recorrido.Instancia;
            if (migrando || rec == null || rec.Camara == null || Time.time < proximaCaida) return;
            // The timer is rescheduled 45 to 85 s ahead even when the checks below skip the drop,
            // so a skipped fall is lost, not delayed.
            proximaCaida = Time.time + 45f + Random.value * 40f;
            // No sticker drops unless the camera is within 22 units of the stop's center.
            if (Vector3.Distance(rec.Camara.transform.position, parada.Centro) > 22f) return;
            List<Trapito> ok = trapitos.FindAll(t => t.e == Estado.Colgado && AlaVista(t) && t.p != rec.Pieza);
            // At least four eligible stickers must still hang, and the inspected one is never
            // chosen.
            if (ok.Count > 3) SoltarUno(ok[Random.Range(0, ok.Count)]);
        }

        void SoltarUno(Trapito t) {
            Caer(t, 0f);
            Recorrido.Instancia?.Ui.Mensaje("Se cayó un sticker", "«" + t.p.Datos.titulo + "» se soltó del broche. Tocalo para colgarlo.", 3f);
        }

        /// <summary>Para pruebas: hace que se caiga el primer sticker colgado.</summary>
        public bool SoltarAlguno() {
            Recorrido rec = Recorrido.Instancia;
            // Unlike the timed drop, this ignores the camera distance and the four-sticker
            // minimum, and always takes the first match.
            List<Trapito> ok = trapitos.FindAll(t => t.e == Estado.Colgado && AlaVista(t) && (rec == null || t.p != rec.Pieza));
            if (ok.Count == 0) return false;
            SoltarUno(ok[0]);
            return true;
        }

        /// <summary>Para pruebas: cuelga de nuevo los que estén caídos.</summary>
        public void LevantarTodos() {
            // Only fallen stickers rise; stickers still falling are left alone.
            foreach (Trapito t in trapitos) if (t.e == Estado.Caido) Colgar(t, 0f);
        }

        /// <summary>
        /// Sound calls are skipped when no Sonido instance exists.
        /// </summary>
        static void Sonar(System.Action<Sonido> s) { if (Sonido.Instancia != null) s(Sonido.Instancia); }
    }

    /// <summary>Un sticker que está en el piso: tocarlo lo vuelve a colgar.</summary>
    public class Caido : MonoBehaviour, IClicable {
        public Tendal Tendal;
        public Pieza Pieza;
        /// <summary>
        /// A tap forwards the piece to Levantar, which also removes this component.
        /// </summary>
        public void Clic() => Tendal.Levantar(Pieza);
    }

    /// <summary>El celular del tendal también reacciona a los toques.</summary>
    public class CelularClic : MonoBehaviour, IClicable {
        public Tendal Tendal;
        /// <summary>
        /// The tap runs whatever action Ofrecer last set on the Parada attached to the Tendal's own
        /// object.
        /// </summary>
        public void Clic() => Tendal.GetComponent<Parada>()?.Accion?.Invoke();
    }
}
