/*
 * The exhibited piece. Crear builds it under a parent by style: a thin sticker sheet or a thick
 * standing body out of Malla.Lamina, a canvas with its stretcher back out of Malla.Dorso, or a
 * cloth banner out of Malla.Tela hung from its top centre. Callers own the piece's own transform,
 * so every turn, sway, entrance and highlight of the piece's own happens on Raiz, an inner child;
 * Foco marks the visual centre beside it. Update eases the half turns that DarVuelta asks for,
 * sways hanging pieces, plays the entrance of Aparecer and steps animated sprite sheets frame by
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Paseo
{
    /// Las texturas de una obra. Las cuatro primeras nunca faltan (si falta el archivo
    /// llega la blanca); el estandarte, su dorso y el fondo solo si los datos los nombran.
    public class TexturasPieza
    {
        public Texture2D impresion, silueta, dorso, cartela;
        public Texture2D estandarte, estandarteDorso;   // la banderola, de los dos lados
        public Texture2D fondo;                         // reinterpretación o collage
    }

    /// Una obra expuesta. El objeto de la pieza lo ubica quien la pone (la parada, el
    /// tendal, los juegos); lo que la pieza hace por su cuenta (darse vuelta, mecerse,
    /// aparecer, resaltarse) lo hace en su raíz, un hijo que lleva todo lo que se ve.
    public class Pieza : MonoBehaviour
    {
        public PiezaDatos Datos { get; private set; }
        /// <summary>
        /// The stop that shows it, or null for pieces outside a stop (games, prizes, the piece that
        /// peeks out of a closed room).
        /// </summary>
        public Parada Parada { get; set; }
        public int Indice { get; set; }             // su lugar en Parada.Piezas
        public Transform Raiz { get; private set; }
        public Transform Foco { get; private set; }
        public Transform Atril { get; set; }
        public Vector3 PuntoDeLectura { get; set; }
        public float Ancho { get; private set; }
        public float Alto { get; private set; }
        /// <summary>
        /// The larger of width and height: a figure 1.2 wide and 2.1 high has Tamano 2.1.
        /// </summary>
        public float Tamano => Mathf.Max(Ancho, Alto);

        /// <summary>Grados de más alrededor del eje vertical (el dragón da su vuelta con esto).</summary>
        public float GiroExtra { set { giroExtra = value; Acomodar(); } }
        /// <summary>Colgada, se mece en sus broches; al soltarla se aquieta de a poco.</summary>
        public bool Mece { set { mece = value; } }
        public bool DadaVuelta { get; private set; }

        // La media vuelta tarda esto en segundos.
        const float TiempoVuelta = 0.8f;

        private bool cuelga;
        private float fase;                       // el ritmo propio de cada una
        private Renderer halo;
        private readonly List<Renderer> partes = new List<Renderer>();
        private readonly List<Collider> choques = new List<Collider>();
        private bool escondida, resaltada;

        /// <summary>
        /// giro eases from giroDesde to giroHacia over TiempoVuelta after giroInicio; giroHacia
        /// only grows by half turns and is wrapped into 0..360 once a turn ends.
        /// </summary>
        private float giro, giroDesde, giroHacia, giroInicio, giroExtra;
        private bool girando;
        private bool mece;
        private float meceFuerza;                 // de 0 (quieta) a 1 (meciéndose)
        private float entradaInicio = -1f, entradaDura;

        // Hoja de cuadros: la malla del dibujo, que cambia su UV a cada cuadro.
        private Mesh dibujo;
        private int columnas = 1, filas = 1, cuadros = 1, cuadro;
        private float proximoCuadro;

        /// <summary>
        /// Builds the piece under padre at local zero. Standing pieces have their origin at the
        /// base centre of the figure's box; a hanging piece (cuelga) and every banner have it at
        /// the top edge, where the pegs go.
        /// </summary>
        public static Pieza Crear(PiezaDatos d, TexturasPieza tex, Estilo estilo, float alto, float espesor,
            bool cuelga, Transform padre, Materiales mat)
        {
            var go = new GameObject("pieza-" + d.id);
            go.transform.SetParent(padre, false);
            var p = go.AddComponent<Pieza>();
            p.Datos = d;
            p.Alto = alto;
            p.fase = Fase(d.id);
            // la banderola cuelga siempre del centro de su borde de arriba
            p.cuelga = cuelga || estilo == Estilo.Estandarte;

            p.Raiz = new GameObject("raiz").transform;
            p.Raiz.SetParent(go.transform, false);
            // El foco no es hijo de la raíz: no sube ni crece con la entrada.
            p.Foco = new GameObject("foco").transform;
            p.Foco.SetParent(go.transform, false);
            p.Foco.localPosition = new Vector3(0, p.cuelga ? -alto * 0.5f : alto * 0.5f, 0);

            if (estilo == Estilo.Estandarte) p.Estandarte(d, tex, alto, mat);
            else p.Lamina(d, tex, estilo, alto, espesor, mat);

            p.ActualizarPartes();
            p.Acomodar();
            return p;
        }

        /// La lámina (fina o de cuerpo) y el lienzo: la misma figura con su canto.
        private void Lamina(PiezaDatos d, TexturasPieza tex, Estilo estilo, float alto, float espesor, Materiales mat)
        {
            var malla = Malla.Lamina(d, alto, espesor, out float ancho);
            Ancho = ancho;
            // El vidrio del frente: apenas un brillo recortado con la silueta, el dibujo se ve a través.
            var vidrio = mat.Textura(tex.silueta, true, 0.9f);
            vidrio.color = new Color(1f, 1f, 1f, 0.12f);
            var impresion = mat.Textura(tex.impresion, true, 0.3f);
            // El lienzo lleva atrás la tela cruda; su dorso va en el bastidor.
            var atras = estilo == Estilo.Cuadro ? mat.ColorLamina(Formas.Papel, 0.05f) : mat.Textura(tex.dorso, true, 0.3f);
            var canto = estilo == Estilo.Lamina ? mat.ColorLamina(Formas.Vinilo, 0.5f) : mat.ColorLamina(Formas.Papel, 0.15f);
            bool animada = d.animado && Cuadros(d) > 1;
            // Los materiales van por submalla: 0 frente, 1 dibujo, 2 dorso, 3 canto. La animada deja
            // la submalla del dibujo al vidrio y pinta sus cuadros en un cuadro propio.
            var hoja = Formas.Objeto(estilo == Estilo.Cuadro ? "lienzo" : "lamina", Raiz, malla,
                vidrio, animada ? vidrio : impresion, atras, canto);
            if (cuelga) hoja.transform.localPosition = new Vector3(0, -alto, 0);
            hoja.AddComponent<BoxCollider>();        // se ajusta a la malla

            float s = Malla.Escala(d, alto);
            float zAtras = espesor * 0.5f;
            if (estilo == Estilo.Cuadro)
            {
                // el bastidor, dos centímetros detrás de la tela
                var bastidor = Formas.Objeto("bastidor", hoja.transform, Malla.Dorso(d, alto), mat.Textura(tex.dorso, true, 0.2f));
                bastidor.transform.localPosition = new Vector3(0, 0, zAtras + 0.02f);
                zAtras += 0.02f;
            }
            if (animada) Animar(d, impresion, hoja.transform, s, -espesor * 0.5f - 0.0005f);

            // El halo: la silueta agrandada detrás de la figura, prendida solo al resaltarla.
            // La imagen entera es un cuadrado de lado s, centrado en x sobre la caja y con la base de
            // la caja en y = 0, como la arma Malla: su centro queda en ((0.5 - cx)·s, (0.5 - y0)·s).
            float cx = (d.caja[0] + d.caja[2]) * 0.5f;
            bool rectangulo = estilo == Estilo.Cuadro || d.contornos == null || d.contornos.Length == 0;
            var h = Formas.Objeto("halo", hoja.transform, Malla.Plano(s * 1.08f, s * 1.08f, 0.5f, 0.5f), mat.Halo(tex.silueta, rectangulo));
            h.transform.localPosition = new Vector3((0.5f - cx) * s, (0.5f - d.caja[1]) * s, zAtras + 0.004f);
            halo = h.GetComponent<Renderer>();
            halo.enabled = false;
        }

        /// La banderola: una tela que cuelga del centro de arriba y se ve de los dos lados.
        private void Estandarte(PiezaDatos d, TexturasPieza tex, float alto, Materiales mat)
        {
            // el mismo ancho que tendría la lámina de esa figura
            float ancho = Ancho = (d.caja[2] - d.caja[0]) * Malla.Escala(d, alto);
            var frente = mat.Tela(tex.estandarte != null ? tex.estandarte : tex.impresion, ancho, fase);
            var atras = mat.Tela(tex.estandarteDorso != null ? tex.estandarteDorso : tex.dorso, ancho, fase);
            // Malla.Tela cuelga del origen hacia la derecha: se corre medio ancho a la izquierda.
            var tela = Formas.Objeto("tela", Raiz, Malla.Tela(ancho, alto), frente, atras);
            tela.transform.localPosition = new Vector3(-ancho * 0.5f, 0, 0);
            tela.AddComponent<BoxCollider>();

            var h = Formas.Objeto("halo", Raiz, Malla.Plano(ancho * 1.06f, alto * 1.04f, 0.5f, 0.5f), mat.Halo(tex.silueta, true));
            h.transform.localPosition = new Vector3(0, -alto * 0.5f, 0.012f);
            halo = h.GetComponent<Renderer>();
            halo.enabled = false;
        }

        /// <summary>
        /// Frames are read left to right, then top to bottom: with 4 columns, frame 5 is column 1
        /// of the second row. cuadros caps the count when the last row is not full.
        /// </summary>
        private static int Cuadros(PiezaDatos d)
        {
            int enHoja = Mathf.Max(1, d.columnas) * Mathf.Max(1, d.filas);
            return d.cuadros > 1 ? Mathf.Min(d.cuadros, enHoja) : enHoja;
        }

        /// El dibujo animado: un cuadro propio entre el dibujo y el vidrio, con la UV del cuadro que va.
        private void Animar(PiezaDatos d, Material impresion, Transform hoja, float s, float z)
        {
            columnas = Mathf.Max(1, d.columnas);
            filas = Mathf.Max(1, d.filas);
            cuadros = Cuadros(d);
            float cx = (d.caja[0] + d.caja[2]) * 0.5f;
            Vector3 P(float u, float v) { return new Vector3((u - cx) * s, (v - d.caja[1]) * s, z); }
            var c = new Malla.Constructor(1);
            c.Quad(0, P(0, 0), P(0, 1), P(1, 1), P(1, 0), Vector3.back,
                new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0));
            dibujo = c.Armar("dibujo-" + d.id);
            Formas.Objeto("dibujo", hoja, dibujo, impresion);
            cuadro = 0;
            PonerCuadro(0);
            proximoCuadro = Time.time + Duracion(0);
        }

        private void PonerCuadro(int k)
        {
            int col = k % columnas, fila = k / columnas;
            // La fila 0 es la de arriba de la imagen, donde v vale 1.
            float u0 = col / (float)columnas, u1 = (col + 1f) / columnas;
            float v0 = 1f - (fila + 1f) / filas, v1 = 1f - fila / (float)filas;
            // En el orden de las esquinas del cuadro: abajo-izq, arriba-izq, arriba-der, abajo-der.
            dibujo.SetUVs(0, new List<Vector2> { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0) });
        }

        // ms de cada cuadro; sin dato, un décimo de segundo.
        private float Duracion(int k)
        {
            var ms = Datos.duraciones;
            return ms != null && k < ms.Length && ms[k] > 0 ? ms[k] / 1000f : 0.1f;
        }

        /// <summary>
        /// A steady phase from the id, so each piece keeps its own rhythm and the same one on every
        /// run.
        /// </summary>
        private static float Fase(string id)
        {
            int h = 17;
            foreach (char ch in id) h = unchecked(h * 31 + ch);
            return (h & 0xffff) / 65535f * Mathf.PI * 2f;
        }

        /// <summary>
        /// Takes in every renderer and collider now under Raiz, the pegs added after Crear among
        /// them, so hiding, showing and highlighting cover them. Parts added while hidden are
        /// hidden too.
        /// </summary>
        public void ActualizarPartes()
        {
            partes.Clear();
            choques.Clear();
            foreach (var r in Raiz.GetComponentsInChildren<Renderer>(true))
                if (r != halo) partes.Add(r);
            choques.AddRange(Raiz.GetComponentsInChildren<Collider>(true));
            if (escondida) Mostrar(false);
        }

        /// <summary>Media vuelta para ver el dorso; otra vez, y vuelve al frente.</summary>
        public void DarVuelta()
        {
            DadaVuelta = !DadaVuelta;
            // Siempre para el mismo lado: 0 → 180 → 360, que es el frente otra vez.
            Girar(giroHacia + 180f);
        }

        /// <summary>De frente otra vez, por el lado más corto.</summary>
        public void Enderezar()
        {
            DadaVuelta = false;
            giro = Mathf.Repeat(giro, 360f);
            Girar(giro > 180f ? 360f : 0f);
        }

        private void Girar(float hacia)
        {
            giroDesde = giro;
            giroHacia = hacia;
            giroInicio = Time.time;
            girando = true;
        }

        /// <summary>
        /// Shows the piece, hidden or not, and plays its entrance: it grows out of its origin (the
        /// base, or the pegs when it hangs) with a small overshoot while finishing a whole turn.
        /// </summary>
        public void Aparecer(float segundos)
        {
            escondida = false;
            Mostrar(true);
            entradaInicio = Time.time;
            entradaDura = segundos;
            Acomodar();
        }

        /// <summary>Apaga lo que se ve y lo que se toca, hasta que aparezca.</summary>
        public void Esconder()
        {
            escondida = true;
            entradaInicio = -1f;
            Mostrar(false);
            Acomodar();
        }

        /// <summary>
        /// Called every frame by the hover and the nearby piece, so it only acts on a change. A
        /// hidden piece keeps its halo off until it appears.
        /// </summary>
        public void Resaltar(bool si)
        {
            if (resaltada == si) return;
            resaltada = si;
            halo.enabled = si && !escondida;
        }

        private void Mostrar(bool si)
        {
            // Lo destruido después de juntarlo (los colisionadores de los broches) da null.
            foreach (var r in partes) if (r != null) r.enabled = si;
            foreach (var c in choques) if (c != null) c.enabled = si;
            halo.enabled = si && resaltada;
        }

        private void Update()
        {
            // Lo que estaba en marcha al empezar el cuadro se aplica una vez más al terminar.
            bool mover = girando || entradaInicio >= 0f || mece || meceFuerza > 0f;

            if (girando)
            {
                float f = Mathf.Clamp01((Time.time - giroInicio) / TiempoVuelta);
                giro = Mathf.Lerp(giroDesde, giroHacia, Mathf.SmoothStep(0f, 1f, f));
                if (f >= 1f)
                {
                    girando = false;
                    giro = giroHacia = Mathf.Repeat(giroHacia, 360f);
                }
            }
            // se mece o se aquieta en un par de segundos
            meceFuerza = Mathf.MoveTowards(meceFuerza, mece ? 1f : 0f, Time.deltaTime * 0.6f);

            if (cuadros > 1 && Time.time >= proximoCuadro)
            {
                cuadro = (cuadro + 1) % cuadros;
                PonerCuadro(cuadro);
                proximoCuadro += Duracion(cuadro);
                // tras una pausa larga no corre para alcanzar el reloj
                if (proximoCuadro < Time.time) proximoCuadro = Time.time + Duracion(cuadro);
            }

            if (mover) Acomodar();
        }

        /// <summary>
        /// Writes Raiz from the state: the sway about the pegs (roll in the sheet's plane and a
        /// small flap out of it) on top of the yaw, which adds the inspection turn, GiroExtra and
        /// the entrance turn; the entrance also sets the scale.
        /// </summary>
        private void Acomodar()
        {
            float escala = 1f, vueltaEntrada = 0f;
            if (entradaInicio >= 0f)
            {
                float f = Mathf.Clamp01((Time.time - entradaInicio) / entradaDura);
                // Crece y se pasa un poco antes de asentarse: 0 en f 0, ~1.1 en f 0.6, 1 en f 1.
                float g = f - 1f;
                escala = Mathf.Max(0.001f, 1f + 2.70158f * g * g * g + 1.70158f * g * g);
                vueltaEntrada = -360f * g * g;      // una vuelta entera que se frena al llegar
                if (f >= 1f) entradaInicio = -1f;
            }
            float balanceo = 0f, cabeceo = 0f;
            if (meceFuerza > 0f)
            {
                // Unos pocos grados, cada una a su ritmo.
                balanceo = Mathf.Sin(Time.time * 1.4f + fase) * 2.5f * meceFuerza;
                cabeceo = Mathf.Sin(Time.time * 0.9f + fase * 1.3f) * 4f * meceFuerza;
            }
            Raiz.localRotation = Quaternion.Euler(cabeceo, 0f, balanceo)
                * Quaternion.Euler(0f, giro + giroExtra + vueltaEntrada, 0f);
            Raiz.localScale = Vector3.one * escala;
        }
    }
}
