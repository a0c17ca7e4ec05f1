// Stand-in for Unity's colliders (Collider, BoxCollider, CharacterController, Rigidbody): not Unity's code,
// written from the game's calls. Each collider gives its world shape from its transform (position, rotation,
// lossyScale): a box (oriented) or a rounded segment (capsule).
// CharacterController.Move slides the capsule axis by axis against the other solid colliders.
// Rigidbody keeps the values set (there is no simulation).
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>World shape of a collider: an oriented box (c, q, h) or the points within r of the segment a-b.</summary>
    internal struct PhysicsShape
    {
        public bool box;
        public Vector3 c, h, a, b;
        public Quaternion q;
        public float r;

        public PhysicsShape Moved(Vector3 d) { var s = this; s.c += d; s.a += d; s.b += d; return s; }

        public Bounds Bounds()
        {
            if (!box) { var bb = new Bounds(a, Vector3.zero); bb.Encapsulate(b); bb.extents += Vector3.one * r; return bb; }
            Vector3 e = Vector3.zero;
            for (int i = 0; i < 3; i++) { var ax = Axis(i) * h[i]; e += new Vector3(Math.Abs(ax.x), Math.Abs(ax.y), Math.Abs(ax.z)); }
            return new Bounds { center = c, extents = e };
        }

        public Vector3 Axis(int i) => q * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);

        /// <summary>Signed distance from p to the surface (negative inside), the closest surface point and its normal.</summary>
        public float Distance(Vector3 p, out Vector3 closest, out Vector3 normal)
        {
            if (!box)
            {
                var s = Physics.ClosestOnSegment(a, b, p);
                var v = p - s; float m = v.magnitude;
                normal = m > 1e-6f ? v / m : Vector3.up;
                closest = s + normal * r;
                return m - r;
            }
            var lp = Quaternion.Inverse(q) * (p - c);
            var cl = new Vector3(Math.Clamp(lp.x, -h.x, h.x), Math.Clamp(lp.y, -h.y, h.y), Math.Clamp(lp.z, -h.z, h.z));
            var d = lp - cl; float dm = d.magnitude;
            Vector3 n;
            if (dm > 1e-6f) n = d / dm;
            else
            {   // inside: the nearest face
                int k = 0; float best = float.MinValue;
                for (int i = 0; i < 3; i++) { float f = Math.Abs(lp[i]) - h[i]; if (f > best) { best = f; k = i; } }
                n = Vector3.zero; n[k] = lp[k] < 0 ? -1 : 1; cl[k] = h[k] * n[k]; dm = best;
            }
            closest = c + q * cl; normal = q * n;
            return dm;
        }

        public float Distance(Vector3 p) => Distance(p, out _, out _);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Bounds bounds => Shape().Bounds();
        internal virtual PhysicsShape Shape() => default;

        internal static float MaxAbs(float x, float y, float z) => Math.Max(Math.Abs(x), Math.Max(Math.Abs(y), Math.Abs(z)));

        internal static PhysicsShape Capsule(Transform t, Vector3 center, float radius, float height, int direction)
        {
            var s = t.lossyScale; var c = t.TransformPoint(center);
            var axis = t.rotation * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
            float r = radius * MaxAbs(direction == 0 ? 0 : s.x, direction == 1 ? 0 : s.y, direction == 2 ? 0 : s.z);
            float half = Math.Max(0f, height * Math.Abs(s[direction]) * 0.5f - r);
            return new PhysicsShape { c = c, a = c - axis * half, b = c + axis * half, r = r };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override PhysicsShape Shape()
        {
            var s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            return new PhysicsShape { box = true, c = transform.TransformPoint(center), q = transform.rotation, h = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) };
        }
    }

    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public bool isGrounded { get; private set; }
        internal override PhysicsShape Shape() => Capsule(transform, center, radius, height, 1);

        /// <summary>Moves by motion, X, Z then Y in small steps; a step that would enter a solid collider (or go deeper
        /// into one it already overlaps) stops at its surface.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            var start = transform.position;
            var shape = Shape();
            var solid = Physics.Live(~0, QueryTriggerInteraction.Ignore)
                .Where(o => !o.transform.IsChildOf(transform)).Select(o => o.Shape()).ToList();
            var reach = shape.Bounds(); reach.Encapsulate(shape.Moved(motion).Bounds()); reach.extents += Vector3.one * 0.01f;
            solid.RemoveAll(o => !o.Bounds().Intersects(reach));
            bool Free(Vector3 from, Vector3 to) => solid.All(o =>
            {
                float g = Physics.Gap(shape.Moved(to), o);
                return g >= -1e-5f || g >= Physics.Gap(shape.Moved(from), o) - 1e-6f;
            });

            var flags = CollisionFlags.None;
            int steps = Math.Clamp((int)Math.Ceiling(motion.magnitude / Math.Max(0.05f, shape.r * 0.5f)), 1, 200);
            var step = motion / steps; var off = Vector3.zero;
            for (int i = 0; i < steps; i++)
                foreach (int k in new[] { 0, 2, 1 })
                {
                    if (step[k] == 0) continue;
                    var d = Vector3.zero; d[k] = step[k];
                    if (Free(off, off + d)) { off += d; continue; }
                    float lo = 0, hi = 1;
                    for (int j = 0; j < 10; j++) { float m = (lo + hi) * 0.5f; if (Free(off, off + d * m)) lo = m; else hi = m; }
                    off += d * lo;
                    flags |= k != 1 ? CollisionFlags.Sides : step.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                }
            transform.position = start + off;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
    }
}
