// Stand-in of Unity's SceneManagement: not the engine. Scenes are builders the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<(string nombre, Action construir)> escenas = new List<(string, Action)>();
        static int activa;
        static int pendiente = -1;

        /// <summary>Host registry: the build scenes, in build-index order.</summary>
        public static void Registrar(string nombre, Action construir) => escenas.Add((nombre, construir));

        public static int sceneCountInBuildSettings => escenas.Count;

        public static Scene GetActiveScene() => new Scene { buildIndex = activa };

        /// <summary>Destroys all but DontDestroyOnLoad objects and builds the scene again. During a
        /// frame it happens at the frame's end; outside a frame, at once.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (Motor.enCuadro) pendiente = sceneBuildIndex;
            else Cargar(sceneBuildIndex);
        }

        internal static string NombreDe(int i) => escenas[i].nombre;

        internal static void CargarPendiente()
        {
            if (pendiente < 0) return;
            int i = pendiente;
            pendiente = -1;
            Cargar(i);
        }

        static void Cargar(int i)
        {
            foreach (var go in Motor.objetos.ToArray())
                if (go.transform.padre == null && !go.persistente) go.DestruirAhora();
            Motor.Limpiar();
            activa = i;
            try { escenas[i].construir(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Reiniciar()
        {
            activa = 0;
            pendiente = -1;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => "Assets/Scenes/" + SceneManager.NombreDe(buildIndex) + ".unity";
    }
}
