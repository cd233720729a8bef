// Stand-in of Unity's Mesh: not the engine, only what src/ calls (and what the raycast reads back).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public class Mesh : Object
    {
        readonly List<Vector3> vertices_ = new();
        readonly List<Vector3> normales = new();
        readonly List<Vector2> uvs = new();
        readonly List<List<int>> submallas = new() { new List<int>() };

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get => submallas.Count;
            set
            {
                int n = value < 1 ? 1 : value;
                while (submallas.Count > n) submallas.RemoveAt(submallas.Count - 1);
                while (submallas.Count < n) submallas.Add(new List<int>());
            }
        }

        public void SetVertices(List<Vector3> v) { vertices_.Clear(); vertices_.AddRange(v); }
        public void SetNormals(List<Vector3> n) { normales.Clear(); normales.AddRange(n); }

        // Only channel 0 is kept: it is the only one src/ fills.
        public void SetUVs(int canal, List<Vector2> uv)
        {
            if (canal != 0) return;
            uvs.Clear(); uvs.AddRange(uv);
        }

        /// Bad input is reported and leaves the mesh as it was.
        public void SetTriangles(List<int> triangulos, int submesh)
        {
            string error = null;
            if (submesh < 0 || submesh >= submallas.Count) error = "submesh fuera de subMeshCount";
            else if (triangulos.Count % 3 != 0) error = "la cantidad de índices no es múltiplo de 3";
            else foreach (int i in triangulos)
                if (i < 0 || i >= vertices_.Count) { error = "un índice se sale de los vértices"; break; }
            if (error != null) { Debug.LogError("Mesh.SetTriangles: " + error); return; }
            submallas[submesh].Clear();
            submallas[submesh].AddRange(triangulos);
        }

        public void RecalculateBounds()
        {
            if (vertices_.Count == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = vertices_[0], max = vertices_[0];
            foreach (var p in vertices_) Geometria.Abarcar(ref min, ref max, p);
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public Vector3[] vertices => vertices_.ToArray();
        public Vector3[] normals => normales.ToArray();
        public Vector2[] uv => uvs.ToArray();
        public int[] GetTriangles(int submesh) => submallas[submesh].ToArray();

        // Read without copying, for the raycast.
        internal List<Vector3> Vertices => vertices_;
        internal List<List<int>> Submallas => submallas;
    }
}
