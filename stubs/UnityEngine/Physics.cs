// Stand-in for Unity's UnityEngine.Physics queries, RaycastHit and LayerMask: simple shapes, real ray, sphere-cast and overlap tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }

    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        public float distance => m_Distance;
        public Collider collider => m_Collider;
        public Transform transform
        {
            get
            {
                if (!m_Collider) return null;
                Rigidbody rb = m_Collider.attached;
                return rb ? rb.transform : m_Collider.transform;
            }
        }
    }

    // A collider in world space: an oriented box core (half extents e, rotation q, centre c) grown by radius r.
    // Box: r = 0; sphere: e = 0; capsule: e along its axis only.
    internal struct Shape
    {
        public Vector3 c, e, h;
        public Quaternion q;
        public float r;
        public Collider col;
        public Rigidbody rb;

        internal static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        internal static Vector3 Unit(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;
        static Vector3 Clamp(Vector3 p, Vector3 e) => new Vector3(Mathf.Clamp(p.x, -e.x, e.x), Mathf.Clamp(p.y, -e.y, e.y), Mathf.Clamp(p.z, -e.z, e.z));
        internal static Vector3 Abs(Vector3 v) => new Vector3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));

        public Vector3 Local(Vector3 p) => Quaternion.Inverse(q) * (p - c);
        public Vector3 Closest(Vector3 p) => c + q * Clamp(Local(p), e);
        public Vector3 Axis(int i) => q * Unit(i);
        public Vector3 Half => Abs(Axis(0)) * e.x + Abs(Axis(1)) * e.y + Abs(Axis(2)) * e.z + Vector3.one * r;
        public bool BoxesMeet(Shape o, float skin)
        {
            Vector3 d = Abs(c - o.c), hh = h + o.h;
            return d.x <= hh.x + skin && d.y <= hh.y + skin && d.z <= hh.z + skin;
        }
        // Whether a sphere of radius R swept from o along d within maxDist can reach the world box around this shape.
        public bool RayMeetsBox(Vector3 o, Vector3 d, float R, float maxDist) => RayBox(o - c, d, h + Vector3.one * R) <= maxDist;
        public float Support(Vector3 n) => MathF.Abs(Vector3.Dot(n, Axis(0))) * e.x + MathF.Abs(Vector3.Dot(n, Axis(1))) * e.y + MathF.Abs(Vector3.Dot(n, Axis(2))) * e.z + r;

        // Sweeps a sphere of radius R from o along unit d. Returns false if no hit within maxDist;
        // startsInside when the sphere already overlaps at o (t = 0).
        public bool Sweep(Vector3 o, Vector3 d, float R, float maxDist, out float t, out bool startsInside, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            t = 0f;
            float rr = r + R;
            startsInside = (o - Closest(o)).magnitude <= rr;
            if (startsInside) return true;
            Vector3 lo = Local(o), ld = Quaternion.Inverse(q) * d;
            t = float.MaxValue;
            for (int i = 0; i < 3; i++) t = MathF.Min(t, RayBox(lo, ld, e + Unit(i) * rr));
            if (rr > 0f)
                for (int a = 0; a < 3; a++)
                {
                    int b = (a + 1) % 3, c2 = (a + 2) % 3;
                    for (int s = 0; s < 4; s++)
                    {
                        Vector3 off = Unit(b) * (At(e, b) * ((s & 1) == 0 ? 1 : -1)) + Unit(c2) * (At(e, c2) * ((s & 2) == 0 ? 1 : -1));
                        t = MathF.Min(t, RayCapsule(lo, ld, off - Unit(a) * At(e, a), off + Unit(a) * At(e, a), rr));
                    }
                }
            if (t > maxDist) return false;
            Vector3 p = lo + ld * t, k = Clamp(p, e), diff = p - k, n;
            if (diff.magnitude > 1e-5f) n = diff.normalized;
            else
            {
                int best = 0; float bv = float.MinValue;
                for (int i = 0; i < 3; i++) { float v = MathF.Abs(At(p, i)) - At(e, i); if (v > bv) { bv = v; best = i; } }
                n = Unit(best) * (At(p, best) < 0 ? -1f : 1f);
            }
            normal = q * n;
            point = c + q * (k + n * r);
            return true;
        }

        static float RayBox(Vector3 o, Vector3 d, Vector3 e)
        {
            float tMin = 0f, tMax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float oi = At(o, i), di = At(d, i), ei = At(e, i);
                if (MathF.Abs(di) < 1e-9f) { if (oi < -ei || oi > ei) return float.MaxValue; continue; }
                float t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = MathF.Max(tMin, t1); tMax = MathF.Min(tMax, t2);
                if (tMin > tMax) return float.MaxValue;
            }
            return tMin;
        }

        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(d, oc), h = b * b - (oc.sqrMagnitude - r * r);
            if (h < 0f) return float.MaxValue;
            float t = -b - MathF.Sqrt(h);
            return t >= 0f ? t : float.MaxValue;
        }

        static float RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r)
        {
            float best = MathF.Min(RaySphere(o, d, a, r), RaySphere(o, d, b, r));
            Vector3 ba = b - a, oa = o - a;
            float baba = ba.sqrMagnitude, bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float qa = baba - bard * bard;
            if (baba < 1e-12f || qa < 1e-12f) return best;
            float qb = baba * Vector3.Dot(d, oa) - baoa * bard, qc = baba * oa.sqrMagnitude - baoa * baoa - r * r * baba;
            float h = qb * qb - qa * qc;
            if (h < 0f) return best;
            float t = (-qb - MathF.Sqrt(h)) / qa, y = baoa + t * bard;
            return t >= 0f && y > 0f && y < baba ? MathF.Min(best, t) : best;
        }

        // How far this shape overlaps o, and the unit normal pointing from o towards this shape.
        // True when they touch within skin.
        public bool Penetration(Shape o, float skin, out Vector3 n, out float depth, out Vector3 point)
        {
            n = Vector3.up; depth = 0f;
            Vector3 pa = c, pb = o.Closest(pa);
            for (int i = 0; i < 16; i++)
            {
                Vector3 na = Closest(pb);
                if ((na - pa).sqrMagnitude < 1e-10f) { pa = na; break; }
                pa = na; pb = o.Closest(pa);
            }
            pb = o.Closest(pa);
            float dist = (pa - pb).magnitude, rs = r + o.r;
            if (dist > 1e-4f)
            {
                if (dist > rs + skin) { point = pb; return false; }
                n = (pa - pb) / dist; depth = rs - dist; point = pb + n * o.r;
                return true;
            }
            point = pa;
            depth = float.MaxValue;
            Vector3 between = c - o.c;
            for (int i = 0; i < 15; i++)
            {
                Vector3 ax = i < 3 ? Axis(i) : i < 6 ? o.Axis(i - 3) : Vector3.Cross(Axis((i - 6) / 3), o.Axis((i - 6) % 3));
                if (ax.sqrMagnitude < 1e-8f) continue;
                ax = ax.normalized;
                float dot = Vector3.Dot(ax, between), overlap = Support(ax) + o.Support(ax) - MathF.Abs(dot);
                if (overlap < -skin) return false;
                if (overlap < depth) { depth = overlap; n = dot < 0f ? -ax : ax; }
            }
            return true;
        }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        /// <summary>
        /// Gravity is a fixed internal value here, so scripts can neither read nor change it; in
        /// Unity, Physics.gravity is a public property that can be set.
        /// </summary>
        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);


        /// <summary>
        /// Shapes are rebuilt from the current transforms on every query. In Unity, with
        /// autoSyncTransforms off, queries see moved transforms only after Physics.SyncTransforms
        /// or the next simulation step.
        /// </summary>
        internal static List<Shape> Shapes(bool withBodies)
        {
            var list = new List<Shape>();
            foreach (Collider col in Object.FindObjectsOfType<Collider>())
                if (col.enabled && col.GetShape(out Shape s))
                {
                    s.h = s.Half;
                    if (withBodies) s.rb = col.attached;
                    list.Add(s);
                }
            return list;
        }

        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool all, Func<Shape, bool> filter = null)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 d = direction.normalized;
            foreach (Shape s in Shapes(filter != null))
            {
                if ((layerMask & (1 << s.col.gameObject.layer)) == 0 || !s.RayMeetsBox(origin, d, radius, maxDistance) || (filter != null && !filter(s))) continue;
                if (!s.Sweep(origin, d, radius, maxDistance, out float t, out bool inside, out Vector3 p, out Vector3 n)) continue;
                if (inside)
                {
                    if (all) hits.Add(new RaycastHit { m_Collider = s.col, m_Distance = 0f, m_Normal = -d });
                    continue;
                }
                hits.Add(new RaycastHit { m_Collider = s.col, m_Distance = t, m_Point = p, m_Normal = n });
            }
            // Hits come out sorted nearest first, so the single-hit queries take the closest one.
            // Unity's SphereCastAll returns its array in no set order.
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            First(Cast(origin, direction, 0f, maxDistance, layerMask, false), out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, false).Count > 0;
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers) =>
            First(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, false), out hitInfo);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) =>
            First(Cast(start, end - start, 0f, (end - start).magnitude, layerMask, false), out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            First(Cast(origin, direction, radius, maxDistance, layerMask, false), out hitInfo);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) =>
            Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, true).ToArray();
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(origin, direction, radius, maxDistance, layerMask, true).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Shapes(false).Where(s => (layerMask & (1 << s.col.gameObject.layer)) != 0 && (position - s.Closest(position)).magnitude <= s.r + radius)
                .Select(s => s.col).ToArray();
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask).Length > 0;

        // One fixed step, called by the core's frame loop after the behaviours' FixedUpdate.
        internal static void StandInStep(float dt) => Rigidbody.Step(dt);
    }
}
