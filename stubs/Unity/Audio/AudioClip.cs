// Stand-in of Unity's AudioClip and AudioType: not the engine, only what src/ calls.
using System;

namespace UnityEngine
{
    /// <summary>Samples held in memory, interleaved by channel. Nothing is ever played aloud.</summary>
    public sealed class AudioClip : Object
    {
        private float[] muestras;
        private int canales, frecuencia;

        private AudioClip() { }

        /// <summary>Length in seconds: samples per channel over the frequency.</summary>
        public float length => muestras.Length / canales / (float)frecuencia;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            Desde(name, new float[lengthSamples * channels], channels, frequency);

        /// <summary>Builds a clip around interleaved samples already decoded (the web request uses it).</summary>
        internal static AudioClip Desde(string nombre, float[] intercaladas, int canales, int frecuencia) =>
            new AudioClip { name = nombre, muestras = intercaladas, canales = canales, frecuencia = frecuencia };

        /// <summary>Copies interleaved samples in from the given sample (per channel) onwards; what does not fit is left out.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int desde = offsetSamples * canales;
            Array.Copy(data, 0, muestras, desde, Math.Min(data.Length, muestras.Length - desde));
            return true;
        }
    }

    /// <summary>The kinds of audio file a web request can be asked to decode; only OGG Vorbis is decoded here.</summary>
    public enum AudioType
    {
        OGGVORBIS = 14,
    }
}
