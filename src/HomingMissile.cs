/*
 * Spawns a missile with its look, trail and light, then flies it every frame. Whenever it has no
 * live target, it picks the nearest live air enemy within 30 units. It accelerates to a top speed
 * and turns its velocity toward the target at a limited rate. It explodes on reaching the target,
 * when its 5-second life runs out, or near the ground, and it deals damage only when it reaches
 * the target.
 */
using UnityEngine;

namespace RALMELIO
{
    public class HomingMissile : MonoBehaviour
    {
        private EnemyBase target;
        private float damage;
        private Tower owner;
        private float life = 5f;
        private float speed = 8f;
        private Vector3 vel;

        public static void Launch(Vector3 pos, Vector3 dir, EnemyBase t, float dmg, Tower owner)
        {
            var go = new GameObject("Missil");
            go.transform.position = pos;
            if (LevelSession.I != null) go.transform.SetParent(LevelSession.I.transform);
            var m = go.AddComponent<HomingMissile>();
            // The launch speed of 8 matches the starting value of speed.
            m.target = t; m.damage = dmg; m.owner = owner; m.vel = dir.normalized * 8f;
            // Uses the library model when one is set, otherwise a capsule lying along the flight
            // axis.
            if (FX.Lib != null && FX.Lib.missile != null)
                Shapes.Visual(FX.Lib.missile, go.transform, 0f);
            else
                Shapes.Part(PrimitiveType.Capsule, go.transform, Vector3.zero, new Vector3(0.18f, 0.35f, 0.18f), MatLib.Lit(new Color(0.8f, 0.8f, 0.75f), 0.5f, 0.6f), rot: new Vector3(90, 0, 0));
            var tr = go.AddComponent<TrailRenderer>();
            tr.time = 0.6f; tr.widthMultiplier = 0.25f; tr.sharedMaterial = MatLib.ParticleAdd();
            tr.startColor = new Color(1, 0.7f, 0.3f, 1); tr.endColor = new Color(0.4f, 0.4f, 0.4f, 0);
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            Shapes.PointLight(go.transform, Vector3.back * 0.4f, new Color(1, 0.6f, 0.25f), 2.5f, 4f);
        }

        private void Update()
        {
            life -= Time.deltaTime;
            if (target == null || !target.IsAlive)
            {
                target = null;
                // 900 is a squared distance, so only air enemies closer than 30 units can be
                // chosen; with none, the missile flies straight on.
                float best = 900f;
                foreach (var e in Registry.Enemies)
                {
                    if (!e.IsAir || !e.IsAlive) continue;
                    float dd = (e.Position - transform.position).sqrMagnitude;
                    if (dd < best) { best = dd; target = e; }
                }
            }
            // Gains 40 units/s² from 8 until capped at 34, which takes about 0.65 s.
            speed = Mathf.Min(34f, speed + 40f * Time.deltaTime);
            Vector3 wantVel = target != null ? (target.Position - transform.position).normalized * speed : vel.normalized * speed;
            // Each second, the velocity turns at most 4.5 radians and changes length by at most 60
            // units, so a sharp turn takes several frames.
            vel = Vector3.RotateTowards(vel, wantVel, 4.5f * Time.deltaTime, 60f * Time.deltaTime);
            transform.position += vel * Time.deltaTime;
            if (vel.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(vel);

            // 2.2 is squared, giving a hit radius of about 1.48 units.
            if (target != null && (target.Position - transform.position).sqrMagnitude < 2.2f)
            {
                target.TakeDamage(damage, DamageType.Explosivo, owner);
                Boom();
            }
            else if (life <= 0 || transform.position.y < 0.2f) Boom();
        }

        private void Boom()
        {
            FX.Explosion(transform.position, 0.8f);
            AudioManager.Play("explosion_air", transform.position, 0.7f, 0.1f, 0.06f);
            Destroy(gameObject);
        }
    }
}
