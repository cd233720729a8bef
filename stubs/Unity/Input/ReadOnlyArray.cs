// Stand-in of the Input System's ReadOnlyArray: not the package, only what src/ calls.
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue>
    {
        private readonly TValue[] elementos;

        internal ReadOnlyArray(TValue[] elementos) { this.elementos = elementos; }

        public int Count => elementos == null ? 0 : elementos.Length;

        public TValue this[int index] => elementos[index];

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return elementos[i];
        }
    }
}
