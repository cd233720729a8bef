// Stand-in of Unity's colliders: not the engine, only what src/ calls. Each shape answers a ray
// in its own transform's local space; Physics carries rays in and hits out.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal override bool Habilitado => enabled;

        /// World box of the shape through the transform.
        public Bounds bounds
        {
            get
            {
                CajaLocal(out var c, out var s);
                return Geometria.CajaMundo(transform, c, s);
            }
        }

        internal abstract void CajaLocal(out Vector3 centro, out Vector3 tam);

        /// First entry of the local ray o + t·d (t >= 0) into the shape. A ray starting inside a
        /// solid shape does not hit it.
        internal abstract bool CortarLocal(Vector3 o, Vector3 d, out float t);

        // Ray against a sphere, from outside only.
        internal static bool CortarEsfera(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            var oc = o - c;
            float a = Vector3.Dot(d, d), b = 2f * Vector3.Dot(d, oc), k = Vector3.Dot(oc, oc) - r * r;
            if (a <= 0f || k < 0f) return false;
            float disc = b * b - 4f * a * k;
            if (disc < 0f) return false;
            t = (-b - (float)Math.Sqrt(disc)) / (2f * a);
            return t >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// Added to an object that already shows a mesh, the box wraps that mesh.
        internal override void AlAgregarse()
        {
            var f = GetComponent<MeshFilter>();
            if (f != null && f.sharedMesh != null)
            {
                var b = f.sharedMesh.bounds;
                center = b.center;
                size = b.size;
            }
        }

        internal override void CajaLocal(out Vector3 c, out Vector3 s) { c = center; s = size; }

        internal override bool CortarLocal(Vector3 o, Vector3 d, out float t)
        {
            t = 0f;
            float entra = float.NegativeInfinity, sale = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = Geometria.Eje(o, i), di = Geometria.Eje(d, i);
                float mitad = Math.Abs(Geometria.Eje(size, i)) * 0.5f, ci = Geometria.Eje(center, i);
                float min = ci - mitad, max = ci + mitad;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < min || oi > max) return false;
                    continue;
                }
                float t1 = (min - oi) / di, t2 = (max - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > entra) entra = t1;
                if (t2 < sale) sale = t2;
                if (entra > sale) return false;
            }
            t = entra;
            return entra >= 0f; // not parallel everywhere, nor starting inside
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override void CajaLocal(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (2f * Math.Abs(radius)); }

        internal override bool CortarLocal(Vector3 o, Vector3 d, out float t)
            => CortarEsfera(o, d, center, Math.Abs(radius), out t);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1; // 0 X, 1 Y, 2 Z

        float Mitad => Math.Max(height * 0.5f - Math.Abs(radius), 0f); // half of the straight part

        internal override void CajaLocal(out Vector3 c, out Vector3 s)
        {
            c = center;
            float r = Math.Abs(radius);
            s = Geometria.ConEje(Vector3.one * (2f * r), direction, 2f * (Mitad + r));
        }

        internal override bool CortarLocal(Vector3 o, Vector3 d, out float t)
        {
            t = float.PositiveInfinity;
            float r = Math.Abs(radius), h = Mitad;
            int k = direction;
            var eje = Geometria.ConEje(Vector3.zero, k, 1f);
            var a = center - eje * h;
            var b = center + eje * h;

            // Starting inside: no hit.
            var oc = o - center;
            float s0 = Math.Clamp(Geometria.Eje(oc, k), -h, h);
            if ((oc - eje * s0).sqrMagnitude < r * r) return false;

            if (CortarEsfera(o, d, a, r, out var ta)) t = ta;
            if (CortarEsfera(o, d, b, r, out var tb) && tb < t) t = tb;

            // The straight body: a cylinder around the axis, between the two ends.
            var op = Geometria.ConEje(oc, k, 0f);
            var dp = Geometria.ConEje(d, k, 0f);
            float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(op, dp), qc = Vector3.Dot(op, op) - r * r;
            if (qa > 1e-12f)
            {
                float disc = qb * qb - 4f * qa * qc;
                if (disc >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    float s = Geometria.Eje(oc + d * tc, k);
                    if (tc >= 0f && s >= -h && s <= h && tc < t) t = tc;
                }
            }
            return t < float.PositiveInfinity;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// Added to an object that already shows a mesh, it takes that mesh.
        internal override void AlAgregarse()
        {
            var f = GetComponent<MeshFilter>();
            if (f != null) sharedMesh = f.sharedMesh;
        }

        internal override void CajaLocal(out Vector3 c, out Vector3 s)
        {
            if (sharedMesh == null) { c = Vector3.zero; s = Vector3.zero; return; }
            var b = sharedMesh.bounds;
            c = b.center; s = b.size;
        }

        /// Nearest triangle met from its front side (the side its winding faces; a mirroring
        /// transform keeps that side, as the renderer does).
        internal override bool CortarLocal(Vector3 o, Vector3 d, out float t)
        {
            t = float.PositiveInfinity;
            if (sharedMesh == null) return false;
            var v = sharedMesh.Vertices;
            foreach (var tri in sharedMesh.Submallas)
            {
                for (int i = 0; i + 2 < tri.Count; i += 3)
                {
                    Vector3 p0 = v[tri[i]], p1 = v[tri[i + 1]], p2 = v[tri[i + 2]];
                    Vector3 e1 = p1 - p0, e2 = p2 - p0;
                    var cara = Vector3.Cross(e1, e2);
                    float frente = Vector3.Dot(d, cara);
                    if (frente >= 0f) continue; // seen from behind, or edge-on
                    // Möller–Trumbore.
                    var pv = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, pv);
                    if (Math.Abs(det) < 1e-20f) continue;
                    float inv = 1f / det;
                    var tv = o - p0;
                    float u = Vector3.Dot(tv, pv) * inv;
                    if (u < 0f || u > 1f) continue;
                    var qv = Vector3.Cross(tv, e1);
                    float w = Vector3.Dot(d, qv) * inv;
                    if (w < 0f || u + w > 1f) continue;
                    float tt = Vector3.Dot(e2, qv) * inv;
                    if (tt >= 0f && tt < t) t = tt;
                }
            }
            return t < float.PositiveInfinity;
        }
    }
}
