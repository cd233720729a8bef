/*
 * Builds a sealed diorama behind a painted fence at a stop and a fixed Cinemachine camera that
 * looks over the fence into it, then animates what is inside every frame. Armar is the only entry
 * point: it attaches the component, lays everything out in a local frame whose +z points from
 * punto toward centro, and picks Montaje or Remodelacion from d.tipo. Both builders register
 * moving pieces through Agregar into the shared flotantes list, and may also set sonajero or
 * asoma. Update then drives those from Time.time alone, so motion depends only on the clock and on
 * the values stored when the room was built.
 */
using System.Collections.Generic;
using Unity.AI.Navigation;
using Unity.Cinemachine;
using UnityEngine;

namespace Paseo
{
    // La camara no entra a nada: es una sala cerrada con una vista estatica encima de la cabeza del
    // visitante. Lo que esta adentro existe para la imagen, no para el lugar. Asi se
    // guarda lo planeado: el montaje es un cubo de llegada (paredes claras, fragmentos
    // flotando), y la remodelacion, un cuarto aparte con el antes: bloques grises, pilotes y la
    // zona que fue tierra.
    public class SalaCerrada : MonoBehaviour
    {
        public CinemachineCamera Vista { get; private set; }

        public Vector3 PuntoDeMirada { get; private set; }
        public Vector3 Mira { get; private set; }

        private readonly List<Flotante> flotantes = new List<Flotante>();
        private Transform sonajero;
        private Transform asoma;
        private float proximoSonajero, asomaBase;

        /// <summary>
        /// Any tipo other than "montaje" falls through to the renovation room. punto and centro
        /// must differ horizontally, because afuera is flattened to y = 0 and then normalized, and
        /// the room and camera are both oriented along it.
        /// </summary>
        public static SalaCerrada Armar(Parada p, ParadaDatos d, Vector3 punto, Vector3 centro,
            Materiales mat, Texture2D valla)
        {
            var s = p.gameObject.AddComponent<SalaCerrada>();

            var afuera = centro - punto;
            afuera.y = 0f;
            afuera.Normalize();

            var raiz = new GameObject("sala-cerrada").transform;
            raiz.SetParent(p.transform, false);
            raiz.position = punto;
            // From here on, local +z in raiz is "outward", so the fence at z 2.5 and the rooms
            // beyond it sit in front of the camera whatever the stop's heading.
            raiz.rotation = Quaternion.LookRotation(afuera);

            s.Valla(raiz, valla, mat);
            if (d.tipo == "montaje") s.Montaje(raiz, d, mat);
            else s.Remodelacion(raiz, d, mat);

            // The eye stands 0.4 behind punto at 1.95 high. For montaje it aims 4.6 ahead at 1.55,
            // which is about the middle of the doorway cut into the front wall at z 4.5. The
            // lower, farther target suits the flat renovation ground.
            var ojo = punto - afuera * 0.4f + Vector3.up * 1.95f;
            var mira = punto + afuera * (d.tipo == "montaje" ? 4.6f : 5.5f)
                             + Vector3.up * (d.tipo == "montaje" ? 1.55f : 0.6f);
            s.Vista = new GameObject("Cam sala " + d.numero).AddComponent<CinemachineCamera>();
            var lens = LensSettings.Default;
            lens.FieldOfView = 55f;
            lens.NearClipPlane = 0.05f;
            lens.FarClipPlane = 400f;
            s.Vista.Lens = lens;
            // Priority 0 keeps this camera from winning over higher-priority Cinemachine cameras
            // until something else raises it.
            s.Vista.Priority = 0;
            s.Vista.transform.SetPositionAndRotation(ojo, Quaternion.LookRotation(mira - ojo));

            // PuntoDeMirada is 0.9 past punto toward the room, and Mira repeats the camera's
            // target so other code can reuse the same framing.
            s.PuntoDeMirada = punto + afuera * 0.9f;
            s.Mira = mira;
            return s;
        }

        private void Valla(Transform raiz, Texture2D letrero, Materiales mat)
        {
            var pintura = mat.Color(new Color(0.96f, 0.95f, 0.92f), 0.3f);
            var rojo = mat.Color(Formas.Rojo, 0.35f);
            var tinta = mat.Color(Formas.Tinta, 0.35f);
            // Five posts span x from -3.5 to 3.5 in steps of 1.75.
            for (int i = 0; i <= 4; i++)
            {
                float x = -3.5f + 7f * i / 4f;
                Formas.Cubo(raiz, new Vector3(x, 0.55f, 2.5f), new Vector3(0.08f, 1.1f, 0.08f), tinta);
            }
            for (int i = 0; i < 14; i++)
            {
                // Fourteen 0.5-wide slats tile the 7-unit span exactly, with centres at -3.25,
                // -2.75, and so on. Each has two rails, and even indices are red, so the colours
                // alternate.
                float x = -3.5f + 7f * (i + 0.5f) / 14f;
                foreach (float y in new[] { 0.45f, 0.95f })
                    Formas.Cubo(raiz, new Vector3(x, y, 2.5f), new Vector3(0.5f, 0.14f, 0.05f),
                        i % 2 == 0 ? rojo : pintura);
            }
            if (letrero != null)
            {
                // The sign keeps the texture's aspect. For example, a 512×256 texture gives h =
                // 1.5·256/512 = 0.75. Mathf.Max guards against a zero width.
                float w = 1.5f, h = w * letrero.height / Mathf.Max(1, letrero.width);
                float cx = -2.35f, cy = 0.7f + h * 0.5f;
                // The dark backing sits at z 2.53, slightly farther from the camera than the sign
                // plane at 2.495, so it reads as a frame around the picture.
                Formas.Cubo(raiz, new Vector3(cx, cy, 2.53f), new Vector3(w + 0.08f, h + 0.08f, 0.04f), tinta, false);
                var l = Formas.Objeto("letrero", raiz, Malla.Plano(w, h), mat.Textura(letrero, false, 0.2f));
                l.transform.localPosition = new Vector3(cx, cy, 2.495f);
            }
        }

        // Se hizo para mirarse. Sus muros llevan el color de la parada (a tono claro), y los fragmentos
        // flotan: en el montaje no cae nada, pero se mueve como algo vivo.
        private void Montaje(Transform raiz, ParadaDatos d, Materiales mat)
        {
            // The wall colour is the stop's hex colour moved 55% toward white; white is used when
            // the hex can't be read.
            var color = Archivos.ColorHex(d.color, Color.white);
            var pared = mat.Color(Color.Lerp(color, Color.white, 0.55f), 0.15f);
            var tinta = mat.Color(Formas.Tinta, 0.4f);
            var piso = mat.Color(new Color(0.55f, 0.52f, 0.5f), 0.2f);
            float fondo = 7f;
            Formas.Cubo(raiz, new Vector3(0, 0.04f, fondo), new Vector3(6f, 0.08f, 5f), piso);
            Formas.Cubo(raiz, new Vector3(0, 1.6f, fondo + 2.5f), new Vector3(6f, 3.2f, 0.15f), pared);
            Formas.Cubo(raiz, new Vector3(-3f, 1.6f, fondo), new Vector3(0.15f, 3.2f, 5f), pared);
            Formas.Cubo(raiz, new Vector3(3f, 1.6f, fondo), new Vector3(0.15f, 3.2f, 5f), pared);
            // el frente con un vano abierto, como un paso sin puerta
            Formas.Cubo(raiz, new Vector3(0, 0.5f, fondo - 2.5f), new Vector3(6f, 1f, 0.15f), pared);
            Formas.Cubo(raiz, new Vector3(0, 2.7f, fondo - 2.5f), new Vector3(6f, 1f, 0.15f), pared);
            Formas.Cubo(raiz, new Vector3(-2.1f, 1.6f, fondo - 2.5f), new Vector3(1.8f, 1.2f, 0.15f), pared);
            Formas.Cubo(raiz, new Vector3(2.1f, 1.6f, fondo - 2.5f), new Vector3(1.8f, 1.2f, 0.15f), pared);

            // el marco delgado del vano de entrada
            foreach (float y in new[] { 1.0f, 2.2f })
                Formas.Cubo(raiz, new Vector3(0, y, fondo - 2.59f), new Vector3(2.5f, 0.07f, 0.05f), tinta, false);
            foreach (float x in new[] { -1.22f, 1.22f })
                Formas.Cubo(raiz, new Vector3(x, 1.6f, fondo - 2.59f), new Vector3(0.07f, 1.27f, 0.05f), tinta, false);

            // Lo que flota va todo bajo un padre comun, marcado para que el horneado del NavMesh lo ignore
            // y ningun bloque movil deje un hueco.
            var flota = new GameObject("montaje").transform;
            flota.SetParent(raiz, false);
            flota.localPosition = new Vector3(0, 0, fondo);
            flota.gameObject.AddComponent<NavMeshModifier>().ignoreFromBuild = true;

            // instalacion de aire: formas que se mueven como respiracion
            var niebla = mat.Color(new Color(0.95f, 0.94f, 0.9f), 0.1f);
            // The fixed seed makes the layout identical on every run. Every NextDouble call,
            // including those inside Agregar, shifts all later positions and phases, so reordering
            // draws changes the whole arrangement.
            var r = new System.Random(8);
            for (int i = 0; i < 3; i++)
            {
                // Three soft spheres step across x -1.6, 0, 1.6 and recede in z. They get a
                // nonzero amplitude and zero giro, so Update moves them without rolling them.
                var b = Formas.Primitiva(PrimitiveType.Sphere, flota, new Vector3(-1.6f + i * 1.6f, 0.35f, 0.6f - i * 0.5f),
                    new Vector3(1.1f + 0.3f * i, 0.8f + 0.2f * (i % 2), 0.9f), niebla, false);
                Agregar(b.transform, new Vector3(0.35f, 0.02f, 0.2f), 0.18f + 0.05f * i, 0f, r);
            }

            // cada fragmento en un lugar fijo: sube y baja suave.
            foreach (var t in Arranque.Fragmentos)
            {
                // Textures whose name contains "palabra" are smaller and float higher (y 1.6–2.5
                // instead of 0.7–1.6). They also bob more in y.
                bool pal = t.name.Contains("palabra");
                float lado = pal ? 0.55f : 0.8f;
                var o = Formas.Objeto("fragmento", flota, Malla.Plano(lado, lado), mat.Textura(t, true, 0.3f));
                float x = -2.2f + 4.4f * (float)r.NextDouble();
                float y = pal ? 1.6f + 0.9f * (float)r.NextDouble() : 0.7f + 0.9f * (float)r.NextDouble();
                float z = -1.4f + 2.4f * (float)r.NextDouble();
                o.transform.localPosition = new Vector3(x, y, z);
                o.transform.localRotation = Quaternion.Euler(0f, (float)r.NextDouble() * 50f - 25f,
                    (float)r.NextDouble() * 30f - 15f);
                // giro 25 lets Update roll each fragment by up to ±12.5° around z.
                Agregar(o.transform, new Vector3(0.5f, pal ? 0.25f : 0.12f, 0.25f), 0.25f + 0.2f * (float)r.NextDouble(),
                    25f, r);
            }

            // el sonajero: un cascabel dorado con una cuerda. Cada tanto se menea y suena. En las otras
            // salas no sale. Vive bajo el padre comun porque se mueve.
            sonajero = new GameObject("sonajero").transform;
            sonajero.SetParent(flota, false);
            sonajero.localPosition = new Vector3(1.4f, 1.3f, -1.2f);
            Formas.Primitiva(PrimitiveType.Sphere, sonajero, new Vector3(0, 0.18f, 0), Vector3.one * 0.3f,
                mat.Color(new Color(1f, 0.8f, 0.2f), 0.6f), false);
            Formas.Primitiva(PrimitiveType.Sphere, sonajero, new Vector3(0, 0.18f, 0),
                new Vector3(0.32f, 0.07f, 0.32f), mat.Color(Formas.Rojo, 0.6f), false);
            Formas.Cilindro(sonajero, new Vector3(0, -0.2f, 0), 0.03f, 0.26f,
                mat.Color(new Color(0.3f, 0.6f, 0.95f), 0.5f), false);
            // The first chime is scheduled three seconds after the build.
            proximoSonajero = Time.time + 3f;
        }

        /// <summary>
        /// Records the piece's current local position as its rest point, so it must be called after
        /// positioning. A random phase from 0 to 10 keeps pieces that share a speed out of step.
        /// </summary>
        private void Agregar(Transform t, Vector3 amplitud, float velocidad, float giro, System.Random r)
        {
            flotantes.Add(new Flotante {
                t = t, reposo = t.localPosition, amplitud = amplitud,
                velocidad = velocidad, giro = giro, fase = (float)r.NextDouble() * 10f });
        }

        // El antes, donde pasa.
        private void Remodelacion(Transform raiz, ParadaDatos d, Materiales mat)
        {
            var gris = mat.Color(new Color(0.62f, 0.62f, 0.62f), 0.1f);
            var torcido = mat.Color(new Color(0.45f, 0.45f, 0.46f), 0.1f);
            var arena = mat.Color(new Color(0.55f, 0.54f, 0.52f), 0.05f);
            // A non-positive radio falls back to 4.5.
            float radio = d.radio > 0f ? d.radio : 4.5f;
            // cen is pushed 3 + radio ahead, so the disc's near edge lands at z 3, just past the
            // fence at 2.5.
            var cen = new Vector3(0f, 0f, 3f + radio);

            // la zona gris - plana, tiene una sola altura
            Formas.Objeto("zona-gris", raiz, Malla.Disco(radio), gris).transform.localPosition =
                cen + Vector3.up * 0.05f;
            // el borde: pilotes con una esfera encima y bloques de altura variable, alternados en arco
            var r = new System.Random(19);
            for (int i = 0; i < 5; i++)
            {
                // Angles run -15°, 37.5°, 90°, 142.5°, 195°, an arc opening toward the camera, at
                // radius radio − 1.
                float a = (-15f + i * 52.5f) * Mathf.Deg2Rad;
                var pos = cen + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (radio - 1f);
                if (i % 2 == 0)
                {
                    Formas.Cilindro(raiz, pos, 0.13f, 1.6f, torcido);
                    Formas.Primitiva(PrimitiveType.Sphere, raiz, pos + Vector3.up * 2.1f, Vector3.one * 1.6f, gris, false);
                }
                else
                {
                    // The odd-index blocks are 1.2 to 2.6 tall, centred at half their height so
                    // they stand on the ground.
                    float alto = 1.2f + (float)r.NextDouble() * 1.4f;
                    Formas.Cubo(raiz, pos + Vector3.up * alto * 0.5f, new Vector3(1.1f, alto, 1.1f), gris);
                }
            }

            // arena plana en el centro
            Formas.Objeto("arena", raiz, Malla.Disco(1.3f), arena).transform.localPosition =
                cen + Vector3.up * 0.06f;

            // las dos ondas, en la tierra: se hacen grandes y se repiten
            for (int i = 0; i < 2; i++)
            {
                var a = Formas.Objeto("onda", raiz, Malla.Disco(1.3f), torcido);
                // The discs are stacked at 0.05, 0.06, 0.062 and 0.063 so coplanar surfaces never
                // share a height.
                a.transform.localPosition = cen + Vector3.up * (0.062f + 0.001f * i);
                // A zero amplitude is the flag that makes Update treat this disc as a growing
                // ripple instead of a floating piece.
                Agregar(a.transform, Vector3.zero, 0.5f, 0f, r);
            }

            // la obra esta asomando desde la arena del centro: sube y baja como una boya.
            PiezaDatos casa = !string.IsNullOrEmpty(d.asoma) && Arranque.Obras.TryGetValue(d.asoma, out var o)
                ? o : null;
            if (casa != null && Arranque.TexturasObras.TryGetValue(casa.id, out var txs))
            {
                var pz = Pieza.Crear(casa, txs, Estilo.Cuerpo, 1.7f, 0.12f, false, raiz, mat);
                pz.transform.localPosition = cen;
                pz.transform.localRotation = Quaternion.identity;
                // no es muro: el horneado del NavMesh la ignora
                pz.gameObject.AddComponent<NavMeshModifier>().ignoreFromBuild = true;
                asoma = pz.transform;
                // cen.y is 0, so in Update the piece stays between 0.7 and 1.2 below the ground,
                // partly sunk in the sand.
                asomaBase = cen.y;
            }
        }

        void Update()
        {
            float t = Time.time;
            foreach (var f in flotantes)
            {
                if (f.amplitud == Vector3.zero)
                {
                    // las ondas: se hacen grandes y vuelven a empezar.
                    float k = Mathf.Repeat(t * f.velocidad + f.fase, 1f);
                    f.t.localScale = new Vector3(0.4f + k * 1.4f, 1f, 0.4f + k * 1.4f);
                    continue;
                }
                float a = t * f.velocidad + f.fase;
                // Each axis uses its own frequency (1, 1.7, 0.8) around the rest position, so the
                // path never settles into a simple loop.
                f.t.localPosition = f.reposo + new Vector3(
                    Mathf.Sin(a) * f.amplitud.x,
                    Mathf.Sin(a * 1.7f) * f.amplitud.y,
                    Mathf.Cos(a * 0.8f) * f.amplitud.z);
                if (f.giro > 0f)
                {
                    var e = f.t.localEulerAngles;
                    // The x and y angles are read back from the transform and only z is replaced,
                    // so the yaw set at build time survives.
                    f.t.localRotation = Quaternion.Euler(e.x, e.y, Mathf.Sin(a * 0.9f) * f.giro * 0.5f);
                }
            }
            // el sonajero: se mece y suena cada tanto, y solo si el visitante esta cerca.
            if (sonajero != null)
            {
                // se is zero 0.6 s before each chime. During that window the rattle shakes at 25°
                // with the swing fading linearly to zero as the chime arrives. Outside it, the
                // rattle only spins at 20°/s.
                float se = t - (proximoSonajero - 0.6f);
                float mece = se >= 0f && se < 0.6f ? Mathf.Sin(se * 60f) * 25f * (1f - se / 0.6f) : 0f;
                sonajero.localRotation = Quaternion.Euler(0, t * 20f, mece);
                if (t >= proximoSonajero)
                {
                    // The next chime comes 4 to 8 s later, drawn from the unseeded
                    // UnityEngine.Random. The timer advances even when no sound plays.
                    proximoSonajero = t + 4f + Random.value * 4f;
                    var rec = Recorrido.Instancia;
                    // The sound plays only when the active camera is within 16 units of the
                    // rattle.
                    if (Sonido.Instancia != null && rec != null && rec.Camara != null
                        && Vector3.Distance(rec.Camara.transform.position, sonajero.position) < 16f)
                        Sonido.Instancia.SonarSonajero(sonajero.position);
                }
            }
            // la obra: respira (sube y baja un poco) y se balancea.
            if (asoma != null)
            {
                // The height follows a 0.35 rad/s sine of ±0.25 around asomaBase − 0.95. The three
                // tilt axes use unrelated rates, so the sway doesn't repeat quickly.
                float altura = asomaBase - 0.95f + Mathf.Sin(t * 0.35f) * 0.25f;
                var p = asoma.localPosition;
                asoma.localPosition = new Vector3(p.x, altura, p.z);
                asoma.localRotation = Quaternion.Euler(
                    Mathf.Sin(t * 0.5f) * 4f, Mathf.Sin(t * 0.27f) * 8f, Mathf.Sin(t * 0.41f) * 5f);
            }
        }

        /// <summary>
        /// Per-piece animation record. reposo is the rest position, and a zero amplitud marks a
        /// ripple instead of a floater.
        /// </summary>
        private class Flotante
        {
            public Transform t;
            public Vector3 reposo, amplitud;
            public float fase, velocidad, giro;
        }
    }
}
