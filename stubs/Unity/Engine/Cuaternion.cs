// Plain stand-in of Unity's math types (Quaternion): not the engine, only what src/ and the stand-in call.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Rotation as a unit quaternion (x, y, z vector part, w scalar part), Hamilton product.
    /// Unity's left-handed frame: +Y up, +Z forward, +X right; a positive angle about an axis turns
    /// clockwise when looking along the axis (Euler(0,90,0) takes forward to right).
    /// Euler(x, y, z) turns about Z first, then X, then Y: q = qY * qX * qZ.
    /// </summary>
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        const double Rad = Math.PI / 180.0;

        public static Quaternion AngleAxis(float grados, Vector3 eje)
        {
            double m = Math.Sqrt((double)eje.x * eje.x + (double)eje.y * eje.y + (double)eje.z * eje.z);
            if (m < 1e-12) return identity;
            double medio = grados * Rad * 0.5, s = Math.Sin(medio) / m;
            return new Quaternion((float)(eje.x * s), (float)(eje.y * s), (float)(eje.z * s), (float)Math.Cos(medio));
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Rad * 0.5, hy = y * Rad * 0.5, hz = z * Rad * 0.5;
            double sx = Math.Sin(hx), cx = Math.Cos(hx), sy = Math.Sin(hy), cy = Math.Cos(hy), sz = Math.Sin(hz), cz = Math.Cos(hz);
            // qY * qX, then * qZ, expanded.
            double yxX = cy * sx, yxY = sy * cx, yxZ = -sy * sx, yxW = cy * cx;
            return new Quaternion(
                (float)(yxX * cz + yxY * sz),
                (float)(yxY * cz - yxX * sz),
                (float)(yxW * sz + yxZ * cz),
                (float)(yxW * cz - yxZ * sz));
        }

        /// <summary>
        /// Angles in degrees, each in 0..360, such that Euler(eulerAngles) gives this rotation.
        /// From the matrix R = Ry Rx Rz: R12 = -sin x, R10/R11 = tan z.
        /// At x = ±90 only y ∓ z is fixed; z is taken as 0.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                double n = (double)x * x + (double)y * y + (double)z * z + (double)w * w;
                if (n < 1e-20) return Vector3.zero;
                double s = 2.0 / n;
                double xx = x * x * s, yy = y * y * s, zz = z * z * s;
                double xy = x * y * s, xz = x * z * s, yz = y * z * s;
                double wx = w * x * s, wy = w * y * s, wz = w * z * s;
                double m00 = 1 - (yy + zz), m01 = xy - wz, m02 = xz + wy;
                double m10 = xy + wz, m11 = 1 - (xx + zz), m12 = yz - wx;
                // x from R12 against cos x; z from row 1; then y from R Rz⁻¹ = Ry Rx, whose row 0 is
                // (cos y, sin y sin x, sin y cos x), so y stays consistent with z even near x = ±90.
                double cx = Math.Sqrt(m10 * m10 + m11 * m11);
                double ex = Math.Atan2(-m12, cx);
                double ez = cx < 1e-6 ? 0 : Math.Atan2(m10, m11);
                double sz = Math.Sin(ez), cz = Math.Cos(ez), sx = Math.Sin(ex);
                double n00 = m00 * cz - m01 * sz, n01 = m00 * sz + m01 * cz;
                double ey = Math.Atan2(n01 * sx + m02 * Math.Cos(ex), n00);
                return new Vector3(A360(ex), A360(ey), A360(ez));
            }
        }

        static float A360(double rad)
        {
            double g = rad / Rad;
            g %= 360.0;
            if (g < 0) g += 360.0;
            float f = (float)g;
            return f >= 360f || f == 0f ? 0f : f;
        }

        public static Quaternion LookRotation(Vector3 adelante) => LookRotation(adelante, Vector3.up);

        /// <summary>Rotation whose +Z points along adelante and whose +Y leans to arriba.</summary>
        public static Quaternion LookRotation(Vector3 adelante, Vector3 arriba)
        {
            Vector3 f = adelante.normalized;
            if (f.sqrMagnitude < 1e-10f) return identity;
            Vector3 r = Vector3.Cross(arriba, f);
            if (r.sqrMagnitude < 1e-10f)
            {
                // arriba parallel to adelante: the shortest turn from +Z does it.
                return FromToRotation(Vector3.forward, f);
            }
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            return DeBase(r, u, f);
        }

        /// <summary>Quaternion of the rotation matrix whose columns are r, u, f.</summary>
        static Quaternion DeBase(Vector3 r, Vector3 u, Vector3 f)
        {
            double m00 = r.x, m10 = r.y, m20 = r.z;
            double m01 = u.x, m11 = u.y, m21 = u.z;
            double m02 = f.x, m12 = f.y, m22 = f.z;
            double traza = m00 + m11 + m22;
            double qx, qy, qz, qw;
            if (traza > 0)
            {
                double s = Math.Sqrt(traza + 1.0) * 2; // 4w
                qw = 0.25 * s; qx = (m21 - m12) / s; qy = (m02 - m20) / s; qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2; // 4x
                qw = (m21 - m12) / s; qx = 0.25 * s; qy = (m01 + m10) / s; qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2; // 4y
                qw = (m02 - m20) / s; qx = (m01 + m10) / s; qy = 0.25 * s; qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2; // 4z
                qw = (m10 - m01) / s; qx = (m02 + m20) / s; qy = (m12 + m21) / s; qz = 0.25 * s;
            }
            return new Quaternion((float)qx, (float)qy, (float)qz, (float)qw).normalized;
        }

        /// <summary>Shortest rotation taking direction a to direction b.</summary>
        public static Quaternion FromToRotation(Vector3 a, Vector3 b)
        {
            Vector3 na = a.normalized, nb = b.normalized;
            if (na.sqrMagnitude < 1e-10f || nb.sqrMagnitude < 1e-10f) return identity;
            float d = Vector3.Dot(na, nb);
            if (d < -0.999999f)
            {
                Vector3 eje = Vector3.Cross(Vector3.right, na);
                if (eje.sqrMagnitude < 1e-6f) eje = Vector3.Cross(Vector3.up, na);
                return AngleAxis(180f, eje);
            }
            Vector3 c = Vector3.Cross(na, nb);
            // Half-angle form: (c, 1 + d) normalized.
            return new Quaternion(c.x, c.y, c.z, 1f + d).normalized;
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        /// <summary>Angle in degrees between two rotations, 0..180.</summary>
        public static float Angle(Quaternion a, Quaternion b)
        {
            // The turn from a to b is a⁻¹ b = (v, w); its angle is 2 atan2(|v|, |w|).
            Quaternion d = new Quaternion(-a.x, -a.y, -a.z, a.w) * b;
            double v = Math.Sqrt((double)d.x * d.x + (double)d.y * d.y + (double)d.z * d.z);
            return (float)(2.0 * Math.Atan2(v, Math.Abs((double)d.w)) / Rad);
        }

        public Quaternion normalized
        {
            get
            {
                float m = MathF.Sqrt(Dot(this, this));
                return m < 1e-10f ? identity : new Quaternion(x / m, y / m, z / m, w / m);
            }
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            double d = Dot(a, b);
            double bx = b.x, by = b.y, bz = b.z, bw = b.w;
            if (d < 0) { d = -d; bx = -bx; by = -by; bz = -bz; bw = -bw; } // the short way round
            double ka, kb;
            if (d > 0.9995)
            {
                ka = 1 - t; kb = t;
            }
            else
            {
                double th = Math.Acos(d), s = Math.Sin(th);
                ka = Math.Sin((1 - t) * th) / s; kb = Math.Sin(t * th) / s;
            }
            return new Quaternion((float)(a.x * ka + bx * kb), (float)(a.y * ka + by * kb),
                (float)(a.z * ka + bz * kb), (float)(a.w * ka + bw * kb)).normalized;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>Rotates v: q v q⁻¹ = v + 2w (u × v) + 2 u × (u × v), u the vector part.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        // Approximate: the same rotation up to float noise (q and -q are the same rotation).
        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f || Dot(a, b) < -0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object o) => o is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F5", c) + ", " + y.ToString("F5", c) + ", " + z.ToString("F5", c) + ", " + w.ToString("F5", c) + ")";
        }
    }
}
