// Stand-in of the Input System's ReadOnlyArray: not the package, only what src/ calls.
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue>
    {
        private readonly TValue[] elementos;

        internal ReadOnlyArray(TValue[] elementos) { this.elementos = elementos; }

        public TValue this[int index] => elementos[index];

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)elementos).GetEnumerator();
    }
}
