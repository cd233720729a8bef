/*
 * Runs the photo-booth step as a coroutine. Correr asks for consent, then either starts a camera
 * through Prender or loads a test image when RecorridoLab asks for an automatic run, shows the
 * cropped viewfinder, counts down, and has Capturar turn the current frame into two textures.
 * Those textures, impresion and silueta, are the shared state: Borrar destroys them before each
 * new capture and whenever the photo is rejected, and Pieza wraps them with a circular outline as
 * sticker data. Apagar releases the camera after each shot or failure, and Cerrar ends the flow.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace Paseo
{
    // Fotomatón al empezar la visita: pregunta si querés una foto, prende la
    // cámara, hace la cuenta atrás y arma con la foto un sticker redondo.
    // La foto no se guarda ni se manda a ningún lado: existe solo en memoria
    // mientras dure la visita. Las imágenes (la impresión y su silueta) se
    // generan a mano con Texture2D + SetPixels32.
    public class Fotomaton : MonoBehaviour
    {
        public const string Id = "foto-visita";
        private const int Lado = 512;             // lado de la impresión
        /// <summary>
        /// Radius of the photo disc in the 512-pixel print; the 22 pixels between it and RadioBorde
        /// form the white paper ring.
        /// </summary>
        private const int RadioFoto = 214;
        /// <summary>
        /// Outer edge of the sticker, beyond which pixels are transparent; Pieza's r of 0.4609375
        /// is 236/512, so its outline follows this edge.
        /// </summary>
        private const int RadioBorde = 236;

        private Texture2D impresion;              // 512x512, rostro con borde de papel
        private Texture2D silueta;                // 256x256, círculo blanco con alfa
        private WebCamTexture cam;
        private bool espejo;                        // vista espejada (lente frontal o escritorio)
        public bool Terminado { get; private set; } // ¿ya terminó el recorrido del fotomatón?
        /// <summary>
        /// True only after a capture that Borrar has not since discarded.
        /// </summary>
        public bool HayFoto => impresion != null;

        /// <summary>
        /// Terminado is set last, after the camera is released and the dialog hidden.
        /// </summary>
        private void Cerrar(Interfaz ui) { Apagar(); ui.OcultarFoto(); Terminado = true; }

        // Todas las esperas miden tiempo real: no dependen de timeScale.
        private static IEnumerator Esperar(float segundos)
        {
            float fin = Time.realtimeSinceStartup + segundos;
            while (Time.realtimeSinceStartup < fin) yield return null;
        }

        /// <summary>
        /// Skipped when CarpetaTour returns null; WaitForEndOfFrame makes the screenshot contain
        /// the fully rendered frame, UI included, and the following yield lets one more frame pass
        /// before logging.
        /// </summary>
        private static IEnumerator Captura(string nombre)
        {
            string carpeta = RecorridoLab.CarpetaTour();
            if (carpeta == null) yield break;
            Directory.CreateDirectory(carpeta);
            yield return new WaitForEndOfFrame();
            ScreenCapture.CaptureScreenshot(Path.Combine(carpeta, nombre + ".png"));
            yield return null;
            Debug.Log("[PaseoLab] captura " + nombre);
        }

        private IEnumerator Prender(System.Action<string> error)
        {
            // Devices are read only after the authorization request completes; an empty list
            // covers both no camera and no permission.
            yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
            WebCamDevice[] devs = WebCamTexture.devices;
            if (devs.Length == 0)
            { error("No encontramos una cámara (o no tenemos permiso para usarla). Seguimos la visita sin foto."); yield break; }
            WebCamDevice d = devs[0];
            // Prefers the first front-facing device, otherwise the first one listed.
            foreach (WebCamDevice x in devs) if (x.isFrontFacing) { d = x; break; }
            // On non-mobile platforms the view is always mirrored, whichever device was picked.
            espejo = d.isFrontFacing || !Application.isMobilePlatform;
            // 640x480 at 30 fps is only a request, which is why later code reads width and height
            // from the texture.
            cam = new WebCamTexture(d.name, 640, 480, 30);
            cam.Play();
            // Waits up to 8 seconds of real time; a width of 16 or less is treated as the camera
            // not yet delivering frames.
            float hasta = Time.realtimeSinceStartup + 8f;
            while (cam.width <= 16 && Time.realtimeSinceStartup < hasta) yield return null;
            // On timeout the camera is stopped and destroyed before reporting, so cam is null when
            // the caller sees the error.
            if (cam.width <= 16)
            { Apagar(); error("La cámara no respondió. Seguimos la visita sin foto."); }
        }

        private void Apagar()
        {
            // Stop comes before Destroy, and nulling cam makes the later cam != null checks read
            // as no camera.
            if (cam != null) { cam.Stop(); Destroy(cam); cam = null; }
        }

        // desecha la impresión y la silueta de la foto anterior
        private void Borrar()
        {
            if (impresion != null) Destroy(impresion);
            if (silueta != null) Destroy(silueta);
            // Nulling both fields turns HayFoto false.
            impresion = silueta = null;
        }

        // Recorte cuadrado y centrado de la textura; con espejo se voltea en
        // horizontal y, si la imagen viene invertida, también en vertical.
        private Rect Recorte(Texture t, bool invertida)
        {
            // Example: for a 640x480 frame w >= h, so the width fraction is 480/640 = 0.75 with
            // offset 0.125, giving (0.125, 0, 0.75, 1); mirroring then starts at xMax 0.875 with
            // width -0.75, so UVs run right to left.
            float w = t.width, h = t.height;
            Rect vista = w >= h
                ? new Rect((1f - h / w) * 0.5f, 0f, h / w, 1f)
                : new Rect(0f, (1f - w / h) * 0.5f, 1f, w / h);
            // Mirroring needs a live camera, so a test image is never flipped here.
            if (espejo && cam != null) vista = new Rect(vista.xMax, vista.y, -vista.width, vista.height);
            if (invertida) vista = new Rect(vista.x, vista.yMax, vista.width, -vista.height);
            return vista;
        }

        // La cara se muestrea del centro de la foto de la cámara, girada según
        // videoRotationAngle y espejada/invertida como se ve en el visor.
        private void Capturar(Texture fuente)
        {
            Color32[] px;
            int w, h;
            int giro = 0;
            bool invertida = false, espejar = false;
            // A webcam source brings its rotation, vertical flip and mirror flag; a Texture2D is
            // sampled as it is.
            if (fuente is WebCamTexture wc)
            { px = wc.GetPixels32(); w = wc.width; h = wc.height; giro = wc.videoRotationAngle;
              invertida = wc.videoVerticallyMirrored; espejar = espejo; }
            else
            { Texture2D t = (Texture2D)fuente; px = t.GetPixels32(); w = t.width; h = t.height; }

            // Old textures go before new ones are made, so a retake leaves no orphan textures
            // behind.
            Borrar();
            // The sampled square spans the shorter side, for example 480 of a 640x480 frame,
            // centred.
            float lado = Mathf.Min(w, h);

            // la cara muestreada en un cuadrado de 192 px
            float a = -giro * Mathf.Deg2Rad, cg = Mathf.Cos(a), sg = Mathf.Sin(a);
            Color32[] cara = new Color32[192 * 192];
            for (int y = 0; y < 192; y++)
                for (int x = 0; x < 192; x++)
                {
                    // u and v run over pixel centres from about -0.497 to 0.497.
                    float u = (x + 0.5f) / 192f - 0.5f, v = (y + 0.5f) / 192f - 0.5f;
                    if (espejar) u = -u;
                    float rx = u * cg - v * sg, ry = u * sg + v * cg;
                    if (invertida) ry = -ry;
                    // Each of the 192 output pixels covers lado/192 source pixels, 2.5 for a 480
                    // side, read bilinearly through Muestra.
                    cara[y * 192 + x] = Muestra(px, w, h, w * 0.5f + rx * lado, h * 0.5f + ry * lado);
                }
            px = null;   // la captura entera ya no se necesita

            // impresión: círculo con borde de papel sobre fondo transparente
            Color32[] imp = new Color32[Lado * Lado];
            Color borde = Color.white;
            for (int y = 0; y < Lado; y++)
                for (int x = 0; x < Lado; x++)
                {
                    // Offset of the pixel centre from the image centre.
                    float dx = x + 0.5f - Lado / 2f, dy = y + 0.5f - Lado / 2f;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // One-pixel anti-aliased coverage: 1 well inside the radius, 0 past it, and
                    // 0.5 exactly at d = 236.
                    float dentro = Mathf.Clamp01(RadioBorde - d + 0.5f);
                    // Transparent white rather than black keeps filtered edges from darkening.
                    if (dentro <= 0f) { imp[y * Lado + x] = new Color32(255, 255, 255, 0); continue; }
                    // The same soft edge blends the photo into the paper ring.
                    float enFoto = Mathf.Clamp01(RadioFoto - d + 0.5f);
                    Color col = borde;
                    if (enFoto > 0f)
                    {
                        // Maps the 214-pixel disc onto 0..1, so dx = -214 gives u = 0 and dx = 214
                        // gives u = 1; the face square fills the disc's bounding square and its
                        // corners are cut off.
                        float u = dx / (2f * RadioFoto) + .5f, v = dy / (2f * RadioFoto) + .5f;
                        col = Color.Lerp(borde, Muestra(cara, 192, 192, u * 192f, v * 192f), enFoto);
                    }
                    // Alpha comes only from the outer edge, so the photo and the ring are both
                    // opaque.
                    col.a = dentro;
                    imp[y * Lado + x] = col;
                }
            // Apply(true, true) builds the mipmaps and then drops the CPU copy, so these textures
            // can no longer be read back with GetPixels.
            impresion = new Texture2D(Lado, Lado, TextureFormat.RGBA32, true, false) { name = "foto-impresion", wrapMode = TextureWrapMode.Clamp };
            impresion.SetPixels32(imp);
            impresion.Apply(true, true);

            // silueta: círculo opaco de borde suave
            Color32[] sil = new Color32[256 * 256];
            for (int y = 0; y < 256; y++)
                for (int x = 0; x < 256; x++)
                {
                    float dx = x + 0.5f - 128f, dy = y + 0.5f - 128f;
                    // A radius of 118 in 256 is 0.4609375, the same ratio as 236 in 512, so the
                    // silhouette matches the print's edge.
                    float dentro = Mathf.Clamp01(118f - Mathf.Sqrt(dx * dx + dy * dy) + 0.5f);
                    // RGB stays white; only alpha carries the shape.
                    sil[y * 256 + x] = new Color32(255, 255, 255, (byte)(dentro * 255));
                }
            silueta = new Texture2D(256, 256, TextureFormat.RGBA32, true, false) { name = "foto-silueta", wrapMode = TextureWrapMode.Clamp };
            silueta.SetPixels32(sil);
            silueta.Apply(true, true);
        }

        /// <summary>
        /// Bilinear sampling. Coordinates are shifted by half a pixel to pixel centres, and
        /// clamping to w - 1.001 keeps j + 1 inside the row: x = w - 0.5 becomes j = w - 2 with u =
        /// 0.999. Rows are indexed i * w, in the bottom-up order of GetPixels32.
        /// </summary>
        private static Color Muestra(Color32[] px, int w, int h, float x, float y)
        {
            x = Mathf.Clamp(x - 0.5f, 0f, w - 1.001f); y = Mathf.Clamp(y - 0.5f, 0f, h - 1.001f);
            int j = (int)x, i = (int)y;
            float u = x - j, v = y - i;
            Color a = px[i * w + j], c = px[i * w + j + 1], d = px[(i + 1) * w + j], e = px[(i + 1) * w + j + 1];
            return Color.Lerp(Color.Lerp(a, c, u), Color.Lerp(d, e, u), v);
        }

        // Datos y texturas del sticker con la foto, con contorno circular.
        public (PiezaDatos, TexturasPieza) Pieza(Texture2D dorso, Texture2D cartela)
        {
            const float r = 0.4609375f;   // 236/512: el borde de papel cuenta
            // The bounding box runs from 0.0390625 to 0.9609375 in both axes.
            float lo = 0.5f - r, hi = 0.5f + r;
            // 64 points placed counter-clockwise from +x approximate the circle.
            const int n = 64;
            float[] pts = new float[n * 2];
            for (int i = 0; i < n; i++)
            {
                float a = i * 2f * Mathf.PI / n;
                pts[2 * i] = 0.5f + Mathf.Cos(a) * r;
                pts[2 * i + 1] = 0.5f + Mathf.Sin(a) * r;
            }
            var datos = new PiezaDatos { id = Id, clase = "sticker", titulo = "Vos, en el Museo",
                autor = "Quien visita el museo, hoy", licencia = "efímera", coleccion = "Fotomatón del Museo",
                detalle = "Una foto tomada al empezar la visita", donante = "vos", emojis = "📸", nueva = true,
                caja = new[] { lo, lo, hi, hi }, contornos = new[] { new Contorno { p = pts } } };
            // The sticker refers to the same texture objects held in the fields, so they stay
            // valid only until Borrar runs again.
            var tex = new TexturasPieza { impresion = impresion, silueta = silueta, dorso = dorso, cartela = cartela };
            return (datos, tex);
        }

        // Recorrido: pregunta, cámara, cuenta atrás, destello y sticker.
        public IEnumerator Correr(Interfaz ui)
        {
            // rutaPrueba is the test image path, and pedido marks an automatic run.
            string rutaPrueba = RecorridoLab.FotoPrueba();
            bool pedido = RecorridoLab.Pedido();
            if (pedido && rutaPrueba == null)   // recorrido automático sin foto prueba: se salta
            {
                Terminado = true;
                yield break;
            }

            // -1 means no answer yet; the buttons set 1 or 0.
            int eleccion = -1;
            ui.FotoDialogo("Fotomatón",
                "¿Te sacás una foto? Se va a volver un sticker que vas a encontrar en algún momento de la visita.\n"
                + "La foto no se guarda ni se manda a ningún lado: existe solo mientras dure esta visita, y se borra al cerrar el Museo.\n"
                + "Si sos menor de edad, hacelo con una persona adulta que te acompañe.",
                null, new Rect(0f, 0f, 1f, 1f), 0f,
                new Interfaz.BotonJuego("Sacarme una foto", () => eleccion = 1, true),
                new Interfaz.BotonJuego("Ahora no", () => eleccion = 0));

            // In an automatic run the question is screenshotted and answered yes without input.
            if (pedido) { yield return Esperar(1.5f); yield return Captura("00-fotomaton-1-pregunta"); eleccion = 1; }
            while (eleccion < 0) yield return null;
            // Declining goes straight to Cerrar, without starting the camera.
            if (eleccion == 0) { Cerrar(ui); yield break; }

            // foto prueba (RecorridoLab): reemplaza a la cámara, también al repetir
            Texture2D prueba = null;
            if (pedido)
            {
                // The 2x2 size is replaced by the decoded image's own size in LoadImage.
                prueba = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(prueba, File.ReadAllBytes(rutaPrueba), false);
            }
            // Each pass is one attempt; only «Otra vez» loops back.
            while (true)
            {
                Texture visor = prueba;
                if (visor == null)
                {
                    string error = null;
                    // Prender reports its error through a callback, because a coroutine returns no
                    // value.
                    yield return Prender(e => error = e);
                    if (error != null)
                    {
                        ui.FotoDialogo("Sin foto", error, null, new Rect(0f, 0f, 1f, 1f), 0f);
                        // Breaking here still reaches the test image cleanup and Cerrar.
                        yield return Esperar(3f); break;
                    }
                    visor = cam;
                }
                // A test image has no camera, so rotation stays 0.
                int rot = cam != null ? cam.videoRotationAngle : 0;   // giro que informa la cámara
                ui.FotoDialogo("Mirá a la cámara", "", visor,
                    Recorte(visor, cam != null && cam.videoVerticallyMirrored), rot);

                // cuenta 3-2-1, un pip por número
                for (int n = 3; n >= 1; n--)
                {
                    ui.FotoCuenta(n.ToString());
                    if (Sonido.Instancia != null) Sonido.Instancia.SonarPip(false);
                    // The automatic run takes a screenshot in the middle of the countdown.
                    if (pedido && n == 2) { yield return Captura("00-fotomaton-2-cuenta"); }
                    yield return Esperar(1f);
                }
                ui.FotoCuenta("");
                if (Sonido.Instancia != null) Sonido.Instancia.SonarObturador();
                // The flash runs as its own coroutine alongside this one and is not awaited.
                StartCoroutine(ui.Destello());
                // The frame is read right after the countdown, and the camera is then turned off;
                // a retake starts a fresh camera through Prender.
                Capturar(visor);
                Apagar();
                // Reset before the new buttons, so the earlier answer isn't read as a new one.
                eleccion = -1;
                ui.FotoDialogo("¡Listo!", "Así queda tu sticker. Buscalo en el museo.", impresion,
                    new Rect(0f, 0f, 1f, 1f), 0f,
                    new Interfaz.BotonJuego("¡Me gusta!", () => eleccion = 1, true),
                    new Interfaz.BotonJuego("Otra vez", () => eleccion = 2),
                    new Interfaz.BotonJuego("Mejor no", () => eleccion = 0));
                if (pedido) { yield return Esperar(1f); yield return Captura("00-fotomaton-3-sticker"); eleccion = 1; }
                while (eleccion < 0) yield return null;
                // Both «Otra vez» and «Mejor no» discard the shot.
                if (eleccion != 1) Borrar();
                if (eleccion != 2) break;   // «Otra vez» vuelve a la cámara
            }

            // Uses Unity's object-to-bool test, so it is false when no test image was loaded.
            if (prueba) Destroy(prueba);
            Cerrar(ui);
        }
    }
}
