/*
 * Drives the camera and movement of the museum tour. Iniciar builds a main camera with a
 * CinemachineBrain and four virtual cameras, and Activar switches between them by giving the
 * chosen one priority 20 and every other one 0. Each frame, Update reads the pointer and keyboard
 * and then advances whichever state is live: the timed trip along the rail (ViajarA →
 * ActualizarViaje → Llegar), the damped orbit around a piece (Inspeccionar →
 * ActualizarInspeccion), or the NavMesh walker (ActualizarCaminata). Modo, Pieza, Viajando and
 * ParadaActual are shared by all of these paths. A jump runs as a single coroutine held in salto,
 * which also blocks mode changes until it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Paseo
{
    /// <summary>
    /// Order matters: the M key cycles modes by casting (int + 1) % 3, so adding or reordering
    /// values changes the Guiado → Libre → Saltos cycle.
    /// </summary>
    public enum Modo { Guiado, Libre, Saltos }

    /// <summary>
    /// El recorrido: cuatro cámaras de Cinemachine 3 y la forma de moverse.
    /// El paseo vive en el riel de <see cref="Camino"/>, que pasa por todas las paradas.
    ///
    ///  · Cam paseo guiado — CinemachineSplineDolly corriendo por ese riel; se para en cada
    ///    parada delante de su obra, o en la plaza si allí no hay obra.
    ///  · Cam caminata libre — en los ojos del caminante (un NavMeshAgent): WASD o flechas
    ///    para andar, arrastrar para mirar, clic en una pieza para ir hasta ella y E para
    ///    verla de cerca.
    ///  · Cam inspección — orbitar y zoom sobre UNA pieza, con sus encuadres (1–5).
    ///  · Cam dron — el vuelo de bienvenida sobre el recinto.
    /// M cambia de modo: guiado → libre → saltos. En saltos, N/P (o deslizar el dedo) van
    /// de parada en parada con un fundido.
    /// </summary>
    public class Recorrido : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Iniciar, so it stays null until the tour has been started.
        /// </summary>
        public static Recorrido Instancia { get; private set; }

        /// <summary>
        /// Labels for the framing presets, in the same order as the indices 0–4 that Preajuste
        /// handles; LeerTeclado uses this length to bind keys 1 to 5.
        /// </summary>
        public static readonly string[] Angulos = { "Frente", "Perfil", "Dorso", "Arriba", "Detalle" };

        public Modo Modo { get; private set; }
        public List<Parada> Paradas { get; private set; }
        public Pieza Pieza { get; private set; }
        /// <summary>
        /// True only from ViajarA until the frame where ActualizarViaje reaches viajeDur;
        /// CambiarModo and SaltarA also clear it to drop a trip in progress.
        /// </summary>
        public bool Viajando { get; private set; }
        /// <summary>
        /// True from the start of Intro until its last wait ends; IrALaPlaza and clicks on
        /// clickable scene objects are ignored during that time.
        /// </summary>
        public bool EnIntro { get; private set; }
        public int Angulo { get; private set; }   // índice del encuadre de la pieza, -1 = a mano

        // --- el mecanismo ---------------------------------------------------------------
        private Camino camino;
        private Interfaz ui;

        private Camera camara;
        private CinemachineBrain cerebro;
        /// <summary>
        /// Each is switched only through Activar: priority 20 when active, 0 otherwise.
        /// </summary>
        private CinemachineCamera camRiel, camLibre, camInsp, camDron;
        private CinemachineSplineDolly dolly;
        private CinemachineOrbitalFollow orbita;
        private Transform miradaRiel;           // a dónde mira la cámara del paseo guiado
        public int ParadaActual { get; private set; } = -1;   // la última parada a la que se llegó
        /// <summary>
        /// Rail distance per second; ViajarA floors it at 0.5, so a zero or negative value still
        /// produces a forward trip of finite length.
        /// </summary>
        public float VelocidadGuiado = 2.8f;
        /// <summary>
        /// When true, the end of Intro starts a trip to stop 0, but only if the user has not
        /// changed mode, opened a piece or started travelling.
        /// </summary>
        public bool AutoInicio = true;

        private Transform focoInsp;             // el punto mirado; con inercia
        private float zoom = 1, zoomObj = 1;    // el zoom de aproximación, con inercia
        private float radio = 2, radioBase = 2; // el encuadre, con inercia
        private Transform marcaDestino;
        /// <summary>
        /// The pieces highlighted last frame, kept so ActualizarResaltado can turn off only the
        /// ones that dropped out.
        /// </summary>
        private Pieza[] resaltadas = new Pieza[0];
        /// <summary>
        /// HashSet.Add returns false on a repeat, so the arrival effect for a piece flagged nueva
        /// plays only the first time it is inspected.
        /// </summary>
        private readonly HashSet<Pieza> vistas = new HashSet<Pieza>();
        /// <summary>
        /// Outside cameras registered by ActivarCamara; Activar lowers these as well, so only the
        /// requested camera keeps priority 20.
        /// </summary>
        private readonly List<CinemachineCamera> extras = new List<CinemachineCamera>();
        private NavMeshAgent agente;
        private Transform caminante, ojos;
        /// <summary>
        /// The walker's look angles in degrees: yaw turns the body, and pitch tilts only the child
        /// eyes transform; AplicarMirada writes both.
        /// </summary>
        private float yaw, pitch;
        /// <summary>
        /// Starts far enough in the past that the first click can never count as the second half of
        /// a double click.
        /// </summary>
        private float ultimoClic = -10f;

        // paseo guiado
        private float distRiel;
        /// <summary>
        /// A trip runs from viajeDesde to viajeHasta over viajeDur seconds; viajeT counts the
        /// seconds elapsed.
        /// </summary>
        private float viajeDesde, viajeHasta, viajeT, viajeDur;
        private int viajeDestino;

        // inspección: el ángulo de cámara y el punto mirado llevan inercia, no saltan
        private float h, v, hObj, vObj;          // orbitales: actual y pedido
        private float ultimaInteraccion;         // tras un rato a mano, vuelve al frente
        private Vector2 detalle, detalleObj;     // el punto visto dentro de la pieza, fracciones de su tamaño
        private Pieza irA;                       // la pieza a la que va el caminante
        /// <summary>
        /// Time of the next proximity scan; ActualizarCaminata runs that scan every 0.2 s instead
        /// of every frame.
        /// </summary>
        private float proximaCercana;
        /// <summary>
        /// The same field also holds the plaza walk started by IrALaPlaza, so either one blocks the
        /// other and blocks mode changes.
        /// </summary>
        private Coroutine salto;                 // el salto con fundido: solo uno a la vez

        // el puntero: un toque o clic sin arrastre apunta; con arrastre, mira a mano
        private System.Action accionCercana;       // la cosa a la que te acercas, si no es una pieza
        /// <summary>
        /// apretado records whether the pointer was down last frame; sobreUI is fixed at press
        /// time, so a gesture that starts on the interface never turns the view or clicks the
        /// scene.
        /// </summary>
        private bool apretado, arrastrando, sobreUI;
        public bool Mezclando => cerebro != null && cerebro.IsBlending;
        private Vector2 inicioPuntero, ultimoPuntero, ultimoClicPos;
        private float inicioTiempo;

        private float distPellizco;              // la distancia entre dos dedos la vuelta anterior
        public Camera Camara => camara;
        public Pieza Cercana { get; private set; }
        public Interfaz Ui => ui;
        public Vector3 PosicionCaminante => caminante.position;
        /// <summary>
        /// False before the first ColocarCaminante creates the agent, and also when the agent is
        /// off the navigation mesh.
        /// </summary>
        public bool CaminanteEnLaMalla => agente != null && agente.isOnNavMesh;

        /// <summary>
        /// Must run once before anything else. It sets the singleton and the stops, builds the main
        /// camera and the four virtual cameras, places the rail and the walker just before the
        /// door, and starts the intro. Paradas is non-null only from here on, which is what lets
        /// Update do any work.
        /// </summary>
        public void Iniciar(List<Parada> paradas, Camino camino, Interfaz ui)
        {
            Instancia = this;
            Paradas = paradas;
            this.camino = camino;
            this.ui = ui;

            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            camara = cam.AddComponent<Camera>();
            camara.nearClipPlane = 0.1f;
            camara.farClipPlane = 400f;
            camara.clearFlags = CameraClearFlags.Skybox;
            camara.allowMSAA = true;
            cam.AddComponent<AudioListener>();
            cerebro = cam.AddComponent<CinemachineBrain>();
            // A 1.4 s ease-in-out blend for every priority change; Intro and SaltarA replace it
            // for a moment and then restore the saved value.
            cerebro.DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 1.4f);

            // Empty transforms used as moving targets: the rail camera looks at miradaRiel, and
            // the inspection camera orbits focoInsp instead of the piece itself.
            miradaRiel = new GameObject("mirada-del-paseo").transform;
            focoInsp = new GameObject("foco-de-inspeccion").transform;

            // 1 · Paseo guiado — a lo largo del riel, mirando hacia delante y, al llegar, la obra.
            camRiel = NuevaCamara("Cam paseo guiado");
            dolly = camRiel.gameObject.AddComponent<CinemachineSplineDolly>();
            dolly.Spline = camino.Contenedor;
            // With normalized units, CameraPosition runs from 0 to 1 over the whole rail, so every
            // assignment below converts a rail distance through camino.T first.
            dolly.SplineSettings.Units = UnityEngine.Splines.PathIndexUnit.Normalized;
            dolly.SplineOffset = new Vector3(0f, 1.62f, 0f);   // a ojos del caminante, no al centro del recinto
            // The composer turns the camera toward LookAt with 0.8 damping, which smooths the
            // swing whenever miradaRiel moves.
            camRiel.gameObject.AddComponent<CinemachineRotationComposer>().Damping = new Vector2(0.8f, 0.8f);
            camRiel.LookAt = miradaRiel;

            // La cabeza del caminante: lleva la cámara del modo Libre.
            caminante = new GameObject("Caminante").transform;
            ojos = new GameObject("ojos").transform;
            // worldPositionStays false keeps the local offset, so the eyes stay 1.6 above the
            // walker's feet wherever the walker is moved.
            ojos.SetParent(caminante, false);
            ojos.localPosition = Vector3.up * 1.6f;

            // 2 · Caminata libre — que mira por los ojos del caminante.
            camLibre = NuevaCamara("Cam caminata libre");
            // Parented to the eyes with no offset, the free camera inherits the body's yaw and the
            // eyes' pitch, so AplicarMirada steers it directly.
            camLibre.transform.SetParent(ojos, false);

            // 3 · Inspección — orbitar y zoom sobre la pieza; el punto mirado (foco) tiene inercia.
            camInsp = NuevaCamara("Cam inspeccion");
            orbita = camInsp.gameObject.AddComponent<CinemachineOrbitalFollow>();
            orbita.OrbitStyle = CinemachineOrbitalFollow.OrbitStyles.Sphere;

            var tracker = orbita.TrackerSettings;
            // Locked to the focus with world up and zero damping, so the only smoothing comes from
            // the script's own easing of h, v, radius, zoom and focus.
            tracker.BindingMode = Unity.Cinemachine.TargetTracking.BindingMode.LockToTargetWithWorldUp;
            tracker.PositionDamping = Vector3.zero;
            tracker.RotationDamping = Vector3.zero;
            tracker.QuaternionDamping = 0f;
            // TrackerSettings is a struct; the modified copy has to be written back, or the
            // changes above would not reach the component.
            orbita.TrackerSettings = tracker;
            // Horizontal wraps at ±180 to match how the script wraps h; the vertical range of -30
            // to 89 is wider than the -12 to 85 the script clamps to.
            orbita.HorizontalAxis.Range = new Vector2(-180, 180);
            orbita.HorizontalAxis.Wrap = true;
            orbita.VerticalAxis.Range = new Vector2(-30, 89);
            // Hard look-at keeps focoInsp exactly centred while the orbit moves the camera around
            // it.
            camInsp.gameObject.AddComponent<CinemachineHardLookAt>();
            camInsp.Follow = focoInsp;                             // el foco, no la pieza
            camInsp.LookAt = focoInsp;

            // 4 · Dron — sobrevuela el recinto
            camDron = NuevaCamara("Cam dron");
            var centro = Vector3.zero;
            // Average of the stop centres, built by dividing each term by the count; with an empty
            // list the loop does nothing and centro stays at the origin.
            foreach (var p in paradas) centro += p.Centro / paradas.Count;
            // A fixed offset high above and behind the centre, aimed 2 units above it.
            camDron.transform.position = centro + new Vector3(-14f, 46f, -50f);
            camDron.transform.rotation = Quaternion.LookRotation(centro + Vector3.up * 2f - camDron.transform.position);
            // Sin cruzar el umbral, el dron mira a la puerta.
            if (!Umbral.Cruzado && Puerta.Instancia != null)
            {
                var puerta = Puerta.Instancia.transform;
                // 10 units behind the door, 6 to its left and 13 up, looking at a point 4.5 above
                // the door.
                camDron.transform.position = puerta.position - puerta.forward * 10f - puerta.right * 6f + Vector3.up * 13f;
                camDron.transform.rotation = Quaternion.LookRotation(puerta.position + Vector3.up * 4.5f - camDron.transform.position);
            }

            // A flat red disc marking where the walker is heading; CaminarA places it, and it is
            // hidden on arrival, on keyboard movement and when leaving Libre mode.
            marcaDestino = Formas.Objeto("destino", null, Malla.Disco(0.35f, 1, 32), new[] { Arranque.Mat.Color(Formas.Rojo, 0.3f) }).transform;
            marcaDestino.gameObject.SetActive(false);

            // El paseo arranca un poco antes de la puerta, mirándola.
            distRiel = camino.Normalizar(-7f);
            // ActualizarMiradaRiel with a large remaining distance aims straight ahead along the
            // rail; when a door exists, the next lines override that aim with the door.
            dolly.CameraPosition = camino.T(distRiel);
            ActualizarMiradaRiel(99f);
            if (Puerta.Instancia != null)
                miradaRiel.position = Puerta.Instancia.transform.position + Vector3.up * 1.3f;
            // The walker starts at the same rail point, so switching to Libre before the first
            // trip continues from there.
            ColocarCaminante(camino.Posicion(distRiel), camino.Direccion(distRiel));

            StartCoroutine(Intro());
        }

        /// <summary>
        /// Every camera is created at priority 0 with a 52° field of view and clip planes matching
        /// the main camera, so blends between them do not jump in lens.
        /// </summary>
        private CinemachineCamera NuevaCamara(string nombre)
        {
            var cam = new GameObject(nombre).AddComponent<CinemachineCamera>();
            var lente = LensSettings.Default;
            lente.FieldOfView = 52;
            lente.NearClipPlane = 0.1f;
            lente.FarClipPlane = 400f;
            cam.Lens = lente;
            cam.Priority = 0;
            return cam;
        }

        /// <summary>
        /// Exactly one camera ends at 20 and the brain blends to it with the current default blend;
        /// a camera found in neither list leaves every camera at 0.
        /// </summary>
        private void Activar(CinemachineCamera c)
        {
            foreach (var cam in new[] { camRiel, camLibre, camInsp, camDron })
                cam.Priority = cam == c ? 20 : 0;
            foreach (var cam in extras)         // y las cámaras añadidas desde fuera
                cam.Priority = cam == c ? 20 : 0;
        }

        /// <summary>Activa una cámara ajena al recorrido (por ejemplo, la vista de una sala cerrada).</summary>
        public void ActivarCamara(CinemachineCamera c)
        {
            // Registered only once, so later Activar calls lower it again when another camera
            // takes over.
            if (!extras.Contains(c)) extras.Add(c);
            Activar(c);
        }

        /// <summary>Pone al caminante en el punto dado, mirando a otro, en modo Libre.</summary>
        public void Caminar(Vector3 pos, Vector3 mirarA)
        {
            // The mode switch can place the walker itself; the ColocarCaminanteEn call that
            // follows overrides that with the requested spot.
            if (Modo != Modo.Libre) CambiarModo(Modo.Libre, false);
            ColocarCaminanteEn(pos, mirarA);
            Activar(camLibre);
            ui.ModoCambiado(Modo);
        }

        /// <summary>Parado en una parada de juegos o en una sala cerrada, sin pieza delante.</summary>
        private bool EnPlaza => Pieza == null && !Viajando && ParadaActual >= 0 &&
                                (Paradas[ParadaActual].EsJuegos || Paradas[ParadaActual].Cerrada);

        /// <summary>
        /// Drone view for 2.5 s, a 3.2 s blend to the rail, the door opening, then 2 more seconds
        /// before control is released. The slow blend is restored after the 3.4 s wait, so it
        /// applies only to this one switch.
        /// </summary>
        private IEnumerator Intro()
        {
            EnIntro = true;
            Activar(camDron);
            ui.Intro(true);
            yield return new WaitForSeconds(2.5f);

            // Del dron al paseo, con una mezcla más lenta que la normal.
            var normal = cerebro.DefaultBlend;
            cerebro.DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 3.2f);
            // If the user already switched mode or opened a piece during the drone shot, the rail
            // camera is not forced back.
            if (Modo == Modo.Guiado && Pieza == null)
                Activar(camRiel);

            ui.Intro(false);
            yield return new WaitForSeconds(3.4f);
            cerebro.DefaultBlend = normal;
            Puerta.Instancia?.Abrir();
            // The welcome is announced only if Umbral.Cruzado is already true at this point.
            if (Umbral.Cruzado) Sonido.Instancia?.Anunciar("bienvenida");
            yield return new WaitForSeconds(2f);
            EnIntro = false;
            ui.ActualizarAyuda();
            // Every condition is checked again because the user may have acted during the 7.9 s
            // the intro lasts.
            if (AutoInicio && Modo == Modo.Guiado && Pieza == null && !Viajando)
                ViajarA(0);
        }

        // ------------------------------------------------------------ modo guiado

        /// <summary>Te lleva a la parada y te para delante, mirando su obra.</summary>
        public void ViajarA(int k)
        {
            // continuar=false stops the switch from starting its own trip, which would call back
            // into this method.
            if (Modo != Modo.Guiado) CambiarModo(Modo.Guiado, false);
            SalirDeInspeccion();
            Juegos.Instancia?.OcultarPlaza();
            ui.OcultarSalaCerrada();
            viajeDestino = k;
            viajeDesde = distRiel;
            // The target is pushed forward by whole laps until it is more than 0.5 ahead. Example
            // with Largo 100: standing at 90 with the stop at 20, hasta becomes 120, a 30-unit
            // trip across the loop's end instead of 70 backward. A stop at 90.3 is not more than
            // 0.5 ahead, so it becomes 190.3, a full lap.
            float hasta = Paradas[k].Distancia;
            while (hasta <= viajeDesde + 0.5f) hasta += camino.Largo;   // siempre hacia delante
            viajeHasta = hasta;
            // Duration is distance over speed plus 1.2 s; for example, 30 units at 2.8 gives about
            // 10.7 + 1.2 = 11.9 s.
            viajeDur = (viajeHasta - viajeDesde) / Mathf.Max(0.5f, VelocidadGuiado) + 1.2f;
            viajeT = 0f;
            Viajando = true;
            Activar(camRiel);
            ui.Viajando(Paradas[k]);
        }

        /// <summary>La siguiente parada, en orden.</summary>
        public void Seguir()
        {
            // Only when stopped in guided mode. Adding Count keeps the index valid when
            // ParadaActual is -1, so the first Seguir goes to stop 0.
            if (Modo == Modo.Guiado && !Viajando)
                ViajarA((ParadaActual + 1 + Paradas.Count) % Paradas.Count);
        }

        private void ActualizarViaje()
        {
            viajeT += Time.deltaTime;
            float w = Mathf.Clamp01(viajeT / viajeDur);
            // Smootherstep 6w⁵ − 15w⁴ + 10w³ gives zero speed and acceleration at both ends; w =
            // 0.25 maps to about 0.104, and w = 0.5 to 0.5.
            w = w * w * w * (w * (6f * w - 15f) + 10f);
            distRiel = Mathf.Lerp(viajeDesde, viajeHasta, w);
            dolly.CameraPosition = camino.T(distRiel);
            // The remaining distance drives how far the aim has turned toward the destination's
            // piece.
            ActualizarMiradaRiel(viajeHasta - distRiel);
            if (viajeT >= viajeDur)
            {
                Viajando = false;
                // distRiel can be past Largo after the lap added in ViajarA; it goes through
                // camino.Normalizar before the next trip uses it as viajeDesde.
                distRiel = camino.Normalizar(viajeHasta);
                ParadaActual = viajeDestino;
                Llegar(Paradas[viajeDestino], false);
            }
        }

        /// <summary>
        /// Al llegar a una parada: si tiene obra de llegada, se inspecciona; si es una sala
        /// cerrada, se enseña su vista; si no, se muestra la plaza de juegos.
        /// </summary>
        private void Llegar(Parada p, bool corte)
        {
            // Three cases: with an arrival piece it is inspected; with a closed room its view is
            // shown; otherwise the games plaza is shown.
            var llegada = p.Llegada;
            p.Sorpresa = null;
            Sonido.Instancia?.Anunciar("sala-" + p.Numero);
            // Marks this stop as the room being walked in, so AnunciarSalaCaminando does not
            // announce it a second time right after this announcement.
            salaCaminando = p;
            if (llegada != null)
            {
                // Inspeccionar sets ParadaActual itself and rings the bell, because llegada is
                // passed as true.
                Inspeccionar(llegada, true, corte);
                return;
            }
            SalirDeInspeccion();
            // Set here as well because a jump reaches Llegar without going through
            // ActualizarViaje.
            ParadaActual = Paradas.IndexOf(p);
            if (Sonido.Instancia != null) Sonido.Instancia.SonarCampana();
            if (p.Sala != null)
            {
                // ActivarCamara registers the room's view in extras, so a later switch to any
                // other camera lowers it again.
                ActivarCamara(p.Sala.Vista);
                ui.MostrarSalaCerrada(p, Modo);
                return;
            }
            if (Juegos.Instancia != null) Juegos.Instancia.MostrarPlaza();
        }

        /// <summary>
        /// A dónde mira la cámara del riel: un punto por delante en el camino y, en los
        /// últimos metros del viaje, poco a poco la obra de la parada de destino.
        /// </summary>
        private void ActualizarMiradaRiel(float restante)
        {
            // A point 7 ahead on the rail and 1.45 up, so the camera looks down the path at about
            // eye height.
            var adelante = camino.Posicion(distRiel + 7f) + Vector3.up * 1.45f;
            var puntoMirada = adelante;
            // In the last 14 units of a trip, the aim blends toward the destination's inspection
            // point, or toward 2 above the stop centre when the stop has no arrival piece.
            if (Viajando && restante < 14f)
            {
                var pd = Paradas[viajeDestino];
                var mirado = pd.Centro + Vector3.up * 2f;
                if (pd.Llegada != null) pd.PoseDeInspeccion(pd.Llegada, out mirado, out _);

                // fi fades the turn out when the target lies behind the arrival point along the
                // direction of travel. A projection of -4 or less gives 0 and -2 or more gives 1,
                // so a target behind the stop does not pull the camera round.
                float fi = Mathf.Clamp01((Vector3.Dot(mirado - camino.Posicion(viajeHasta),
                                                      camino.Direccion(viajeHasta)) + 4f) / 2f);
                // Example: with 7 units left, SmoothStep(0, 1, 0.5) = 0.5, so with fi = 1 the aim
                // sits halfway between the road ahead and the piece.
                float w = Mathf.SmoothStep(0f, 1f, 1f - restante / 14f) * fi;
                puntoMirada = Vector3.Lerp(adelante, mirado, w);
            }
            miradaRiel.position = puntoMirada;
        }

        /// <summary>
        /// Te acerca: se para delante de la pieza, mirando por el frente.
        /// </summary>
        public void Inspeccionar(Pieza p, bool llegada = false, bool corte = false)
        {
            // The stop's Tendal, when there is one, is told before any inspection state changes.
            p.Parada.Tendal?.AntesDeMirar(p);
            // Smooth only when a piece is already open and this is not a cut; in that case only
            // the targets are set, and ActualizarInspeccion eases toward them.
            bool suave = Pieza != null && !corte;   // de una pieza a otra: con inercia
            if (Pieza != null && Pieza != p)
            {
                // Moving to a piece of another stop ends that stop's inspection; within the same
                // stop, Enderezar is called on the previous piece.
                if (Pieza.Parada != p.Parada) Pieza.Parada.TerminarInspeccion();
                else Pieza.Enderezar();
            }
            Pieza = p;
            ParadaActual = Paradas.IndexOf(p.Parada);
            Juegos.Instancia?.OcultarPlaza();
            ui.OcultarSalaCerrada();
            p.Parada.EmpezarInspeccion(p);

            if (llegada && Sonido.Instancia != null) Sonido.Instancia.SonarCampana();
            // vistas.Add runs only for pieces flagged nueva and returns false on a repeat. Pieza
            // is already p at this point, so SimularLlegada acts on the new piece.
            if (p.Datos.nueva && vistas.Add(p))
                SimularLlegada();   // solo la primera vez que se ve

            // The base orbit radius grows with the piece's size but never drops below 1.1: Tamano
            // 2 gives 2.9, and Tamano 0.5 gives 1.1 instead of 0.725.
            radioBase = Mathf.Max(1.1f, p.Tamano * 1.45f);
            Angulo = 0;

            Preajuste(0, p, out hObj, out vObj, out zoomObj, out detalleObj);
            // A fresh inspection snaps every current value to its target and places the focus and
            // orbit at once, so the first frame is already framed.
            if (!suave) { h = hObj; v = vObj; zoom = zoomObj; detalle = detalleObj; radio = radioBase; ColocarFoco(true); AplicarOrbita(); }
            ultimaInteraccion = Time.time;
            irA = null;

            Activar(camInsp);
            // Marking the previous state invalid makes the inspection camera start from its new
            // pose without damping from where it was.
            if (corte)
                camInsp.PreviousStateIsValid = false;   // corte: sin inercia de la cámara
            ui.MostrarPieza(p, llegada);
            ui.AnguloCambiado(Angulo, p.DadaVuelta);
        }

        /// <summary>
        /// Does nothing when no piece is open, so callers invoke it unconditionally before changing
        /// state.
        /// </summary>
        private void SalirDeInspeccion()
        {
            if (Pieza == null) return;
            Pieza.Parada.TerminarInspeccion();
            Pieza = null;
            ui.OcultarFicha();
        }

        // --- los encuadres de la pieza --------------------------------------------------
        private static void Preajuste(int i, Pieza p, out float h, out float v,
                                      out float zoom, out Vector2 detalle)
        {
            // Defaults used by every preset that does not override them: centred detail and zoom
            // 1. Any index outside 1–4 falls through to the front view.
            detalle = Vector2.zero;
            zoom = 1;
            switch (i)
            {
                // The profile view turns 55° instead of 78° on stops whose type is tendedero.
                case 1: h = p.Parada.Datos.tipo == "tendedero" ? 55 : 78; v = 6; break;   // perfil
                case 2: h = 180; v = 8; break;     // detrás
                case 3: h = 25; v = 68; zoom = 1.05f; break;   // arriba
                // Close-up: the radius is scaled by 0.42, and the focus moves 12% of the width and
                // 18% of the height off centre, because ColocarFoco multiplies detalle by Ancho
                // and Alto.
                case 4: h = -20; v = 3; zoom = 0.42f; detalle = new Vector2(0.12f, 0.18f); break; // de cerca
                default: h = 0; v = 8; break;      // de frente
            }
        }

        public void PonerAngulo(int i)
        {
            if (Pieza == null) return;
            Angulo = i;
            Preajuste(i, Pieza, out hObj, out vObj, out zoomObj, out detalleObj);
            // Only the targets change; ActualizarInspeccion eases toward them. Updating
            // ultimaInteraccion also delays the idle return to the front view.
            ultimaInteraccion = Time.time;
            ui.AnguloCambiado(i, Pieza.DadaVuelta);
        }

        public void DarVuelta()
        {
            if (Pieza == null) return;
            Pieza.DarVuelta();
            if (Sonido.Instancia != null) Sonido.Instancia.SonarVuelta();
            ultimaInteraccion = Time.time;
            // The angle display also shows whether the piece is turned, so it is refreshed even
            // though Angulo itself does not change.
            ui.AnguloCambiado(Angulo, Pieza.DadaVuelta);
        }

        /// <summary>
        /// L — hace aparecer la pieza que se está mirando, con su sonido de llegada.
        /// </summary>
        public void SimularLlegada()
        {
            if (Pieza == null) return;
            // The arrival sound is placed at the piece's focus; the time counts as interaction.
            Pieza.Aparecer(2.4f);
            if (Sonido.Instancia != null) Sonido.Instancia.SonarLlegada(Pieza.Foco.position);
            ultimaInteraccion = Time.time;
        }

        /// <summary>Gira la órbita de inspección los grados pedidos.</summary>
        public void GirarOrbita(float dh, float dv)
        {
            if (Pieza == null) return;
            // Wraps into -180..180. For example, 170 + 30 gives Repeat(380, 360) = 20, minus 180 =
            // -160.
            hObj = Mathf.Repeat(hObj + dh + 180f, 360f) - 180f;
            vObj = Mathf.Clamp(vObj + dv, -12f, 85f);
            // Current values jump straight to the targets, so direct rotation has no lag; Angulo
            // -1 marks the view as manual and starts the 8 s idle timer.
            h = hObj; v = vObj;
            Angulo = -1;
            ultimaInteraccion = Time.time;
        }

        public void OtraPieza(int paso)
        {
            if (Pieza == null) return;
            var todas = Pieza.Parada.Piezas;
            // Wraps both ways: with 4 pieces, index 0 and paso -1 give (0 − 1 + 4) % 4 = 3.
            Inspeccionar(todas[(Pieza.Indice + paso + todas.Count) % todas.Count]);
        }

        /// <summary>
        /// El punto mirado sigue a la pieza y al punto de detalle, con inercia.
        /// </summary>
        private void ColocarFoco(bool inmediato)
        {
            // The target is the stop's inspection pose for the piece, shifted across the piece's
            // face by detalle along the pose's own axes.
            Pieza.Parada.PoseDeInspeccion(Pieza, out var destino, out var rot);
            destino += rot * new Vector3(detalle.x * Pieza.Ancho, detalle.y * Pieza.Alto, 0f);
            if (inmediato) { focoInsp.SetPositionAndRotation(destino, rot); return; }
            // Frame-rate-independent easing: k = 1 − e^(−5·dt) covers the same share of the gap
            // per second at any frame rate; at 60 fps k is about 0.08.
            float k = 1 - Mathf.Exp(-Time.deltaTime * 5f);
            focoInsp.SetPositionAndRotation(Vector3.Lerp(focoInsp.position, destino, k),
                                            Quaternion.Slerp(focoInsp.rotation, rot, k));
        }

        private void AplicarOrbita()
        {
            orbita.HorizontalAxis.Value = h;
            orbita.VerticalAxis.Value = v;
            // The camera distance is the base framing times the zoom factor; for example, radio
            // 2.9 and zoom 0.42 place the camera about 1.22 from the focus.
            orbita.Radius = radio * zoom;
        }

        /// <summary>Los grados y el zoom llegan poco a poco.</summary>
        private void ActualizarInspeccion()
        {
            // A rate of 4.5 per second, about 0.072 of the remaining gap per frame at 60 fps.
            // DeltaAngle takes the shortest signed difference, so going from 170 to -170 turns 20°
            // through 180 instead of 340° backward, and the result is wrapped back into -180..180.
            float kang = 1f - Mathf.Exp(-Time.deltaTime * 4.5f);
            // El giro va por el camino corto.
            h = Mathf.Repeat(h + Mathf.DeltaAngle(h, hObj) * kang + 180f, 360f) - 180f;
            v = Mathf.Lerp(v, vObj, kang);
            zoom = Mathf.Lerp(zoom, zoomObj, kang);
            radio = Mathf.Lerp(radio, radioBase, kang);
            detalle = Vector2.Lerp(detalle, detalleObj, kang);
            ColocarFoco(false);
            AplicarOrbita();
            // Only manual framing (Angulo -1) goes back to the front after 8 s without input;
            // presets stay as they are.
            if (Angulo < 0 && Time.time - ultimaInteraccion > 8f) PonerAngulo(0);   // y vuelve a mirarla de frente
        }

        /// <summary>El encuadre pedido ya ha llegado y la cámara no está mezclando.</summary>
        public bool AnguloListo => Pieza != null &&
            Mathf.Abs(Mathf.DeltaAngle(h, hObj)) < 1f && Mathf.Abs(v - vObj) < 1f &&
            Mathf.Abs(zoom - zoomObj) < 0.02f && !Mezclando;

        // ---------------------------------------------------------------- caminante

        /// <summary>
        /// El cuerpo, al suelo de la malla de navegación; si no la hay cerca, al punto del
        /// riel más próximo.
        /// </summary>
        private void ColocarCaminante(Vector3 pos, Vector3 mirando)
        {
            // The walker is sampled at ground height 0 within 8 units. If that fails, the nearest
            // rail point is tried within 4; if that fails too, the rail point is used as is.
            var suelo = new Vector3(pos.x, 0f, pos.z);
            if (NavMesh.SamplePosition(suelo, out var hit, 8f, NavMesh.AllAreas)) pos = hit.position;
            else
            {
                var sobre = camino.Posicion(camino.DistanciaMasCercana(suelo));
                pos = NavMesh.SamplePosition(sobre, out hit, 4f, NavMesh.AllAreas) ? hit.position : sobre;
            }
            // The agent is created on the first placement, with the body moved to the target
            // first; its rotation is turned off so only yaw turns the body.
            if (agente == null)
            {
                caminante.position = pos;
                agente = caminante.gameObject.AddComponent<NavMeshAgent>();
                agente.radius = 0.30f; agente.height = 1.7f;
                agente.speed = 2.4f; agente.angularSpeed = 0f; agente.acceleration = 10f;
                agente.stoppingDistance = 0.15f;
                agente.updateRotation = false;         // la mirada la lleva el recorrido
            }
            // Warp teleports the agent to the point instead of walking it there.
            agente.Warp(pos);
            mirando.y = 0f;
            // A direction with no horizontal part keeps the previous yaw.
            if (mirando.sqrMagnitude > 0.0001f) yaw = Mathf.Atan2(mirando.x, mirando.z) * Mathf.Rad2Deg;
            pitch = 4f;   // para no mirar a los pies
            AplicarMirada();
        }

        public void ColocarCaminanteEn(Vector3 pos, Vector3 mirarA)
        {
            // The first call sets the body's position; yaw and pitch are then recomputed from the
            // actual eye height, so the view points exactly at mirarA.
            ColocarCaminante(pos, mirarA - pos);   // orienta y aplica la mirada
            var ojosPos = caminante.position + Vector3.up * 1.6f;
            var dir = mirarA - ojosPos;
            if (new Vector2(dir.x, dir.z).sqrMagnitude > 0.0001f) yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            // The minus makes a target below eye level give a positive pitch, which looks down: 1
            // below at 2 horizontally gives about 26.6°.
            pitch = -Mathf.Atan2(dir.y, new Vector2(dir.x, dir.z).magnitude) * Mathf.Rad2Deg;
            AplicarMirada();
        }

        private void AplicarMirada()
        {
            caminante.rotation = Quaternion.Euler(0f, yaw, 0f);
            ojos.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }

        public void CaminarA(Vector3 destino)
        {
            // A point more than 3 from the mesh is ignored: no path is set and no marker is shown.
            if (NavMesh.SamplePosition(destino, out var hit, 3f, NavMesh.AllAreas))
            {
                agente.SetDestination(hit.position);
                marcaDestino.position = hit.position + Vector3.up * 0.09f;
                marcaDestino.gameObject.SetActive(true);
            }
        }

        /// <summary>Ir hasta una obra; al llegar se inspecciona.</summary>
        public void IrAVer(Pieza p)
        {
            // irA makes ActualizarCaminata inspect the piece when the path ends; keyboard movement
            // or a click on open ground clears it.
            irA = p;
            CaminarA(p.Parada.PuntoDeMirada(p));
        }

        public void VolverACaminar()
        {
            if (Modo != Modo.Libre) return;
            SalirDeInspeccion();
            Activar(camLibre);
            ui.ModoCambiado(Modo);
        }

        private void ActualizarCaminata()
        {
            var kb = Keyboard.current;
            var dir = Vector2.zero;
            if (kb != null)
            {
                // Forward and back go on y, right and left on x; opposite keys cancel each other
                // to zero.
                if (kb.wKey.isPressed || kb.upArrowKey.isPressed) dir.y += 1;
                if (kb.sKey.isPressed || kb.downArrowKey.isPressed) dir.y -= 1;
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) dir.x += 1;
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) dir.x -= 1;
            }

            if (dir != Vector2.zero)
            {
                // Keyboard walking overrides click-to-walk: the path, the pending piece and the
                // marker are all dropped.
                if (agente.hasPath) agente.ResetPath();
                irA = null;
                marcaDestino.gameObject.SetActive(false);
                // Normalized so diagonals are not faster, then turned by yaw so forward always
                // follows the body's facing.
                var mov = Quaternion.Euler(0f, yaw, 0f) * new Vector3(dir.x, 0f, dir.y).normalized;
                agente.Move(mov * agente.speed * Time.deltaTime);
            }
            else if (agente.hasPath && !arrastrando)
            {
                // While following a path, the body turns toward its velocity at up to 140° per
                // second, but not while dragging and not below a speed of 0.2.
                float objetivo = Mathf.Atan2(agente.velocity.x, agente.velocity.z) * Mathf.Rad2Deg;
                if (agente.velocity.sqrMagnitude > 0.04f)
                    yaw = Mathf.MoveTowardsAngle(yaw, objetivo, 140f * Time.deltaTime);
            }
            // Arrival means the path is computed and the remaining distance is within 0.05 of the
            // stopping distance, that is 0.2.
            if (!agente.pathPending && agente.hasPath && agente.remainingDistance <= agente.stoppingDistance + 0.05f)
            {
                agente.ResetPath();
                marcaDestino.gameObject.SetActive(false);
                // irA is cleared before Inspeccionar is called, so the arrival inspects only once.
                if (irA != null) { var p = irA; irA = null; Inspeccionar(p, false, false); }
            }
            AplicarMirada();

            // Every 0.2 s: the room announcement, the nearest piece, and the prompt. When no piece
            // is near, the prompt falls back first to a Juegos object and then to a stop's own
            // action within 2.4 horizontally.
            if (Time.time >= proximaCercana)
            {
                proximaCercana = Time.time + 0.2f;
                AnunciarSalaCaminando();
                Cercana = BuscarCercana();
                accionCercana = null;
                string texto = Cercana != null ? "E · Mirar de cerca: «" + Cercana.Datos.titulo + "»" : null;
                if (Cercana == null && Juegos.Instancia != null)
                    accionCercana = Juegos.Instancia.Cercano(ojos.position, ojos.forward, out texto);
                // Las paradas con una acción propia, si estás a su lado.
                if (Cercana == null && accionCercana == null)
                    foreach (var q in Paradas)
                        if (q.Accion != null && Vector3.Distance(caminante.position,
                            new Vector3(q.PuntoAccion.x, caminante.position.y, q.PuntoAccion.z)) < 2.4f)
                        { accionCercana = q.Accion; texto = "E · " + q.AccionTexto; break; }

                // Sent on every scan, so the prompt follows the latest result.
                ui.Aviso(texto);
            }
        }

        // La sala por la que anda el caminante y la última vez que se anunció cada una.
        private Parada salaCaminando;
        /// <summary>
        /// The last announcement time for each stop, used to hold back repeats for 25 s.
        /// </summary>
        private readonly Dictionary<Parada, float> ultimoAnuncio = new Dictionary<Parada, float>();

        private void AnunciarSalaCaminando()
        {
            // No room is announced before Umbral.Cruzado becomes true.
            if (!Umbral.Cruzado) return;
            Parada encontrada = null;
            foreach (var p in Paradas)
            {
                // The first stop whose horizontal distance from its centre is under its radius
                // plus 1.5, or plus 2 for closed rooms, is taken; when rooms overlap, the order in
                // Paradas decides.
                float rr = p.Radio + (p.Cerrada ? 2f : 1.5f);
                var d = caminante.position - p.Centro;
                d.y = 0f;
                if (d.magnitude < rr) { encontrada = p; break; }
            }
            // Only a change of room does anything. Leaving every room sets salaCaminando to null,
            // so walking back in counts as a change.
            if (encontrada == salaCaminando) return;
            salaCaminando = encontrada;
            // A stop is announced the first time it is entered, and afterwards only if more than
            // 25 s have passed since its last announcement.
            if (encontrada != null && (!ultimoAnuncio.TryGetValue(encontrada, out var t) || Time.time - t > 25f))
            {
                ultimoAnuncio[encontrada] = Time.time;
                Sonido.Instancia?.Anunciar("sala-" + encontrada.Numero);
            }
        }

        /// <summary>
        /// La pieza cercana más alineada con la mirada, dentro de un cono de 38°.
        /// </summary>
        private Pieza BuscarCercana()
        {
            // The best angle starts at 38, so only pieces strictly inside the 38° cone can be
            // chosen.
            Pieza mejor = null;
            float mejorAngulo = 38f;
            var ojosPos = ojos.position;
            var mirada = ojos.forward;
            foreach (var parada in Paradas)
            {
                // Stops farther than their radius plus 8 from the walker are skipped entirely.
                if (Vector3.Distance(caminante.position, parada.Centro) > parada.Radio + 8f) continue;
                foreach (var p in parada.Piezas)
                {
                    var desde = p.Foco.position - ojosPos;
                    // A piece counts only if its focus is within its size plus 3.2 of the eyes;
                    // among those, the smallest angle to the gaze wins.
                    if (desde.magnitude > p.Tamano + 3.2f) continue;
                    float a = Vector3.Angle(mirada, desde);
                    if (a < mejorAngulo) { mejorAngulo = a; mejor = p; }
                }
            }
            return mejor;
        }

        // ---------------------------------------------------------------- modos

        /// <summary>«Ir a la plaza»: a la parada de los juegos, según el modo.</summary>
        public void IrALaPlaza()
        {
            // The first stop marked EsJuegos is the plaza. Nothing happens without one, during a
            // jump, or during the intro. In Libre mode the walker is faded across, and the
            // coroutine is kept in salto so it blocks jumps and mode changes until it ends.
            int k = Paradas.FindIndex(p => p.EsJuegos);
            if (k < 0 || salto != null || EnIntro) return;
            if (Modo == Modo.Guiado) ViajarA(k);
            else if (Modo == Modo.Saltos) Saltar(k);
            else salto = StartCoroutine(CaminarALaPlaza(Paradas[k]));
        }

        private IEnumerator CaminarALaPlaza(Parada p)
        {
            if (Sonido.Instancia != null) Sonido.Instancia.SonarVuelta();
            yield return ui.Fundir(1f, 0.3f);
            SalirDeInspeccion();
            // The walker is placed 3 units from p.Punto toward the centre, looking at the centre
            // 1.2 up.
            var desde = p.Centro - p.Punto;
            desde.y = 0f;
            ColocarCaminanteEn(p.Punto + desde.normalized * 3f, p.Centro + Vector3.up * 1.2f);
            ParadaActual = Paradas.IndexOf(p);
            // One frame passes between placing the walker and starting the fade back in.
            yield return null;
            yield return ui.Fundir(0f, 0.35f);
            salto = null;
        }

        /// <summary>
        /// Salta a la parada k con un fundido a negro, desde cualquier modo.
        /// </summary>
        public void Saltar(int k)
        {
            // Ignored while another jump or plaza walk runs; the wrap makes -1 the last stop and
            // Count stop 0.
            if (salto == null) salto = StartCoroutine(SaltarA((k + Paradas.Count) % Paradas.Count));
        }

        /// <summary>Salta a la parada siguiente (paso 1) o anterior (paso -1).</summary>
        public void SaltarRelativo(int paso) => Saltar((ParadaActual < 0 ? 0 : ParadaActual) + paso);

        public bool Saltando => salto != null;

        private IEnumerator SaltarA(int k)
        {
            if (Sonido.Instancia != null) Sonido.Instancia.SonarVuelta();
            // Fades to black over 0.3 s first, so the whole change happens behind the black.
            yield return ui.Fundir(1f, 0.3f);
            Viajando = false;
            // Unlike ViajarA, the rail goes straight to the stop's distance, with no lap added.
            distRiel = Paradas[k].Distancia;
            dolly.CameraPosition = camino.T(distRiel);
            var normal = cerebro.DefaultBlend;
            // A cut blend makes the camera change triggered by Llegar instant behind the black;
            // the saved blend comes back two frames later.
            cerebro.DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.Cut, 0f);
            SalirDeInspeccion();
            Juegos.Instancia?.OcultarPlaza();
            ui.OcultarSalaCerrada();
            // corte=true makes Inspeccionar snap its values and start the inspection camera
            // without its previous state.
            Llegar(Paradas[k], true);
            yield return null;
            yield return null;
            cerebro.DefaultBlend = normal;
            yield return ui.Fundir(0f, 0.35f);
            salto = null;
        }

        /// <summary>
        /// M: guiado → libre → saltos.
        /// </summary>
        public void CambiarModo(Modo m) => CambiarModo(m, true);

        /// <summary>continuar=false cuando se llama desde dentro (Caminar, ViajarA): el guiado no arranca un viaje.</summary>
        private void CambiarModo(Modo m, bool continuar)
        {
            // Does nothing for the current mode, or while a jump or plaza walk is running.
            if (m == Modo || salto != null) return;
            Juegos.Instancia?.ModoCambiado(m);
            var anterior = Modo;
            Modo = m;
            switch (m)
            {
                case Modo.Libre:
                    Viajando = false;
                    if (Pieza != null)
                    {
                        // Vienes de una pieza: el caminante queda delante, mirándola.
                        var pos = Pieza.Parada.PuntoDeMirada(Pieza);
                        var mira = Pieza.Foco.position;
                        // The standing point and the focus are read before SalirDeInspeccion
                        // clears Pieza.
                        SalirDeInspeccion();
                        ColocarCaminanteEn(pos, mira);
                    }
                    else
                    {
                        var t = camara.transform;
                        // With no piece open, the walker goes under the current main camera,
                        // facing where it faces, snapped to the navigation mesh.
                        ColocarCaminante(t.position, t.forward);
                    }
                    Activar(camLibre);
                    break;

                case Modo.Guiado:
                    if (Pieza != null)
                    {
                        // El riel se pone en la parada de la pieza.
                        distRiel = Pieza.Parada.Distancia;
                        dolly.CameraPosition = camino.T(distRiel);
                    }
                    else if (continuar)
                    {
                        // Retoma el paseo desde el punto del riel más cercano y va a la siguiente parada.
                        distRiel = camino.DistanciaMasCercana(
                            (anterior == Modo.Libre ? caminante.position : camara.transform.position));
                        dolly.CameraPosition = camino.T(distRiel);
                        ActualizarMiradaRiel(99f);
                        // SiguienteParada picks the first stop ahead of the new rail position, and
                        // the trip starts at once.
                        ViajarA(SiguienteParada(distRiel));
                    }
                    break;

                case Modo.Saltos:
                    bool viajaba = Viajando;
                    Viajando = false;
                    if (Pieza == null)
                    {
                        // Target: the trip's destination if a trip was under way, otherwise the
                        // current stop, otherwise the next stop ahead; coming from Libre, the stop
                        // nearest the walker overrides all of these.
                        int k = viajaba ? viajeDestino
                            : (ParadaActual >= 0 ? ParadaActual : SiguienteParada(distRiel));
                        // A pie, a la parada más cercana al caminante.
                        if (anterior == Modo.Libre) k = ParadaMasCercana(caminante.position);
                        // Saltar starts with Modo already Saltos, and the salto check at the top
                        // of this method blocks further mode changes until the fade ends.
                        Saltar(k);
                    }
                    // Con una pieza delante se queda.
                    break;
            }
            // Leaving Libre hides the destination marker and the prompt.
            if (m != Modo.Libre) { marcaDestino.gameObject.SetActive(false); ui.Aviso(null); }
            ui.ModoCambiado(m);
            // Shows the open piece again so its panel reflects the new mode.
            if (Pieza != null) ui.MostrarPieza(Pieza, false);
        }

        /// <summary>La próxima parada por delante en el riel; con conObras, solo las que tienen piezas.</summary>
        private int SiguienteParada(float d, bool conObras = false)
        {
            // Falls back to stop 0 when no stop qualifies.
            int mejor = 0;
            float mejorDist = float.MaxValue;
            for (int i = 0; i < Paradas.Count; i++)
            {
                if (conObras && Paradas[i].Piezas.Count == 0) continue;
                // Distance ahead modulo Largo, measured from 1 unit past d, so a stop exactly at d
                // counts as almost a full lap away. With Largo 100 and d 50, a stop at 60 is 9
                // ahead, one at 20 is 69 ahead, and one at 50 is 99 ahead.
                float delante = Mathf.Repeat(Paradas[i].Distancia - d - 1f, camino.Largo);
                if (delante < mejorDist) { mejorDist = delante; mejor = i; }
            }
            return mejor;
        }

        /// <summary>La parada cuyo centro está más cerca del punto.</summary>
        private int ParadaMasCercana(Vector3 p)
        {
            // Starts from stop 0, and ties keep the lower index.
            int mejor = 0;
            for (int i = 1; i < Paradas.Count; i++)
                if (Vector3.Distance(p, Paradas[i].Centro) < Vector3.Distance(p, Paradas[mejor].Centro)) mejor = i;
            return mejor;
        }

        // ---------------------------------------------------------------- entrada

        private void Update()
        {
            // Sin iniciar no hay nada que hacer.
            if (Paradas == null) return;

            // Jugando, la entrada la lleva Juegos; las teclas generales siguen.
            if (Juegos.Instancia != null && Juegos.Instancia.AlMando) { LeerTeclasGenerales(Keyboard.current); return; }

            // The pointer is read first, so clicks and drags this frame act before the keyboard
            // and before the state updates.
            LeerPuntero();
            LeerTeclado();
            ActualizarResaltado();

            if (Viajando) ActualizarViaje();
            // The walker only updates with no piece open, so walking keys do nothing during an
            // inspection.
            if (Pieza != null) ActualizarInspeccion();
            else if (Modo == Modo.Libre) ActualizarCaminata();
        }

        private static bool SobreInterfaz() =>
            EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        /// <summary>
        /// The share of the trip's time that has elapsed, or 1 when not travelling.
        /// </summary>
        public float ProgresoViaje => Viajando ? viajeT / viajeDur : 1f;

        /// <summary>
        /// Punto único de la entrada: ratón (clic y rueda para el zoom) y táctil (pellizco
        /// para el zoom). Un toque o clic sin arrastre apunta; con arrastre, mira a mano; en
        /// saltos, deslizar de lado va a la parada siguiente o anterior.
        /// </summary>
        private void LeerPuntero()
        {
            var raton = Mouse.current;
            var tactil = Touchscreen.current;
            bool pulsado = false;
            var pos = Vector2.zero;
            int dedos = 0;
            // Touch takes precedence: while any finger is down, the mouse is not read this frame.
            if (tactil != null)
            {
                foreach (var toque in tactil.touches)
                    if (toque.isInProgress) dedos++;
                if (dedos > 0)
                {
                    pulsado = true;
                    // The primary touch gives the position used for taps, drags and swipes.
                    pos = tactil.primaryTouch.position.ReadValue();
                }
                if (dedos >= 2)
                {
                    float distancia = Vector2.Distance(tactil.touches[0].position.ReadValue(),
                                                       tactil.touches[1].position.ReadValue());
                    if (distPellizco > 0f && Pieza != null)
                    {
                        // Pinch zoom multiplies by the ratio of the last finger distance to the
                        // current one. Fingers spreading from 200 to 250 px multiply zoomObj by
                        // 0.8, bringing the camera closer; the result stays within 0.35–2.2 and
                        // applies at once.
                        zoomObj = Mathf.Clamp(zoomObj * distPellizco / Mathf.Max(1f, distancia), 0.35f, 2.2f);
                        zoom = zoomObj;
                        Angulo = -1;
                        ultimaInteraccion = Time.time;
                    }
                    // Kept for the next frame; it is reset to 0 when fewer than two fingers
                    // remain, so a new pinch does not start with a jump.
                    distPellizco = distancia;
                }
                else distPellizco = 0f;
            }
            if (!pulsado && raton != null)
            {
                pos = raton.position.ReadValue();
                pulsado = raton.leftButton.isPressed || raton.rightButton.isPressed;
                float rueda = raton.scroll.ReadValue().y;
                if (Mathf.Abs(rueda) > 0.01f && Pieza != null && !SobreInterfaz())
                {
                    // Each wheel step scales the target by 0.87 forward, bringing the camera
                    // closer, or 1.15 backward, within 0.35–2.2; ActualizarInspeccion then eases
                    // toward it.
                    zoomObj = Mathf.Clamp(zoomObj * (rueda > 0f ? 0.87f : 1.15f), 0.35f, 2.2f);
                    Angulo = -1;
                    ultimaInteraccion = Time.time;
                    ui.AnguloCambiado(Angulo, Pieza.DadaVuelta);
                }
            }

            // The frame a press starts only records the start point, the time and whether it began
            // over the interface.
            if (pulsado && !apretado)
            {
                apretado = true;
                arrastrando = false;
                inicioPuntero = ultimoPuntero = pos;
                inicioTiempo = Time.realtimeSinceStartup;
                sobreUI = SobreInterfaz();
                return;
            }
            if (pulsado)
            {
                var delta = pos - ultimoPuntero;
                ultimoPuntero = pos;
                if (!sobreUI && dedos < 2)
                {
                    // Moving more than 8 px from the start turns the press into a drag for the
                    // rest of the gesture; two-finger contact never drags.
                    if (!arrastrando && (pos - inicioPuntero).magnitude > 8f) arrastrando = true;
                    if (arrastrando) Arrastrar(delta);
                }
            }
            else if (apretado)
            {
                apretado = false;
                if (!sobreUI)
                {
                    float duracion = Time.realtimeSinceStartup - inicioTiempo;
                    var desplazamiento = ultimoPuntero - inicioPuntero;
                    // On release, under 0.45 s without a drag is a click. In Saltos, a swipe under
                    // 0.35 s that crosses 18% of the screen width and is twice its vertical travel
                    // jumps, with a leftward swipe going to the next stop. On a 1000 px screen, a
                    // 250 px leftward swipe in 0.3 s goes forward.
                    if (!arrastrando && duracion < 0.45f) Clic(ultimoPuntero);
                    else if (Modo == Modo.Saltos && duracion < 0.35f
                             && Mathf.Abs(desplazamiento.x) > Screen.width * 0.18f
                             && Mathf.Abs(desplazamiento.x) > 2f * Mathf.Abs(desplazamiento.y))
                        SaltarRelativo(desplazamiento.x < 0f ? 1 : -1);
                }
                arrastrando = false;
            }
        }

        /// <summary>Arrastrar: gira la órbita sobre la pieza o, a pie, la mirada del caminante.</summary>
        private void Arrastrar(Vector2 delta)
        {
            // Scaled by screen height, floored at 200, so a drag across the full screen height
            // gives the same turn on any screen: 200° of orbit or 110° of yaw horizontally, and
            // 120° of orbit or 80° of pitch vertically.
            float escala = 1f / Mathf.Max(200f, Screen.height);
            if (Pieza != null)
            {
                hObj = Mathf.Repeat(hObj + delta.x * escala * 200f + 180f, 360f) - 180f;
                vObj = Mathf.Clamp(vObj - delta.y * escala * 120f, -12f, 85f);
                // Current values follow the target at once, so dragging feels direct.
                h = hObj; v = vObj;
                Angulo = -1;
                ultimaInteraccion = Time.time;
                ui.AnguloCambiado(Angulo, Pieza.DadaVuelta);
                return;
            }
            if (Modo == Modo.Libre)
            {
                yaw += delta.x * escala * 110f;
                // The walker's pitch stays between -60 and 70.
                pitch = Mathf.Clamp(pitch - delta.y * escala * 80f, -60f, 70f);
            }
        }

        /// <summary>
        /// Clic o toque: doble sobre una pieza vuelve al frente; si no, lo clicable de la
        /// escena, otra pieza de la misma parada o, a pie, ir hasta la pieza o el punto.
        /// </summary>
        private void Clic(Vector2 pos)
        {
            // A second click within 0.35 s and 24 px of the previous one is a double click; with a
            // piece open, it returns to the front view and stops there.
            bool doble = Time.realtimeSinceStartup - ultimoClic < 0.35f && (pos - ultimoClicPos).magnitude < 24f;
            ultimoClic = Time.realtimeSinceStartup;
            ultimoClicPos = pos;
            if (doble && Pieza != null) { PonerAngulo(0); return; }

            // Nothing happens if the ray hits nothing within 250.
            if (!Physics.Raycast(camara.ScreenPointToRay(pos), out var hit, 250f)) return;

            // Clickable scene objects respond only when the view is free: no piece open, no trip,
            // no intro.
            if (Pieza == null && !Viajando && !EnIntro)
            {
                var clicable = hit.collider.GetComponentInParent<IClicable>();
                if (clicable != null) { irA = null; clicable.Clic(); return; }
            }

            var tocada = hit.collider.GetComponentInParent<Pieza>();
            // A piece without a Parada is treated as not a piece, here and in ActualizarResaltado.
            if (tocada != null && tocada.Parada == null) tocada = null;
            if (Pieza != null)
            {
                // While inspecting, only another piece of the same stop can be selected; any other
                // click does nothing.
                if (tocada != null && tocada != Pieza && tocada.Parada == Pieza.Parada)
                    Inspeccionar(tocada);
            }
            else if (Modo == Modo.Libre)
            {
                // On foot, clicking a piece walks there and inspects it; clicking anything else
                // walks to the hit point if it is within 3 of the navigation mesh.
                if (tocada != null) { IrAVer(tocada); return; }
                irA = null;
                CaminarA(hit.point);
            }
        }

        /// <summary>Resalta la pieza bajo el ratón (si se puede clicar) y, a pie, la cercana.</summary>
        private void ActualizarResaltado()
        {
            Pieza bajoPuntero = null;
            var raton = Mouse.current;
            // The ray is cast only with a mouse, not while dragging and not over the interface,
            // and reaches 80.
            if (raton != null && !arrastrando && !SobreInterfaz() &&
                Physics.Raycast(camara.ScreenPointToRay(raton.position.ReadValue()), out var hit, 80f))
            {
                var tocada = hit.collider.GetComponentInParent<Pieza>();
                if (tocada != null && tocada.Parada == null) tocada = null;
                // A piece can be highlighted on foot with nothing open, or during an inspection
                // when it is another piece of the same stop, which is the same rule Clic applies.
                bool vale = Pieza == null
                    ? Modo == Modo.Libre
                    : tocada != Pieza && tocada != null && tocada.Parada == Pieza.Parada;
                if (tocada != null && vale) bajoPuntero = tocada;
            }
            var cercana = Modo == Modo.Libre && Pieza == null ? Cercana : null;
            // Up to two pieces at once; either slot may be null, or both may hold the same piece.
            var nuevas = new[] { bajoPuntero, cercana };
            foreach (var p in resaltadas)
                if (p != null && System.Array.IndexOf(nuevas, p) < 0) p.Resaltar(false);
            foreach (var p in nuevas)
                if (p != null) p.Resaltar(true);
            resaltadas = nuevas;
        }

        /// <summary>
        /// H and V keep working even while Juegos has the controls.
        /// </summary>
        private void LeerTeclasGenerales(Keyboard kb)
        {
            if (kb == null) return;
            if (kb.hKey.wasPressedThisFrame) ui.AlternarAyuda();
            if (kb.vKey.wasPressedThisFrame && Sonido.Instancia != null)
            { Sonido.Instancia.Alternar(); ui.SonidoCambiado(Sonido.Instancia.Activo); }
        }

        private void LeerTeclado()
        {
            var kb = Keyboard.current;
            if (kb == null) return;
            // M cycles through the three modes in enum order, wrapping from Saltos back to Guiado.
            if (kb.mKey.wasPressedThisFrame) CambiarModo((Modo)(((int)Modo + 1) % 3));
            LeerTeclasGenerales(kb);

            // With a piece open, digit or numpad keys 1–5 pick presets 0–4 because each key range
            // is consecutive in Key, and the arrows switch pieces. Otherwise in Libre, E inspects
            // the nearby piece if there is one, or else runs the nearby action. That action is
            // cleared first, so it cannot repeat before the next scan sets it again.
            if (Pieza != null)
            {
                // 1–5 (también en el teclado numérico): los encuadres de la pieza.
                for (int i = 0; i < Angulos.Length; i++)
                    if (kb[Key.Digit1 + i].wasPressedThisFrame || kb[Key.Numpad1 + i].wasPressedThisFrame) PonerAngulo(i);
                if (kb.fKey.wasPressedThisFrame) DarVuelta();
                if (kb.lKey.wasPressedThisFrame) SimularLlegada();
                if (kb.leftArrowKey.wasPressedThisFrame) OtraPieza(-1);
                if (kb.rightArrowKey.wasPressedThisFrame) OtraPieza(1);
                if (Modo == Modo.Guiado && (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame)) Seguir();
                if (Modo == Modo.Libre && (kb.escapeKey.wasPressedThisFrame || kb.backspaceKey.wasPressedThisFrame))
                    VolverACaminar();
            }
            else if (Modo == Modo.Libre && Cercana != null && kb.eKey.wasPressedThisFrame)
                Inspeccionar(Cercana);
            else if (Modo == Modo.Libre && accionCercana != null && kb.eKey.wasPressedThisFrame)
                { var a = accionCercana; accionCercana = null; a(); }
            else if (EnPlaza && Modo == Modo.Guiado && (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame))
                Seguir();   // parado en la plaza, espacio sigue a la próxima parada

            // N/P and Page Down/Up are read in Saltos even while a piece is open.
            if (Modo == Modo.Saltos)
            {
                // N/P o avance/retroceso de página: parada siguiente o anterior.
                if (kb.nKey.wasPressedThisFrame || kb.pageDownKey.wasPressedThisFrame) SaltarRelativo(1);
                if (kb.pKey.wasPressedThisFrame || kb.pageUpKey.wasPressedThisFrame) SaltarRelativo(-1);
            }
        }
    }
}
