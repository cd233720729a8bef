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
            new UnityWebRequest(uri, new DownloadHandlerAudioClip());
    }

    /// <summary>Decodes the bytes received into an AudioClip with NVorbis: interleaved float samples.</summary>
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private AudioClip clipListo;

        internal DownloadHandlerAudioClip() { }

        /// <summary>Kept, without effect: the samples are always decoded in full.</summary>
        public bool compressed { get; set; }

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clipListo;

        internal override string Recibir(byte[] datos, string ruta)
        {
            try
            {
                using var lector = new VorbisReader(new MemoryStream(datos), true);
                var todas = new List<float>();
                float[] bloque = new float[4096 * lector.Channels];
                int leidas;
                while ((leidas = lector.ReadSamples(bloque, 0, bloque.Length)) > 0)
                    todas.AddRange(bloque.AsSpan(0, leidas));
                clipListo = AudioClip.Desde(Path.GetFileNameWithoutExtension(ruta), todas.ToArray(), lector.Channels, lector.SampleRate);
                return null;
            }
            catch (Exception e)
            {
                return "Cannot decode OGG Vorbis " + ruta + ": " + e.Message;
            }
        }
    }
}
