// Stand-in for Unity's physics, kept plain: rigidbodies integrate velocity and gravity and come to rest on top
// of a solid BoxCollider under them; a body's solid collider is stopped sideways by a static or kinematic solid
// box and pushes a free body it runs into; a CharacterJoint pulls its body back toward its rest pose relative to
// its connectedBody, with damping; sphere and box colliders (boxes axis-aligned); overlap and ray queries;
// OnTriggerEnter / OnTriggerExit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Acceleration and VelocityChange, which are absent here.
    /// </summary>
    public enum ForceMode { Force, Impulse }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezeRotationX = 16, FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        /// <summary>
        /// angularVelocity and constraints are only stored: Simulate never rotates a body or reads
        /// these freezes, while Unity integrates angular velocity and honours them.
        /// </summary>
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            linearVelocity += mode == ForceMode.Impulse ? force / mass : force * (Time.fixedDeltaTime / mass);
        }

        internal override string Describe() => isKinematic ? "Rigidbody kinematic" : "Rigidbody v=" + linearVelocity;
    }

    /// <summary>
    /// Has no behaviour: Simulate never reads it, so the two bodies move independently. In Unity, a
    /// fixed joint locks them together.
    /// </summary>
    public class FixedJoint : Component { }

    /// <summary>Ties its body to connectedBody: each step pulls it back, with damping, to where it first rested relative to that body.</summary>
    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody;
        internal Vector3? rest;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// Always the transform's position, so colliders here have no offset. Unity's BoxCollider
        /// and SphereCollider have a center property that shifts them from the transform.
        /// </summary>
        internal Vector3 WorldCenter => transform.position;
        internal abstract Vector3 HalfExtents { get; }
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy && !gameObject.isPrefab;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 HalfExtents
        {
            get { Vector3 s = Vector3.Scale(size, transform.lossyScale); return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) / 2; }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override Vector3 HalfExtents => Vector3.one * WorldRadius;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// A fixed float used only on y. Unity's Physics.gravity is a settable Vector3.
        /// </summary>
        public const float gravity = -9.81f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() => Engine.LiveComponents(typeof(Collider)).Cast<Collider>().Where(c => c.enabled).ToList();

        internal static void Simulate(float dt)
        {
            Joints(dt);
            var solids = Colliders().OfType<BoxCollider>().Where(b => !b.isTrigger).ToList();
            foreach (Rigidbody rb in Engine.LiveComponents(typeof(Rigidbody)))
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.linearVelocity.y += gravity * dt;
                Vector3 pos = rb.transform.position, next = pos + rb.linearVelocity * dt;
                Collider own = OwnColliders(rb).FirstOrDefault(c => !c.isTrigger);
                if (own != null) next = Collide(rb, own, pos, next, solids);
                float below = own == null ? 0 : pos.y - (own.WorldCenter.y - own.HalfExtents.y);
                foreach (var box in solids)
                {
                    if (box.transform.IsChildOf(rb.transform)) continue;
                    Vector3 c = box.WorldCenter, h = box.HalfExtents;
                    float top = c.y + h.y;
                    if (Math.Abs(next.x - c.x) > h.x || Math.Abs(next.z - c.z) > h.z) continue;
                    if (pos.y - below >= top - 0.05f && next.y - below < top)
                    {
                        next.y = top + below;
                        rb.linearVelocity.y = 0;
                        rb.linearVelocity.x *= 1 - Math.Min(1, 5 * dt);
                        rb.linearVelocity.z *= 1 - Math.Min(1, 5 * dt);
                    }
                }
                rb.transform.position = next;
            }
            UpdateTriggers();
        }

        /// <summary>Stops the sideways move, axis by axis, where it would enter a static or kinematic solid box it is
        /// not already in; a free body in the way takes the mover's horizontal velocity. Own colliders sit on the body.</summary>
        static Vector3 Collide(Rigidbody rb, Collider own, Vector3 pos, Vector3 next, List<BoxCollider> solids)
        {
            Vector3 h = own.HalfExtents;
            var others = solids.Where(b => !b.transform.IsChildOf(rb.transform) && !Inside(pos, h, b)).ToList();
            bool Blocked(Vector3 at)
            {
                bool blocked = false;
                foreach (var box in others.Where(b => Inside(at, h, b)))
                {
                    Rigidbody other = box.attachedRigidbody;
                    if (other == null || other.isKinematic) blocked = true;
                    else { other.linearVelocity.x = rb.linearVelocity.x; other.linearVelocity.z = rb.linearVelocity.z; }
                }
                return blocked;
            }
            if (Blocked(new Vector3(next.x, pos.y, pos.z))) { next.x = pos.x; rb.linearVelocity.x = 0; }
            if (Blocked(new Vector3(next.x, pos.y, next.z))) { next.z = pos.z; rb.linearVelocity.z = 0; }
            return next;
        }

        /// <summary>Whether a box at this center overlaps the solid box by more than a touch.</summary>
        static bool Inside(Vector3 center, Vector3 half, BoxCollider box)
        {
            Vector3 d = center - box.WorldCenter, h = half + box.HalfExtents - Vector3.one * 0.01f;
            return Math.Abs(d.x) < h.x && Math.Abs(d.y) < h.y && Math.Abs(d.z) < h.z;
        }

        const float JointSpring = 100f, JointDamper = 20f;

        /// <summary>Each joint's body gets a spring velocity toward its rest offset in the connected body's frame, damped against that body's velocity.</summary>
        static void Joints(float dt)
        {
            foreach (CharacterJoint j in Engine.LiveComponents(typeof(CharacterJoint)))
            {
                Rigidbody rb = j.GetComponent<Rigidbody>(), to = j.connectedBody;
                Transform t = to.transform;
                j.rest ??= Quaternion.Inverse(t.rotation) * (rb.transform.position - t.position);
                Vector3 pull = t.position + t.rotation * j.rest.Value - rb.transform.position;
                rb.linearVelocity += (pull * JointSpring - (rb.linearVelocity - to.linearVelocity) * JointDamper) * dt;
            }
        }

        static Collider[] OwnColliders(Rigidbody rb) => rb.gameObject.components.OfType<Collider>().Where(c => c.Live).ToArray();

        static void UpdateTriggers()
        {
            var all = Colliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject) continue;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra == null && rb == null || ra != null && ra == rb) continue;
                    if (Overlap(a, b)) now.Add((a, b));
                }
            foreach (var p in now) if (!touching.Contains(p)) Notify(p, "OnTriggerEnter");
            foreach (var p in touching) if (!now.Contains(p) && p.Item1.Live && p.Item2.Live) Notify(p, "OnTriggerExit");
            touching = now;
        }

        static void Notify((Collider a, Collider b) p, string message)
        {
            Send(p.a, p.b, message);
            if (p.a.Live && p.b.Live) Send(p.b, p.a, message);
        }

        static void Send(Collider self, Collider other, string message)
        {
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var c in go.components.OfType<MonoBehaviour>().Where(m => m.awakeCalled).ToList())
                    if (!c.destroyed) Engine.Send(c, message, other);
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa && b is SphereCollider sb)
                return Vector3.Distance(sa.WorldCenter, sb.WorldCenter) <= sa.WorldRadius + sb.WorldRadius;
            if (a is SphereCollider s1) return SphereBox(s1.WorldCenter, s1.WorldRadius, b);
            if (b is SphereCollider s2) return SphereBox(s2.WorldCenter, s2.WorldRadius, a);
            Vector3 d = a.WorldCenter - b.WorldCenter, h = a.HalfExtents + b.HalfExtents;
            return Math.Abs(d.x) <= h.x && Math.Abs(d.y) <= h.y && Math.Abs(d.z) <= h.z;
        }

        static bool SphereBox(Vector3 center, float radius, Collider box)
        {
            Vector3 c = box.WorldCenter, h = box.HalfExtents;
            Vector3 closest = new Vector3(Math.Clamp(center.x, c.x - h.x, c.x + h.x), Math.Clamp(center.y, c.y - h.y, c.y + h.y), Math.Clamp(center.z, c.z - h.z, c.z + h.z));
            return Vector3.Distance(closest, center) <= radius;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) =>
            Colliders().Where(c => c is SphereCollider s ? Vector3.Distance(s.WorldCenter, position) <= s.WorldRadius + radius : SphereBox(position, radius, c)).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders())
            {
                float? t = c is SphereCollider s ? RaySphere(ray, s.WorldCenter, s.WorldRadius) : RayBox(ray, c.WorldCenter, c.HalfExtents);
                if (t.HasValue && t.Value <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = t.Value });
            }
            return hits.ToArray();
        }

        static float? RaySphere(Ray ray, Vector3 c, float r)
        {
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            if (q <= 0 || disc < 0) return null;
            float t = -b - (float)Math.Sqrt(disc);
            return t >= 0 ? t : (float?)null;
        }

        static float? RayBox(Ray ray, Vector3 c, Vector3 h)
        {
            float tmin = 0, tmax = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { c.x - h.x, c.y - h.y, c.z - h.z }, hi = { c.x + h.x, c.y + h.y, c.z + h.z };
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                if (o[i] < lo[i] || o[i] > hi[i]) inside = false;
                if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < lo[i] || o[i] > hi[i]) return null; continue; }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
                if (tmin > tmax) return null;
            }
            return inside ? (float?)null : tmin;
        }

        internal static void Reset() => touching.Clear();
    }
}
