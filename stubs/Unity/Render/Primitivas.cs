// Part of the stand-in of Unity's GameObject: CreatePrimitive, not the engine, only the shapes
// src/ asks for. Each comes with its own mesh, a MeshRenderer on a default material and a collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has Capsule, Plane and Quad, in the order Sphere, Capsule, Cylinder, Cube,
    /// Plane, Quad, so Cylinder and Cube carry other numbers here.
    /// </summary>
    public enum PrimitiveType { Sphere, Cylinder, Cube }

    public partial class GameObject
    {
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Primitivas.Malla(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Primitivas.MaterialBase;
            // Each collider's defaults fit its shape; the cylinder's is a capsule of its height and width.
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }
    }

    /// The shared meshes of the primitives: a cube of side 1, a sphere of diameter 1 and a
    /// cylinder 2 high and 1 wide, all centred on the origin.
    internal static class Primitivas
    {
        static readonly Dictionary<PrimitiveType, Mesh> mallas = new();
        static Material materialBase;

        public static Material MaterialBase
        {
            get
            {
                if (materialBase == null) materialBase = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                return materialBase;
            }
        }

        public static Mesh Malla(PrimitiveType tipo)
        {
            if (!mallas.TryGetValue(tipo, out var m) || m == null)
            {
                var c = new Constructor();
                switch (tipo)
                {
                    case PrimitiveType.Cube: Cubo(c); break;
                    case PrimitiveType.Sphere: Esfera(c, 24, 16); break;
                    case PrimitiveType.Cylinder: Cilindro(c, 20); break;
                }
                mallas[tipo] = m = c.Armar(tipo.ToString());
            }
            return m;
        }

        static void Cubo(Constructor c)
        {
            // Each face: its normal and two axes across it; four corners with their own UVs.
            var caras = new (Vector3 n, Vector3 u, Vector3 v)[]
            {
                (Vector3.right, Vector3.forward, Vector3.up), (Vector3.left, Vector3.back, Vector3.up),
                (Vector3.up, Vector3.right, Vector3.forward), (Vector3.down, Vector3.right, Vector3.back),
                (Vector3.forward, Vector3.left, Vector3.up), (Vector3.back, Vector3.right, Vector3.up),
            };
            foreach (var (n, u, v) in caras)
            {
                int i = c.Vertice((n - u - v) * 0.5f, n, new Vector2(0f, 0f));
                c.Vertice((n + u - v) * 0.5f, n, new Vector2(1f, 0f));
                c.Vertice((n + u + v) * 0.5f, n, new Vector2(1f, 1f));
                c.Vertice((n - u + v) * 0.5f, n, new Vector2(0f, 1f));
                c.Triangulo(i, i + 1, i + 2); c.Triangulo(i, i + 2, i + 3);
            }
        }

        static void Esfera(Constructor c, int lados, int anillos)
        {
            for (int j = 0; j <= anillos; j++)
            {
                double lat = Math.PI * j / anillos - Math.PI / 2; // south pole first
                for (int i = 0; i <= lados; i++)
                {
                    double lon = 2 * Math.PI * i / lados;
                    var n = new Vector3((float)(Math.Cos(lat) * Math.Cos(lon)), (float)Math.Sin(lat), (float)(Math.Cos(lat) * Math.Sin(lon)));
                    c.Vertice(n * 0.5f, n, new Vector2((float)i / lados, (float)j / anillos));
                }
            }
            int fila = lados + 1;
            for (int j = 0; j < anillos; j++)
                for (int i = 0; i < lados; i++)
                {
                    int a = j * fila + i, b = a + 1, d = a + fila, e = d + 1;
                    if (j > 0) c.Triangulo(a, b, e);
                    if (j < anillos - 1) c.Triangulo(a, e, d);
                }
        }

        static void Cilindro(Constructor c, int lados)
        {
            // Side: two rings, the seam repeated so the UVs wrap.
            for (int i = 0; i <= lados; i++)
            {
                double ang = 2 * Math.PI * i / lados;
                var n = new Vector3((float)Math.Cos(ang), 0f, (float)Math.Sin(ang));
                c.Vertice(n * 0.5f + Vector3.down, n, new Vector2((float)i / lados, 0f));
                c.Vertice(n * 0.5f + Vector3.up, n, new Vector2((float)i / lados, 1f));
            }
            for (int i = 0; i < lados; i++)
            {
                int a = 2 * i, b = a + 1, d = a + 2, e = a + 3;
                c.Triangulo(a, d, e); c.Triangulo(a, e, b);
            }
            // Caps: a fan around the centre.
            foreach (float y in new[] { -1f, 1f })
            {
                var n = new Vector3(0f, y, 0f);
                int centro = c.Vertice(n, n, new Vector2(0.5f, 0.5f));
                for (int i = 0; i <= lados; i++)
                {
                    double ang = 2 * Math.PI * i / lados;
                    float x = (float)Math.Cos(ang), z = (float)Math.Sin(ang);
                    c.Vertice(new Vector3(x * 0.5f, y, z * 0.5f), n, new Vector2(0.5f + x * 0.5f, 0.5f + z * 0.5f));
                }
                for (int i = 0; i < lados; i++) c.Triangulo(centro, centro + 1 + i, centro + 2 + i);
            }
        }

        sealed class Constructor
        {
            readonly List<Vector3> v = new(), n = new();
            readonly List<Vector2> uv = new();
            readonly List<int> t = new();

            public int Vertice(Vector3 p, Vector3 normal, Vector2 coord)
            {
                v.Add(p); n.Add(normal); uv.Add(coord);
                return v.Count - 1;
            }

            /// Wound so that its front (Cross(b - a, c - a)) faces along the vertex normals.
            public void Triangulo(int a, int b, int c)
            {
                var cara = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                if (Vector3.Dot(cara, n[a] + n[b] + n[c]) >= 0f) { t.Add(a); t.Add(b); t.Add(c); }
                else { t.Add(a); t.Add(c); t.Add(b); }
            }

            public Mesh Armar(string nombre)
            {
                var m = new Mesh { name = nombre };
                m.SetVertices(v);
                m.SetNormals(n);
                m.SetUVs(0, uv);
                m.SetTriangles(t, 0);
                m.RecalculateBounds();
                return m;
            }
        }
    }
}
