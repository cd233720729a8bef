// Stand-in of Unity's Object: not the engine, only what src/ calls.
namespace UnityEngine
{
    public partial class Object
    {
        string nombre = "";
        // Destruido de verdad (ya pasó el fin del cuadro en que se pidió).
        internal bool destruido;
        // Pedido con Destroy: se destruye al final del cuadro.
        internal bool porDestruir;

        public string name
        {
            get => Nombre;
            set => Nombre = value;
        }

        internal virtual string Nombre
        {
            get => nombre;
            set => nombre = value ?? "";
        }

        static bool EsNulo(Object o) => o is null || o.destruido;

        public static bool operator ==(Object a, Object b)
        {
            bool an = EsNulo(a), bn = EsNulo(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !EsNulo(o);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Takes effect at the end of the current frame (or of the next one).</summary>
        public static void Destroy(Object o)
        {
            if (EsNulo(o) || o.porDestruir) return;
            o.porDestruir = true;
            Motor.PedirDestruccion(o);
        }

        /// <summary>Destroyed at the end of the first frame whose game time reaches now + t.</summary>
        public static void Destroy(Object o, float t) => Motor.PedirDestruccion(o, Time.time + t);

        /// <summary>For a root GameObject, as src/ gives it.</summary>
        public static void DontDestroyOnLoad(Object o) => ((GameObject)o).persistente = true;

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (var c in Motor.componentes)
                if (!c.destruido && c is T t && c.gameObject.activeInHierarchy) return t;
            return null;
        }

        // La destrucción en sí; GameObject y Component la amplían.
        internal virtual void DestruirAhora()
        {
            destruido = true;
        }
    }
}
