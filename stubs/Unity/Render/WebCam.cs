// Stand-in of Unity's WebCamTexture and camera authorization: not the engine. There is no camera
// device: one stand-in device delivers plain grey frames at the asked size.
namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    public class WebCamTexture : Texture
    {
        readonly int anchoPedido, altoPedido;
        bool enMarcha;

        public static WebCamDevice[] devices =>
            new[] { new WebCamDevice { name = "Cámara de reemplazo", isFrontFacing = true } };

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            name = deviceName;
            anchoPedido = requestedWidth;
            altoPedido = requestedHeight;
        }

        public void Play() => enMarcha = true;
        public void Stop() => enMarcha = false;

        // 16x16 until frames arrive, then the asked size.
        public override int width => enMarcha ? anchoPedido : 16;
        public override int height => enMarcha ? altoPedido : 16;

        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;

        public Color32[] GetPixels32()
        {
            var px = new Color32[width * height];
            System.Array.Fill(px, new Color32(128, 128, 128, 255));
            return px;
        }
    }

    public enum UserAuthorization { WebCam = 1 }

    public partial class Application
    {
        /// Granted at once: the operation is already done.
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation();
    }
}
