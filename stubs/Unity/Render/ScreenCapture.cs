// Stand-in of Unity's ScreenCapture: not the engine. Nothing is drawn, so the screenshot is a
// blank (opaque black) PNG of the Screen size, encoded by StbImageWriteSharp.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            int w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
            var datos = new byte[w * h * 4];
            for (int i = 3; i < datos.Length; i += 4) datos[i] = 255;
            var ruta = Path.GetFullPath(filename);
            var carpeta = Path.GetDirectoryName(ruta);
            if (!string.IsNullOrEmpty(carpeta)) Directory.CreateDirectory(carpeta);
            using var archivo = File.Create(ruta);
            new ImageWriter().WritePng(datos, w, h, ColorComponents.RedGreenBlueAlpha, archivo);
        }
    }
}
