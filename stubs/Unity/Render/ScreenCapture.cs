// Stand-in of Unity's ScreenCapture: not the engine. Nothing is drawn, so the screenshot is a
// blank (opaque black) PNG of the Screen size, encoded by StbImageWriteSharp.
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        /// <summary>The blank PNG, encoded once: every capture is the same file.</summary>
        static byte[] png;

        public static void CaptureScreenshot(string filename)
        {
            if (png == null)
            {
                var datos = new byte[Screen.width * Screen.height * 4];
                for (int i = 3; i < datos.Length; i += 4) datos[i] = 255;
                using var memoria = new MemoryStream();
                new ImageWriter().WritePng(datos, Screen.width, Screen.height, ColorComponents.RedGreenBlueAlpha, memoria);
                png = memoria.ToArray();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            File.WriteAllBytes(filename, png);
        }
    }
}
