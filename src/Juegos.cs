/*
 * Builds and runs the playground of mini-games around a stop. Armar places each game station
 * around the stop's centre and adds the lit sign and a fixed overview camera; Conectar must then
 * supply the route and the interface before any game can be entered. Entrar and Salir switch the
 * single active game and swap its camera and UI. Update forwards per-frame work, keys and pointer
 * gestures to that game. LeerPuntero keeps the pointer fields between frames so it can tell a
 * click from a drag.
 */
using System;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Paseo
{
    public class Juegos : MonoBehaviour
    {
        private Dictionary<string, PiezaDatos> obras;
        private Dictionary<string, Texture2D> recursos;
        private CinemachineCamera camPlaza;
        /// <summary>
        /// Pointer gesture state carried across frames by LeerPuntero: whether a press is in
        /// progress, whether it has become a drag, whether it began over UI, its start and latest
        /// screen positions, and the real time it began.
        /// </summary>
        private bool apretado;
        private bool arrastrando;
        private bool sobreUI;
        private Vector2 inicio;
        private Vector2 ultimo;
        private float inicioT;

        public readonly List<Juego> Lista = new List<Juego>();

        public static Juegos Instancia { get; private set; }
        public JuegosDatos Datos { get; private set; }
        public Parada Parada { get; private set; }
        public Recorrido Rec { get; private set; }
        public Interfaz Ui { get; private set; }
        public Juego Activo { get; private set; }
        public bool EnPlaza { get; private set; }
        /// <summary>
        /// True only while a game is active and that game takes control; games that don't take
        /// control leave the player free.
        /// </summary>
        public bool AlMando => Activo != null && Activo.TomaElControl;
        public Dictionary<string, TexturasPieza> Texturas { get; private set; }
        public PiezaDatos Foto { get; private set; }

        public void Armar(JuegosDatos datos, Parada p, Dictionary<string, TexturasPieza> texturas, Dictionary<string, PiezaDatos> obras, Dictionary<string, Texture2D> recursos, PiezaDatos foto, Materiales mat)
        {
            // Instancia stays null until Armar runs.
            Instancia = this;
            Datos = datos;
            Parada = p;
            Texturas = texturas;
            Foto = foto;
            this.obras = obras;
            this.recursos = recursos;

            Vector3 centro = p.Centro;
            // Flat unit direction from the centre toward the stop's point; atras is its opposite,
            // so the stations land on the far side of the centre from the path.
            Vector3 haciaCamino = p.Punto - centro;
            haciaCamino.y = 0f;
            haciaCamino.Normalize();
            Vector3 atras = -haciaCamino;

            // Nube sits at the centre facing the path. The next four sit on an arc behind it at
            // ±38° (radius 6.3) and ±104° (radius 6.6), all facing the centre. Each game gets a
            // distinct seed.
            Agregar<Nube>(centro, centro + haciaCamino, 11);
            Agregar<Rompecabezas>(centro + Quaternion.Euler(0f, -38f, 0f) * atras * 6.3f, centro, 12);
            Agregar<Memoria>(centro + Quaternion.Euler(0f, 38f, 0f) * atras * 6.3f, centro, 13);
            Agregar<Tragamonedas>(centro + Quaternion.Euler(0f, 104f, 0f) * atras * 6.6f, centro, 14);
            Agregar<Escondidas>(centro + Quaternion.Euler(0f, -104f, 0f) * atras * 6.6f, centro, 15);
            // Toque gets a station only when the data lists at least one work for it.
            if (datos.toque != null && datos.toque.obras != null && datos.toque.obras.Length != 0)
            {
                Agregar<Toque>(centro + atras * 7.4f, centro, 16);
            }
            // Lista ends up in the fixed order from Orden, not insertion order; the same list is
            // later handed to the interface in Conectar.
            Lista.Sort((a, b) => Orden(a).CompareTo(Orden(b)));

            Neon(centro, haciaCamino, p.Radio, mat);

            // The overview camera sits 4.5 beyond the stop's radius on the path side and 8.5 up,
            // aimed 1.6 above the centre. It has priority 0 and is only switched to through
            // Rec.ActivarCamara in MostrarPlaza.
            Vector3 posCam = centro + haciaCamino * (p.Radio + 4.5f) + Vector3.up * 8.5f;
            camPlaza = new GameObject("Cam plaza de juegos").AddComponent<CinemachineCamera>();
            LensSettings lente = LensSettings.Default;
            lente.FieldOfView = 52f;
            lente.NearClipPlane = 0.1f;
            lente.FarClipPlane = 400f;
            camPlaza.Lens = lente;
            camPlaza.Priority = 0;
            camPlaza.transform.SetPositionAndRotation(posCam, Quaternion.LookRotation(centro + Vector3.up * 1.6f - posCam));
        }

        private void Neon(Vector3 c, Vector3 haciaCamino, float radio, Materiales mat)
        {
            Texture2D letrero = Recurso("juegos/neon.png");
            Vector3 pos = c + haciaCamino * (radio - 1.6f);
            Transform raiz = new GameObject("neon").transform;
            raiz.SetParent(Parada.transform, false);
            raiz.position = pos;
            raiz.rotation = Formas.MirandoA(pos, pos + haciaCamino * 5f);

            float ancho = 3.9f;
            // The sign height keeps the image's aspect: an 800×200 image gives 3.9 × 200 / 800 =
            // 0.975. Max(1, width) avoids dividing by zero.
            float alto = ancho * letrero.height / Mathf.Max(1f, letrero.width);
            float altura = 2.35f;
            Material metal = mat.Color(new Color(0.12f, 0.1f, 0.16f), 0.5f);
            foreach (float lado in new float[] { -1f, 1f })
            {
                // Two posts just outside the sign's edges, each tall enough to reach its top and
                // centred at half that height.
                Formas.Cubo(raiz, new Vector3(lado * (ancho * 0.5f + 0.12f), (altura + alto) * 0.5f, 0.05f), new Vector3(0.12f, altura + alto, 0.12f), metal, true, null);
            }
            Formas.Cubo(raiz, new Vector3(0f, altura + alto * 0.5f, 0.06f), new Vector3(ancho + 0.3f, alto + 0.3f, 0.1f), metal, false, null);
            Formas.Objeto("letras", raiz, Malla.Plano(ancho, alto, 0.5f, 0f, false), new Material[] { mat.Textura(letrero, false, 0.6f) }).transform.localPosition = new Vector3(0f, altura, 0f);

            List<Renderer> luces = new List<Renderer>();
            Material apagada = mat.Color(new Color(0.55f, 0.48f, 0.3f), 0.6f);
            // Adds one small bulb slightly in front of the sign at (x, y) and collects its
            // renderer for Foquitos.
            void Foco(float x, float y)
            {
                luces.Add(Formas.Primitiva(PrimitiveType.Sphere, raiz, new Vector3(x, y, -0.03f), Vector3.one * 0.08f, apagada, false, null).GetComponent<Renderer>());
            }
            // 17 bulbs each along the top and bottom edges, spanning 0.06 past each side. With
            // ancho 3.9 they sit 4.02 / 16 ≈ 0.25 apart.
            for (int i = 0; i <= 16; i++)
            {
                float x = -ancho * 0.5f - 0.06f + (ancho + 0.12f) * i / 16f;
                Foco(x, altura + alto + 0.08f);
                Foco(x, altura - 0.08f);
            }
            // 5 bulbs down each side edge. i runs 1 to 5, so the corners placed by the previous
            // loop are skipped; 44 bulbs in total.
            for (int i = 1; i < 6; i++)
            {
                float y = altura - 0.08f + (alto + 0.16f) * i / 6f;
                Foco(-ancho * 0.5f - 0.06f, y);
                Foco(ancho * 0.5f + 0.06f, y);
            }
            raiz.gameObject.AddComponent<Foquitos>().Armar(luces, mat.Color(new Color(1f, 0.86f, 0.4f), 0.95f), mat.Color(new Color(1f, 0.45f, 0.8f), 0.95f), apagada);
        }

        private static int Orden(Juego j)
        {
            // Rank used by the sort in Armar; Toque and any other type share the last rank of 5.
            if (j is Rompecabezas) return 0;
            if (j is Memoria) return 1;
            if (j is Tragamonedas) return 2;
            if (j is Nube) return 3;
            if (j is Escondidas) return 4;
            return 5;
        }

        /// <summary>
        /// Creates the station under the stop facing mirarA. It calls Preparar, then Armar, then
        /// tags the object with an Estacion pointing back to the game.
        /// </summary>
        private void Agregar<T>(Vector3 pos, Vector3 mirarA, int semilla) where T : Juego
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.SetParent(Parada.transform, false);
            go.transform.SetPositionAndRotation(pos, Formas.MirandoA(pos, mirarA));
            T juego = go.AddComponent<T>();
            juego.Preparar(this, Arranque.Mat, semilla);
            juego.Armar();
            go.AddComponent<Estacion>().Juego = juego;
            Lista.Add(juego);
        }

        public void Conectar(Recorrido rec, Interfaz ui)
        {
            Rec = rec;
            Ui = ui;
            // Entrar is passed to the interface as the callback for its game list.
            ui.PonerJuegosEnPlaza(Lista, Entrar);
        }

        public T Buscar<T>() where T : Juego
        {
            // First game of type T in Lista order, or null if there is none.
            return Lista.Find(j => j is T) as T;
        }

        public PiezaDatos Obra(string id)
        {
            // A null or unknown id gives null rather than throwing.
            if (id == null || !obras.TryGetValue(id, out PiezaDatos obra))
            {
                return null;
            }
            return obra;
        }

        /// <summary>
        /// A missing path gives Unity's white texture, never null, so callers can always use the
        /// result.
        /// </summary>
        public Texture2D Recurso(string ruta)
        {
            if (!recursos.TryGetValue(ruta, out Texture2D tex))
            {
                return Texture2D.whiteTexture;
            }
            return tex;
        }

        public void MostrarPlaza()
        {
            EnPlaza = true;
            Rec.ActivarCamara(camPlaza);
            Ui.MostrarPlaza(Parada, Rec.Modo);
        }

        public void OcultarPlaza()
        {
            // Already hidden: returns without telling the interface again.
            if (!EnPlaza)
            {
                return;
            }
            EnPlaza = false;
            Ui.OcultarPlaza();
        }

        /// <summary>
        /// Leaving free mode ends a game that doesn't take control; entering free mode hides the
        /// overview instead.
        /// </summary>
        public void ModoCambiado(Modo m)
        {
            if (Activo != null && !Activo.TomaElControl && m != Modo.Libre)
            {
                Salir();
            }
            if (m == Modo.Libre)
            {
                OcultarPlaza();
            }
        }

        /// <summary>
        /// While Escondidas is active it supplies its own prompt, and any other active game
        /// suppresses prompts. Otherwise the first game in Lista order is chosen that is within
        /// Alcance + 1.4 horizontally and within 50° of the flat facing direction. For example,
        /// with Alcance 2, a game 3 away and 30° off qualifies.
        /// </summary>
        public Action Cercano(Vector3 ojo, Vector3 frente, out string aviso)
        {
            aviso = null;
            if (Activo is Escondidas escondidas)
            {
                return escondidas.Cercano(ojo, frente, out aviso);
            }
            if (Activo != null)
            {
                return null;
            }
            foreach (Juego juego in Lista)
            {
                Vector3 dif = juego.transform.position - ojo;
                dif.y = 0f;
                if (dif.magnitude < juego.Alcance + 1.4f && Vector3.Angle(new Vector3(frente.x, 0f, frente.z), dif) < 50f)
                {
                    // The game is copied to a local so the returned action enters this exact game.
                    Juego elegido = juego;
                    aviso = "E · Jugar: " + juego.Nombre;
                    return () => Entrar(elegido);
                }
            }
            return null;
        }

        public void Entrar(Juego j)
        {
            // Refuses entry without a route, while travelling, in the intro, jumping or with a
            // piece open, and re-entering the active game does nothing.
            if (j == null || Activo == j || Rec == null || Rec.Viajando || Rec.EnIntro || Rec.Saltando || Rec.Pieza != null)
            {
                return;
            }
            // The current game is exited first, so its Salir runs before the new one takes over.
            if (Activo != null)
            {
                Salir();
            }
            OcultarPlaza();
            Ui.Aviso(null);
            Activo = j;
            // Clearing the press flag makes a button still held from before count as a fresh press
            // in the new game.
            apretado = false;
            if (j.Camara != null)
            {
                Rec.ActivarCamara(j.Camara);
            }
            Ui.EntrarJuego(j);
            j.Entrar();
        }

        public void Salir()
        {
            if (Activo == null)
            {
                return;
            }
            Juego juego = Activo;
            // Read before Salir, so where the player is returned depends on whether the game held
            // control when leaving began.
            bool tomaba = juego.TomaElControl;
            Activo = null;
            juego.Salir();
            Ui.OcultarCartel();
            Ui.SalirJuego();
            // In free mode, a game that held control sets the walker back at its Frente, looking 1
            // above the game. Outside free mode the playground overview comes back.
            if (Rec.Modo == Modo.Libre)
            {
                if (tomaba)
                {
                    Rec.Caminar(juego.Frente, juego.transform.position + Vector3.up * 1f);
                }
            }
            else
            {
                MostrarPlaza();
            }
        }

        /// <summary>
        /// Hands the player back to walking at pos while the game stays active, then refreshes its
        /// UI.
        /// </summary>
        public void SoltarControl(Vector3 pos, Vector3 mirarA)
        {
            Rec.Caminar(pos, mirarA);
            Ui.RefrescarJuego();
        }

        private void Update()
        {
            if (Activo == null || Rec == null)
            {
                return;
            }
            // Activo is checked again after Actualizar and before each later use, so the frame
            // stops if it was cleared in between.
            Activo.Actualizar();
            Keyboard kb = Keyboard.current;
            // Games that don't take control only get key presses. Pointer input and leaving with
            // Esc or Backspace apply only to games that take control.
            if (Activo == null || !Activo.TomaElControl)
            {
                if (Activo != null && kb != null)
                {
                    Activo.Tecla(kb);
                }
                return;
            }
            LeerPuntero();
            if (Activo != null && kb != null)
            {
                if (kb.escapeKey.wasPressedThisFrame || kb.backspaceKey.wasPressedThisFrame)
                {
                    Salir();
                    return;
                }
                Activo.Tecla(kb);
            }
        }

        private static bool SobreInterfaz()
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
        }

        /// <summary>
        /// Touch wins over mouse. With neither device, the press reads as released and the position
        /// stays at the last one seen.
        /// </summary>
        private void LeerPuntero()
        {
            bool presionado = false;
            Vector2 pos = ultimo;
            Touchscreen pantalla = Touchscreen.current;
            Mouse mouse = Mouse.current;
            if (pantalla != null && pantalla.primaryTouch.press.isPressed)
            {
                presionado = true;
                pos = pantalla.primaryTouch.position.ReadValue();
            }
            else if (mouse != null)
            {
                pos = mouse.position.ReadValue();
                presionado = mouse.leftButton.isPressed;
            }

            // Start of a press. A press that starts over UI is never sent to the game, neither as
            // press, drag nor release.
            if (presionado && !apretado)
            {
                apretado = true;
                arrastrando = false;
                inicio = ultimo = pos;
                inicioT = Time.realtimeSinceStartup;
                sobreUI = SobreInterfaz();
                if (!sobreUI)
                {
                    Activo.Presionar(pos);
                }
            }
            else if (presionado)
            {
                // A drag begins once the pointer moves more than 6 pixels from where it started.
                // After that it stays a drag even if the pointer comes back, and Arrastrar fires
                // only on frames where the position changed.
                if (!sobreUI && (arrastrando || (pos - inicio).magnitude > 6f))
                {
                    arrastrando = true;
                    if (pos != ultimo)
                    {
                        Activo.Arrastrar(pos);
                    }
                }
                ultimo = pos;
            }
            else if (apretado)
            {
                apretado = false;
                if (!sobreUI)
                {
                    // The release counts as a click only without a drag and under 0.6 s of real
                    // time; a 0.4 s tap that stays within 6 pixels gives clic true. The position
                    // passed is the last one seen while pressed.
                    Activo.Soltar(ultimo, !arrastrando && Time.realtimeSinceStartup - inicioT < 0.6f);
                }
                arrastrando = false;
            }
        }
    }
}
