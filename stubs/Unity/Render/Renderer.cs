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
                else materiales[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materiales.Clone();
            set => materiales = (Material[])value.Clone();
        }

        /// World box around what it draws: its mesh's box carried through the transform.
        public Bounds bounds
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                var b = f.sharedMesh.bounds;
                return Geometria.CajaMundo(transform, b.center, b.size);
            }
        }
    }

    public class MeshRenderer : Renderer { }
}
