// Stand-in of Unity's navigation (UnityEngine.AI): not the engine, only what src/ calls.
// Queries over the surfaces NavMeshSurface.BuildNavMesh collected; paths follow the area costs.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
        public int mask { get; internal set; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        static readonly float[] costos = NuevosCostos();

        static float[] NuevosCostos()
        {
            var c = new float[32];
            for (int i = 0; i < c.Length; i++) c[i] = 1f;
            return c;
        }

        public static float GetAreaCost(int areaIndex) =>
            areaIndex >= 0 && areaIndex < costos.Length ? costos[areaIndex] : 1f;

        public static void SetAreaCost(int areaIndex, float cost)
        {
            if (areaIndex >= 0 && areaIndex < costos.Length) costos[areaIndex] = cost;
        }

        /// <summary>The nearest walkable point within maxDistance on an area in areaMask.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            if (MallaNav.Buscar(sourcePosition, maxDistance, areaMask, out var p, out int area))
            {
                hit = new NavMeshHit { position = p, mask = 1 << area };
                return true;
            }
            hit = new NavMeshHit { position = sourcePosition };
            return false;
        }

        /// <summary>The cheapest path between the two ends, each put on the mesh: a search over
        /// a grid of Celda metres where each step costs its length times its areas' cost, then
        /// straightened wherever a straight leg costs no more than the steps it replaces. When the
        /// grid finds no way, the straight line between the ends.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (SamplePosition(sourcePosition, out var a, 2f, areaMask) &&
                SamplePosition(targetPosition, out var b, 2f, areaMask))
            {
                var pasos = Pasos(a.position, b.position, areaMask);
                path.corners = pasos != null ? Enderezar(pasos, areaMask) : new[] { a.position, b.position };
                return true;
            }
            path.corners = new Vector3[0];
            return false;
        }

        const float Celda = 0.5f, Subida = 0.75f;

        /// <summary>The cost of walking onto (x, z) from height y, or infinity off the mesh.</summary>
        static float Costo(float x, float z, float y, int mascara, out float h)
        {
            if (!MallaNav.Suelo(x, z, y - Subida, y + Subida, mascara, out h, out int area)) return float.PositiveInfinity;
            return GetAreaCost(area);
        }

        /// <summary>The cheapest grid path from a to b (A*), with the cost spent up to each
        /// point; null when b cannot be reached inside the searched box.</summary>
        static System.Collections.Generic.List<(Vector3 p, float g)> Pasos(Vector3 a, Vector3 b, int mascara)
        {
            float minimo = float.PositiveInfinity;
            for (int i = 0; i < costos.Length; i++) if ((mascara & (1 << i)) != 0) minimo = Mathf.Min(minimo, costos[i]);
            minimo = Mathf.Max(0f, minimo);
            float margen = Mathf.Clamp(0.5f * Vector3.Distance(a, b), 8f, 60f);
            // The grid has a on a node; b goes to its nearest node.
            int i0 = Mathf.CeilToInt((a.x - Mathf.Min(a.x, b.x) + margen) / Celda);
            int j0 = Mathf.CeilToInt((a.z - Mathf.Min(a.z, b.z) + margen) / Celda);
            int ancho = i0 + Mathf.CeilToInt((Mathf.Max(a.x, b.x) - a.x + margen) / Celda) + 1;
            int largo = j0 + Mathf.CeilToInt((Mathf.Max(a.z, b.z) - a.z + margen) / Celda) + 1;
            float X(int i) => a.x + (i - i0) * Celda;
            float Z(int j) => a.z + (j - j0) * Celda;
            int fin = Mathf.Clamp(Mathf.RoundToInt((b.x - a.x) / Celda) + i0, 0, ancho - 1) * largo +
                      Mathf.Clamp(Mathf.RoundToInt((b.z - a.z) / Celda) + j0, 0, largo - 1);
            int n = ancho * largo, inicio = i0 * largo + j0;
            var g = new float[n]; var y = new float[n]; var c = new float[n]; var de = new int[n]; var listo = new bool[n];
            for (int k = 0; k < n; k++) { g[k] = float.PositiveInfinity; de[k] = -1; }
            g[inicio] = 0f; y[inicio] = a.y; c[inicio] = Costo(a.x, a.z, a.y + 0.01f, mascara, out _);
            if (float.IsInfinity(c[inicio])) c[inicio] = 1f;
            var cola = new System.Collections.Generic.PriorityQueue<int, float>();
            cola.Enqueue(inicio, 0f);
            while (cola.TryDequeue(out int k, out _))
            {
                if (listo[k]) continue;
                listo[k] = true;
                if (k == fin) break;
                int ki = k / largo, kj = k % largo;
                for (int di = -1; di <= 1; di++)
                    for (int dj = -1; dj <= 1; dj++)
                    {
                        int ni = ki + di, nj = kj + dj;
                        if ((di == 0 && dj == 0) || ni < 0 || nj < 0 || ni >= ancho || nj >= largo) continue;
                        int m = ni * largo + nj;
                        if (listo[m]) continue;
                        float cm = Costo(X(ni), Z(nj), y[k], mascara, out float h);
                        if (float.IsInfinity(cm)) continue;
                        float paso = Celda * ((di != 0 && dj != 0) ? 1.41421356f : 1f);
                        float nuevo = g[k] + paso * 0.5f * (c[k] + cm);
                        if (nuevo >= g[m]) continue;
                        g[m] = nuevo; y[m] = h; c[m] = cm; de[m] = k;
                        float dx = b.x - X(ni), dz = b.z - Z(nj);
                        cola.Enqueue(m, nuevo + minimo * Mathf.Sqrt(dx * dx + dz * dz));
                    }
            }
            if (!listo[fin]) return null;
            var pasos = new System.Collections.Generic.List<(Vector3 p, float g)>();
            for (int k = fin; k >= 0; k = de[k]) pasos.Add((new Vector3(X(k / largo), y[k], Z(k % largo)), g[k]));
            pasos.Reverse();
            pasos[0] = (a, 0f);
            var ultimo = pasos[pasos.Count - 1];
            pasos.Add((b, ultimo.g + Recta(ultimo.p, b, mascara)));
            return pasos;
        }

        /// <summary>The cost of walking straight from p to q, in pieces of a quarter metre;
        /// infinity if some of it is off the mesh.</summary>
        static float Recta(Vector3 p, Vector3 q, int mascara)
        {
            float largo = Vector3.Distance(new Vector3(p.x, 0f, p.z), new Vector3(q.x, 0f, q.z));
            int trozos = Mathf.Max(1, Mathf.CeilToInt(largo / 0.25f));
            float total = 0f;
            for (int t = 0; t < trozos; t++)
            {
                var m = Vector3.Lerp(p, q, (t + 0.5f) / trozos);
                float cm = Costo(m.x, m.z, m.y, mascara, out _);
                if (float.IsInfinity(cm)) return cm;
                total += cm * largo / trozos;
            }
            return total;
        }

        /// <summary>The corners left after each leg is stretched as far ahead as a straight line
        /// costs no more than the steps it skips.</summary>
        static Vector3[] Enderezar(System.Collections.Generic.List<(Vector3 p, float g)> pasos, int mascara)
        {
            var esquinas = new System.Collections.Generic.List<Vector3> { pasos[0].p };
            int i = 0, ultimo = pasos.Count - 1;
            while (i < ultimo)
            {
                int j = i + 1;
                while (j < ultimo && Recta(pasos[i].p, pasos[j + 1].p, mascara) <= pasos[j + 1].g - pasos[i].g + 1e-3f) j++;
                esquinas.Add(pasos[j].p);
                i = j;
            }
            return esquinas.ToArray();
        }
    }
}
