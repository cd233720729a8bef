// Stand-in of Unity's Material and Shader: not the engine, only what src/ and the Player call.
using System.Collections.Generic;

namespace UnityEngine
{
    /// A shader is only a name here: nothing is drawn.
    public class Shader : Object
    {
        Shader(string nombre) { name = nombre; }

        /// A stand-in shader of that name.
        public static Shader Find(string name) => new Shader(name);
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

        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        public void SetFloat(string name, float value) => flotantes[name] = value;
    }
}
