// Stand-in of Unity's AudioSource and AudioRolloffMode: not the engine, only what src/ calls.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Linear,
    }

    /// <summary>
    /// Plays nothing aloud (a device stand-in), but keeps the playback position in game time
    /// (Time.time): isPlaying and time follow the clip's length and loop.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        /// <summary>Play was called and Stop not since (a clip without loop may have ended meanwhile).</summary>
        private bool sonando;
        /// <summary>Game time at which the position was last fixed, and the position then, in seconds.</summary>
        private float inicio, desde;
        /// <summary>Game time at which the last one-shot ends.</summary>
        private float finDisparos = float.NegativeInfinity;

        /// <summary>Seconds played since the position was last fixed, plus that position; not wrapped.</summary>
        private float Recorrido => desde + (Time.time - inicio);

        private bool ClipSonando => sonando && clip != null && clip.length > 0f && (loop || Recorrido < clip.length);

        public bool isPlaying => ClipSonando || Time.time < finDisparos;

        /// <summary>Playback position in seconds. Set before Play, playback starts there.</summary>
        public float time
        {
            get
            {
                if (!sonando) return desde;
                if (!ClipSonando) return 0f;
                return loop ? Recorrido % clip.length : Recorrido;
            }
            set
            {
                if (!ClipSonando) sonando = false;
                desde = value; inicio = Time.time;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            // Playing again while started restarts from the beginning; a time set while stopped is kept.
            if (sonando) desde = 0f;
            sonando = true; inicio = Time.time;
        }

        public void Stop()
        {
            sonando = false; desde = 0f;
            finDisparos = float.NegativeInfinity;
        }

        /// <summary>Plays the clip once over whatever the source is playing; it counts in isPlaying until it ends.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            finDisparos = Math.Max(finDisparos, Time.time + clip.length);
        }

        /// <summary>Plays the clip at a point of the world through a temporary object, destroyed once the clip has ended.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource a = go.AddComponent<AudioSource>();
            a.clip = clip; a.spatialBlend = 1f; a.volume = volume;
            a.Play();
            Object.Destroy(go, clip.length);
        }
    }
}
