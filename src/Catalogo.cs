/*
 * Serializable classes whose field names match the JSON keys that JsonUtility fills for the
 * catalogue and the games data. Archivos resolves paths under StreamingAssets/Paseo. It reads them
 * either from disk or through a web request, turns bytes into mipmapped textures with a white
 * fallback, and parses hex colours with a fallback. Arranque chains these calls: it reads with
 * Leer, then decodes with Textura.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Paseo
{
    // Puntos siempre como (x, z): la pendiente del terreno no entra en la geometría
    [Serializable] public class PuntoXZ { public float x, z; }
    /// <summary>
    /// The contour coordinates are kept as one flat float array.
    /// </summary>
    [Serializable] public class Contorno { public float[] p; }

    [Serializable]
    public class PiezaDatos
    {
        public string id, clase, titulo, autor, licencia, coleccion, pagina, detalle;
        public string anio, donante, emojis;
        /// <summary>
        /// Paths relative to the data folder, which Arranque passes to Archivos.Leer.
        /// </summary>
        public string impresion, silueta, dorso, cartela;   // archivos de textura
        public string estandarte, estandarteDorso;          // estandarte, si lo tiene
        public bool animado, nueva;
        /// <summary>
        /// These start at 1 rather than 0.
        /// </summary>
        public int columnas = 1, filas = 1, cuadros = 1;
        public int[] duraciones;                    // ms de cada cuadro
        public float[] caja;                        // [ancho, alto] en metros
        public Contorno[] contornos;
        // Obras nuevas: reinterpretación o collage
        public string historia, lugar, efecto, fondo;
    }

    [Serializable]
    public class ParadaDatos
    {
        public string id, nombre, tema, tipo, color, texto, cartel;
        // Abreviatura para el diario, cuando el nombre de la sala es muy largo
        public string corto;
        public int nudo;
        public float separacion;        // 0 = valor por defecto
        public float radio;
        public PiezaDatos[] piezas;
        /// <summary>
        /// Falls back to the first word of the name, so "Sala de mapas" becomes "Sala". The name
        /// must then be non-null.
        /// </summary>
        public string Corto => string.IsNullOrEmpty(corto) ? nombre.Split(' ')[0] : corto;
        // Una sala en montaje o en remodelación está cerrada
        public bool Cerrada => tipo == "montaje" || tipo == "remodelacion";
        public bool azar;
        // Fotos de ojos que asoman por la pared del pasillo
        public string ojos;
        // Salas en obras: el número que pondrá el cartel y el anuncio de la
        // obra, todo lo que se sabe por ahora
        public int numero;
        /// <summary>
        /// Valla is loaded as the upcoming room's site poster alongside its cartel.
        /// </summary>
        public string valla, asoma;
        // Fotos de los lugares donde nacieron las obras, para el fondo del paseo
        public string[] fragmentos;
    }

    [Serializable]
    public class VozDatos
    {
        public string id;
        public string archivo;          // nombre del ogg en audio/
    }

    [Serializable]
    public class AudioDatos
    {
        public VozDatos[] voces;
        public string musica;           // el piano, en audio/
    }

    [Serializable]
    public class PaseoDatos
    {
        public string titulo;
        public PuntoXZ[] camino;
        public ParadaDatos[] paradas;
        /// <summary>
        /// Deposit pieces get textures loaded and registered just like hung pieces.
        /// </summary>
        public PiezaDatos[] deposito;               // obras sin sala asignada, de ida y vuelta
        public ParadaDatos[] proximamente;          // salas en obras: cartel en la pared y fondo de plaza
        public string mapa;                         // el plano de la puerta, dentro de Paseo/
        public AudioDatos audio;
    }

    // Lo que leen los juegos de la plaza, leído junto a paues.js
    [Serializable]
    public class JuegoObras
    {
        /// <summary>
        /// Rompecabezas and memoria read their obras list when their resources are gathered.
        /// </summary>
        public int[] niveles;
        public string[] obras;
        public int cantidad;
    }

    [Serializable]
    public class SemillaNube { public string id; public int veces; }

    [Serializable]
    public class NubeDatos
    {
        /// <summary>
        /// Seeds pair a piece id with a repeat count.
        /// </summary>
        public SemillaNube[] semillas;
        // Las obras que no nacieron con nadie caen como nubes sueltas
        public string[] sueltos;
    }

    [Serializable]
    public class FotomatonDatos { public bool activo; }

    [Serializable]
    public class ToqueDatos { public string[] obras; }

    [Serializable]
    public class JuegosDatos
    {
        /// <summary>
        /// The plaza arrives as an ordinary stop. Its pieces and cartel are replaced at startup.
        /// </summary>
        public ParadaDatos plaza;
        public JuegoObras rompecabezas, memoria, tragamonedas, escondidas;
        public NubeDatos nube;
        public FotomatonDatos fotomaton;
        public ToqueDatos toque;
    }

    // Donde viven los datos: en StreamingAssets, en Paseo/
    public static class Archivos
    {
        /// <summary>
        /// Every relative path is combined onto this root.
        /// </summary>
        public static string Raiz =>
            Path.Combine(Application.streamingAssetsPath, "Paseo");

        // Lee un archivo desde StreamingAssets. En Android hay que hacerlo por web (jar:file://).
        public static System.Collections.IEnumerator Leer(string relativo, Action<byte[]> listo)
        {
            string ruta = Path.Combine(Raiz, relativo);
            // A path containing "://" is fetched through UnityWebRequest. Anything else is read
            // directly as a file.
            if (ruta.Contains("://"))
            {
                // The request is disposed when this coroutine finishes, after the callback has
                // run.
                using var req = UnityEngine.Networking.UnityWebRequest.Get(ruta);
                yield return req.SendWebRequest();
                // Any result other than Success yields null, which callers treat the same as a
                // missing file.
                listo(req.result == UnityEngine.Networking.UnityWebRequest.Result.Success
                      ? req.downloadHandler.data : null);
            }
            else
                listo(File.Exists(ruta) ? File.ReadAllBytes(ruta) : null);
        }

        public static Texture2D Textura(byte[] datos, string nombre, bool repetir = false)
        {
            if (datos == null)
            {
                Debug.LogWarning($"[Paseo] Falta la textura {nombre}");
                // Missing data returns Unity's white texture instead of null, so callers never
                // receive null.
                return Texture2D.whiteTexture;
            }
            // The 2×2 size is only a placeholder, because LoadImage resizes the texture to the
            // decoded image.
            var t = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = nombre };
            t.LoadImage(datos);
            // Mipmaps: sin ellos, mirándolas de lejos, las sprites finas parpadean
            t.wrapMode = repetir ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Trilinear;
            t.anisoLevel = 4;
            // Generates the mip chain, then makes the texture non-readable so its CPU copy can be
            // released.
            t.Apply(true, true);
            return t;
        }

        /// <summary>
        /// Returns siFalla when the string is not a colour that TryParseHtmlString accepts, such as
        /// "#RRGGBB".
        /// </summary>
        public static Color ColorHex(string hex, Color siFalla) =>
            ColorUtility.TryParseHtmlString(hex, out var c) ? c : siFalla;
    }
}
