// Stand-in of Cinemachine 3's virtual cameras: not the package, only what src/ calls.
// A virtual camera works out a pose (position, rotation) and a lens; the brain shows it.
using UnityEngine;
using UnityEngine.Splines;
using Unity.Cinemachine.TargetTracking;

namespace Unity.Cinemachine
{
    public struct PrioritySettings
    {
        internal int valor;

        public static implicit operator PrioritySettings(int value) => new PrioritySettings { valor = value };
    }

    public struct LensSettings
    {
        public float FieldOfView;
        public float NearClipPlane;
        public float FarClipPlane;

        public static LensSettings Default => new LensSettings { FieldOfView = 60f, NearClipPlane = 0.3f, FarClipPlane = 1000f };
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        // Orden de "subida": el último subido o habilitado gana los empates de prioridad.
        static int contador;
        internal int orden;
        internal bool activaAntes;
        PrioritySettings prioridad;

        public PrioritySettings Priority
        {
            get => prioridad;
            set
            {
                if (value.valor > prioridad.valor) orden = ++contador;
                prioridad = value;
            }
        }

        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }

        /// <summary>False makes the next pose start fresh (no damping here, so nothing to reset).</summary>
        public bool PreviousStateIsValid { get; set; } = true;

        internal override void AlAgregarse()
        {
            orden = ++contador;
            activaAntes = true;
        }

        internal static void Subir(CinemachineVirtualCameraBase c) => c.orden = ++contador;

        internal bool Activa => !destruido && enabled && gameObject.activeInHierarchy;

        internal virtual LensSettings Lente => LensSettings.Default;

        /// <summary>The pose this camera asks for now.</summary>
        internal void Pose(out Vector3 pos, out Quaternion rot)
        {
            pos = transform.position;
            rot = transform.rotation;

            var dolly = GetComponent<CinemachineSplineDolly>();
            var orbita = GetComponent<CinemachineOrbitalFollow>();
            if (dolly != null && dolly.enabled && dolly.Spline != null) pos = dolly.Posicion();
            else if (orbita != null && orbita.enabled && Follow != null) pos = orbita.Posicion(Follow);

            var compositor = GetComponent<CinemachineRotationComposer>();
            var mirada = GetComponent<CinemachineHardLookAt>();
            bool apunta = (compositor != null && compositor.enabled) || (mirada != null && mirada.enabled);
            if (apunta && LookAt != null)
            {
                var d = LookAt.position - pos;
                if (d.sqrMagnitude > 1e-10f) rot = Quaternion.LookRotation(d, Vector3.up);
            }
        }
    }

    public class CinemachineCamera : CinemachineVirtualCameraBase
    {
        public LensSettings Lens = LensSettings.Default;

        internal override LensSettings Lente => Lens;
    }

    public struct SplineSettings
    {
        public PathIndexUnit Units;
    }

    /// <summary>Puts the camera on a spline at CameraPosition, plus SplineOffset in the spline's
    /// frame there (x right, y up, z along the curve).</summary>
    public class CinemachineSplineDolly : MonoBehaviour
    {
        public SplineContainer Spline;
        public SplineSettings SplineSettings;
        public float CameraPosition;
        public Vector3 SplineOffset;

        internal Vector3 Posicion()
        {
            Vector3 p = Spline.EvaluatePosition(CameraPosition);
            Vector3 adelante = Spline.EvaluateTangent(CameraPosition);
            var arriba = Spline.transform.rotation * Vector3.up;
            if (adelante.sqrMagnitude < 1e-10f) adelante = Spline.transform.rotation * Vector3.forward;
            var marco = Quaternion.LookRotation(adelante, arriba);
            return p + marco * SplineOffset;
        }
    }

    /// <summary>Puts the camera on a sphere of Radius around Follow: the horizontal and vertical
    /// axis values are degrees in the target's yaw frame; (0, 0) is on the target's -Z side.</summary>
    public class CinemachineOrbitalFollow : MonoBehaviour
    {
        public enum OrbitStyles { Sphere }

        public OrbitStyles OrbitStyle;
        public float Radius = 10f;
        public InputAxis HorizontalAxis = new InputAxis { Range = new Vector2(-180f, 180f), Wrap = true };
        public InputAxis VerticalAxis = new InputAxis { Range = new Vector2(-90f, 90f) };
        public TrackerSettings TrackerSettings;

        internal Vector3 Posicion(Transform objetivo)
        {
            var giro = Quaternion.Euler(0f, objetivo.eulerAngles.y, 0f);
            var orbita = Quaternion.Euler(VerticalAxis.Ajustado(), HorizontalAxis.Ajustado(), 0f);
            return objetivo.position + giro * (orbita * new Vector3(0f, 0f, -Radius));
        }
    }

    /// <summary>An axis value kept within Range (wrapped around when Wrap).</summary>
    public struct InputAxis
    {
        public float Value;
        public Vector2 Range;
        public bool Wrap;

        internal float Ajustado() =>
            Wrap ? Range.x + Mathf.Repeat(Value - Range.x, Range.y - Range.x) : Mathf.Clamp(Value, Range.x, Range.y);
    }

    /// <summary>Aims the camera at LookAt (no damping in the stand-in).</summary>
    public class CinemachineRotationComposer : MonoBehaviour
    {
        public Vector2 Damping;
    }

    /// <summary>Aims the camera at LookAt.</summary>
    public class CinemachineHardLookAt : MonoBehaviour { }
}

namespace Unity.Cinemachine.TargetTracking
{
    public enum BindingMode { LockToTargetWithWorldUp }

    public struct TrackerSettings
    {
        public BindingMode BindingMode;
        public Vector3 PositionDamping;
        public Vector3 RotationDamping;
        public float QuaternionDamping;
    }
}
