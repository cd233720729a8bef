// Stand-in of uGUI's EventSystem: not the package; the pointer is never over the interface.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        internal override void AlAgregarse()
        {
            if (current == null) current = this;
        }

        internal override void AlDestruirse()
        {
            if (current == this) current = null;
        }

        public bool IsPointerOverGameObject() => false;
    }
}
