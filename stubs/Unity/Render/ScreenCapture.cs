// Stand-in of Unity's ScreenCapture: not the engine. Nothing is drawn, so the screenshot is a
// blank (opaque black) PNG of the Screen size, encoded by StbImageWriteSharp.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        /// <summary>The blank PNG last encoded, and its size: every capture of that size is the same file.</summary>
        static byte[] png;
        static int pngW, pngH;

        public static void CaptureScreenshot(string filename)
        {
            int w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
            if (png == null || pngW != w || pngH != h)
            {
                var datos = new byte[w * h * 4];
                for (int i = 3; i < datos.Length; i += 4) datos[i] = 255;
                using var memoria = new MemoryStream();
                new ImageWriter().WritePng(datos, w, h, ColorComponents.RedGreenBlueAlpha, memoria);
                png = memoria.ToArray(); pngW = w; pngH = h;
            }
            var ruta = Path.GetFullPath(filename);
            var carpeta = Path.GetDirectoryName(ruta);
            if (!string.IsNullOrEmpty(carpeta)) Directory.CreateDirectory(carpeta);
            File.WriteAllBytes(ruta, png);
        }
    }
}
