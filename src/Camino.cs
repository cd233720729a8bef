/*
 * Turns the catalogue knots into a closed, auto-smoothed spline and samples it 4096 times into a
 * table of cumulative lengths. Distances along the walk are converted to spline parameters by
 * binary search over that table, so movement can run at constant speed. The same table of sampled
 * points also answers which distance lies nearest to a world point. Armar must run before any
 * other method, because they all read the table or the container.
 */
using UnityEngine;
using UnityEngine.Splines;

namespace Paseo
{
    // El camino de ladrillo: un spline cerrado real (Unity.Splines), con una
    // tabla de distancias para moverse a velocidad constante.
    public class Camino : MonoBehaviour
    {
        public SplineContainer Contenedor { get; private set; }
        // Longitud total del recorrido
        public float Largo { get; private set; }
        /// <summary>
        /// The tables hold 4097 entries. Because the spline is closed, the last point coincides
        /// with the first.
        /// </summary>
        const int Muestras = 4096;
        /// <summary>
        /// The first entry stays 0 from array initialisation, so each entry is the summed chord
        /// length up to that sample.
        /// </summary>
        float[] distancias;         // distancias[i] = DistanciaAtT(i/Muestras)
        Vector3[] puntos;           // posición de la curva para cada muestra

        public void Armar(PuntoXZ[] nudos)
        {
            Contenedor = gameObject.AddComponent<SplineContainer>();
            var spline = new Spline();
            foreach (var n in nudos)
                spline.Add(new BezierKnot(new Unity.Mathematics.float3(n.x, 0, n.z)),
                           TangentMode.AutoSmooth);
            // Closing the spline makes t = 1 meet t = 0, which is what lets distances wrap through
            // Normalizar.
            spline.Closed = true;
            Contenedor.Spline = spline;

            // Tabla de distancias: el recorrido a velocidad constante y la
            // posición más cercana a un punto del mundo usan la misma tabla.
            distancias = new float[Muestras + 1];
            puntos = new Vector3[Muestras + 1];
            puntos[0] = PosicionT(0);
            for (int i = 1; i <= Muestras; i++)
            {
                puntos[i] = PosicionT(i / (float)Muestras);
                distancias[i] = distancias[i - 1] + Vector3.Distance(puntos[i - 1], puntos[i]);
            }
            // A sum of chords, so it comes out slightly below the true arc length.
            Largo = distancias[Muestras];
        }

        Vector3 PosicionT(float t) =>
            Contenedor.EvaluatePosition(t);

        /// <summary>
        /// Wraps any distance into [0, Largo). With Largo 100, −3 becomes 97 and 230 becomes 30.
        /// </summary>
        public float Normalizar(float d) => Mathf.Repeat(d, Largo);

        // Distancia → posición 0..1 por búsqueda binaria en la tabla
        public float T(float d)
        {
            // The search keeps distancias[lo] ≤ d < distancias[hi], then interpolates linearly
            // inside that one segment. For example, d halfway between samples 1024 and 1025
            // returns 1024.5 / 4096 ≈ 0.2501.
            d = Normalizar(d);
            int lo = 0, hi = Muestras;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (distancias[mid] <= d) lo = mid;
                else hi = mid;
            }
            float segmento = distancias[hi] - distancias[lo];
            // A zero-length segment, such as two identical knots, returns the lower sample instead
            // of dividing by zero.
            float frac = segmento > 1e-6f ? (d - distancias[lo]) / segmento : 0;
            return (lo + frac) / Muestras;
        }

        public Vector3 Posicion(float d) => PosicionT(T(d));

        // Rumbo sobre el terreno: la tangente de la curva se aplana en Y.
        public Vector3 Direccion(float d)
        {
            Vector3 t = Contenedor.EvaluateTangent(T(d));
            t.y = 0;
            // A vertical or zero tangent falls back to world forward so callers always get a unit
            // vector.
            return t.sqrMagnitude > 1e-8f ? t.normalized : Vector3.forward;
        }

        // Izquierda del rumbo, en el plano horizontal.
        public Vector3 Izquierda(float d)
        {
            Vector3 f = Direccion(d);
            // Rotates (x, z) by 90° in the ground plane. Forward (0, 0, 1) becomes (−1, 0, 0),
            // which is left in Unity's axes.
            return new Vector3(-f.z, 0, f.x);
        }

        // Distancia al camino de un punto del mundo, medida en horizontal.
        public float DistanciaAlCamino(Vector3 p)
        {
            return Vector3.Distance(
                Vector3.ProjectOnPlane(Posicion(DistanciaMasCercana(p)), Vector3.up),
                Vector3.ProjectOnPlane(p, Vector3.up));
        }

        // Distancia recorrida más cercana a un punto del mundo, tomando una
        // muestra de cada dos de la tabla
        public float DistanciaMasCercana(Vector3 p)
        {
            float best = float.MaxValue, bestD = 0;
            // Checks 2048 points on the horizontal plane, so the answer is accurate to within two
            // samples. The strict less-than keeps the first of any ties.
            for (int i = 0; i < Muestras; i += 2)
            {
                var d = puntos[i];
                float dx = d.x - p.x, dz = d.z - p.z;
                float dd = dx * dx + dz * dz;
                if (dd < best) { best = dd; bestD = distancias[i]; }
            }
            return bestD;
        }
    }
}
