// Stand-in of Unity's RectTransform members: not the engine, only the values src/ sets; no layout.
namespace UnityEngine
{
    public partial class RectTransform
    {
        private Vector2 minimo = new Vector2(0.5f, 0.5f), maximo = new Vector2(0.5f, 0.5f);
        private Vector2 posicion = Vector2.zero, tamano = new Vector2(100f, 100f), pivote = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => minimo; set => minimo = value; }
        public Vector2 anchorMax { get => maximo; set => maximo = value; }
        public Vector2 anchoredPosition { get => posicion; set => posicion = value; }
        public Vector2 sizeDelta { get => tamano; set => tamano = value; }
        public Vector2 pivot { get => pivote; set => pivote = value; }

        // The offsets are the rect's corners relative to its anchors: they follow from the position,
        // size and pivot, and setting one corner keeps the other in place.
        public Vector2 offsetMin
        {
            get => posicion - Vector2.Scale(tamano, pivote);
            set
            {
                Vector2 otro = offsetMax;
                tamano = otro - value;
                posicion = value + Vector2.Scale(tamano, pivote);
            }
        }

        public Vector2 offsetMax
        {
            get => posicion + Vector2.Scale(tamano, Vector2.one - pivote);
            set
            {
                Vector2 otro = offsetMin;
                tamano = value - otro;
                posicion = otro + Vector2.Scale(tamano, pivote);
            }
        }
    }
}
