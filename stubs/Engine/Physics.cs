// Stand-in for Unity's physics (UnityEngine): box colliders, rigidbodies that move by their
// velocity and gravity, raycasts, and trigger and collision events. No collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody r) return r;
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;

        // The world box around the rotated collider.
        public override Bounds bounds
        {
            get
            {
                var half = Vector3.Scale(transform.lossyScale, size) * 0.5f;
                var rot = transform.rotation;
                Vector3 ax = rot * new Vector3(half.x, 0, 0), ay = rot * new Vector3(0, half.y, 0), az = rot * new Vector3(0, 0, half.z);
                var extents = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(transform.TransformPoint(center), extents * 2);
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is a fixed downward pull here; Unity's Physics.gravity is a settable vector, (0,
        /// -9.81, 0) by default.
        /// </summary>
        public const float Gravity = 9.81f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Clear() => touching.Clear();

        static List<Collider> Colliders() => EngineLoop.objects.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled && !c.IsDead).ToList();

        /// <summary>
        /// Unlike Unity's Physics.Raycast, this one always skips triggers (Unity hits them by
        /// default), tests each collider's axis-aligned world box rather than its shape, and counts
        /// a collider that holds the origin as a hit, which Unity does not.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var dir = direction.normalized;
            foreach (var c in Colliders())
            {
                if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var b = c.bounds;
                float near = 0, far = maxDistance;
                for (var i = 0; i < 3 && near <= far; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-6f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) far = -1;
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far) return true;
            }
            return false;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            for (var i = 0; i < 3; i++)
                if (Math.Min(a.max[i], b.max[i]) - Math.Max(a.min[i], b.min[i]) < 0.001f) return false;
            return true;
        }

        // Moves the bodies, then sends Enter and Exit for pairs that began or stopped overlapping.
        internal static void Step(float dt)
        {
            foreach (var body in EngineLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Rigidbody>().ToList())
            {
                if (body.isKinematic) continue;
                if (body.useGravity) body.velocity += new Vector3(0, -Gravity * dt, 0);
                body.position += body.velocity * dt;
            }
            var all = Colliders().Select(c => (collider: c, body: c.attachedRigidbody, bounds: c.bounds)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in all.Where(c => c.body))
                foreach (var b in all)
                    if (a.collider != b.collider && a.body != b.body && !now.Contains((b.collider, a.collider)) && Overlap(a.bounds, b.bounds))
                        now.Add((a.collider, b.collider));
            foreach (var pair in now.Where(p => !touching.Contains(p) && !touching.Contains((p.Item2, p.Item1))).ToList())
                Notify(pair, "Enter");
            foreach (var pair in touching.Where(p => !now.Contains(p) && !now.Contains((p.Item2, p.Item1))).ToList())
                if (pair.Item1 && pair.Item2) Notify(pair, "Exit");
            touching = now;
        }

        /// <summary>
        /// Only Enter and Exit are ever sent; Unity also sends OnTriggerStay and OnCollisionStay on
        /// each step that a pair keeps touching.
        /// </summary>
        static void Notify((Collider a, Collider b) pair, string phase)
        {
            var trigger = pair.a.isTrigger || pair.b.isTrigger;
            foreach (var (self, other) in new[] { (pair.a, pair.b), (pair.b, pair.a) })
                foreach (var script in self.gameObject.components.OfType<MonoBehaviour>().ToList())
                    if (script && other)
                        EngineLoop.Send(script, (trigger ? "OnTrigger" : "OnCollision") + phase,
                            trigger ? (object)other : new Collision { collider = other });
        }
    }
}
