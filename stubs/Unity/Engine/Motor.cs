// Stand-in of Unity's player loop: not the engine. The host (Player) and tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop: Paso(dt) runs one frame in Unity's order (input, Starts, Update,
    /// coroutines, LateUpdate, OnGUI, end-of-frame waits, deferred destroys).
    /// </summary>
    public static class Motor
    {
        internal static readonly List<GameObject> objetos = new List<GameObject>();
        internal static readonly List<Component> componentes = new List<Component>();
        internal static readonly List<MonoBehaviour> comportamientos = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> corrutinas = new List<Coroutine>();
        static readonly List<Object> porDestruir = new List<Object>();
        static readonly List<(Object obj, float cuando)> conDemora = new List<(Object, float)>();
        internal static bool enCuadro, enFinDeCuadro;

        /// <summary>Input devices latch their state here.</summary>
        public static event Action AlEmpezarCuadro;
        /// <summary>After every LateUpdate (the Cinemachine brain places the camera here).</summary>
        public static event Action DespuesDeLateUpdate;
        /// <summary>Before OnGUI (IMGUI prepares Event.current).</summary>
        public static event Action AntesDeGUI;
        public static event Action DespuesDeGUI;

        /// <summary>Set by Application.Quit: the host ends the loop after the frame.</summary>
        public static bool Salir { get; set; }

        /// <summary>Runs one frame. Real time advances by dt; game time by dt capped at 1/3 s,
        /// or by exactly 1/captureFramerate when that is above 0.</summary>
        public static void Paso(float dt)
        {
            Time.unscaledDeltaTime = dt;
            Time.realtimeSinceStartup += dt;
            Time.deltaTime = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : Math.Min(dt, 1f / 3f);
            Time.time += Time.deltaTime;
            Time.frameCount++;
            enCuadro = true;
            try
            {
                Avisar(AlEmpezarCuadro);

                // Starts: también los de componentes que se agregan en esta misma fase.
                for (int i = 0; i < comportamientos.Count; i++)
                {
                    var mb = comportamientos[i];
                    if (mb.despierto && !mb.empezado && mb.Vivo) mb.Empezar();
                }

                foreach (var mb in comportamientos.ToArray())
                    if (mb.empezado && mb.update != null && mb.Vivo) Llamar(mb.update);

                foreach (var c in corrutinas.ToArray())
                {
                    if (c.terminada) continue;
                    if (!c.dueño.VivoParaCorrutinas) { c.Terminar(); continue; }
                    if (c.Lista(false)) c.Avanzar();
                }

                foreach (var mb in comportamientos.ToArray())
                    if (mb.empezado && mb.lateUpdate != null && mb.Vivo) Llamar(mb.lateUpdate);
                Avisar(DespuesDeLateUpdate);

                Avisar(AntesDeGUI);
                foreach (var mb in comportamientos.ToArray())
                    if (mb.empezado && mb.onGUI != null && mb.Vivo) Llamar(mb.onGUI);
                Avisar(DespuesDeGUI);

                enFinDeCuadro = true;
                foreach (var c in corrutinas.ToArray())
                {
                    if (c.terminada || !c.EsperaFinDeCuadro) continue;
                    if (!c.dueño.VivoParaCorrutinas) { c.Terminar(); continue; }
                    if (c.Lista(true)) c.Avanzar();
                }
                enFinDeCuadro = false;

                DestruirPendientes();
                SceneManager.CargarPendiente();
            }
            finally
            {
                enCuadro = false;
                enFinDeCuadro = false;
            }
        }

        /// <summary>Components of type T (class or interface) on active objects, enabled.</summary>
        public static IEnumerable<T> Activos<T>()
        {
            var lista = new List<T>();
            foreach (var c in componentes)
                if (!c.destruido && c is T t && c.Habilitado && c.gameObject.activeInHierarchy) lista.Add(t);
            return lista;
        }

        /// <summary>Every live component of type T, active or not.</summary>
        public static IEnumerable<T> Todos<T>()
        {
            var lista = new List<T>();
            foreach (var c in componentes)
                if (!c.destruido && c is T t) lista.Add(t);
            return lista;
        }

        /// <summary>Destroys every object now and resets clocks and flags (between tests).</summary>
        public static void Reiniciar()
        {
            foreach (var go in objetos.ToArray())
                if (go.transform.padre == null) go.DestruirAhora();
            objetos.Clear(); componentes.Clear(); comportamientos.Clear(); corrutinas.Clear();
            porDestruir.Clear();
            conDemora.Clear();
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Time.captureFramerate = 0;
            Application.targetFrameRate = -1;
            Salir = false;
            enCuadro = enFinDeCuadro = false;
            SceneManager.Reiniciar();
        }

        /// <summary>Calls the static [RuntimeInitializeOnLoadMethod(AfterSceneLoad)] methods of
        /// the loaded assemblies that use the stand-in.</summary>
        public static void LlamarInicializadores()
        {
            string propio = typeof(Motor).Assembly.GetName().Name;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!a.GetReferencedAssemblies().Any(n => n.Name == propio)) continue;
                foreach (var t in a.GetTypes())
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() == null) continue;
                        try { m.Invoke(null, null); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
            }
        }

        internal static void PedirDestruccion(Object o) => porDestruir.Add(o);

        internal static void PedirDestruccion(Object o, float cuando) => conDemora.Add((o, cuando));

        internal static void DestruirPendientes()
        {
            for (int i = conDemora.Count - 1; i >= 0; i--)
                if (Time.time >= conDemora[i].cuando) { Object.Destroy(conDemora[i].obj); conDemora.RemoveAt(i); }
            while (porDestruir.Count > 0)
            {
                var lista = porDestruir.ToArray();
                porDestruir.Clear();
                foreach (var o in lista) o.DestruirAhora();
            }
            Limpiar();
        }

        // Quita de las listas lo ya destruido.
        internal static void Limpiar()
        {
            objetos.RemoveAll(o => o.destruido);
            componentes.RemoveAll(c => c.destruido);
            comportamientos.RemoveAll(c => c.destruido);
            corrutinas.RemoveAll(c => c.terminada);
        }

        internal static void PararCorrutinasDe(MonoBehaviour mb)
        {
            foreach (var c in corrutinas)
                if (ReferenceEquals(c.dueño, mb)) c.Terminar();
        }

        // Tras SetActive o SetParent: Awake a los que se activan, fin de corrutinas a los que no.
        internal static void RevisarActividad(GameObject go)
        {
            if (go.destruido) return;
            bool activo = go.activeInHierarchy;
            Recorrer(go.transform, activo);
        }

        static void Recorrer(Transform t, bool activo)
        {
            if (activo && !t.gameObject.activeSelf) return;
            foreach (var c in t.gameObject.componentes.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destruido)
                {
                    if (activo) mb.Despertar();
                    else PararCorrutinasDe(mb);
                }
            }
            foreach (var h in t.hijos.ToArray()) Recorrer(h, activo);
        }

        internal static void Llamar(Action a)
        {
            if (a == null) return;
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Avisar(Action evento)
        {
            if (evento == null) return;
            foreach (Action a in evento.GetInvocationList()) Llamar(a);
        }
    }
}
