/*
 * Card-matching game laid on a table. Armar builds the table, a front material per sticker, the
 * camera and a first deal. Entrar adds the level buttons and deals again. Repartir lays out a
 * shuffled grid of paired cards; Tocar runs the two-card turn logic through primera and segunda.
 * Actualizar turns mismatches back after a pause and refreshes the status line, while Update
 * animates each card's turn toward its target angle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Paseo
{
    public class Memoria : Juego
    {
        private const float Alto = 0.8f;
        private const float Ancho = 1.9f;
        private const float Fondo = 1.15f;
        private const float Espesor = 0.004f;
        /// <summary>
        /// Card width over length; a card's width is always its length times this.
        /// </summary>
        private const float Aspecto = 0.72727275f;

        /// <summary>
        /// Pair counts per level. nivel indexes this array and is not itself a pair count.
        /// </summary>
        private int[] niveles;
        private string[] obras;
        private int intentos;
        private int pares;
        private float inicio;
        private float fin;
        /// <summary>
        /// esperaHasta is when a mismatched pair turns back; proximoEstado throttles status
        /// updates.
        /// </summary>
        private float esperaHasta;
        private float proximoEstado;
        private bool terminado;
        private Transform cartasRaiz;
        private Material dorso;
        private Material canto;
        private Mesh malla;
        /// <summary>
        /// The face-up cards of the current turn. segunda set means a full pair is showing and
        /// waiting.
        /// </summary>
        private Carta primera;
        private Carta segunda;
        /// <summary>
        /// Armar deals index 1 before any button is pressed.
        /// </summary>
        private int nivel = 1;
        private readonly List<Carta> cartas = new List<Carta>();
        private readonly Dictionary<string, Material> frentes = new Dictionary<string, Material>();
        private List<Image> botonesNivel = new List<Image>();

        public override string Nombre => "Memoria";
        public override string Linea => "pares de stickers, de 3 a 12";
        public override string Ayuda => "Tocá dos cartas para darlas vuelta · R: barajar de nuevo · Esc: volver al parque";

        public int Pares => pares;
        public bool Terminado => terminado;
        public int Cantidad => cartas.Count;

        public override void Armar()
        {
            niveles = plaza.Datos.memoria.niveles;
            obras = plaza.Datos.memoria.obras;
            Mesa(Ancho, Fondo, Alto, new Color(0.26f, 0.42f, 0.36f));
            dorso = mat.Textura(plaza.Recurso("juegos/cartas/dorso.png"), true, 0.3f);
            canto = mat.Color(new Color(0.93f, 0.92f, 0.88f), 0.2f);
            foreach (string obra in obras)
            {
                // One front material per sticker id. A missing image falls back to Recurso's white
                // texture.
                frentes[obra] = mat.Textura(plaza.Recurso("juegos/cartas/" + obra + ".png"), true, 0.3f);
            }
            cartasRaiz = Dinamico("cartas");
            Rotulo(new Vector3(1.25f, 0f, -0.35f), "memoria", -18f);
            Camara = NuevaCamara(new Vector3(0f, 2.15f, -0.95f), new Vector3(0f, Alto, 0.04f), 52f);
            Repartir(1);
        }

        public override void Entrar()
        {
            // Only the first row of button images is kept, so Nivel can highlight the current
            // level. Each button maps its pair count back to an index with IndexOf, so duplicate
            // counts select the first match.
            botonesNivel = Ui.BotonesJuego(new Interfaz.BotonJuego[][]
            {
                Array.ConvertAll(niveles, n => new Interfaz.BotonJuego(n + " pares", () => Nivel(Array.IndexOf(niveles, n)), false)),
                new Interfaz.BotonJuego[]
                {
                    new Interfaz.BotonJuego("Barajar de nuevo", () => Nivel(nivel), false),
                    new Interfaz.BotonJuego("Volver al parque", () => plaza.Salir(), true)
                }
            })[0];
            Nivel(nivel);
        }

        public void Nivel(int i)
        {
            Ui.OcultarCartel();
            // The index is clamped to a valid level, then the button at the resulting nivel is
            // marked.
            Repartir(Mathf.Clamp(i, 0, niveles.Length - 1));
            for (int b = 0; b < botonesNivel.Count; b++)
            {
                Ui.MarcarBoton(botonesNivel[b], b == nivel);
            }
        }

        private void Repartir(int i)
        {
            nivel = i;
            foreach (Carta carta in cartas)
            {
                // Every old card object is destroyed before dealing.
                Destroy(carta.t.gameObject);
            }
            cartas.Clear();
            primera = segunda = null;

            // Pairs are capped by the number of stickers: a 12-pair level with 8 stickers deals 8
            // pairs. Shuffling first means each deal picks random stickers; each is added twice,
            // then the deck is shuffled.
            int cantidadPares = Mathf.Min(niveles[nivel], obras.Length);
            List<string> disponibles = new List<string>(obras);
            Barajar(disponibles, azar);
            List<string> mazo = new List<string>();
            for (int n = 0; n < cantidadPares; n++)
            {
                mazo.Add(disponibles[n]);
                mazo.Add(disponibles[n]);
            }
            Barajar(mazo, azar);

            int total = mazo.Count;
            // Rows are the largest divisor of the card count not above its square root. 16 cards
            // give 4×4, 12 give 3×4, 10 give 2×5 and 14 give 2×7.
            int filas = Mathf.Max(1, Mathf.FloorToInt(Mathf.Sqrt(total)));
            while (total % filas != 0)
            {
                filas--;
            }
            int columnas = total / filas;
            // Cards fill a 1.7 by 1.0 area. Length is the smallest of 0.36, 88% of the row pitch,
            // and 88% of the column pitch converted through Aspecto. For 3×4: pasoX 0.425, pasoZ
            // 0.333, largo 0.293, width 0.213.
            float pasoX = 1.6999999f / columnas;
            float pasoZ = 1f / filas;
            float largo = Mathf.Min(0.36f, pasoZ * 0.88f, pasoX * 0.88f / Aspecto);
            float anchoCarta = largo * Aspecto;

            // Card size depends on the layout, so the previous mesh is destroyed and a new one
            // built on each deal.
            if (malla != null)
            {
                Destroy(malla);
            }
            malla = Malla.Carta(anchoCarta, largo, Espesor);

            for (int o = 0; o < total; o++)
            {
                int columna = o % columnas;
                int fila = o / columnas;
                // Materials are given as sticker front, back and edge.
                GameObject go = Formas.Objeto("carta", cartasRaiz, malla, new Material[] { frentes[mazo[o]], dorso, canto });
                go.AddComponent<BoxCollider>().size = new Vector3(anchoCarta, 0.02f, largo);
                // Cards start face down with giro already equal to giroObj, so they don't animate
                // on deal. Each has a random yaw within ±2.5° and sits just above the table top,
                // centred on the grid.
                Carta carta = new Carta
                {
                    t = go.transform,
                    id = mazo[o],
                    giro = 180f,
                    giroObj = 180f,
                    yaw = (float)(azar.NextDouble() - 0.5) * 5f,
                    pos = new Vector3(-(columnas - 1) * pasoX * 0.5f + columna * pasoX, 0.804f, -(filas - 1) * pasoZ * 0.5f + fila * pasoZ)
                };
                Colocar(carta);
                cartas.Add(carta);
            }
            intentos = pares = 0;
            inicio = Time.time;
            terminado = false;
        }

        private void Colocar(Carta c)
        {
            // During a turn the card lifts in an arc of up to 0.07, highest at 90° left to go and
            // zero at both ends. Differences of 0.5° or less get no lift, and matched cards rest
            // 0.006 higher.
            float diferencia = Mathf.Abs(c.giro - c.giroObj);
            float salto = 0.07f * Mathf.Sin(Mathf.PI * Mathf.Clamp01(1f - diferencia / 180f)) * (diferencia > 0.5f ? 1f : 0f);
            c.t.localPosition = c.pos + Vector3.up * (salto + (c.hecha ? 0.006f : 0f));
            c.t.localRotation = Quaternion.Euler(0f, c.yaw, 0f) * Quaternion.Euler(0f, 0f, c.giro);
        }

        private void DarVuelta(Carta c, bool arriba)
        {
            // Only the target angle changes here; Update animates the turn.
            c.arriba = arriba;
            c.giroObj = arriba ? 0f : 180f;
            Sonar(s => s.SonarVuelta());
        }

        public override void Soltar(Vector2 pos, bool clic)
        {
            RaycastHit hit;
            // Only clicks count, tested with a 10-unit ray. A hit on something other than a card
            // gives index -1, which Tocar ignores.
            if (!clic || !Physics.Raycast(Rayo(pos), out hit, 10f))
            {
                return;
            }
            Tocar(cartas.FindIndex(x => x.t == hit.transform));
        }

        public void Tocar(int i)
        {
            if (terminado || i < 0 || i >= cartas.Count)
            {
                return;
            }
            Carta carta = cartas[i];
            if (carta.arriba || carta.hecha)
            {
                return;
            }
            // A third card tapped while a mismatched pair is showing turns that pair back at once
            // instead of waiting.
            if (segunda != null)
            {
                DarVuelta(primera, false);
                DarVuelta(segunda, false);
                primera = segunda = null;
            }
            DarVuelta(carta, true);
            if (primera == null)
            {
                primera = carta;
                return;
            }
            segunda = carta;
            // One attempt is counted for each pair revealed.
            intentos++;
            if (primera.id == segunda.id)
            {
                primera.hecha = segunda.hecha = true;
                Colocar(primera);
                primera = segunda = null;
                pares++;
                Sonar(s => s.SonarAcierto());
                // The game is won when every card is matched.
                if (pares * 2 == cartas.Count)
                {
                    Ganar();
                }
            }
            else
            {
                // The mismatched pair stays visible 1.1 s before Actualizar turns it back.
                esperaHasta = Time.time + 1.1f;
            }
        }

        public int ParDe(int i)
        {
            // Index of the other card with the same sticker, or -1 if there is none.
            return cartas.FindIndex(x => x != cartas[i] && x.id == cartas[i].id);
        }

        public int Tapada()
        {
            // Index of the first card not yet matched, or -1 when all are matched.
            return cartas.FindIndex(x => !x.hecha);
        }

        public int OtraDistinta(int i)
        {
            return cartas.FindIndex(x => !x.hecha && x.id != cartas[i].id);
        }

        /// <summary>
        /// Taps each unmatched card and then its partner, matching the pairs one by one.
        /// </summary>
        public void ResolverTodo()
        {
            for (int i = 0; i < cartas.Count; i++)
            {
                if (!cartas[i].hecha)
                {
                    Tocar(i);
                    Tocar(ParDe(i));
                }
            }
        }

        private void Ganar()
        {
            terminado = true;
            // Elapsed time is frozen here, so the status line stops counting.
            fin = Time.time - inicio;
            Sonar(s => s.SonarPremio());
            List<Interfaz.BotonJuego> botones = new List<Interfaz.BotonJuego>();
            // Continuing to the next level is offered only when a larger level exists.
            if (nivel < niveles.Length - 1)
            {
                botones.Add(new Interfaz.BotonJuego("Seguir con " + niveles[nivel + 1] + " pares", () => Nivel(nivel + 1), true));
            }
            botones.Add(new Interfaz.BotonJuego("Otra vez", () => Nivel(nivel), false));
            botones.Add(new Interfaz.BotonJuego("Mirar", () => Ui.OcultarCartel(), false));
            Ui.MostrarCartel("¡Todos los pares!", pares + " pares en " + intentos + " intentos · " + Reloj(fin), botones.ToArray());
        }

        public override void Tecla(Keyboard kb)
        {
            // R deals the current level again.
            if (kb.rKey.wasPressedThisFrame)
            {
                Nivel(nivel);
            }
        }

        public override void Actualizar()
        {
            if (segunda != null && Time.time > esperaHasta)
            {
                DarVuelta(primera, false);
                DarVuelta(segunda, false);
                primera = segunda = null;
            }
            // The status line is rebuilt at most four times a second.
            if (Time.time >= proximoEstado)
            {
                proximoEstado = Time.time + 0.25f;
                Ui.EstadoJuego("Pares " + pares + " de " + (cartas.Count / 2) + " · intentos " + intentos + " · " + Reloj(terminado ? fin : Time.time - inicio));
            }
        }

        protected override void Update()
        {
            base.Update();
            // Turning runs at 540° per second, so a half turn takes a third of a second.
            float paso = 540f * Time.deltaTime;
            foreach (Carta c in cartas)
            {
                if (c.giro != c.giroObj)
                {
                    c.giro = Mathf.MoveTowards(c.giro, c.giroObj, paso);
                    Colocar(c);
                }
            }
        }

        /// <summary>
        /// Per-card state: its object, sticker id, face-up and matched flags, current and target
        /// roll angle, random yaw and resting position.
        /// </summary>
        private class Carta
        {
            public Transform t;
            public string id;
            public bool arriba;
            public bool hecha;
            public float giro;
            public float giroObj;
            public float yaw;
            public Vector3 pos;
        }
    }
}
