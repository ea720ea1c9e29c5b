/*
 * Lightning tower with a fixed coil column topped by an orb that is both its head and its only
 * muzzle. The empty Aim leaves the orb unrotated. While idle it throws short decorative arcs, and
 * Fire chains damage from the current target to nearby enemies along one drawn lightning path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    public class TeslaTower : Tower
    {
        /// <summary>
        /// Orb per level, set by BuildLevel or OnPrefabLevel and used as the start of arcs and
        /// chains.
        /// </summary>
        private readonly Transform[] tops = new Transform[3];
        private float ambientArc;

        protected override void BuildLevel(int lvl, Transform parent)
        {
            var body = MatLib.Lit(new Color(0.3f, 0.28f, 0.24f), 0.5f, 0.85f);
            var coil = MatLib.Lit(new Color(0.65f, 0.35f, 0.18f), 0.65f, 1f);
            var orb = MatLib.Emissive(new Color(0.2f, 0.3f, 0.5f), new Color(0.45f, 0.75f, 1f), 3f + lvl * 2f);

            // Pedestal
            Shapes.Part(PrimitiveType.Cylinder, parent, new Vector3(0, 0.9f, 0), new Vector3(1.6f, 0.5f, 1.6f), body, false);
            // Column height grows by 0.8 per level.
            float height = 3.2f + lvl * 0.8f;
            Shapes.Part(PrimitiveType.Cylinder, parent, new Vector3(0, 1.4f + height * 0.5f, 0), new Vector3(0.35f, height * 0.5f, 0.35f), body, false);

            // Bobinas
            int coils = 7 + lvl * 2;
            // At level 0: 7 coils spaced 0.4 apart, from y 1.6 to 4.0, with the radius shrinking
            // from 1.1 to 0.86.
            for (int i = 0; i < coils; i++)
            {
                float y = 1.6f + i * (height - 0.4f) / coils;
                float r = 1.1f - i * 0.04f;
                Shapes.Part(PrimitiveType.Cylinder, parent, new Vector3(0, y, 0), new Vector3(r, 0.05f, r), coil, false);
            }

            // Esfera de energia no topo
            var top = Shapes.Part(PrimitiveType.Sphere, parent, new Vector3(0, 1.6f + height, 0), Vector3.one * (0.9f + lvl * 0.25f), orb, false).transform;
            tops[lvl] = top;
            heads[lvl] = top;
            muzzles[lvl].Add(top);
            Shapes.PointLight(top, Vector3.zero, new Color(0.45f, 0.75f, 1f), 1.5f + lvl, 7f);
        }

        protected override void OnPrefabLevel(int lvl, GameObject visual)
        {
            // Prefers a node named Core, then one named Head, then the prefab root.
            var top = Find(visual, "Core") ?? Find(visual, "Head") ?? visual.transform;
            tops[lvl] = top;
            heads[lvl] = top;
            // Drops any Muzzle nodes the base collected, so the orb is the only muzzle.
            muzzles[lvl].Clear();
            muzzles[lvl].Add(top);
        }

        protected override void Aim(Vector3 p) { } // não gira

        protected override void IdleScan()
        {
            ambientArc -= Time.deltaTime;
            if (ambientArc <= 0f && tops[level] != null)
            {
                // The next ambient arc comes in 0.8 to 2.5 seconds.
                ambientArc = Random.Range(0.8f, 2.5f);
                Vector3 a = tops[level].position;
                // Ends 1.6 units out horizontally from the base, in a random direction, 0.5 units
                // up.
                Vector3 b = transform.position + Util.Flat(Random.insideUnitSphere).normalized * 1.6f + Vector3.up * 0.5f;
                FX.Lightning(new List<Vector3> { a, b }, new Color(0.4f, 0.7f, 1f, 0.7f));
            }
        }

        protected override void Fire()
        {
            // Cadeia entre inimigos próximos
            var pts = new List<Vector3> { tops[level].position };
            var hit = new HashSet<EnemyBase>();
            EnemyBase tgt = target;
            // With multi 3 the path runs from the orb to the target, then to the nearest unhit
            // enemy within 9 units of it, then once more, each taking full Damage; it stops early
            // when no enemy is in reach.
            for (int i = 0; i < Mathf.Max(1, Cur.multi) && tgt != null; i++)
            {
                hit.Add(tgt);
                pts.Add(tgt.Position);
                tgt.TakeDamage(Damage, DamageType.Eletrico, this);
                // Each hop is measured from the last enemy, not the tower, so a chain can reach
                // beyond Cur.range.
                tgt = FindTarget(tgt.transform.position, 9f, hit);
            }
            FX.Lightning(pts, new Color(0.45f, 0.75f, 1f));
            AudioManager.Play("tesla", tops[level].position, 0.9f, 0.08f, 0.04f);
        }
    }
}
