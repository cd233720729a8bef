// Stand-in of Unity's Mesh: not the engine, only what src/ calls (and what the raycast reads back).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt32 }
}

namespace UnityEngine
{
    public class Mesh : Object
    {
        readonly List<Vector3> vertices_ = new();
        readonly List<Vector3> normales = new();
        readonly List<Vector2> uvs = new();
        readonly List<List<int>> submallas = new() { new List<int>() };

        /// <summary>
        /// Unity defaults to UInt16; here it defaults to UInt32.
        /// </summary>
        public IndexFormat indexFormat { get; set; }

        public Bounds bounds { get; private set; }

        public int subMeshCount
        {
            get => submallas.Count;
            set
            {
                while (submallas.Count > value) submallas.RemoveAt(submallas.Count - 1);
                while (submallas.Count < value) submallas.Add(new List<int>());
            }
        }

        public void SetVertices(List<Vector3> v) { vertices_.Clear(); vertices_.AddRange(v); }
        public void SetNormals(List<Vector3> n) { normales.Clear(); normales.AddRange(n); }

        // One channel: src/ fills only channel 0.
        public void SetUVs(int canal, List<Vector2> uv) { uvs.Clear(); uvs.AddRange(uv); }

        /// <summary>
        /// Unity checks these indices against the vertices and by default recalculates bounds; this
        /// stub copies them unchecked and leaves bounds as they were.
        /// </summary>
        public void SetTriangles(List<int> triangulos, int submesh)
        {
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

        public Vector2[] uv => uvs.ToArray();
        public int[] GetTriangles(int submesh) => submallas[submesh].ToArray();

        // Read without copying, for the raycast.
        internal List<Vector3> Vertices => vertices_;
        internal List<List<int>> Submallas => submallas;
    }
}
