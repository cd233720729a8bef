/*
 * Base class for minigames. Preparar stores the plaza, the shared materials and a seeded random
 * generator, and must run before Armar or any helper, since the helpers read plaza and mat.
 * Subclasses build their space with the helpers for cameras, tables, signs and dynamic containers,
 * and override the empty input and lifecycle hooks they need. Premio, QuitarPremio and Update
 * together keep at most one prize piece, which sways and can expire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.AI.Navigation;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Paseo
{
    // Minijuego del Museo: un espacio propio y una cámara propia (prioridad 0).
    // Cada juego sabe armar su escena en la plaza.
    public abstract class Juego : MonoBehaviour
    {
        public abstract string Nombre { get; }              // lo que muestra el título
        public abstract string Linea { get; }               // copy breve de la tarjeta
        public abstract void Armar();
        public virtual string Ayuda => "Esc: volver al parque";
        public virtual bool TomaElControl => true;
        public virtual float Alcance => 2.4f;
        public CinemachineCamera Camara { get; protected set; }
        /// <summary>
        /// A point FrenteZ units along the game's local -Z axis, converted to world space.
        /// </summary>
        public Vector3 Frente => transform.TransformPoint(new Vector3(0, 0, -FrenteZ));
        protected virtual float FrenteZ => 1.8f;            // distancia del frente del juego

        protected Juegos plaza;
        protected Materiales mat;
        /// <summary>
        /// The same seed gives the same sequence, and so the same shuffles.
        /// </summary>
        protected System.Random azar;
        private Pieza premio;
        /// <summary>
        /// Time.time at which the prize is removed; float.MaxValue keeps it until QuitarPremio
        /// runs.
        /// </summary>
        private float premioHasta;

        protected Interfaz Ui => plaza.Ui;

        public void Preparar(Juegos j, Materiales m, int semilla)
        { plaza = j; mat = m; azar = new System.Random(semilla); }

        public virtual void Entrar() { }
        public virtual void Salir() { }
        public virtual void Actualizar() { }
        public virtual void Presionar(Vector2 pos) { }
        public virtual void Arrastrar(Vector2 pos) { }
        public virtual void Soltar(Vector2 pos, bool clic) { }
        public virtual void Tecla(Keyboard kb) { }

        // ---- materiales del juego: espacio dentro de la plaza ----

        protected CinemachineCamera NuevaCamara(Vector3 desde, Vector3 mira, float fov = 50f)
        {
            var c = new GameObject("Cam " + Nombre).AddComponent<CinemachineCamera>();
            var lente = LensSettings.Default; lente.FieldOfView = fov; lente.NearClipPlane = 0.05f; lente.FarClipPlane = 400f;
            c.Lens = lente;
            // Priority 0 keeps it below any camera with higher priority, so creating it does not
            // switch the view by itself.
            c.Priority = 0;
            // desde and mira are given in the game's local space and converted to world space
            // here.
            Vector3 p = transform.TransformPoint(desde);
            c.transform.SetPositionAndRotation(p, Quaternion.LookRotation(transform.TransformPoint(mira) - p));
            return c;
        }

        protected Transform Dinamico(string nombre)
        {
            var t = new GameObject(nombre).transform; t.SetParent(transform, false);
            // ignoreFromBuild keeps these children out of the NavMesh build, so pieces that move
            // don't shape the navigation mesh.
            t.gameObject.AddComponent<NavMeshModifier>().ignoreFromBuild = true;
            return t;
        }

        // mesa con tapa de color y cuatro patas de madera
        protected float Mesa(float ancho, float fondo, float alto, Color tapa)
        {
            Material patas = mat.Color(new Color(0.55f, .4f, .26f), .25f);
            // The 0.06-thick top is centred at alto - 0.03, so its upper face lands exactly at
            // alto; the legs fill the space from the floor to its underside, set 0.08 in from each
            // edge.
            Formas.Cubo(transform, new Vector3(0, alto - .03f, 0), new Vector3(ancho, .06f, fondo), mat.Color(tapa, .3f));
            foreach (float sx in new[] { -1f, 1f })
                foreach (float sz in new[] { -1f, 1f })
                    Formas.Cubo(transform, new Vector3(sx * (ancho / 2 - .08f), (alto - .06f) / 2, sz * (fondo / 2 - .08f)),
                        new Vector3(.06f, alto - .06f, .06f), patas);
            // Returns the height of the surface, so callers can place things on top.
            return alto;
        }

        // Cartel bajo: poste con una placa inclinada y la imagen del rótulo al frente.
        protected void Rotulo(Vector3 pos, string clave, float giro = 0f)
        {
            Transform r = new GameObject("rotulo").transform;
            r.SetParent(transform, false);
            r.localPosition = pos;
            r.localRotation = Quaternion.Euler(0, giro, 0);
            Material madera = mat.Color(new Color(.2f, .19f, .21f), .35f);
            Formas.Cubo(r, new Vector3(0, .5f, 0), new Vector3(.06f, 1f, .06f), madera);
            Transform placa = new GameObject("placa").transform;
            placa.SetParent(r, false);
            placa.localPosition = new Vector3(0, 1.1f, 0);
            // Tilts the plate 28 degrees about X.
            placa.localRotation = Quaternion.Euler(28, 0, 0);
            Formas.Cubo(placa, new Vector3(0, 0, .014f), new Vector3(.74f, .26f, .025f), madera, false);
            // The 0.72x0.24 image is slightly smaller than the 0.74x0.26 board and sits just in
            // front of it at -0.001, so the two surfaces don't fight for depth.
            Formas.Objeto("frente", placa, Malla.Plano(.72f, .24f, .5f, .5f, false),
                mat.Textura(plaza.Recurso("juegos/rotulos/" + clave + ".png"), true, .15f))
                .transform.localPosition = new Vector3(0, 0, -.001f);
        }

        // Cartel alto: poste largo con un tablero ancho arriba.
        protected void CartelAlto(Vector3 pos, string clave, float giro = 0f)
        {
            Transform r = new GameObject("cartel-alto").transform;
            r.SetParent(transform, false);
            r.localPosition = pos;
            r.localRotation = Quaternion.Euler(0, giro, 0);
            Material madera = mat.Color(new Color(.2f, .19f, .21f), .35f);
            Formas.Cubo(r, new Vector3(0, 1.3f, .02f), new Vector3(.08f, 2.6f, .08f), madera);
            Formas.Cubo(r, new Vector3(0, 2.45f, .045f), new Vector3(1.66f, .58f, .03f), madera, false);
            // The image sits at z 0.02, in front of the board's face at 0.03 on the -Z side.
            Formas.Objeto("frente", r, Malla.Plano(1.62f, .54f, .5f, .5f, false),
                mat.Textura(plaza.Recurso("juegos/rotulos/" + clave + ".png"), true, .15f))
                .transform.localPosition = new Vector3(0, 2.45f, .02f);
        }

        // ---- premio visible ----
        // la pieza aparece en posLocal, se mece y se retira sola pasados
        // 'segundos' (0: se queda hasta que se quite)

        protected Pieza Premio(string id, Vector3 posLocal, float alto, float segundos = 0)
        {
            // Any earlier prize is removed first, even when the id turns out to be unknown.
            QuitarPremio();
            PiezaDatos d = plaza.Obra(id);
            // An id without data shows nothing and returns null.
            if (d == null) return null;
            premio = Pieza.Crear(d, plaza.Texturas[id], Estilo.Cuerpo, alto, alto * 0.08f, false,
                transform, mat);
            premio.transform.localPosition = posLocal;
            premio.transform.localRotation = Quaternion.identity;
            premio.Aparecer(1.4f);
            // Example: 5 seconds at Time.time 10 removes the prize once Time.time passes 15; 0
            // keeps it.
            premioHasta = segundos > 0 ? Time.time + segundos : float.MaxValue;
            if (Sonido.Instancia != null) Sonido.Instancia.SonarLlegada(premio.Foco.position);
            return premio;
        }

        protected void QuitarPremio() { if (premio != null) Destroy(premio.gameObject); premio = null; }

        /// <summary>
        /// An override that skips base.Update stops the prize from swaying and expiring.
        /// </summary>
        protected virtual void Update()
        {
            if (premio == null) return;
            // When not expired, it sways ±35° around Y with a period of about 7.85 s (2π/0.8).
            if (Time.time > premioHasta) { QuitarPremio(); return; }
            // se mece suave
            premio.transform.localRotation = Quaternion.Euler(0, Mathf.Sin(Time.time * 0.8f) * 35f, 0);
        }

        // ---- utilidades ----

        protected Ray Rayo(Vector2 pos) => plaza.Rec.Camara.ScreenPointToRay(pos);

        protected static string Reloj(float segundos)
        {
            // Negative values become 0 and fractions are dropped: 125.9 gives "2:05".
            int t = Mathf.Max(0, (int)segundos);
            return (t / 60) + ":" + (t % 60).ToString("00");
        }

        protected static void Barajar<T>(IList<T> lista, System.Random azar)
        {
            // Fisher–Yates: j is drawn from 0..i inclusive; empty and single-item lists stay as
            // they are.
            for (int i = lista.Count - 1; i > 0; i--)
            { int j = azar.Next(i + 1); (lista[i], lista[j]) = (lista[j], lista[i]); }
        }

        /// <summary>
        /// The action runs only when a Sonido instance exists.
        /// </summary>
        protected static void Sonar(System.Action<Sonido> s)
        { if (Sonido.Instancia != null) s(Sonido.Instancia); }
    }
}
