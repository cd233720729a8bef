// Stand-in of Unity's Time: not the engine, only what src/ calls. Motor.Paso advances it.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>When above 0, each frame advances game time by exactly 1/captureFramerate.</summary>
        public static int captureFramerate { get; set; }
    }
}
