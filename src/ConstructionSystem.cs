/*
 * Builds and runs the two targets that enemies attack: generators and prisoner cages. Each has an
 * Init that builds primitive geometry, a collider and a carving NavMeshObstacle, and then adds
 * itself to Registry. Each frame it shows its Health01 through lights, sound and effects.
 * TakeDamage lowers hp and, at zero, runs a one-time death routine. A generator reports its hits
 * and its destruction to LevelSession, while a broken cage turns its prisoners into extra zombies.
 * Init must run before Update, because Generator.Update uses the glow light and coil material that
 * Init creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace RALMELIO
{
    public class Generator : MonoBehaviour, IDamageable
    {
        public float maxHP = 1000f;
        public float hp;
        Transform fan;
        Material coilMat;
        Light glow;
        AudioSource hum;
        ParticleSystem smoke, fire;
        GameObject visualOk, visualDamaged;
        bool dead;
        float hitSoundCd;

        public bool IsAlive => !dead;
        public Vector3 Position => transform.position;
        /// <summary>
        /// hp can go below zero before Die sets it back to 0, but once dead this always reports 0.
        /// </summary>
        public float Health01 => dead ? 0f : hp / maxHP;

        public void Init(float maxHp, GameObject prefab)
        {
            maxHP = maxHp; hp = maxHp;
            name = "Gerador";
            var concrete = MatLib.Lit(new Color(0.35f, 0.34f, 0.32f), 0.1f);
            var metal = MatLib.Lit(new Color(0.28f, 0.3f, 0.27f), 0.45f, 0.7f);
            var yellow = MatLib.Lit(new Color(0.75f, 0.6f, 0.12f), 0.3f, 0.2f);
            // coilMat is kept so that Update and Die can change the coil emission at runtime.
            coilMat = MatLib.EmissiveInstance(new Color(0.1f, 0.2f, 0.25f), new Color(0.2f, 0.85f, 1f), 4f);

            // Bloco/fundação de concreto.
            Shapes.Part(PrimitiveType.Cube, transform, new Vector3(0f, 0.15f, 0f), new Vector3(4.2f, 0.3f, 3.2f), concrete);

            // With no LevelSession, there is no damaged-variant prefab to switch to.
            var content = LevelSession.I != null ? LevelSession.I.content : null;
            // Prefab path: the damaged visual exists only if the session content provides one, and
            // it starts hidden. The procedural path below is the only one that creates the fan, so
            // the fan stays null otherwise.
            if (prefab != null)
            {
                visualOk = Shapes.Visual(prefab, transform, 3.2f);
                if (content != null && content.generatorDamagedPrefab != null)
                {
                    visualDamaged = Shapes.Visual(content.generatorDamagedPrefab, transform, 3.2f);
                    visualDamaged.SetActive(false);
                }
            }
            else
            {
                // Gerador industrial — dínamo, trafo, bobinas azuis.
                Shapes.Part(PrimitiveType.Cube, transform, new Vector3(-0.5f, 1.2f, 0f), new Vector3(2.6f, 1.8f, 2.2f), metal);
                Shapes.Part(PrimitiveType.Cube, transform, new Vector3(-0.5f, 2.15f, 0f), new Vector3(2.7f, 0.12f, 2.3f), yellow);
                for (int i = 0; i < 3; i++)
                    Shapes.Part(PrimitiveType.Cylinder, transform, new Vector3(1.35f, 0.9f + i * 0.45f, -0.6f + i * 0.6f), new Vector3(0.35f, 0.5f, 0.35f), coilMat);

                fan = Shapes.Empty("Ventoinha", transform, new Vector3(-0.5f, 1.3f, 1.12f)).transform;
                Shapes.Part(PrimitiveType.Cube, fan, Vector3.zero, new Vector3(1.5f, 0.18f, 0.05f), metal);
                Shapes.Part(PrimitiveType.Cube, fan, Vector3.zero, new Vector3(0.18f, 1.5f, 0.05f), metal);
                Shapes.Part(PrimitiveType.Cylinder, transform, new Vector3(-1.4f, 2.8f, -0.6f), new Vector3(0.3f, 0.9f, 0.3f), metal);
            }
            glow = Shapes.PointLight(transform, new Vector3(1.4f, 1.8f, 0f), new Color(0.3f, 0.85f, 1f), 3f, 9f);

            // The collider and obstacle match the base footprint. Carving cuts the box out of the
            // NavMesh so that agents path around the generator.
            var col = gameObject.AddComponent<BoxCollider>();
            col.center = new Vector3(0, 1.2f, 0); col.size = new Vector3(4.2f, 2.6f, 3.2f);
            var obs = gameObject.AddComponent<UnityEngine.AI.NavMeshObstacle>();
            obs.shape = UnityEngine.AI.NavMeshObstacleShape.Box; obs.size = new Vector3(4.2f, 2.6f, 3.2f);
            obs.center = new Vector3(0, 1.2f, 0); obs.carving = true;

            hum = AudioManager.Loop("generator_loop", transform, 0.35f);
            Registry.Generators.Add(this);
        }

        void Update()
        {
            if (dead) return;
            float h = Health01;
            // Fan speed goes from 80 deg/s when nearly dead to 900 at full health; at h = 0.5 it
            // is 490.
            if (fan != null) fan.Rotate(0, 0, Time.deltaTime * Mathf.Lerp(80f, 900f, h), Space.Self);
            // Piscar elétrico quando crítico.
            float blink = h < 0.35f && UnityEngine.Random.value < 0.08f ? 0.2f : 1f;
            glow.intensity = Mathf.Lerp(0.6f, 3f, h) * blink;
            coilMat.SetColor("_EmissionColor", new Color(0.2f, 0.85f, 1f) * Mathf.Lerp(0.3f, 4f, h) * blink);
            if (hum != null) hum.pitch = Mathf.Lerp(0.6f, 1f, h);
            // smoke doubles as a run-once flag: the first frame below half health starts smoke and
            // swaps to the damaged model, and later frames skip this.
            if (h < 0.5f && smoke == null)
            {
                smoke = FX.Looping(transform, new Vector3(-0.5f, 2.4f, 0), false, 6f);
                if (visualDamaged != null) { visualOk.SetActive(false); visualDamaged.SetActive(true); }
            }
            // Fire starts once below a quarter of health. Sparks then pop up with about a 2%
            // chance per frame while health stays below half.
            if (h < 0.25f && fire == null) fire = FX.Looping(transform, new Vector3(0.6f, 2.2f, 0.4f), true, 18f);
            if (h < 0.5f && UnityEngine.Random.value < 0.02f)
                FX.Sparks(transform.position + new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f), 1.8f, UnityEngine.Random.Range(-1f, 1f)), 6);
            hitSoundCd -= Time.deltaTime;
        }

        public void TakeDamage(float amount, DamageType type, UnityEngine.Object source)
        {
            // Damage that is zero or negative is ignored, so it can't heal the generator.
            if (dead || amount <= 0) return;
            hp -= amount;
            // Sound and sparks are throttled to one every 0.6 s, but LevelSession is told about
            // every hit.
            if (hitSoundCd <= 0) { AudioManager.Play("generator_hit", transform.position, 0.8f); hitSoundCd = 0.6f; FX.Sparks(transform.position + Vector3.up * 1.6f, 10); }
            LevelSession.I?.OnGeneratorHit(this);
            if (hp <= 0) Die();
        }
        void Die()
        {
            dead = true; hp = 0;
            FX.Explosion(transform.position + Vector3.up, 2f);
            AudioManager.Play("generator_destroyed", transform.position);
            AudioManager.Play("generator_powerdown", transform.position, 0.8f);
            glow.enabled = false;
            coilMat.SetColor("_EmissionColor", Color.black);
            // Hum apaga e um fogo continua queimando.
            if (hum != null) hum.Stop();
            // Fire that is already burning from low health is reused rather than doubled.
            if (fire == null) fire = FX.Looping(transform, new Vector3(0, 1.5f, 0), true, 30f);
            // Every mesh except the particle-material ones is recoloured to a dark burnt material.
            foreach (var mr in GetComponentsInChildren<MeshRenderer>())
                if (mr.sharedMaterial != MatLib.ParticleAlpha())
                    mr.sharedMaterial = MatLib.Lit(new Color(0.08f, 0.07f, 0.07f), 0.05f);
            LevelSession.I?.OnGeneratorDestroyed(this);
        }
        /// <summary>
        /// Unregistering on destroy keeps Registry.Generators from holding destroyed objects.
        /// </summary>
        void OnDestroy() { Registry.Generators.Remove(this); }
    }

    public class PrisonerCage : MonoBehaviour, IDamageable
    {
        public float maxHP = 700f;
        public float hp;
        bool dead;
        float hitCd;
        readonly List<Transform> prisoners = new List<Transform>();
        readonly List<VisualAnimator> prisonerAnims = new List<VisualAnimator>();

        public bool IsAlive => !dead;
        public Vector3 Position => transform.position;
        public float Health01 => dead ? 0f : hp / maxHP;

        public void Init(float maxHp, GameObject prisonerPrefab)
        {
            maxHP = maxHp; hp = maxHp;
            name = "Jaula";
            var bar = MatLib.Lit(new Color(0.22f, 0.2f, 0.18f), 0.5f, 0.8f);
            var dirt = MatLib.Lit(new Color(0.3f, 0.28f, 0.25f), 0.1f);
            Shapes.Part(PrimitiveType.Cube, transform, new Vector3(0f, 0.1f, 0f), new Vector3(3.4f, 0.2f, 3.4f), dirt);
            Shapes.Part(PrimitiveType.Cube, transform, new Vector3(0f, 2.6f, 0f), new Vector3(3.4f, 0.15f, 3.4f), bar);
            for (int side = 0; side < 4; side++)
                for (int i = 0; i < 6; i++)
                {
                    // Six bars per side span -1.6 to 1.6 in 0.64 steps. The first and last bars of
                    // each side therefore sit on the corners, where they overlap with the bars of
                    // the next side.
                    float o = -1.6f + i * 0.64f;
                    Vector3 p = side switch { 0 => new Vector3(o, 1.3f, -1.6f), 1 => new Vector3(o, 1.3f, 1.6f), 2 => new Vector3(-1.6f, 1.3f, o), _ => new Vector3(1.6f, 1.3f, o) };
                    Shapes.Part(PrimitiveType.Cylinder, transform, p, new Vector3(0.07f, 1.3f, 0.07f), bar);
                }

            // Prisioneiros: instâncias do prefab com animação VisualAnimator (fallback
            // procedural quando o pacote não traz o modelo).
            var cols = new[] { new Color(0.35f, 0.3f, 0.25f), new Color(0.25f, 0.3f, 0.38f), new Color(0.4f, 0.2f, 0.18f) };
            for (int i = 0; i < 3; i++)
            {
                var pris = Shapes.Empty("Prisioneiro", transform, new Vector3(-0.8f + i * 0.8f, 0.2f, UnityEngine.Random.Range(-0.6f, 0.6f)));
                // When a LevelSession exists, its content choice replaces the prisonerPrefab
                // argument, which is only used without a session.
                var pre = LevelSession.I != null ? LevelSession.I.content.Prisoner() : prisonerPrefab;
                // Only prefab prisoners get a VisualAnimator; procedural ones are animated only by
                // the rotation in Update.
                if (pre != null)
                    prisonerAnims.Add(VisualAnimator.Attach(Shapes.Visual(pre, pris.transform, 1.75f), VisualAnimator.Role.Prisioneiro));
                else
                    HumanModel.Build(pris.transform, cols[i], new Color(0.2f, 0.18f, 0.16f), false);
                prisoners.Add(pris.transform);
            }
            Shapes.PointLight(transform, new Vector3(0, 3.2f, 0), new Color(1f, 0.75f, 0.45f), 2.2f, 7f);

            var col = gameObject.AddComponent<BoxCollider>();
            col.center = new Vector3(0, 1.3f, 0); col.size = new Vector3(3.4f, 2.6f, 3.4f);
            var obs = gameObject.AddComponent<UnityEngine.AI.NavMeshObstacle>();
            obs.shape = UnityEngine.AI.NavMeshObstacleShape.Box; obs.center = col.center; obs.size = col.size; obs.carving = true;
            Registry.Cages.Add(this);
        }

        void Update()
        {
            if (dead) return;
            // Detecta inimigo por perto: prisioneiros olham/acenam.
            bool enemyNear = Registry.Nearest<EnemyBase>(Registry.Enemies, transform.position, 10f, e => !e.IsAir) != null;
            foreach (var an in prisonerAnims)
                if (an != null) an.Tick(0f, false, true);
            for (int i = 0; i < prisoners.Count; i++)
            {
                var p = prisoners[i];
                // Alarmed prisoners turn up to ±70° at 2.7 rad/s, against ±25° at 0.45 rad/s when
                // calm. Adding the index i offsets each prisoner's motion from the others.
                float speed = enemyNear ? 9f : 1.5f;
                p.localRotation = Quaternion.Euler(0f, Mathf.Sin(Time.time * speed * 0.3f + i) * (enemyNear ? 70f : 25f),
                    Mathf.Sin(Time.time * speed + i) * 3f);
            }
            hitCd -= Time.deltaTime;
        }

        public void TakeDamage(float amount, DamageType type, UnityEngine.Object source)
        {
            if (dead) return;
            hp -= amount;
            // Hit sounds are throttled to one every 0.5 s; the hp loss is not throttled.
            if (hitCd <= 0) { AudioManager.Play("cage_hit", transform.position, 0.8f); hitCd = 0.5f; }
            if (hp <= 0) Break();
        }
        void Break()
        {
            dead = true;
            AudioManager.Play("cage_break", transform.position);
            HUD.I?.Toast("Os prisioneiros foram infectados!", new Color(1f, 0.4f, 0.3f));
            // Each of the three prisoners becomes an extra "zumbi" at its own position, and its
            // model is hidden.
            foreach (var p in prisoners)
            {
                FX.Blood(p.position + Vector3.up, 20);
                LevelSession.I?.Spawner.SpawnExtra("zumbi", p.position);
                p.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Unregistering on destroy keeps Registry.Cages from holding destroyed objects.
        /// </summary>
        void OnDestroy() { Registry.Cages.Remove(this); }
    }

}
