// Stand-in of Unity's AudioListener: not the engine, only what src/ calls.
namespace UnityEngine
{
    /// <summary>The ears of the scene. Nothing is heard (a device stand-in); only the global volume is kept.</summary>
    public class AudioListener : Behaviour
    {
        /// <summary>Global volume over every source, 1 at start.</summary>
        public static float volume { get; set; } = 1f;
    }
}
