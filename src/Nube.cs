/*
 * Keeps a cloud of stickers that rises and sinks by simulated shares. Armar puts a post around the
 * ring for each loose sticker and creates one Globo per sticker, both the saved cloud seeds and
 * the loose ones. Update calls Reenvio on a timer, and each call gives one share to a weighted
 * random sticker in the cloud, decays all weights and drops the weakest one once the cloud holds
 * more than Capacidad. Every frame, Objetivo works out a target place and size from the current
 * ranking, and SmoothDamp plus Ubicar move the piece toward it. Clicks and keys call Incorporar to
 * lift a loose sticker, and Resumen writes the cloud out for the next session.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Paseo
{
    /// Una nube en el aire con los stickers que más se reenvían.
    ///
    /// Los sueltos cuelgan de su poste hasta que alguien los suma a la Nube. Ahí
    /// se van reenviando, con más chance cuanto más se reenvían ya, y cuando sobra
    /// alguno, el que menos se reenvía se cae a un poste libre.
    public class Nube : Juego
    {
        /// <summary>
        /// One sticker, whether it hangs from a post or floats in the cloud; enNube and poste
        /// always change together in Incorporar and Caer.
        /// </summary>
        class Globo
        {
            public string id;
            public string titulo;
            public Pieza p;
            public bool enNube;
            /// <summary>
            /// Accumulated shares: it grows by one for each share Reenvio gives, shrinks with the
            /// decay there, is never below 0.5 while in the cloud, and decides rank, size and which
            /// one falls.
            /// </summary>
            public float veces;
            /// <summary>
            /// Temporary extra weight given on entry; it fades with a ten-second time constant in
            /// Update and is reset to zero when the sticker falls.
            /// </summary>
            public float novedad;
            /// <summary>
            /// Set to 1 on a share or a click; it fades quickly and briefly enlarges the piece in
            /// Ubicar.
            /// </summary>
            public float pulso;
            public float tam;
            public float tamVel;
            public float fase;
            /// <summary>
            /// Time of entry; Reenvio only lets stickers that have been up for more than five
            /// seconds fall.
            /// </summary>
            public float llego;
            public Vector3 pos, vel;
            // El poste (0..postes-1) del que cuelga cuando todavía no está en la
            // Nube; sin poste, está en la Nube.
            public int poste = -1;
        }

        /// <summary>
        /// Order matters: Objetivo breaks ties in weight by position in this list, so stickers
        /// added earlier rank higher.
        /// </summary>
        private readonly List<Globo> globos = new List<Globo>();

        // Cuántos caben arriba al mismo tiempo: si entra uno más, se cae otro.
        private const int Capacidad = 10;

        // Altura a la que cuelga la Nube, distancia de los postes al centro y
        // altura de los postes.
        private const float AltoNube = 4.7f;
        private const float RadioPostes = 2.8f;
        private const float AltoPoste = 0.8f;

        /// <summary>
        /// One slot per sticker that hung at start; their number never changes afterwards, so Caer
        /// can only drop a sticker while some post is free.
        /// </summary>
        private Vector3[] postes;      // el primero es el último que pusiste
        private Transform raiz;
        /// <summary>
        /// proximoReenvio and proximoEstado are timestamps in Time.time; giro is the ever-growing
        /// angle in degrees that turns the whole cloud arrangement.
        /// </summary>
        private float proximoReenvio, giro, proximoEstado;
        private int reenvios;
        private Pieza bajoPuntero;

        public override string Nombre  => "La nube";
        public override string Linea   => "lo que se reenvía, en movimiento";
        public override string Ayuda   => "Tocá un sticker suelto para sumarlo a la nube · tocá uno de la nube para ver cuánto se reenvía · Esc: volver al parque";
        public override float  Alcance => 3.4f;
        protected override float FrenteZ => 4.2f;

        /// <summary>
        /// Counted again on every read, so it always matches the enNube flags.
        /// </summary>
        public int EnNube => globos.FindAll(g => g.enNube).Count;

        public override void Armar()
        {
            var nd = plaza.Datos.nube;

            // La base: un aro de aluminio con su rojo.
            var plata = mat.Color(new Color(0.92f, 0.91f, 0.89f), 0.15f);
            Formas.Cilindro(transform, Vector3.zero, 1.15f, 0.14f, plata, true);
            Formas.Cilindro(transform, new Vector3(0, 0.14f, 0), 0.6f, 0.03f, mat.Color(Formas.Rojo, 0.4f), false);

            // Holds the pieces that are created; Nuevo builds every sticker under it, so it must
            // exist before any call to Nuevo.
            raiz = Dinamico("stickers");

            // Lo que cuelga de entrada: el último sticker que te pusiste y lo que
            // estaba suelto de otras veces.
            var ids = new List<string>();
            // The player's latest sticker goes first, so it gets post 0, which is the post facing
            // the camera.
            if (plaza.Foto != null) ids.Add(plaza.Foto.id);
            ids.AddRange(nd.sueltos);

            // Un poste por cada sticker que va a colgar, repartidos alrededor del aro.
            postes = new Vector3[ids.Count];
            var gris = mat.Color(new Color(0.24f, 0.24f, 0.26f), 0.3f);
            for (int i = 0; i < postes.Length; i++)
            {
                // With four posts the angles are 180, 270, 360 and 450 degrees, an even spread
                // that starts at the post on the camera side.
                float ang = 180f + i * 360f / postes.Length;    // arrancan del que está enfrente
                postes[i] = Quaternion.Euler(0, ang, 0) * Vector3.forward * RadioPostes;
                Formas.Cilindro(transform, postes[i], 0.13f, AltoPoste, gris, true);
                Formas.Cilindro(transform, postes[i] + Vector3.up * AltoPoste, 0.2f, 0.03f, plata, false);
            }

            // Lo que ya estaba en la Nube: colgado con lo aprendido por sesiones.
            foreach (var semilla in nd.semillas)
            {
                // Seeds return with their saved weight and no post; a null from Nuevo skips the
                // id, so missing works are dropped silently.
                var gl = Nuevo(semilla.id);
                if (gl == null) continue;
                gl.enNube = true;
                gl.veces = semilla.veces;
            }

            // Y lo que se cuelga al entrar, uno de cada poste.
            for (int i = 0; i < ids.Count; i++)
            {
                // The post index follows the list order; when Nuevo fails for an id, its post
                // stays empty and is later free for a falling sticker.
                var gl = Nuevo(ids[i]);
                if (gl == null) continue;
                gl.poste = i;
                gl.veces = 1f;
            }

            // The first placement snaps directly to the target, so nothing glides in from the
            // origin on the first frame.
            foreach (var gl in globos)
            {
                gl.tam = Objetivo(gl, out gl.pos);
                Ubicar(gl);
            }

            Rotulo(new Vector3(1.5f, 0, -1.9f), "nube", -10f);
            Camara = NuevaCamara(new Vector3(0, 2.5f, -7.3f), new Vector3(0, 3.0f, 0), 56f);
        }

        private Globo Nuevo(string id)
        {
            var d = plaza.Obra(id);
            // Needs both the work's data and a loaded texture; without either, no Globo is created
            // and callers must handle null.
            if (d == null || !plaza.Texturas.ContainsKey(id)) return null;
            var g = new Globo { id = id, titulo = d.titulo,
                p = Pieza.Crear(d, plaza.Texturas[id], Estilo.Lamina, 1f, 0.03f, false, raiz, mat),
                fase = (float)azar.NextDouble() * 10f };
            globos.Add(g);
            return g;
        }

        public override void Entrar()
        {
            Ui.BotonesJuego(new[] {
                new[] { new Interfaz.BotonJuego("Sumar un sticker suelto", SumarSuelto, true) },
                new[] { new Interfaz.BotonJuego("Volver al parque", () => plaza.Salir(), false) } });
            // The first share comes 0.3 s after entering.
            proximoReenvio = Time.time + 0.3f;
        }

        public override void Salir()
        {
            // Clears the hover highlight so no piece stays lit after leaving.
            if (bajoPuntero != null) { bajoPuntero.Resaltar(false); bajoPuntero = null; }
        }

        // ---------------------------------------------------------- la nube

        private float Peso(Globo g) { return Mathf.Pow(g.veces + g.novedad, 1.2f); }

        /// Llega un reenvío: se lo lleva uno de la Nube, con más chance cuanto más
        /// se reenvía y cuanto más nuevo es.
        private void Reenvio()
        {
            // Roulette pick: with weights 2 and 6 the total is 8, and a draw of 5 leaves 3 after
            // the first and -3 after the second, so the second wins. With nothing in the cloud the
            // total is 0 and no one gets the share.
            float total = 0;
            foreach (var g in globos) if (g.enNube) total += Peso(g);
            float n = (float)azar.NextDouble() * total;
            foreach (var g in globos)
            {
                if (!g.enNube) continue;
                n -= Peso(g);
                if (n <= 0) { g.veces += 1f; g.pulso = 1f; reenvios++; break; }
            }
            // No crece sin tope: sigue ganando el que más se manda, pero un globo
            // que un día arrasó no gana por siempre aunque dejen de mandarlo.
            foreach (var g in globos) if (g.enNube) g.veces = Mathf.Max(0.5f, g.veces * 0.995f);

            // Si sobra uno: entre los que llevan más de unos segundos arriba, el
            // que menos se reenvía baja.
            if (EnNube > Capacidad)
            {
                // Stickers that entered in the last five seconds are exempt; if all of them are
                // that new, nothing falls and the cloud stays above Capacidad for the moment.
                Globo peor = null;
                foreach (var g in globos)
                    if (g.enNube && Time.time - g.llego > 5f && (peor == null || g.veces < peor.veces)) peor = g;
                if (peor != null) Caer(peor);
            }
        }

        /// Entra uno que todavía no está en la Nube, y por un rato se reenvía más
        /// de lo que le toca, como cualquier cosa recién llegada.
        private void Incorporar(Globo g)
        {
            // A null or a sticker already in the cloud does nothing, so repeated clicks are
            // harmless.
            if (g == null || g.enNube) return;
            float mejor = 1f;
            var pesos = new List<float>();
            foreach (var x in globos)
                if (x.enNube) { mejor = Mathf.Max(mejor, x.veces); pesos.Add(x.veces); }
            pesos.Sort();
            g.enNube = true;
            g.poste = -1;
            // Starts at half the median weight of those already up, never below 1: with sorted
            // weights 1, 4, 9 the median is 4 and the start weight is 2.
            g.veces = Mathf.Max(1f, pesos.Count > 0 ? pesos[pesos.Count / 2] * 0.5f : 1f);
            // The bonus is 1.5 times the current leader, with weight 9 giving 13.5, so for a while
            // Peso favours the newcomer well above the others.
            g.novedad = mejor * 1.5f;
            g.llego = Time.time;
            // Seeds the SmoothDamp velocity in Update with an upward kick, so the sticker shoots
            // up from its post.
            g.vel = Vector3.up * 6f;
            Sonar(s => s.SonarLlegada(g.p.Foco.position));
            Ui?.Mensaje($"«{g.titulo}» entró a la nube", "Es nuevo: por un rato, todos lo reenvían", 2.6f);
        }

        /// Se cae a un poste libre; si no queda ninguno, sigue arriba.
        private void Caer(Globo g)
        {
            var libres = new List<int>();
            for (int i = 0; i < postes.Length; i++) libres.Add(i);
            // Every post taken by some sticker is removed; stickers in the cloud hold -1, which
            // matches no index.
            foreach (var x in globos) libres.Remove(x.poste);
            // With no free post the sticker keeps its flags and stays in the cloud, so the cloud
            // can remain over capacity.
            if (libres.Count == 0) return;
            g.enNube = false;
            g.poste = libres[azar.Next(libres.Count)];
            g.novedad = 0;
            g.vel = Vector3.zero;
            Sonar(s => s.SonarVuelta());
            if (plaza.Activo == this)
                Ui.Mensaje($"«{g.titulo}» se cayó de la nube", "Ya casi nadie lo reenvía", 2.6f);
        }

        /// Suma el último sticker que te pusiste si está suelto, o si no el
        /// primero que hay colgado.
        public void SumarSuelto()
        {
            // Falls back to the first loose sticker in list order; with none loose, g is null and
            // Incorporar ignores it.
            var g = globos.Find(x => !x.enNube && plaza.Foto != null && x.id == plaza.Foto.id)
                 ?? globos.Find(x => !x.enNube);
            Incorporar(g);
        }

        // ---------------------------------------------------------- semillas

        /// Lo que hay en la Nube, para guardarlo entre sesiones, del más reenviado
        /// al menos: «id peso, id peso».
        public string Resumen()
        {
            var arriba = globos.FindAll(g => g.enNube);
            arriba.Sort((a, b) => b.veces.CompareTo(a.veces));
            // Weights are rounded to whole numbers, so for example "a 12, b 3".
            return string.Join(", ", arriba.ConvertAll(g => $"{g.id} {g.veces:0}"));
        }

        // ------------------------------------------------------------- vista

        /// Dónde tiene que estar y cuánto mide: los sueltos arriba de su poste, los
        /// de la Nube más grandes cuanto más se reenvían.
        private float Objetivo(Globo g, out Vector3 lugar)
        {
            if (!g.enNube)
            {
                // Loose stickers sit just above the top of their post; Max guards the -1 index.
                lugar = postes[Mathf.Max(0, g.poste)] + Vector3.up * (AltoPoste + 0.03f);
                return 0.48f;
            }

            float mejor = 1f;
            int puesto = 0;
            foreach (var x in globos)
                if (x.enNube)
                {
                    mejor = Mathf.Max(mejor, x.veces);
                    // puesto is this sticker's rank, counting how many are heavier, or equal in
                    // weight and earlier in the list; the leader gets 0.
                    if (x != g && (x.veces > g.veces || (x.veces == g.veces && globos.IndexOf(x) < globos.IndexOf(g))))
                        puesto++;
                }
            // Size follows weight relative to the leader: at a quarter of the leader's weight,
            // 0.25^0.6 ≈ 0.435 gives 0.55 + 0.8·0.435 ≈ 0.90.
            float tam = Mathf.Lerp(0.55f, 1.35f, Mathf.Pow(Mathf.Clamp01(g.veces / mejor), 0.6f));

            // En el aire: distintos ángulos y altura para no taparse entre ellos.
            Vector3 lado = Vector3.zero;
            if (puesto > 0)
            {
                // The leader stays at the centre; rank 4 sits at radius 0.8·2 = 1.6, and each rank
                // turns 137.5 degrees further, offset by giro, so neighbours spread in a spiral.
                float r = 0.8f * Mathf.Sqrt(puesto);
                float ang = (puesto * 137.5f + giro) * Mathf.Deg2Rad;
                lado = new Vector3(Mathf.Cos(ang) * r * 1.2f, Mathf.Sin(ang) * r * 0.72f,
                                   Mathf.Sin(ang * 1.7f + puesto) * 0.4f);
            }
            // Subtracting half the size makes the top edge of each sticker hang near AltoNube
            // whatever its size.
            lugar = new Vector3(0, AltoNube, 0) + lado - Vector3.up * tam * 0.5f;   // cuelga desde arriba
            return tam;
        }

        private void Ubicar(Globo g)
        {
            // With pulso at 1 the piece is drawn 22% larger than its smoothed size.
            float eco = 1f + 0.22f * g.pulso;
            g.p.transform.localScale = Vector3.one * g.tam * eco;
            var mundo = transform.TransformPoint(g.pos);
            g.p.transform.position = mundo;
            // Todos miran de frente a la cámara.
            var cam = plaza.Rec != null ? plaza.Rec.Camara : Camera.main;
            if (cam != null) g.p.transform.rotation = Formas.MirandoA(mundo, cam.transform.position);
        }

        // -------------------------------------------------------------- toque

        public override void Presionar(Vector2 pos) { }

        public override void Soltar(Vector2 pos, bool clic)
        {
            // Only a tap with no drag counts, and hits farther than 40 units are ignored.
            if (!clic || !Physics.Raycast(Rayo(pos), out var hit, 40f)) return;
            var p = hit.collider.GetComponentInParent<Pieza>();
            var g = globos.Find(x => x.p == p);
            if (g == null) return;
            if (!g.enNube) { Incorporar(g); return; }
            // The rank shown uses the same heaviest-first order as Resumen, counted from 1.
            var arriba = globos.FindAll(x => x.enNube);
            arriba.Sort((a, b) => b.veces.CompareTo(a.veces));
            g.pulso = 1f;
            Ui.Mensaje($"«{g.titulo}»", $"{Mathf.RoundToInt(g.veces)} reenvíos · puesto {arriba.IndexOf(g) + 1} de {arriba.Count}", 2f);
        }

        public override void Tecla(Keyboard kb)
        {
            if (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame) SumarSuelto();
        }

        /// Resalta el sticker suelto que está abajo del puntero y refresca el estado.
        public override void Actualizar()
        {
            Pieza bajo = null;
            var mouse = Mouse.current;
            // Only loose stickers get highlighted, since those are the ones a click would add.
            if (mouse != null && Physics.Raycast(Rayo(mouse.position.ReadValue()), out var hit, 40f))
            {
                var p = hit.collider.GetComponentInParent<Pieza>();
                var g = globos.Find(x => x.p == p);
                if (g != null && !g.enNube) bajo = p;
            }
            // Highlights change only when the hovered piece changes, turning the old one off
            // before the new one on.
            if (bajo != bajoPuntero)
            {
                if (bajoPuntero != null) bajoPuntero.Resaltar(false);
                if (bajo != null) bajo.Resaltar(true);
                bajoPuntero = bajo;
            }

            // Refreshes the status line at most every 0.3 s.
            if (Time.time >= proximoEstado)
            {
                proximoEstado = Time.time + 0.3f;
                Globo masReenviado = null;
                foreach (var g in globos)
                    if (g.enNube && (masReenviado == null || g.veces > masReenviado.veces)) masReenviado = g;
                Ui.EstadoJuego($"En la nube {EnNube} · sueltos {globos.Count - EnNube} · reenvíos {reenvios}"
                    + (masReenviado != null ? $" · lo más reenviado: «{masReenviado.titulo}»" : ""));
            }
        }

        protected override void Update()
        {
            base.Update();
            // Sigue reenviándose mientras te mirás de lejos, más despacio.
            bool activo = plaza != null && plaza.Activo == this;
            if (Time.time >= proximoReenvio)
            {
                // The timer runs even while this game is not active, only slower: every 1.3 s
                // instead of 0.3 s.
                proximoReenvio = Time.time + (activo ? 0.3f : 1.3f);
                Reenvio();
            }

            float dt = Time.deltaTime;
            // Lo que hay arriba va girando y se reacomoda cuando uno entra o baja.
            giro += dt * (activo ? 8f : 4f);
            foreach (var g in globos)
            {
                // Both decays use exp of elapsed time, so they are the same at any frame rate;
                // pulso halves in about 0.12 s.
                g.novedad *= Mathf.Exp(-dt / 10f);
                g.pulso   *= Mathf.Exp(-dt * 6f);
                var objTam = Objetivo(g, out var objPos);
                // Los de la Nube flotan un poco arriba y abajo.
                if (g.enNube) objPos += Vector3.up * Mathf.Sin(Time.time * 0.9f + g.fase) * 0.06f;
                // Movement is capped at 20 units per second and size change at 10.
                g.pos = Vector3.SmoothDamp(g.pos, objPos, ref g.vel, 0.8f, 20f, dt);
                g.tam = Mathf.SmoothDamp(g.tam, objTam, ref g.tamVel, 0.6f, 10f, dt);
                Ubicar(g);
            }
        }
    }
}
