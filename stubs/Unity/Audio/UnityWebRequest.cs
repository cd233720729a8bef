// Stand-in of Unity's UnityWebRequest (UnityEngine.Networking): not the engine, only what src/ calls.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// A request that only knows file:// addresses, read from disk when sent. Any other scheme, or a
    /// file that cannot be read, ends with a non-success result and an error text.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            DataProcessingError,
        }

        private readonly string url;

        internal UnityWebRequest(string url, DownloadHandler manejador)
        {
            this.url = url;
            downloadHandler = manejador;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        public DownloadHandler downloadHandler { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        /// <summary>Reads the file at once; the returned operation is already done when the caller yields it.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                Uri uri = new Uri(url);
                if (!uri.IsFile) throw new NotSupportedException("Unsupported protocol: " + uri.Scheme + " (only file:// is read here)");
                error = downloadHandler.Recibir(File.ReadAllBytes(uri.LocalPath), uri.LocalPath);
                result = error == null ? Result.Success : Result.DataProcessingError;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError; error = "Cannot read " + url + ": " + e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    /// <summary>The operation a sent request gives back; the request has finished when it is given.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }

    /// <summary>Keeps the bytes received.</summary>
    public class DownloadHandler
    {
        internal DownloadHandler() { }

        public byte[] data { get; private set; }

        /// <summary>Takes the bytes read; returns an error text when they cannot be processed, null otherwise.</summary>
        internal virtual string Recibir(byte[] datos, string ruta)
        {
            data = datos;
            return null;
        }
    }
}
