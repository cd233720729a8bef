// Stand-in of Unity's Physics raycasts: not the engine, only what src/ calls. The nearest hit over
// the enabled colliders of active objects, each shape met in its own local space.
using System;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var dir = direction.normalized;
            bool hay = false;
            float mejor = float.PositiveInfinity;
            foreach (var col in Motor.Activos<Collider>())
            {
                var t = col.transform;
                // The transform's linear part: its axes in world units.
                var p0 = t.position;
                Vector3 a = t.TransformPoint(Vector3.right) - p0, b = t.TransformPoint(Vector3.up) - p0,
                        c = t.TransformPoint(Vector3.forward) - p0;
                float det = Vector3.Dot(a, Vector3.Cross(b, c));
                if (!(Math.Abs(det) > 1e-18f) || float.IsInfinity(det)) continue; // flat or broken scale

                // A unit step along the world ray is one unit of the local parameter too, since
                // the map is affine: the local t is the world distance.
                var lo = t.InverseTransformPoint(origin);
                var ld = t.InverseTransformPoint(origin + dir) - lo;
                if (!col.CortarLocal(lo, ld, out float dist)) continue;
                if (dist > maxDistance || dist >= mejor) continue;
                mejor = dist; hay = true;
                hitInfo = new RaycastHit { collider = col, point = origin + dir * dist };
            }
            return hay;
        }

        /// Transforms are read directly, so there is nothing to sync.
        public static void SyncTransforms() { }
    }
}
