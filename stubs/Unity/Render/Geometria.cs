// Part of the stand-in of Unity's rendering and physics: plain geometry helpers shared by Render/.
using System;

namespace UnityEngine
{
    internal static class Geometria
    {
        public static void Abarcar(ref Vector3 min, ref Vector3 max, Vector3 p)
        {
            min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
            max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
        }

        /// World box of a local box through a transform: the eight corners, carried and enclosed.
        public static Bounds CajaMundo(Transform t, Vector3 centro, Vector3 tam)
        {
            Vector3 e = tam * 0.5f, min = default, max = default;
            for (int i = 0; i < 8; i++)
            {
                var esquina = centro + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                var p = t.TransformPoint(esquina);
                if (i == 0) { min = p; max = p; } else Abarcar(ref min, ref max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        public static float Eje(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        public static Vector3 ConEje(Vector3 v, int i, float x)
        {
            if (i == 0) v.x = x; else if (i == 1) v.y = x; else v.z = x;
            return v;
        }
    }
}
