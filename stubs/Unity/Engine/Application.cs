// Stand-in of Unity's Application: not the engine, only what src/ calls (and the host sets).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer, LinuxPlayer }

    public partial class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static string unityVersion => "6000.0 (stand-in Paseo, sin motor)";
        /// <summary>-1 by default; the Player paces frames by it.</summary>
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Set by the host.</summary>
        public static string streamingAssetsPath { get; set; } =
            Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>Ends the Player's loop after the current frame.</summary>
        public static void Quit() => Motor.Salir = true;
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Stand-in sin GPU";
        public static string graphicsDeviceVersion => "Stand-in (sin render)";
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}
