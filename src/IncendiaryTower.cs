/*
 * Flamethrower tower whose code-built heads get one more hose per level, each at an angle from
 * Angles and with its own muzzle. Fire sprays up to three cones, the first aimed at the target,
 * and damages every hittable enemy inside each cone.
 */
using UnityEngine;

namespace RALMELIO
{
    public class IncendiaryTower : Tower
    {
        /// <summary>
        /// Shared by hoses and cones; index 0 faces forward and the other two point 45 degrees to
        /// either side.
        /// </summary>
        private static readonly float[] Angles = { 0f, 45f, -45f };

        protected override void BuildLevel(int lvl, Transform parent)
        {
            var head = StandardHead(lvl, parent, 1.2f, out _);

            var tankMat = MatLib.Lit(new Color(0.55f, 0.12f, 0.08f), 0.4f, 0.5f);
            var hoseMat = MatLib.Lit(new Color(0.1f, 0.1f, 0.1f), 0.5f, 0.8f);

            // Tanque principal traseiro (contrapeso)
            Shapes.Part(PrimitiveType.Capsule, head, new Vector3(-0.45f, 0.55f, -0.5f), new Vector3(0.5f, 0.6f, 0.5f), tankMat, false);
            Shapes.Part(PrimitiveType.Capsule, head, new Vector3(0.45f, 0.55f, -0.5f), new Vector3(0.5f, 0.6f, 0.5f), tankMat, false);

            // Mangueiras de fogo: uma a mais por nível
            for (int i = 0; i <= lvl; i++)
            {
                var rot = Quaternion.Euler(0f, Angles[i], 0f);
                var dir = rot * new Vector3(0f, 0.35f, 1.1f);
                var hose = Shapes.Part(PrimitiveType.Cylinder, head, dir, new Vector3(0.22f, 0.45f, 0.22f),
                    hoseMat, false, (rot * Quaternion.Euler(90f, 0, 0)).eulerAngles);
                muzzles[lvl].Add(Shapes.Empty("Muzzle", head, rot * new Vector3(0f, 0.35f, 1.6f)).transform);
                // luz de farol piloto
                Shapes.PointLight(hose.transform, Vector3.up * 0.9f, new Color(0.3f, 0.5f, 1f), 0.6f, 2f).name = "Piloto";
            }
        }

        protected override void Fire()
        {
            // The clamp keeps the cone count within the three Angles entries.
            int cones = Mathf.Clamp(Cur.multi, 1, 3);
            Vector3 mouth = Muzzles.Count > 0 ? Muzzles[0].position : Head.position;
            // Flattened direction from the first muzzle to the target; target is non-null because
            // base Combat only fires with one.
            Vector3 baseDir = Util.Flat(target.Position - mouth).normalized;

            for (int i = 0; i < cones; i++)
            {
                Vector3 dir = Quaternion.Euler(0f, Angles[i], 0f) * baseDir;
                Vector3 origin = Muzzles.Count > i ? Muzzles[i].position : mouth;
                FX.FlameCone(origin, dir + Vector3.down * 0.05f, Cur.range);

                // Dano em cone ao longo do alcance total
                foreach (var e in Registry.Enemies.ToArray())
                {
                    if (!CanHit(e)) continue;
                    Vector3 to = Util.Flat(e.transform.position - origin);
                    if (to.magnitude > Cur.range + 0.5f) continue;
                    // The half-angle is 24 degrees and cone axes are 45 apart, so an enemy about
                    // halfway between two axes can take damage from both in one Fire.
                    if (Vector3.Angle(dir, to) < 24f)
                        e.TakeDamage(Damage, DamageType.Fogo, this);
                }
            }
            AudioManager.Play("flame", Head.position, 0.8f, 0.08f, 0.04f);
        }
    }
}
