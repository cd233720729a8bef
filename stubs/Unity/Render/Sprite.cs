// Stand-in of Unity's Sprite and Font: not the engine, only what src/ and the Player call.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect }

    /// A piece of a texture: nothing is drawn, so it keeps nothing.
    public class Sprite : Object
    {
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit,
            uint extrude, SpriteMeshType meshType, Vector4 border) => new Sprite();
    }

    /// A font is only a name here: nothing is drawn.
    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }
}
