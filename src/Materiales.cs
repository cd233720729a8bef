/*
 * Builds materials by copying one of four base materials given to the constructor and setting
 * color, texture or shader floats on the copy. Color and ColorLamina cache each result by its
 * color and gloss pair, so repeated requests share one material. Halo, Textura, Repetida and Tela
 * make a new copy on every call. Formas places Unity primitives or a given mesh under a parent in
 * local coordinates with a shared material, and adds a horizontal facing rotation and a
 * color-lightening helper.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Paseo
{
    /// Lo que hay bajo cada objeto. Cuatro materiales base: la lámina, el opaco, la
    /// tela y el halo; de ellos salen copias con color, textura y brillo propios.
    public class Materiales
    {
        private readonly Material lamina;
        private readonly Material opaco;
        private readonly Material tela;
        private readonly Material halo;
        /// <summary>
        /// Cache for Color, keyed by the exact color and gloss. Keys that differ in any float, such
        /// as 0.2f and 0.20001f, get separate materials, and entries are never removed.
        /// </summary>
        private readonly Dictionary<(Color, float), Material> colores = new();
        // Color + brillo sobre la lámina.
        private readonly Dictionary<(Color, float), Material> coloresLamina = new();

        public Materiales(Material lamina, Material opaco, Material tela, Material halo)
        {
            this.lamina = lamina; this.opaco = opaco; this.tela = tela; this.halo = halo;
        }

        /// <summary>
        /// On a cache miss it copies opaco, sets the color and the _Glossiness float, and stores
        /// the copy. The same arguments then return the same instance, so changing the returned
        /// material changes it for every object that uses it.
        /// </summary>
        public Material Color(Color c, float brillo = 0.2f)
        {
            if (colores.TryGetValue((c, brillo), out var m)) return m;
            m = new Material(opaco) { color = c };
            m.SetFloat("_Glossiness", brillo);
            colores[(c, brillo)] = m;
            return m;
        }

        /// Un color sobre la lámina, con textura blanca; se guarda por color y brillo.
        public Material ColorLamina(Color c, float brillo = 0.2f)
        {
            if (coloresLamina.TryGetValue((c, brillo), out var m)) return m;
            // Same caching as Color, but built on lamina and given the white texture, so the color
            // shows through unchanged.
            m = new Material(lamina) { color = c, mainTexture = Texture2D.whiteTexture };
            m.SetFloat("_Glossiness", brillo);
            coloresLamina[(c, brillo)] = m;
            return m;
        }

        /// El halo con la silueta dada (o blanco si no hay), rectangular o no.
        public Material Halo(Texture silueta, bool rectangulo)
        {
            // Not cached: each call returns a new material. A null silhouette falls back to the
            // white texture.
            var m = new Material(halo)
            {
                mainTexture = silueta != null ? silueta : Texture2D.whiteTexture,
            };
            // The shader float _Rect gets 1 for a rectangle and 0 otherwise.
            m.SetFloat("_Rect", rectangulo ? 1f : 0f);
            return m;
        }

        /// Una textura sobre la lámina (con recorte) o sobre el opaco.
        public Material Textura(Texture t, bool recorte, float brillo = 0.3f)
        {
            // recorte chooses the lamina base; without it the opaco base is used.
            var m = new Material(recorte ? lamina : opaco) { mainTexture = t };
            m.SetFloat("_Glossiness", brillo);
            return m;
        }

        /// La baldosa: una textura teñida sobre el opaco, para empapelar paredes.
        public Material Repetida(Texture t, Color tinte, float brillo = 0.1f)
        {
            var m = new Material(opaco) { mainTexture = t, color = tinte };
            m.SetFloat("_Glossiness", brillo);
            return m;
        }

        /// La tela: textura, ancho y fase se los pasa al sombreador.
        public Material Tela(Texture t, float ancho, float fase)
        {
            // ancho and fase go straight into the shader floats _Ancho and _Fase.
            var m = new Material(tela) { mainTexture = t };
            m.SetFloat("_Ancho", ancho);
            m.SetFloat("_Fase", fase);
            return m;
        }
    }

    /// Primitivas y piezas sueltas: se construyen con GameObject.CreatePrimitive y se
    /// retoca lo que haga falta, o se arma un objeto sobre una malla dada.
    public static class Formas
    {
        public static readonly Color Papel = new(0.980f, 0.976f, 0.965f); // blanco del cuaderno
        public static readonly Color Tinta = new(0.094f, 0.090f, 0.106f);
        public static readonly Color Rojo = new(0.867f, 0.192f, 0.153f);
        public static readonly Color Vinilo = new(0.970f, 0.965f, 0.950f);

        /// <summary>
        /// SetParent with worldPositionStays false makes posLocal, escala and rot relative to
        /// padre. A null rot becomes identity. Setting sharedMaterial assigns m itself rather than
        /// a per-object copy.
        /// </summary>
        public static GameObject Primitiva(PrimitiveType tipo, Transform padre, Vector3 posLocal,
            Vector3 escala, Material m, bool colision = true, Quaternion? rot = null)
        {
            var go = GameObject.CreatePrimitive(tipo);
            go.transform.SetParent(padre, false);
            go.transform.localPosition = posLocal;
            go.transform.localScale = escala;
            go.transform.localRotation = rot ?? Quaternion.identity;
            go.GetComponent<Renderer>().sharedMaterial = m;
            // Object.Destroy takes effect at the end of the frame, so the collider still exists
            // for the rest of this frame.
            if (!colision) Object.Destroy(go.GetComponent<Collider>());
            return go;
        }

        public static GameObject Cubo(Transform padre, Vector3 pos, Vector3 escala, Material m,
            bool colision = true, Quaternion? rot = null)
        { return Primitiva(PrimitiveType.Cube, padre, pos, escala, m, colision, rot); }

        /// El cilindro parte de dos metros de alto y uno de diámetro: escala por tamaño.
        public static GameObject Cilindro(Transform padre, Vector3 pos, float radio, float alto,
            Material m, bool colision = true)
        {
            // Unity's cylinder is 2 units tall and 1 wide, so the y scale is alto/2 and x and z
            // are 2·radio. The centre is raised by half the height so pos marks the base. For
            // example, radio 0.5 and alto 3 give scale (1, 1.5, 1) with the centre 1.5 above pos.
            return Primitiva(PrimitiveType.Cylinder, padre, pos + Vector3.up * alto * 0.5f,
                new Vector3(radio * 2f, alto * 0.5f, radio * 2f), m, colision);
        }

        /// Una malla dada sobre su propio objeto.
        public static GameObject Objeto(string nombre, Transform padre, Mesh malla, params Material[] mats)
        {
            var go = new GameObject(nombre);
            go.transform.SetParent(padre, false);
            go.AddComponent<MeshFilter>().sharedMesh = malla;
            go.AddComponent<MeshRenderer>().sharedMaterials = mats; // sharedMaterials: evita instanciar los materiales
            return go;
        }

        /// Rotación que deja lo de adentro mirando hacia "hacia" en el plano horizontal.
        public static Quaternion MirandoA(Vector3 desde, Vector3 hacia)
        {
            // The direction runs from hacia to desde with y removed, so the forward axis points
            // away from hacia and local −Z faces it. When both points are within 0.001
            // horizontally, it returns identity so LookRotation never gets a zero vector.
            var d = desde - hacia; d.y = 0f;
            return d.sqrMagnitude < 1e-6f ? Quaternion.identity : Quaternion.LookRotation(d.normalized, Vector3.up);
        }

        /// <summary>
        /// t 0 leaves c as it is and t 1 gives white; Color.Lerp clamps t to that range.
        /// </summary>
        public static Color Aclarar(Color c, float t) { return Color.Lerp(c, Color.white, t); }
    }
}
