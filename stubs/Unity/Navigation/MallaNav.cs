// Stand-in of Unity's navigation mesh data: not the engine. The walkable surfaces that
// NavMeshSurface.BuildNavMesh collects, kept as flat convex pieces in a grid over XZ.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    /// <summary>
    /// A flat convex piece (triangle or quad) on a plane that is not vertical: the top of a
    /// collider. Walkable pieces carry an area. Every piece also stands for the solid below it
    /// (from fondo up to the piece), which covers lower surfaces within the agent's height.
    /// </summary>
    internal sealed class Trozo
    {
        internal Vector3[] v;
        internal Vector3 normal;      // unit, y > 0
        internal float fondo;         // bottom of the solid; for thin pieces, +infinity (the piece itself)
        internal bool caminable;
        internal int area;
        internal object duena;
        internal float x0, x1, z0, z1;
        internal int sello;
        float orientacion;            // sign of the XZ area

        internal Trozo(Vector3[] puntos, Vector3 n, float fondo, bool caminable, int area, object duena)
        {
            v = puntos; normal = n; this.fondo = fondo; this.caminable = caminable; this.area = area; this.duena = duena;
            x0 = z0 = float.PositiveInfinity; x1 = z1 = float.NegativeInfinity;
            float a = 0f;
            for (int i = 0; i < v.Length; i++)
            {
                var p = v[i]; var q = v[(i + 1) % v.Length];
                x0 = Math.Min(x0, p.x); x1 = Math.Max(x1, p.x);
                z0 = Math.Min(z0, p.z); z1 = Math.Max(z1, p.z);
                a += p.x * q.z - q.x * p.z;
            }
            orientacion = Math.Sign(a);
        }

        internal bool Degenerado => orientacion == 0f || normal.y < 1e-3f;

        internal float Altura(float x, float z) =>
            v[0].y - (normal.x * (x - v[0].x) + normal.z * (z - v[0].z)) / normal.y;

        /// <summary>Whether (x, z) is inside the XZ outline by more than margen (negative: allows
        /// that much outside).</summary>
        internal bool Contiene(float x, float z, float margen)
        {
            if (x < x0 - 1f || x > x1 + 1f || z < z0 - 1f || z > z1 + 1f) return false;
            for (int i = 0; i < v.Length; i++)
            {
                var a = v[i]; var b = v[(i + 1) % v.Length];
                float ex = b.x - a.x, ez = b.z - a.z;
                float largo = MathF.Sqrt(ex * ex + ez * ez);
                if (largo < 1e-9f) continue;
                float dist = orientacion * (ex * (z - a.z) - ez * (x - a.x)) / largo;
                if (dist <= margen) return false;
            }
            return true;
        }

        /// <summary>Nearest point of the piece to q.</summary>
        internal Vector3 Cercano(Vector3 q)
        {
            var p = q - normal * Vector3.Dot(normal, q - v[0]);
            if (Contiene(p.x, p.z, -1e-5f)) return p;
            Vector3 mejor = v[0]; float md = float.PositiveInfinity;
            for (int i = 0; i < v.Length; i++)
            {
                var a = v[i]; var b = v[(i + 1) % v.Length];
                var ab = b - a;
                float l2 = ab.sqrMagnitude;
                float t = l2 > 1e-12f ? Mathf.Clamp01(Vector3.Dot(q - a, ab) / l2) : 0f;
                var c = a + ab * t;
                float d = (c - q).sqrMagnitude;
                if (d < md) { md = d; mejor = c; }
            }
            return mejor;
        }

        /// <summary>Points just outside each edge of this outline, level with p.</summary>
        internal IEnumerable<Vector3> Afuera(Vector3 p, float paso)
        {
            for (int i = 0; i < v.Length; i++)
            {
                var a = v[i]; var b = v[(i + 1) % v.Length];
                float ex = b.x - a.x, ez = b.z - a.z;
                float l2 = ex * ex + ez * ez;
                if (l2 < 1e-12f) continue;
                float t = Math.Clamp(((p.x - a.x) * ex + (p.z - a.z) * ez) / l2, 0f, 1f);
                float l = MathF.Sqrt(l2);
                // Outward normal in XZ (the inside is on the orientacion side of each edge).
                float nx = orientacion * ez / l, nz = -orientacion * ex / l;
                yield return new Vector3(a.x + ex * t + nx * paso, p.y, a.z + ez * t + nz * paso);
            }
        }
    }

    /// <summary>The built navigation data: every piece, and a grid over XZ to find them.</summary>
    internal static class MallaNav
    {
        internal const float Alto = 2f;        // clearance the build asks over a walkable surface
        internal const float Radio = 0.5f;     // a top narrower than two radii is eroded away
        internal const float Pendiente = 0.7071f;
        const float Celda = 4f;
        const float Holgura = 0.005f;

        static readonly List<Trozo> trozos = new List<Trozo>();
        static readonly Dictionary<long, List<Trozo>> grilla = new Dictionary<long, List<Trozo>>();
        static int cx0, cx1, cz0, cz1;
        static int sello;

        static long Clave(int ix, int iz) => ((long)ix << 32) ^ (uint)iz;
        static int Celda_(float x) => (int)MathF.Floor(x / Celda);

        internal static void Quitar(object duena)
        {
            if (trozos.RemoveAll(t => ReferenceEquals(t.duena, duena)) > 0) Rehacer();
        }

        internal static void Agregar(Trozo t)
        {
            if (!t.Degenerado) trozos.Add(t);
        }

        internal static void Rehacer()
        {
            grilla.Clear();
            cx0 = cz0 = int.MaxValue; cx1 = cz1 = int.MinValue;
            foreach (var t in trozos)
            {
                int a0 = Celda_(t.x0), a1 = Celda_(t.x1), b0 = Celda_(t.z0), b1 = Celda_(t.z1);
                cx0 = Math.Min(cx0, a0); cx1 = Math.Max(cx1, a1); cz0 = Math.Min(cz0, b0); cz1 = Math.Max(cz1, b1);
                for (int i = a0; i <= a1; i++)
                    for (int j = b0; j <= b1; j++)
                    {
                        var k = Clave(i, j);
                        if (!grilla.TryGetValue(k, out var l)) grilla[k] = l = new List<Trozo>();
                        l.Add(t);
                    }
            }
        }

        static List<Trozo> En(float x, float z) =>
            grilla.TryGetValue(Clave(Celda_(x), Celda_(z)), out var l) ? l : null;

        /// <summary>The piece whose solid covers the surface point p (something within the
        /// clearance above it), or null.</summary>
        internal static Trozo Cubierto(Vector3 p)
        {
            var l = En(p.x, p.z);
            if (l == null) return null;
            foreach (var t in l)
            {
                if (!t.Contiene(p.x, p.z, -1e-5f)) continue;
                float y = t.Altura(p.x, p.z);
                if (y > p.y + Holgura && Math.Min(t.fondo, y) < p.y + Alto) return t;
            }
            return null;
        }

        /// <summary>The nearest walkable, uncovered point to q within maxDistancia, on a piece
        /// whose area is in the mask.</summary>
        internal static bool Buscar(Vector3 q, float maxDistancia, int mascara, out Vector3 punto, out int area)
        {
            punto = default; area = 0;
            if (trozos.Count == 0 || !(maxDistancia >= 0f)) return false;
            float r = Math.Min(maxDistancia, 1e6f);
            int a0 = Math.Max(cx0, Celda_(q.x - r)), a1 = Math.Min(cx1, Celda_(q.x + r));
            int b0 = Math.Max(cz0, Celda_(q.z - r)), b1 = Math.Min(cz1, Celda_(q.z + r));
            var candidatos = new List<(float d, Vector3 p, Trozo t)>();
            sello++;
            if ((long)(a1 - a0 + 1) * (b1 - b0 + 1) > grilla.Count)
            {
                foreach (var t in trozos) Probar(t, q, r, mascara, candidatos);
            }
            else
            {
                for (int i = a0; i <= a1; i++)
                    for (int j = b0; j <= b1; j++)
                        if (grilla.TryGetValue(Clave(i, j), out var l))
                            foreach (var t in l)
                                if (t.sello != sello) { t.sello = sello; Probar(t, q, r, mascara, candidatos); }
            }
            candidatos.Sort((x, y) => x.d.CompareTo(y.d));

            float mejor = float.PositiveInfinity;
            foreach (var (d, p, t) in candidatos)
            {
                if (d >= mejor) break;
                var tapa = Cubierto(p);
                if (tapa == null) { mejor = d; punto = p; area = t.area; break; }
                // Covered here: try the piece just outside the outline of what covers it.
                foreach (var f in tapa.Afuera(p, 0.02f))
                {
                    var c = t.Cercano(f);
                    float dc = Vector3.Distance(c, q);
                    if (dc < mejor && dc <= r && Cubierto(c) == null) { mejor = dc; punto = c; area = t.area; }
                }
            }
            return mejor < float.PositiveInfinity;
        }

        static void Probar(Trozo t, Vector3 q, float r, int mascara, List<(float, Vector3, Trozo)> lista)
        {
            if (!t.caminable || (mascara & (1 << t.area)) == 0) return;
            if (q.x < t.x0 - r || q.x > t.x1 + r || q.z < t.z0 - r || q.z > t.z1 + r) return;
            var p = t.Cercano(q);
            float d = Vector3.Distance(p, q);
            if (d <= r) lista.Add((d, p, t));
        }

        /// <summary>The highest walkable, uncovered surface right at (x, z) between yMin and yMax.</summary>
        internal static bool Suelo(float x, float z, float yMin, float yMax, out float y) =>
            Suelo(x, z, yMin, yMax, -1, out y, out _);

        /// <summary>The same, only on pieces whose area is in the mask, and with that area.</summary>
        internal static bool Suelo(float x, float z, float yMin, float yMax, int mascara, out float y, out int area)
        {
            y = float.NegativeInfinity; area = 0;
            var l = En(x, z);
            if (l == null) return false;
            foreach (var t in l)
            {
                if (!t.caminable || (mascara & (1 << t.area)) == 0 || !t.Contiene(x, z, -1e-5f)) continue;
                float h = t.Altura(x, z);
                if (h < yMin || h > yMax || h <= y) continue;
                if (Cubierto(new Vector3(x, h, z)) != null) continue;
                y = h; area = t.area;
            }
            return y > float.NegativeInfinity;
        }
    }
}
