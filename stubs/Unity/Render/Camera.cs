// Stand-in of Unity's Camera: not the engine, only what src/ and the Player call. Nothing is
// drawn; its pose, field of view and the Screen size give rays and screen points.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;   // vertical, in degrees
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; }
        public bool allowMSAA { get; set; } = true;

        /// The first enabled camera on an active object tagged "MainCamera", or null.
        public static Camera main
        {
            get
            {
                foreach (var c in Motor.Activos<Camera>())
                    if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        float Tangente => (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
        float Aspecto => (float)Screen.width / Screen.height;

        /// Ray through a pixel (0,0 bottom-left), starting on the near plane.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / Screen.width * 2f - 1f, ny = pos.y / Screen.height * 2f - 1f;
            float t = Tangente;
            var local = new Vector3(nx * t * Aspecto, ny * t, 1f);
            var rot = transform.rotation;
            var dir = (rot * local).normalized;
            var origen = transform.position + rot * (local * nearClipPlane);
            return new Ray(origen, dir);
        }

        /// Pixel where a world point shows (0,0 bottom-left); z is its depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var rot = transform.rotation;
            var d = position - transform.position;
            float x = Vector3.Dot(d, rot * Vector3.right), y = Vector3.Dot(d, rot * Vector3.up);
            float z = Vector3.Dot(d, rot * Vector3.forward), t = Tangente;
            float nx = x / (z * t * Aspecto), ny = y / (z * t);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, z);
        }
    }
}
