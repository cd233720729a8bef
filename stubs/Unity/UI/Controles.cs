// Stand-in of uGUI's Selectable and Button: not the package; the host clicks with onClick.Invoke().
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public float fadeDuration { get; set; }
    }

    public struct Navigation
    {
        public enum Mode { None }

        public Mode mode { get; set; }
    }

    /// <summary>
    /// Colors and navigation start zeroed here, unlike uGUI's default color block and automatic
    /// navigation.
    /// </summary>
    public class Selectable : MonoBehaviour
    {
        public ColorBlock colors { get; set; }
        public Navigation navigation { get; set; }
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}
