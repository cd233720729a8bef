// Stand-in of Unity's Light: not the engine, only what src/ calls. Nothing is lit; it keeps its values.
namespace UnityEngine
{
    public enum LightType { Directional }
    public enum LightShadows { Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }
}
