// Stand-in of Unity's navigation (UnityEngine.AI): not the engine, only what src/ calls.
// Queries over the surfaces NavMeshSurface.BuildNavMesh collected; paths are straight lines.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
        public bool hit { get; internal set; }
        public float distance { get; internal set; }
        public int mask { get; internal set; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        static readonly float[] costos = NuevosCostos();

        static float[] NuevosCostos()
        {
            var c = new float[32];
            for (int i = 0; i < c.Length; i++) c[i] = 1f;
            return c;
        }

        public static float GetAreaCost(int areaIndex) =>
            areaIndex >= 0 && areaIndex < costos.Length ? costos[areaIndex] : 1f;

        public static void SetAreaCost(int areaIndex, float cost)
        {
            if (areaIndex >= 0 && areaIndex < costos.Length) costos[areaIndex] = cost;
        }

        /// <summary>The nearest walkable point within maxDistance on an area in areaMask.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            if (MallaNav.Buscar(sourcePosition, maxDistance, areaMask, out var p, out int area))
            {
                hit = new NavMeshHit { position = p, hit = true, distance = Vector3.Distance(p, sourcePosition), mask = 1 << area };
                return true;
            }
            hit = new NavMeshHit { position = sourcePosition, hit = false, distance = float.PositiveInfinity, mask = 0 };
            return false;
        }

        /// <summary>A straight path between the two ends, each put on the mesh.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (SamplePosition(sourcePosition, out var a, 2f, areaMask) &&
                SamplePosition(targetPosition, out var b, 2f, areaMask))
            {
                path.corners = new[] { a.position, b.position };
                return true;
            }
            path.corners = new Vector3[0];
            return false;
        }
    }
}
