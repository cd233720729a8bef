// Stand-in of Unity's AudioClip and AudioType: not the engine, only what src/ calls.
using System;

namespace UnityEngine
{
    /// <summary>Samples held in memory, interleaved by channel. Nothing is ever played aloud.</summary>
    public sealed class AudioClip : Object
    {
        internal float[] muestras = new float[0];

        private AudioClip() { }

        /// <summary>Samples per channel.</summary>
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Length in seconds: samples per channel over the frequency.</summary>
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return Desde(name, new float[lengthSamples * channels], channels, frequency);
        }

        /// <summary>Builds a clip around interleaved samples already decoded (the web request uses it).</summary>
        internal static AudioClip Desde(string nombre, float[] intercaladas, int canales, int frecuencia)
        {
            return new AudioClip
            {
                name = nombre ?? "",
                muestras = intercaladas,
                channels = canales,
                frequency = frecuencia,
                samples = intercaladas.Length / canales,
            };
        }

        /// <summary>Copies interleaved samples in from the given sample (per channel) onwards; what does not fit is left out.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (offsetSamples < 0 || offsetSamples >= samples) throw new ArgumentException("offsetSamples out of range");
            int desde = offsetSamples * channels;
            int n = Math.Min(data.Length, muestras.Length - desde);
            Array.Copy(data, 0, muestras, desde, n);
            return true;
        }
    }

    /// <summary>The kinds of audio file a web request can be asked to decode; only OGG Vorbis is decoded here.</summary>
    public enum AudioType
    {
        UNKNOWN = 0,
        OGGVORBIS = 14,
    }
}
