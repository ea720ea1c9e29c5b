/*
 * Schedules and spawns a night's enemies. Setup supplies the layout, content, difficulty
 * multipliers and parent, and must come before StartNight. StartNight expands each wave group into
 * spawn events sorted by time. Update then advances the night clock, spawns every event that has
 * come due, and stops once all are done. Ground enemies appear near an entrance, while airships
 * take the air routes in turn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    public class WaveSpawner : MonoBehaviour
    {
        public float nightTime;
        public bool running;
        public const float LeadTime = 12f; // avisos antes de o primeiro grupo chegar

        public class SpawnEvent { public float time; public EnemyDefinition def; public int entrance; public bool done; }
        public readonly List<SpawnEvent> events = new List<SpawnEvent>();

        LevelLayout layout;
        ContentSet content;
        float hpMul, dmgMul;
        Transform parent;
        int airRoute;

        public bool AllSpawned => events.TrueForAll(e => e.done);
        public int Remaining => events.FindAll(e => !e.done).Count;

        public void Setup(LevelLayout l, ContentSet c, float hp, float dmg, Transform p)
        { layout = l; content = c; hpMul = hp; dmgMul = dmg; parent = p; }

        public void StartNight(NightDefinition night)
        {
            events.Clear();
            nightTime = 0;
            running = true;
            foreach (var g in night.groups)
            {
                var def = content.Enemy(g.enemyId);
                if (def == null) { Debug.LogWarning("Inimigo não encontrado: " + g.enemyId); continue; }
                // A valid group entrance is used as is. A negative or out-of-range one picks a
                // random entrance once for the whole group.
                int fixedEnt = g.entrance >= 0 && g.entrance < layout.entrances.Count
                    ? g.entrance : UnityEngine.Random.Range(0, layout.entrances.Count);
                for (int i = 0; i < g.count; i++)
                {
                    // Only when the group's entrance is negative does each enemy get a 35% chance
                    // to roll its own random entrance.
                    int ent = g.entrance < 0 && UnityEngine.Random.value < 0.35f
                        ? UnityEngine.Random.Range(0, layout.entrances.Count) : fixedEnt;
                    // Every time is offset by LeadTime. A group with delay 0, interval 1.6 and
                    // count 3 arrives at 12, 13.6 and 15.2 seconds.
                    events.Add(new SpawnEvent { time = LeadTime + g.delay + i * g.interval, def = def, entrance = ent });
                }
            }
            events.Sort((a, b) => a.time.CompareTo(b.time));
        }

        void Update()
        {
            if (!running) return;
            nightTime += Time.deltaTime;
            foreach (var e in events)
            {
                if (e.done || e.time > nightTime) continue;
                e.done = true;
                Spawn(e.def, e.entrance);
            }
            if (AllSpawned) running = false;
        }

        public EnemyBase Spawn(EnemyDefinition d, int entrance)
        {
            if (d.isAir)
            {
                // airRoute keeps counting across calls, so successive airships cycle through the
                // routes. The entrance argument is not used for them.
                var route = layout.airRoutes[airRoute++ % layout.airRoutes.Count];
                var go = new GameObject(d.displayName);
                go.transform.SetParent(parent, false);
                var ship = go.AddComponent<AirShip>();
                ship.Init(d, hpMul, dmgMul);
                ship.SetRoute(route);
                return ship;
            }
            // The spawn point sits 3 units past the entrance along its direction from the origin,
            // shifted up to 3.5 units sideways. For an entrance at (0,0,20), side is (1,0,0),
            // giving x in [-3.5, 3.5] and z 23.
            var ent = layout.entrances[Mathf.Clamp(entrance, 0, layout.entrances.Count - 1)];
            var side = Vector3.Cross(Vector3.up, ent.normalized);
            Vector3 pos = ent + side * UnityEngine.Random.Range(-3.5f, 3.5f);
            return SpawnGround(d, pos + ent.normalized * 3f);
        }

        EnemyBase SpawnGround(EnemyDefinition d, Vector3 pos)
        {
            var go = new GameObject(d.displayName);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            // The enemy faces the world origin on the ground plane. The tiny forward term keeps
            // the look vector nonzero when the point is at the origin.
            go.transform.rotation = Quaternion.LookRotation(-Util.Flat(pos).normalized + Vector3.forward * 0.001f);
            var e = go.AddComponent<GroundEnemy>();
            e.Init(d, hpMul, dmgMul);
            return e;
        }

        /// <summary>
        /// This spawn is not added to events, so it changes neither AllSpawned nor Remaining. An
        /// unknown id does nothing.
        /// </summary>
        public void SpawnExtra(string id, Vector3 pos)
        {
            var def = content.Enemy(id);
            if (def == null) return;
            AudioManager.Play("zombie_groan", pos, 1f, 0.1f, 0f);
            SpawnGround(def, pos);
        }

        /// <summary>
        /// Yields pending events lazily with their seconds left. An event already due but not yet
        /// handled by Update reports zero or less.
        /// </summary>
        public IEnumerable<(SpawnEvent e, float timeLeft)> Upcoming(float window)
        {
            foreach (var e in events)
                if (!e.done)
                {
                    float left = e.time - nightTime;
                    if (left <= window) yield return (e, left);
                }
        }
    }
}
