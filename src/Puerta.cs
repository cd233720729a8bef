/*
 * Builds the door where the path parameter from Camino.Normalizar(-2.5f) falls, facing along the
 * path: iron posts, a lintel, a step, and a leaf on a pivot at one edge with panels, handles and
 * colored strips. When a texture is given, it also puts up a map board beside the path, turned
 * toward where the visitor arrives. Armar fills the statics Instancia, PlanoPos and PlanoMira, so
 * a later call replaces them. Abrir records a start time once, and Update then swings the leaf
 * open over 1.6 seconds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Unity.AI.Navigation;

namespace Paseo
{
    /// La puerta al museo: dos columnas, un dintel, un escalón y una hoja que gira al
    /// abrirse. Del lado de acá, si hay textura, el plano del museo en su cuadro.
    public class Puerta : MonoBehaviour
    {
        private Transform hoja;
        private const float Duracion = 1.6f;

        /// <summary>
        /// inicio is −1 until the door opens. Time.time is never negative, so any recorded start
        /// makes Abierta true.
        /// </summary>
        public bool Abierta => inicio >= 0f;
        private float inicio = -1f;

        public static Puerta Instancia { get; private set; }

        // Desde dónde y hacia dónde mirar el plano (a 2,6 m delante de él).
        public static Vector3 PlanoPos { get; private set; }
        public static Vector3 PlanoMira { get; private set; }

        public void Abrir()
        {
            // Later calls return here, so the sound plays once and the swing never restarts.
            if (inicio >= 0f) return;
            inicio = Time.time;
            if (Sonido.Instancia != null) Sonido.Instancia.SonarPuerta(transform.position);
        }

        private void Update()
        {
            if (inicio < 0f || hoja == null) return;
            // t goes from 0 to 1 over Duracion. Smoothstep followed by a quadratic ease-out gives
            // f. For example, t 0.5 gives smoothstep 0.5 and f = 1 − 0.25 = 0.75, which is
            // −78.75°.
            float t = Mathf.Clamp01((Time.time - inicio) / Duracion);
            float f = t < 1f ? 1f - Mathf.Pow(1f - Mathf.SmoothStep(0f, 1f, t), 2f) : 1f;
            // From t 0.85 to 1, half a sine wave of 3° is added, pulling the leaf back toward
            // closed and peaking at t 0.925. Once t reaches 1 the term is about zero, and Update
            // keeps writing the same final angle every frame.
            float golpe = t >= 0.85f ? Mathf.Sin((t - 0.85f) / 0.15f * Mathf.PI) * 3f : 0f;
            hoja.localRotation = Quaternion.Euler(0f, -105f * f + golpe, 0f);
        }

        public static Puerta Armar(Transform raiz, Camino camino, Texture2D plano, Materiales mat)
        {
            float u = camino.Normalizar(-2.5f);
            Vector3 pos = camino.Posicion(u);
            Vector3 rumbo = camino.Direccion(u);

            var go = new GameObject("puerta");
            go.transform.SetParent(raiz, false);
            go.transform.position = pos;
            // The door's forward axis is the path direction at that point, and Umbral measures
            // which side of the door the camera is on along this axis.
            go.transform.rotation = Quaternion.LookRotation(rumbo);
            var p = go.AddComponent<Puerta>();
            Instancia = p;
            Mundo.Ocupar(pos);

            var hierro = mat.Color(new Color(0.27f, 0.28f, 0.30f), 0.55f);
            var marco = mat.Color(new Color(0.90f, 0.90f, 0.87f), 0.2f);
            var blanco = mat.Color(new Color(0.83f, 0.83f, 0.80f), 0.2f);
            // The posts are centred at x ±0.78 and stand 2.5 tall with their centres at 1.25. The
            // lintel caps them at 2.49.
            Formas.Cubo(go.transform, new Vector3(-0.78f, 1.25f, 0f), new Vector3(0.06f, 2.5f, 0.07f), hierro);
            Formas.Cubo(go.transform, new Vector3(0.78f, 1.25f, 0f), new Vector3(0.06f, 2.5f, 0.07f), hierro);
            Formas.Cubo(go.transform, new Vector3(0f, 2.49f, 0f), new Vector3(1.62f, 0.06f, 0.07f), hierro);
            // Escalón abajo del quicio.
            Formas.Cubo(go.transform, new Vector3(0f, 0.015f, 0f), new Vector3(1.62f, 0.03f, 0.12f), hierro, false);

            p.hoja = new GameObject("hoja").transform;
            p.hoja.SetParent(go.transform, false);
            // The leaf cube below is offset by +0.75, so it spans about x 0.01 to 1.49 from this
            // pivot. That fills the opening from −0.74 to 0.74 and turns about its edge.
            p.hoja.localPosition = new Vector3(-0.75f, 0f, 0f); // eje en un canto, del lado del quicio
            p.hoja.gameObject.AddComponent<NavMeshModifier>().ignoreFromBuild = true; // la malla de navegación no cuenta la hoja
            Formas.Cubo(p.hoja, new Vector3(0.75f, 1.235f, 0f), new Vector3(1.48f, 2.43f, 0.06f), marco);
            // Paneles y manija de los dos lados.
            foreach (float lado in new[] { -1f, 1f })
            {
                foreach (float alzado in new[] { 0.55f, 1.65f })
                    Formas.Cubo(p.hoja, new Vector3(0.75f, alzado, 0.035f * lado), new Vector3(1.1f, 0.7f, 0.012f), blanco, false);
                Formas.Primitiva(PrimitiveType.Sphere, p.hoja, new Vector3(1.34f, 1.05f, 0.06f * lado),
                    Vector3.one * 0.07f, hierro, false);
            }

            // Each tuple gives x, height above ground, width, height and color. The strips sit at
            // z −0.0435, just outside the −z panels, whose faces reach about −0.041.
            foreach (var (x, alzado, ancho, alto, color) in new[]
            {
                (0.86f, 0.34f, 0.240f, 0.170f, new Color(0.78f, 0.52f, 0.48f)),
                (1.08f, 0.38f, 0.150f, 0.210f, new Color(0.82f, 0.70f, 0.50f)),
                (0.50f, 0.27f, 0.180f, 0.100f, new Color(0.72f, 0.73f, 0.70f)),
                (0.75f, 1.47f, 0.600f, 0.090f, new Color(0.75f, 0.75f, 0.72f))
            })
                Formas.Cubo(p.hoja, new Vector3(x, alzado, -0.0435f), new Vector3(ancho, alto, 0.004f), mat.Color(color, 0.1f), false);

            // Del lado de acá de la puerta, a un costado del camino: el plano del museo,
            // mirando hacia por donde llega el visitante.
            if (plano != null)
            {
                // The board's centre is 2.9 units along the negative of Camino.Izquierda, at the
                // parameter for −0.6. It turns toward the path point at −6.
                float uPlano = camino.Normalizar(-0.6f);
                Vector3 medio = camino.Posicion(uPlano) - camino.Izquierda(uPlano) * 2.9f;
                Vector3 hacia = camino.Posicion(camino.Normalizar(-6f)); // por donde llega el visitante
                var cuadro = new GameObject("plano").transform;
                cuadro.SetParent(raiz, false);
                cuadro.position = medio;
                cuadro.rotation = Formas.MirandoA(medio, hacia);
                float ancho = 2.7f;
                // Height follows the texture's aspect: a 1024×512 map gives alto 1.35. Max(1)
                // avoids dividing by a zero width.
                float alto = ancho * plano.height / Mathf.Max(1f, plano.width); // el aspecto sale de la textura
                var placa = mat.Color(Formas.Tinta, 0.35f);
                Formas.Cubo(cuadro, new Vector3(-ancho * 0.5f + 0.1f, 0.95f, 0.11f), new Vector3(0.08f, 1.9f, 0.08f), placa);
                Formas.Cubo(cuadro, new Vector3(ancho * 0.5f - 0.1f, 0.95f, 0.11f), new Vector3(0.08f, 1.9f, 0.08f), placa);
                // The backing plate is 0.1 larger than the map on each axis and shares its centre
                // height, 0.75 + alto/2. It has no collider.
                Formas.Cubo(cuadro, new Vector3(0f, 0.75f + alto * 0.5f, 0.03f), new Vector3(ancho + 0.1f, alto + 0.1f, 0.05f), placa, false);
                var lamina = Formas.Objeto("plano", cuadro, Malla.Plano(ancho, alto, 0.5f, 0f, false),
                    mat.Textura(plano, false, 0.2f));
                lamina.transform.localPosition = new Vector3(0f, 0.75f, 0f);
                Mundo.Ocupar(medio);
                // 2,6 m delante del plano, mirando a su centro.
                PlanoPos = medio + cuadro.rotation * Vector3.back * 2.6f;
                PlanoMira = medio + Vector3.up * (0.75f + alto * 0.5f);
            }
            return p;
        }
    }
}
