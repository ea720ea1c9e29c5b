// Stand-in for the Unity engine API: colliders and the physics queries the game makes – rays
// and boxes tested against each enabled collider's world bounds. No rigid-body simulation.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>
        /// This always gives the collider's own transform. Unity gives the attached Rigidbody's
        /// transform when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        bool on = true;
        public bool enabled { get => on; set => on = value; }
        public bool isTrigger { get; set; }
        /// <summary>The axis-aligned world box around the collider's local shape.</summary>
        public Bounds bounds
        {
            get
            {
                var (c, half) = LocalBox();
                var t = transform;
                var b = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
                return b;
            }
        }
        internal abstract (Vector3 center, Vector3 half) LocalBox();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override (Vector3, Vector3) LocalBox() => (center, size * 0.5f);
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override (Vector3, Vector3) LocalBox() => (center, Vector3.one * radius);
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override (Vector3, Vector3) LocalBox() => (center, new Vector3(radius, Mathf.Max(radius, height * 0.5f), radius));
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override (Vector3, Vector3) LocalBox() => sharedMesh != null ? (sharedMesh.bounds.center, sharedMesh.bounds.extents) : (Vector3.zero, Vector3.zero);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 velocity { get; set; }
    }

    public static class Physics
    {
        static IEnumerable<Collider> Active()
            => Object.FindObjectsByType<Collider>(FindObjectsSortMode.None).Where(c => c.enabled);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Active())
                if (c.bounds.IntersectRay(ray, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
            return hits.ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity)
        {
            var all = RaycastAll(ray, maxDistance);
            hit = all.OrderBy(h => h.distance).FirstOrDefault();
            return all.Length > 0;
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            var box = new Bounds(center, halfExtents * 2f);
            return Active().Where(c => c.bounds.Intersects(box)).ToArray();
        }
        /// <summary>
        /// The sphere is tested as a cube whose half-size is the radius, so colliders near the
        /// cube's corners count as overlapping. Unity tests the actual sphere.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 center, float radius)
            => OverlapBox(center, Vector3.one * radius);
    }
}
