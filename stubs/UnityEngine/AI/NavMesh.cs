// Stand-in for the Unity engine API: navigation. A baked surface is the set of ground pieces
// (colliders whose top lies at most 0.5 m above the surface's root) under its root; agents walk
// in a straight line over it toward their destination. Obstacles are holders and carve nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }
    public enum NavMeshObstacleShape { Capsule, Box }
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
        public float distance { get; internal set; }
        public bool hit { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal static readonly List<(Object owner, Bounds box)> baked = new List<(Object, Bounds)>();
        static IEnumerable<Bounds> areas => baked.Where(a => a.owner).Select(a => a.box);

        /// <summary>The closest point of the walkable ground within maxDistance of p.</summary>
        public static bool SamplePosition(Vector3 p, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // areaMask is ignored here, so every baked area counts, while Unity only samples areas
            // whose bit is set in the mask.
            hit = default;
            float best = float.MaxValue;
            foreach (var a in areas)
            {
                var q = new Vector3(Mathf.Clamp(p.x, a.min.x, a.max.x), a.max.y, Mathf.Clamp(p.z, a.min.z, a.max.z));
                float d = Vector3.Distance(p, q);
                if (d <= maxDistance && d < best) { best = d; hit = new NavMeshHit { position = q, distance = d, hit = true }; }
            }
            return hit.hit;
        }
        internal static bool OnMesh(Vector3 p) => areas.Any(a => p.x >= a.min.x - 0.01f && p.x <= a.max.x + 0.01f && p.z >= a.min.z - 0.01f && p.z <= a.max.z + 0.01f && Mathf.Abs(p.y - a.max.y) < 0.6f);
        public static void RemoveAllNavMeshData() => baked.Clear();
    }

    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Capsule;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool carving { get; set; }
    }

    public class NavMeshAgent : MonoBehaviour
    {
        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float angularSpeed { get; set; } = 120f;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float stoppingDistance { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        /// <summary>
        /// This is always false because SetDestination settles the path at once; in Unity a path is
        /// computed over later frames and this reads true in the meantime.
        /// </summary>
        public bool pathPending => false;
        public bool hasPath { get; private set; }
        public Vector3 velocity { get; set; }
        public Vector3 destination { get => dest; set => SetDestination(value); }
        public NavMeshPathStatus pathStatus { get; private set; }
        public bool isOnNavMesh => isActiveAndEnabled && NavMesh.OnMesh(transform.position);
        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0f;
                var d = end - transform.position; d.y = 0; return d.magnitude;
            }
        }
        Vector3 dest, end;

        /// <summary>Heads for the closest walkable point to p; the path is partial when that point
        /// is not p itself.</summary>
        public bool SetDestination(Vector3 p)
        {
            dest = p;
            if (!NavMesh.SamplePosition(p, out var hit, float.MaxValue, NavMesh.AllAreas)) { hasPath = false; pathStatus = NavMeshPathStatus.PathInvalid; return false; }
            end = hit.position; hasPath = true;
            var off = p - end; off.y = 0;
            pathStatus = off.magnitude > 0.1f ? NavMeshPathStatus.PathPartial : NavMeshPathStatus.PathComplete;
            return true;
        }
        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }
        public bool Warp(Vector3 p) { transform.position = p; ResetPath(); return NavMesh.OnMesh(p); }

        void Update()
        {
            if (!hasPath || isStopped || !NavMesh.OnMesh(transform.position)) { velocity = Vector3.zero; return; }
            var pos = transform.position;
            var to = end - pos; to.y = 0;
            float dist = to.magnitude;
            if (dist <= Mathf.Max(stoppingDistance, 0.01f)) { velocity = Vector3.zero; if (stoppingDistance <= 0.01f) hasPath = false; return; }
            float step = Mathf.Min(dist, speed * Time.deltaTime);
            var dir = to / dist;
            // Velocity jumps straight to full speed and acceleration is never read, unlike Unity,
            // where the agent speeds up at its acceleration rate.
            velocity = dir * speed;
            transform.position = new Vector3(pos.x + dir.x * step, end.y, pos.z + dir.z * step);
            if (updateRotation) transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), angularSpeed * Time.deltaTime);
        }
    }
}

namespace Unity.AI.Navigation
{
    public enum CollectObjects { All, Volume, Children }

    public class NavMeshSurface : MonoBehaviour
    {
        public CollectObjects collectObjects { get; set; }
        public NavMeshCollectGeometry useGeometry { get; set; }

        /// <summary>Adds the tops of the low colliders in scope to the walkable ground.</summary>
        public void BuildNavMesh()
        {
            // useGeometry is ignored and Volume collects the same colliders as All, whereas
            // Unity's NavMeshSurface limits Volume to objects overlapping its box.
            var cols = collectObjects == CollectObjects.Children
                ? GetComponentsInChildren<Collider>()
                : Object.FindObjectsByType<Collider>(FindObjectsSortMode.None);
            float baseY = transform.position.y;
            NavMesh.baked.RemoveAll(a => !a.owner || a.owner == this);
            foreach (var c in cols)
            {
                var b = c.bounds;
                if (c.enabled && !c.isTrigger && b.max.y <= baseY + 0.5f && b.size.x > 0 && b.size.z > 0) NavMesh.baked.Add((this, b));
            }
        }
    }
}
