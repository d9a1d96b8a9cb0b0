// Stand-in for Unity's physics (UnityEngine), kept plain: box colliders and the character controller
// are world-space boxes; triggers, the character controller's Move, falling rigidbodies and raycasts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Intersects ignores overlaps of up to 1e-4 on each axis, whereas Unity's Bounds.Intersects
    /// counts boxes that merely touch.
    /// </summary>
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        // Boxes that only touch do not intersect.
        public bool Intersects(Bounds o) =>
            min.x < o.max.x - 1e-4f && max.x > o.min.x + 1e-4f && min.y < o.max.y - 1e-4f && max.y > o.min.y + 1e-4f && min.z < o.max.z - 1e-4f && max.z > o.min.z + 1e-4f;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);
        /// <summary>
        /// Only position and scale are applied, so a rotated collider keeps an unrotated box,
        /// whereas Unity's bounds enclose the rotated shape.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var b = LocalBox;
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(b.center), new Vector3(Math.Abs(b.extents.x * s.x), Math.Abs(b.extents.y * s.y), Math.Abs(b.extents.z * s.z)) * 2f);
            }
        }
        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Vector3 moveDirection { get; internal set; }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; } = new Vector3(0, 1, 0);
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        /// <summary>
        /// A box of the given radius and height stands in for Unity's capsule, so its corners
        /// collide where a capsule would not.
        /// </summary>
        internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2, height, radius * 2));

        // Moves axis by axis, stopping at non-trigger colliders.
        public CollisionFlags Move(Vector3 motion)
        {
            var flags = CollisionFlags.None;
            Vector3 start = transform.position;
            var hits = new List<Collider>();
            for (int axis = 0; axis < 3; axis++)
            {
                float d = axis == 0 ? motion.x : axis == 1 ? motion.y : motion.z;
                if (d == 0) continue;
                Vector3 step = axis == 0 ? new Vector3(d, 0, 0) : axis == 1 ? new Vector3(0, d, 0) : new Vector3(0, 0, d);
                transform.position += step;
                var blocker = Physics.Overlapping(this).FirstOrDefault(c => !c.isTrigger);
                if (blocker == null) continue;
                var me = bounds; var other = blocker.bounds;
                float push = d > 0 ? Get(other.min, axis) - Get(me.max, axis) : Get(other.max, axis) - Get(me.min, axis);
                transform.position += axis == 0 ? new Vector3(push, 0, 0) : axis == 1 ? new Vector3(0, push, 0) : new Vector3(0, 0, push);
                flags |= axis != 1 ? CollisionFlags.Sides : d < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                if (!hits.Contains(blocker)) hits.Add(blocker);
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            velocity = (transform.position - start) / Time.deltaTime;
            foreach (var c in hits)
                foreach (var mb in gameObject.components.OfType<MonoBehaviour>().ToArray())
                    if (mb.enabled) Engine.Send(mb, "OnControllerColliderHit", new ControllerColliderHit { controller = this, collider = c, moveDirection = motion.normalized });
            return flags;
        }

        static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Clear() => touching.Clear();

        static IEnumerable<Collider> All() =>
            Engine.Components<Collider>().Where(c => c.Live).ToArray();

        internal static IEnumerable<Collider> Overlapping(Collider self)
        {
            var b = self.bounds;
            return All().Where(c => !IsUnder(c.transform, self.transform) && c.bounds.Intersects(b) && !Mirrors(c, self));
        }

        // A remote copy stands for the object on another client, so it does not meet the one it mirrors.
        static bool Mirrors(Collider a, Collider b)
        {
            var x = a.GetComponentInParent<Photon.Pun.PhotonView>();
            var y = b.GetComponentInParent<Photon.Pun.PhotonView>();
            return x != null && y != null && x != y && x.ViewID == y.ViewID && (x.remoteCopy || y.remoteCopy);
        }

        static bool IsUnder(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }

        internal static void Step()
        {
            float dt = Time.deltaTime;
            foreach (var rb in Engine.Components<Rigidbody>())
            {
                if (rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                rb.velocity += gravity * dt;
                rb.velocity *= 1f / (1f + rb.drag * dt);
                rb.angularVelocity *= 1f / (1f + rb.angularDrag * dt);
                var own = rb.GetComponent<Collider>();
                rb.transform.position += rb.velocity * dt;
                if (own == null || !own.Live || own.isTrigger) continue;
                var floor = Overlapping(own).FirstOrDefault(c => !c.isTrigger && c.attachedRigidbody != rb);
                if (floor != null && rb.velocity.y <= 0)
                {
                    // Comes to rest on top of what it fell onto.
                    rb.transform.position += new Vector3(0, floor.bounds.max.y - own.bounds.min.y, 0);
                    rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
                    rb.angularVelocity = Vector3.zero;
                }
            }
            var now = new HashSet<(Collider, Collider)>();
            var all = All().ToArray();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject) continue;
                    if (!Moves(a) && !Moves(b)) continue;
                    if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                }
            foreach (var pair in now) Notify(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching.ToArray()) if (!now.Contains(pair)) Notify(pair, "OnTriggerExit");
            touching.Clear();
            touching.UnionWith(now);
        }

        // As in Unity, a trigger pair needs a rigidbody or a character controller.
        static bool Moves(Collider c) => c is CharacterController || c.attachedRigidbody != null;

        static void Notify((Collider, Collider) pair, string message)
        {
            Send(pair.Item1.gameObject, message, pair.Item2);
            Send(pair.Item2.gameObject, message, pair.Item1);
        }

        /// <summary>
        /// Disabled behaviours get no trigger message here, while Unity also sends trigger events
        /// to disabled MonoBehaviours.
        /// </summary>
        static void Send(GameObject g, string message, Collider other)
        {
            if (g.destroyed) return;
            foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                if (mb.enabled && !mb.destroyed) Engine.Send(mb, message, other);
        }

        /// <summary>
        /// From an origin inside a box this reports a hit at distance 0, whereas Unity's raycasts
        /// miss any collider that contains the origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = maxDistance;
            foreach (var c in All())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (RayBox(origin, direction, c.bounds, out float t) && t <= best)
                {
                    best = t;
                    hitInfo = new RaycastHit { collider = c, distance = t, point = origin + direction * t };
                }
            }
            return hitInfo.collider != null;
        }

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t)
        {
            float tmin = 0, tmax = float.MaxValue;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { b.min.x, b.min.y, b.min.z }, maxs = { b.max.x, b.max.y, b.max.z };
            t = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-8f) { if (os[i] < mins[i] || os[i] > maxs[i]) return false; continue; }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            return true;
        }
    }
}
