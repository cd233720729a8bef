// Stand-in of Unity's UnityWebRequestMultimedia and DownloadHandlerAudioClip: not the engine, only what src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using NVorbis;

namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        /// <summary>A request whose download handler decodes the file into an AudioClip (OGG Vorbis only).</summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
    }

    /// <summary>Decodes the bytes received into an AudioClip with NVorbis: interleaved float samples.</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly AudioType tipo;
        private AudioClip clipListo;

        internal DownloadHandlerAudioClip(string uri, AudioType audioType) { tipo = audioType; }

        /// <summary>Kept, without effect: the samples are always decoded in full.</summary>
        public bool compressed { get; set; }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            if (www == null) throw new ArgumentNullException(nameof(www));
            if (www.downloadHandler is not DownloadHandlerAudioClip h)
                throw new InvalidOperationException("The UnityWebRequest has no DownloadHandlerAudioClip");
            return h.clipListo;
        }

        internal override string Recibir(byte[] datos, string ruta)
        {
            base.Recibir(datos, ruta);
            if (tipo != AudioType.OGGVORBIS) return "Unsupported audio type " + tipo + " (only OGGVORBIS is decoded here)";
            try
            {
                using var lector = new VorbisReader(new MemoryStream(datos), true);
                int canales = lector.Channels;
                var todas = new List<float>((int)Math.Clamp(lector.TotalSamples * canales, 0, 1 << 26));
                float[] bloque = new float[4096 * canales];
                int leidas;
                while ((leidas = lector.ReadSamples(bloque, 0, bloque.Length)) > 0)
                    for (int i = 0; i < leidas; i++) todas.Add(bloque[i]);
                if (canales <= 0 || todas.Count < canales) return "The OGG file holds no samples: " + ruta;
                clipListo = AudioClip.Desde(Path.GetFileNameWithoutExtension(ruta), todas.ToArray(), canales, lector.SampleRate);
                return null;
            }
            catch (Exception e)
            {
                return "Cannot decode OGG Vorbis " + ruta + ": " + e.Message;
            }
        }
    }
}
