// Stand-in of Unity's UnityEvent: not the engine, a plain list of listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> oyentes = new List<UnityAction>();

        public void AddListener(UnityAction call) { oyentes.Add(call); }

        // The host clicks a Button with onClick.Invoke(). Listeners added meanwhile count from
        // the next call.
        public void Invoke()
        {
            foreach (var o in oyentes.ToArray()) o();
        }
    }
}
