// Stand-in of Unity's Transform: not the engine, only what src/ calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds local position, rotation and scale; world values are computed on demand by walking
    /// the parents (world point = parent.TransformPoint(local point)).
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform padre;
        internal readonly List<Transform> hijos = new List<Transform>();
        Vector3 posLocal = new Vector3(0f, 0f, 0f);
        Quaternion rotLocal = Quaternion.identity;
        Vector3 escalaLocal = new Vector3(1f, 1f, 1f);

        protected Transform() { }

        /// <summary>
        /// This property is read-only here. In Unity, parent also has a setter, which reparents
        /// like SetParent with worldPositionStays true.
        /// </summary>
        public Transform parent => padre;

        // Sobre una copia: se puede cambiar la jerarquía mientras se recorre.
        public IEnumerator GetEnumerator() => hijos.ToArray().GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, padre)) return;
            Vector3 pos = position, escala = lossyScale;
            Quaternion rot = rotation;
            padre?.hijos.Remove(this);
            padre = p;
            p?.hijos.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 pe = p != null ? p.lossyScale : Vector3.one;
                escalaLocal = new Vector3(Div(escala.x, pe.x), Div(escala.y, pe.y), Div(escala.z, pe.z));
            }
            Motor.RevisarActividad(gameObject);
        }

        // Lo saca de la jerarquía (al destruirse).
        internal void Soltar()
        {
            padre?.hijos.Remove(this);
            padre = null;
        }

        public void SetAsLastSibling()
        {
            // A root transform is left where it is. Unity moves a root object to the end of its
            // scene's root list.
            if (padre == null) return;
            padre.hijos.Remove(this);
            padre.hijos.Add(this);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.padre)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public Vector3 localPosition { get => posLocal; set => posLocal = value; }
        public Quaternion localRotation { get => rotLocal; set => rotLocal = value; }
        public Vector3 localScale { get => escalaLocal; set => escalaLocal = value; }

        public Vector3 position
        {
            get => padre == null ? posLocal : padre.TransformPoint(posLocal);
            set => posLocal = padre == null ? value : padre.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => padre == null ? rotLocal : padre.rotation * rotLocal;
            set => rotLocal = padre == null ? value : Inversa(padre.rotation) * value;
        }

        /// <summary>Approximated componentwise, as the brief allows.</summary>
        public Vector3 lossyScale
        {
            get
            {
                if (padre == null) return escalaLocal;
                Vector3 p = padre.lossyScale;
                return new Vector3(p.x * escalaLocal.x, p.y * escalaLocal.y, p.z * escalaLocal.z);
            }
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 localEulerAngles
        {
            get => rotLocal.eulerAngles;
            set => rotLocal = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = posLocal + rotLocal * new Vector3(p.x * escalaLocal.x, p.y * escalaLocal.y, p.z * escalaLocal.z);
            return padre == null ? q : padre.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 enPadre = padre == null ? p : padre.InverseTransformPoint(p);
            Vector3 q = Inversa(rotLocal) * (enPadre - posLocal);
            return new Vector3(Div(q.x, escalaLocal.x), Div(q.y, escalaLocal.y), Div(q.z, escalaLocal.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        static Quaternion Inversa(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
    }
}
