// Stand-in for UnityEngine's physics and camera: axis-aligned shapes only (no rotation, no rigid bodies), raycasts, overlaps, trigger events, a top-down orthographic camera.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Every shape is a world-space axis-aligned core box (a box, a point or a vertical segment)
    // grown by a radius, so distances between shapes are per-axis interval gaps.
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal abstract void Shape(out Vector3 min, out Vector3 max, out float radius);

        /// <summary>
        /// Unlike Unity, rotation is ignored: a local point is only scaled by lossyScale and moved
        /// by position, so every collider shape, bounds and hit stays axis-aligned however the
        /// object is turned.
        /// </summary>
        internal Vector3 WorldPoint(Vector3 local)
        {
            Vector3 s = transform.lossyScale, p = transform.position;
            return new Vector3(local.x * s.x + p.x, local.y * s.y + p.y, local.z * s.z + p.z);
        }

        public Bounds bounds
        {
            get
            {
                Shape(out Vector3 min, out Vector3 max, out float r);
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, (min.z + max.z) * 0.5f),
                    new Vector3(max.x - min.x + 2 * r, max.y - min.y + 2 * r, max.z - min.z + 2 * r));
            }
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Shape(out Vector3 min, out Vector3 max, out float r);
            Vector3 c = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y),
                Mathf.Clamp(position.z, min.z, max.z));
            Vector3 d = position - c;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }

        internal bool Overlaps(Collider other)
        {
            Shape(out Vector3 a0, out Vector3 a1, out float ra);
            other.Shape(out Vector3 b0, out Vector3 b1, out float rb);
            float gx = Gap(a0.x, a1.x, b0.x, b1.x), gy = Gap(a0.y, a1.y, b0.y, b1.y), gz = Gap(a0.z, a1.z, b0.z, b1.z);
            return gx * gx + gy * gy + gz * gz <= (ra + rb) * (ra + rb);
        }

        static float Gap(float a0, float a1, float b0, float b1) => System.MathF.Max(0f, System.MathF.Max(a0 - b1, b0 - a1));

        // Distance along a unit direction to where the ray enters the shape; -1 when it misses or starts inside.
        internal float RayEntry(Vector3 o, Vector3 d)
        {
            Shape(out Vector3 min, out Vector3 max, out float r);
            if (r <= 0f) return RayBox(o, d, min, max);
            float best = Best(RaySphere(o, d, min, r), RaySphere(o, d, max, r));
            if (max.y <= min.y) return best;
            // Lateral surface of the vertical cylinder between the two cap centres.
            float ox = o.x - min.x, oz = o.z - min.z, a = d.x * d.x + d.z * d.z;
            if (a > 1e-9f)
            {
                float b = ox * d.x + oz * d.z, c = ox * ox + oz * oz - r * r, disc = b * b - a * c;
                if (disc >= 0f)
                {
                    float t = (-b - System.MathF.Sqrt(disc)) / a, y = o.y + d.y * t;
                    if (t >= 0f && y >= min.y && y <= max.y) best = Best(best, t);
                }
            }
            return best;
        }

        static float Best(float a, float b) => a < 0f ? b : b < 0f ? a : System.MathF.Min(a, b);

        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            float ox = o.x - c.x, oy = o.y - c.y, oz = o.z - c.z;
            float b = ox * d.x + oy * d.y + oz * d.z, cc = ox * ox + oy * oy + oz * oz - r * r, disc = b * b - cc;
            if (cc <= 0f || disc < 0f) return -1f;
            float t = -b - System.MathF.Sqrt(disc);
            return t >= 0f ? t : -1f;
        }

        static float RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            if (!Slab(o.x, d.x, min.x, max.x, ref tMin, ref tMax) || !Slab(o.y, d.y, min.y, max.y, ref tMin, ref tMax)
                || !Slab(o.z, d.z, min.z, max.z, ref tMin, ref tMax)) return -1f;
            return tMin >= 0f && tMin <= tMax ? tMin : -1f;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float tMin, ref float tMax)
        {
            if (System.MathF.Abs(d) < 1e-9f) return o >= lo && o <= hi;
            float t0 = (lo - o) / d, t1 = (hi - o) / d;
            if (t0 > t1) (t0, t1) = (t1, t0);
            tMin = System.MathF.Max(tMin, t0);
            tMax = System.MathF.Min(tMax, t1);
            return tMin <= tMax;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal override void Shape(out Vector3 min, out Vector3 max, out float radius)
        {
            Vector3 c = WorldPoint(center), s = transform.lossyScale;
            float hx = System.MathF.Abs(size.x * s.x) * 0.5f, hy = System.MathF.Abs(size.y * s.y) * 0.5f, hz = System.MathF.Abs(size.z * s.z) * 0.5f;
            min = new Vector3(c.x - hx, c.y - hy, c.z - hz);
            max = new Vector3(c.x + hx, c.y + hy, c.z + hz);
            radius = 0f;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override void Shape(out Vector3 min, out Vector3 max, out float r)
        {
            Vector3 s = transform.lossyScale;
            min = max = WorldPoint(center);
            r = radius * System.MathF.Max(System.MathF.Abs(s.x), System.MathF.Max(System.MathF.Abs(s.y), System.MathF.Abs(s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        /// <summary>
        /// Unity's capsule has a direction setting for the X, Y or Z axis; this stub has none and
        /// always stands along world Y.
        /// </summary>
        internal override void Shape(out Vector3 min, out Vector3 max, out float r)
        {
            Vector3 c = WorldPoint(center), s = transform.lossyScale;
            r = radius * System.MathF.Max(System.MathF.Abs(s.x), System.MathF.Abs(s.z));
            float half = System.MathF.Max(0f, height * System.MathF.Abs(s.y) * 0.5f - r);
            min = new Vector3(c.x, c.y - half, c.z);
            max = new Vector3(c.x, c.y + half, c.z);
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        // Enabled colliders of active scene objects, in scene order.
        static List<Collider> Live()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Engine.SceneObjects)
            {
                if (go == null || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is Collider col && col != null && col.enabled) list.Add(col);
            }
            return list;
        }

        /// <summary>
        /// Unity's default mask skips the Ignore Raycast layer; this overload takes no mask and
        /// tests every live collider whatever its layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity)
        {
            hit = default;
            Vector3 o = ray.origin, d = ray.direction;
            if (d == Vector3.zero) return false;
            Collider best = null;
            float bestT = maxDistance;
            foreach (Collider c in Live())
            {
                float t = c.RayEntry(o, d);
                if (t >= 0f && t <= bestT) { if (best is null || t < bestT) { best = c; bestT = t; } }
            }
            if (best is null) return false;
            hit = new RaycastHit { collider = best, point = ray.GetPoint(bestT), distance = bestT };
            return true;
        }

        public static Collider[] OverlapSphere(Vector3 center, float radius) => OverlapSphere(center, radius, ~0);

        public static Collider[] OverlapSphere(Vector3 center, float radius, int layerMask)
        {
            var result = new List<Collider>();
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if ((c.ClosestPoint(center) - center).sqrMagnitude <= radius * radius) result.Add(c);
            }
            return result.ToArray();
        }

        // An unordered pair of colliders, compared by reference (destroyed objects all equal null).
        readonly struct Pair : System.IEquatable<Pair>
        {
            public readonly Collider A, B;
            public Pair(Collider a, Collider b) { A = a; B = b; }
            public bool Equals(Pair o) => (ReferenceEquals(A, o.A) && ReferenceEquals(B, o.B)) || (ReferenceEquals(A, o.B) && ReferenceEquals(B, o.A));
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
        }

        static readonly HashSet<Pair> current = new HashSet<Pair>();
        static List<Pair> order = new List<Pair>(); // the same pairs, in the order they began

        internal static void Reset() { current.Clear(); order.Clear(); }

        /// <summary>
        /// Unity sends trigger messages only when one of the two objects has a Rigidbody, and also
        /// sends OnTriggerStay each physics step. This stub has no rigid bodies, pairs any two
        /// colliders where one is a trigger, and sends only Enter and Exit.
        /// </summary>
        internal static void UpdateTriggers()
        {
            List<Collider> live = Live();
            var now = new List<Pair>();
            var nowSet = new HashSet<Pair>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b))
                    {
                        var p = new Pair(a, b);
                        if (nowSet.Add(p)) now.Add(p);
                    }
                }
            var exits = new List<Pair>();
            var kept = new List<Pair>();
            foreach (Pair p in order)
            {
                if (nowSet.Contains(p)) kept.Add(p);
                else if (p.A != null && p.B != null) exits.Add(p); // destroyed colliders send no exit
            }
            var enters = new List<Pair>();
            foreach (Pair p in now) if (!current.Contains(p)) { enters.Add(p); kept.Add(p); }
            order = kept;
            current.Clear();
            current.UnionWith(kept);
            foreach (Pair p in exits) Send(p, "OnTriggerExit");
            foreach (Pair p in enters) Send(p, "OnTriggerEnter");
        }

        static void Send(Pair p, string method)
        {
            if (p.A != null && p.A.gameObject.activeInHierarchy) Engine.Send(p.A.gameObject, method, p.B);
            if (p.B != null && p.B.gameObject.activeInHierarchy) Engine.Send(p.B.gameObject, method, p.A);
        }
    }

    // Orthographic, looking straight down -Y: screen right = world +X, screen up = world +Z.
    public class Camera : Behaviour
    {
        public bool orthographic; // the projection below is orthographic either way
        public float orthographicSize = 5f;

        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera; this stub ignores tags and
        /// returns the first enabled camera on an active object in scene order.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneObjects)
                {
                    if (go == null || !go.activeInHierarchy) continue;
                    foreach (Component c in go.components)
                        if (c is Camera cam && cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        float PixelsPerUnit => Screen.height * 0.5f / orthographicSize;

        public Ray ScreenPointToRay(Vector3 screenPos)
        {
            Vector3 p = transform.position;
            float k = PixelsPerUnit;
            return new Ray(new Vector3(p.x + (screenPos.x - Screen.width * 0.5f) / k, p.y, p.z + (screenPos.y - Screen.height * 0.5f) / k),
                new Vector3(0f, -1f, 0f));
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 p = transform.position;
            float k = PixelsPerUnit;
            return new Vector3((world.x - p.x) * k + Screen.width * 0.5f, (world.z - p.z) * k + Screen.height * 0.5f, p.y - world.y);
        }
    }
}
