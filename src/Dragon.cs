/*
 * Watches the tour each frame and starts a 1.3-second spin on its Pieza, triggered in one of two
 * ways. Either the tour stops on that piece with its angle ready, or, in free mode, the camera
 * comes within 4.5 m and looks roughly toward it. While animating it writes Pieza.GiroExtra, plays
 * a turn sound and then a fire sound, and lights up the interface. Afterwards it waits 22 s before
 * it can trigger again.
 */
using UnityEngine;

namespace Paseo
{
    // El dragón: cuando lo miran de cerca, o cuando el recorrido se detiene
    // ante él, da una vuelta entera y lanza fuego. Gira 180° para mostrar el
    // reverso y otros 180° para volver al anverso.
    public class Dragon : MonoBehaviour
    {
        /// <summary>
        /// A negative value means idle. Otherwise it holds the start time of the current spin.
        /// </summary>
        float inicio = -1f;
        /// <summary>
        /// Compared with Time.time, so the first spin can only start 4 s after startup.
        /// </summary>
        float proximo = 4f;          // primer aviso, poco después de llegar
        bool fuegoLanzado;
        const float Espera = 22f;    // tiempo entre un aviso y el siguiente
        const float Distancia = 4.5f;
        /// <summary>
        /// Prevents relaunching while the tour stays on this piece, and is cleared once the tour is
        /// elsewhere.
        /// </summary>
        bool yaMirado;

        public Pieza Pieza;
        public bool Lanzando => inicio >= 0f;
        public int Veces { get; private set; }

        public void Lanzar()
        {
            // Calls made during a spin are ignored.
            if (inicio >= 0f) return;
            inicio = Time.time;
            fuegoLanzado = false;
            Sonar(s => s.SonarVuelta());
        }

        void Update()
        {
            if (inicio >= 0f) { Animar(Time.time - inicio); return; }
            var r = Recorrido.Instancia;
            if (r == null || r.Camara == null) return;
            // Leaving the piece clears yaMirado even during the cooldown, which gates both the tour
            // and the free-look triggers.
            if (r.Pieza != Pieza) yaMirado = false;
            if (Time.time < proximo) return;
            // Lo encuadra el recorrido o, en modo libre, la cámara lo mira de cerca
            if (r.Pieza == Pieza)
            {
                if (!yaMirado && r.AnguloListo) { yaMirado = true; Lanzar(); }
                return;
            }
            if (r.Modo != Paseo.Modo.Libre || r.Pieza != null) return;
            var vista = r.Camara.transform;
            var haciaPieza = Pieza.Foco.position - vista.position;
            // A dot product above 0.55 means the piece lies within about 57° of the view
            // direction.
            if (haciaPieza.magnitude < Distancia && Vector3.Dot(vista.forward, haciaPieza.normalized) > 0.55f)
                Lanzar();
        }

        // Una vuelta: gira para mostrar el reverso, lo sostiene un momento
        // y al final vuelve al anverso.
        void Animar(float t)
        {
            float ang;
            // The timeline runs as follows. From 0 to 0.5 s it eases to 180°, with t = 0.25 giving
            // 90°. From 0.5 to 1 s it wobbles ±4°. From 1 to 1.25 s it moves linearly to 360°,
            // with t = 1.125 giving 270°.
            if (t < 0.5f)                                   // 0→180°: al reverso
                ang = 180f * Mathf.SmoothStep(0, 1, t / 0.5f);
            else if (t < 1f)                                // sostiene el reverso
                ang = 180f + Mathf.Sin((t - 0.5f) * 30) * 4f;
            else                                            // 180→360°: al anverso
                ang = 180f + 180f * Mathf.Clamp01((t - 1f) / 0.25f);
            Pieza.GiroExtra = ang;

            // Fires once per spin, during the return half.
            if (!fuegoLanzado && t >= 1.15f)                     // el fuego, al volver
            {
                fuegoLanzado = true;
                Veces++;
                Sonar(s => s.SonarFuego());
                // Y la interfaz se enciende con el fuego
                Recorrido.Instancia?.Ui.Fuego(2.2f);
            }

            // After the return finishes, the rotation is reset and the next allowed time is set 22
            // s ahead.
            if (t >= 1.3f)
            {
                Pieza.GiroExtra = 0;
                inicio = -1f;
                proximo = Time.time + Espera;
            }
        }

        /// <summary>
        /// Sounds are skipped silently when no Sonido instance exists.
        /// </summary>
        static void Sonar(System.Action<Sonido> s)
        {
            if (Sonido.Instancia != null) s(Sonido.Instancia);
        }
    }
}
