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
            ProtocolError,
            DataProcessingError,
        }

        private readonly string url;
        private UnityWebRequestAsyncOperation operacion;

        internal UnityWebRequest(string url, DownloadHandler manejador)
        {
            this.url = url;
            downloadHandler = manejador;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        public DownloadHandler downloadHandler { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        /// <summary>Reads the file at once; the returned operation is already done when the caller yields it.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operacion != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            operacion = new UnityWebRequestAsyncOperation(this);
            string ruta = RutaLocal(url, out string fallo);
            if (ruta == null) Fallar(Result.ConnectionError, fallo);
            else if (!File.Exists(ruta)) Fallar(Result.ConnectionError, "Cannot connect to destination host: file not found: " + ruta);
            else
            {
                byte[] datos;
                try { datos = File.ReadAllBytes(ruta); }
                catch (Exception e) { Fallar(Result.ConnectionError, "Cannot read file " + ruta + ": " + e.Message); datos = null; }
                if (datos != null)
                {
                    string problema = downloadHandler?.Recibir(datos, ruta);
                    if (problema != null) Fallar(Result.DataProcessingError, problema);
                    else result = Result.Success;
                }
            }
            operacion.Terminar();
            return operacion;
        }

        private void Fallar(Result r, string texto) { result = r; error = texto; }

        /// <summary>The disk path of a file:// address, with its escapes (%20 ...) decoded; null for any other address.</summary>
        private static string RutaLocal(string direccion, out string fallo)
        {
            fallo = null;
            if (string.IsNullOrEmpty(direccion)) { fallo = "Cannot resolve destination host: empty URL"; return null; }
            if (!Uri.TryCreate(direccion, UriKind.Absolute, out Uri uri)) { fallo = "Malformed URL: " + direccion; return null; }
            if (!uri.IsFile) { fallo = "Unsupported protocol: " + uri.Scheme + " (only file:// is read here)"; return null; }
            return uri.LocalPath;
        }

        public void Dispose()
        {
            downloadHandler = null;
        }
    }

    /// <summary>The operation a sent request gives back; it is done when the request has finished.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest pedido) { webRequest = pedido; }

        public UnityWebRequest webRequest { get; }

        internal void Terminar() { isDone = true; }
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
