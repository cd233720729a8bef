// Plain stand-in of Unity's math types (Rect, Bounds, Ray, Plane): not the engine, only what src/ and the stand-in call.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        float _x, _y, _ancho, _alto;

        public Rect(float x, float y, float width, float height) { _x = x; _y = y; _ancho = width; _alto = height; }
        public Rect(Vector2 posicion, Vector2 tam) : this(posicion.x, posicion.y, tam.x, tam.y) { }

        public static Rect zero => new Rect(0, 0, 0, 0);

        public float x { get => _x; set => _x = value; }
        public float y { get => _y; set => _y = value; }
        public float width { get => _ancho; set => _ancho = value; }
        public float height { get => _alto; set => _alto = value; }

        public Vector2 position { get => new Vector2(_x, _y); set { _x = value.x; _y = value.y; } }
        public Vector2 size { get => new Vector2(_ancho, _alto); set { _ancho = value.x; _alto = value.y; } }
        public Vector2 center
        {
            get => new Vector2(_x + _ancho / 2f, _y + _alto / 2f);
            set { _x = value.x - _ancho / 2f; _y = value.y - _alto / 2f; }
        }

        // Setting a side moves only that side.
        public float xMin { get => MathF.Min(_x, _x + _ancho); set { float m = xMax; _x = value; _ancho = m - _x; } }
        public float yMin { get => MathF.Min(_y, _y + _alto); set { float m = yMax; _y = value; _alto = m - _y; } }
        public float xMax { get => MathF.Max(_x, _x + _ancho); set => _ancho = value - _x; }
        public float yMax { get => MathF.Max(_y, _y + _alto); set => _alto = value - _y; }
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);

        /// <summary>Inside, with the low edges in and the high edges out.</summary>
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
        public bool Contains(Vector3 p) => Contains(new Vector2(p.x, p.y));

        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
        public bool Equals(Rect o) => _x.Equals(o._x) && _y.Equals(o._y) && _ancho.Equals(o._ancho) && _alto.Equals(o._alto);
        public override bool Equals(object o) => o is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(_x, _y, _ancho, _alto);
        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(x:" + _x.ToString("F2", c) + ", y:" + _y.ToString("F2", c) + ", width:" + _ancho.ToString("F2", c) + ", height:" + _alto.ToString("F2", c) + ")";
        }
    }

    /// <summary>Axis-aligned box by its centre and half sizes.</summary>
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 _centro, _extension;

        public Bounds(Vector3 center, Vector3 size) { _centro = center; _extension = size * 0.5f; }

        public Vector3 center { get => _centro; set => _centro = value; }
        public Vector3 extents { get => _extension; set => _extension = value; }
        public Vector3 size { get => _extension * 2f; set => _extension = value * 0.5f; }
        public Vector3 min { get => _centro - _extension; set => SetMinMax(value, max); }
        public Vector3 max { get => _centro + _extension; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            _extension = (max - min) * 0.5f;
            _centro = min + _extension;
        }

        public bool Contains(Vector3 p)
        {
            Vector3 a = min, b = max;
            return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
        }

        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));

        public void Encapsulate(Bounds o)
        {
            Encapsulate(o.min);
            Encapsulate(o.max);
        }

        public static bool operator ==(Bounds a, Bounds b) => a._centro == b._centro && a._extension == b._extension;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public bool Equals(Bounds o) => _centro.Equals(o._centro) && _extension.Equals(o._extension);
        public override bool Equals(object o) => o is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(_centro, _extension);
        public override string ToString() => "Center: " + _centro + ", Extents: " + _extension;
    }

    public struct Ray
    {
        Vector3 _origen, _direccion;

        /// <summary>The direction is kept normalized.</summary>
        public Ray(Vector3 origin, Vector3 direction) { _origen = origin; _direccion = direction.normalized; }

        public Vector3 origin { get => _origen; set => _origen = value; }
        public Vector3 direction { get => _direccion; set => _direccion = value.normalized; }

        public Vector3 GetPoint(float distancia) => _origen + _direccion * distancia;

        public override string ToString() => "Origin: " + _origen + ", Dir: " + _direccion;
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

        public Plane(Vector3 inNormal, float d)
        {
            _normal = inNormal.normalized;
            _distancia = d;
        }

        public Vector3 normal { get => _normal; set => _normal = value; }
        public float distance { get => _distancia; set => _distancia = value; }

        public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(_normal, p) + _distancia;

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
