/*
 * Debug helper for player builds. It lists the build scenes, toggles a scene menu with F1, and
 * reads command-line flags. At start it loads a named scene, then either records a frame sequence
 * and quits, or takes an optional screenshot and an optional timed quit. A persistent object
 * carries the Start coroutine across scene loads.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LabTools
{
    /// <summary>
    /// Herramienta de laboratorio.
    ///
    /// - F1 abre/cierra un menú (esquina superior izquierda) para cargar cualquier escena del build: para
    ///   recorrer TODAS sin tener que terminar un juego entero.
    /// - Automatización por línea de comandos (sin UI de Unity):
    ///     -labScene &lt;EscenaDelBuild&gt;      carga esa escena al arrancar
    ///     -labVideo &lt;carpeta&gt;             graba cuadros PNG (-labVideoFps, -labVideoSeconds, -labVideoDelay) y cierra la app
    ///     -labScreenshot &lt;ruta.png&gt;       toma una captura tras -labScreenshotDelay (4) s y sigue
    ///     -labQuitAfter &lt;segundos&gt;        cierra la app después
    ///   Ejemplo:
    ///     Juego.exe -labScene CuentoObra -labScreenshot C:\tmp\x.png -labQuitAfter 30
    ///
    /// Auto-instalado en todo ejecutable standalone; no afecta el editor de Unity.
    /// </summary>
    public class LabSceneSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Runs once after the first scene loads. DontDestroyOnLoad keeps the object alive through
        /// scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Bootstrap()
        {
            if (Application.isEditor) return;
            var go = new GameObject("LabSceneSwitcher");
            DontDestroyOnLoad(go);
            go.AddComponent<LabSceneSwitcher>();
        }

        const float HintSeconds = 8f;

        string[] sceneNames = new string[0];
        bool menuVisible;
        bool grabando;
        Vector2 scroll;
        float startTime;

        /// <summary>
        /// Stores the start time and each build scene's file name, in build-index order, so names
        /// match the indexes LoadScene takes.
        /// </summary>
        void Awake()
        {
            startTime = Time.realtimeSinceStartup;

            int n = SceneManager.sceneCountInBuildSettings;
            sceneNames = new string[n];
            for (int i = 0; i < n; i++)
                sceneNames[i] = Path.GetFileNameWithoutExtension(
                    SceneUtility.GetScenePathByBuildIndex(i));
        }

        IEnumerator Start()
        {
            string target = GetArg("-labScene");
            // A name that is not in the build only logs an error. If it is the active scene, the
            // scene is not reloaded.
            if (target != null)
            {
                int idx = System.Array.IndexOf(sceneNames, target);
                if (idx < 0)
                    Debug.LogError("[Lab] Escena no encontrada: " + target);
                else if (idx != SceneManager.GetActiveScene().buildIndex)
                    SceneManager.LoadScene(idx);
            }

            string video = GetArg("-labVideo");             // carpeta de salida: se graba la secuencia y se sale
            if (video != null)
            {
                yield return null;                          // espera un cuadro: así la primera escena ya renderizó
                // The video branch ends Start here, so the screenshot and quit flags are ignored
                // when recording.
                yield return StartCoroutine(GrabarVideo(video));
                yield break;                                // quien cierra la app es GrabarVideo, al terminar
            }

            string shot = GetArg("-labScreenshot");
            if (shot != null)
            {
                // Real-time waits keep working even if game time is scaled or fixed.
                yield return new WaitForSecondsRealtime(GetFloat("-labScreenshotDelay", 4f));
                ScreenCapture.CaptureScreenshot(shot);
                Debug.Log("[Lab] Captura solicitada: " + shot);
                yield return new WaitForSecondsRealtime(1.5f);
            }

            float quitAfter = GetFloat("-labQuitAfter", -1f);
            if (quitAfter > 0f)
            {
                // The quit time counts from Awake, so the screenshot waits count toward it: with
                // -labQuitAfter 30 and a 4 s screenshot, about 24.5 s remain.
                float remaining = quitAfter - (Time.realtimeSinceStartup - startTime);
                if (remaining > 0f) yield return new WaitForSecondsRealtime(remaining);
                Debug.Log("[Lab] Cierre automático");
                Application.Quit();
            }
        }

        // ----------------------------------------------------------------- video offline

        IEnumerator GrabarVideo(string carpeta)
        {
            // Desde Docker la ruta llega tipo /out; en el Windows del host es Z:\out.
            if (Application.platform == RuntimePlatform.WindowsPlayer && carpeta.StartsWith("/"))
                carpeta = "Z:" + carpeta.Replace('/', '\\');
            Directory.CreateDirectory(carpeta);

            // Defaults give 25 fps × 6 s = 150 frames, named f0000 through f0149. A 2 s delay
            // skips 50 frames.
            int fps     = Mathf.Max(1, Mathf.RoundToInt(GetFloat("-labVideoFps", 25f)));
            int cuadros = Mathf.Max(1, Mathf.RoundToInt(GetFloat("-labVideoSeconds", 6f) * fps));
            int demora  = Mathf.RoundToInt(GetFloat("-labVideoDelay", 0f) * fps);   // cuadros exactos de tiempo de juego, sin que cuente el tiempo real de arranque

            grabando = true;                                // oculta la ayuda «F1: menú» de los frames
            Time.captureFramerate = fps;                    // Time avanza exactamente 1/fps por cuadro: determinista y sin tirones
            for (int i = 0; i < demora; i++) yield return null;

            for (int n = 0; n < cuadros; n++)
            {
                // The capture waits for end of frame so each PNG holds a fully rendered frame.
                yield return new WaitForEndOfFrame();
                ScreenCapture.CaptureScreenshot(Path.Combine(carpeta, "f" + n.ToString("0000") + ".png"));
                yield return null;                          // deja que escriba el cuadro antes de avanzar el tiempo
            }
            // Resetting to 0 returns time to normal real-time steps.
            Time.captureFramerate = 0;
            Debug.Log("[Lab] Video: " + cuadros + " cuadros en " + carpeta);
            yield return new WaitForSecondsRealtime(1.5f);  // margen para el último PNG y el log
            Application.Quit();
        }

        void OnGUI()
        {
            // The lowest depth draws this GUI above the game's own OnGUI layers.
            GUI.depth = -1000;

            Event e = Event.current;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.F1)
            {
                menuVisible = !menuVisible;
                // Using the event keeps other GUI code from also handling this F1 press.
                e.Use();
            }

            if (!menuVisible)
            {
                // The hint shows only during the first 8 real seconds and never while recording.
                if (!grabando && Time.realtimeSinceStartup - startTime < HintSeconds)
                    GUI.Label(new Rect(10f, Screen.height - 28, 300f, 22f), "F1: selector de escenas (laboratorio)");
                return;
            }

            int current = SceneManager.GetActiveScene().buildIndex;
            const float w = 360f;
            // The height gives 80 plus 30 per scene, capped at the screen height minus 20; five
            // scenes give 230.
            float h = Mathf.Min(Screen.height - 20f, 80 + sceneNames.Length * 30);

            GUILayout.BeginArea(new Rect(10f, 10f, w, h), GUI.skin.box);
            GUILayout.Label("Escenas del build — F1 para cerrar");
            scroll = GUILayout.BeginScrollView(scroll);
            for (int i = 0; i < sceneNames.Length; i++)
            {
                string label = (i == current ? "> " : "   ") + i + ". " + sceneNames[i];
                if (GUILayout.Button(label)) { menuVisible = false; SceneManager.LoadScene(i); }
            }
            GUILayout.EndScrollView();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Unity " + Application.unityVersion + " · " + Application.platform);
            if (GUILayout.Button("Salir", GUILayout.Width(60f))) Application.Quit();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Returns the token after the first match. A flag given as the last argument has no value
        /// and yields null.
        /// </summary>
        static string GetArg(string name)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == name) return args[i + 1];
            return null;
        }

        /// <summary>
        /// Invariant-culture parsing reads "2.5" the same on any locale. A missing or unreadable
        /// value returns the fallback.
        /// </summary>
        static float GetFloat(string name, float fallback)
        {
            string s = GetArg(name);
            float f;
            return (s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) ? f : fallback;
        }
    }
}
