// Plain stand-in of Unity's math types (Rect, Bounds, Ray, Plane): not the engine, only what src/ and the stand-in call.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }
        public float xMax => MathF.Max(x, x + width);
        public float yMax => MathF.Max(y, y + height);

        public bool Equals(Rect o) => x.Equals(o.x) && y.Equals(o.y) && width.Equals(o.width) && height.Equals(o.height);
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);
        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(x:" + x.ToString("F2", c) + ", y:" + y.ToString("F2", c) + ", width:" + width.ToString("F2", c) + ", height:" + height.ToString("F2", c) + ")";
        }
    }

    /// <summary>Axis-aligned box by its centre and half sizes.</summary>
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 _centro, _extension;

        public Bounds(Vector3 center, Vector3 size) { _centro = center; _extension = size * 0.5f; }

        public Vector3 center => _centro;
        public Vector3 size => _extension * 2f;
        public Vector3 min => _centro - _extension;
        public Vector3 max => _centro + _extension;

        public void Encapsulate(Bounds o)
        {
            Vector3 a = Vector3.Min(min, o.min), b = Vector3.Max(max, o.max);
            _extension = (b - a) * 0.5f;
            _centro = a + _extension;
        }

        public bool Equals(Bounds o) => _centro.Equals(o._centro) && _extension.Equals(o._extension);
        public override bool Equals(object o) => o is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(_centro, _extension);
        public override string ToString() => "Center: " + _centro + ", Extents: " + _extension;
    }

    public struct Ray
    {
        /// <summary>The direction is kept normalized.</summary>
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        public Vector3 origin { get; }
        public Vector3 direction { get; }

        public Vector3 GetPoint(float distancia) => origin + direction * distancia;

        public override string ToString() => "Origin: " + origin + ", Dir: " + direction;
    }

    /// <summary>The points p with Dot(normal, p) + distance = 0.</summary>
    public struct Plane
    {
        Vector3 _normal;
        float _distancia;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
            _distancia = -Vector3.Dot(_normal, inPoint);
        }

        /// <summary>
        /// Distance along the ray to the plane. False when the ray is parallel (enter 0) or the
        /// plane is behind it (enter then holds the negative distance).
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float vd = Vector3.Dot(ray.direction, _normal);
            float nd = -Vector3.Dot(ray.origin, _normal) - _distancia;
            if (MathF.Abs(vd) < 1e-7f)
            {
                enter = 0f;
                return false;
            }
            enter = nd / vd;
            return enter > 0f;
        }
    }
}
