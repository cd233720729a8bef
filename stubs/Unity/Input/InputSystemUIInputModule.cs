// Stand-in of the Input System's UI input module: not the package, a component that does nothing.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
        public void AssignDefaultActions() { }
    }
}
