/*
 * Builds a slot-machine cabinet with three reels whose faces map to
 * plaza.Datos.tragamonedas.obras. Tirar decides each reel's face up front and computes a target
 * angle with several full turns. Update eases each reel toward its target with a small settle
 * bounce and calls Terminar once all three have settled; Terminar scores a triple, a pair or
 * nothing. The per-reel arrays (indexed 0 left, 1 middle, 2 right) are shared between Tirar and
 * Update. girando blocks new pulls until Terminar clears it, and the lever and lights animate from
 * timestamps.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Paseo
{
    // Una tragamonedas: tres rodillos, una marquesina y una fila de foquitos.
    // En cada cara hay una obra del museo. Tirá de la palanca y giran; si caen
    // tres obras iguales, "se hizo viral", titilan los foquitos y aparece la obra.
    public class Tragamonedas : Juego
    {
        const float Radio = 0.235f;
        const float AltoRodillos = 1.20f;
        const float ZRodillos = -0.27f;

        /// <summary>
        /// Overwritten in Armar before the reel mesh and angles are built, because Paso depends on
        /// it.
        /// </summary>
        int Caras = 8;
        string[] obras;
        readonly Transform[] rodillos = new Transform[3];
        readonly float[] angulo = new float[3];
        readonly float[] desde = new float[3];
        readonly float[] hasta = new float[3];
        readonly float[] dur = new float[3];
        readonly int[] resultado = new int[3];
        /// <summary>
        /// Starts true so no settle sound plays before the first pull.
        /// </summary>
        readonly bool[] quieto = { true, true, true };
        Transform palanca;
        /// <summary>
        /// Starting at -10 puts the lever's phase f at 20 or more, outside [0, 1), so the lever
        /// rests until the first pull.
        /// </summary>
        float tirada = -10f;
        float festejoHasta;
        float proximaLuz;
        int tiradas;
        int virales;
        bool girando;
        string estado = "Tirá de la palanca";

        Renderer[] foquitos;            // fila que titila sobre los rodillos
        Material luzA, luzB, luzApagada;
        AudioSource traqueteo;
        /// <summary>
        /// Degrees per face; for example, 8 faces gives 45°.
        /// </summary>
        float Paso { get { return 360f / Caras; } }

        public override string Nombre { get { return "Tragamonedas"; } }
        public override string Linea { get { return "tres iguales: ¡viral!"; } }
        public override string Ayuda { get { return "Espacio, o tocá la máquina: tirar de la palanca · Esc: volver al parque"; } }
        protected override float FrenteZ { get { return 1.9f; } }

        public bool Girando { get { return girando; } }
        public int Virales { get { return virales; } }

        public override void Armar()
        {
            obras = plaza.Datos.tragamonedas.obras;
            // At least 3 faces; when there are fewer artworks, Terminar maps a face to an artwork
            // with % obras.Length, so with 2 artworks face 2 shows obras[0].
            Caras = Mathf.Max(3, obras.Length);
            var fondoC = Archivos.ColorHex(plaza.Datos.plaza.color, Color.white);

            var roja = mat.Color(Color.Lerp(fondoC, Formas.Rojo, 0.55f), 0.45f);
            var negra = mat.Color(new Color(0.12f, 0.11f, 0.13f), 0.5f);
            var cromo = mat.Color(new Color(0.78f, 0.78f, 0.80f), 0.85f);

            // El pedestal, el cuerpo y el panel de abajo.
            Formas.Cubo(transform, new Vector3(0f, 0.05f, 0f), new Vector3(1.20f, 0.10f, 0.75f), negra); // pedestal
            Formas.Cubo(transform, new Vector3(0f, 0.85f, 0.05f), new Vector3(1.05f, 1.50f, 0.60f), roja);          // cuerpo
            Formas.Cubo(transform, new Vector3(0f, 0.50f, -0.30f), new Vector3(0.9f, 0.22f, 0.12f), negra, false);   // panel

            // La marquesina arriba, con su caja.
            Formas.Cubo(transform, new Vector3(0f, 1.82f, 0.02f), new Vector3(1.12f, 0.36f, 0.52f), negra);
            Formas.Objeto("marquesina", transform, Malla.Plano(1.08f, 0.27f, 0.5f, 0.5f, false),
                mat.Textura(plaza.Recurso("juegos/marquesina.png"), true, 0.3f)).transform.localPosition = new Vector3(0f, 1.82f, -0.242f);

            // El fondo oscuro de la ventana de los rodillos.
            Formas.Cubo(transform, new Vector3(0f, AltoRodillos, -0.255f), new Vector3(0.92f, 0.56f, 0.02f), negra, false);

            // El cuadro cromado alrededor de los rodillos.
            const float cZ = -0.39f;
            Formas.Cubo(transform, new Vector3(0f, 1.49f, cZ), new Vector3(0.96f, 0.04f, 0.30f), cromo, false);
            Formas.Cubo(transform, new Vector3(0f, 0.91f, cZ), new Vector3(0.96f, 0.04f, 0.30f), cromo, false);
            foreach (float px in new[] { -0.46f, 0.46f })
                Formas.Cubo(transform, new Vector3(px, AltoRodillos, cZ), new Vector3(0.04f, 0.62f, 0.30f), cromo, false);

            // Los tres rodillos, cada uno arranca en una cara al azar.
            var malla = Malla.Rodillo(Caras, Radio, 0.21f);
            var devanado = mat.Textura(plaza.Recurso("juegos/rodillo.png"), false, 0.35f);
            for (int k = 0; k < 3; k++)
            {
                var rod = Formas.Objeto("rodillo", transform, malla, devanado, mat.Color(new Color(0.85f, 0.83f, 0.78f), 0.3f));
                // (k - 1) * 0.29 places the reels at x = -0.29, 0 and 0.29.
                rod.transform.localPosition = new Vector3((k - 1) * 0.29f, AltoRodillos, ZRodillos);
                // Face n rests at angle -Paso * n; Tirar's targets use the same sign, so resting
                // angles always line up with faces.
                angulo[k] = -Paso * azar.Next(Caras);
                rod.transform.localRotation = Quaternion.Euler(angulo[k], 0f, 0f);
                rodillos[k] = rod.transform;
            }

            // 9 foquitos en fila sobre el cuadro de los rodillos.
            luzA = mat.Color(new Color(1f, 0.85f, 0.35f), 0.9f);           // amarillo
            luzB = mat.Color(Formas.Aclarar(fondoC, 0.2f), 0.9f);          // claro
            luzApagada = mat.Color(new Color(0.55f, 0.50f, 0.42f), 0.6f);  // apagado
            // Nine bulbs from x -0.4 to 0.4, 0.1 apart, all starting unlit.
            foquitos = new Renderer[9];
            for (int i = 0; i < foquitos.Length; i++)
            {
                var foco = Formas.Primitiva(PrimitiveType.Sphere, transform, new Vector3(-0.4f + i * 0.1f, 1.54f, cZ - 0.1f),
                    Vector3.one * 0.045f, luzApagada, false);
                foquitos[i] = foco.GetComponent<Renderer>();
            }

            // La palanca, del costado derecho: tira de ella hacia abajo y giran.
            Formas.Cubo(transform, new Vector3(0.56f, 1.05f, 0f), new Vector3(0.08f, 0.18f, 0.18f), cromo); // soporte
            // The empty transform is the pivot; Update rotates it about x, swinging the rod and
            // the knob together.
            palanca = new GameObject("palanca").transform;
            palanca.SetParent(transform, false);
            palanca.localPosition = new Vector3(0.62f, 1.05f, 0f);
            Formas.Cilindro(palanca, Vector3.zero, 0.022f, 0.52f, cromo, true);
            Formas.Primitiva(PrimitiveType.Sphere, palanca, new Vector3(0f, 0.55f, 0f),
                Vector3.one * 0.12f, mat.Color(Formas.Rojo, 0.7f), true);

            Rotulo(new Vector3(-1.05f, 0f, -0.05f), "tragamonedas", 25f);
            Camara = NuevaCamara(new Vector3(0.3f, 1.45f, -2.55f), new Vector3(0.05f, 1.5f, -0.2f), 50f);

            // El traqueteo de los rodillos: arranca al tirar y para cuando se
            // detienen las tres ruedas.
            if (Sonido.Instancia != null)
                traqueteo = Sonido.Instancia.Traqueteo(transform);
        }

        public override void Entrar()
        {
            Ui.BotonesJuego(new[]
            {
                new[] { new Interfaz.BotonJuego("Tirar de la palanca", () => Tirar(false), true) },
                new[] { new Interfaz.BotonJuego("Volver al parque", () => plaza.Salir(), false) }
            });
        }

        public override void Salir()
        {
            QuitarPremio();
        }

        // Tira de la palanca. Con viral=true salen tres obras iguales.
        public void Tirar(bool viral)
        {
            // Pulls are ignored until Terminar clears girando.
            if (girando)
                return;
            QuitarPremio();
            girando = true;
            tiradas++;
            tirada = Time.time;
            estado = "Girando…";
            Sonar(s => s.SonarClic());

            // Una de cada seis tiradas sale viral; hasta la mitad salen dos
            // iguales y una distinta; el resto, cada rodillo al azar.
            double r = azar.NextDouble();
            // obra is drawn before the branch; it is the triple face, and it is the paired face in
            // the two-of-a-kind case.
            int obra = azar.Next(Caras);
            // viral = true forces the triple whatever r is; reels in the random branch can still
            // match by chance.
            if (viral || r < 1.0 / 6.0)
                resultado[0] = resultado[1] = resultado[2] = obra;
            else
            {
                for (int k = 0; k < 3; k++)
                    resultado[k] = azar.Next(Caras);
                if (r < 0.5)   // dos iguales y una distinta
                {
                    // distinto is the reel that gets the odd face.
                    int distinto = azar.Next(3);
                    // Adding 1 plus 0 to Caras - 2 never lands back on obra. For example, with 8
                    // faces and obra 6, the values 7 to 13 mod 8 give 7 or 0 to 5.
                    int otra = (obra + 1 + azar.Next(Caras - 1)) % Caras;
                    for (int k = 0; k < 3; k++)
                        resultado[k] = k == distinto ? otra : obra;
                }
            }

            for (int k = 0; k < 3; k++)
            {
                // Normalising to [0, 360) keeps the angles from growing with every pull.
                desde[k] = Mathf.Repeat(angulo[k], 360f);
                float vueltas = 720f + 360f * k;   // cada rodillo da más vueltas que el anterior
                float fin = desde[k] + resultado[k] * Paso;
                // This ends at -resultado * Paso mod 360 after turning at least vueltas degrees.
                // For example, with Paso 45, desde 90, face 3 and k = 0: fin = 225, ceil(495 /
                // 360) = 2, so hasta = 90 - 945 = -855, which is 225 mod 360, the same as -135.
                hasta[k] = desde[k] - (fin + 360f * Mathf.Ceil((vueltas - fin) / 360f));
                // Reel 0 takes about 1.4 to 1.55 s, reel 1 about 1.95 to 2.1 s and reel 2 about
                // 2.5 to 2.65 s; the ranges never overlap, so the reels always stop left to right.
                dur[k] = 1.4f + 0.55f * k + (float)azar.NextDouble() * 0.15f;
                quieto[k] = false;
            }

            // Arranca el traqueteo: suena hasta que se detienen las tres ruedas.
            if (traqueteo != null) traqueteo.Play();
        }

        public override void Soltar(Vector2 pos, bool clic)
        {
            if (clic && Physics.Raycast(Rayo(pos), out var hit, 10f) && hit.transform.IsChildOf(transform))
                Tirar(false);
        }

        public override void Tecla(Keyboard kb)
        {
            if (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame)
                Tirar(false);
        }

        void Terminar()
        {
            girando = false;
            if (traqueteo != null) traqueteo.Stop();
            // Reel 0's face names the artwork; this title is only shown in the triple case.
            var obraTres = plaza.Obra(obras[resultado[0] % obras.Length]);
            string titulo = obraTres != null ? obraTres.titulo : "";

            if (resultado[0] == resultado[1] && resultado[1] == resultado[2])
            {
                virales++;
                // Sets how long the lights keep their celebration pattern in Update.
                festejoHasta = Time.time + 3.5f;
                estado = "¡Tres «" + titulo + "»: se hizo viral!";
                Sonar(s => s.SonarPremio());
                Premio(obras[resultado[0] % obras.Length], new Vector3(0f, 2.05f, -0.1f), 0.6f, 6f);
                Ui.Mensaje("¡Viral!", "Tres «" + titulo + "»", 2.6f);
            }
            else if (resultado[0] == resultado[1] || resultado[1] == resultado[2] || resultado[0] == resultado[2])
            {
                // The doubled face: reel 0's if it matches either other reel, otherwise the
                // matching reels 1 and 2.
                int par = resultado[0] == resultado[1] || resultado[0] == resultado[2] ? resultado[0] : resultado[1];
                var obraPar = plaza.Obra(obras[par % obras.Length]);
                estado = "Dos «" + (obraPar != null ? obraPar.titulo : "") + "»: ¡casi viral!";
                Sonar(s => s.SonarAcierto());
            }
            else
                estado = "Nada esta vez. ¡Otra!";
        }

        public override void Actualizar()
        {
            Ui.EstadoJuego(estado + "   ·   tiradas " + tiradas + " · virales " + virales);
        }

        protected override void Update()
        {
            base.Update();

            // La palanca cae y vuelve.
            float f = (Time.time - tirada) / 0.5f;
            palanca.localRotation = Quaternion.Euler(f >= 0f && f < 1f ? -75f * Mathf.Sin(Mathf.PI * f) : 0f, 0f, 0f);

            // Los rodillos: giran rápido y desaceleran con un golpecito al asentarse.
            if (girando)
            {
                bool todos = true;
                for (int k = 0; k < 3; k++)
                {
                    float t = (Time.time - tirada) / dur[k];
                    if (t < 1f)
                    {
                        // Cubic ease-out; for example, t = 0.5 gives e = 0.875, so most of the
                        // spin happens early.
                        float e = 1f - Mathf.Pow(1f - t, 3f);
                        angulo[k] = Mathf.LerpUnclamped(desde[k], hasta[k], e);
                        todos = false;
                    }
                    else
                    {
                        // A bounce lasting 0.25 s. Its offset is 2.5° at r = 0.5 and 0 at r = 1,
                        // so the reel lands exactly on hasta and the next pull starts on a face.
                        float r = Mathf.Clamp01((Time.time - tirada - dur[k]) / 0.25f);
                        angulo[k] = hasta[k] - 5f * Mathf.Sin(Mathf.PI * r) * (1f - r);
                        // Plays the settle sound once per reel, when it first passes its duration.
                        if (!quieto[k])
                        {
                            quieto[k] = true;
                            Sonar(s => s.SonarEncaje());
                        }
                        // Terminar waits until every bounce has finished.
                        if (r < 1f) todos = false;
                    }
                    rodillos[k].localRotation = Quaternion.Euler(angulo[k], 0f, 0f);
                }
                // Terminar clears girando, so it runs once per pull.
                if (todos) Terminar();
            }

            // Los foquitos: apagados, titilando mientras gira, y alternando si es viral.
            bool festejo = Time.time < festejoHasta;
            // Lights change only every 0.13 s, not every frame.
            if (Time.time >= proximaLuz)
            {
                proximaLuz = Time.time + 0.13f;
                // This tick count shifts the patterns along the row each step.
                int paso = Mathf.FloorToInt(Time.time / 0.13f);
                for (int i = 0; i < foquitos.Length; i++)
                {
                    if (festejo)
                        foquitos[i].sharedMaterial = (i + paso) % 2 == 0 ? luzA : luzB;
                    else if (girando && (i + paso) % 3 == 0)
                        foquitos[i].sharedMaterial = luzA;
                    else
                        foquitos[i].sharedMaterial = luzApagada;
                }
            }
        }
    }
}
