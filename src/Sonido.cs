/*
 * Synthesizes every effect clip once at startup from one seeded random generator, then plays the
 * clips in three ways: through a shared 2D effects source, through one-off sources placed at a
 * point, or through looping sources it attaches to given objects. Awake starts a looping ambience
 * and a coroutine that sends footsteps walking past wherever the audio listener stands. Recorded
 * voices and music are loaded by the Cargar coroutine, which must finish before Anunciar can find
 * a voice. Update then lowers the music while the voice source plays. Every Sonar method depends
 * on the clips and sources that Awake builds.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Paseo
{
    /// <summary>El sitio también se oye: un ambiente de noche todo generado —viento y colonias de chicharras— con pasos
    /// que cruzan de vez en cuando, y los efectos puntuales: la campana que abre cada tarea, el clic de cerradura,
    /// y las voces y la música grabadas.</summary>
    public class Sonido : MonoBehaviour
    {
        /// <summary>
        /// Sample rate for every synthesized clip. Sample counts below are durations at this rate:
        /// 1102 samples is about 0.05 s, and 6615 is 0.3 s.
        /// </summary>
        private const int Frecuencia = 22050;

        /// <summary>
        /// Starts true. Only Alternar flips it, and it mirrors whether the global listener volume
        /// is 1 or 0.
        /// </summary>
        public bool Activo { get; private set; } = true;
        private AudioSource efectos;
        /// <summary>
        /// Assigned in Awake, so it stays null until a Sonido has awoken. If several exist, the
        /// last one awakened wins.
        /// </summary>
        public static Sonido Instancia { get; private set; }
        /// <summary>
        /// Adds a child object without keeping world position (SetParent with false), then adds the
        /// component; Awake runs inside AddComponent, so the returned instance is ready to play.
        /// </summary>
        public static Sonido Crear(Transform padre)
        {
            GameObject go = new GameObject("Sonido"); go.transform.SetParent(padre, false);
            return go.AddComponent<Sonido>();
        }

        /// <summary>
        /// Synthesized clips, all filled in Awake and only played afterwards.
        /// </summary>
        private AudioClip campana, clic, vuelta, llegada, tela, encaje, acierto, premio, risita, obturador, pip, pipAlto,
            traqueteo, fuego, caida, zumbido, puerta, sonajero;
        /// <summary>
        /// Three footstep variants that differ in pitch, so that consecutive steps in Pasos need
        /// not sound identical.
        /// </summary>
        private readonly AudioClip[] tacones = new AudioClip[3];
        /// <summary>
        /// Fixed seed: every run produces the same noise. The clips draw from this generator in the
        /// order Awake calls them, so reordering or inserting a synthesis call changes the sound of
        /// every clip built after it.
        /// </summary>
        private System.Random azar = new System.Random(28);
        private AudioSource ambiente;

        private void Awake()
        {
            Instancia = this;
            // The ambience is 2D (spatialBlend 0), so it sounds the same wherever the listener is.
            ambiente = gameObject.AddComponent<AudioSource>();
            ambiente.clip = Ambiente();
            ambiente.loop = true; ambiente.volume = VolumenAmbiente; ambiente.spatialBlend = 0f;
            ambiente.Play();
            efectos = gameObject.AddComponent<AudioSource>(); efectos.spatialBlend = 0f;
            // These calls consume azar in sequence; Ambiente above has already drawn its samples,
            // so keep this order to keep each clip's sound.
            campana = Campana(); clic = Clic(); vuelta = Vuelta(); llegada = Llegada();
            tela = Tela(); encaje = Encaje();
            // Arguments are note frequencies, gap between note onsets, ring length and amplitude;
            // see Notas for how the length follows from them.
            acierto = Notas("acierto", new float[] { 784f, 1046.5f }, 0.11f, 0.35f, 0.16f);
            premio = Notas("premio", new float[] { 1046.5f, 1318.5f, 1568f, 2093f, 2637f }, 0.085f, 0.6f, 0.13f);
            risita = Risita();
            obturador = Obturador();
            pip = Notas("pip", new float[] { 880f }, 0f, 0.12f, 0.25f);
            pipAlto = Notas("pip-alto", new float[] { 1320f }, 0f, 0.3f, 0.25f);
            traqueteo = Traqueteo(); fuego = Fuego(); caida = Caida(); zumbido = Zumbido(); puerta = CrujidoPuerta(); sonajero = Sonajero();
            for (int v = 0; v < tacones.Length; v++) tacones[v] = Taco(v);
            // The music and voice sources are created here, so Update and Anunciar never run
            // before they exist.
            musica = gameObject.AddComponent<AudioSource>();
            musica.loop = true; musica.spatialBlend = 0f; musica.volume = VolumenMusica;
            voz = gameObject.AddComponent<AudioSource>(); voz.spatialBlend = 0f; voz.volume = 1f;
            StartCoroutine(Pasos());
            // Toggling from the starting value true leaves the game muted.
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-labSilencio") >= 0) Alternar();
        }

        /// <summary>Enmudece o devuelve todo el audio. Con el argumento «-labSilencio» se arranca enmudecido.</summary>
        public void Alternar()
        {
            // AudioListener.volume is global, so this also silences PlayClipAtPoint sounds and
            // sources on other objects.
            Activo = !Activo;
            AudioListener.volume = Activo ? 1f : 0f;
        }

        /// <summary>
        /// PlayOneShot lets several effects overlap on the one shared source without cutting each
        /// other off.
        /// </summary>
        public void SonarCampana() => efectos.PlayOneShot(campana, 0.55f);
        public void SonarClic() => efectos.PlayOneShot(clic, 0.5f);
        public void SonarVuelta() => efectos.PlayOneShot(vuelta, 0.6f);
        public void SonarEncaje() => efectos.PlayOneShot(encaje, 0.8f);

        /// <summary>La «enhorabuena»: nota doble y ascendente.</summary>
        public void SonarAcierto() => efectos.PlayOneShot(acierto, 0.6f);

        /// <summary>El «¡bingo!», con su escalera ascendente.</summary>
        public void SonarPremio() => efectos.PlayOneShot(premio, 0.6f);

        /// <summary>El obturador de la cámara.</summary>
        public void SonarObturador() => efectos.PlayOneShot(obturador, 0.7f);

        /// <summary>El pip, agudo o normal.</summary>
        public void SonarPip(bool alto) => efectos.PlayOneShot(alto ? pipAlto : pip, 0.5f);

        /// <summary>La llama del estandarte al encendido.</summary>
        public void SonarFuego() => efectos.PlayOneShot(fuego, 0.75f);

        /// <summary>El «¡bzz!» del error.</summary>
        public void SonarZumbido() => efectos.PlayOneShot(zumbido, 0.6f);

        /// <summary>El crujido de la puerta vieja, en el sitio.</summary>
        public void SonarPuerta(Vector3 donde) => AudioSource.PlayClipAtPoint(puerta, donde, 0.9f);

        /// <summary>El tintineo del sonajero, en el sitio.</summary>
        public void SonarSonajero(Vector3 donde) => AudioSource.PlayClipAtPoint(sonajero, donde, 0.8f);

        /// <summary>
        /// Formats the music length as minutes and seconds; for example, 125.7 s truncates to 125,
        /// giving 125/60 = 2 and 125%60 = 5, so "2:05".
        /// </summary>
        public string Resumen => voces.Count + " voces" + (musica.clip != null ? ", música de " + ((int)musica.clip.length / 60) + ":" + ((int)musica.clip.length % 60).ToString("00") : ", sin música");

        // ---------------- Voces y música grabadas, cargadas de archivo -----

        /// <summary>Carga de archivo las voces y la música grabadas; la música, si la hay, empieza a sonar en bucle.</summary>
        public IEnumerator Cargar(AudioDatos datos)
        {
            // A null voice list counts as empty. Files load one after another, each waiting for
            // the previous to finish. A repeated id keeps the last clip loaded, because the
            // indexer overwrites.
            foreach (VozDatos d in datos.voces ?? new VozDatos[0])
            {
                // The id is copied into a local before the yield, so the callback stores the clip
                // under this entry's id.
                string id = d.id; yield return CargarClip(d.archivo, false, c => voces[id] = c);
            }
            if (!string.IsNullOrEmpty(datos.musica))
            {
                // Music is kept compressed in memory. A failed load never calls the callback, so
                // the clip keeps its previous value and Play is skipped while it is null.
                yield return CargarClip(datos.musica, true, c => musica.clip = c);
                if (musica.clip != null) musica.Play();
            }
        }

        /// <summary>
        /// Resolves the path against Archivos.Raiz and always requests OGG Vorbis. The callback
        /// runs only on success; on failure it logs a warning and ends without calling it.
        /// </summary>
        private static IEnumerator CargarClip(string relativo, bool comprimido, Action<AudioClip> listo)
        {
            string ruta = Path.Combine(Archivos.Raiz, relativo);
            // A path that already carries a scheme is used as it is; a plain file path is turned
            // into a file URI.
            string url = ruta.Contains("://") ? ruta : new Uri(ruta).AbsoluteUri;
            using (UnityWebRequest w = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.OGGVORBIS))
            {
                ((DownloadHandlerAudioClip)w.downloadHandler).compressed = comprimido;
                yield return w.SendWebRequest();
                if (w.result != UnityWebRequest.Result.Success)
                { Debug.LogWarning("[Paseo] No se pudo cargar el audio " + relativo + ": " + w.error); yield break; }
                AudioClip c = DownloadHandlerAudioClip.GetContent(w);
                // Naming the clip after its relative path lets logs and Resumen-style output
                // identify it.
                c.name = relativo;
                listo(c);
            }
        }

        // ---------------- Las voces grabadas ----

        private readonly System.Collections.Generic.Dictionary<string, AudioClip> voces = new System.Collections.Generic.Dictionary<string, AudioClip>();
        private AudioSource musica, voz;
        private const float VolumenMusica = 0.2f, VolumenMusicaConVoz = 0.06f, VolumenAmbiente = 0.2f;

        /// <summary>Reproduce la voz grabada de una aparición; si no hay grabación, no suena nada.</summary>
        public void Anunciar(string id)
        {
            // An unknown id, or one whose file failed to load, returns silently.
            if (!voces.TryGetValue(id, out AudioClip clip)) return;
            // Stop first so a new voice cuts off the one playing instead of overlapping it.
            voz.Stop(); voz.clip = clip; voz.Play();
            Debug.Log("[Paseo] voz: " + id);
        }

        private void Update()
        {
            // Mientras suena una voz, la música baja poco a poco para dejarla oír, y luego vuelve a subir.
            float objetivo = voz != null && voz.isPlaying ? VolumenMusicaConVoz : VolumenMusica;
            // Moves at most 0.4 volume per second: ducking from 0.2 to 0.06 takes 0.14/0.4 = 0.35
            // s, and recovering takes the same.
            if (musica != null) musica.volume = Mathf.MoveTowards(musica.volume, objetivo, Time.deltaTime * 0.4f);
        }

        /// <summary>
        /// Runs forever on its own seed (77), independent of azar. The first pass waits 12 s, then
        /// each crossing waits 25 to 60 s.
        /// </summary>
        private IEnumerator Pasos()
        {
            System.Random r = new System.Random(77);
            yield return new WaitForSeconds(12f);
            while (true)
            {
                yield return new WaitForSeconds(25f + (float)r.NextDouble() * 35f);
                // The listener is looked up every pass, so a camera swap is followed. With no
                // listener the pass is skipped, and the wait comes first again.
                AudioListener oreja = UnityEngine.Object.FindAnyObjectByType<AudioListener>();
                if (oreja == null) continue;
                float ang = (float)(r.NextDouble() * Mathf.PI * 2);
                // The walk is centred 5 to 9 m from the listener, in a random horizontal
                // direction.
                Vector3 centro = oreja.transform.position + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * (5f + (float)r.NextDouble() * 4f);
                // Rotates that radial direction by 70 to 110 degrees about Y, so the walker passes
                // roughly sideways across the listener rather than toward them.
                Vector3 rumbo = Quaternion.Euler(0, 90f + (float)r.NextDouble() * 40f - 20f, 0) * new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang));
                // 7 to 13 steps, with a base interval of 0.42 to 0.54 s.
                int pasos = 7 + r.Next(7); float paso = 0.42f + (float)r.NextDouble() * 0.12f;
                for (int k = 0; k < pasos; k++)
                {
                    // Steps are 0.7 m apart and centred on centro; with 8 steps the offsets run
                    // from -2.8 m to +2.1 m. Height is fixed at 0.1.
                    Vector3 c = centro + rumbo * ((k - pasos * 0.5f) * 0.7f); c.y = 0.1f;
                    // Index (k or k+1) mod 3 varies the variant per step. Volume is 0.55 to 0.75,
                    // and each step gets its own temporary positioned source.
                    AudioSource.PlayClipAtPoint(tacones[(k + r.Next(2)) % tacones.Length], c, 0.55f + (float)r.NextDouble() * 0.2f);
                    // Each interval is jittered by ±6% so the gait is not mechanical.
                    yield return new WaitForSeconds(paso * (0.94f + (float)r.NextDouble() * 0.12f));
                }
            }
        }
        public void SonarCaida(Vector3 donde) => AudioSource.PlayClipAtPoint(caida, donde, 0.8f);
        // La risita, en el sitio.
        public void SonarRisita(Vector3 donde) => AudioSource.PlayClipAtPoint(risita, donde, 1f);
        /// <summary>Prepara en el objeto dado una fuente con el traqueteo en bucle, sin arrancarla, y la devuelve.</summary>
        public AudioSource Traqueteo(Transform donde)
        {
            // Each call adds another source to the object. Spatial blend 0.6 keeps the sound
            // partly 2D, so it stays audible at a distance.
            AudioSource fuente = donde.gameObject.AddComponent<AudioSource>();
            fuente.clip = traqueteo; fuente.loop = true; fuente.spatialBlend = 0.6f; fuente.volume = 0.45f; fuente.playOnAwake = false;
            return fuente;
        }
        public void SonarLlegada(Vector3 donde)
        {
            AudioSource.PlayClipAtPoint(llegada, donde, 0.9f);
        }

        /// <summary>El estandarte que crepita nada más estar encendido, en su sitio.</summary>
        public void Flamear(Transform estandarte)
        {
            // Every call adds a new fully 3D source: full volume within 1.5 m, falling linearly to
            // silence at 14 m.
            AudioSource a = estandarte.gameObject.AddComponent<AudioSource>();
            a.clip = tela; a.loop = true; a.spatialBlend = 1f; a.rolloffMode = AudioRolloffMode.Linear;
            a.minDistance = 1.5f; a.maxDistance = 14f; a.volume = 0.35f;
            // A random start point keeps several banners from crackling in step with each other;
            // it also consumes azar.
            a.time = (float)azar.NextDouble() * tela.length;
            a.Play();
        }

        // ---------------- Síntesis ------------------

        private static AudioClip Clip(string nombre, float[] datos)
        {
            // Mono and not streamed; the clip length is the sample count divided by Frecuencia.
            AudioClip c = AudioClip.Create(nombre, datos.Length, 1, Frecuencia, false);
            c.SetData(datos, 0);
            return c;
        }

        /// <summary>El último fundido para que el bucle no chasquee (ambiente y tela las oye el jugador de continuo).</summary>
        private static float[] Cerrar(float[] largo, int n)
        {
            // Expects largo to hold n loop samples followed by len extra samples, with len no
            // greater than n. The output's first len samples cross-fade from largo[n+i] into
            // largo[i]. At i = 0 the output equals largo[n], the sample that follows largo[n-1],
            // so the loop wraps without a jump.
            int len = largo.Length - n;
            float[] c = new float[n];
            for (int i = 0; i < n; i++)
            {
                float f = i < len ? (float)i / len : 1;
                c[i] = i < len ? largo[i] * f + largo[n + i] * (1 - f) : largo[i];
            }
            return c;
        }

        /// <summary>Viento con cortinas lentas y, de vez en cuando, un grupo de cigarras que cantan y se apagan.</summary>
        private AudioClip Ambiente()
        {
            // 24 s of loop plus 0.5 s of extra tail for Cerrar (11025 samples of cross-fade).
            int n = Frecuencia * 24, total = n + Frecuencia / 2;
            float[] d = new float[total];
            float v = 0;
            for (int i = 0; i < d.Length; i++)
            {
                float t = (float)i / Frecuencia;
                // Adds a small random step, then shrinks toward zero, giving a smooth low rumbling
                // noise that cannot drift away.
                v = (v + 0.02f * ((float)azar.NextDouble() * 2 - 1)) / 1.02f;
                // Swells with periods of 12 s and 4.8 s, both dividing 24 s, so the envelope has
                // the same value at both ends of the loop. It ranges from 0.1 to 1.0.
                float cortina = 0.55f + 0.3f * Mathf.Sin(t * 2 * Mathf.PI / 12) + 0.15f * Mathf.Sin(t * 2 * Mathf.PI / 4.8f + 1);
                d[i] = v * 3.2f * cortina;
            }
            // Cigarras: chirridos modulados que entran y se van, por síntesis, sin muestreos.
            for (int c = 0; c < 11; c++)
            {
                // Eleven colonies. Each starts at least 2 s before the loop end, with 2 to 5
                // chirps.
                int t0 = azar.Next(0, n - Frecuencia * 2); int cuantas = 2 + azar.Next(4);
                // Base pitch 2600 to 4400 Hz. Each chirp glides to 0.75 to 1.35 times that pitch,
                // so it may fall or rise.
                float tono = 2600f + (float)azar.NextDouble() * 1800f; float beat = 0.75f + (float)azar.NextDouble() * 0.6f;
                for (int b = 0; b < cuantas; b++)
                {
                    // Chirp length 0.06 to 0.13 s, with onsets 0.14 s apart (3087 samples).
                    int L = (int)(Frecuencia * (0.06f + (float)azar.NextDouble() * 0.07f)), o = t0 + b * Frecuencia * 7 / 50;
                    float fase = 0f;
                    // Stops at n, so chirps never reach the tail that Cerrar blends back into the
                    // start.
                    for (int i = 0; i < L && o + i < n; i++)
                    {
                        // Accumulating phase, rather than multiplying frequency by time, keeps the
                        // gliding pitch free of jumps. The sine window brings each chirp in and
                        // out at zero.
                        float x = (float)i / L; float f = tono * Mathf.Lerp(1f, beat, x); fase += 2f * Mathf.PI * f / Frecuencia;
                        d[o + i] += 0.05f * Mathf.Sin(Mathf.PI * x) * Mathf.Sin(fase);
                    }
                }
            }
            return Clip("ambiente", Cerrar(d, n));
        }

        /// <summary>Tres repiques de bronce con sus armónicos, uno tras otro.</summary>
        private AudioClip Campana()
        {
            // 1.8 s clip. Three strikes start 0.17 s apart, and each rings until the end of the
            // clip.
            int n = Frecuencia * 9 / 5;
            float[] d = new float[n];
            // Each strike has partials at 1, 2.76 and 5.4 times its pitch. They are weighted 1,
            // 1/2 and 1/3, and decay with time constants of 0.7, 0.32 and 0.14 s, so the upper
            // partials fade first.
            float[] notas = { 1046.5f, 1318.5f, 1568 }, ratios = { 1f, 2.76f, 5.4f }, decaimiento = { 0.7f, 0.32f, 0.14f };
            for (int r = 0; r < notas.Length; r++)
            {
                int empieza = (int)(Frecuencia * 0.17f * r);
                for (int i = empieza; i < n; i++)
                {
                    float t = (i - empieza) / (float)Frecuencia;
                    for (int a = 0; a < ratios.Length; a++)
                        d[i] += 0.12f / (a + 1) * Mathf.Exp(-t / decaimiento[a]) * Mathf.Sin(2 * Mathf.PI * notas[r] * ratios[a] * t);
                }
            }
            return Clip("campana", d);
        }

        /// <summary>Clic de cerradura metálico y corto.</summary>
        private AudioClip Clic()
        {
            // 0.05 s of a 1700 Hz tone with a 6 ms decay; by the end it is about e^-8 of its
            // start.
            int n = 1102;
            float[] d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Frecuencia;
                d[i] = 0.4f * Mathf.Exp(-t / 0.006f) * Mathf.Sin(2 * Mathf.PI * 1700 * t);
            }
            return Clip("clic", d);
        }

        /// <summary>Tela sobre la mesa: un soplo de ruido que sube y se apaga.</summary>
        private AudioClip Vuelta()
        {
            // 0.45 s. The one-pole low-pass coefficient follows a sine arch from 0.04 to 0.35, so
            // the noise is brightest and loudest at mid-clip.
            int n = 9922;
            float[] d = new float[n];
            float z = 0;
            for (int i = 0; i < n; i++)
            {
                float t = (float)i / n;
                float cutoff = Mathf.Lerp(0.04f, 0.35f, Mathf.Sin(t * Mathf.PI));
                z += cutoff * ((float)azar.NextDouble() * 2 - 1 - z);
                d[i] = 0.5f * Mathf.Sin(t * Mathf.PI) * z;
            }
            return Clip("vuelta", d);
        }

        /// <summary>Llegada: un tono grave que sube, salpicado de campanitas agudas.</summary>
        private AudioClip Llegada()
        {
            // 2.2 s of a low tone whose pitch term grows from 196 Hz, under a sine-arch envelope.
            int n = (int)(Frecuencia * 2.2f);
            float[] d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Frecuencia;
                float env = (float)i / n;
                d[i] = 0.12f * Mathf.Sin(Mathf.PI * env) * Mathf.Sin(2 * Mathf.PI * (196 + 60 * env) * t);
            }
            for (int k = 0; k < 18; k++)
            {
                // Eighteen chime onsets, evenly spread over the first 75% of the clip. Each has a
                // random pitch of 1500 to 4000 Hz and a 0.25 s decay.
                int o = (int)(n * 0.75f * k / 18);
                float f = 1500 + (float)azar.NextDouble() * 2500;
                for (int i = o; i < n; i++)
                {
                    float t = (i - o) / (float)Frecuencia;
                    d[i] += 0.035f * Mathf.Exp(-t / 0.25f) * Mathf.Sin(2 * Mathf.PI * f * t);
                }
            }
            return Clip("llegada", d);
        }

        /// <summary>Tela al viento metida en grano blanco: un mantel secándose o un estandarte bajo la brisa.</summary>
        private AudioClip Tela()
        {
            // 3 s of loop plus 0.25 s of tail for the Cerrar cross-fade.
            int n = (int)(Frecuencia * 3f), total = n + Frecuencia / 4;
            float[] d = new float[total];
            float z = 0;
            for (int i = 0; i < d.Length; i++)
            {
                float t = i / (float)Frecuencia;
                z += 0.12f * ((float)azar.NextDouble() * 2 - 1 - z);
                // Cubing the product of two slow sines turns it into separated gusts; the 0.15
                // floor keeps a rustle between them.
                float hinchazon = Mathf.Pow(Mathf.Abs(Mathf.Sin(t * Mathf.PI * 2.6f) * Mathf.Sin(t * Mathf.PI * 0.9f + 0.7f)), 3);
                d[i] = 0.7f * z * (0.15f + hinchazon);
            }
            return Clip("tela", Cerrar(d, n));
        }

        /// <summary>Encaje de puzle: madera tocando madera, con un golpe de ruido al principio.</summary>
        private AudioClip Encaje()
        {
            // 0.18 s: damped 420 Hz and 1270 Hz tones, plus 55 samples (about 2.5 ms) of noise at
            // the onset.
            int n = 3969;
            float[] d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Frecuencia;
                d[i] = 0.35f * Mathf.Exp(-t / 0.03f) * Mathf.Sin(2 * Mathf.PI * 420 * t)
                     + 0.18f * Mathf.Exp(-t / 0.012f) * Mathf.Sin(2 * Mathf.PI * 1270 * t)
                     + (i < 55 ? 0.3f * ((float)azar.NextDouble() * 2 - 1) : 0);
            }
            return Clip("encaje", d);
        }

        /// <summary>Notas en campanilla, una tras otra, con un armónico que les da cuerpo de metal.</summary>
        private static AudioClip Notas(string nombre, float[] notas, float separacion, float largo, float volumen)
        {
            // Length is the ring plus one gap per note. For example, premio gives 0.6 + 5 × 0.085
            // = 1.025 s, which is 22601 samples. Notes overlap as they ring. This method does not
            // touch azar, so it does not shift the other clips.
            int n = (int)(Frecuencia * (largo + separacion * notas.Length));
            float[] d = new float[n];
            for (int k = 0; k < notas.Length; k++)
            {
                int o = (int)(Frecuencia * separacion * k);
                for (int i = o; i < n; i++)
                {
                    float t = (i - o) / (float)Frecuencia;
                    // 4 ms linear attack, then exponential decay with a time constant of 0.45 ×
                    // largo.
                    float env = Mathf.Min(1, t / 0.004f) * Mathf.Exp(-t / (largo * 0.45f));
                    // The partial at 2.01 times the pitch is a slightly detuned octave at 0.3
                    // amplitude.
                    d[i] += volumen * env * (Mathf.Sin(2 * Mathf.PI * notas[k] * t) + 0.3f * Mathf.Sin(2 * Mathf.PI * notas[k] * 2.01f * t));
                }
            }
            return Clip(nombre, d);
        }

        /// <summary>Risita de cuatro chirridos que van bajando de tono.</summary>
        private AudioClip Risita()
        {
            int n = (int)(Frecuencia * 0.6f); float[] d = new float[n];
            for (int r = 0; r < 4; r++)
            {
                // Chirps start every 0.12 s and each lasts 0.07 s. Base pitches come out as 1500,
                // 1620, 1380 and 1500 Hz.
                int o = (int)(Frecuencia * 0.12f * r), L = (int)(Frecuencia * 0.07f); float f0 = 1500 + 180 * (r % 2) - 60 * r, fase = 0;
                for (int i = 0; i < L && o + i < n; i++)
                {
                    float x = (float)i / L, t = i / (float)Frecuencia;
                    // The pitch bows up to 25% in the middle of each chirp, plus a ±40 Hz wobble
                    // at 30 Hz.
                    float f = f0 * (1 + 0.25f * Mathf.Sin(Mathf.PI * x)) + 40 * Mathf.Sin(2 * Mathf.PI * 30 * t);
                    fase += 2 * Mathf.PI * f / Frecuencia;
                    d[o + i] += 0.3f * Mathf.Sin(Mathf.PI * x) * (Mathf.Sin(fase) + 0.25f * Mathf.Sin(2 * fase));
                }
            }
            return Clip("risita", d);
        }

        /// <summary>Obturador de cámara: dos chasquidos secos y un roce de fondo.</summary>
        private AudioClip Obturador()
        {
            // 0.16 s clip.
            int n = 3528; float[] d = new float[n]; float z = 0;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Frecuencia;
                z += 0.3f * ((float)azar.NextDouble() * 2 - 1 - z);
                // Two 4 ms noise snaps, at 0 s and at 0.08 s. The step factor keeps the second one
                // silent before 0.08 s.
                float chasquido = Mathf.Exp(-t / 0.004f) + Mathf.Exp(-Mathf.Max(0, t - 0.08f) / 0.004f) * (t > 0.08f ? 1 : 0);
                d[i] = 0.6f * chasquido * ((float)azar.NextDouble() * 2 - 1) + 0.25f * z * Mathf.Exp(-t / 0.05f);
            }
            return Clip("obturador", d);
        }

        /// <summary>La llama que se pega: un rugido que crece de golpe y se apaga, con chasquidos sueltos.</summary>
        private AudioClip Fuego()
        {
            // About 2.1 s. Here t is normalized from 0 to 1 over the clip, not measured in
            // seconds.
            int n = 46304; float[] d = new float[n]; float z = 0, lento = 0;
            for (int i = 0; i < n; i++)
            {
                // Reaches full level at 8% of the clip, then decays as (1 - t)^1.6 to zero at the
                // end.
                float t = (float)i / n, env = Mathf.Min(1, t / 0.08f) * Mathf.Pow(1 - t, 1.6f), r = (float)azar.NextDouble() * 2 - 1;
                // Two low-passed copies of the same noise. The coefficient of lento falls from
                // 0.25 to 0.08, so the roar darkens as it dies.
                z += 0.035f * (r - z); lento += Mathf.Lerp(0.25f, 0.08f, t) * (r - lento);
                d[i] = env * (1.6f * z + 0.35f * lento);
                // A crackle on about 0.16% of samples, roughly 35 per second; its sign follows the
                // noise sample.
                if (azar.NextDouble() < 0.0016) d[i] += 0.35f * env * (r > 0 ? 1 : -1);
            }
            return Clip("fuego", d);
        }

        /// <summary>Pieza al suelo: golpe seco y grave con un poco de ruido.</summary>
        private AudioClip Caida()
        {
            // 0.3 s: a 110 Hz thud with a 35 ms decay over low-passed noise with an 80 ms decay.
            int n = 6615;
            float[] d = new float[n];
            float z = 0;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Frecuencia;
                z += 0.2f * ((float)azar.NextDouble() * 2 - 1 - z);
                d[i] = 0.45f * Mathf.Exp(-t / 0.035f) * Mathf.Sin(2 * Mathf.PI * 110 * t)
                     + 0.3f * Mathf.Exp(-t / 0.08f) * z;
            }
            return Clip("caida", d);
        }

        /// <summary>El «¡bzz!» de error: un zumbido que se corta y se repite durante un segundo.</summary>
        private AudioClip Zumbido()
        {
            int n = Frecuencia;
            float[] d = new float[n];
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Frecuencia;
                // The cycle is 0.33 s, sounding for 0.22 s of it: three full buzzes, with a fourth
                // that would begin at 0.99 s.
                float ciclo = Mathf.Repeat(t, 0.33f), on = ciclo < 0.22f ? 1 : 0;
                // A 165 Hz square wave plus a 330 Hz sine.
                float buzz = Mathf.Sign(Mathf.Sin(2 * Mathf.PI * 165 * t)) * 0.5f + Mathf.Sin(2 * Mathf.PI * 330 * t) * 0.3f;
                // A linear fade over the last 1/20 s (1102 samples) ends the clip at zero, which
                // mutes the start of the fourth buzz.
                d[i] = 0.32f * on * buzz * Mathf.Min(1, (n - i) / (Frecuencia / 20f));
            }
            return Clip("zumbido", d);
        }

        /// <summary>Un taconazo sobre el suelo, en varias variantes, para los pasos que cruzan cerca.</summary>
        private AudioClip Taco(int variante)
        {
            // 0.16 s. The variant (0 to 2) raises the click pitch by 170 Hz and the body pitch by
            // 15 Hz per step.
            int n = (int)(Frecuencia * 0.16f);
            float[] d = new float[n];
            float tono = 2300 + variante * 170, z = 0;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Frecuencia;
                float ruido = (float)azar.NextDouble() * 2 - 1; z += 0.6f * (ruido - z);
                // Noise minus its low-passed copy leaves only the high part, for a 2.5 ms snap,
                // followed by a ringing click tone and a low body.
                d[i] = 0.5f * Mathf.Exp(-t / 0.0025f) * (ruido - z) + 0.32f * Mathf.Exp(-t / 0.018f) * Mathf.Sin(2 * Mathf.PI * tono * t)
                     + 0.25f * Mathf.Exp(-t / 0.03f) * Mathf.Sin(2 * Mathf.PI * (160 + variante * 15) * t);
            }
            return Clip("taco-" + variante, d);
        }

        /// <summary>La puerta vieja de madera: un chirrido que sube de tono y acaba en un golpe seco.</summary>
        private AudioClip CrujidoPuerta()
        {
            // 1.4 s. Pitch rises from 70 to 160 Hz with a ±12 Hz wobble at 37 rad/s.
            int n = (int)(Frecuencia * 1.4f);
            float[] d = new float[n];
            float fase = 0;
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)Frecuencia, env = (float)i / n;
                float f = 70 + 90 * env + 12 * Mathf.Sin(t * 37);
                fase += 2 * Mathf.PI * f / Frecuencia;
                // The wave is high for 0.6 rad of each 2π cycle and slightly low otherwise; these
                // narrow pulses give the creak.
                float sierra = Mathf.Repeat(fase, 2 * Mathf.PI) < 0.6f ? 1f : -0.15f;
                // The arch reaches zero when env hits 0.8 (1.12 s) and stays there, so the creak
                // stops before the thump.
                d[i] = 0.18f * Mathf.Sin(Mathf.PI * Mathf.Min(1, env * 1.25f)) * sierra * (0.6f + 0.4f * Mathf.Sin(t * 13));
                // Y el golpe final, seco y grave: la tranca echada.
                float g = t - 1.25f;
                // The thump starts at 1.25 s: a 300 Hz tone decaying over 30 ms.
                if (g > 0) d[i] += 0.35f * Mathf.Exp(-g / 0.03f) * Mathf.Sin(2 * Mathf.PI * 300 * g);
            }
            return Clip("puerta", d);
        }

        /// <summary>Sonajero: muchos golpecitos agudos y breves, más juntos al principio.</summary>
        private AudioClip Sonajero()
        {
            // 0.6 s holding 70 ticks. Onsets fall within the first 85% of the clip.
            int n = (int)(Frecuencia * 0.6f);
            float[] d = new float[n];
            for (int i = 0; i < 70; i++)
            {
                int o = (int)(n * 0.85f * Mathf.Pow((float)azar.NextDouble(), 0.8f));
                float f = 3500 + (float)azar.NextDouble() * 3000;
                // Each tick lasts 147 samples (about 6.7 ms) at 3500 to 6500 Hz, decaying over 1.5
                // ms; ticks are cut off at the clip end.
                for (int t = 0; t < Frecuencia / 150 && o + t < n; t++)
                {
                    float s = t / (float)Frecuencia;
                    d[o + t] += 0.12f * Mathf.Exp(-s / 0.0015f) * Mathf.Sin(2 * Mathf.PI * f * s);
                }
            }
            return Clip("sonajero", d);
        }

        /// <summary>Traqueteo: golpecitos secos a intervalos regulares, de tono algo cambiante, durante un segundo.</summary>
        private AudioClip Traqueteo()
        {
            // One second holding 22 ticks about 45 ms apart. The spacing 22050/22 truncates to
            // 1002 samples, so the gap across the loop point is nearly the same.
            int n = Frecuencia, granos = 22;
            float[] d = new float[n];
            for (int k = 0; k < granos; k++)
            {
                int o = k * n / granos;
                float f = 900 + (float)azar.NextDouble() * 300;
                // Each tick lasts 367 samples (about 17 ms) at 900 to 1200 Hz, with a 3.5 ms
                // decay.
                for (int i = 0; i < Frecuencia / 60 && o + i < n; i++)
                {
                    float t = i / (float)Frecuencia;
                    d[o + i] += 0.3f * Mathf.Exp(-t / 0.0035f) * Mathf.Sin(2 * Mathf.PI * f * t);
                }
            }
            return Clip("traqueteo", d);
        }
    }
}
