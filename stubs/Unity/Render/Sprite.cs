// Stand-in of Unity's Sprite and Font: not the engine, only what src/ and the Player call.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }

    /// A piece of a texture with its pivot and nine-slice border, kept as given.
    public class Sprite : Object
    {
        internal Texture2D textura;
        internal Rect rectangulo;
        internal Vector2 pivote;
        internal float pixelesPorUnidad;
        internal Vector4 borde;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit,
            uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite
            {
                textura = texture, rectangulo = rect, pivote = pivot,
                pixelesPorUnidad = pixelsPerUnit, borde = border,
                name = texture != null ? texture.name : "",
            };
        }
    }

    /// A font is only a name here: nothing is drawn.
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
