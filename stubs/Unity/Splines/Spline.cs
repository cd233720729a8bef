// Stand-in of Unity's Splines package: not the package, only what src/ calls.
// A closed curve of cubic Bezier segments through the knots (src/ closes it), with automatic smooth
// tangents, evaluated by a parameter t in 0..1 proportional to the length along the curve.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public enum TangentMode { AutoSmooth }

    /// <summary>What a position on a spline is counted in (used by the Cinemachine dolly).</summary>
    public enum PathIndexUnit { Normalized }

    public struct BezierKnot
    {
        internal Vector3 posicion;

        public BezierKnot(float3 position) { posicion = position; }
    }

    public class Spline
    {
        // Muestras por tramo para la tabla de largos.
        const int PorTramo = 64;

        readonly List<Vector3> nudos = new List<Vector3>();

        // Tabla: largos[i] = largo acumulado hasta la muestra i (parámetro i / PorTramo).
        float[] largos;
        Vector3[] controles;   // dos puntos de control por tramo
        bool sucia = true;

        public void Add(BezierKnot knot, TangentMode mode)
        {
            nudos.Add(knot.posicion);
            sucia = true;
        }

        // Always evaluated as closed.
        public bool Closed { get; set; }

        int Tramos => nudos.Count < 2 ? 0 : nudos.Count;

        // Tangente unitaria automática en un nudo: la bisectriz de las dos cuerdas vecinas.
        Vector3 Direccion(int i)
        {
            int n = nudos.Count;
            Vector3 suma = Vector3.zero;
            var d = nudos[i] - nudos[(i - 1 + n) % n];
            if (d.sqrMagnitude > 1e-12f) suma += d.normalized;
            d = nudos[(i + 1) % n] - nudos[i];
            if (d.sqrMagnitude > 1e-12f) suma += d.normalized;
            return suma.sqrMagnitude > 1e-12f ? suma.normalized : Vector3.zero;
        }

        void Armar()
        {
            if (!sucia) return;
            sucia = false;
            int tramos = Tramos, n = nudos.Count;
            if (tramos == 0) { largos = null; controles = null; return; }
            controles = new Vector3[tramos * 2];
            for (int i = 0; i < tramos; i++)
            {
                Vector3 a = nudos[i], b = nudos[(i + 1) % n];
                float tercio = Vector3.Distance(a, b) / 3f;
                controles[2 * i] = a + Direccion(i) * tercio;
                controles[2 * i + 1] = b - Direccion((i + 1) % n) * tercio;
            }
            largos = new float[tramos * PorTramo + 1];
            var antes = Bezier(0, 0f);
            for (int k = 1; k < largos.Length; k++)
            {
                var p = Bezier((k - 1) / PorTramo, (k % PorTramo == 0) ? 1f : (k % PorTramo) / (float)PorTramo);
                largos[k] = largos[k - 1] + Vector3.Distance(antes, p);
                antes = p;
            }
        }

        Vector3 Bezier(int tramo, float u)
        {
            Vector3 p0 = nudos[tramo], p3 = nudos[(tramo + 1) % nudos.Count];
            Vector3 p1 = controles[2 * tramo], p2 = controles[2 * tramo + 1];
            float v = 1f - u;
            return p0 * (v * v * v) + p1 * (3f * v * v * u) + p2 * (3f * v * u * u) + p3 * (u * u * u);
        }

        Vector3 Derivada(int tramo, float u)
        {
            Vector3 p0 = nudos[tramo], p3 = nudos[(tramo + 1) % nudos.Count];
            Vector3 p1 = controles[2 * tramo], p2 = controles[2 * tramo + 1];
            float v = 1f - u;
            return (p1 - p0) * (3f * v * v) + (p2 - p1) * (6f * v * u) + (p3 - p2) * (3f * u * u);
        }

        // t normalizado (fracción del largo) → tramo y parámetro local.
        void Ubicar(float t, out int tramo, out float u)
        {
            t -= MathF.Floor(t);
            float total = largos[largos.Length - 1];
            int lo = 0, hi = largos.Length - 1;
            if (total <= 0f) { tramo = 0; u = 0f; return; }
            float d = t * total;
            while (hi - lo > 1)
            {
                int m = (lo + hi) / 2;
                if (largos[m] <= d) lo = m; else hi = m;
            }
            float seg = largos[hi] - largos[lo];
            float f = seg > 1e-9f ? Math.Clamp((d - largos[lo]) / seg, 0f, 1f) : 0f;
            float g = (lo + f) / PorTramo;
            tramo = Math.Min((int)MathF.Floor(g), Tramos - 1);
            u = Math.Clamp(g - tramo, 0f, 1f);
        }

        /// <summary>Local position at t (0..1 by length).</summary>
        internal Vector3 Posicion(float t)
        {
            Armar();
            if (nudos.Count == 0) return Vector3.zero;
            if (largos == null) return nudos[0];
            Ubicar(t, out int tramo, out float u);
            return Bezier(tramo, u);
        }

        /// <summary>Local derivative at t with respect to t: unit direction times the length.</summary>
        internal Vector3 Tangente(float t)
        {
            Armar();
            if (largos == null) return Vector3.zero;
            Ubicar(t, out int tramo, out float u);
            var d = Derivada(tramo, u);
            if (d.sqrMagnitude < 1e-12f) d = nudos[(tramo + 1) % nudos.Count] - nudos[tramo];
            return d.sqrMagnitude < 1e-12f ? Vector3.zero : d.normalized * largos[largos.Length - 1];
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        public Spline Spline { get; set; } = new Spline();

        /// <summary>World position at t in 0..1 along the whole curve (by length).</summary>
        public float3 EvaluatePosition(float t) => transform.TransformPoint(Spline.Posicion(t));

        /// <summary>World tangent at t: the derivative of the position with respect to t.</summary>
        public float3 EvaluateTangent(float t) =>
            transform.TransformPoint(Spline.Tangente(t)) - transform.TransformPoint(Vector3.zero);
    }
}
