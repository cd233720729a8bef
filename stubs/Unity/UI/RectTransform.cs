// Stand-in of Unity's RectTransform members: not the engine, only the values src/ sets; no layout.
namespace UnityEngine
{
    public partial class RectTransform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        // The offsets are the rect's corners relative to its anchors: they follow from the position,
        // size and pivot, and setting one corner keeps the other in place.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                sizeDelta = offsetMax - value;
                anchoredPosition = value + Vector2.Scale(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 otro = offsetMin;
                sizeDelta = value - otro;
                anchoredPosition = otro + Vector2.Scale(sizeDelta, pivot);
            }
        }
    }
}
