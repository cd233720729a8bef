// Stand-in of Cinemachine 3's brain: not the package, only what src/ calls.
// After every LateUpdate it takes the active virtual camera of highest Priority (on a tie the one
// raised or enabled last), blends to it over DefaultBlend and puts the main camera there.
using UnityEngine;

namespace Unity.Cinemachine
{
    public struct CinemachineBlendDefinition
    {
        public enum Styles { Cut, EaseInOut }

        internal Styles estilo;
        internal float duracion;

        public CinemachineBlendDefinition(Styles style, float time) { estilo = style; duracion = time; }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition DefaultBlend =
            new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 2f);

        public bool IsBlending => mezclando;

        CinemachineVirtualCameraBase viva;
        bool mezclando;
        float mezclaT, mezclaDur;
        // El origen de la mezcla: una cámara viva, o una pose quieta si esa cámara ya no está.
        CinemachineVirtualCameraBase desde;
        Vector3 desdePos;
        Quaternion desdeRot;
        LensSettings desdeLente;
        // Lo último mostrado.
        Vector3 salidaPos;
        Quaternion salidaRot;
        LensSettings salidaLente;

        internal override void AlAgregarse() => Motor.DespuesDeLateUpdate += Colocar;

        internal override void AlDestruirse() => Motor.DespuesDeLateUpdate -= Colocar;

        void Colocar()
        {
            if (destruido || !enabled || !gameObject.activeInHierarchy) return;

            // Las que se vuelven a habilitar cuentan como subidas ahora.
            foreach (var c in Motor.Todos<CinemachineVirtualCameraBase>())
            {
                bool activa = c.Activa;
                if (activa && !c.activaAntes) CinemachineVirtualCameraBase.Subir(c);
                c.activaAntes = activa;
            }

            CinemachineVirtualCameraBase mejor = null;
            foreach (var c in Motor.Activos<CinemachineVirtualCameraBase>())
                if (mejor == null || c.Priority.valor > mejor.Priority.valor ||
                    (c.Priority.valor == mejor.Priority.valor && c.orden > mejor.orden))
                    mejor = c;
            if (mejor == null) { mezclando = false; viva = null; return; }

            if (!ReferenceEquals(mejor, viva))
            {
                var def = DefaultBlend;
                bool corte = viva == null || def.estilo == CinemachineBlendDefinition.Styles.Cut || def.duracion <= 0f;
                if (corte) mezclando = false;
                else
                {
                    // De lo que se ve ahora: la cámara que se va si se veía entera; si no, la pose
                    // a medio mezclar, quieta.
                    desde = mezclando ? null : viva;
                    desdePos = salidaPos; desdeRot = salidaRot; desdeLente = salidaLente;
                    mezclando = true;
                    mezclaT = 0f;
                    mezclaDur = def.duracion;
                }
                viva = mejor;
            }
            else if (mezclando)
            {
                mezclaT += Time.deltaTime;
                if (mezclaT >= mezclaDur) mezclando = false;
            }

            viva.Pose(out var pos, out var rot);
            var lente = viva.Lente;
            if (mezclando)
            {
                if (desde != null && desde.Activa)
                {
                    desde.Pose(out desdePos, out desdeRot);
                    desdeLente = desde.Lente;
                }
                else desde = null;
                float w = Mathf.Clamp01(mezclaT / mezclaDur);
                w = w * w * (3f - 2f * w);   // ease in-out
                pos = Vector3.Lerp(desdePos, pos, w);
                rot = Quaternion.Slerp(desdeRot, rot, w);
                lente.FieldOfView = Mathf.Lerp(desdeLente.FieldOfView, lente.FieldOfView, w);
                lente.NearClipPlane = Mathf.Lerp(desdeLente.NearClipPlane, lente.NearClipPlane, w);
                lente.FarClipPlane = Mathf.Lerp(desdeLente.FarClipPlane, lente.FarClipPlane, w);
            }
            salidaPos = pos; salidaRot = rot; salidaLente = lente;

            transform.SetPositionAndRotation(pos, rot);
            var cam = GetComponent<Camera>();
            if (cam != null)
            {
                cam.fieldOfView = lente.FieldOfView;
                cam.nearClipPlane = lente.NearClipPlane;
                cam.farClipPlane = lente.FarClipPlane;
            }
        }
    }
}
