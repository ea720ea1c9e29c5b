/*
 * Gun tower: one barrel at level 0, two side by side at level 1, and two six-barrel rotary holders
 * at level 2; a prefab can supply the spinning parts instead. Combat runs the base targeting and
 * then spins the current level's holders. Each Fire volley hits the current target first and then
 * the nearest enemies not yet hit, cycling through the muzzles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    public class MachineGunTower : Tower
    {
        /// <summary>
        /// Rotary holders per level; code only builds them at level 2, and a prefab adds any node
        /// whose name starts with Giratoria.
        /// </summary>
        private readonly List<Transform>[] spinners = { new(), new(), new() };
        /// <summary>
        /// Running count used to alternate muzzles across shots and volleys.
        /// </summary>
        private int barrel;

        protected override void BuildLevel(int lvl, Transform parent)
        {
            var head = StandardHead(lvl, parent, 1.6f + lvl * 0.2f, out _);
            var barrelMat = MatLib.Lit(new Color(0.12f, 0.12f, 0.12f), 0.6f, 0.9f);

            int count = lvl == 0 ? 1 : 2;
            for (int b = 0; b < count; b++)
            {
                float x = count == 1 ? 0f : (b == 0 ? -0.38f : 0.38f);
                if (lvl < 2)
                {
                    Shapes.Part(PrimitiveType.Cylinder, head, new Vector3(x, 0.4f, 1.3f), new Vector3(0.14f, 0.7f, 0.14f),
                        barrelMat, false, new Vector3(90, 0, 0));
                    muzzles[lvl].Add(Shapes.Empty("Muzzle", head, new Vector3(x, 0.4f, 2.05f)).transform);
                }
                else
                {
                    // Barril giratório de 6 canos
                    var holder = Shapes.Empty("Giratoria", head, new Vector3(x, 0.4f, 1.1f)).transform;
                    for (int k = 0; k < 6; k++)
                    {
                        // Six barrels at 60-degree steps, on a 0.12 radius around the holder's z
                        // axis, which Combat spins about.
                        var off = Quaternion.Euler(0, 0, k * 60f) * new Vector3(0.12f, 0, 0);
                        Shapes.Part(PrimitiveType.Cylinder, holder, off + new Vector3(0, 0, 0.45f), new Vector3(0.06f, 0.6f, 0.06f),
                            barrelMat, false, new Vector3(90, 0, 0));
                    }
                    spinners[lvl].Add(holder);
                    muzzles[lvl].Add(Shapes.Empty("Muzzle", head, new Vector3(x, 0.4f, 2.2f)).transform);
                }
            }

            // Caixa de munição traseira
            Shapes.Part(PrimitiveType.Cube, head, new Vector3(0.75f, 0.2f, 0.1f), new Vector3(0.35f, 0.4f, 0.7f),
                MatLib.Lit(new Color(0.3f, 0.32f, 0.2f), 0.2f), false);
        }

        protected override void OnPrefabLevel(int lvl, GameObject visual)
        {
            foreach (var t in visual.GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith("Giratoria")) spinners[lvl].Add(t);
        }

        protected override void Combat()
        {
            base.Combat();
            // Spin rate in degrees per second: 1400 with a target, 60 when idle.
            float spinRate = target != null ? 1400f : 60f;
            foreach (var s in spinners[level]) s.Rotate(0f, 0f, spinRate * Time.deltaTime, Space.Self);
        }

        protected override void Fire()
        {
            var muzzles = Muzzles;
            if (muzzles.Count == 0) return;
            // multi at 0 or below still fires one shot.
            int shots = Mathf.Max(1, Cur.multi);
            HashSet<EnemyBase> hit = null;
            for (int i = 0; i < shots; i++)
            {
                // Each later shot takes the nearest in-range enemy not yet hit this volley; the
                // loop ends early when none is left.
                EnemyBase tgt = i == 0 ? target : FindTarget(transform.position, Cur.range, hit);
                if (tgt == null) break;
                (hit ??= new HashSet<EnemyBase>()).Add(tgt);

                // With multi 3 and two muzzles, barrel 0 uses muzzles 0, 1, 0 and ends at 3, so
                // the next volley starts on muzzle 1.
                var muzzle = muzzles[barrel % muzzles.Count];
                barrel++;
                // The scatter only moves the tracer and impact; full Damage is applied anyway.
                Vector3 point = tgt.Position + Random.insideUnitSphere * 0.35f;

                FX.Muzzle(muzzle.position, muzzle.forward);
                FX.Tracer(muzzle.position, point, new Color(1f, 0.8f, 0.45f, 1f), 0.05f, 0.06f);
                FX.Impact(point, (muzzle.position - point).normalized);
                tgt.TakeDamage(Damage, DamageType.Bala, this);
            }
            // One sound per volley, however many shots were fired.
            AudioManager.Play("mg_shot", Head.position, 0.55f, 0.1f, 0.05f);
        }
    }
}
