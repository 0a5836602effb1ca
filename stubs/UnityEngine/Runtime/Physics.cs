// Stand-in for the Unity engine: colliders, physics queries and trigger messages (headless). Boxes
// keep to the world axes (turns of 90 degrees), as every collider of the game does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public abstract Bounds bounds { get; }

        internal bool Live { get { return m_Enabled && !_destroyed && !gameObject._isAsset && gameObject.activeInHierarchy; } }

        // Distance along the ray to the surface; a ray that starts inside does not hit.
        internal abstract bool Raycast(Ray ray, out float distance);

        internal abstract float SqrDistance(Vector3 point);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] internal Vector3 m_Center = Vector3.zero;
        [SerializeField] internal Vector3 m_Size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(transform.lossyScale, m_Size);
                Vector3 e = transform.rotation * s;
                return new Bounds(transform.TransformPoint(m_Center), new Vector3(Math.Abs(e.x), Math.Abs(e.y), Math.Abs(e.z)));
            }
        }

        internal override bool Raycast(Ray ray, out float distance)
        {
            Bounds b = bounds;
            distance = 0f;
            if (b.Contains(ray.origin)) return false;
            float tmin = 0f, tmax = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], min = b.min[i], max = b.max[i];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < min || o > max) return false;
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            distance = tmin;
            return true;
        }

        internal override float SqrDistance(Vector3 point) { return bounds.SqrDistance(point); }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] internal Vector3 m_Center = Vector3.zero;
        [SerializeField] internal float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal Vector3 WorldCenter { get { return transform.TransformPoint(m_Center); } }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(2 * r, 2 * r, 2 * r)); } }

        internal override bool Raycast(Ray ray, out float distance)
        {
            distance = 0f;
            Vector3 oc = ray.origin - WorldCenter;
            float r = WorldRadius, c = Vector3.Dot(oc, oc) - r * r;
            if (c <= 0f) return false;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - c;
            if (b > 0f || disc < 0f) return false;
            distance = -b - (float)Math.Sqrt(disc);
            return true;
        }

        internal override float SqrDistance(Vector3 point)
        {
            float d = Math.Max(0f, Vector3.Distance(point, WorldCenter) - WorldRadius);
            return d * d;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        /// <summary>
        /// Only point and distance are filled here; Unity's RaycastHit also carries a surface
        /// normal.
        /// </summary>
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    /// <summary>
    /// Collision carries no data in this stub, while Unity's holds the contacts, the other collider
    /// and the relative velocity.
    /// </summary>
    public class Collision { }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in World.SceneObjects())
                foreach (Component c in go._components)
                    if (c is Collider col && col.Live) list.Add(col);
            return list;
        }

        // The nearest hit within maxDistance, triggers included.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            RaycastHit[] hits = RaycastAll(new Ray(origin, direction), maxDistance);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity); }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
                if (c.Raycast(ray, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders().Where(c => c.SqrDistance(position) <= radius * radius).ToArray();
        }

        // Faces that only touch do not overlap.
        static bool Overlap(Collider a, Collider b, Bounds ba, Bounds bb)
        {
            const float eps = 1e-4f;
            if (a is SphereCollider sa && b is SphereCollider sb)
                return Vector3.Distance(sa.WorldCenter, sb.WorldCenter) < sa.WorldRadius + sb.WorldRadius - eps;
            if (a is SphereCollider s) return Math.Sqrt(bb.SqrDistance(s.WorldCenter)) < s.WorldRadius - eps;
            if (b is SphereCollider s2) return Math.Sqrt(ba.SqrDistance(s2.WorldCenter)) < s2.WorldRadius - eps;
            for (int i = 0; i < 3; i++)
                if (ba.max[i] - bb.min[i] <= eps || bb.max[i] - ba.min[i] <= eps) return false;
            return true;
        }

        // OnTriggerEnter reaches the scripts on both objects when two colliders, one of them a
        // trigger, start to overlap.
        internal static void Simulate()
        {
            // Swept along the axis where the colliders spread most, so that only neighbours meet.
            Collider[] all = Colliders().ToArray();
            Bounds[] bounds = all.Select(c => c.bounds).ToArray();
            float spreadX = bounds.Length == 0 ? 0 : bounds.Max(b => b.center.x) - bounds.Min(b => b.center.x);
            float spreadZ = bounds.Length == 0 ? 0 : bounds.Max(b => b.center.z) - bounds.Min(b => b.center.z);
            int axis = spreadX > spreadZ ? 0 : 2;
            int[] order = Enumerable.Range(0, all.Length).OrderBy(i => bounds[i].min[axis]).ToArray();
            all = order.Select(i => all[i]).ToArray();
            bounds = order.Select(i => bounds[i]).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length && bounds[j].min[axis] <= bounds[i].max[axis]; j++)
                {
                    // Pairs are tested whether or not either object has a Rigidbody, though Unity
                    // sends trigger messages only when at least one of the two has one.
                    if (!all[i].m_IsTrigger && !all[j].m_IsTrigger) continue;
                    if (!bounds[i].Intersects(bounds[j]) || !Overlap(all[i], all[j], bounds[i], bounds[j])) continue;
                    var pair = all[i].GetInstanceID() < all[j].GetInstanceID() ? (all[i], all[j]) : (all[j], all[i]);
                    now.Add(pair);
                    if (!_touching.Contains(pair)) entered.Add(pair);
                }
            }
            // Pairs that stopped overlapping simply drop out of the set. No OnTriggerExit or
            // OnTriggerStay is sent, as Unity would send.
            _touching.Clear();
            _touching.UnionWith(now);
            foreach (var (a, b) in entered)
            {
                if (a.Live && b.Live) a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
                if (a.Live && b.Live) b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
            }
        }

        internal static void Clear() { _touching.Clear(); }
    }
}
