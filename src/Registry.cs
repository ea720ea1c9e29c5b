/*
 * Public static lists hold the active enemies, scientists, towers, generators and prisoner cages.
 * Clear empties all five at subsystem registration. Nearest scans any one list for the closest
 * living entry inside a radius, and an optional predicate can narrow that search.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    /// <summary>Registro central de entidades ativas.</summary>
    public static class Registry
    {
        public static readonly List<EnemyBase> Enemies = new List<EnemyBase>();
        public static readonly List<Scientist> Scientists = new List<Scientist>();
        public static readonly List<Tower> Towers = new List<Tower>();
        public static readonly List<Generator> Generators = new List<Generator>();
        public static readonly List<PrisonerCage> Cages = new List<PrisonerCage>();

        /// <summary>
        /// Running at SubsystemRegistration makes every play session start with empty lists.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Clear()
        {
            Enemies.Clear(); Scientists.Clear(); Towers.Clear(); Generators.Clear(); Cages.Clear();
        }

        public static T Nearest<T>(List<T> list, Vector3 from, float maxDist, System.Predicate<T> filter = null)
            where T : Component, IDamageable
        {
            T best = null;
            // Squared distances are compared, so no square roots are needed. Starting the bar at
            // maxDist squared means only entries strictly inside the radius can win, and null is
            // returned when none do. With maxDist 10 the bar is 100, so an entry 9 away (81)
            // qualifies and one exactly 10 away does not.
            float bestSq = maxDist * maxDist;
            for (int i = 0; i < list.Count; i++)
            {
                T t = list[i];
                // Unity's null check also skips components whose objects were destroyed while
                // still listed.
                if (t == null || !t.IsAlive) continue;
                if (filter != null && !filter(t)) continue;
                float sq = (t.Position - from).sqrMagnitude;
                if (sq < bestSq) { bestSq = sq; best = t; }
            }
            return best;
        }
    }
}
