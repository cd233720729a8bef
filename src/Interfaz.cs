/*
 * Builds the whole screen-space interface in code and keeps its panels in step with the tour.
 * Armar runs first and creates the canvas, the fade curtain and the loading screen. Completar then
 * builds every other panel from the catalog and game data held in Arranque, and Conectar stores
 * the Recorrido that every button reaches through rec?., so clicks made before it is set do
 * nothing. Most public methods only set texts and a target alpha field. Update then eases each
 * CanvasGroup toward its target using unscaled real time, so panels keep fading while game time is
 * paused. Timed effects run as coroutines: the loading fade, the curtain, the flash and the
 * flames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Paseo
{
    // Todo lo que ve la visitante: lo arma por código, sin prefabs. Una interfaz sobria: fondos
    // casi blancos, negro y un rojo de acento, como los letreros del museo.
    public class Interfaz : MonoBehaviour
    {
        /// <summary>
        /// Palette. Papel is the near-white panel fill at 0.95 alpha, Tinta is dark text and the
        /// selected-button fill, Claro is the unselected-button fill and Rojo is the accent. Every
        /// selected/unselected state in this class is just a swap between a Tinta background with
        /// Papel text and a Claro background with Tinta text.
        /// </summary>
        private static readonly Color Papel = new Color(0.980f, 0.976f, 0.965f, 0.95f);
        private static readonly Color Tinta = new Color(0.094f, 0.090f, 0.106f);
        private static readonly Color Gris = new Color(0.400f, 0.390f, 0.420f);
        private static readonly Color Rojo = new Color(0.867f, 0.192f, 0.153f);
        private static readonly Color Claro = new Color(0.930f, 0.920f, 0.900f);

        /// <summary>
        /// Set in Armar before any panel is built. Texto picks negrita when fuerte is true, so both
        /// fonts must be present before the first Texto call.
        /// </summary>
        private Font regular;
        private Font negrita;
        private Canvas canvas;
        /// <summary>
        /// Shared sprites built once in Armar. redondo has 16-pixel corners on a 64-pixel square,
        /// and circulo is fully round. Fondo falls back to redondo when no sprite is passed.
        /// </summary>
        private Sprite redondo;
        private Sprite circulo;

        /// <summary>
        /// Null until Conectar is called. Every button lambda and helper reads it through null
        /// checks, so early clicks do nothing and the mode falls back to Modo.Guiado.
        /// </summary>
        private Recorrido rec;

        /// <summary>
        /// Background Images returned by Boton, in creation order. The highlight loops treat the
        /// list index as the mode, angle or room number, so buttons must be added in exactly that
        /// order.
        /// </summary>
        private readonly List<Image> botonesModo = new List<Image>();
        private readonly List<Image> botonesAngulo = new List<Image>();
        private readonly List<Image> botonesParada = new List<Image>();

        private RectTransform lienzo;
        private CanvasGroup cargando, intro, telon, ficha, controles, barraParadas, viaje, aviso;
        private Text cargandoTexto, viajeTexto, avisoTexto, ayudaTexto;
        private Text fichaEncabezado, fichaTitulo, fichaDetalle, fichaAutor, fichaLicencia, fichaParada, fichaPie, sonidoTexto, vueltaTexto;
        private Image cargandoBarra;
        private GameObject filaSeguir, filaCaminar, filaSaltos;
        /// <summary>
        /// Target alphas, always set to 0 or 1 by the public methods. Update eases the real
        /// CanvasGroup alpha toward them, so these fields tell where a panel is heading, not what
        /// is on screen right now.
        /// </summary>
        private float alfaFicha, alfaControles, alfaBarra, alfaViaje, alfaAviso, alfaIntro;
        private bool ayudaVisible = true;
        /// <summary>
        /// Real time of the previous Update. It starts at 0, so on the first frame the difference
        /// is large and Update clamps it to 0.25.
        /// </summary>
        private float ultimoCuadro;
        /// <summary>
        /// Starts at 1 so the mode bar is visible before ActualizarFilas first computes it.
        /// </summary>
        private float alfaModos = 1f;
        private CanvasGroup grupoModos;

        /// <summary>
        /// Must run before everything else in this class. It stores the fonts, makes the sprites,
        /// and creates the overlay canvas together with the curtain and loading screen, which have
        /// to exist while the catalog is still loading.
        /// </summary>
        public void Armar(Font regular, Font negrita)
        {
            this.regular = regular;
            this.negrita = negrita;
            redondo = SpriteRedondeado(64, 16f);
            circulo = SpriteRedondeado(64, 32f);

            var raiz = new GameObject("Interfaz", typeof(RectTransform));
            canvas = raiz.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // An overlay canvas with sorting order 10 draws above overlay canvases that have a
            // lower order.
            canvas.sortingOrder = 10;
            var escala = raiz.AddComponent<CanvasScaler>();
            escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Scaling is measured against 1280×720, and a match of 0.5 blends the width and height
            // ratios logarithmically. At 1920×1080 both ratios are 1.5, so everything scales by
            // 1.5. At 2560×1080 the ratios are 2 and 1.5, which gives a scale of about 1.73.
            escala.referenceResolution = new Vector2(1280f, 720f);
            escala.matchWidthOrHeight = 0.5f;
            raiz.AddComponent<GraphicRaycaster>();
            // Every panel is a child of this root. Sibling order under it is draw order, so later
            // children are drawn on top.
            lienzo = (RectTransform)raiz.transform;

            // El Input System necesita un traductor de punteros para que los botones respondan.
            if (EventSystem.current == null)
            {
                var eventos = new GameObject("EventSystem", typeof(EventSystem));
                eventos.AddComponent<InputSystemUIInputModule>().AssignDefaultActions();
            }

            // The curtain is created before the loading screen, so the loading screen sits above
            // it. Completar later raises both above all the panels it builds.
            ArmarTelon();
            ArmarCargando();
        }

        // Después del Arranque, cuando ya hay catálogo y control del recorrido.
        public void Completar()
        {
            // Order matters here. ArmarJuegos creates plazaSeguir before ModoCambiado reads it,
            // and ArmarControles creates the rows that ModoCambiado toggles through
            // ActualizarFilas. ModoCambiado(Modo.Guiado) paints the initial mode highlight.
            // Finally the curtain and then the loading screen are moved to the end, so they draw
            // over every panel built here.
            ArmarMarca();
            ArmarModos();
            ArmarFicha();
            ArmarControles();
            ArmarBarraParadas();
            ArmarViaje();
            ArmarAviso();
            ArmarAyuda();
            ArmarJuegos();
            ArmarParadas();
            ArmarIntro();
            ModoCambiado(Modo.Guiado);
            telon.transform.SetAsLastSibling();
            cargando.transform.SetAsLastSibling();
        }

        public void Ocultar(bool si)
        {
            // Passing true disables the whole canvas without touching any target alpha. When it is
            // enabled again, panels appear at whatever alpha Update has reached in the meantime.
            canvas.enabled = !si;
        }

        public void Conectar(Recorrido r)
        {
            rec = r;
        }

        // ---- armado de bloques ---------------------------------------------------------------

        private static Sprite SpriteRedondeado(int lado, float radio)
        {
            // Draws a white square whose alpha comes from a signed distance to a rounded
            // rectangle, giving a soft edge about one pixel wide. With lado 64 and radio 16, the
            // corner pixel (0,0) is about 5.9 outside the shape and gets alpha 0. The centre is 16
            // inside and gets alpha 1. When radio is half of lado, the shape is a full circle.
            var t = new Texture2D(lado, lado, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            float centro = lado * 0.5f;
            for (int y = 0; y < lado; y++)
            {
                for (int x = 0; x < lado; x++)
                {
                    float dx = Mathf.Max(Mathf.Abs(x + 0.5f - centro) - (centro - radio), 0f);
                    float dy = Mathf.Max(Mathf.Abs(y + 0.5f - centro) - (centro - radio), 0f);
                    float distancia = Mathf.Sqrt(dx * dx + dy * dy) - radio;
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(0.5f - distancia)));
                }
            }
            t.Apply();
            // Como bordes de 9 secciones se guarda el redondeo (más uno de margen). Así se pueden
            // estirar sin que las esquinas se deformen.
            float borde = Mathf.Min(radio + 1f, centro - 1f);
            // Worked borders: radio 16 on 64 gives 17, while radio 32 gives min(33, 31) = 31. The
            // cap keeps opposite borders from overlapping past the centre.
            return Sprite.Create(t, new Rect(0, 0, lado, lado), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(borde, borde, borde, borde));
        }

        private static RectTransform Nuevo(string nombre, Transform padre)
        {
            var go = new GameObject(nombre, typeof(RectTransform));
            // With worldPositionStays false, the new RectTransform keeps its default local values
            // instead of compensating for the parent's transform.
            go.transform.SetParent(padre, false);
            return (RectTransform)go.transform;
        }

        private static void Anclar(RectTransform rt, Vector2 ancla, Vector2 pos)
        {
            // Anchors and pivot share one point, so pos is the offset of that corner or edge. For
            // example, (0,1) with (16,-16) puts the panel's top-left corner 16 units in from the
            // screen's top-left corner. Size comes from sizeDelta or from a ContentSizeFitter.
            rt.anchorMin = rt.anchorMax = rt.pivot = ancla;
            rt.anchoredPosition = pos;
        }

        private static void Estirar(RectTransform rt, float margen = 0f)
        {
            // Fills the parent, inset by margen on every side. The photo mask uses 12, which
            // leaves a 12-unit ring of the frame visible around it.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(margen, margen);
            rt.offsetMax = new Vector2(-margen, -margen);
        }

        private Image Fondo(RectTransform rt, Color c, Sprite s = null, float multiplicador = 1f)
        {
            // The Sliced type keeps the sprite borders at a fixed size. A higher multiplicador
            // means more sprite pixels per unit, so corners draw smaller: Boton's 1.6 turns
            // redondo's 17-pixel border into about 10.6 units.
            var img = rt.gameObject.AddComponent<Image>();
            img.sprite = s == null ? redondo : s;
            img.type = Image.Type.Sliced;
            img.pixelsPerUnitMultiplier = multiplicador;
            img.color = c;
            return img;
        }

        private Text Texto(Transform padre, string s, bool fuerte, int tam, Color c, TextAnchor ancla = TextAnchor.UpperLeft)
        {
            // The label wraps to its rect's width and may grow downward. raycastTarget is off so
            // labels never catch clicks, which leaves them to the Image behind.
            var t = Nuevo("texto", padre).gameObject.AddComponent<Text>();
            t.font = fuerte ? negrita : regular;
            t.fontSize = tam;
            t.color = c;
            t.text = s;
            t.alignment = ancla;
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            // En vertical el texto puede salirse del recuadro en vez de cortarse.
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.raycastTarget = false;
            t.lineSpacing = 1.05f;
            return t;
        }

        private static T Grupo<T>(RectTransform rt, int espacio, RectOffset relleno) where T : HorizontalOrVerticalLayoutGroup
        {
            // Children are sized from their preferred sizes and are never stretched. Callers turn
            // childForceExpandWidth on where texts should span the panel's width.
            var g = rt.gameObject.AddComponent<T>();
            g.spacing = espacio;
            g.padding = relleno;
            g.childControlWidth = g.childControlHeight = true;
            g.childForceExpandWidth = g.childForceExpandHeight = false;
            return g;
        }

        private static void Ajustar(RectTransform rt, bool ancho = true)
        {
            // The panel grows to its content's preferred height. With ancho false, its width is
            // left to anchors or sizeDelta.
            var f = rt.gameObject.AddComponent<ContentSizeFitter>();
            f.horizontalFit = ancho ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;
            f.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        private Image Boton(Transform padre, string etiqueta, System.Action accion, bool primario = false, int tam = 14)
        {
            // Returns the background Image rather than the Button. Callers recolour it to mark
            // selection and reach the label through GetComponentInChildren<Text>.
            var rt = Nuevo("boton " + etiqueta, padre);
            var fondo = Fondo(rt, primario ? Tinta : Claro, redondo, 1.6f);

            var b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = fondo;
            // State tints multiply the Image colour. selectedColor is white, so the selection the
            // EventSystem keeps after a click adds no tint and doesn't leave the button darkened.
            // fadeDuration 0 makes tint changes instant.
            var c = b.colors;
            c.highlightedColor = new Color(0.900f, 0.900f, 0.900f);
            c.pressedColor = new Color(0.750f, 0.750f, 0.750f);
            c.selectedColor = Color.white;
            c.fadeDuration = 0f;
            b.colors = c;
            // Keyboard and gamepad directional input never moves the selection onto these buttons.
            b.navigation = new Navigation { mode = Navigation.Mode.None };
            b.onClick.AddListener(() =>
            {
                // The click sound plays before the action, and only when Sonido.Instancia exists.
                // accion is called directly, so it must be non-null; PonerBotones wraps actions
                // that may be null.
                if (Sonido.Instancia != null) Sonido.Instancia.SonarClic();
                accion();
            });

            var grupo = Grupo<HorizontalLayoutGroup>(rt, 0, new RectOffset(13, 13, 7, 8));
            grupo.childAlignment = TextAnchor.MiddleCenter;

            var texto = Texto(rt, etiqueta, true, tam, primario ? Papel : Tinta, TextAnchor.MiddleCenter);
            // The label never wraps, so a longer label makes the button wider. The padding of
            // 13/13/7/8 is added around it.
            texto.horizontalOverflow = HorizontalWrapMode.Overflow;
            return fondo;
        }

        private static CanvasGroup Grupo(RectTransform rt, float alfa)
        {
            // Sets the starting alpha. The group only takes clicks when it starts visible: the
            // loading screen at 1 blocks input from the first frame, while panels at 0 ignore
            // clicks until Acercar raises their target.
            var g = rt.gameObject.AddComponent<CanvasGroup>();
            g.alpha = alfa;
            g.interactable = g.blocksRaycasts = alfa > 0.5f;
            return g;
        }

        // ---- las partes de la pantalla --------------------------------------------------------

        private void ArmarMarca()
        {
            // Top-left badge holding a red dot and the catalog title, plus a fixed subtitle. The
            // title falls back to a fixed name when Catalogo is missing.
            var rt = Nuevo("marca", lienzo);
            Anclar(rt, new Vector2(0f, 1f), new Vector2(16f, -16f));
            Fondo(rt, Papel);
            var grupo = Grupo<HorizontalLayoutGroup>(rt, 10, new RectOffset(14, 16, 10, 10));
            grupo.childAlignment = TextAnchor.MiddleLeft;
            Ajustar(rt);

            var punto = Nuevo("punto", rt);
            Fondo(punto, Rojo, circulo);
            var le = punto.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = le.preferredHeight = 14f;

            var textos = Nuevo("textos", rt);
            Grupo<VerticalLayoutGroup>(textos, 0, new RectOffset(0, 0, 0, 0));
            var t1 = Texto(textos, Arranque.Catalogo != null ? Arranque.Catalogo.titulo : "Museo del Sticker", true, 19, Tinta);
            t1.horizontalOverflow = HorizontalWrapMode.Overflow;
            var t2 = Texto(textos, "Prototipo 0.5.1", false, 12, Gris);
            t2.horizontalOverflow = HorizontalWrapMode.Overflow;
        }

        private void ArmarModos()
        {
            // Top-right mode bar. The three mode buttons get indices 0 to 2, and each index is
            // cast to Modo for CambiarModo. ModoCambiado compares the list index with (int)m, so
            // the order of nombres must follow Modo's values. The Atracciones and sound buttons
            // are not added to botonesModo, so they don't shift those indices.
            var rt = Nuevo("modos", lienzo);
            Anclar(rt, new Vector2(1f, 1f), new Vector2(-16f, -16f));
            Fondo(rt, Papel);
            Grupo<HorizontalLayoutGroup>(rt, 4, new RectOffset(6, 6, 6, 6));
            Ajustar(rt);

            string[] nombres = { "Visita guiada", "Caminata libre", "Saltos" };
            for (int i = 0; i < nombres.Length; i++)
            {
                int i2 = i;
                botonesModo.Add(Boton(rt, nombres[i], () => rec?.CambiarModo((Modo)i2), false, 14));
            }
            if (Arranque.DatosJuegos != null)
            {
                Boton(rt, "Atracciones", () => rec?.IrALaPlaza());
            }
            sonidoTexto = Boton(rt, "Sonido: sí", AlternarSonido).GetComponentInChildren<Text>();
            // This CanvasGroup lets ActualizarFilas fade the entire bar through alfaModos while a
            // game takes control.
            grupoModos = Grupo(rt, 1f);
        }

        private void ArmarFicha()
        {
            // Bottom-left card with a fixed width of 430 and a height taken from the fitter. It
            // sits 34 units up, which clears the help strip at 6 with height 22 (top edge at 28).
            // MostrarPieza fills the seven texts in top-to-bottom order.
            var rt = Nuevo("ficha", lienzo);
            Anclar(rt, new Vector2(0f, 0f), new Vector2(16f, 34f));
            rt.sizeDelta = new Vector2(430f, 0f);
            Fondo(rt, Papel);
            var grupo = Grupo<VerticalLayoutGroup>(rt, 4, new RectOffset(20, 20, 16, 16));
            grupo.childForceExpandWidth = true;
            rt.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            fichaEncabezado = Texto(rt, "", false, 11, Gris);
            fichaTitulo = Texto(rt, "", true, 25, Tinta);
            fichaDetalle = Texto(rt, "", false, 14, Gris);
            fichaAutor = Texto(rt, "", false, 15, Tinta);
            fichaLicencia = Texto(rt, "", false, 13, Gris);
            fichaParada = Texto(rt, "", false, 14, Tinta);
            fichaPie = Texto(rt, "", false, 12, Gris);
            ficha = Grupo(rt, 0f);
        }

        private void ArmarControles()
        {
            // Bottom-right stack of right-aligned rows: angle buttons, piece navigation, three
            // mode-specific rows of which ActualizarFilas leaves only one active, and finally the
            // room action row.
            var rt = Nuevo("controles", lienzo);
            Anclar(rt, new Vector2(1f, 0f), new Vector2(-16f, 34f));
            Fondo(rt, Papel);
            var grupo = Grupo<VerticalLayoutGroup>(rt, 6, new RectOffset(10, 10, 10, 10));
            grupo.childAlignment = TextAnchor.UpperRight;
            Ajustar(rt);

            var angulos = Nuevo("angulos", rt);
            Grupo<HorizontalLayoutGroup>(angulos, 4, new RectOffset(0, 0, 0, 0));
            for (int i = 0; i < Recorrido.Angulos.Length; i++)
            {
                int i2 = i;
                // i is copied into i2 so each lambda keeps its own index; capturing i would give
                // every button the loop's final value. The label shows i+1, while PonerAngulo and
                // AnguloCambiado use the zero-based index.
                botonesAngulo.Add(Boton(angulos, (i + 1) + " " + Recorrido.Angulos[i], () => rec?.PonerAngulo(i2), false, 13));
            }

            var obra = Nuevo("obra", rt);
            var grupo2 = Grupo<HorizontalLayoutGroup>(obra, 4, new RectOffset(0, 0, 0, 0));
            grupo2.childAlignment = TextAnchor.MiddleRight;
            Boton(obra, "‹ Obra", () => rec?.OtraPieza(-1));
            // The label Text is kept so AnguloCambiado can switch it between "Dar vuelta" and
            // "Volver al frente".
            vueltaTexto = Boton(obra, "Dar vuelta", () => rec?.DarVuelta()).GetComponentInChildren<Text>();
            Boton(obra, "Obra ›", () => rec?.OtraPieza(+1));

            filaSeguir = Nuevo("seguir", rt).gameObject;
            var fs = Grupo<HorizontalLayoutGroup>(filaSeguir.transform as RectTransform, 4, new RectOffset(0, 0, 0, 0));
            fs.childAlignment = TextAnchor.MiddleRight;
            Boton(filaSeguir.transform, "Seguir la visita  →", () => rec?.Seguir(), true, 15);

            filaCaminar = Nuevo("caminar", rt).gameObject;
            var fc = Grupo<HorizontalLayoutGroup>(filaCaminar.transform as RectTransform, 4, new RectOffset(0, 0, 0, 0));
            fc.childAlignment = TextAnchor.MiddleRight;
            Boton(filaCaminar.transform, "Volver a caminar", () => rec?.VolverACaminar(), true, 15);

            filaSaltos = Nuevo("saltos", rt).gameObject;
            var fl = Grupo<HorizontalLayoutGroup>(filaSaltos.transform as RectTransform, 4, new RectOffset(0, 0, 0, 0));
            fl.childAlignment = TextAnchor.MiddleRight;
            Boton(filaSaltos.transform, "←  Sala anterior", () => rec?.SaltarRelativo(-1), true, 15);
            Boton(filaSaltos.transform, "Sala siguiente  →", () => rec?.SaltarRelativo(+1), true, 15);

            ArmarAccion(rt);
            controles = Grupo(rt, 0f);
        }

        private void ArmarBarraParadas()
        {
            // One button per catalog room, then the plaza, then upcoming rooms. Button i stands
            // for room number i+1, and the highlight loops rely on this when they pick Numero-1.
            // Example: with 6 rooms and game data, indices 0–5 are rooms, index 6 is labelled "7
            // …" and calls Saltar(6), and the first upcoming room is index 7.
            var rt = Nuevo("paradas", lienzo);
            Anclar(rt, new Vector2(0.5f, 1f), new Vector2(0f, -16f));
            Fondo(rt, Papel);
            Grupo<HorizontalLayoutGroup>(rt, 4, new RectOffset(6, 6, 6, 6));
            Ajustar(rt);
            // Without a catalog, n is 0 and no room buttons are made, so a plaza button would take
            // index 0 and the label "1".
            int n = Arranque.Catalogo != null ? Arranque.Catalogo.paradas.Length : 0;
            for (int i = 0; i < n; i++)
            {
                int i2 = i;
                string corto = Arranque.Catalogo.paradas[i].Corto;
                botonesParada.Add(Boton(rt, (i + 1) + " " + corto, () => rec?.Saltar(i2), false, 13));
            }
            // La plaza de juegos hace de otra sala más al final de la visita.
            if (Arranque.DatosJuegos != null)
            {
                botonesParada.Add(Boton(rt, (n + 1) + " " + Arranque.DatosJuegos.plaza.Corto, () => rec?.Saltar(n), false, 13));
            }
            // Counts the buttons after the rooms and the plaza, so upcoming rooms continue the
            // Saltar indices from there.
            int yaCreados = botonesParada.Count;

            // Las salas que faltan por armar, a continuación de las ya creadas.
            var futuras = Arranque.Catalogo != null && Arranque.Catalogo.proximamente != null
                ? Arranque.Catalogo.proximamente : new ParadaDatos[0];
            for (int i = 0; i < futuras.Length; i++)
            {
                int i2 = yaCreados + i;
                // The label uses the upcoming room's own numero. The list index only decides which
                // Saltar call the button makes.
                botonesParada.Add(Boton(rt, futuras[i].numero + " " + futuras[i].Corto, () => rec?.Saltar(i2), false, 13));
            }

            // Starts hidden. ActualizarFilas sets alfaBarra to 1 only in Saltos mode when no game
            // has taken control.
            barraParadas = Grupo(rt, 0f);
        }

        private void ArmarViaje()
        {
            // Dark translucent pill at top centre, on the same anchor as the room bar, holding a
            // one-line destination label written by Viajando.
            var rt = Nuevo("viaje", lienzo);
            Anclar(rt, new Vector2(0.5f, 1f), new Vector2(0f, -16f));
            Fondo(rt, new Color(Tinta.r, Tinta.g, Tinta.b, 0.85f));
            Grupo<HorizontalLayoutGroup>(rt, 0, new RectOffset(18, 18, 9, 10));
            Ajustar(rt);
            viajeTexto = Texto(rt, "", true, 15, Papel, TextAnchor.MiddleCenter);
            viajeTexto.horizontalOverflow = HorizontalWrapMode.Overflow;
            viaje = Grupo(rt, 0f);
        }

        private void ArmarAviso()
        {
            // Centred one-line notice 140 units above the bottom edge. Its text and target come
            // only from Aviso.
            var rt = Nuevo("aviso", lienzo);
            Anclar(rt, new Vector2(0.5f, 0f), new Vector2(0f, 140f));
            Fondo(rt, Papel);
            Grupo<HorizontalLayoutGroup>(rt, 0, new RectOffset(18, 18, 10, 11));
            Ajustar(rt);
            avisoTexto = Texto(rt, "", true, 16, Tinta, TextAnchor.MiddleCenter);
            avisoTexto.horizontalOverflow = HorizontalWrapMode.Overflow;
            aviso = Grupo(rt, 0f);
        }

        private void ArmarAyuda()
        {
            // A 1240×22 strip at the bottom, 20 units in from each side of the 1280 reference
            // width. It has no background, just white text with a dark one-unit shadow. It has no
            // CanvasGroup, so it shows or hides only through its text and never fades.
            var rt = Nuevo("ayuda", lienzo);
            Anclar(rt, new Vector2(0.5f, 0f), new Vector2(0f, 6f));
            rt.sizeDelta = new Vector2(1240f, 22f);
            ayudaTexto = Texto(rt, "", false, 13, new Color(1f, 1f, 1f, 0.95f), TextAnchor.MiddleCenter);
            Estirar(ayudaTexto.rectTransform);
            var sombra = ayudaTexto.gameObject.AddComponent<Shadow>();
            sombra.effectColor = new Color(0f, 0f, 0f, 0.75f);
            sombra.effectDistance = new Vector2(1f, -1f);
        }

        private void ArmarIntro()
        {
            // Centred title card raised 40 units above the middle. It is driven by alfaIntro,
            // which Update eases at 0.6 of the normal rate.
            var rt = Nuevo("intro", lienzo);
            Anclar(rt, new Vector2(0.5f, 0.5f), new Vector2(0f, 40f));
            Fondo(rt, Papel);
            var grupo = Grupo<VerticalLayoutGroup>(rt, 6, new RectOffset(40, 40, 26, 28));
            grupo.childAlignment = TextAnchor.MiddleCenter;
            Ajustar(rt);
            var t1 = Texto(rt, Arranque.Catalogo != null ? Arranque.Catalogo.titulo : "", true, 44, Tinta, TextAnchor.MiddleCenter);
            t1.horizontalOverflow = HorizontalWrapMode.Overflow;
            var t2 = Texto(rt, "Un recorrido por emoji y stickers, de sala en sala", false, 17, Gris, TextAnchor.MiddleCenter);
            t2.horizontalOverflow = HorizontalWrapMode.Overflow;
            intro = Grupo(rt, 0f);
        }

        private void ArmarTelon()
        {
            // Full-screen near-black Image, starting transparent. Only Fundir drives it; Update
            // never touches it.
            var rt = Nuevo("telon", lienzo);
            Estirar(rt);
            rt.gameObject.AddComponent<Image>().color = new Color(0.070f, 0.070f, 0.080f);
            telon = Grupo(rt, 0f);
        }

        private void ArmarCargando()
        {
            // Opaque full-screen loading screen, visible and blocking clicks from the start. The
            // fill child is anchored from the left edge with anchorMax.x at 0 and zero offsets, so
            // its width is exactly the fraction that Cargando sets.
            var rt = Nuevo("cargando", lienzo);
            Estirar(rt);
            rt.gameObject.AddComponent<Image>().color = new Color(0.953f, 0.949f, 0.937f);
            var caja = Nuevo("caja", rt);
            Anclar(caja, new Vector2(0.5f, 0.5f), Vector2.zero);
            var grupo = Grupo<VerticalLayoutGroup>(caja, 12, new RectOffset(0, 0, 0, 0));
            grupo.childAlignment = TextAnchor.MiddleCenter;
            Ajustar(caja);

            var marca = Texto(caja, "Museo del Sticker", true, 40, Tinta, TextAnchor.MiddleCenter);
            marca.horizontalOverflow = HorizontalWrapMode.Overflow;
            cargandoTexto = Texto(caja, "", false, 16, Gris, TextAnchor.MiddleCenter);
            cargandoTexto.horizontalOverflow = HorizontalWrapMode.Overflow;

            var barra = Nuevo("barra", caja);
            var le = barra.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = 320f;
            le.preferredHeight = 6f;
            Fondo(barra, new Color(0.850f, 0.840f, 0.820f), circulo, 8f);
            var lleno = Nuevo("lleno", barra);
            lleno.anchorMin = Vector2.zero;
            lleno.anchorMax = new Vector2(0f, 1f);
            lleno.offsetMin = lleno.offsetMax = Vector2.zero;
            cargandoBarra = Fondo(lleno, Rojo, circulo, 8f);
            cargando = Grupo(rt, 1f);
        }

        public void Cargando(string texto, float avance)
        {
            // Progress is clamped to 0–1. For example, 0.25 sets anchorMax.x to 0.25, so the fill
            // covers 80 of the bar's 320 units; values below 0 or above 1 are pinned to the ends.
            cargandoTexto.text = texto;
            cargandoBarra.rectTransform.anchorMax = new Vector2(Mathf.Clamp01(avance), 1f);
        }

        public void Listo()
        {
            // Fades the loading screen out over 0.6 s. Desvanecer switches off its raycasts only
            // at the end, so clicks reach the panels beneath once the fade is complete.
            StartCoroutine(Desvanecer(cargando, 0.6f));
        }

        private IEnumerator Desvanecer(CanvasGroup g, float dur)
        {
            // realtime: los desvanecidos siguen andando aunque el tiempo del juego esté en pausa.
            float inicio = Time.realtimeSinceStartup, t = 0f;
            // Linear from 1 down, whatever the current alpha is. Elapsed time is re-read after
            // each yield, so the last frame may overshoot dur, and the line after the loop then
            // sets an exact 0. With dur 0.6, alpha is 0.5 at t 0.3.
            while (t < dur)
            {
                g.alpha = 1f - t / dur;
                yield return null;
                t = Time.realtimeSinceStartup - inicio;
            }
            g.alpha = 0f;
            g.blocksRaycasts = g.interactable = false;
        }

        public IEnumerator Fundir(float objetivo, float dur)
        {
            // Lerps the curtain from its current alpha to objetivo and blocks clicks for the whole
            // fade. At the end it keeps blocking only if objetivo is above 0.5. The caller must
            // run it as a coroutine. A dur of 0 skips the loop and jumps straight to the target.
            float desde = telon.alpha;
            telon.blocksRaycasts = true;
            float inicio = Time.realtimeSinceStartup, t = 0f;
            while (t < dur)
            {
                telon.alpha = Mathf.Lerp(desde, objetivo, t / dur);
                yield return null;
                t = Time.realtimeSinceStartup - inicio;
            }
            telon.alpha = objetivo;
            telon.blocksRaycasts = objetivo > 0.5f;
        }

        public void Intro(bool visible)
        {
            // Only sets the target and recomputes the help text; Update handles the slower fade.
            alfaIntro = visible ? 1f : 0f;
            ActualizarAyuda();
        }

        public void ModoCambiado(Modo m)
        {
            // The highlight uses the list index as the mode. Outside Libre the notice is cleared;
            // in Libre the closed-room panel is hidden instead. plazaSeguir is null-checked
            // because it exists only when game data was loaded. The rows and help text are
            // refreshed last because both depend on the mode.
            for (int i = 0; i < botonesModo.Count; i++)
            {
                bool es = i == (int)m;
                botonesModo[i].color = es ? Tinta : Claro;
                botonesModo[i].GetComponentInChildren<Text>().color = es ? Papel : Tinta;
            }
            if (m != Modo.Libre) Aviso(null);
            else OcultarSalaCerrada();
            if (plazaSeguir != null) plazaSeguir.SetActive(m == Modo.Guiado);
            ActualizarFilas();
            ActualizarAyuda();
        }

        public void Viajando(Parada p)
        {
            // Hides the card and controls, then shows a label such as "Hacia la sala 3 · "
            // followed by the room name. MostrarPieza, MostrarPlaza and MostrarSalaCerrada set
            // alfaViaje back to 0 on arrival.
            OcultarFicha();
            viajeTexto.text = "Hacia la sala " + p.Numero + " · " + p.Datos.nombre;
            alfaViaje = 1f;
            ActualizarAyuda();
        }

        public void MostrarPieza(Pieza p, bool llegada)
        {
            Parada parada = p.Parada;
            // El total sale del recorrido si ya está conectado; si no, del catálogo.
            int total = rec != null ? rec.Paradas.Count : Arranque.Catalogo.paradas.Length;
            // Example header: a new piece in room 2 out of 6 gives "NUEVA · SALA 2 DE 6 · "
            // followed by the room name, all upper-cased with invariant culture rules.
            fichaEncabezado.text = ((p.Datos.nueva ? "Nueva · " : "") +
                "Sala " + parada.Numero + " de " + total + " · " + parada.Datos.nombre).ToUpperInvariant();
            fichaTitulo.text = p.Datos.titulo;
            fichaDetalle.text = p.Datos.detalle;
            fichaAutor.text = p.Datos.autor;
            // The credit line shows the donor when one is given; otherwise it shows the
            // collection.
            fichaLicencia.text = "Licencia " + p.Datos.licencia + " · " +
                (string.IsNullOrEmpty(p.Datos.donante) ? p.Datos.coleccion : "Donado por " + p.Datos.donante);
            // The room text appears on arrival or on the room's first piece, followed by the
            // history after a blank line. On later pieces only the history is shown. For example,
            // the third piece (Indice 2) without history and not on arrival leaves the paragraph
            // inactive, so the layout closes the gap.
            bool primera = llegada || p.Indice == 0;
            // La historia aparece aparte, después del texto de la sala: es opcional y solo algunas
            // obras la tienen.
            string historia = p.Datos.historia ?? "";
            fichaParada.text = primera ? parada.Datos.texto + (historia.Length > 0 ? "\n\n" + historia : "") : historia;
            fichaParada.gameObject.SetActive(primera || historia.Length > 0);
            // Indice is zero-based: Indice 2 in a room of 5 reads "Obra 3 de 5 en esta sala".
            fichaPie.text = "Obra " + (p.Indice + 1) + " de " + parada.Piezas.Count + " en esta sala";

            alfaFicha = 1f;
            alfaControles = 1f;
            alfaViaje = 0f;
            // Highlights button Numero-1, which relies on the room bar's order matching room
            // numbers.
            for (int i = 0; i < botonesParada.Count; i++)
            {
                bool es = i == parada.Numero - 1;
                botonesParada[i].color = es ? Tinta : Claro;
                botonesParada[i].GetComponentInChildren<Text>().color = es ? Papel : Tinta;
            }
            // Rows, help text and the room action button all depend on the piece just shown, so
            // they are refreshed after the targets change.
            ActualizarFilas();
            ActualizarAyuda();
            RefrescarAccion();
        }

        public void OcultarFicha()
        {
            // Both targets drop to 0. Acercar stops clicks on these panels immediately, while
            // their alpha keeps fading over the next frames.
            alfaFicha = 0f;
            alfaControles = 0f;
            ActualizarAyuda();
            RefrescarAccion();
        }

        public void AnguloCambiado(int angulo, bool dadaVuelta)
        {
            // Same highlight swap as the mode buttons, with angulo as the zero-based button index.
            for (int i = 0; i < botonesAngulo.Count; i++)
            {
                bool es = i == angulo;
                botonesAngulo[i].color = es ? Tinta : Claro;
                botonesAngulo[i].GetComponentInChildren<Text>().color = es ? Papel : Tinta;
            }
            // El botón cambia de letrero según el lado que se está mirando.
            vueltaTexto.text = dadaVuelta ? "Volver al frente" : "Dar vuelta";
        }

        public void Aviso(string texto)
        {
            // Null or empty hides the notice but keeps the old text, so the panel still shows its
            // previous wording while fading out instead of going blank.
            if (!string.IsNullOrEmpty(texto)) avisoTexto.text = texto;
            alfaAviso = string.IsNullOrEmpty(texto) ? 0f : 1f;
        }

        private void AlternarSonido()
        {
            // Does nothing when there is no Sonido instance, and the label then stays as it was.
            // Otherwise the label is rewritten from Activo after toggling.
            if (Sonido.Instancia != null)
            {
                Sonido.Instancia.Alternar();
                SonidoCambiado(Sonido.Instancia.Activo);
            }
        }

        public void SonidoCambiado(bool activo)
        {
            // Only rewrites the label and never toggles sound.
            sonidoTexto.text = activo ? "Sonido: sí" : "Sonido: no";
        }

        public void AlternarAyuda()
        {
            // Hiding only blanks the label. ActualizarAyuda still works out the current text, so
            // turning help back on shows text that is already up to date.
            ayudaVisible = !ayudaVisible;
            ActualizarAyuda();
        }

        private void ActualizarFilas()
        {
            // Returns early when Completar has not run yet. Exactly one of the three rows is
            // active, chosen by rec's mode, or Guiado when there is no rec.
            if (filaSeguir == null) return; // la interfaz todavía no está armada
            Modo m = rec != null ? rec.Modo : Modo.Guiado;
            filaSeguir.SetActive(m == Modo.Guiado);
            filaCaminar.SetActive(m == Modo.Libre);
            filaSaltos.SetActive(m == Modo.Saltos);
            // Mientras un juego toma el control se esconden la barra de salas y los modos; Update
            // lleva los valores suave hasta el destino, como el resto de los paneles.
            bool juegoActivo = juego != null && juego.TomaElControl;
            // Example: in Saltos with no controlling game, the bar target is 1; entering a game
            // whose TomaElControl is true sets both the bar and the modes to 0.
            alfaBarra = (m == Modo.Saltos && !juegoActivo) ? 1f : 0f;
            alfaModos = juegoActivo ? 0f : 1f;
        }

        public void ActualizarAyuda()
        {
            // The first matching case wins: no rec or intro gives an empty line, then the game's
            // own help, the plaza, a closed room, the viewer, walking in Libre, and finally the
            // general keys. alfaPlaza and alfaCerrada are targets, so above 0.5 means the panel
            // was asked to show. Example: Saltos with a piece in the viewer ends with " · N / P o
            // deslizá: otra sala".
            if (ayudaTexto == null) return;
            string texto;
            // Si hay pieza puesta en el mirador, se muestra su versión de la ayuda.
            bool mirador = rec != null && rec.Pieza != null;
            Modo m = rec != null ? rec.Modo : Modo.Guiado;
            if (rec == null || rec.EnIntro)
            {
                texto = "";
            }
            else if (juego != null)
            {
                texto = juego.Ayuda;
            }
            else if (alfaPlaza > 0.5f)
            {
                texto = "Elegí un juego o tocá una estación" + (m == Modo.Guiado ? " · Espacio: seguir la visita" : "") + " · M: cambiar de modo";
            }
            else if (alfaCerrada > 0.5f)
            {
                texto = "Sala cerrada por ahora" + (m == Modo.Guiado ? " · Espacio: seguir la visita" : m == Modo.Saltos ? " · N / P: otra sala" : "") + " · M: cambiar de modo";
            }
            else if (mirador)
            {
                texto = "Arrastrá para girar · rueda: acercar · 1–5: ángulos · F: dar vuelta · ← →: otra obra · L: simular una llegada" +
                    (m == Modo.Libre ? " · Esc: volver a caminar" : m == Modo.Guiado ? " · Espacio: seguir" : " · N / P o deslizá: otra sala");
            }
            else if (m == Modo.Libre)
            {
                texto = "WASD o flechas: caminar · arrastrá para mirar · clic en el piso: ir · clic en una obra: ir a verla · E: mirar de cerca";
            }
            else
            {
                texto = "M: cambiar de modo · V: sonido · H: ocultar la ayuda";
            }
            ayudaTexto.text = ayudaVisible ? texto : "";
        }

        private void Update()
        {
            // Real time is used so easing continues when game time is paused, and dt is clamped to
            // 0.25 so a long stall can't overshoot. k = 1 − e^(−8·dt): at 60 fps dt ≈ 0.0167 gives
            // k ≈ 0.125, so each frame closes 12.5% of the remaining gap, about 95% within 0.37 s.
            // After a stall, 0.25 gives k ≈ 0.86.
            float ahora = Time.realtimeSinceStartup;
            float dt = Mathf.Clamp(ahora - ultimoCuadro, 0f, 0.25f);
            ultimoCuadro = ahora;
            float k = 1f - Mathf.Exp(-dt * 8f);
            Acercar(ficha, alfaFicha, k);
            Acercar(controles, alfaControles, k);
            Acercar(barraParadas, alfaBarra, k);
            Acercar(viaje, alfaViaje, k);
            Acercar(aviso, alfaAviso, k);
            Acercar(intro, alfaIntro, k * 0.6f);
            Acercar(grupoModos, alfaModos, k);
            // Game and closed-room panels are eased in their own methods, which return early when
            // those panels were never built.
            ActualizarJuegos(k);
            ActualizarParadas(k);
        }

        private static void Acercar(CanvasGroup g, float objetivo, float k)
        {
            // Skips panels that were never built. Alpha snaps to the target once it is within 0.01
            // so it can reach exactly 0 or 1. Clicks follow the target rather than the current
            // alpha: a panel fading out stops taking clicks at once, and one fading in takes them
            // at once.
            if (g == null) return;
            g.alpha = Mathf.Abs(g.alpha - objetivo) < 0.01f ? objetivo : Mathf.Lerp(g.alpha, objetivo, k);
            g.interactable = g.blocksRaycasts = objetivo > 0.5f;
        }

        // ======================================================================================
        // Cartelería y armado de los juegos: por código, igual que el resto.
        // ======================================================================================

        // Un botón para los paneles de un juego.
        public struct BotonJuego
        {
            /// <summary>
            /// The label, the action (which may be null, since PonerBotones guards the call), and
            /// whether the button uses the dark primary fill.
            /// </summary>
            public string texto;
            public System.Action accion;
            public bool primario;
            public BotonJuego(string texto, System.Action accion, bool primario = false)
            { this.texto = texto; this.accion = accion; this.primario = primario; }
        }

        private CanvasGroup plaza, hud, botonera, cartelJuego, mensaje, foto, destello;
        private Text hudTitulo, hudEstado, cartelTitulo, cartelTexto, mensajeTitulo, mensajeTexto,
                     fotoTitulo, fotoTexto, fotoCuenta;
        private RectTransform plazaJuegos, botoneraFilas, cartelBotones, fotoBotones;
        private RectTransform fotoMarco;
        private RawImage fotoVista;
        private GameObject plazaSeguir;
        /// <summary>
        /// mensajeHasta is the real time at which the message target drops back to 0.
        /// </summary>
        private float alfaPlaza, alfaHud, alfaBotonera, alfaCartel, alfaMensaje, alfaFoto, mensajeHasta;
        /// <summary>
        /// The current game, or null. ActualizarFilas, ActualizarAyuda and ActualizarJuegos read
        /// it.
        /// </summary>
        private Juego juego;

        private void ArmarJuegos()
        {
            // Without game data nothing is built, so these fields stay null and the methods that
            // check them return early.
            if (Arranque.DatosJuegos == null) return;
            ArmarPlaza(Arranque.DatosJuegos.plaza);
            ArmarHud();
            ArmarBotonera();
            ArmarCartelJuego();
            ArmarMensaje();
            ArmarFoto();
            ArmarDestello();
        }

        private void ArmarPlaza(ParadaDatos d)
        {
            // Same bottom-left spot as the card. The header reads "Sala N+1", where N is the
            // number of catalog rooms, matching the plaza's label in the room bar. Stations are
            // added later by PonerJuegosEnPlaza, and the Seguir row is toggled by mode.
            var rt = Nuevo("plaza", lienzo);
            Anclar(rt, new Vector2(0f, 0f), new Vector2(16f, 34f));
            rt.sizeDelta = new Vector2(400f, 0f);
            Fondo(rt, Papel);
            var grupo = Grupo<VerticalLayoutGroup>(rt, 5, new RectOffset(20, 20, 16, 16));
            grupo.childForceExpandWidth = true;
            rt.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            Texto(rt, ("Sala " + (Arranque.Catalogo.paradas.Length + 1) + " · un recreo en el museo").ToUpperInvariant(), false, 11, Gris);
            Texto(rt, d.nombre, true, 25, Tinta);
            Texto(rt, d.texto, false, 14, Tinta);

            plazaJuegos = Nuevo("juegos", rt);
            var gj = Grupo<VerticalLayoutGroup>(plazaJuegos, 4, new RectOffset(0, 0, 6, 4));
            gj.childForceExpandWidth = true;

            plazaSeguir = Nuevo("seguir", rt).gameObject;
            var fs = Grupo<HorizontalLayoutGroup>(plazaSeguir.transform as RectTransform, 4, new RectOffset(0, 0, 4, 0));
            fs.childAlignment = TextAnchor.MiddleRight;
            Boton(plazaSeguir.transform, "Seguir la visita  →", () => rec?.Seguir(), true, 15);
            plaza = Grupo(rt, 0f);
        }

        private void ArmarHud()
        {
            // Dark strip at top centre showing the game name from EntrarJuego and a status line
            // from EstadoJuego.
            var rt = Nuevo("juego", lienzo);
            Anclar(rt, new Vector2(0.5f, 1f), new Vector2(0f, -16f));
            Fondo(rt, new Color(Tinta.r, Tinta.g, Tinta.b, 0.88f));
            var grupo = Grupo<VerticalLayoutGroup>(rt, 2, new RectOffset(22, 22, 9, 11));
            grupo.childAlignment = TextAnchor.MiddleCenter;
            Ajustar(rt);
            hudTitulo = Texto(rt, "", true, 17, Papel, TextAnchor.MiddleCenter);
            hudTitulo.horizontalOverflow = HorizontalWrapMode.Overflow;
            hudEstado = Texto(rt, "", false, 14, new Color(0.9f, 0.89f, 0.87f), TextAnchor.MiddleCenter);
            hudEstado.horizontalOverflow = HorizontalWrapMode.Overflow;
            hud = Grupo(rt, 0f);
        }

        private void ArmarBotonera()
        {
            // Same bottom-right spot as controles. Starts empty; BotonesJuego fills it with rows.
            botoneraFilas = Nuevo("botonera", lienzo);
            Anclar(botoneraFilas, new Vector2(1f, 0f), new Vector2(-16f, 34f));
            Fondo(botoneraFilas, Papel);
            var grupo = Grupo<VerticalLayoutGroup>(botoneraFilas, 6, new RectOffset(10, 10, 10, 10));
            grupo.childAlignment = TextAnchor.UpperRight;
            Ajustar(botoneraFilas);
            botonera = Grupo(botoneraFilas, 0f);
        }

        private void ArmarCartelJuego()
        {
            // Large centred card 86 units below the top edge, under the HUD. Its button row is
            // rebuilt by each MostrarCartel call.
            var rt = Nuevo("cartel-juego", lienzo);
            Anclar(rt, new Vector2(0.5f, 1f), new Vector2(0f, -86f));
            Fondo(rt, Papel);
            var grupo = Grupo<VerticalLayoutGroup>(rt, 6, new RectOffset(34, 34, 18, 20));
            grupo.childAlignment = TextAnchor.MiddleCenter;
            Ajustar(rt);
            cartelTitulo = Texto(rt, "", true, 30, Tinta, TextAnchor.MiddleCenter);
            cartelTitulo.horizontalOverflow = HorizontalWrapMode.Overflow;
            cartelTexto = Texto(rt, "", false, 17, Gris, TextAnchor.MiddleCenter);
            cartelTexto.horizontalOverflow = HorizontalWrapMode.Overflow;
            cartelBotones = Nuevo("botones", rt);
            Grupo<HorizontalLayoutGroup>(cartelBotones, 6, new RectOffset(0, 0, 8, 0)).childAlignment = TextAnchor.MiddleCenter;
            cartelJuego = Grupo(rt, 0f);
        }

        private void ArmarMensaje()
        {
            // Centred message card 150 units above the middle, with a red title and an optional
            // body line.
            var rt = Nuevo("mensaje", lienzo);
            Anclar(rt, new Vector2(0.5f, 0.5f), new Vector2(0f, 150f));
            Fondo(rt, Papel);
            var grupo = Grupo<VerticalLayoutGroup>(rt, 2, new RectOffset(28, 28, 14, 16));
            grupo.childAlignment = TextAnchor.MiddleCenter;
            Ajustar(rt);
            mensajeTitulo = Texto(rt, "", true, 28, Rojo, TextAnchor.MiddleCenter);
            mensajeTitulo.horizontalOverflow = HorizontalWrapMode.Overflow;
            mensajeTexto = Texto(rt, "", false, 16, Tinta, TextAnchor.MiddleCenter);
            mensajeTexto.horizontalOverflow = HorizontalWrapMode.Overflow;
            mensaje = Grupo(rt, 0f);
            mensaje.blocksRaycasts = false; // los avisos no tapan los botones
        }

        private void ArmarFoto()
        {
            // Centred 560-wide card on an opaque background. Its height follows the title, text, a
            // 300-unit photo box and the button row.
            var rt = Nuevo("fotomaton", lienzo);
            Anclar(rt, new Vector2(0.5f, 0.5f), Vector2.zero);
            rt.sizeDelta = new Vector2(560f, 0f);
            // La tarjeta va en papel sin transparencia.
            Fondo(rt, new Color(Papel.r, Papel.g, Papel.b, 1f));
            var grupo = Grupo<VerticalLayoutGroup>(rt, 10, new RectOffset(36, 36, 26, 28));
            grupo.childAlignment = TextAnchor.UpperCenter;
            grupo.childForceExpandWidth = true;
            rt.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            fotoTitulo = Texto(rt, "", true, 30, Tinta, TextAnchor.MiddleCenter);
            fotoTexto = Texto(rt, "", false, 16, Gris, TextAnchor.MiddleCenter);

            // El recuadro de la foto: marco blanco redondeado y, adentro, una máscara gris de la
            // misma forma, así la vista se recorta dentro del recuadro.
            var caja = Nuevo("caja", rt);
            caja.gameObject.AddComponent<LayoutElement>().preferredHeight = 300f;
            fotoMarco = Nuevo("marco", caja);
            Anclar(fotoMarco, new Vector2(0.5f, 0.5f), Vector2.zero);
            fotoMarco.sizeDelta = new Vector2(300f, 300f);
            // A 512 sprite with radius 256 is a full circle. The Simple type stretches the whole
            // texture, so both the 300×300 frame and the inset mask draw as discs, leaving a
            // 12-unit white ring around the photo.
            var redondeado = SpriteRedondeado(512, 256f);
            Fondo(fotoMarco, UnityEngine.Color.white, redondeado).type = Image.Type.Simple;
            var mascara = Nuevo("mascara", fotoMarco);
            Estirar(mascara, 12f);
            Fondo(mascara, new Color(0.85f, 0.84f, 0.82f), redondeado).type = Image.Type.Simple;
            // The grey disc stays visible behind the view, and the RawImage child is clipped to
            // that disc.
            mascara.gameObject.AddComponent<Mask>().showMaskGraphic = true;
            var v = Nuevo("vista", mascara);
            Estirar(v);
            fotoVista = v.gameObject.AddComponent<RawImage>();
            fotoVista.raycastTarget = false;
            // Countdown digits at size 130, drawn over the frame with a shadow. FotoCuenta sets
            // them and FotoDialogo clears them.
            fotoCuenta = Texto(fotoMarco, "", true, 130, UnityEngine.Color.white, TextAnchor.MiddleCenter);
            Estirar(fotoCuenta.rectTransform);
            var sombra = fotoCuenta.gameObject.AddComponent<Shadow>();
            sombra.effectColor = new Color(0f, 0f, 0f, 0.6f);
            sombra.effectDistance = new Vector2(3f, -3f);

            fotoBotones = Nuevo("botones", rt);
            Grupo<HorizontalLayoutGroup>(fotoBotones, 6, new RectOffset(0, 0, 6, 0)).childAlignment = TextAnchor.MiddleCenter;
            foto = Grupo(rt, 0f);
        }

        private void ArmarDestello()
        {
            // Full-screen white layer that never takes clicks. Only the Destello coroutine changes
            // its alpha.
            var rt = Nuevo("destello", lienzo);
            Estirar(rt);
            var img = rt.gameObject.AddComponent<Image>();
            img.color = UnityEngine.Color.white;
            img.raycastTarget = false;
            destello = Grupo(rt, 0f);
            destello.blocksRaycasts = false;
        }

        private List<Image> PonerBotones(RectTransform fila, IList<BotonJuego> botones, int tam = 15)
        {
            // b.accion is copied into a, and the lambda invokes it only when it is non-null. A
            // button with a null action therefore only plays the click sound. Images come back in
            // the same order as botones.
            var lista = new List<Image>();
            foreach (var b in botones)
            {
                var a = b.accion;
                lista.Add(Boton(fila, b.texto, () => a?.Invoke(), b.primario, tam));
            }
            return lista;
        }

        private static void Vaciar(Transform t)
        {
            // Destroy takes effect only at the end of the frame. Deactivating first drops the
            // children from view and from layout groups immediately, so buttons added in the same
            // frame are laid out without the old ones.
            foreach (Transform hijo in t)
            {
                hijo.gameObject.SetActive(false);
                Destroy(hijo.gameObject);
            }
        }

        // La plaza está armada desde antes; esto pone las estaciones según los juegos cargados.
        public void PonerJuegosEnPlaza(IList<Juego> juegos, System.Action<Juego> entrar)
        {
            // Returns when the plaza was never built. Old stations are removed first. j2 gives
            // each lambda its own game. Labels read "Nombre  ·  Linea" in normal weight instead of
            // bold.
            if (plazaJuegos == null) return;
            Vaciar(plazaJuegos);
            foreach (var j in juegos)
            {
                var j2 = j;
                var b = Boton(plazaJuegos, j.Nombre + "  ·  " + j.Linea, () => entrar(j2), false, 14);
                b.GetComponentInChildren<Text>().font = regular;
            }
        }

        public void MostrarPlaza(Parada p, Modo m)
        {
            // Shows the plaza, hides the travel label, shows Seguir only in Guiado, and highlights
            // button Numero-1 in the room bar.
            alfaPlaza = 1f;
            alfaViaje = 0f;
            plazaSeguir.SetActive(m == Modo.Guiado);
            for (int i = 0; i < botonesParada.Count; i++)
            {
                bool es = i == p.Numero - 1;
                botonesParada[i].color = es ? Tinta : Claro;
                botonesParada[i].GetComponentInChildren<Text>().color = es ? Papel : Tinta;
            }
            ActualizarAyuda();
        }

        public void OcultarPlaza()
        {
            // Only drops the target and refreshes the help text, which has a plaza-specific case.
            alfaPlaza = 0f;
            ActualizarAyuda();
        }

        public void EntrarJuego(Juego j)
        {
            // Stores the game, hides the plaza, and shows the HUD and the button panel with the
            // game name and an empty status. RefrescarJuego then re-evaluates the room bar, the
            // modes and the help text.
            juego = j;
            alfaPlaza = 0f;
            alfaHud = 1f;
            alfaBotonera = 1f;
            alfaCartel = 0f;
            hudTitulo.text = j.Nombre;
            hudEstado.text = "";
            RefrescarJuego();
        }

        public void SalirJuego()
        {
            // Hides the HUD, buttons and card. The plaza target stays at 0 until MostrarPlaza is
            // called again.
            juego = null;
            alfaHud = alfaBotonera = alfaCartel = 0f;
            RefrescarJuego();
        }

        /// <summary>
        /// Recomputes rows, mode-bar visibility and help from the current juego. Call it after
        /// anything that ActualizarFilas or ActualizarAyuda reads has changed.
        /// </summary>
        public void RefrescarJuego()
        {
            ActualizarFilas(); // la barra de salas y los modos dependen del juego
            ActualizarAyuda();
        }

        public void EstadoJuego(string estado)
        {
            // Null-checked because the HUD exists only when game data was loaded.
            if (hudEstado != null) hudEstado.text = estado;
        }

        // Rehace la botonera con filas de botones; devuelve, por fila, cada botón creado.
        public List<List<Image>> BotonesJuego(params BotonJuego[][] filas)
        {
            // Example: two rows of three and two buttons return a list whose first entry holds 3
            // Images and whose second holds 2, ready for MarcarBoton.
            Vaciar(botoneraFilas);
            var todo = new List<List<Image>>();
            foreach (var fila in filas)
            {
                var rt = Nuevo("fila", botoneraFilas);
                Grupo<HorizontalLayoutGroup>(rt, 4, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.MiddleRight;
                todo.Add(PonerBotones(rt, fila, 14));
            }
            return todo;
        }

        public void MarcarBoton(Image b, bool activo)
        {
            // Same Tinta/Claro swap as the other highlights. A null button is ignored.
            if (b == null) return;
            b.color = activo ? Tinta : Claro;
            b.GetComponentInChildren<Text>().color = activo ? Papel : Tinta;
        }

        public void MostrarCartel(string titulo, string texto, params BotonJuego[] botones)
        {
            // Replaces the card's buttons each time and raises its target.
            cartelTitulo.text = titulo;
            cartelTexto.text = texto;
            Vaciar(cartelBotones);
            PonerBotones(cartelBotones, botones);
            alfaCartel = 1f;
        }

        public void OcultarCartel()
        {
            // The buttons stay in place, but Acercar stops their clicks as soon as the target
            // drops.
            alfaCartel = 0f;
        }

        public void Mensaje(string titulo, string texto, float segundos = 2.4f)
        {
            // Returns when the message panel was never built. Example: called at real time 100
            // with the default 2.4 s, it hides after 102.4. An empty texto hides the body line.
            // Calling again resets the text and the timer.
            if (mensaje == null) return;
            mensajeTitulo.text = titulo;
            mensajeTexto.text = texto;
            mensajeTexto.gameObject.SetActive(!string.IsNullOrEmpty(texto));
            alfaMensaje = 1f;
            mensajeHasta = Time.realtimeSinceStartup + segundos;
        }

        public void FotoDialogo(string titulo, string texto, Texture vista, Rect uv, float giro, params BotonJuego[] botones)
        {
            // Fills the card and shows it above every other panel.
            fotoTitulo.text = titulo;
            fotoTexto.text = texto;
            fotoTexto.gameObject.SetActive(!string.IsNullOrEmpty(texto));
            // Se apaga el recuadro entero, no solo la imagen del adentro.
            fotoMarco.parent.gameObject.SetActive(vista != null);
            fotoVista.texture = vista;
            fotoVista.uvRect = uv;
            // The view is rotated by −giro degrees around z, so giro 90 turns it a quarter-turn
            // clockwise. uv selects the part of the texture that is shown.
            fotoVista.transform.localEulerAngles = new Vector3(0f, 0f, -giro);
            fotoCuenta.text = "";
            Vaciar(fotoBotones);
            PonerBotones(fotoBotones, botones);
            // The button row is removed from layout when there are no buttons, so no gap is left.
            fotoBotones.gameObject.SetActive(botones.Length > 0);
            alfaFoto = 1f;
            // The card goes last and the flash after it, so a flash covers the dialog.
            foto.transform.SetAsLastSibling();
            destello.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Writes the countdown over the photo; an empty string clears it.
        /// </summary>
        public void FotoCuenta(string s) { fotoCuenta.text = s; }

        public void OcultarFoto()
        {
            // Drops the texture reference so the RawImage stops drawing it while the card fades
            // out.
            alfaFoto = 0f;
            fotoVista.texture = null;
        }

        public IEnumerator Destello()
        {
            // Fades the white layer linearly from 1 to 0 over 0.45 s of real time. The caller must
            // run it as a coroutine.
            float inicio = Time.realtimeSinceStartup, t = 0f, dur = 0.45f;
            while (t < dur)
            {
                destello.alpha = 1f - t / dur;
                yield return null;
                t = Time.realtimeSinceStartup - inicio;
            }
            destello.alpha = 0f;
        }

        private void ActualizarJuegos(float k)
        {
            // plaza is null only when no game panels exist, and then there is nothing to ease. The
            // message target drops once its deadline passes.
            if (plaza == null) return;
            if (alfaMensaje > 0f && Time.realtimeSinceStartup > mensajeHasta) alfaMensaje = 0f;
            Acercar(plaza, alfaPlaza, k);
            Acercar(hud, alfaHud, k);
            Acercar(botonera, alfaBotonera, k);
            Acercar(cartelJuego, alfaCartel, k);
            Acercar(mensaje, alfaMensaje, k);
            mensaje.blocksRaycasts = mensaje.interactable = false; // no roba toques a la cancha
            // The photo card uses k = 1 when its target is 1, so it appears in a single frame, and
            // eases normally when hiding. Nothing is done once the alpha equals the target.
            if (foto.alpha != alfaFoto) Acercar(foto, alfaFoto, alfaFoto > 0.5f ? 1f : k);
        }

        // ======================================================================================
        // Llamas en pantalla y sala cerrada
        // ======================================================================================

        private CanvasGroup fuego, salaCerrada;
        /// <summary>
        /// Eight pre-built flame frames and the running coroutine. Fuego stops the coroutine before
        /// starting a new one.
        /// </summary>
        private RawImage fuegoImagen;
        private Texture2D[] fuegoCuadros;
        private Coroutine fuegoEnCurso;
        private Text salaCerradaEncabezado, salaCerradaTitulo, salaCerradaTema, salaCerradaTexto;
        private GameObject salaCerradaSeguir;
        // Fila del botón propio de la sala actual.
        private GameObject filaAccion;
        private Text accionTexto;
        private Image accionBoton;
        /// <summary>
        /// Target alpha of the closed-room panel, 0 or 1.
        /// </summary>
        private float alfaCerrada;

        private void ArmarParadas()
        {
            // Full-screen flame layer that never takes clicks. All eight 192×108 frames are
            // generated here, once.
            var f = Nuevo("fuego", lienzo);
            Estirar(f);
            fuegoImagen = f.gameObject.AddComponent<RawImage>();
            fuegoImagen.raycastTarget = false;
            // Ocho cuadros de ruido que se van alternando para que la llama se mueva.
            fuegoCuadros = new Texture2D[8];
            for (int i = 0; i < fuegoCuadros.Length; i++) fuegoCuadros[i] = CuadroDeFuego(i);
            fuegoImagen.texture = fuegoCuadros[0];
            fuego = Grupo(f, 0f);
            fuego.blocksRaycasts = false;

            ArmarSalaCerrada();
        }

        private void ArmarSalaCerrada()
        {
            // Same bottom-left spot as the card. Its Seguir row is shown only in Guiado, and
            // ActualizarParadas re-checks this every frame.
            var rt = Nuevo("sala-cerrada", lienzo);
            Anclar(rt, new Vector2(0f, 0f), new Vector2(16f, 34f));
            rt.sizeDelta = new Vector2(420f, 0f);
            Fondo(rt, Papel);
            var grupo = Grupo<VerticalLayoutGroup>(rt, 5, new RectOffset(20, 20, 16, 16));
            grupo.childForceExpandWidth = true;
            rt.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            salaCerradaEncabezado = Texto(rt, "", false, 11, Gris);
            salaCerradaTitulo = Texto(rt, "", true, 25, Tinta);
            salaCerradaTema = Texto(rt, "", true, 15, Rojo);
            salaCerradaTexto = Texto(rt, "", false, 14, Tinta);

            salaCerradaSeguir = Nuevo("seguir", rt).gameObject;
            var fs = Grupo<HorizontalLayoutGroup>(salaCerradaSeguir.transform as RectTransform, 4, new RectOffset(0, 0, 4, 0));
            fs.childAlignment = TextAnchor.MiddleRight;
            Boton(salaCerradaSeguir.transform, "Seguir la visita  →", () => rec?.Seguir(), true, 15);
            salaCerrada = Grupo(rt, 0f);
        }

        public void OcultarSalaCerrada()
        {
            // Returns early when already hidden, so repeated calls don't rewrite the help text.
            if (alfaCerrada <= 0f) return;
            alfaCerrada = 0f;
            ActualizarAyuda();
        }

        public void MostrarSalaCerrada(Parada p, Modo m)
        {
            // Without rec the total falls back to the room's own number, so room 8 reads "SALA 8
            // DE 8".
            int total = rec != null ? rec.Paradas.Count : p.Numero;
            salaCerradaEncabezado.text = ("Sala " + p.Numero + " de " + total).ToUpperInvariant();
            salaCerradaTitulo.text = p.Datos.nombre;
            salaCerradaTema.text = p.Datos.tema;
            salaCerradaTexto.text = p.Datos.texto;
            salaCerradaSeguir.SetActive(m == Modo.Guiado);
            alfaCerrada = 1f;
            alfaViaje = 0f;
            // Highlights the closed room's button the same way as the other arrival methods.
            for (int i = 0; i < botonesParada.Count; i++)
            {
                bool es = i == p.Numero - 1;
                botonesParada[i].color = es ? Tinta : Claro;
                botonesParada[i].GetComponentInChildren<Text>().color = es ? Papel : Tinta;
            }
            ActualizarAyuda();
        }

        public bool SalaCerradaVisible
        {
            // Reports the target, not the current alpha, so it is true as soon as
            // MostrarSalaCerrada runs, even before the fade-in.
            get { return alfaCerrada > 0.5f; }
        }

        private void ActualizarParadas(float k)
        {
            if (salaCerrada == null) return; // la interfaz todavía no está armada
            // Keeps the Seguir row in step with mode changes made while the panel is up.
            if (salaCerradaSeguir != null && rec != null)
                salaCerradaSeguir.SetActive(rec.Modo == Modo.Guiado);
            Acercar(salaCerrada, alfaCerrada, k);
        }

        // El fuego es ruido pintado de brasa a amarillo; se apaga hacia arriba, así la base queda
        // caliente y la altura transparente.
        private static Texture2D CuadroDeFuego(int k)
        {
            // 192×108 frames that stretch across the screen. Heat i = 1.3 − 1.15·height + (noise −
            // 0.5)·1.2. At the bottom with average noise, i clamps to 1: yellow core, alpha 0.94.
            // At the top, i = 0.15: ember-orange, alpha about 0.06.
            const int W = 192, H = 108;
            var t = new Texture2D(W, H, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var pixeles = new Color32[W * H];
            var brasa = new Color(0.78f, 0.12f, 0.03f);
            var naranja = new Color(1.00f, 0.45f, 0.06f);
            var centro = new Color(1.00f, 0.86f, 0.35f);
            float v = k * 0.42f;
            for (int y = 0; y < H; y++)
            {
                float ny = y / (float)(H - 1);
                for (int x = 0; x < W; x++)
                {
                    float nx = x / (float)(W - 1);
                    // Two Perlin layers weighted 0.6 and 0.4. The frame index k shifts each layer
                    // vertically by a different amount, so consecutive frames differ.
                    float ruido = Mathf.PerlinNoise(nx * 7f + 3.1f, ny * 3.2f - v) * 0.6f
                                + Mathf.PerlinNoise(nx * 16f + 11f, ny * 7f - k * 0.9f) * 0.4f;
                    float i = Mathf.Clamp01(1.3f - ny * 1.15f + (ruido - 0.5f) * 1.2f);
                    var c = i < 0.5f ? Color.Lerp(brasa, naranja, i / 0.5f) : Color.Lerp(naranja, centro, (i - 0.5f) / 0.5f);
                    c.a = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.08f, 0.55f, i)) * 0.94f;
                    pixeles[y * W + x] = c;
                }
            }
            t.SetPixels32(pixeles);
            // No mipmaps are built, and the CPU copy of the pixels is released; the texture can no
            // longer be read or written from script.
            t.Apply(false, true);
            return t;
        }


        // Sube una llamarada desde abajo, late un rato y se apaga. Cada llamada empieza de nuevo.
        public void Fuego(float dur)
        {
            // Does nothing before ArmarParadas has run. A running burst is stopped so the new one
            // starts from the bottom again.
            if (fuego == null) return;
            if (fuegoEnCurso != null) StopCoroutine(fuegoEnCurso);
            fuegoEnCurso = StartCoroutine(Llamas(dur));
        }

        private IEnumerator Llamas(float dur)
        {
            fuego.transform.SetAsLastSibling(); // por encima de la ficha y de los botones
            // The rect is shifted each frame to make the flames rise.
            var rt = (RectTransform)fuego.transform;
            float inicio = Time.realtimeSinceStartup, t = 0f;
            while (t < dur)
            {
                // sube los primeros 0,25 s y se apaga el último 35 %
                float subir = Mathf.SmoothStep(0f, 1f, t / 0.25f);
                // Example with dur 2: bajar stays at 1 until t = 1.3, is about 0.80 at t = 1.5,
                // and reaches 0 at t = 2. The alpha takes the lower of the rise and fall curves.
                float bajar = Mathf.SmoothStep(0f, 1f, (dur - t) / (dur * 0.35f));
                fuego.alpha = Mathf.Min(subir, bajar);
                // About 11 frame changes per second, cycling through the 8 frames: t = 0.5 shows
                // frame 5, and t = 1 shows frame 11 mod 8 = 3.
                fuegoImagen.texture = fuegoCuadros[((int)(t * 11f)) % fuegoCuadros.Length];
                // Starts 90 units below and rises to 0 over 0.30 s, so at t = 0.15 it sits at −45.
                // Both offsets share one y, so the rect moves without changing size.
                rt.offsetMin = new Vector2(0f, -90f * (1f - Mathf.Min(1f, t / 0.30f)));
                rt.offsetMax = new Vector2(0f, rt.offsetMin.y);
                yield return null;
                t = Time.realtimeSinceStartup - inicio;
            }
            // Hidden at the end, and the handle is cleared so Fuego knows nothing is running.
            fuego.alpha = 0f;
            fuegoEnCurso = null;
        }

        public bool HayFuego
        {
            // True while the flames are still visible above a small threshold.
            get { return fuego != null && fuego.alpha > 0.01f; }
        }

        // Botón de los controles con la acción propia de la sala.
        private void ArmarAccion(RectTransform padre)
        {
            // The action chains null checks through rec, Pieza, Parada and Accion, so a click with
            // any link missing only plays the click sound. The row starts inactive.
            filaAccion = Nuevo("accion", padre).gameObject;
            Grupo<HorizontalLayoutGroup>(filaAccion.transform as RectTransform, 4, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.MiddleRight;
            accionBoton = Boton(filaAccion.transform, "", () => rec?.Pieza?.Parada?.Accion?.Invoke(), false, 15);
            accionTexto = accionBoton.GetComponentInChildren<Text>();
            filaAccion.SetActive(false);
        }

        // Se llama desde MostrarPieza/OcultarFicha: el botón sigue la sala actual.
        public void RefrescarAccion()
        {
            // The row shows only when the current piece's room has AccionTexto. A room with a
            // handler gets a red button with Papel text. Without one, the button gets Claro with
            // grey text and does nothing when clicked.
            if (filaAccion == null) return;
            var parada = (rec != null && rec.Pieza != null) ? rec.Pieza.Parada : null;
            bool propia = parada != null && !string.IsNullOrEmpty(parada.AccionTexto);
            filaAccion.SetActive(propia);
            if (propia)
            {
                accionTexto.text = parada.AccionTexto;
                accionBoton.color = parada.Accion != null ? Rojo : Claro;
                accionTexto.color = parada.Accion != null ? Papel : Gris;
            }
        }
    }
}
