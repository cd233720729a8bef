// Stand-in of Unity's Canvas, CanvasGroup and the text enums: not the engine, plain objects that keep their values.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }

    public enum FontStyle { Normal }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Overflow }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom) { }
    }
}
