// Plain stand-in of Unity's math types (Random): not the engine, only what src/ and the stand-in call.
namespace UnityEngine
{
    /// <summary>UnityEngine.Random: one shared generator, seeded from the clock.</summary>
    public static class Random
    {
        static readonly System.Random generador = new System.Random();

        /// <summary>0..1, both ends included.</summary>
        public static float value => (float)(generador.Next(0, 16777217) / 16777216.0);

        /// <summary>An integer from min up to max, max left out (min when they are equal).</summary>
        public static int Range(int min, int max) => min + (int)(generador.NextDouble() * ((long)max - min));

        /// <summary>A float from min to max, both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>A point in the disc of radius 1, evenly spread.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    float x = (float)(generador.NextDouble() * 2.0 - 1.0), y = (float)(generador.NextDouble() * 2.0 - 1.0);
                    if (x * x + y * y <= 1f) return new Vector2(x, y);
                }
            }
        }
    }
}
