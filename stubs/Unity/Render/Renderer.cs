// Stand-in of Unity's MeshFilter, Renderer and MeshRenderer: not the engine, only what src/ calls.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] materiales = new Material[0];

        public bool enabled { get; set; } = true;
        internal override bool Habilitado => enabled;

        /// The first material; setting it replaces the first slot and keeps the rest.
        public Material sharedMaterial
        {
            get => materiales.Length > 0 ? materiales[0] : null;
            set
            {
                if (materiales.Length == 0) materiales = new[] { value };
                else { var copia = (Material[])materiales.Clone(); copia[0] = value; materiales = copia; }
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materiales.Clone();
            set => materiales = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// World box around what it draws: its mesh's box carried through the transform.
        public Bounds bounds
        {
            get
            {
                var malla = MallaLocal;
                if (malla == null) return new Bounds(transform.position, Vector3.zero);
                var b = malla.bounds;
                return Geometria.CajaMundo(transform, b.center, b.size);
            }
        }

        internal virtual Mesh MallaLocal => null;
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh MallaLocal
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                return f != null ? f.sharedMesh : null;
            }
        }
    }
}
