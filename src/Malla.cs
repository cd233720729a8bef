/*
 * Builds Unity meshes for the exhibition pieces out of quads. Each public method lays out its
 * geometry in local meters, feeds four-corner quads with normals and UVs into a Constructor, and
 * calls Armar once to get a Mesh. The Constructor keeps shared vertex, normal and UV lists plus
 * one index list per submesh, so a face's submesh number decides which material draws it.
 * Shape-based pieces read a PiezaDatos: Escala turns its box height into meters and Punto maps SVG
 * coordinates into local space with that same scale. Quads choose their winding from a facing
 * direction, not from the order in which callers pass corners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Paseo
{
    /// Construye las mallas de la exposición a partir de las figuras vectoriales
    /// exportadas desde los SVG: una lámina de vidrio con su canto, un lienzo con su
    /// bastidor y una partitura giratoria. Cada cara es una submalla, así los
    /// materiales comparten una sola malla por obra y una sola llamada de dibujo.
    public static class Malla
    {
        /// <summary>Metros por unidad de SVG para una figura de alto dado.</summary>
        public static float Escala(PiezaDatos d, float alto)
            => alto / Mathf.Max(0.01f, d.caja[3] - d.caja[1]);

        /// <summary>
        /// Centers x on the middle of the box and puts the box's bottom edge at y = 0, so the
        /// origin sits at the base center; v is not flipped, so a larger SVG y goes up. Example:
        /// caja = (0, 0, 200, 400), s = 0.005, u = 200, v = 400 gives (0.5, 2, z).
        /// </summary>
        private static Vector3 Punto(PiezaDatos d, float s, float u, float v, float z)
        {
            float cx = (d.caja[0] + d.caja[2]) * 0.5f;
            return new Vector3((u - cx) * s, (v - d.caja[1]) * s, z);
        }

        /// <summary>La lámina: una figura plana con su canto. El origen queda en la base
        /// y al centro.</summary>
        public static Mesh Lamina(PiezaDatos d, float alto, float espesor, out float ancho)
        {
            float s = Escala(d, alto);
            // Example: alto 2 with a box 400 units high gives s = 0.005, and a box 300 units wide
            // then gives ancho = 1.5.
            ancho = (d.caja[2] - d.caja[0]) * s;
            var c = new Constructor(4); // 0 frente, 1 diseño, 2 dorso, 3 canto
            // The sheet is centered on z = 0, with the drawing side at -espesor/2 and the back at
            // +espesor/2; these are also the two ends of every edge strip.
            float zA = -espesor * 0.5f, zD = espesor * 0.5f;
            // The front pane sits zF further toward -z than the drawing side, so the two never
            // share a depth. zF is 3% of the thickness but never under 1.5 mm; for example,
            // espesor 0.02 gives 0.0006, so zF = 0.0015 and the front lands at z = -0.0115.
            float zF = Mathf.Max(0.0015f, espesor * 0.03f); // el vidrio nunca se sale del canto

            // A renderer matches materials to submeshes by index, so the order 0 front, 1 drawing,
            // 2 back, 3 edge must stay as it is.
            Cara(c, 0, d, s, zA - zF, false);   // frente, para verse desde el pasillo
            Cara(c, 1, d, s, zA, false);         // el lado del dibujo
            Cara(c, 2, d, s, zD, true);          // el dorso
            // Without contours the mesh still has four submeshes, and the edge one is simply
            // empty.
            if (d.contornos != null)
                foreach (var k in d.contornos)
                    Canto(c, 3, d, s, k.p, zA, zD);

            return c.Armar("lamina-" + d.id);
        }

        /// <summary>El bastidor trasero: la cara de dorso sola, tras el recorte.</summary>
        public static Mesh Dorso(PiezaDatos d, float alto)
        {
            var c = new Constructor(1);
            // One submesh only, at z = 0, facing +z, with the mirrored UV of a back face.
            Cara(c, 0, d, Escala(d, alto), 0f, true);
            return c.Armar("dorso-" + d.id);
        }

        /// Una cara rectangular de la caja de la figura. El dorso mira al contrario y
        /// lleva la UV dada la vuelta.
        private static void Cara(Constructor c, int s, PiezaDatos d, float esc, float z, bool dorso)
        {
            // The face is the whole image, 0 to 1 in the units of caja (as Fotomaton's photo
            // sticker gives them), so the UVs cover the whole texture. The corners go in the order
            // bottom-left, top-left, top-right, bottom-right; Quad settles the winding from the
            // facing direction.
            var a = Punto(d, esc, 0, 0, z); var b = Punto(d, esc, 0, 1, z);
            var e = Punto(d, esc, 1, 1, z); var f = Punto(d, esc, 1, 0, z);
            // A back face points toward +z and mirrors u, so its image reads correctly from
            // behind; a front face points toward -z with plain UVs.
            if (dorso)
                c.Quad(s, a, b, e, f, Vector3.forward, new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0));
            else
                c.Quad(s, a, b, e, f, Vector3.back, new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0));
        }

        /// El canto: una franja por cada lado del contorno entre las dos caras, con
        /// las normales suavizadas en las esquinas romas y la UV avanzando por el borde.
        private static void Canto(Constructor c, int s, PiezaDatos d, float esc, float[] p, float zf, float zb)
        {
            // p holds x,y pairs: a trailing odd value is ignored, and a contour with fewer than
            // three points adds nothing.
            int cuenta = p.Length / 2;
            if (cuenta < 3) return;
            var pts = new Vector2[cuenta];
            for (int i = 0; i < cuenta; i++) pts[i] = new Vector2(p[2 * i], p[2 * i + 1]);
            // Shoelace sum: this is twice the signed area, positive for counterclockwise points in
            // x-right, y-up coordinates.
            float area = 0f;
            for (int i = 0; i < cuenta; i++)
            {
                var a = pts[i]; var b = pts[(i + 1) % cuenta];
                area += a.x * b.y - b.x * a.y;
            }
            // A zero area from collinear points counts as clockwise.
            bool antihorario = area > 0f;
            var normales = new Vector2[cuenta];
            for (int i = 0; i < cuenta; i++)
            {
                var lado = pts[(i + 1) % cuenta] - pts[i];
                // Turning each side by -90° for counterclockwise contours, or by +90° otherwise,
                // makes every side normal point away from the interior. Example: a
                // counterclockwise side (1, 0) gives (0, -1), pointing out below the bottom edge.
                normales[i] = (antihorario ? new Vector2(lado.y, -lado.x) : new Vector2(-lado.y, lado.x)).normalized;
            }
            float recorrido = 0f;
            for (int i = 0; i < cuenta; i++)
            {
                int sig = (i + 1) % cuenta, ant = (i + cuenta - 1) % cuenta;
                // Corner normals average the two neighbouring side normals, so gentle bends shade
                // smoothly.
                var n0 = (normales[ant] + normales[i]).normalized;
                var n1 = (normales[i] + normales[sig]).normalized;
                // When two sides meet at more than 60° (dot under 0.5), the corner keeps this
                // side's own normal and leaves a hard crease. A square corner has dot 0, so a
                // rectangle gets four flat faces.
                if (Vector2.Dot(normales[ant], normales[i]) < 0.5f) n0 = normales[i];
                if (Vector2.Dot(normales[i], normales[sig]) < 0.5f) n1 = normales[i];
                var na = new Vector3(n0.x, n0.y, 0f); var nb = new Vector3(n1.x, n1.y, 0f);
                // Lengths are in meters, so u runs along the edge in meters from the contour's
                // first point, while v spans 0 to 1 across the thickness.
                float largo = Vector2.Distance(pts[i], pts[sig]) * esc;
                var t0 = new Vector2(recorrido, 0f); var t1 = new Vector2(recorrido + largo, 0f);
                recorrido += largo;
                // This overload takes one normal per corner and uses the flat side normal only to
                // choose the winding, so each strip faces outward whatever the contour's
                // direction.
                c.Quad(s, Punto(d, esc, pts[i].x, pts[i].y, zf), Punto(d, esc, pts[sig].x, pts[sig].y, zf),
                    Punto(d, esc, pts[sig].x, pts[sig].y, zb), Punto(d, esc, pts[i].x, pts[i].y, zb),
                    na, nb, nb, na, new Vector3(normales[i].x, normales[i].y, 0f),
                    t0, t1, t1 + Vector2.up, t0 + Vector2.up);
            }
        }

        /// <summary>Un rectángulo plano con su pivote en (px, py); con dorso lleva
        /// además la cara trasera en una segunda submalla.</summary>
        public static Mesh Plano(float w, float h, float px = 0.5f, float py = 0f, bool dorso = false)
        {
            var c = new Constructor(dorso ? 2 : 1);
            // px and py are fractions of the size. With px 0.5 and py 0 the pivot sits at the
            // bottom middle, so w = 2 runs x from -1 to 1 and y from 0 to h.
            float x0 = -px * w, y0 = -py * h;
            var a = new Vector3(x0, y0, 0); var b = new Vector3(x0, y0 + h, 0);
            var e = new Vector3(x0 + w, y0 + h, 0); var f = new Vector3(x0 + w, y0, 0);
            c.Quad(0, a, b, e, f, Vector3.back, new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0));
            // The back face reuses the same corners with mirrored u; without dorso the plane has
            // only its -z face.
            if (dorso)
                c.Quad(1, a, b, e, f, Vector3.forward, new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0));
            return c.Armar("plano");
        }

        /// <summary>La tela: una malla subdividida que cuelga desde el origen hacia
        /// abajo y se ve de los dos lados.</summary>
        public static Mesh Tela(float w, float h, int nx = 18, int ny = 26)
        {
            // Submesh 0 faces -z and submesh 1 faces +z, each as its own layer with its own
            // normal.
            var c = new Constructor(2);
            for (int y = 0; y < ny; y++)
                for (int x = 0; x < nx; x++)
                {
                    // Row y = 0 is the bottom: v = 0 maps to -h and v = 1 to y = 0, so the top
                    // edge hangs from the origin.
                    float u0 = x / (float)nx, u1 = (x + 1) / (float)nx;
                    float v0 = y / (float)ny, v1 = (y + 1) / (float)ny;
                    var a = new Vector3(u0 * w, -(1 - v0) * h, 0);
                    var b = new Vector3(u0 * w, -(1 - v1) * h, 0);
                    var cc = new Vector3(u1 * w, -(1 - v1) * h, 0);
                    var d = new Vector3(u1 * w, -(1 - v0) * h, 0);
                    // Dos capas separadas por milímetros, cada una con su normal.
                    var k = new Vector3(0, 0, .002f);
                    c.Quad(0, a - k, b - k, cc - k, d - k, Vector3.back,    new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0));
                    // The +z layer mirrors u so the texture reads the same way from behind. Each
                    // cell adds eight vertices, so the defaults give 18 × 26 × 8 = 3744.
                    c.Quad(1, a + k, b + k, cc + k, d + k, Vector3.forward, new Vector2(1 - u0, v0), new Vector2(1 - u0, v1), new Vector2(1 - u1, v1), new Vector2(1 - u1, v0));
                }
            return c.Armar("tela");
        }

        /// Un disco sobre el plano, centrado en el origen y con su UV repitiendo
        /// cada `repeticion` metros.
        public static Mesh Disco(float radio, float repeticion = 1f, int lados = 64)
        {
            var c = new Constructor(1);
            // UVs are the x,z position divided by repeticion, so the texture tiles at a world size
            // instead of stretching with the radius.
            Vector2 Uv(Vector3 p) { return new Vector2(p.x, p.z) / repeticion; }
            for (int i = 0; i < lados; i++)
            {
                float a0 = i * Mathf.PI * 2 / lados, a1 = (i + 1) * Mathf.PI * 2 / lados;
                var p0 = new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0)) * radio;
                var p1 = new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1)) * radio;
                // Each wedge is a quad whose first and last corners are both the center, so its
                // second triangle is degenerate and only (center, p0, p1) shows; lados sets how
                // round the rim is.
                c.Quad(0, Vector3.zero, p0, p1, Vector3.zero, Vector3.up,
                    Uv(Vector3.zero), Uv(p0), Uv(p1), Uv(Vector3.zero));
            }
            return c.Armar("disco");
        }

        /// Una losa horizontal con UV repetida, partida en celdas. El centro queda en
        /// el origen.
        public static Mesh Losa(float ancho, float largo, float repeticion, float celda = 30f)
        {
            var c = new Constructor(1);
            Vector2 Uv(Vector3 p) { return new Vector2(p.x, p.z) / repeticion; }
            // Cells are at most celda meters per side. Example: ancho 70 with celda 30 gives nx =
            // 3 cells of about 23.3 m; a zero or negative size still gets one cell.
            int nx = Mathf.Max(1, Mathf.CeilToInt(ancho / celda));
            int nz = Mathf.Max(1, Mathf.CeilToInt(largo / celda));
            for (int ix = 0; ix < nx; ix++)
            {
                for (int iz = 0; iz < nz; iz++)
                {
                    float x0 = -ancho / 2 + ancho * ix / nx, x1 = -ancho / 2 + ancho * (ix + 1) / nx;
                    float z0 = -largo / 2 + largo * iz / nz, z1 = -largo / 2 + largo * (iz + 1) / nz;
                    var a = new Vector3(x0, 0, z0);
                    var b = new Vector3(x0, 0, z1);
                    var d = new Vector3(x1, 0, z1);
                    var e = new Vector3(x1, 0, z0);
                    c.Quad(0, a, b, d, e, Vector3.up, Uv(a), Uv(b), Uv(d), Uv(e));
                }
            }
            return c.Armar("losa");
        }

        /// Una calle plana a la altura dada a lo largo de un Camino, con la UV
        /// avanzando a lo largo del trazado.
        public static Mesh Cinta(Camino camino, float ancho, float altura, float repeticion, float paso = 0.5f)
        {
            var c = new Constructor(1);
            // The path is cut into equal spans no longer than paso. Example: Largo 10.2 with paso
            // 0.5 gives 21 spans of about 0.486 m; Largo 0 gives no spans and an empty mesh.
            int tramos = Mathf.CeilToInt(camino.Largo / paso);
            for (int i = 0; i < tramos; i++)
            {
                float d0 = i * camino.Largo / tramos, d1 = (i + 1) * camino.Largo / tramos;
                var pa = camino.Posicion(d0); var pb = camino.Posicion(d1);
                // Half the width is offset to each side along the path's left direction at both
                // ends of a span, so consecutive spans share their edges and curves stay joined.
                var la = camino.Izquierda(d0) * ancho * 0.5f;
                var lb = camino.Izquierda(d1) * ancho * 0.5f;
                var arriba = Vector3.up * altura;
                // u spans 0 to ancho/repeticion across the road and v grows with distance along
                // it, so the texture tiles along the route.
                c.Quad(0, pa - la + arriba, pa + la + arriba, pb + lb + arriba, pb - lb + arriba, Vector3.up,
                    new Vector2(0, d0 / repeticion), new Vector2(ancho / repeticion, d0 / repeticion),
                    new Vector2(ancho / repeticion, d1 / repeticion), new Vector2(0, d1 / repeticion));
            }
            return c.Armar("camino");
        }

        /// Un prisma recto de w × d × h apoyado en el suelo (origen en el centro de la base).
        /// Su tapa lleva la UV de `uv0` a `uv1`; los costados y el suelo van en otra submalla.
        public static Mesh Bloque(float w, float d, float h, Vector2 uv0, Vector2 uv1)
        {
            var c = new Constructor(2); // 0 tapa, 1 costados y suelo
            float hw = w * 0.5f, hd = d * 0.5f;
            var a = new Vector3(-hw, h, -hd); var b = new Vector3(-hw, h, hd);
            var e = new Vector3(hw, h, hd); var f = new Vector3(hw, h, -hd);
            var g = new Vector3(-hw, 0, -hd); var i = new Vector3(-hw, 0, hd);
            var k = new Vector3(hw, 0, hd); var l = new Vector3(hw, 0, -hd);
            // Only the top carries the uv0 to uv1 rectangle; every other face gets all-zero UVs.
            c.Quad(0, a, b, e, f, Vector3.up, uv0, new Vector2(uv0.x, uv1.y), uv1, new Vector2(uv1.x, uv0.y));
            var sin = Vector2.zero;
            // The five faces share corner positions, but each quad adds its own four vertices,
            // which keeps the normals flat per face.
            c.Quad(1, g, a, f, l, Vector3.back, sin, sin, sin, sin);
            c.Quad(1, l, f, e, k, Vector3.right, sin, sin, sin, sin);
            c.Quad(1, k, e, b, i, Vector3.forward, sin, sin, sin, sin);
            c.Quad(1, i, b, a, g, Vector3.left, sin, sin, sin, sin);
            c.Quad(1, g, l, k, i, Vector3.down, sin, sin, sin, sin);
            return c.Armar("bloque");
        }

        /// Una carta con grosor: cara, dorso y canto, cada uno en su submalla.
        public static Mesh Carta(float w, float h, float espesor)
        {
            var c = new Constructor(3);
            float hw = w * 0.5f, hh = h * 0.5f, hs = espesor * 0.5f;
            // The card lies flat in the XZ plane with its thickness along y: the face looks up at
            // +hs and the back looks down at -hs.
            var fa = new Vector3(-hw, hs, -hh); var fb = new Vector3(-hw, hs, hh);
            var fc = new Vector3(hw, hs, hh); var fd = new Vector3(hw, hs, -hh);
            var ba = new Vector3(-hw, -hs, -hh); var bb = new Vector3(-hw, -hs, hh);
            var bc = new Vector3(hw, -hs, hh); var bd = new Vector3(hw, -hs, -hh);
            c.Quad(0, fa, fb, fc, fd, Vector3.up, new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0));
            // The back mirrors u, like the other back faces in this class.
            c.Quad(1, ba, bb, bc, bd, Vector3.down, new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0));
            var u = Vector2.zero;
            // The four edge strips make up submesh 2, all with zero UVs.
            c.Quad(2, ba, fa, fd, bd, Vector3.back, u, u, u, u);
            c.Quad(2, bd, fd, fc, bc, Vector3.right, u, u, u, u);
            c.Quad(2, bc, fc, fb, bb, Vector3.forward, u, u, u, u);
            c.Quad(2, bb, fb, fa, ba, Vector3.left, u, u, u, u);
            return c.Armar("carta");
        }

        /// Prisma de caras planas que gira sobre el eje X: cada cara lleva su franja
        /// de la UV y las tapas laterales van en otra submalla.
        public static Mesh Rodillo(int caras, float radio, float ancho)
        {
            // P puts angle 0 at (px, 0, -radio) and turns toward +y as the angle grows, so the
            // prism spins about the X axis.
            Vector3 P(float grados, float px) { float a = grados * Mathf.Deg2Rad; return new Vector3(px, Mathf.Sin(a) * radio, -Mathf.Cos(a) * radio); }
            var c = new Constructor(2);
            // Each face spans paso degrees centered on i × paso; with caras = 4, face 0 covers
            // -45° to 45°.
            float hw = ancho * .5f, paso = 360f / caras;
            for (int i = 0; i < caras; i++)
            {
                float a0 = i * paso - paso * .5f, a1 = i * paso + paso * .5f;
                float an = i * paso * Mathf.Deg2Rad;
                var n = new Vector3(0, Mathf.Sin(an), -Mathf.Cos(an));
                // Face i takes a horizontal band of the texture, counting from the top down.
                // Example: caras 4 gives face 0 v from 0.75 to 1 and face 3 v from 0 to 0.25.
                float v0 = 1 - (i + 1f) / caras, v1 = 1 - i / (float)caras;
                c.Quad(0, P(a0, -hw), P(a1, -hw), P(a1, hw), P(a0, hw), n, new Vector2(0, v0), new Vector2(0, v1), new Vector2(1, v1), new Vector2(1, v0));
                // The side caps are fans of degenerate quads from the axis point at ±hw, as in
                // Disco, and each one adds one real triangle per face.
                c.Quad(1, new Vector3(-hw, 0, 0), P(a0, -hw), P(a1, -hw), new Vector3(-hw, 0, 0), Vector3.left, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
                c.Quad(1, new Vector3(hw, 0, 0), P(a0, hw), P(a1, hw), new Vector3(hw, 0, 0), Vector3.right, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
            }
            return c.Armar("rodillo");
        }

        /// Acumulador de vértices y triángulos. Cada material es una submalla.
        public class Constructor
        {
            /// <summary>
            /// One index list per submesh; the vertex, normal and UV lists are shared by all of
            /// them, so indices from any submesh point into the same arrays.
            /// </summary>
            readonly List<List<int>> sub = new List<List<int>>();
            readonly List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            readonly List<Vector2> uv = new List<Vector2>();

            public Constructor(int submallas)
            {
                // The count fixes the number of submeshes for good, and a Quad with an index
                // outside 0..submallas-1 throws.
                for (int i = 0; i < submallas; i++) sub.Add(new List<int>());
            }

            int Vertice(Vector3 p, Vector3 normal, Vector2 t)
            {
                v.Add(p); n.Add(normal); uv.Add(t);
                return v.Count - 1;
            }

            /// Un cuadrilátero con cada esquina y su normal propia; los triángulos quedan
            /// del lado de `visible`.
            public void Quad(int s, Vector3 a, Vector3 b, Vector3 c, Vector3 d,
                Vector3 na, Vector3 nb, Vector3 nc, Vector3 nd, Vector3 visible,
                Vector2 ta, Vector2 tb, Vector2 tc, Vector2 td)
            {
                int A = Vertice(a, na, ta), B = Vertice(b, nb, tb);
                int C = Vertice(c, nc, tc), D = Vertice(d, nd, td);
                var t = sub[s];
                // Only the first triangle's geometric normal is tested against visible; if it
                // points the other way, both triangles are written in reverse order. The corners
                // are assumed to lie roughly in one plane.
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), visible) >= 0f)
                    t.AddRange(new[] { A, B, C, A, C, D });
                else
                    t.AddRange(new[] { A, C, B, A, D, C });
            }

            /// Un cuadrilátero: las cuatro esquinas giradas para que sus triángulos
            /// queden del lado de la normal dada.
            public void Quad(int s, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal,
                Vector2 ta, Vector2 tb, Vector2 tc, Vector2 td)
            {
                // The indices are taken before adding, so they point at the four vertices appended
                // here; every quad owns four fresh vertices, and no vertex is shared between
                // quads.
                int A = v.Count, B = A + 1, C = A + 2, D = A + 3;
                v.Add(a); v.Add(b); v.Add(c); v.Add(d);
                for (int i = 0; i < 4; i++) n.Add(normal);
                uv.Add(ta); uv.Add(tb); uv.Add(tc); uv.Add(td);
                var t = sub[s];
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), normal) >= 0f)
                    t.AddRange(new[] { A, B, C, A, C, D });
                else
                    t.AddRange(new[] { A, C, B, A, D, C });
            }

            public Mesh Armar(string nombre)
            {
                var m = new Mesh { name = nombre };
                // Above 65000 vertices, 16-bit indices (max 65535) would overflow, so the mesh
                // switches to 32-bit before any triangles are set.
                if (v.Count > 65000) m.indexFormat = IndexFormat.UInt32;
                m.SetVertices(v);
                m.SetNormals(n);
                m.SetUVs(0, uv);
                // subMeshCount must be set before SetTriangles is called for each index. Normals
                // are kept as given, and only the bounds are recalculated.
                m.subMeshCount = sub.Count;
                for (int i = 0; i < sub.Count; i++) m.SetTriangles(sub[i], i);
                m.RecalculateBounds();
                return m;
            }
        }
    }
}
