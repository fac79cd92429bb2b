// Stand-in for Unity's UnityEngine.AI.NavMesh: the walkable area is the top of static colliders; paths are straight lines.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // A point is on the walkable area when a static, solid collider's top lies from Above over it to Below under it.
        const float Above = 1f, Below = 2f;

        static bool Ground(Vector3 p, float below, out Vector3 ground)
        {
            var hits = Physics.Cast(p + Vector3.up * Above, Vector3.down, 0f, Above + below, ~0, false, s => s.rb == null && !s.col.isTrigger);
            ground = hits.Count > 0 ? hits[0].point : p;
            return hits.Count > 0;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            bool ok = Ground(sourcePosition, Below, out Vector3 from) & Ground(targetPosition, Below, out Vector3 to);
            path.corners = ok ? new[] { from, to } : new Vector3[0];
            path.status = ok ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return ok;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            bool ok = Ground(sourcePosition, maxDistance, out Vector3 g);
            hit = new NavMeshHit { position = ok ? g : Vector3.zero };
            return ok;
        }

        // Vertices: the centre and inset corners of each static solid collider's upward face, kept where they lie on the walkable area.
        public static NavMeshTriangulation CalculateTriangulation()
        {
            var verts = new List<Vector3>();
            foreach (Shape s in Physics.Shapes(true))
            {
                if (s.rb != null || s.col.isTrigger) continue;
                int up = 0;
                for (int i = 1; i < 3; i++) if (System.MathF.Abs(s.Axis(i).y) > System.MathF.Abs(s.Axis(up).y)) up = i;
                Vector3 n = s.Axis(up) * (s.Axis(up).y < 0 ? -1f : 1f);
                Vector3 top = s.c + n * (Shape.At(s.e, up) + s.r);
                int u = (up + 1) % 3, v = (up + 2) % 3;
                Vector3 du = s.Axis(u) * (Shape.At(s.e, u) * 0.9f), dv = s.Axis(v) * (Shape.At(s.e, v) * 0.9f);
                foreach (Vector3 p in new[] { top, top + du + dv, top + du - dv, top - du + dv, top - du - dv })
                    if (Ground(p, 0.1f, out Vector3 g)) verts.Add(g);
            }
            return new NavMeshTriangulation { vertices = verts.ToArray() };
        }
    }
}
