// Plain stand-in of Unity's math types (Mathf): not the engine, only what src/ and the stand-in call.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Abs(float f) => MathF.Abs(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Exp(float f) => MathF.Exp(f);
        public static float Ceil(float f) => MathF.Ceiling(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        /// <summary>Nearest integer; halves go to the even one.</summary>
        public static float Round(float f) => MathF.Round(f, MidpointRounding.ToEven);
        public static int RoundToInt(float f) => (int)MathF.Round(f, MidpointRounding.ToEven);
        /// <summary>1 for zero and positive values, -1 for negative ones.</summary>
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(params float[] v)
        {
            float m = v[0];
            for (int i = 1; i < v.Length; i++) if (v[i] < m) m = v[i];
            return m;
        }

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        /// <summary>Where v lies between a and b, as 0..1.</summary>
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;

        /// <summary>From a to b by t (clamped), eased in and out with 3t² - 2t³.</summary>
        public static float SmoothStep(float a, float b, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return a + (b - a) * t;
        }

        /// <summary>t wrapped into 0..largo.</summary>
        public static float Repeat(float t, float largo) => Clamp(t - MathF.Floor(t / largo) * largo, 0f, largo);

        /// <summary>Shortest signed difference from a to b in degrees, -180..180.</summary>
        public static float DeltaAngle(float a, float b)
        {
            float d = Repeat(b - a, 360f);
            if (d > 180f) d -= 360f;
            return d;
        }

        public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);

        public static float MoveTowards(float actual, float destino, float maxPaso)
        {
            if (MathF.Abs(destino - actual) <= maxPaso) return destino;
            return actual + MathF.Sign(destino - actual) * maxPaso;
        }

        public static float MoveTowardsAngle(float actual, float destino, float maxPaso)
        {
            float d = DeltaAngle(actual, destino);
            if (-maxPaso < d && d < maxPaso) return destino;
            return MoveTowards(actual, actual + d, maxPaso);
        }

        /// <summary>
        /// Critically damped spring toward destino: x'' = -w²(x - destino) - 2w x', w = 2 / tiempo,
        /// solved exactly over dt: with e = x0 - destino and c = v0 + w e,
        /// x = destino + (e + c dt) exp(-w dt), v = (v0 - w c dt) exp(-w dt).
        /// The gap e is first limited to maxVelocidad * tiempo, and the result never passes destino.
        /// </summary>
        public static float SmoothDamp(float actual, float destino, ref float velocidad, float tiempo, float maxVelocidad, float dt)
        {
            tiempo = MathF.Max(0.0001f, tiempo);
            float w = 2f / tiempo;
            float maxCambio = maxVelocidad * tiempo;
            float e = Clamp(actual - destino, -maxCambio, maxCambio);
            float c = velocidad + w * e;
            float k = MathF.Exp(-w * dt);
            float salida = actual - e + (e + c * dt) * k;
            velocidad = (velocidad - w * c * dt) * k;
            if ((destino - actual > 0f) == (salida > destino) && destino != actual)
            {
                salida = destino;
                velocidad = 0f;
            }
            return salida;
        }

        /// <summary>SmoothDamp toward the nearest turn of destino.</summary>
        public static float SmoothDampAngle(float actual, float destino, ref float velocidad, float tiempo) =>
            SmoothDamp(actual, actual + DeltaAngle(actual, destino), ref velocidad, tiempo, float.PositiveInfinity, Time.deltaTime);

        /// <summary>
        /// 2D gradient noise in 0..1: at each lattice corner a hashed diagonal gradient, the corner
        /// dot products blended with the quintic fade 6t⁵ - 15t⁴ + 10t³. Equal to 0.5 on the lattice.
        /// </summary>
        public static float PerlinNoise(float x, float y)
        {
            double fx = Math.Floor(x), fy = Math.Floor(y);
            int ix = (int)(long)fx, iy = (int)(long)fy;
            double dx = x - fx, dy = y - fy;
            double n00 = Gradiente(ix, iy, dx, dy);
            double n10 = Gradiente(ix + 1, iy, dx - 1, dy);
            double n01 = Gradiente(ix, iy + 1, dx, dy - 1);
            double n11 = Gradiente(ix + 1, iy + 1, dx - 1, dy - 1);
            double u = Suavizado(dx), v = Suavizado(dy);
            double a = n00 + (n10 - n00) * u, b = n01 + (n11 - n01) * u;
            double n = a + (b - a) * v; // within -1..1 for gradients (±1, ±1)
            return Clamp01((float)(0.5 + 0.5 * n));
        }

        static double Suavizado(double t) => t * t * t * (t * (t * 6 - 15) + 10);

        static double Gradiente(int ix, int iy, double dx, double dy)
        {
            uint h = (uint)ix * 0x8DA6B343u ^ (uint)iy * 0xD8163841u;
            h ^= h >> 15; h *= 0x2C1B3C6Du; h ^= h >> 12; h *= 0x297A2D39u; h ^= h >> 15;
            return ((h & 1) == 0 ? dx : -dx) + ((h & 2) == 0 ? dy : -dy);
        }
    }
}
