// Stand-in of Unity's GameObject: not the engine, only what src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        // Componentes en orden de alta; el primero es siempre el Transform.
        internal readonly List<Component> componentes = new List<Component>();
        bool activo = true;
        internal bool persistente;      // DontDestroyOnLoad

        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, whereas Unity throws when the tag is not
        /// one defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type tipoTransform = typeof(Transform);
            foreach (var t in components)
                if (typeof(Transform).IsAssignableFrom(t)) tipoTransform = t;
            transform = (Transform)Activator.CreateInstance(tipoTransform, true);
            transform.gameObject = this;
            componentes.Add(transform);
            Motor.objetos.Add(this);
            Motor.componentes.Add(transform);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type tipo)
        {
            var c = (Component)Activator.CreateInstance(tipo, true);
            c.gameObject = this;
            componentes.Add(c);
            Motor.componentes.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null) Motor.comportamientos.Add(mb);
            try { c.AlAgregarse(); }
            catch (Exception e) { Debug.LogException(e); }
            if (mb != null && activeInHierarchy) mb.Despertar();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in componentes)
                if (!c.destruido && c is T t) return t;
            return default;
        }

        public bool activeSelf => activo;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.padre)
                    if (!t.gameObject.activo) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activo == value) return;
            activo = value;
            Motor.RevisarActividad(this);
        }

        // Destruye ya este objeto, sus hijos y sus componentes.
        internal override void DestruirAhora()
        {
            if (destruido) return;
            foreach (var hijo in transform.hijos.ToArray()) hijo.gameObject.DestruirAhora();
            for (int i = componentes.Count - 1; i >= 0; i--) componentes[i].DestruirAhora();
            transform.Soltar();
            base.DestruirAhora();
        }
    }
}
