/*
 * Hides every direct child of the world except the named landscape, grouping each child's enabled
 * renderers, colliders and unmuted sounds with its distance from the door. Puerta.Armar must run
 * first, because without a door nothing is hidden and Cruzado reports true. Update watches the
 * main camera, and once it passes through the door opening or gets more than 12 m away, Revelar
 * runs a single time. Brotar then turns the groups back on by distance: each drops 7 m and rises
 * with a small overshoot, while path groups appear in place at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Paseo
{
    /// Lo que hay del otro lado de la puerta. Todo el mundo, salvo el paisaje, arranca
    /// escondido; cuando se cruza la puerta, o cuando la cámara se aleja de ella, brota
    /// del suelo, primero lo más cercano. El camino aparece enseguida, sin hundirse.
    public class Umbral : MonoBehaviour
    {
        /// Lo que se queda donde estaba: suelo, árboles, sol y la puerta misma.
        private static readonly HashSet<string> Paisaje = new() { "pasto", "arbol", "sol", "puerta" };

        public static Umbral Instancia { get; private set; }

        /// <summary>
        /// True when no Umbral exists, so a world without a door counts as already revealed.
        /// </summary>
        public static bool Cruzado => Instancia == null || Instancia.cruzado;

        /// Esconde cada hijo del mundo que no es paisaje y lo guarda como grupo,
        /// ordenado por su distancia a la puerta.
        public static void Armar(Transform mundo)
        {
            if (Puerta.Instancia == null) return; // muestra sin puerta: no hay nada que esconder
            var u = mundo.gameObject.AddComponent<Umbral>();
            Instancia = u;
            u.puerta = Puerta.Instancia.transform;
            foreach (Transform hijo in mundo)
            {
                if (Paisaje.Contains(hijo.name)) continue;
                // Groups named "camino" or "borde-del-camino" are marked as path: they get
                // distance 0 and never sink.
                var g = new Grupo { raiz = hijo, basePos = hijo.localPosition, camino = hijo.name == "camino" || hijo.name == "borde-del-camino" };
                Bounds b = new();
                bool hay = false;
                // Solo los renderizadores prendidos: los apagados los prende quien corresponda,
                // no el umbral.
                foreach (var r in hijo.GetComponentsInChildren<Renderer>(true))
                {
                    // The bounds start from the first renderer's bounds instead of a default
                    // Bounds, which would pull in the origin. Each renderer is turned off as soon
                    // as it is collected.
                    if (r.enabled) { if (hay) b.Encapsulate(r.bounds); else { b = r.bounds; hay = true; } g.renderers.Add(r); r.enabled = false; }
                }
                // A child with no enabled renderer is dropped: its colliders and sounds stay
                // active and it never moves.
                if (!hay) continue;
                foreach (var c in hijo.GetComponentsInChildren<Collider>(true))
                    if (c.enabled) { g.colisionadores.Add(c); c.enabled = false; }
                // Lo que va del otro lado suena recién cuando se revela.
                foreach (var s in hijo.GetComponentsInChildren<AudioSource>(true))
                    if (!s.mute) { g.sonidos.Add(s); s.mute = true; }
                // Lo cercano a la puerta sube primero: la revelación se siente llegando.
                var referencia = b.center;
                // Using the door's height makes only horizontal offset count toward the distance.
                referencia.y = u.puerta.position.y;
                g.distancia = g.camino ? 0f : Vector3.Distance(referencia, u.puerta.position);
                u.grupos.Add(g);
            }
            // Sorted by ascending distance; Brotar sets reveal times from the same distances.
            u.grupos.Sort((a, b) => a.distancia.CompareTo(b.distancia));
            Debug.Log("[Paseo] umbral: " + u.grupos.Count + " partes del museo esperan del otro lado de la puerta");
        }

        private readonly List<Grupo> grupos = new();
        private Transform puerta;
        private bool cruzado;

        public void Revelar(string motivo)
        {
            // A second trigger does nothing, so the greeting and the coroutine run once.
            if (cruzado) return;
            cruzado = true;
            Debug.Log("[Paseo] el museo aparece (" + motivo + ")");
            Sonido.Instancia?.Anunciar("bienvenida");
            StartCoroutine(Brotar());
        }

        private const float Hundido = 7f; // lo que brota arranca siete metros bajo su lugar

        private IEnumerator Brotar()
        {
            float t0 = Time.time;
            // Works on a copy, so grupos keeps every group.
            var pendientes = new List<Grupo>(grupos);
            var subiendo = new List<(Grupo g, float t)>();
            while (pendientes.Count > 0 || subiendo.Count > 0)
            {
                float t = Time.time - t0;
                // The loop runs backwards so RemoveAt does not skip the next entry.
                for (int i = pendientes.Count - 1; i >= 0; i--)
                {
                    var g = pendientes[i];
                    // Delay is 0.15 s plus 0.014 s per metre: a group 50 m away enters at 0.85 s.
                    float entra = g.camino ? 0f : 0.15f + g.distancia * 0.014f; // el camino aparece enseguida
                    if (t < entra) continue;
                    pendientes.RemoveAt(i);
                    Mostrar(g);
                    if (g.camino) continue; // el camino no se hunde
                    // It is enabled and sunk in the same frame, so it is never drawn at its base
                    // position first.
                    g.raiz.localPosition = g.basePos - Vector3.up * Hundido;
                    subiendo.Add((g, Time.time));
                }
                for (int i = subiendo.Count - 1; i >= 0; i--)
                {
                    var (g, t0g) = subiendo[i];
                    // Sube en 0,8 s y se pasa un poco antes de asentarse.
                    float f = Mathf.Clamp01((Time.time - t0g) / 0.8f);
                    // c is 0 at f 0 and 1 at f 1, and goes above 1 on the way. At f 0.8, c = 1 −
                    // 0.0176 + 0.048 = 1.0304, which places the group about 0.21 m above its base.
                    float c = 1f + 2.2f * Mathf.Pow(f - 1f, 3f) + 1.2f * Mathf.Pow(f - 1f, 2f);
                    g.raiz.localPosition = g.basePos - Vector3.up * Hundido * (1f - c);
                    if (f < 1f) continue;
                    // Snaps exactly to the base so no rounding is left behind.
                    g.raiz.localPosition = g.basePos;
                    subiendo.RemoveAt(i);
                }
                yield return null;
            }
        }

        private static void Mostrar(Grupo g)
        {
            // Components destroyed since hiding compare equal to null and are skipped.
            foreach (var r in g.renderers) if (r != null) r.enabled = true;
            foreach (var c in g.colisionadores) if (c != null) c.enabled = true;
            foreach (var s in g.sonidos) if (s != null) s.mute = false;
        }

        private class Grupo
        {
            public Transform raiz;
            public Vector3 basePos;
            public float distancia;
            public bool camino;
            public readonly List<Renderer> renderers = new();
            public readonly List<Collider> colisionadores = new();
            public readonly List<AudioSource> sonidos = new();
        }

        private void Update()
        {
            if (cruzado || puerta == null) return;
            var recorrido = Recorrido.Instancia;
            var cam = Camera.main;
            // Nothing is checked until a Recorrido exists, a main camera exists and the intro is
            // over.
            if (recorrido == null || cam == null || recorrido.EnIntro) return;
            // Cruzar el plano de la puerta por el hueco revela el museo; alejarse más de
            // 12 m de la puerta, también.
            var haciaCam = cam.transform.position - puerta.position;
            // lado is the camera's signed distance along the door's forward axis.
            float lado = Vector3.Dot(haciaCam, puerta.forward);
            float lateral = Mathf.Abs(Vector3.Dot(haciaCam, puerta.right));
            // A crossing counts only when going from the negative side to the non-negative side
            // within 1.3 units of the door's centre. A NaN ladoAnterior fails < 0, so the first
            // checked frame is never a crossing.
            bool cruzo = ladoAnterior < 0f && lado >= 0f && lateral < 1.3f;
            haciaCam.y = 0f;
            // Measured on the ground plane, because y was cleared above.
            bool lejos = haciaCam.magnitude > 12f;
            ladoAnterior = lado;
            if (cruzo || lejos) Revelar(cruzo ? "cruzando la puerta" : "lejos de la puerta");
        }
        private float ladoAnterior = float.NaN;
    }
}
