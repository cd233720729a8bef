// Stand-in of Unity's Texture, Texture2D and ImageConversion: not the engine, only what src/ calls.
// Pixels are kept as RGBA bytes, rows bottom-up as Unity gives them; decoding is StbImageSharp's.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width => 0;
        public virtual int height => 0;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        int ancho, alto;
        internal Color32[] pixeles;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Redimensionar(width, height);

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, textureFormat, mipChain) { }

        public override int width => ancho;
        public override int height => alto;

        static Texture2D blanca;

        /// A white 4x4, the same object until it is destroyed.
        public static Texture2D whiteTexture
        {
            get
            {
                if (blanca == null)
                {
                    blanca = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "white" };
                    Array.Fill(blanca.pixeles, new Color32(255, 255, 255, 255));
                }
                return blanca;
            }
        }

        internal void Redimensionar(int w, int h)
        {
            ancho = w; alto = h;
            pixeles = new Color32[w * h];
        }

        /// Rows bottom-up: index y * width + x.
        public Color32[] GetPixels32() => (Color32[])pixeles.Clone();

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixeles, pixeles.Length);

        public void SetPixel(int x, int y, Color color) => pixeles[y * ancho + x] = color;

        // Pixels are already where they are read from: nothing to upload.
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        /// Decodes PNG or JPEG into RGBA, resizes the texture to the image and stores its rows
        /// bottom-up. False (texture untouched) when the data cannot be decoded.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            int w = img.Width, h = img.Height;
            tex.Redimensionar(w, h);
            var px = tex.pixeles;
            var d = img.Data;
            for (int y = 0; y < h; y++)
            {
                int fila = (h - 1 - y) * w * 4; // the decoder gives rows top-down
                for (int x = 0; x < w; x++)
                {
                    int i = fila + x * 4;
                    px[y * w + x] = new Color32(d[i], d[i + 1], d[i + 2], d[i + 3]);
                }
            }
            return true;
        }
    }
}
