// Stand-in of Unity's Material and Shader: not the engine, only what src/ and the Player call.
using System.Collections.Generic;

namespace UnityEngine
{
    /// A shader is only a name here: nothing is drawn.
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> porNombre = new();

        Shader(string nombre) { name = nombre; }

        /// The stand-in shader of that name (the same object each time).
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!porNombre.TryGetValue(name, out var s) || s == null)
                porNombre[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> flotantes = new();

        public Material(Shader shader) { this.shader = shader; }

        /// A copy of the source: shader, name, color, texture and float properties.
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            foreach (var kv in source.flotantes) flotantes[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        public void SetFloat(string name, float value) => flotantes[name] = value;
        public float GetFloat(string name) => flotantes.TryGetValue(name, out var v) ? v : 0f;
    }
}
