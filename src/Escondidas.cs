/*
 * Runs a hide-and-seek round. Stickers are built from the configured artworks and fanned out at
 * home in front of the station. Entering starts a countdown while each sticker takes a staggered
 * arc flight to a spot near a tree. Actualizar ticks the count once per second, then switches to
 * searching and hands control back to the walker. Stickers are found by click, by the callback
 * from Cercano, or by HallarTodos, and each one flies home. Update animates flights and shakes
 * every frame using per-sticker state kept in Escondido components.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Paseo
{
    /// Escondidas: los stickers se esconden entre los árboles del parque. Primero
    /// se cuenta, parado, mientras vuelan a esconderse; después se camina
    /// buscándolos. La pista dice si estás caliente o frío y hacia qué lado, y de
    /// vez en cuando alguno cercano se sacude y se ríe.
    public class Escondidas : Juego
    {
        /// <summary>
        /// Starts as Esperando, the enum's first member, until Empezar runs.
        /// </summary>
        Fase fase;
        readonly System.Collections.Generic.List<Escondido> stickers = new();

        /// <summary>
        /// Ticks still to show; it is decremented right after each number is displayed.
        /// </summary>
        int cuenta;
        int hallados;
        /// <summary>
        /// Time of the next countdown tick; proximoEstado below throttles the status line the same
        /// way.
        /// </summary>
        float proximaCuenta;
        float inicio;
        /// <summary>
        /// Search time frozen when the last sticker is found, so the status line and the final sign
        /// stop counting.
        /// </summary>
        float fin;
        float proximoEstado;

        public override string Nombre => "Escondidas";
        public override string Linea => "se esconden entre los árboles";
        public override bool TomaElControl => fase == Fase.Contando;
        public override string Ayuda => fase switch
        {
            Fase.Contando => "Contando hasta diez… · Esc: terminar",
            Fase.Buscando => "Caminá y buscalos entre los árboles · tocá uno o E al mirarlo: ¡piedra libre! · P: pista",
            _ => "Esc: volver al parque",
        };
        protected override float FrenteZ => 1.7f;
        public bool Buscando => fase == Fase.Buscando;
        public int Hallados => hallados;
        public int Cantidad => stickers.Count;

        Transform raiz;

        /// <summary>
        /// raiz must exist before Elegir runs, because every sticker is parented to it.
        /// </summary>
        public override void Armar()
        {
            var fondo = mat.Color(new Color(0.55f, 0.55f, 0.53f), 0.2f);
            Formas.Primitiva(PrimitiveType.Cube, transform, new Vector3(0f, 0.28f, 0.2f),
                new Vector3(1.35f, 0.8f, 1.05f), fondo, true);
            Formas.Primitiva(PrimitiveType.Cube, transform, new Vector3(0.55f, 0.15f, 0.55f),
                new Vector3(0.6f, 0.4f, 0.5f), fondo, true);

            raiz = Dinamico("stickers");

            Rotulo(new Vector3(-1.15f, 0f, -0.5f), "escondidas", 12f);
            CartelAlto(new Vector3(0.9f, 0f, 1.1f), "escondidas", -10f);

            Camara = NuevaCamara(new Vector3(0f, 2.3f, -3.4f), new Vector3(0f, 2.4f, 6f), 58f);
            Elegir();
        }

        void Elegir()
        {
            // The old objects are destroyed before the list is cleared, so no sticker from the
            // previous round is left behind.
            foreach (var e in stickers) Destroy(e.gameObject);
            stickers.Clear();

            var obras = new System.Collections.Generic.List<string>(plaza.Datos.escondidas.obras);
            Barajar(obras, azar);
            // Uses the configured cantidad, or 8 when it is zero or negative, capped at the number
            // of works. Works without data or texture are skipped, so fewer stickers can result.
            int cant = Mathf.Min(plaza.Datos.escondidas.cantidad > 0 ? plaza.Datos.escondidas.cantidad : 8, obras.Count);
            for (int i = 0; i < obras.Count && stickers.Count < cant; i++)
            {
                var d = plaza.Obra(obras[i]);
                if (d == null || !plaza.Texturas.ContainsKey(d.id)) continue;
                var p = Pieza.Crear(d, plaza.Texturas[d.id], Estilo.Lamina, 0.62f, 0.02f, false, raiz, mat);
                var e = p.gameObject.AddComponent<Escondido>();
                e.Juego = this;
                e.Pieza = p;
                // Spreads stickers evenly from -75° to 75°, with 8 stickers about 21.4° apart.
                // With one sticker, Max keeps the divisor at 1 and it sits at -75°.
                float a = Mathf.Lerp(-75f, 75f, stickers.Count / (float)Mathf.Max(1, cant - 1)) * Mathf.Deg2Rad;
                // Places the sticker on a 1.45 radius arc in the station's local frame, then
                // converts it to world space. At a=0 this is (0, 0, -1.25).
                e.Casa = transform.TransformPoint(new Vector3(Mathf.Sin(a) * 1.45f, 0f, -Mathf.Cos(a) * 1.45f + 0.2f));
                // Yaws the home rotation by 60% of the fan angle.
                e.RotCasa = transform.rotation * Quaternion.Euler(0f, a * Mathf.Rad2Deg * 0.6f, 0f);
                p.transform.SetPositionAndRotation(e.Casa, e.RotCasa);
                stickers.Add(e);
            }
        }

        public override void Entrar() => Empezar();

        void Empezar()
        {
            Ui.OcultarCartel();
            // After a finished or exited round every sticker is marked Hallado, so the set is
            // rebuilt. A never-played set is reused.
            if (stickers.Exists(e => e.Hallado || e.Volando)) Elegir();
            fase = Fase.Contando;
            cuenta = RecorridoLab.Pedido() ? 4 : 10;
            // The first number appears 0.6 s after entering.
            proximaCuenta = Time.time + 0.6f;
            // The status line waits for it too, so it never reads one more than the count.
            proximoEstado = proximaCuenta;
            hallados = 0;
            // Only switches camera when this game is the active one.
            if (plaza.Activo == this && Camara != null) plaza.Rec.ActivarCamara(Camara);
            Ui.BotonesJuego(new[] { new Interfaz.BotonJuego("Terminar", () => plaza.Salir(), false) });
            Ui.RefrescarJuego();
            // Flights start during the countdown, so stickers are already hiding while the numbers
            // run.
            Esconder();
        }

        void Esconder()
        {
            var centro = transform.position;
            // Candidate trees lie 9 to 42 units from the station and more than 2.6 units from the
            // path.
            var lugares = Mundo.ArbolesPos.FindAll(a => { float d = Vector3.Distance(a.pos, centro);
                return d > 9f && d < 42f && Arranque.Camino.DistanciaAlCamino(a.pos) > 2.6f; });
            Barajar(lugares, azar);
            var usados = new System.Collections.Generic.List<Vector3>();
            // Halved on each failed attempt and never restored, so later stickers accept closer
            // spots.
            float separacion = 7f;
            for (int i = 0; i < stickers.Count; i++)
            {
                var e = stickers[i];
                (Vector3 pos, float alto) tronco = (centro + Vector3.forward * 12f, 1f);
                // Two tries, for example at 7 then 3.5 units. If both fail the fallback is kept,
                // and separation ends at 1.75 for the next sticker. A chosen tree is removed so it
                // is never reused.
                for (int intento = 0; intento < 2; intento++)
                {
                    int j = lugares.FindIndex(a => usados.TrueForAll(u => Vector3.Distance(u, a.pos) > separacion));
                    if (j >= 0) { tronco = lugares[j]; lugares.RemoveAt(j); break; }
                    separacion *= 0.5f;
                }
                usados.Add(tronco.pos);
                float a = (float)azar.NextDouble() * 360f;
                var hacia = Quaternion.Euler(0f, a, 0f) * Vector3.forward;
                float altoArbol = tronco.alto;
                // 60% of the time the sticker goes up the tree, facing outward. With alto 1 that
                // is 1.7 up and 1.1 out. Otherwise it sits low by the trunk, 0.32 out and 0.16 to
                // the side, turned 35°.
                if (azar.NextDouble() < 0.6)
                {
                    e.Lugar = tronco.pos + Vector3.up * 1.7f * altoArbol + hacia * (1.0f * altoArbol + 0.1f);
                    e.RotLugar = Formas.MirandoA(e.Lugar, e.Lugar + hacia);
                }
                else
                {
                    var lado = Vector3.Cross(Vector3.up, hacia);
                    e.Lugar = tronco.pos + hacia * 0.32f * altoArbol + lado * 0.16f;
                    e.RotLugar = Formas.MirandoA(e.Lugar, e.Lugar + Quaternion.Euler(0f, 35f, 0f) * hacia);
                }
                // Delays step by 0.35 s, giving 0.4, 0.75, 1.1…, so with 8 stickers the last
                // leaves at 2.85 s.
                Volar(e, e.Lugar, e.RotLugar, 0.4f + i * 0.35f);
            }
        }

        /// <summary>
        /// Only records a quadratic Bézier arc from the current position; Update moves the sticker.
        /// The peak rises 3.5 + 18% of the distance and the duration is 1.4 s + 0.04 s per unit.
        /// For d=20 that is 7.1 up and 2.2 s. A future VueloInicio already makes Volando true, so
        /// the sticker cannot be found while waiting.
        /// </summary>
        void Volar(Escondido e, Vector3 hasta, Quaternion rot, float demora)
        {
            e.VueloDesde = e.Pieza.transform.position;
            e.VueloHasta = hasta;
            float d = Vector3.Distance(e.VueloDesde, hasta);
            e.VueloAlto = (e.VueloDesde + hasta) * 0.5f + Vector3.up * (3.5f + d * 0.18f);
            e.VueloRot = rot;
            e.VueloInicio = Time.time + demora;
            e.VueloDur = 1.4f + d * 0.04f;
        }

        /// <summary>
        /// Clicks during this game's countdown do nothing. When another game or none is active, the
        /// click enters this one.
        /// </summary>
        public void Tocado(Escondido e)
        {
            if (fase == Fase.Buscando) Hallar(e);
            else if (plaza.Activo != this) plaza.Entrar(this);
        }

        /// <summary>
        /// deLejos skips the 28 unit distance check, which is measured from the walker to the
        /// hiding spot.
        /// </summary>
        public void Hallar(Escondido e, bool deLejos = false)
        {
            if (fase != Fase.Buscando || e.Hallado || e.Volando) return;
            if (!deLejos && Vector3.Distance(plaza.Rec.PosicionCaminante, e.Lugar) > 28f)
            {
                Ui.Mensaje("Está muy lejos", "Acercate un poco más", 1.6f);
                return;
            }
            e.Hallado = true;
            hallados++;
            e.Sacudida = 1f;
            Sonar(s => s.SonarAcierto());
            Sonar(s => s.SonarLlegada(e.Pieza.Foco.position));
            Ui.Mensaje("¡Piedra libre!", $"para «{e.Pieza.Datos.titulo}» · {hallados} de {stickers.Count}", 2.4f);
            // Waits 0.7 s so the shake starts before the flight home.
            Volar(e, e.Casa, e.RotCasa, 0.7f);
            if (hallados == stickers.Count)
            {
                // Leaving Buscando disables the hint key, Cercano, Hallar and the random giggles.
                fase = Fase.Esperando;
                fin = Time.time - inicio;
                Sonar(s => s.SonarPremio());
                Ui.MostrarCartel("¡Los encontraste a todos!", $"{stickers.Count} stickers en {Reloj(fin)}",
                    new Interfaz.BotonJuego("Jugar otra vez", Empezar, true), new Interfaz.BotonJuego("Terminar", () => plaza.Salir(), false));
                Ui.BotonesJuego(new[] { new Interfaz.BotonJuego("Terminar", () => plaza.Salir(), false) });
                Ui.RefrescarJuego();
            }
        }

        /// <summary>
        /// First unfound sticker in list order, or null when all are found.
        /// </summary>
        public Escondido Primero() => stickers.Find(e => !e.Hallado);

        public void HallarTodos()
        {
            // Iterates a snapshot. Clearing VueloInicio cancels any pending or running flight, so
            // Hallar's Volando guard lets stickers still in the air be found too.
            foreach (var e in stickers.ToArray())
                if (!e.Hallado)
                {
                    e.VueloInicio = -1f;
                    Hallar(e, true);
                }
        }

        /// <summary>
        /// Returns a find action for the first unfound, landed sticker within 9 units and 22° of
        /// the view that is in line of sight. aviso carries the prompt; both are null otherwise.
        /// </summary>
        public System.Action Cercano(Vector3 ojo, Vector3 frente, out string aviso)
        {
            aviso = null;
            if (fase != Fase.Buscando) return null;
            foreach (var e in stickers)
            {
                var a = e.Pieza.Foco.position - ojo;
                if (!e.Hallado && !e.Volando && a.magnitude < 9f && Vector3.Angle(frente, a) < 22f && SeVe(ojo, e))
                {
                    aviso = "E · ¡Piedra libre!";
                    return () => Hallar(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Visible when nothing lies between the eye and the sticker's focus, or the first hit
        /// belongs to this sticker. Another sticker in the way counts as blocking.
        /// </summary>
        static bool SeVe(Vector3 ojo, Escondido e)
        {
            var d = e.Pieza.Foco.position - ojo;
            return !Physics.Raycast(ojo, d.normalized, out var h, d.magnitude) ||
                h.collider.GetComponentInParent<Escondido>() == e;
        }

        public void Pista()
        {
            Escondido mejor = null;
            var yo = plaza.Rec.PosicionCaminante;
            // Nearest by hiding spot among unfound stickers, including ones still flying, since
            // only Hallado is checked.
            foreach (var e in stickers) if (!e.Hallado) if (mejor == null || Vector3.Distance(yo, e.Lugar) < Vector3.Distance(yo, mejor.Lugar)) mejor = e;
            if (mejor == null) return;
            var dir = mejor.Lugar - yo; dir.y = 0f;
            var fren = plaza.Rec.Camara.transform.forward; fren.y = 0f;
            // The angle is measured on the ground plane; positive values mean clockwise seen from
            // above, which reads as right.
            float a = Vector3.SignedAngle(fren, dir, Vector3.up);
            string lado = Mathf.Abs(a) < 35f ? "adelante" : Mathf.Abs(a) > 135f ? "atrás tuyo" : a > 0 ? "a tu derecha" : "a tu izquierda";
            float d = dir.magnitude;
            // For example 20 units away at -60° gives "Tibio" and "a tu izquierda".
            string caliente = d < 8f ? "¡Te quemás!" : d < 16f ? "Caliente" : d < 28f ? "Tibio" : "Frío";
            Ui.Mensaje(caliente, $"Hay uno {lado}", 2.4f);
            mejor.Sacudida = 1f;
            Sonar(s => s.SonarRisita(mejor.Lugar));
        }

        public override void Tecla(Keyboard kb)
        {
            if (fase == Fase.Buscando && kb.pKey.wasPressedThisFrame) Pista();
        }

        public override void Salir()
        {
            fase = Fase.Esperando;
            // Unfound stickers leave at once and are marked found, so the next Empezar always
            // rebuilds the set.
            foreach (var e in stickers) if (!e.Hallado) { Volar(e, e.Casa, e.RotCasa, 0f); e.Hallado = true; }
        }

        public override void Actualizar()
        {
            // With cuenta 10, ticks show 10 down to 1. The eleventh tick starts the search about
            // 10.6 s after entering.
            if (fase == Fase.Contando && Time.time >= proximaCuenta)
            {
                proximaCuenta = Time.time + 1f;
                if (cuenta > 0)
                {
                    Ui.Mensaje(cuenta.ToString(), "Contando… ¡se esconden!", 1.1f);
                    Sonar(s => s.SonarPip(false));
                    cuenta--;
                }
                else
                {
                    Ui.Mensaje("¡Listos o no, allá voy!", "Buscalos entre los árboles", 2.4f);
                    Sonar(s => s.SonarPip(true));
                    fase = Fase.Buscando;
                    inicio = Time.time;
                    Ui.BotonesJuego(new[] { new Interfaz.BotonJuego("Pista", Pista, false), new Interfaz.BotonJuego("Terminar", () => plaza.Salir(), true) });
                    // Both points are given in the station's local frame and converted to world
                    // space.
                    plaza.SoltarControl(transform.TransformPoint(new Vector3(0f, 0f, -1.6f)),
                        transform.TransformPoint(new Vector3(0f, 1.6f, 8f)));
                }
            }
            if (fase == Fase.Buscando)
            {
                var yo = plaza.Rec.PosicionCaminante;
                foreach (var e in stickers)
                    if (!e.Hallado && !e.Volando && Vector3.Distance(yo, e.Lugar) < 15f && azar.NextDouble() < Time.deltaTime * 0.07)
                    {
                        e.Sacudida = 1f;
                        Sonar(s => s.SonarRisita(e.Lugar));
                    }
            }
            if (Time.time >= proximoEstado)
            {
                proximoEstado = Time.time + 0.25f;
                // Shows cuenta+1 because the tick already decremented it; after "10" appears the
                // status still reads 10. The clock runs live while searching and shows fin
                // otherwise.
                Ui.EstadoJuego(fase == Fase.Contando ? "Contando… " + (cuenta + 1)
                    : "Encontrados " + hallados + " de " + stickers.Count + " · " + Reloj(fase == Fase.Buscando ? Time.time - inicio : fin));
            }
        }

        protected override void Update()
        {
            base.Update();
            foreach (var e in stickers)
            {
                var t = e.Pieza.transform;
                if (e.Volando && Time.time >= e.VueloInicio)
                {
                    float v = Mathf.Clamp01((Time.time - e.VueloInicio) / e.VueloDur);
                    // Smoothstep easing. The two lerps plus a third form the quadratic Bézier
                    // point, and the sticker spins 540° before snapping to its final rotation.
                    float k = v * v * (3f - 2f * v);
                    var p = Vector3.Lerp(e.VueloDesde, e.VueloAlto, k);
                    var q = Vector3.Lerp(e.VueloAlto, e.VueloHasta, k);
                    t.position = Vector3.Lerp(p, q, k);
                    t.rotation = v < 1f ? Quaternion.Euler(0f, 540f * k, 0f) * e.VueloRot : e.VueloRot;
                    // Marks the flight finished so Volando turns false.
                    if (v >= 1f) e.VueloInicio = -1f;
                }
                else if (e.Sacudida > 0f)
                {
                    // A shake at 1 decays in about 0.7 s. The last frame clamps to 0, so the scale
                    // returns to exactly 1.
                    e.Sacudida = Mathf.Max(0f, e.Sacudida - Time.deltaTime * 1.4f);
                    var baseRot = e.Hallado && !e.Volando ? e.RotCasa : e.RotLugar;
                    // The wobble is about the Z axis, up to 9° at 38 rad/s, around home once back
                    // there or around the hiding spot otherwise, also while a found one waits to fly.
                    t.rotation = baseRot * Quaternion.Euler(0f, 0f, Mathf.Sin(Time.time * 38f) * 9f * e.Sacudida);
                    t.localScale = Vector3.one * (1f + 0.12f * e.Sacudida);
                }
            }
        }

        enum Fase { Esperando, Contando, Buscando }
    }

    /// <summary>
    /// Per-sticker state shared with Escondidas. The click is forwarded to the game.
    /// </summary>
    public class Escondido : MonoBehaviour, IClicable
    {
        public Escondidas Juego;
        public Pieza Pieza;
        public bool Hallado;
        public Vector3 Casa;
        public Vector3 Lugar;
        public Quaternion RotCasa;
        public Quaternion RotLugar;
        /// <summary>
        /// -1 means no flight, so new stickers start landed.
        /// </summary>
        public float VueloInicio = -1f;
        public Vector3 VueloDesde, VueloAlto, VueloHasta;
        public Quaternion VueloRot;
        public float VueloDur;
        public float Sacudida;
        public bool Volando => VueloInicio >= 0f;
        public void Clic() => Juego.Tocado(this);
    }
}
