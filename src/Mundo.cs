/*
 * Builds the park around the stops: the grass ground under the whole path, the tiled path with
 * its darker edge along the rail, the trees, the sun and the navigation mesh. Suelo runs first and
 * starts a new world, so it empties the tree list and the occupied spots of any earlier build.
 * Ocupar marks spots that the trees must leave free (the door, the map board, every stop centre).
 * Arboles then scatters the park trees with a fixed seed, off the path, the stops, those spots and
 * the trees already standing, such as the rings that ArbolesAlrededor plants around a grove. Every
 * tree appends its trunk base and size to ArbolesPos, which the grove eyes and the hiding game
 * read. Navegacion runs last, once every collider of the world exists.
 */
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

namespace Paseo
{
    /// El parque: el pasto, el camino de baldosas, los árboles, el sol y la malla por
    /// donde se camina.
    public static class Mundo
    {
        // El camino: ancho, altura sobre el pasto y su borde más oscuro a cada lado.
        // Queda por debajo de la avenida (0.045), la plaza (0.06) y la marca (0.075).
        const float AnchoCamino = 2.4f, AlturaCamino = 0.03f;
        const float AnchoBorde = 0.18f, AlturaBorde = 0.015f;
        /// <summary>Meters of grass beyond the path's extent on every side.</summary>
        const float MargenSuelo = 60f;

        // Dónde no va un árbol: distancia mínima del tronco al eje del camino, al borde
        // de una parada y a un lugar ocupado.
        const float LibreCamino = 3.5f, LibreParada = 3.5f, LibreOcupado = 4.5f;
        /// <summary>
        /// Park trees stand at most this far from the path, at least Separacion apart from any
        /// other tree, and come from a fixed number of tries with a fixed seed.
        /// </summary>
        const float Banda = 35f, Separacion = 7f;
        const int Intentos = 2500, Semilla = 5417;
        /// <summary>Grass (area 0) costs this much per meter; the tiles (area 4) keep cost 1.</summary>
        const float CostoPasto = 3f;

        // Las copas, de un verde u otro.
        static readonly Color[] Verdes =
        {
            new Color(0.30f, 0.55f, 0.24f), new Color(0.24f, 0.47f, 0.22f),
            new Color(0.38f, 0.60f, 0.27f), new Color(0.21f, 0.42f, 0.26f),
        };

        /// <summary>
        /// Every tree's trunk base and size, in the order the trees were made. The eyes sit on
        /// the trunk at 0.8 to 1.2 times alto, with radius 0.2 times alto, and a hidden sticker
        /// goes 1.7 times alto up, at the rim of the crown.
        /// </summary>
        public static readonly List<(Vector3 pos, float alto)> ArbolesPos = new List<(Vector3 pos, float alto)>();

        // Lugares que los árboles dejan libres.
        static readonly List<Vector3> ocupados = new List<Vector3>();

        public static void Ocupar(Vector3 p) { ocupados.Add(p); }

        /// <summary>
        /// The grass: one flat slab at y = 0 covering the path's extent plus MargenSuelo, with a
        /// mesh collider so clicks and the navigation find it. It reads the path from Arranque,
        /// which is built before the ground.
        /// </summary>
        public static void Suelo(Transform mundo, Texture2D pasto, Materiales mat)
        {
            // Un mundo nuevo: nada de los árboles ni de los lugares de uno anterior.
            ArbolesPos.Clear();
            ocupados.Clear();

            var camino = Arranque.Camino;
            Caja(camino, out float x0, out float x1, out float z0, out float z1);
            float ancho = x1 - x0 + 2 * MargenSuelo, largo = z1 - z0 + 2 * MargenSuelo;
            var suelo = Formas.Objeto("pasto", mundo, Malla.Losa(ancho, largo, 4f, 30f),
                mat.Repetida(pasto, Color.white, 0.05f));
            suelo.transform.position = new Vector3((x0 + x1) * 0.5f, 0f, (z0 + z1) * 0.5f);
            // Sin modificador: el pasto es el área 0, la que camina cualquiera.
            suelo.AddComponent<MeshCollider>().sharedMesh = suelo.GetComponent<MeshFilter>().sharedMesh;
        }

        /// El camino de baldosas a lo largo del riel, y debajo su borde, apenas más
        /// ancho y más bajo, para que se lea como un cordón.
        public static void Camino(Transform mundo, Camino camino, Texture2D baldosa, Materiales mat)
        {
            Formas.Objeto("borde-del-camino", mundo,
                Malla.Cinta(camino, AnchoCamino + 2 * AnchoBorde, AlturaBorde, 2f),
                mat.Color(new Color(0.52f, 0.40f, 0.33f), 0.1f));
            var cinta = Formas.Objeto("camino", mundo, Malla.Cinta(camino, AnchoCamino, AlturaCamino, 2f),
                mat.Repetida(baldosa, new Color(0.95f, 0.80f, 0.66f), 0.1f));
            // Solo la cinta cuenta para caminar, como baldosa (área 4); el borde es de adorno.
            Parada.Pisable(cinta);
        }

        // El recorrido muestreado cada dos metros alcanza para la caja.
        private static void Caja(Camino camino, out float x0, out float x1, out float z0, out float z1)
        {
            var p0 = camino.Posicion(0);
            x0 = x1 = p0.x; z0 = z1 = p0.z;
            for (float d = 0; d < camino.Largo; d += 2f)
            {
                var p = camino.Posicion(d);
                x0 = Mathf.Min(x0, p.x); x1 = Mathf.Max(x1, p.x);
                z0 = Mathf.Min(z0, p.z); z1 = Mathf.Max(z1, p.z);
            }
        }

        /// <summary>
        /// Scatters the park trees as direct children of the world. Candidates fall in the path's
        /// extent widened by Banda, and one is kept when its trunk is between LibreCamino and
        /// Banda from the path, LibreParada beyond every stop's radius, LibreOcupado from every
        /// occupied spot and Separacion from every tree already made. The seed is fixed, so the
        /// same path and stops give the same park.
        /// </summary>
        public static void Arboles(Transform mundo, Camino camino, List<Parada> paradas, Materiales mat)
        {
            var azar = new System.Random(Semilla);
            Caja(camino, out float x0, out float x1, out float z0, out float z1);
            for (int i = 0; i < Intentos; i++)
            {
                // Se sortean los tres números siempre, sirva o no el lugar, para que la
                // secuencia no dependa de qué se descartó.
                var c = new Vector3(Mathf.Lerp(x0 - Banda, x1 + Banda, (float)azar.NextDouble()), 0f,
                                    Mathf.Lerp(z0 - Banda, z1 + Banda, (float)azar.NextDouble()));
                float alto = 1.5f + (float)azar.NextDouble() * 0.8f;
                if (!Libre(c, Separacion)) continue;
                bool sirve = true;
                foreach (var parada in paradas)
                    sirve &= Horizontal(c, parada.Centro) >= parada.Radio + LibreParada;
                if (!sirve) continue;
                // Lo más caro al final: la distancia al camino recorre su tabla.
                float dc = camino.DistanciaAlCamino(c);
                if (dc < LibreCamino || dc > Banda) continue;
                Arbol(mundo, c, alto, mat, azar);
            }
        }

        /// <summary>
        /// A ring of n trees between rMin and rMax around centro, evenly spread over the circle
        /// except for 60° on each side of the path side, which is -izq, so the grove stays open
        /// toward the path. Each tree's angle and radius wander a little by azar. A tree that
        /// would still fall within LibreCamino of the path, or near an occupied spot, is left
        /// out, so the ring may hold fewer than n.
        /// </summary>
        public static void ArbolesAlrededor(Transform padre, Vector3 centro, float rMin, float rMax, int n,
            Vector3 izq, Materiales mat, System.Random azar)
        {
            var haciaCamino = -izq;
            const float abierto = 60f;
            float paso = (360f - 2f * abierto) / n;
            for (int i = 0; i < n; i++)
            {
                float ang = abierto + paso * (i + 0.5f) + ((float)azar.NextDouble() - 0.5f) * paso * 0.6f;
                float r = Mathf.Lerp(rMin, rMax, (float)azar.NextDouble());
                float alto = 1.6f + (float)azar.NextDouble() * 0.5f;
                var c = centro + Quaternion.Euler(0f, ang, 0f) * haciaCamino * r;
                if (Arranque.Camino.DistanciaAlCamino(c) < LibreCamino) continue;
                if (!Libre(c, 0f)) continue;
                Arbol(padre, c, alto, mat, azar);
            }
        }

        /// El sol: una luz direccional, baja y de costado, con sombras suaves.
        public static void Luz(Transform mundo)
        {
            var sol = new GameObject("sol").AddComponent<Light>();
            sol.transform.SetParent(mundo, false);
            sol.transform.rotation = Quaternion.Euler(48f, -35f, 0f);
            sol.type = LightType.Directional;
            sol.color = new Color(1f, 0.96f, 0.88f);
            sol.intensity = 1.15f;
            sol.shadows = LightShadows.Soft;
        }

        /// <summary>
        /// Builds the navigation mesh from the colliders under the world: the grass is area 0
        /// and the tiles are area 4 through their NavMeshModifier. Grass then costs CostoPasto,
        /// so paths keep to the tiles unless the grass saves a good stretch.
        /// </summary>
        public static void Navegacion(GameObject mundo)
        {
            var superficie = mundo.AddComponent<NavMeshSurface>();
            superficie.useGeometry = NavMeshCollectGeometry.PhysicsColliders;
            superficie.BuildNavMesh();
            NavMesh.SetAreaCost(0, CostoPasto);
        }

        /// Un árbol: el tronco con su colisión y dos copas sin ella, para que los clics
        /// pasen entre las hojas. El radio del tronco es 0.2 del tamaño, el de los ojos.
        static void Arbol(Transform padre, Vector3 pos, float alto, Materiales mat, System.Random azar)
        {
            var arbol = new GameObject("arbol").transform;
            arbol.SetParent(padre, false);
            arbol.position = pos;
            arbol.rotation = Quaternion.Euler(0f, (float)azar.NextDouble() * 360f, 0f);
            var verde = Verdes[azar.Next(Verdes.Length)];
            float corrido = ((float)azar.NextDouble() - 0.5f) * 0.3f * alto;

            Formas.Cilindro(arbol, Vector3.zero, 0.2f * alto, 1.9f * alto,
                mat.Color(new Color(0.42f, 0.30f, 0.20f), 0.1f));
            // La copa grande va de 1.45 a 2.85 veces el tamaño: los ojos (hasta 1.2 y
            // medio ojo) quedan en el tronco y el sticker escondido (1.7 arriba, 1.1 afuera)
            // justo en el borde de las hojas.
            Formas.Primitiva(PrimitiveType.Sphere, arbol, new Vector3(0f, 2.15f * alto, 0f),
                new Vector3(2.2f, 1.4f, 2.2f) * alto, mat.Color(verde, 0.15f), false);
            Formas.Primitiva(PrimitiveType.Sphere, arbol, new Vector3(corrido, 2.65f * alto, -corrido),
                Vector3.one * 1.4f * alto, mat.Color(Formas.Aclarar(verde, 0.12f), 0.15f), false);
            ArbolesPos.Add((pos, alto));
        }

        /// <summary>
        /// True when p is LibreOcupado from every occupied spot and, with separacion above zero,
        /// that far from every tree already made.
        /// </summary>
        static bool Libre(Vector3 p, float separacion)
        {
            foreach (var o in ocupados)
                if (Horizontal(p, o) < LibreOcupado) return false;
            if (separacion > 0f)
                foreach (var a in ArbolesPos)
                    if (Horizontal(p, a.pos) < separacion) return false;
            return true;
        }

        // Distancia en el plano del suelo.
        static float Horizontal(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }
    }
}
