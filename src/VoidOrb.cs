/*
 * VoidOrb flies an arc from a start point to a target point in 1.1 seconds and turns into a
 * BlackHole there. The BlackHole lasts 5 seconds and fades in and out at each end. It pulls
 * enemies within its flat radius toward its centre while damaging them, kills those that reach its
 * core, and then clears the pull flag on each enemy it touched before destroying itself.
 */
using UnityEngine;

namespace RALMELIO
{
    public class VoidOrb : MonoBehaviour
    {
        private Vector3 a, b;
        private float t;
        private float dmg;
        private Tower owner;

        public static void Launch(Vector3 from, Vector3 to, float dmg, Tower owner)
        {
            var go = new GameObject("OrbeNegra");
            if (LevelSession.I != null) go.transform.SetParent(LevelSession.I.transform);
            var o = go.AddComponent<VoidOrb>();
            o.a = from; o.b = to; o.dmg = dmg; o.owner = owner;
            go.transform.position = from;
            Shapes.Part(PrimitiveType.Sphere, go.transform, Vector3.zero, Vector3.one * 0.7f, MatLib.Lit(Color.black, 0.95f, 0));
            Shapes.PointLight(go.transform, Vector3.zero, new Color(0.7f, 0.3f, 1f), 6f, 10f);
            var tr = go.AddComponent<TrailRenderer>();
            tr.time = 0.5f; tr.widthMultiplier = 0.6f; tr.sharedMaterial = MatLib.ParticleAdd();
            tr.startColor = new Color(0.7f, 0.3f, 1f, 1); tr.endColor = new Color(0.1f, 0, 0.3f, 0);
        }

        private void Update()
        {
            // t goes from 0 to 1 over 1.1 seconds.
            t += Time.deltaTime / 1.1f;
            // A straight line plus a sine bump: 14 units of height at the midpoint, none at the
            // ends.
            Vector3 p = Vector3.Lerp(a, b, t) + Vector3.up * Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI) * 14f;
            transform.position = p;
            FX.Void(p, 2);
            // The hole spawns at the exact end point b, not at the arc position.
            if (t >= 1f) { BlackHole.Create(b, dmg, owner); Destroy(gameObject); }
        }
    }

    public class BlackHole : MonoBehaviour
    {
        private float life = 5f, radius = 11f;
        private float dps;
        private Tower owner;
        private Transform core;
        private LineRenderer[] rings;
        /// <summary>
        /// Enemies already sent SetPulled(true), so SetPulled(false) goes once to each of them at
        /// the end.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<EnemyBase> pulled = new System.Collections.Generic.HashSet<EnemyBase>();

        public static void Create(Vector3 pos, float dps, Tower owner)
        {
            var go = new GameObject("BuracoNegro");
            go.transform.position = pos + Vector3.up * 1.5f;
            if (LevelSession.I != null) go.transform.SetParent(LevelSession.I.transform);
            var b = go.AddComponent<BlackHole>();
            b.dps = dps; b.owner = owner;
            b.core = Shapes.Part(PrimitiveType.Sphere, go.transform, Vector3.zero, Vector3.one * 0.2f, MatLib.Lit(Color.black, 1, 0)).transform;
            b.rings = new LineRenderer[3];
            for (int i = 0; i < 3; i++)
            {
                b.rings[i] = Shapes.Ring(go.transform, 2f + i * 1.5f, new Color(0.7f, 0.3f, 1f, 0.8f), 0.12f);
                b.rings[i].transform.localPosition = Vector3.zero;
            }
            Shapes.PointLight(go.transform, Vector3.up, new Color(0.6f, 0.25f, 1f), 12f, 22f);
            AudioManager.Play("blackhole", pos, 1f, 0.02f, 0f);
            FX.Shake = 0.8f;
        }

        private void Update()
        {
            life -= Time.deltaTime;
            // Ramps 0 to 1 over the first 0.5 s and back to 0 over the last 0.5 s; for example,
            // life 4.8 gives 0.4 and life 2 gives 1.
            float fade = Mathf.Clamp01((5f - life) * 2f) * Mathf.Clamp01(life * 2f);
            core.localScale = Vector3.one * Mathf.Lerp(0.2f, 3.2f, fade);
            for (int i = 0; i < rings.Length; i++)
            {
                rings[i].transform.Rotate(0, (120 + i * 70) * Time.deltaTime * (i % 2 == 0 ? 1 : -1), 0);
                // Each ring shrinks from 1.6 to 0.4 in a repeating cycle of 1.25 s, with the rings
                // offset in phase, all scaled by fade.
                rings[i].transform.localScale = Vector3.one * Mathf.Lerp(1.6f, 0.4f, Mathf.Repeat(Time.time * 0.8f + i * 0.33f, 1f)) * fade;
            }
            FX.Void(transform.position + Random.insideUnitSphere * radius * 0.6f, 4);
            FX.Shake = Mathf.Max(FX.Shake, 0.15f);

            // Iterates a copy, so the registry can change while damage is dealt.
            foreach (var e in Registry.Enemies.ToArray())
            {
                if (e == null || !e.IsAlive) continue;
                var d = transform.position - e.transform.position;
                // The radius test uses flat distance, but the pull below follows the full 3D
                // direction toward the raised centre.
                var dflat = Util.Flat(d).magnitude;
                if (dflat > radius) continue;

                if (pulled.Add(e)) e.SetPulled(true);
                // 0 at the edge, 1 at the centre. An enemy 5.5 units away gets 0.5, so it moves 8
                // units/s and takes 0.8 × dps per second.
                float pull = 1 - dflat / radius;
                e.transform.position += d.normalized * Mathf.Lerp(2f, 14f, pull) * Time.deltaTime;
                e.transform.Rotate(0, 400f * pull * Time.deltaTime, 0);
                e.TakeDamage(dps * (0.3f + pull) * Time.deltaTime, DamageType.Vazio, owner);
                // Within 1.4 flat units, the enemy gets overwhelming damage.
                if (dflat < 1.4f) e.TakeDamage(99999f, DamageType.Vazio, owner); // destroçado
            }

            if (life <= 0)
            {
                // The null check skips enemies already destroyed.
                foreach (var e in pulled) if (e != null) e.SetPulled(false);
                FX.Explosion(transform.position, 1.5f);
                FX.Flash(transform.position, new Color(0.8f, 0.5f, 1f), 30f, 30f, 0.6f);
                Destroy(gameObject);
            }
        }
    }
}
