/*
 * Turns the nearby pieces of one stop toward the camera and keeps eye planes facing it while they
 * blink. Armar must run first: it stores the stop and each piece's starting yaw, which Update
 * reads every frame. Update does nothing unless the camera is within the stop's radius plus 25 m.
 * When it is, Update eases every piece except the one being viewed toward a clamped yaw, then
 * moves each eye pair around its trunk.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Paseo
{
    /// <summary>Las obras miran al visitante. Solo reaccionan cuando el visitante se
    /// acerca: a distancia la pose de cada pieza queda intacta, y cada una gira hacia
    /// él dentro de su límite y con su propio ritmo.
    ///
    /// Incluye también ojos que parpadean de vez en cuando y se vuelven siempre
    /// hacia el visitante.</summary>
    public class Mirador : MonoBehaviour
    {
        // A partir de esta distancia la pieza se queda quieta mirando adelante.
        const float Alcance = 15f;
        /// <summary>
        /// The largest turn, in degrees, away from a piece's starting yaw, in either direction.
        /// </summary>
        const float Limite = 55f;

        // --- las piezas propias de esta parada ---
        class Mira { public Pieza pieza; public float yawBase, yaw; public float vel; }
        /// <summary>
        /// yawBase is the pose taken at Armar and the resting target; yaw and vel carry
        /// SmoothDampAngle's state between frames.
        /// </summary>
        readonly List<Mira> miran = new List<Mira>();

        /// <summary>
        /// Blink times are absolute Time.time values: proximo is when the next blink starts, and
        /// cerrado is when the current one ends.
        /// </summary>
        class Ojos { public Transform t; public Vector3 tronco; public float alto, radio, escala; public float proximo, cerrado; }
        readonly List<Ojos> ojos = new List<Ojos>();

        Parada parada;
        public void Armar(Parada p, List<Pieza> piezas)
        {
            parada = p;
            foreach (var pz in piezas)
            {
                // Only the y angle is kept; Update later writes rotations with zero pitch and
                // roll.
                float y = pz.transform.eulerAngles.y;
                miran.Add(new Mira { pieza = pz, yawBase = y, yaw = y });
            }
        }

        // --- los ojos de esta parada ---
        public bool HayOjos(out Vector3 tronco, out float alto)
        {
            // Reports the first eye pair only; with none, it returns false and zeros.
            tronco = ojos.Count > 0 ? ojos[0].tronco : Vector3.zero;
            alto = ojos.Count > 0 ? ojos[0].alto : 0f;
            return ojos.Count > 0;
        }

        public void AgregarOjos(Vector3 tronco, float escala, Material m)
        {
            var go = Formas.Objeto("ojos", transform, Malla.Plano(0.42f * escala, 0.42f * escala, .5f, .5f), new[] { m });
            // alto falls between 0.8 and 1.2 times escala, and the first blink comes 1 to 5 s
            // after creation, so eye pairs fall out of step with each other.
            var o = new Ojos
            {
                t = go.transform, tronco = tronco,
                alto = (0.8f + Random.value * 0.4f) * escala, radio = 0.2f * escala, escala = escala,
                proximo = Time.time + 1f + Random.value * 4f
            };
            ojos.Add(o);
            // Before Armar there is no stop, so the eyes face +z from the trunk until Update turns
            // them.
            Acomodar(o, parada != null ? parada.Centro : tronco + Vector3.forward);
        }

        /// Los ojos viven sobre un cilindro alrededor del tronco: miran siempre hacia
        /// fuera, hacia el visitante.
        static void Acomodar(Ojos o, Vector3 hacia)
        {
            // Only the horizontal direction counts; within 0.1 m of the trunk axis the eyes fall
            // back to +z.
            var d = hacia - o.tronco; d.y = 0;
            var fuera = d.sqrMagnitude > .01f ? d.normalized : Vector3.forward;
            o.t.position = o.tronco + Vector3.up * o.alto + fuera * (o.radio + .02f);
            // Looking along -fuera turns the plane's -z front face outward, toward hacia.
            o.t.rotation = Quaternion.LookRotation(-fuera, Vector3.up);
        }

        void Update()
        {
            var rec = Recorrido.Instancia;
            if (rec == null || rec.Camara == null) return;
            Vector3 cam = rec.Camara.transform.position;
            // Beyond the stop's radius plus 25 m nothing runs, so pieces and eyes keep their last
            // pose rather than returning to their starting one.
            if (Vector3.Distance(cam, parada.Centro) >= parada.Radio + Alcance + 10f) return;
            foreach (var m in miran)
            {
                if (rec.Pieza == m.pieza) continue;   // la que se contempla se queda quieta

                Vector3 to = cam - m.pieza.transform.position; to.y = 0;
                float target = m.yawBase;
                // Outside Alcance, or almost on top of the piece, the target falls back to the
                // starting yaw.
                if (to.magnitude < Alcance && to.sqrMagnitude > .01f)
                {
                    // La normal de la cara frontal es (-sin, 0, -cos): el yaw que la
                    // hace mirar al visitante sale directo.
                    float hacia = Mathf.Atan2(-to.x, -to.z) * Mathf.Rad2Deg;
                    // Example: yawBase 0 with the camera straight along +z gives hacia 180;
                    // DeltaAngle 180 is clamped to 55, so the piece turns at most 55°.
                    target = m.yawBase + Mathf.Clamp(Mathf.DeltaAngle(m.yawBase, hacia), -Limite, Limite);
                }
                // A 0.9 s smoothing time eases the turn, and DeltaAngle and SmoothDampAngle handle
                // the wrap at 360°.
                m.yaw = Mathf.SmoothDampAngle(m.yaw, target, ref m.vel, 0.9f);
                m.pieza.transform.rotation = Quaternion.Euler(0, m.yaw, 0);
            }

            // Los ojos: miran al visitante y parpadean de vez en cuando.
            foreach (var o in ojos)
            {
                Acomodar(o, cam);
                // A blink stays closed for 0.14 s, and the next one is set 2.5 to 6.5 s after this
                // one starts.
                if (Time.time >= o.proximo) { o.cerrado = Time.time + 0.14f; o.proximo = Time.time + 2.5f + Random.value * 4f; }
                // Closed eyes flatten to 12% height around their center, because the plane was
                // built with its pivot in the middle.
                o.t.localScale = new Vector3(1f, Time.time < o.cerrado ? 0.12f : 1f, 1f);
            }
        }
    }
}
