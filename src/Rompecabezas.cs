/*
 * Runs a jigsaw of one gallery picture: Armar builds the table, tray, dim guide and shared
 * materials, then calls Empezar and snaps every piece in place so the finished picture is on
 * display. Entering calls Nivel, which rebuilds the chosen level with pieces scattered to both
 * sides. Presionar grabs a piece, Arrastrar moves its target along a plane above the table, and
 * Soltar counts a move, rotates on a tap and snaps the piece when it is near its spot and upright.
 * Update eases every piece toward its target position and angle, and the last snap calls Ganar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Paseo
{
    /// Rompecabezas de un cuadro de la galería: una bandeja sobre la mesa y todas las
    /// piezas desordenadas a los lados, para traer una por una a su sitio.
    ///
    /// Cada pieza es una baldosa plana con su parte de la foto; con muchas piezas
    /// además hay que girarlas hasta dejarlas derechas.
    public class Rompecabezas : Juego
    {
        const float Alto   = 0.8f;    // altura de la mesa
        const float Lado   = 0.64f;   // el lado del cuadrado del cuadro
        const float Grosor = 0.018f;  // no se miran de canto
        const float Ancho = 1.9f, Fondo = 1.15f;   // la mesa

        /// <summary>
        /// The tray centre is shifted this far along z; the destino points of the pieces use the
        /// same offset.
        /// </summary>
        const float TableroZ = 0.08f;     // la bandeja, adelantada y de frente

        int[] niveles;        // en cuántas piezas armamos el cuadro
        string[] obras;
        int columnas, filas;
        int movimientos;
        float inicio, fin;
        float proximoEstado;
        bool terminado;

        Transform fichasRaiz;
        Material imagen, canto, fantasma;
        readonly List<Ficha> fichas = new List<Ficha>();
        List<Image> botonesNivel = new List<Image>();

        /// <summary>
        /// Target values are set by input; pos and giro chase them in Update. Once puesta is set it
        /// is never cleared, and only Empezar discards the piece.
        /// </summary>
        class Ficha
        {
            public Transform t;
            public Vector3 destino;            // el punto del cuadro donde va
            public Vector3 pos, posObj;
            public float giro, giroObj;        // en grados alrededor de la normal
            public bool puesta;
        }
        Ficha agarrada;
        Vector3 agarre;   // de la pieza al punto donde se la agarró, para que no salte al dedo

        public override string Nombre => "Rompecabezas";
        public override string Linea  => "de 2 a 24 piezas";
        public override string Ayuda  => $"Arrastrá cada pieza a su lugar{(Girar ? " · tocá una pieza para girarla" : "")} · R: otra imagen · Esc: volver al parque";

        int nivel = 1;              // qué cantidad de piezas va
        int obra = -1;              // qué cuadro va armado

        // Desde 16 piezas, además de llevarlas a su lugar hay que girarlas.
        bool Girar => niveles != null && niveles[nivel] >= 16;

        /// <summary>
        /// Rectangular pieces turned 90 degrees would not match their slot, so on uneven grids each
        /// step is a half turn.
        /// </summary>
        float PasoGiro => columnas == filas ? 90f : 180f;   // 90 cuadradas y el resto salta de punta

        public int Faltan => fichas.FindAll(f => !f.puesta).Count;
        public bool Terminado => terminado;

        public override void Armar()
        {
            // Each level is an index into niveles, and the value it holds is the piece count.
            niveles = plaza.Datos.rompecabezas.niveles;
            obras = plaza.Datos.rompecabezas.obras;

            Mesa(Ancho, Fondo, Alto, new Color(0.74f, 0.58f, 0.42f));

            // La bandeja solo marca el cuadrado: dónde encajar.
            Formas.Cubo(transform, new Vector3(0, Alto + 0.004f, TableroZ), new Vector3(Lado + 0.05f, 0.008f, Lado + 0.05f),
                        mat.Color(new Color(0.16f, 0.15f, 0.17f), 0.2f), false);
            // Sobre la bandeja va el modelo apagado, como guía para armar.
            fantasma = mat.Repetida(Texture2D.whiteTexture, new Color(0.12f, 0.12f, 0.13f), 0.05f);
            Formas.Objeto("guia", transform,
                          Malla.Bloque(Lado, Lado, 0.001f, Vector2.zero, Vector2.one), fantasma, mat.Color(Formas.Tinta, 0.2f))
                .transform.localPosition = new Vector3(0f, Alto + 0.008f, TableroZ);

            // Every piece shares this material; Empezar swaps its texture, which changes the
            // picture on all pieces at once.
            imagen = mat.Textura(Texture2D.whiteTexture, false, 0.35f);
            canto  = mat.Color(new Color(0.86f, 0.74f, 0.55f), 0.2f);
            fichasRaiz = Dinamico("piezas");

            Rotulo(new Vector3(-1.25f, 0, -0.35f), "rompecabezas", 18f);

            Camara = NuevaCamara(new Vector3(0, Alto + 1.3f, -1.0f), new Vector3(0, Alto, 0.06f), 52f);
            // Level 1 with otraObra moves obra from -1 to 0, the first picture.
            Empezar(1, otraObra: true);

            // Armado de entrada, hasta que alguien se ponga a jugar.
            foreach (var f in fichas)
            {
                // Snaps without sound, so no win is triggered; terminado then blocks grabbing
                // until a level is chosen.
                Encajar(f, sonar: false);
                f.t.localPosition = f.pos = f.posObj;
                f.giro = f.giroObj;
                f.t.localRotation = Quaternion.identity;
            }
            terminado = true;
        }

        // Al entrar se arman los botones: uno por cada cantidad de piezas, otra
        // imagen y volver.
        public override void Entrar()
        {
            // Only the first row of buttons, one per level, is kept for marking the current level.
            // Array.IndexOf maps a button to the first level holding that count.
            botonesNivel = Ui.BotonesJuego(new[] {
                Array.ConvertAll(niveles, n => new Interfaz.BotonJuego(n + " piezas", () => Nivel(Array.IndexOf(niveles, n)))),
                new[] { new Interfaz.BotonJuego("Otra imagen", () => Empezar(nivel, otraObra: true)),
                        new Interfaz.BotonJuego("Volver al parque", () => plaza.Salir(), true) } })[0];
            // Rebuilds the current level, so the pre-assembled display is replaced by scattered
            // pieces.
            Nivel(nivel);
        }

        /// Al irse, la pieza que estaba en la mano se suelta.
        public override void Salir() { agarrada = null; }

        /// <summary>
        /// Out-of-range indices are clamped to the first or last level.
        /// </summary>
        public void Nivel(int i)
        {
            Ui.OcultarCartel();
            Empezar(Mathf.Clamp(i, 0, niveles.Length - 1));
        }

        void Empezar(int i, bool otraObra = false)
        {
            Ui?.OcultarCartel();
            nivel = i;
            // botonesNivel is empty until Entrar fills it, so nothing is marked when Armar calls
            // this.
            for (int k = 0; k < botonesNivel.Count; k++) Ui.MarcarBoton(botonesNivel[k], k == nivel);

            // Se tiran las piezas de antes.
            foreach (var f in fichas) { Destroy(f.t.GetComponent<MeshFilter>().sharedMesh); Destroy(f.t.gameObject); }
            // The meshes made for each piece were destroyed with their objects on the line above,
            // so no old piece stays behind.
            fichas.Clear();
            agarrada = null;
            QuitarPremio();

            // Without otraObra the same picture is kept; the index wraps around the list.
            if (otraObra || obra < 0) obra = (obra + 1) % obras.Length;
            var textura = plaza.Recurso($"juegos/rompecabezas/{obras[obra]}.png");
            imagen.mainTexture = textura;
            fantasma.mainTexture = textura;

            int n = niveles[nivel];
            // Lo más parejo posible a un cuadrado: con veinticuatro salía una tira de
            // piezas finitas donde no se sabía de dónde tomar ni hacia dónde mandarlas.
            filas = Mathf.Max(1, Mathf.FloorToInt(Mathf.Sqrt(n)));
            while (n % filas != 0) filas--;
            // Example: 24 gives floor(√24) = 4, which divides 24, so 4 rows by 6 columns; 12 gives
            // 3 by 4, and 2 gives 1 by 2.
            columnas = n / filas;

            // Cada pieza es un rectángulo del cuadrado de la bandeja.
            float ancho = Lado / columnas, alto = Lado / filas;

            // El orden en que se reparten a los lados se mezcla aparte, para que
            // cada vez salgan en otro lugar.
            var perm = new List<int>();
            for (int h = 0; h < n; h++) perm.Add(h);
            Juego.Barajar(perm, azar);

            for (int k = 0; k < n; k++)
            {
                // k runs through the grid row by row; the texture coordinates cut the cell's share
                // of the picture, and the 0.004 trim leaves a small gap between neighbours.
                int c = k % columnas, r = k / columnas;
                var m = Malla.Bloque(ancho - 0.004f, alto - 0.004f, Grosor,
                                     new Vector2((float)c / columnas, (float)r / filas),
                                     new Vector2((c + 1f) / columnas, (r + 1f) / filas));
                var go = Formas.Objeto("pieza", fichasRaiz, m, imagen, canto);
                go.AddComponent<BoxCollider>();

                // Se esparcen a derecha e izquierda de la bandeja, en hileras de
                // adelante hacia atrás, y con muchas piezas en dos columnas por lado.
                var f = new Ficha {
                    t = go.transform,
                    destino = new Vector3(-Lado / 2 + (c + 0.5f) * ancho, Alto + 0.008f, TableroZ - Lado / 2 + (r + 0.5f) * alto)
                };
                int sitio = perm[k];
                // Even shuffled slots go left and odd ones go right; each side takes every other
                // slot.
                int lado = (sitio % 2 == 0) ? -1 : 1;
                int fila = sitio / 2;
                // With more than six rows per side (n above 12) each side uses two columns.
                int filasZona = (n + 1) / 2, anchoZona = filasZona > 6 ? 2 : 1;
                // The x distance is 0.45, or 0.65 in the second column, plus up to 0.06 of jitter.
                // Example with 24 pieces and slot 7: right side, row 3, column 1, so x ≈ 0.65 to
                // 0.71.
                float x = lado * (0.45f + fila % anchoZona * 0.2f + (float)azar.NextDouble() * 0.06f);
                // Rows are spread from -0.437 to 0.437. With 24 pieces each column has 6 rows
                // (0..5), so row 3 falls in column row 1: 1/5 of the way gives z ≈ -0.262, plus up
                // to ±0.02.
                float z = Mathf.Lerp(-0.437f, 0.437f,
                                filasZona > anchoZona ? (float)(fila / anchoZona) / Mathf.Max(1, (filasZona - 1) / anchoZona) : 0.5f)
                          + (float)(azar.NextDouble() - 0.5) * 0.04f;
                // Each piece starts 0.0005 higher than the one before, so overlapping pieces never
                // sit at the same height.
                f.pos = f.posObj = new Vector3(x, Alto + 0.0005f * k, z);
                // Sin giro, apenas torcidas; con giro, a 90 las cuadradas y el resto de punta.
                f.giro = f.giroObj = !Girar ? (float)(azar.NextDouble() - 0.5) * 16f
                                            : PasoGiro * azar.Next(1, columnas == filas ? 4 : 2);
                if (!Girar) f.giroObj = f.giro;
                // Applied directly so the pieces appear scattered at once instead of easing out
                // from elsewhere.
                f.t.localPosition = f.pos;
                f.t.localRotation = Quaternion.Euler(0, f.giro, 0);
                fichas.Add(f);
            }
            movimientos = 0;
            inicio = Time.time;
            terminado = false;
            Ui?.RefrescarJuego();
        }

        /// El punto de la mesa que señala el puntero: se intersecta un plano
        /// horizontal apenas arriba de la mesa.
        bool PuntoEnMesa(Vector2 pos, out Vector3 local)
        {
            // The plane is at the same height a grabbed piece is lifted to, so the grab point
            // stays under the pointer.
            Plane plano = new Plane(Vector3.up, transform.TransformPoint(new Vector3(0, Alto + 0.06f, 0)));
            var rayo = Rayo(pos);
            local = Vector3.zero;
            if (!plano.Raycast(rayo, out float d)) return false;
            local = transform.InverseTransformPoint(rayo.GetPoint(d));
            return true;
        }

        public override void Presionar(Vector2 pos)
        {
            // Nothing can be grabbed while the picture is finished or still on display.
            if (terminado) return;
            if (!Physics.Raycast(Rayo(pos), out RaycastHit hit, 10f)) return;

            // Pieces already snapped in place cannot be picked up again.
            Ficha hallada = fichas.Find(x => x.t == hit.transform);
            if (hallada == null || hallada.puesta || !PuntoEnMesa(pos, out var abajo)) return;

            agarrada = hallada;
            // Se agarra por dónde está: desde ahí arrastra sin saltar.
            agarre = hallada.posObj - abajo;
            // Only the horizontal offset is kept, so the lift height set next is not undone.
            agarre.y = 0;
            hallada.posObj.y = Alto + 0.06f;   // se levanta al agarrarse
            Sonar(s => s.SonarClic());
        }

        public override void Arrastrar(Vector2 pos)
        {
            if (agarrada == null || !PuntoEnMesa(pos, out var abajo)) return;

            // No se las puede sacar de la mesa.
            Vector3 p = abajo + agarre;
            // Keeps the target 0.05 inside the table: x within ±0.9 and z within ±0.525.
            p.x = Mathf.Clamp(p.x, -Ancho / 2 + 0.05f, Ancho / 2 - 0.05f);
            p.z = Mathf.Clamp(p.z, -Fondo / 2 + 0.05f, Fondo / 2 - 0.05f);
            p.y = Alto + 0.06f;
            agarrada.posObj = p;
        }

        /// Un toque sin arrastrar gira la pieza un paso. Si queda derecha y cerca
        /// de su lugar, encaja.
        public override void Soltar(Vector2 pos, bool clic)
        {
            var f = agarrada;
            agarrada = null;
            if (f == null) return;

            // Rotation turns only on a tap and only on levels that need it; each tap adds one
            // PasoGiro to the target.
            if (clic && Girar) { f.giroObj += PasoGiro; Sonar(s => s.SonarVuelta()); }

            // Every release counts as a move, taps that only rotate included.
            movimientos++;
            float pasoX = Lado / columnas, pasoZ = Lado / filas;
            // Distance is measured from the target position, not the eased one, so a piece still
            // gliding can already snap.
            var desvio = new Vector2(f.posObj.x - f.destino.x, f.posObj.z - f.destino.z);
            // With rotation, giroObj must be a whole number of turns within 1 degree: 90 + 270 =
            // 360 passes, 90 + 180 does not.
            bool derecha = !Girar || Mathf.Abs(Mathf.DeltaAngle(f.giroObj, 0)) < 1f;
            // Snaps when closer than 0.4 of the smaller cell: with 24 pieces, 0.4 × min(0.107,
            // 0.16) ≈ 0.043. Otherwise the piece is set down a bit above its starting height.
            if (derecha && desvio.magnitude < Mathf.Min(pasoX, pasoZ) * 0.4f) Encajar(f, sonar: true);
            else f.posObj.y = Alto + 0.0005f * fichas.IndexOf(f) + 0.002f;   // el de encima, arriba cuando quedan varias iguales
        }

        void Encajar(Ficha f, bool sonar)
        {
            f.puesta = true;
            f.posObj = f.destino;
            // Rounds to the nearest full turn: 360 stays 360, and a tilt of ±8 degrees becomes 0,
            // so the piece levels out.
            f.giroObj = Mathf.Round(f.giroObj / 360f) * 360f;   // al derecho, sin girar de más
            if (sonar)
            {
                Sonar(s => s.SonarEncaje());
                // Only a snap with sound can end the game, which keeps Armar's silent snaps from
                // counting as a win.
                if (Faltan == 0) Ganar();
            }
        }

        void Ganar()
        {
            terminado = true;
            fin = Time.time - inicio;
            Sonar(s => s.SonarPremio());

            // Aparece el premio: el cuadro terminado.
            var cuadro = plaza.Obra(obras[obra]);
            // The finished picture is placed on the table as a prize; Empezar removes it again
            // through QuitarPremio.
            Premio(obras[obra], new Vector3(0f, Alto + 0.03f, 0.18f), 0.55f, 0f);

            int n = niveles[nivel];
            var acciones = new List<Interfaz.BotonJuego>();
            // The next-level button appears only when a larger level exists.
            if (nivel < niveles.Length - 1)
                acciones.Add(new Interfaz.BotonJuego($"Seguir con {niveles[nivel + 1]} piezas", () => Nivel(nivel + 1), true));
            acciones.Add(new Interfaz.BotonJuego("Otra imagen", () => Empezar(nivel, otraObra: true)));
            acciones.Add(new Interfaz.BotonJuego("Mirar", () => Ui.OcultarCartel()));
            Ui.MostrarCartel("¡Armado!",
                             $"«{cuadro?.titulo}» en {n} piezas · {movimientos} movimientos · {Juego.Reloj(fin)}",
                             acciones.ToArray());
        }

        /// Encaja una de las piezas que faltan.
        public void ResolverUna()
        {
            // Counts as a move and goes through Encajar with sound, so solving the last piece this
            // way also wins.
            var f = fichas.Find(x => !x.puesta);
            if (f != null) { movimientos++; Encajar(f, sonar: true); }
        }

        public override void Tecla(Keyboard kb)
        {
            if (kb.rKey.wasPressedThisFrame) Empezar(nivel, otraObra: true);
        }

        /// El estado se refresca unas cuatro veces por segundo.
        public override void Actualizar()
        {
            if (Time.time >= proximoEstado)
            {
                proximoEstado = Time.time + 0.25f;
                // The clock freezes at fin once the game ends; while the finished picture is on
                // display at start, fin is still 0.
                int n = fichas.Count;
                Ui.EstadoJuego($"{n} piezas · puestas {n - Faltan} de {n} · {Juego.Reloj(terminado ? fin : Time.time - inicio)}");
            }
        }

        protected override void Update()
        {
            base.Update();
            // Las piezas van suaves hacia donde tienen que estar.
            float k = 1f - Mathf.Exp(-Time.deltaTime * 14f);
            // The factor is 1 - exp(-14·dt): about 0.21 per frame at 60 fps, the same easing at
            // any frame rate.
            foreach (var f in fichas)
            {
                f.pos = Vector3.Lerp(f.pos, f.posObj, k);
                // LerpAngle takes the short way round, so 350 to 0 turns 10 degrees rather than
                // 350.
                f.giro = Mathf.LerpAngle(f.giro, f.giroObj, k);
                f.t.localPosition = f.pos;
                f.t.localRotation = Quaternion.Euler(0, f.giro, 0);
            }
        }
    }
}
