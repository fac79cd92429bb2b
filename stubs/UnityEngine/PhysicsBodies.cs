// Stand-in for Unity's colliders, Rigidbody, Collision and the 2D holders: simple world-space shapes, a small integrator with push-out, trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal Rigidbody attached => go ? GetComponentInParent<Rigidbody>() : null;
        internal virtual bool GetShape(out Shape s) { s = default; return false; }
        internal bool Build(Vector3 center, Vector3 e, float r, out Shape s)
        {
            Transform t = transform;
            s = new Shape { c = t.TransformPoint(center), q = t.rotation, e = e, r = r, col = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override bool GetShape(out Shape s) => Build(center, Shape.Abs(Vector3.Scale(transform.lossyScale, size)) * 0.5f, 0f, out s);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override bool GetShape(out Shape s)
        {
            Vector3 k = Shape.Abs(transform.lossyScale);
            return Build(center, Vector3.zero, radius * MathF.Max(k.x, MathF.Max(k.y, k.z)), out s);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        internal override bool GetShape(out Shape s)
        {
            Vector3 k = Shape.Abs(transform.lossyScale);
            int a = Mathf.Clamp(direction, 0, 2);
            float rw = radius * MathF.Max(Shape.At(k, (a + 1) % 3), Shape.At(k, (a + 2) % 3));
            float half = MathF.Max(height * Shape.At(k, a) * 0.5f, rw);
            return Build(center, Shape.Unit(a) * (half - rw), rw, out s);
        }
    }

    // No meshes here: a mesh collider is the unit cube of its transform (Unity's default cube mesh).
    public class MeshCollider : Collider
    {
        public bool convex;
        internal override bool GetShape(out Shape s) => Build(Vector3.zero, Shape.Abs(transform.lossyScale) * 0.5f, 0f, out s);
    }

    // Fields only; takes no part in the shape tests.
    public class WheelCollider : Collider { }

    public class Collider2D : Behaviour { }

    public class Rigidbody2D : Component
    {
        /// <summary>
        /// This moves the transform at once; Unity moves a 2D body during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position) => transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
    }

    /// <summary>
    /// Carries only gameObject and a single contact. Unity's Collision also gives collider,
    /// rigidbody, relativeVelocity and impulse, and can list several contacts.
    /// </summary>
    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public bool useGravity = true, isKinematic;
        /// <summary>
        /// Step reads no detection mode: every body moves in plain discrete steps. A fast body can
        /// therefore pass through a thin collider even when a continuous mode is set, which Unity's
        /// continuous modes prevent.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode;
        Vector3 accel, deltaV, angAccel, deltaW;
        Vector3? movePos;
        Quaternion? moveRot;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Add(ref accel, ref deltaV, force, mode);
        public void AddRelativeForce(float x, float y, float z) => AddForce(rotation * new Vector3(x, y, z));
        /// <summary>
        /// Add divides torque by mass, where Unity divides by an inertia tensor, and Step does not
        /// use centerOfMass. The same torque therefore gives a different spin rate than in Unity.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Add(ref angAccel, ref deltaW, torque, mode);
        public void AddRelativeTorque(float x, float y, float z) => AddTorque(rotation * new Vector3(x, y, z));
        public void MovePosition(Vector3 position) => movePos = position;
        public void MoveRotation(Quaternion rot) => moveRot = rot;

        void Add(ref Vector3 perSecond, ref Vector3 now, Vector3 v, ForceMode mode)
        {
            float m = MathF.Max(mass, 1e-7f);
            if (mode == ForceMode.Force) perSecond += v / m;
            else if (mode == ForceMode.Acceleration) perSecond += v;
            else if (mode == ForceMode.Impulse) now += v / m;
            else now += v;
        }

        const float Skin = 0.01f;
        static Dictionary<(Collider, Collider), bool> pairs = new Dictionary<(Collider, Collider), bool>();

        internal static void Step(float dt)
        {
            foreach (Rigidbody b in Object.FindObjectsOfType<Rigidbody>())
            {
                if (b.movePos.HasValue) { b.transform.position = b.movePos.Value; b.movePos = null; }
                if (b.moveRot.HasValue) { b.transform.rotation = b.moveRot.Value; b.moveRot = null; }
                if (!b.isKinematic)
                {
                    b.velocity = (b.velocity + (b.useGravity ? Physics.gravity : Vector3.zero) * dt + b.accel * dt + b.deltaV) * Mathf.Clamp01(1f - b.drag * dt);
                    b.angularVelocity = Vector3.ClampMagnitude((b.angularVelocity + b.angAccel * dt + b.deltaW) * Mathf.Clamp01(1f - b.angularDrag * dt), b.maxAngularVelocity);
                    b.transform.position += b.velocity * dt;
                    float w = b.angularVelocity.magnitude;
                    if (w > 1e-6f) b.transform.rotation = (Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, b.angularVelocity / w) * b.transform.rotation).normalized;
                }
                b.accel = b.deltaV = b.angAccel = b.deltaW = Vector3.zero;
            }

            Shape[] shapes = Physics.Shapes(true).ToArray();
            var withBody = new List<int>();
            for (int i = 0; i < shapes.Length; i++) if (!ReferenceEquals(shapes[i].rb, null)) withBody.Add(i);
            foreach (int i in withBody)
            {
                if (!Dynamic(shapes[i].rb) || shapes[i].col.isTrigger) continue;
                for (int j = 0; j < shapes.Length; j++)
                {
                    if (i == j || shapes[j].col.isTrigger || ReferenceEquals(shapes[i].rb, shapes[j].rb)) continue;
                    bool bDyn = Dynamic(shapes[j].rb);
                    if (bDyn && j < i) continue;
                    Shape a = shapes[i], b = shapes[j];
                    if (!a.BoxesMeet(b, 0f) || !a.Penetration(b, 0f, out Vector3 n, out float depth, out _) || depth <= 0f) continue;
                    if (bDyn)
                    {
                        Shift(a.rb, n * (depth * 0.5f), shapes);
                        Shift(b.rb, n * (-depth * 0.5f), shapes);
                        float vn = Vector3.Dot(a.rb.velocity - b.rb.velocity, n), ma = a.rb.mass, mb = b.rb.mass;
                        if (vn < 0f) { a.rb.velocity -= n * (vn * mb / (ma + mb)); b.rb.velocity += n * (vn * ma / (ma + mb)); }
                    }
                    else
                    {
                        Shift(a.rb, n * depth, shapes);
                        float vn = Vector3.Dot(a.rb.velocity, n);
                        // Only the velocity into the surface is removed, and no friction is
                        // applied. Bodies slide freely here where Unity's default physic material
                        // would slow them.
                        if (vn < 0f) a.rb.velocity -= n * vn;
                    }
                }
            }

            var now = new Dictionary<(Collider, Collider), (bool trigger, Vector3 n, Vector3 p)>();
            var present = new HashSet<Collider>();
            foreach (Shape s in shapes) present.Add(s.col);
            foreach (int i in withBody)
                for (int j = 0; j < shapes.Length; j++)
                {
                    if (ReferenceEquals(shapes[i].rb, shapes[j].rb) || (!ReferenceEquals(shapes[j].rb, null) && j < i)) continue;
                    Shape a = shapes[i], b = shapes[j];
                    bool trigger = a.col.isTrigger || b.col.isTrigger;
                    if (!trigger && !Dynamic(a.rb) && !Dynamic(b.rb)) continue;
                    float skin = trigger ? 0f : Skin;
                    if (!a.BoxesMeet(b, skin) || !a.Penetration(b, skin, out Vector3 n, out _, out Vector3 p)) continue;
                    if (a.col.GetInstanceID() < b.col.GetInstanceID()) now[(a.col, b.col)] = (trigger, n, p);
                    else now[(b.col, a.col)] = (trigger, -n, p);
                }

            var sends = new List<(Collider a, Collider b, string phase, bool trigger, Vector3 n, Vector3 p)>();
            foreach (var kv in now) sends.Add((kv.Key.Item1, kv.Key.Item2, pairs.ContainsKey(kv.Key) ? "Stay" : "Enter", kv.Value.trigger, kv.Value.n, kv.Value.p));
            foreach (var kv in pairs)
                if (!now.ContainsKey(kv.Key) && present.Contains(kv.Key.Item1) && present.Contains(kv.Key.Item2))
                    sends.Add((kv.Key.Item1, kv.Key.Item2, "Exit", kv.Value, Vector3.zero, Vector3.zero));
            pairs = new Dictionary<(Collider, Collider), bool>();
            foreach (var kv in now) pairs[kv.Key] = kv.Value.trigger;

            foreach (var s in sends)
            {
                if (s.trigger)
                {
                    Tell(s.a, "OnTrigger" + s.phase, s.b);
                    Tell(s.b, "OnTrigger" + s.phase, s.a);
                    continue;
                }
                bool exit = s.phase == "Exit";
                Tell(s.a, "OnCollision" + s.phase, new Collision { gameObject = Owner(s.b), contacts = exit ? new ContactPoint[0] : new[] { new ContactPoint { m_Point = s.p, m_Normal = s.n } } });
                Tell(s.b, "OnCollision" + s.phase, new Collision { gameObject = Owner(s.a), contacts = exit ? new ContactPoint[0] : new[] { new ContactPoint { m_Point = s.p, m_Normal = -s.n } } });
            }
        }

        static bool Dynamic(Rigidbody rb) => !ReferenceEquals(rb, null) && !rb.isKinematic;

        static void Shift(Rigidbody rb, Vector3 delta, Shape[] shapes)
        {
            rb.transform.position += delta;
            for (int k = 0; k < shapes.Length; k++) if (ReferenceEquals(shapes[k].rb, rb)) shapes[k].c += delta;
        }

        static GameObject Owner(Collider c)
        {
            Rigidbody rb = c.attached;
            return rb ? rb.gameObject : c.gameObject;
        }

        static void Tell(Collider c, string message, object arg)
        {
            if (!c || !c.gameObject) return;
            GameObject g = c.gameObject;
            g.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = c.attached;
            if (rb && rb.gameObject != g) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
