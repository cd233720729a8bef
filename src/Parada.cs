/*
 * Builds one exhibition stop beside the path and, for stops with a turning display, turns it every
 * frame. Armar must run first. It anchors the stop on the path (Distancia, Punto, dir, izq) and
 * places the plaza centre to one side. It then lays floor, marker and sign and hands off, by
 * Datos.tipo, to one style builder. Each builder creates pieces through Nueva and a reading stand
 * per piece through Atril. Builders leave state behind (giratorio, centroGiro, frente, yawFrente,
 * cartelaCompartida, the tend* fields) that AgregarFoto, PoseDeInspeccion and Update read later.
 * EmpezarInspeccion sets enFoco, which makes Update steer the turntable instead of spinning it
 * freely.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Paseo {

    public class Parada : MonoBehaviour {
        public ParadaDatos Datos { get; private set; }
        public int Numero { get; private set; }
        /// <summary>
        /// Filled in creation order by Nueva, and each piece's Indice is its position here. On the
        /// pedestal, index 0 is the body on the turntable, and Update and PoseDeInspeccion treat it
        /// specially.
        /// </summary>
        public readonly List<Pieza> Piezas = new List<Pieza>();

        public Pieza Sorpresa;
        public string AccionTexto;
        public Action Accion;
        public Vector3 PuntoAccion;

        /// <summary>
        /// La pieza que "llega": la sorpresa del tendedero si la hay; si no, la primera de la parada.
        /// </summary>
        public Pieza Llegada => Sorpresa != null ? Sorpresa : Piezas.Count > 0 ? Piezas[0] : null;

        /// <summary>
        /// Path parameter nearest to the catalog node; Punto, dir and izq are all sampled at this
        /// value.
        /// </summary>
        public float Distancia { get; private set; }
        public Vector3 Punto { get; private set; }
        public Vector3 Centro { get; private set; }
        public float Radio { get; private set; }
        public Color Color { get; private set; }
        /// <summary>
        /// Path direction and path-left at the stop; almost every placement is built from these two
        /// axes.
        /// </summary>
        private Vector3 dir, izq;
        /// <summary>
        /// Sign of the separation: 1 for zero or positive, -1 for negative, so the sign post stands
        /// on the same side as the plaza.
        /// </summary>
        private float lado = 1;

        private Materiales mat;
        private Dictionary<string, TexturasPieza> texturas;
        private System.Random azar;
        private Transform giratorio;          // plato y pedestal: lo que gira
        private Vector3 centroGiro, frente;   // frente: dirección del plato hacia el camino
        /// <summary>
        /// yawGiro is the turntable's current yaw, velGiro the velocity SmoothDampAngle keeps
        /// between frames, giroLibre the free spin in degrees per second (14 on the pedestal, 10 on
        /// the plate), and yawFrente the pedestal yaw that faces the path.
        /// </summary>
        private float yawGiro, velGiro, giroLibre, yawFrente, radioPlato;
        /// <summary>
        /// Piece under inspection, or null; set and cleared only by EmpezarInspeccion and
        /// TerminarInspeccion.
        /// </summary>
        private Pieza enFoco;
        private Material cartelaCompartida;   // el plato usa una sola cartela para todas sus piezas
        /// <summary>
        /// Piece whose label is on the shared material now, so the texture is reassigned only when
        /// the front piece changes.
        /// </summary>
        private Pieza enCartela;
        /// <summary>
        /// Time of the next front-piece check; Update advances it in 0.25 s steps to avoid scanning
        /// every frame.
        /// </summary>
        private float proximaRevision;
        public bool EsJuegos => Datos.tipo == "juegos";
        public bool Cerrada => Datos.Cerrada;
        public SalaCerrada Sala { get; private set; }
        public Tendal Tendal { get; private set; }
        public bool EsPlato => Datos.tipo == "plato";
        private Texture2D ojos;
        private Vector3 tendLinea;     // pie de los mástiles del tendal
        private float tendMitad;       // medio ancho del tendal
        private Quaternion tendRot;    // rotación fija de las fotos
        /// <summary>
        /// Kept from Tendedero so AgregarFoto can build the new bay with the same materials.
        /// </summary>
        private Material tendMadera, tendAlambre, tendBroche;

        /// <summary>
        /// Must run once before anything else. Every piece id in d.piezas needs an entry in tex,
        /// because Nueva and Atril index the dictionary directly and a missing key throws.
        /// </summary>
        public void Armar(ParadaDatos d, int numero, Camino camino, Dictionary<string, TexturasPieza> tex, Materiales materiales, Texture2D cartel, Texture2D baldosa, Texture2D ojos = null, Texture2D valla = null) {
            this.ojos = ojos;
            Datos = d;
            Numero = numero;
            mat = materiales;
            texturas = tex;
            // Seeding from the stop number makes each stop's random sequence repeatable, so grove
            // positions, tilts and trees come out the same on every run.
            azar = new System.Random(numero * 7919);
            Color = Archivos.ColorHex(d.color, Color.white);

            // The node index is clamped into the catalog path, so an out-of-range nudo uses the
            // first or last node; the node's height is dropped before searching.
            var a = Arranque.Catalogo.camino[Mathf.Clamp(d.nudo, 0, Arranque.Catalogo.camino.Length - 1)];
            Distancia = camino.DistanciaMasCercana(new Vector3(a.x, 0, a.z));
            Punto = camino.Posicion(Distancia);
            dir = camino.Direccion(Distancia);
            izq = camino.Izquierda(Distancia);
            // A nonzero separacion from the data wins, so zero always means the default: grove
            // 8.5, banners 0 (centred on the path), everything else 7.
            float separacion = d.separacion != 0 ? d.separacion : d.tipo == "bosque" ? 8.5f : d.tipo == "estandartes" ? 0 : 7;
            Radio = d.radio > 0 ? d.radio : d.tipo == "bosque" ? 7.5f : 6.6f;
            // A negative separation flips the plaza to the right: separacion -7 gives lado -1 and
            // Centro = Punto - izq * 7.
            lado = separacion < 0 ? -1 : 1;
            Centro = Punto + izq * separacion;

            // Banners lay their own avenue, the grove its own islet, and closed stops build their
            // own room, so only the other styles get the round plaza.
            if (d.tipo != "estandartes" && d.tipo != "bosque" && !d.Cerrada) Piso(Centro, Radio, baldosa);
            Marca();
            Cartel(cartel);

            // The default branch builds a clothesline for "tendedero" and for any unknown type;
            // "juegos" builds nothing beyond floor, marker and sign.
            switch (d.tipo) {
                case "estandartes":    Estandartes(baldosa); break;
                case "pedestal":       Pedestal(); break;
                case "cuadros":        Cuadros(); break;
                case "bosque":         Bosque(baldosa); break;
                case "plato":          Plato(); break;
                case "montaje":
                case "remodelacion":   Sala = SalaCerrada.Armar(this, d, Punto, Centro, mat, valla); break;
                case "juegos":         break;
                default:               Tendedero(); break;
            }
            // Indice can only be set after the builder finishes, since it is the final position in
            // Piezas; pieces added later by AgregarFoto set their own.
            for (int i = 0; i < Piezas.Count; i++) { Piezas[i].Parada = this; Piezas[i].Indice = i; }
        }

        // ---------- cimientos ----------

        private void Piso(Vector3 centro, float radio, Texture2D baldosa) {
            // The rim disc is 0.18 wider and sits lower (0.045 against 0.06), so it shows only as
            // a darker ring around the plaza.
            var borde = Formas.Objeto("borde", transform, Malla.Disco(radio + 0.18f, 2, 64),
                mat.Color(Color.Lerp(Color, Formas.Tinta, 0.35f), 0.1f));
            borde.transform.position = centro + Vector3.up * 0.045f;
            var piso = Formas.Objeto("plaza", transform, Malla.Disco(radio, 2, 64), mat.Repetida(baldosa, Formas.Aclarar(Color, 0.45f), 0.1f));
            piso.transform.position = centro + Vector3.up * 0.06f;
            Pisable(piso);
        }

        /// <summary>
        /// Gives the floor a MeshCollider from its own mesh and a NavMeshModifier that overrides
        /// its area with index 4. The object must already have a MeshFilter with a mesh, or the
        /// first line fails.
        /// </summary>
        public static void Pisable(GameObject piso) {
            piso.AddComponent<MeshCollider>().sharedMesh = piso.GetComponent<MeshFilter>().sharedMesh;
            var mod = piso.AddComponent<Unity.AI.Navigation.NavMeshModifier>();
            mod.overrideArea = true;
            mod.area = 4;
        }

        private void Marca() {
            var marca = Formas.Objeto("marca", transform, Malla.Disco(0.42f, 1, 40), mat.Color(Formas.Rojo, 0.3f));
            // At 0.075 the marker sits above the plaza (0.06) and the avenue (0.045), so it is
            // never hidden by them.
            marca.transform.position = Punto + Vector3.up * 0.075f;
        }

        private void Cartel(Texture2D tex) {
            // The sign stands 5 m back along the path from the marker (2.5 m ahead for "juegos")
            // and 2.4 m toward the plaza side; with lado -1 it moves to the right.
            Vector3 pos = Punto - dir * (EsJuegos ? -2.5f : 5) + izq * lado * 2.4f;
            var g = new GameObject("cartel").transform;
            g.SetParent(transform, false);
            g.position = pos;
            // Faces a point behind along the path and away from the plaza side, so it reads toward
            // visitors arriving.
            g.rotation = Formas.MirandoA(pos, pos - dir * 10 - izq * lado * 4);
            var oscuro = mat.Color(Formas.Tinta, 0.3f);
            Formas.Cubo(g, new Vector3(-0.7f, 1.05f, 0.03f), new Vector3(0.07f, 2.1f, 0.07f), oscuro);
            Formas.Cubo(g, new Vector3(0.7f, 1.05f, 0.03f), new Vector3(0.07f, 2.1f, 0.07f), oscuro);
            // The dark board is 1.66 by 0.86 and the picture plane 1.6 by 0.8, which leaves a 3 cm
            // border around the sign.
            Formas.Cubo(g, new Vector3(0, 1.62f, 0.03f), new Vector3(1.66f, 0.86f, 0.05f), oscuro, false);
            var frente = Formas.Objeto("frente", g, Malla.Plano(1.6f, 0.8f), mat.Textura(tex, false, 0.25f));
            frente.transform.localPosition = new Vector3(0, 1.62f, 0);
        }

        /// <summary>
        /// Atril negro mirando al lector, con la cartela de la pieza encima. Deja en la pieza su atril y su punto de lectura;
        /// sin pieza, la cartela queda como compartida.
        /// </summary>
        private Transform Atril(Pieza p, Vector3 posSuelo, Vector3 lector, float escala = 1f, Texture2D cartela = null) {
            // With p null, a cartela texture must be passed, because the label lookup otherwise
            // goes through p.Datos.
            var raiz = new GameObject("atril-" + (p != null ? p.Datos.id : "compartido")).transform;
            raiz.SetParent(transform, false);
            raiz.position = posSuelo;
            // The whole stand turns to the reader point, so the tilted plate below always leans
            // toward whoever reads it.
            raiz.rotation = Formas.MirandoA(posSuelo, lector);
            var negro = mat.Color(new Color(0.2f, 0.19f, 0.21f), 0.35f);
            float alto = 0.92f;                                                 // al pecho
            Formas.Cubo(raiz, new Vector3(0, alto * 0.5f, 0), new Vector3(0.06f, alto, 0.06f), negro);
            Formas.Cubo(raiz, new Vector3(0, 0.015f, 0), new Vector3(0.32f, 0.03f, 0.32f), negro, false);
            var placa = new GameObject("placa").transform;
            placa.SetParent(raiz, false);
            placa.localPosition = new Vector3(0, alto + 0.08f, 0);
            placa.localRotation = Quaternion.Euler(50, 0, 0);                   // hacia arriba, hacia el que lee
            // escala shrinks only the plate and label, not the post; the clothesline passes 0.86.
            placa.localScale = Vector3.one * escala;
            Formas.Cubo(placa, new Vector3(0, 0, 0.013f), new Vector3(0.5f, 0.31f, 0.025f), negro, false);  // marco
            // An explicit texture overrides the piece's own label; the plate uses this to start on
            // its first piece.
            var matCartela = this.mat.Textura(cartela != null ? cartela : texturas[p.Datos.id].cartela, true, 0.15f);
            var carta = Formas.Objeto("cartela", placa, Malla.Plano(0.46f, 0.27f, 0.5f, 0.5f, false), matCartela);
            carta.transform.localPosition = new Vector3(0, 0, -0.001f);
            if (p != null) {
                p.Atril = raiz;
                // The reading point lies 0.8 m from the stand toward the reader, on the flat: a
                // stand at (0,0,0) with reader (0,1,5) gives (0,0,0.8).
                var hacia = lector - posSuelo; hacia.y = 0;
                p.PuntoDeLectura = posSuelo + hacia.normalized * 0.8f;
            } else cartelaCompartida = matCartela;
            return raiz;
        }

        /// <summary>
        /// Sets the world pose after creation and appends to Piezas. The order of Nueva calls
        /// therefore fixes every piece's Indice, and d.id must have an entry in texturas.
        /// </summary>
        private Pieza Nueva(PiezaDatos d, Estilo estilo, float alto, float espesor, Transform padre, Vector3 pos, Quaternion rot, bool cuelga = false) {
            var p = Pieza.Crear(d, texturas[d.id], estilo, alto, espesor, cuelga, padre, mat);
            p.transform.position = pos;
            p.transform.rotation = rot;
            Piezas.Add(p);
            return p;
        }

        // ---------- estilos ----------

        /// <summary>Mástiles con estandartes a los dos lados de una avenida.</summary>
        private void Estandartes(Texture2D baldosa) {
            var faja = Formas.Objeto("avenida", transform, Malla.Losa(8.6f, 17, 2.0f, 30), mat.Repetida(baldosa, Formas.Aclarar(Color, 0.5f), 0.1f));
            faja.transform.position = Punto + Vector3.up * 0.045f;
            // The avenue slab is centred on the marker and turned to run along the path.
            faja.transform.rotation = Quaternion.LookRotation(dir);
            Pisable(faja);
            var negro = mat.Color(new Color(0.16f, 0.16f, 0.18f), 0.6f);
            var dorado = mat.Color(new Color(0.85f, 0.66f, 0.25f), 0.7f);
            // Datos.piezas index i must equal the index in Piezas, because the stand below takes
            // Piezas[i]; this holds since nothing else adds pieces before this loop.
            for (int i = 0; i < Datos.piezas.Length; i++) {
                // Pieces go in pairs: pair 0 at -5.5 m along the path, pair 1 at the marker, and
                // every later pair at +5.5. For example, i = 3 is pair 1, on the right side.
                float along = (i / 2) == 1 ? 0 : (i / 2) == 0 ? -5.5f : 5.5f;
                float lados = i % 2 == 0 ? 1 : -1;
                Vector3 poste = Punto + dir * along + izq * lados * 3.3f;
                // Each banner turns toward a point 3 m behind its mast along the path.
                Vector3 hacia = Punto + dir * (along - 3);
                Quaternion rot = Formas.MirandoA(poste, hacia);
                Formas.Cilindro(transform, poste, 0.055f, 3.75f, negro);
                Formas.Primitiva(PrimitiveType.Sphere, transform, poste + Vector3.up * 3.81f, Vector3.one * 0.13f, dorado, false);
                Formas.Cubo(transform, poste + rot * new Vector3(0.55f, 0, 0) + Vector3.up * 3.48f, new Vector3(1.18f, 0.05f, 0.05f), negro, false, rot);
                Vector3 pos = poste + rot * new Vector3(0.56f, 0, 0) + Vector3.up * 3.45f;
                var p = Nueva(Datos.piezas[i], Estilo.Estandarte, 1.5f, 0.02f, transform, pos, rot);
                if (Sonido.Instancia != null) Sonido.Instancia.Flamear(p.transform);
                // el atril, un metro por delante del mástil y a un costado
                Vector3 haciaLector = rot * Vector3.back;
                Vector3 delante = poste + haciaLector * 1f + rot * Vector3.right * 1.05f;
                Atril(Piezas[i], delante, delante + haciaLector * 2f);
            }
        }

        private void Pedestal() {
            var cemento = mat.Color(new Color(0.92f, 0.91f, 0.89f), 0.15f);
            // The column stands 3 m from the plaza centre toward the path; with the default
            // separation 7 that is 4 m from the marker.
            Vector3 baseP = Centro - izq * 3;
            Formas.Cilindro(transform, baseP, 0.6f, 0.9f, cemento);
            Formas.Cilindro(transform, baseP + Vector3.up * 0.9f, 0.66f, 0.04f, mat.Color(Formas.Tinta, 0.4f), false);

            giratorio = new GameObject("giratorio").transform;
            giratorio.SetParent(transform, false);
            // The turning pivot is the top of the 0.9 column plus its 0.04 cap.
            centroGiro = baseP + Vector3.up * (0.9f + 0.04f);
            giratorio.position = centroGiro;
            // Starts facing the marker and spins freely at 14 degrees per second until a piece is
            // inspected.
            yawFrente = Formas.MirandoA(baseP, Punto).eulerAngles.y;
            yawGiro = yawFrente;
            giroLibre = 14;
            giratorio.rotation = Quaternion.Euler(0, yawGiro, 0);
            // The first piece is parented to the turntable, so it turns with it; the stop needs at
            // least one piece.
            var cuerpo = Nueva(Datos.piezas[0], Estilo.Cuerpo, 1.75f, 0.16f, giratorio, centroGiro, giratorio.rotation);
            // el atril va hacia el camino y a un costado del pedestal
            Vector3 haciaCamino = (Punto - baseP).normalized;
            Atril(cuerpo, baseP + haciaCamino * 1.5f - Vector3.Cross(Vector3.up, haciaCamino) * 1.1f, Punto);

            // hasta dos piezas de monumento, a los lados del pedestal
            var micro = new System.Collections.Generic.List<PiezaDatos>();
            int lados = 0;
            for (int i = 1; i < Datos.piezas.Length; i++) {
                // Only the first two pieces marked "monumento" get side plinths; later ones and
                // all other pieces keep their order and go to the arc.
                if (Datos.piezas[i].lugar != "monumento" || lados >= 2) { micro.Add(Datos.piezas[i]); continue; }
                // The first monument goes to one side (-1), the second to the other (+1).
                float lado = lados++ == 0 ? -1 : 1;
                // Each side plinth sits 3.8 m to the side of the column and 0.6 m behind it, away
                // from the path.
                Vector3 fp = baseP + Vector3.Cross(Vector3.up, haciaCamino) * lado * 3.8f - haciaCamino * 0.6f;
                Quaternion rotF = Formas.MirandoA(fp, Punto);
                Formas.Cubo(transform, fp + Vector3.up * 0.55f, new Vector3(0.9f, 1.1f, 0.6f), cemento, true, rotF);
                Formas.Cubo(transform, fp + Vector3.up * 1.12f, new Vector3(1, 0.04f, 0.7f), mat.Color(Formas.Tinta, 0.4f), false, rotF);
                var pp = Nueva(Datos.piezas[i], Estilo.Cuerpo, 1.25f, 0.14f, transform, fp + Vector3.up * 1.14f, rotF);
                Vector3 h = (Punto - fp).normalized;
                Atril(pp, fp + h * 1.25f + Vector3.Cross(Vector3.up, h) * 0.75f * lado, Punto);
            }

            // el resto, en arco frente al lector
            int n = micro.Count;
            // Arc pieces face a reading point 1.5 m from the plaza centre toward the path.
            Vector3 lector = Centro - izq * 1.5f;
            for (int i = 0; i < n; i++) {
                // The arc is spread evenly from -84 to +84 degrees: three pieces sit at -84, 0 and
                // 84, a single piece at 0, and none skips the loop.
                float ang = n == 1 ? 0 : -84 + i * 168f / (n - 1);
                Vector3 p = Centro + Quaternion.Euler(0, ang, 0) * (izq * 4.3f);
                Formas.Cubo(transform, p + Vector3.up * 0.3f, new Vector3(0.5f, 0.6f, 0.32f), cemento, true, Formas.MirandoA(p, lector));
                var pp = Nueva(micro[i], Estilo.Lamina, 0.78f, 0.03f, transform, p + Vector3.up * 0.6f, Formas.MirandoA(p, lector));
                Vector3 h = (lector - p).normalized;
                Atril(pp, p + h * 0.95f + Vector3.Cross(Vector3.up, h) * 0.42f, lector);
            }
        }

        /// <summary>De frente: caballetes con lienzo; si el trabajo trae su fondo, marco de madera primero.</summary>
        private void Cuadros() {
            var madera = mat.Color(new Color(0.55f, 0.4f, 0.26f), 0.25f);
            int n = Datos.piezas.Length;
            // The layout choice reads the fondo field of the data. The per-piece branch below
            // reads the loaded fondo texture. One framed piece widens the arc for all of them.
            bool hayMarcos = Array.Exists(Datos.piezas, d => !string.IsNullOrEmpty(d.fondo));
            Vector3 lector = Centro - izq * 1.2f;  // punto desde donde se mira
            for (int i = 0; i < n; i++) {
                // Framed layouts use ±68 degrees at radius 4.3, plain ones ±60 at 3.4. Four plain
                // pieces sit at -60, -20, 20 and 60.
                float ang = n == 1 ? 0 : hayMarcos ? -68 + i * 136f / (n - 1) : -60 + i * 120f / (n - 1);
                Vector3 p = Centro + Quaternion.Euler(0, ang, 0) * (izq * (hayMarcos ? 4.3f : 3.4f));
                Quaternion face = Formas.MirandoA(p, lector);
                var caballete = new GameObject("caballete").transform;
                caballete.SetParent(transform, false);
                caballete.position = p;
                caballete.rotation = face;
                // Two front legs splay outward by ±4 degrees, the back leg leans 22 degrees, and
                // the cross bar at 0.84 is the ledge the canvas rests on.
                Formas.Cubo(caballete, new Vector3(-0.33f, 0.98f, 0.04f), new Vector3(0.045f, 1.98f, 0.045f), madera, true, Quaternion.Euler(8, 0, -4));
                Formas.Cubo(caballete, new Vector3(0.33f, 0.98f, 0.04f), new Vector3(0.045f, 1.98f, 0.045f), madera, true, Quaternion.Euler(8, 0, 4));
                Formas.Cubo(caballete, new Vector3(0, 0.85f, 0.42f), new Vector3(0.045f, 1.8f, 0.045f), madera, true, Quaternion.Euler(-22, 0, 0));
                Formas.Cubo(caballete, new Vector3(0, 0.84f, -0.05f), new Vector3(0.92f, 0.04f, 0.13f), madera, false);

                Vector3 aLector = (lector - p).normalized;
                var fondo = texturas[Datos.piezas[i].id].fondo;
                // Without a background texture, the piece itself is the canvas, tilted 8 degrees
                // like the easel.
                if (fondo == null) {
                    // sin fondo: el lienzo directo sobre el caballete
                    var pieza = Nueva(Datos.piezas[i], Estilo.Cuadro, 0.78f, 0.004f, transform,
                        p + Vector3.up * 0.86f + face * new Vector3(0, 0, -0.04f), face * Quaternion.Euler(8, 0, 0));
                    Atril(pieza, p + aLector * 1.15f + Vector3.Cross(Vector3.up, aLector) * 0.8f, lector);
                    continue;
                }
                var marco = new GameObject("cuadro-con-hueco").transform;
                marco.SetParent(caballete, false);
                marco.localPosition = new Vector3(0, 0.86f, -0.04f);
                marco.localRotation = Quaternion.Euler(8, 0, 0);
                // The returned outer width places the standing piece just clear of the frame.
                float ancho = MarcoConFondo(marco, fondo, 0.95f);

                // y la pieza parada al lado del marco, girada hacia el lector
                Vector3 sObj = p + face * new Vector3(ancho * 0.5f + 0.75f, 0, -0.25f);
                // Turned 12 degrees so the standing piece angles in toward the reader.
                Quaternion rotObj = face * Quaternion.Euler(0, -12, 0);
                Formas.Cubo(transform, sObj + Vector3.up * 0.025f, new Vector3(0.55f, 0.05f, 0.35f), madera, true, rotObj);
                var obj = Nueva(Datos.piezas[i], Estilo.Cuerpo, 1.25f, 0.03f, transform, sObj + Vector3.up * 0.05f, rotObj);
                // A thin post 6 cm behind the standing piece, on its base.
                Formas.Cubo(transform, sObj + Vector3.up * 0.55f + rotObj * new Vector3(0, 0, 0.06f), new Vector3(0.03f, 1.0f, 0.03f), madera, false, rotObj);
                Atril(obj, p + aLector * 1.2f + Vector3.Cross(Vector3.up, aLector) * 0.9f, lector);
            }
        }

        /// <summary>Marco de madera con el fondo adentro. Devuelve el ancho exterior del marco.</summary>
        private float MarcoConFondo(Transform padre, Texture2D tex, float alto) {
            // Width keeps the texture's aspect ratio; Max(1, height) avoids dividing by zero. An
            // 800x600 texture at height 0.95 gives 1.267, and the method returns 1.387.
            float ancho = alto * tex.width / Mathf.Max(1, tex.height);
            var tela = Formas.Objeto("tela", padre, Malla.Plano(ancho, alto, 0.5f, 0, false), mat.Textura(tex, false, 0.2f));
            // The canvas sits 6 cm above the frame's bottom bar and 6 mm in front, so the bar does
            // not cover it.
            tela.transform.localPosition = new Vector3(0, 0.06f, -0.006f);
            var marco = mat.ColorLamina(new Color(0.3f, 0.21f, 0.15f), 0.45f);
            // Outer size adds 6 cm per side for the 6 cm bars built below.
            float an = ancho + 0.12f, al = alto + 0.12f;
            // Backing panel behind the canvas, 1 cm smaller than the outer frame so its edges stay
            // hidden behind the bars.
            Formas.Cubo(padre, new Vector3(0, al * 0.5f, 0.012f), new Vector3(an - 0.01f, al - 0.01f, 0.012f), mat.ColorLamina(new Color(0.69f, 0.55f, 0.37f), 0.05f), false);
            Formas.Cubo(padre, new Vector3(-an * 0.5f + 0.03f, al * 0.5f, 0), new Vector3(0.06f, al, 0.05f), marco, false);
            Formas.Cubo(padre, new Vector3(an * 0.5f - 0.03f, al * 0.5f, 0), new Vector3(0.06f, al, 0.05f), marco, false);
            Formas.Cubo(padre, new Vector3(0, al - 0.03f, 0), new Vector3(an, 0.06f, 0.05f), marco, false);
            Formas.Cubo(padre, new Vector3(0, 0.03f, 0), new Vector3(an, 0.06f, 0.05f), marco, false);
            return an;
        }

        /// <summary>Al azar y separadas entre ellas, lejos de la marca y del camino.</summary>
        private void Bosque(Texture2D baldosa) {
            // Small islet 2.6 m from the marker toward the grove, so the marker does not stand on
            // bare ground.
            Piso(Punto + izq * 2.6f, 1.9f, baldosa); // islote junto a la marca
            var pos = new System.Collections.Generic.List<Vector3>();
            // At most 2000 tries. If fewer spots than pieces are found, only pos.Count pieces are
            // built, taking them from the start of Datos.piezas.
            for (int t = 0; t < 2000 && pos.Count < Datos.piezas.Length; t++) {
                float a = (float)azar.NextDouble() * Mathf.PI * 2f;
                // The square root spreads samples evenly over the disc of radius 6.6 instead of
                // crowding the centre; Radio is not used here.
                float rr = Mathf.Sqrt((float)azar.NextDouble()) * 6.6f;
                Vector3 c = Centro + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * rr;
                // Rejects spots within 4 m of the marker or 3 m of the path.
                if (Vector3.Distance(c, Punto) < 4f || Arranque.Camino.DistanciaAlCamino(c) < 3f) continue;
                bool sirve = true;
                // A spot is kept only if it is at least 2.8 m from every spot already kept.
                foreach (var o in pos) sirve &= Vector3.Distance(o, c) >= 2.8f;
                if (sirve) pos.Add(c);
            }
            // las más cercanas a la marca, primero
            pos.Sort((x, y) => Vector3.Distance(x, Punto).CompareTo(Vector3.Distance(y, Punto)));

            var matBase = mat.Color(new Color(0.24f, 0.24f, 0.26f), 0.3f);
            for (int i = 0; i < pos.Count; i++) {
                var d = Datos.piezas[i];
                float alto = d.clase == "sticker" ? 2.1f : 1.45f;
                Vector3 p = pos[i];
                // Faces the marker with up to 20 degrees of random twist. Draws from the same
                // seeded sequence as the positions, so changing the sampling shifts every later
                // twist and tree.
                Quaternion rot = Formas.MirandoA(p, Punto) * Quaternion.Euler(0, (float)(azar.NextDouble() * 40 - 20), 0);
                var pieza = Nueva(d, Estilo.Cuerpo, alto, alto * 0.13f, transform, p + Vector3.up * 0.1f, rot);
                // The base is sized from the created piece's width, so it must come after Nueva.
                Formas.Cubo(transform, p + Vector3.up * 0.05f, new Vector3(pieza.Ancho * 0.7f, 0.1f, alto * 0.13f + 0.3f), matBase, true, rot);
                // el atril a un metro por delante de la pieza y a un costado, de frente al lector
                Vector3 haciaLector = rot * Vector3.back;
                Vector3 delante = p + haciaLector * 1.1f
                    + rot * Vector3.right * (pieza.Ancho * 0.5f + 0.35f);
                Atril(pieza, delante, delante + haciaLector * 2f);
            }
            // Counted before the trees are added, so the eye loop starts at this stop's entries
            // and gives eyes to every second one.
            int arbolesAntes = Mundo.ArbolesPos.Count;
            Mundo.ArbolesAlrededor(transform, Centro, 7.5f, 11f, 14, izq, mat, azar);
            var mirador = gameObject.AddComponent<Mirador>();
            // Built after all pieces exist, because it receives the finished list.
            mirador.Armar(this, Piezas);
            if (ojos != null) {
                var matOjos = mat.Textura(ojos, true, 0.3f);
                for (int i = arbolesAntes; i < Mundo.ArbolesPos.Count; i += 2)
                    mirador.AgregarOjos(Mundo.ArbolesPos[i].Item1, Mundo.ArbolesPos[i].Item2, matOjos);
            }

            // las piezas de fuego llevan su dragón
            foreach (var p in Piezas)
                if (p.Datos.efecto == "fuego") p.gameObject.AddComponent<Dragon>().Pieza = p;
        }

        private void Plato() {
            // The plate's column stands 2.2 m from the plaza centre toward the path.
            Vector3 baseP = Centro - izq * 2.2f;
            // frente is the flat unit direction from the column to the marker. Both the inspection
            // pose and the shared label look for the piece on this side.
            frente = (Punto - baseP); frente.y = 0; frente.Normalize();
            radioPlato = 1.55f;
            centroGiro = baseP + Vector3.up * 0.82f;
            Formas.Cilindro(transform, baseP, 0.45f, 0.82f, mat.Color(new Color(0.22f, 0.21f, 0.24f), 0.4f));
            giratorio = new GameObject("giratorio").transform;
            giratorio.SetParent(transform, false);
            giratorio.position = centroGiro;
            Formas.Cilindro(giratorio, Vector3.zero, 2.05f, 0.08f, mat.Color(new Color(0.97f, 0.96f, 0.94f), 0.5f));
            // Colored center disc slightly thicker (0.085 vs 0.08) so it shows on top of the white
            // plate.
            Formas.Cilindro(giratorio, Vector3.zero, 0.95f, 0.085f, mat.Color(Color, 0.4f), false); // disco de color al centro
            giroLibre = 10;

            int n = Datos.piezas.Length;
            var orden = new List<PiezaDatos>(Datos.piezas);
            if (Datos.azar) { // el plato revuelto cambia sus piezas de lugar en cada visita
                // Uses a clock seed instead of the stop's seeded generator, so the order changes
                // between runs. The swap loop is a Fisher–Yates shuffle. The order decides each
                // piece's slot, its Indice and the first label shown.
                var rnd = new System.Random(Environment.TickCount);
                for (int i = orden.Count - 1; i > 0; i--) { int j = rnd.Next(i + 1); (orden[i], orden[j]) = (orden[j], orden[i]); }
            }
            for (int i = 0; i < n; i++) {
                // Evenly spaced around the plate: five pieces sit 72 degrees apart.
                float ang = i * 360f / n;
                Vector3 r = Quaternion.Euler(0, ang, 0) * Vector3.forward;
                var pieza = Nueva(orden[i], Estilo.Lamina, 0.72f, 0.045f, giratorio, Vector3.zero, Quaternion.identity);
                pieza.transform.localPosition = r * radioPlato + Vector3.up * (0.08f);
                // Each piece stands on the 1.55 ring with its forward axis pointing at the plate's
                // centre.
                pieza.transform.localRotation = Quaternion.LookRotation(-r, Vector3.up);
            }

            // un solo atril con cartela compartida: muestra la de la pieza que queda al frente
            Vector3 costado = Vector3.Cross(Vector3.up, frente);
            // The single stand is 2.5 m toward the path and 1.9 m to the side, facing further
            // along frente.
            Vector3 delante = baseP + frente * 2.5f + costado * 1.9f;
            Atril(null, delante, delante + frente * 2, 1, texturas[orden[0].id].cartela);
            // All plate pieces share one reading point, 0.8 m from the one stand.
            foreach (var p in Piezas) p.PuntoDeLectura = delante + frente * 0.8f;
            // Starts rotated so the first piece sits at the front; needs at least one piece.
            yawGiro = YawParaFrente(Piezas[0]);
        }

        private void Tendedero() {
            // madera y broches van del mismo color
            var madera = tendMadera = mat.Color(new Color(0.5f, 0.36f, 0.24f), 0.2f);
            var alambre = tendAlambre = mat.Color(new Color(0.25f, 0.25f, 0.27f), 0.6f);
            var brocheM = tendBroche = mat.ColorLamina(new Color(0.5f, 0.36f, 0.24f), 0.2f);
            Vector3 linea = tendLinea = Centro + izq * 0.6f;
            // Each bay holds two photos, one high and one low, so bays = pieces / 2 rounded up:
            // five pieces need three bays.
            int n = (Datos.piezas.Length + 1) / 2;
            // Half the line length: half the span of bay centres plus a 0.75 m margin; three bays
            // give 2.1.
            float mitad = tendMitad = (n - 1) * 1.35f * 0.5f + 0.75f;
            // All photos share one rotation, facing toward -izq.
            Quaternion rot = tendRot = Formas.MirandoA(linea, linea - izq);
            foreach (float side in new float[] { -1, 1 })
                Formas.Cilindro(transform, linea + dir * mitad * side, 0.06f, 3.45f, madera);

            // Two wires, at 3.2 m and 1.9 m, running the full line between the masts.
            foreach (float cabeza in new float[] { 3.2f, 1.9f })
                Formas.Cubo(transform, linea + Vector3.up * cabeza, new Vector3(0.012f, 0.012f, mitad * 2), alambre, false, Quaternion.LookRotation(dir));
            for (int s = 0; s < n; s++) {
                // Bay centres are spaced 1.35 m and centred on the line: three bays sit at -1.35,
                // 0 and 1.35.
                float bay = (s - (n - 1) * 0.5f) * 1.35f;
                // Face 0 is the upper photo (0.92 tall, at 3.17) and face 1 the lower (0.6, at
                // 1.87). Piece 2s+face fills them in order, so an odd count leaves the last lower
                // slot empty.
                for (int face = 0; face < 2 && 2 * s + face < Datos.piezas.Length; face++) {
                    bool alta = face == 0;
                    float alto = alta ? 0.92f : 0.6f;
                    Vector3 p = linea + dir * bay + Vector3.up * (alta ? 3.17f : 1.87f);
                    var pieza = Nueva(Datos.piezas[2 * s + face], Estilo.Lamina, alto, 0.012f, transform, p, rot, true);
                    pieza.Mece = true;
                    foreach (float cara in new float[] { -0.22f, 0.22f })
                        Formas.Cubo(pieza.Raiz, new Vector3(cara * pieza.Ancho, 0, -0.01f), new Vector3(0.03f, 0.09f, 0.03f), brocheM, false);
                    pieza.ActualizarPartes();
                    // atril delante de cada foto, hacia el camino
                    Vector3 bajo = linea - izq * 1.8f + dir * (bay + (alta ? -0.27f : 0.27f));
                    Atril(pieza, bajo, bajo - izq * 2f, 0.86f);
                }
            }
            Tendal = gameObject.AddComponent<Tendal>();
            // Gets a point 2.6 m out from the line and 0.4 m past its start, plus the line itself
            // and the direction the photos face.
            Tendal.Armar(this, mat, linea - izq * 2.6f - dir * (mitad + 0.4f), linea, -izq);
            // Every photo built so far is registered; AgregarFoto registers the later one.
            foreach (var p in Piezas) Tendal.Agregar(p);
        }

        /// <summary>
        /// Cuelga una foto nueva en un vano agregado al final del tendal; queda escondida y pasa a ser la sorpresa.
        /// </summary>
        public Pieza AgregarFoto(PiezaDatos d) {
            // Returns null unless the type is exactly "tendedero" and the photo's textures are
            // loaded; the tend* fields only exist after Tendedero ran.
            if (Datos.tipo != "tendedero" || !texturas.ContainsKey(d.id)) return null;
            // mástil y alambre del vano nuevo
            Formas.Cilindro(transform, tendLinea + dir * (tendMitad + 1.6f), 0.06f, 3.45f, tendMadera);
            Formas.Cubo(transform, tendLinea + dir * (tendMitad + 0.8f) + Vector3.up * 3.2f, new Vector3(0.012f, 0.012f, 1.6f), tendAlambre, false, Quaternion.LookRotation(dir));
            // en el medio del vano nuevo
            float bay = tendMitad + 0.8f;
            Vector3 p = tendLinea + dir * bay + Vector3.up * 3.17f;
            // Hung on the upper wire only, and taller than the regular upper photos (1.05 against
            // 0.92).
            var pieza = Nueva(d, Estilo.Lamina, 1.05f, 0.012f, transform, p, tendRot, true);
            pieza.Mece = true;
            foreach (float cara in new float[] { -0.22f, 0.22f })
                Formas.Cubo(pieza.Raiz, new Vector3(cara * pieza.Ancho, 0, -0.01f), new Vector3(0.03f, 0.09f, 0.03f), tendBroche, false);
            pieza.ActualizarPartes();
            // atril como el de las demás fotos
            Vector3 bajo = tendLinea - izq * 1.8f + dir * (bay - 0.3f);
            Atril(pieza, bajo, bajo - izq * 2f, 0.86f);
            // Armar's index loop has already run, so the new piece sets its own stop and takes the
            // last index.
            pieza.Parada = this;
            pieza.Indice = Piezas.Count - 1;
            pieza.Esconder();
            // Hidden at first and stored as Sorpresa, which makes Llegada return it over the first
            // piece.
            Sorpresa = pieza;
            Tendal?.Agregar(pieza);
            return pieza;
        }

        // ---------- inspección ----------

        private float YawParaFrente(Pieza p) {
            // Angle of the piece around the plate, in the turntable's local frame, minus the angle
            // of frente gives the yaw that brings it to the front. A piece at local (1,0,0) has
            // angle 90, frente (0,0,1) has 0, so the yaw is -90, which turns +x onto +z.
            Vector3 loc = p.transform.localPosition; loc.y = 0;
            float desde = Mathf.Atan2(loc.x, loc.z) * Mathf.Rad2Deg;
            float hacia = Mathf.Atan2(frente.x, frente.z) * Mathf.Rad2Deg;
            return hacia - desde;
        }

        /// <summary>
        /// Plate: the rim point facing the path, at the piece's mid-height, looking at the centre.
        /// Pedestal index 0: straight above the pivot, facing the path. Every other piece, side
        /// monuments included: its Foco, keeping only its yaw.
        /// </summary>
        public void PoseDeInspeccion(Pieza p, out Vector3 pos, out Quaternion rot) {
            if (giratorio != null && EsPlato) {
                pos = centroGiro + frente * radioPlato + Vector3.up * (0.08f + p.Alto * 0.5f);
                rot = Quaternion.LookRotation(-frente, Vector3.up); // mira hacia el centro
            } else if (giratorio != null && p.Indice == 0) {
                pos = centroGiro + Vector3.up * p.Alto * 0.5f;
                rot = Quaternion.Euler(0, yawFrente, 0);            // en el pedestal queda derecha, mirando al camino
            } else {
                pos = p.Foco.position;
                rot = Quaternion.Euler(0, p.transform.eulerAngles.y, 0);
            }
        }

        /// <summary>Punto en el suelo desde donde se mira la pieza: por delante de su pose de inspección,
        /// más lejos cuanto más grande es.</summary>
        public Vector3 PuntoDeMirada(Pieza p) {
            PoseDeInspeccion(p, out var pos, out var rot);
            // Steps back from the pose's facing by 1.2 times the size plus 0.8 m; a size of 1
            // gives 2 m. The height is flattened to the ground.
            var punto = pos + rot * Vector3.back * (p.Tamano * 1.2f + 0.8f);
            punto.y = 0;
            return punto;
        }

        public void EmpezarInspeccion(Pieza p) { enFoco = p; }
        /// <summary>
        /// Straightens the piece before the reference is cleared; calling it with nothing in focus
        /// does nothing.
        /// </summary>
        public void TerminarInspeccion() { if (enFoco != null) enFoco.Enderezar(); enFoco = null; }

        private void Update() {
            // Only pedestal and plate stops build a turntable; the rest never go past this line.
            if (giratorio == null) return;
            // Steering happens only for plate pieces and the pedestal's index 0; inspecting a side
            // or arc piece leaves the free spin running.
            if (enFoco != null && (EsPlato || enFoco.Indice == 0)) {
                float target = EsPlato ? YawParaFrente(enFoco) : yawFrente;
                // Eases toward the target yaw in about 0.7 s, taking the short way around 360
                // degrees.
                yawGiro = Mathf.SmoothDampAngle(yawGiro, target, ref velGiro, 0.7f);
            } else {
                yawGiro += giroLibre * Time.deltaTime;
                // Resets the damping velocity so the next inspection starts easing from rest.
                velGiro = 0;
            }
            giratorio.rotation = Quaternion.Euler(0, yawGiro, 0);

            // Only the plate has a shared label, so only the plate scans here.
            if (cartelaCompartida != null && Time.time >= proximaRevision) {
                proximaRevision = Time.time + 0.25f;
                // Starting below -1, the lowest possible dot product, lets any piece win on the
                // first comparison.
                Pieza quien = null; float mejor = -2;
                foreach (var p in Piezas) {
                    Vector3 hacia = p.transform.position - centroGiro; hacia.y = 0;
                    // The piece whose flat direction from the pivot lines up best with frente is
                    // the one at the front.
                    float dot = Vector3.Dot(hacia.normalized, frente);
                    if (dot > mejor) { mejor = dot; quien = p; }
                }
                if (quien != enCartela && quien != null) {
                    enCartela = quien;
                    cartelaCompartida.mainTexture = texturas[quien.Datos.id].cartela;
                }
            }
        }
    }
}
