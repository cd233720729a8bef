// Stand-in of Unity's NavMeshAgent: not the engine, only what src/ calls. It walks straight to
// its destination at speed, on the surfaces of the built navigation mesh (no avoidance).
namespace UnityEngine.AI
{
    public class NavMeshAgent : MonoBehaviour
    {
        const float Subida = 0.75f;   // the step it can climb or drop

        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public float height = 2f;
        public bool updateRotation = true;

        bool camino;
        Vector3 destino;

        public Vector3 velocity { get; private set; }
        public bool hasPath => camino;
        public bool pathPending => false;
        public float remainingDistance => camino ? Vector3.Distance(transform.position, destino) : 0f;

        public bool isOnNavMesh
        {
            get
            {
                var p = transform.position;
                return MallaNav.Suelo(p.x, p.z, p.y - 0.5f, p.y + 0.5f, out _);
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (NavMesh.SamplePosition(target, out var hit, 2f * height, NavMesh.AllAreas))
            {
                destino = hit.position;
                camino = true;
                return true;
            }
            camino = false;
            return false;
        }

        public void ResetPath()
        {
            camino = false;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            ResetPath();
            bool hay = NavMesh.SamplePosition(newPosition, out var hit, height, NavMesh.AllAreas);
            transform.position = hay ? hit.position : newPosition;
            return hay;
        }

        /// <summary>Moves by offset over the mesh (sliding along an axis if the straight step is
        /// off it).</summary>
        public void Move(Vector3 offset)
        {
            var p = transform.position;
            foreach (var intento in new[] { new Vector3(offset.x, 0f, offset.z), new Vector3(offset.x, 0f, 0f), new Vector3(0f, 0f, offset.z) })
            {
                if (intento.sqrMagnitude < 1e-12f) continue;
                var q = p + intento;
                if (MallaNav.Suelo(q.x, q.z, p.y - Subida, p.y + Subida, out float y))
                {
                    transform.position = new Vector3(q.x, y, q.z);
                    return;
                }
            }
        }

        void Update()
        {
            if (!camino) { velocity = Vector3.zero; return; }
            var p = transform.position;
            var falta = destino - p;
            float dist = falta.magnitude;
            var plano = new Vector3(falta.x, 0f, falta.z);
            float dh = plano.magnitude;
            float dt = Time.deltaTime;
            if (dist <= stoppingDistance || dh < 1e-5f || dt <= 0f) { velocity = Vector3.zero; return; }
            float paso = Mathf.Min(speed * dt, dist - stoppingDistance, dh);
            Move(plano / dh * paso);
            velocity = (transform.position - p) / dt;
            if (updateRotation && new Vector3(velocity.x, 0f, velocity.z).sqrMagnitude > 1e-6f)
            {
                float yaw = Mathf.MoveTowardsAngle(transform.eulerAngles.y,
                    Mathf.Atan2(velocity.x, velocity.z) * Mathf.Rad2Deg, angularSpeed * dt);
                transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
        }
    }
}
