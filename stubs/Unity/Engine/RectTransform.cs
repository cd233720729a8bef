// Stand-in of Unity's RectTransform: not the engine; "ui" adds the members src/ calls in UI/.
namespace UnityEngine
{
    public partial class RectTransform : Transform { }
}
