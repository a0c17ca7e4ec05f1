// Stand-in for Unity's UnityEngine.Physics queries (Raycast, SphereCast, SphereCastAll, OverlapBox), Ray and
// RaycastHit: not Unity's code, written from the game's calls. Computed geometrically against the enabled
// colliders of active objects: casts march along the ray by the exact distance to each shape (sphere tracing),
// overlaps use the separating axes (box-box) or the nearest point of a segment (spheres, capsules).
// As in Unity: a ray or single sphere cast ignores colliders that hold its start; SphereCastAll reports them
// at distance 0 with point zero and the normal against the direction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin;
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = ~0;
        public static bool queriesHitTriggers = true;

        // Bounds are computed from the transforms at each query here: there is nothing to sync.
        public static void SyncTransforms() { }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, q, out hit);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction.normalized, radius, maxDistance, layerMask, q, out hit);

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Live(layerMask, q))
            {
                var s = c.Shape();
                if (s.Distance(ray.origin) < radius) hits.Add(new RaycastHit { collider = c, normal = -ray.direction });
                else if (Sweep(s, ray.origin, ray.direction, radius, maxDistance, out var h)) { h.collider = c; hits.Add(h); }
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers,
            QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            if (orientation.x == 0 && orientation.y == 0 && orientation.z == 0 && orientation.w == 0) orientation = Quaternion.identity;
            var box = new PhysicsShape { box = true, c = center, q = orientation, h = halfExtents };
            return Live(layerMask, q).Where(c => Overlap(box, c.Shape())).ToArray();
        }

        /// <summary>Enabled colliders of active objects in the scenes, by layer mask and trigger rule.</summary>
        internal static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            return Engine.gameObjects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).ToList()
                .SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled && (triggers || !c.isTrigger));
        }

        static bool Cast(Vector3 o, Vector3 d, float radius, float max, int layerMask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default; bool any = false;
            foreach (var c in Live(layerMask, q))
            {
                var s = c.Shape();
                if (s.Distance(o) < radius) continue;
                if (Sweep(s, o, d, radius, any ? hit.distance : max, out var h)) { h.collider = c; hit = h; any = true; }
            }
            return any;
        }

        /// <summary>First touch of a sphere of radius r moving from o along the unit direction d, within max.</summary>
        static bool Sweep(PhysicsShape s, Vector3 o, Vector3 d, float r, float max, out RaycastHit hit)
        {
            hit = default;
            var b = s.Bounds(); b.extents += Vector3.one * (r + 1e-3f);
            float t0 = 0, t1 = max;
            for (int i = 0; i < 3; i++)
            {   // slab test against the bounds: where the search starts and ends
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < b.min[i] || o[i] > b.max[i]) return false; continue; }
                float ta = (b.min[i] - o[i]) / d[i], tb = (b.max[i] - o[i]) / d[i];
                t0 = Math.Max(t0, Math.Min(ta, tb)); t1 = Math.Min(t1, Math.Max(ta, tb));
                if (t0 > t1) return false;
            }
            // After 200 steps without a touch the cast reports no hit here, unlike Unity's exact
            // casts.
            for (int i = 0; i < 200; i++)
            {
                var p = o + d * t0;
                float dist = s.Distance(p, out var cp, out var n) - r;
                if (dist < 1e-4f) { hit = new RaycastHit { point = cp, normal = n, distance = t0 }; return true; }
                t0 += dist;
                if (t0 > t1) return false;
            }
            return false;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a; float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / l, 0f, 1f);
        }

        /// <summary>Whether two shapes overlap (touching at a distance below 1e-5 counts as apart).</summary>
        internal static bool Overlap(PhysicsShape x, PhysicsShape y)
        {
            if (x.box && y.box) return BoxBox(x, y);
            return x.box ? Gap(y, x) < -1e-5f : Gap(x, y) < -1e-5f;
        }

        /// <summary>Distance between the round shape x and y, negative when they overlap: the least distance from x's
        /// segment to y (convex along the segment, so a ternary search finds it), less x's radius.</summary>
        internal static float Gap(PhysicsShape x, PhysicsShape y)
        {
            float lo = 0, hi = 1;
            for (int i = 0; i < 30 && (x.b - x.a).sqrMagnitude > 1e-12f; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (y.Distance(Vector3.Lerp(x.a, x.b, m1)) < y.Distance(Vector3.Lerp(x.a, x.b, m2))) hi = m2; else lo = m1;
            }
            return y.Distance(Vector3.Lerp(x.a, x.b, (lo + hi) / 2)) - x.r;
        }

        static bool BoxBox(PhysicsShape x, PhysicsShape y)
        {
            var axes = new List<Vector3>();
            for (int i = 0; i < 3; i++) { axes.Add(x.Axis(i)); axes.Add(y.Axis(i)); }
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) { var c = Vector3.Cross(x.Axis(i), y.Axis(j)); if (c.sqrMagnitude > 1e-8f) axes.Add(c.normalized); }
            var d = y.c - x.c;
            foreach (var l in axes)
            {
                float rx = 0, ry = 0;
                for (int i = 0; i < 3; i++) { rx += x.h[i] * Math.Abs(Vector3.Dot(x.Axis(i), l)); ry += y.h[i] * Math.Abs(Vector3.Dot(y.Axis(i), l)); }
                if (Math.Abs(Vector3.Dot(d, l)) > rx + ry - 1e-5f) return false;
            }
            return true;
        }
    }
}
