// Stand-in of Unity's Component: not the engine, only what src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject?.transform;

        internal override string Nombre
        {
            get => gameObject != null ? gameObject.name : base.Nombre;
            set { if (gameObject != null) gameObject.name = value; else base.Nombre = value; }
        }

        /// <summary>Hook: right after AddComponent attached it, before Awake.</summary>
        internal virtual void AlAgregarse() { }

        /// <summary>Hook: when it is destroyed (also with its GameObject).</summary>
        internal virtual void AlDestruirse() { }

        /// <summary>Whether it counts as enabled for Motor.Activos.</summary>
        internal virtual bool Habilitado => true;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Self first, then the children depth-first; only active objects.</summary>
        public T GetComponentInChildren<T>() => BuscarEnHijos<T>(transform, false);

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.padre)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var lista = new List<T>();
            JuntarEnHijos(transform, includeInactive, lista);
            return lista.ToArray();
        }

        internal static T BuscarEnHijos<T>(Transform t, bool inactivos)
        {
            if (!inactivos && !t.gameObject.activeInHierarchy) return default;
            var c = t.gameObject.GetComponent<T>();
            if (c != null) return c;
            foreach (var h in t.hijos)
            {
                var r = BuscarEnHijos<T>(h, inactivos);
                if (r != null) return r;
            }
            return default;
        }

        static void JuntarEnHijos<T>(Transform t, bool inactivos, List<T> lista)
        {
            if (!inactivos && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.componentes)
                if (!c.destruido && c is T x) lista.Add(x);
            foreach (var h in t.hijos) JuntarEnHijos(h, inactivos, lista);
        }

        internal override void DestruirAhora()
        {
            if (destruido) return;
            try { AlDestruirse(); }
            catch (Exception e) { Debug.LogException(e); }
            base.DestruirAhora();
            gameObject?.componentes.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In this stub, enabled is a plain flag that only Habilitado reads. Unity's setter also
        /// runs OnEnable or OnDisable on an active MonoBehaviour.
        /// </summary>
        public bool enabled { get; set; } = true;
        internal override bool Habilitado => enabled;
    }
}
