/*
 * Four tower behaviours and the mortar's shell projectile. Each tower subclass builds its geometry
 * for each level in BuildLevel, or picks it up from a prefab in OnPrefabLevel, and stores the
 * pieces in three-slot arrays indexed by level. Combat then reads the slot for the current `level`
 * every frame. MortarTower targets the enemy nearest a generator and spawns MortarShell objects,
 * which fly a parabola and deal area damage with falloff to ground enemies when they land.
 * SpotlightTower never damages anything: each beam locks onto a distinct enemy and marks it.
 * CryoTower pulses damage and slow at everything in range, and RailgunTower brightens its coils as
 * the cooldown drains, then damages a line of enemies in order of distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    /// <summary>Proyectil balístico del mortero: arco con Lerp y explosión al caer.</summary>
    public class MortarShell : MonoBehaviour
    {
        /// <summary>
        /// Creates a standalone shell object at `from` with all flight parameters fixed up front.
        /// It parents the shell under the level session when one exists, and gives it a capsule
        /// body and a fading trail.
        /// </summary>
        public static void Launch(Vector3 from, Vector3 to, float flightTime, float dmg, float radius, Tower owner)
        {
            GameObject go = new GameObject("Granada");
            go.transform.position = from;
            if (LevelSession.I != null) go.transform.SetParent(LevelSession.I.transform);
            MortarShell ms = go.AddComponent<MortarShell>();
            ms.a = from; ms.b = to; ms.flight = flightTime; ms.damage = dmg; ms.radius = radius; ms.owner = owner;
            // Arc height grows with horizontal distance: a 20-unit shot peaks 7 + 20 × 0.35 = 14
            // units above the straight line.
            ms.apex = 7f + Vector3.Distance(Util.Flat(from), Util.Flat(to)) * 0.35f;
            // cuerpo visible
            Shapes.Part(PrimitiveType.Capsule, go.transform, Vector3.zero, new Vector3(0.22f, 0.3f, 0.22f), MatLib.Lit(new Color(0.15f, 0.16f, 0.12f), 0.4f, 0.6f), false, new Vector3(90, 0, 0));
            TrailRenderer tr = go.AddComponent<TrailRenderer>();
            tr.time = 0.35f; tr.widthMultiplier = 0.18f;
            tr.sharedMaterial = MatLib.ParticleAdd();
            tr.startColor = new Color(1f, 0.75f, 0.4f, 0.8f); tr.endColor = new Color(0.5f, 0.5f, 0.5f, 0f);
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>
        /// Launch and landing points. They never change after Launch, so the shell lands where it
        /// was aimed even if the target moves.
        /// </summary>
        private Vector3 a, b;
        /// <summary>
        /// `t` is normalised flight progress, with 0 at launch and 1 at landing. `flight` is in
        /// seconds.
        /// </summary>
        private float t, flight, damage, radius, apex;
        private Tower owner;

        void Update()
        {
            // Advances by the fraction of the flight covered this frame. With flight 1.4 s and a
            // 0.02 s frame, that is about 0.0143 per frame.
            t += Time.deltaTime / flight;
            Vector3 prev = transform.position;
            float u = Mathf.Clamp01(t);
            // The term 4u(1−u) is 0 at both ends and 1 at u = 0.5, so the shell reaches `apex` at
            // mid-flight. At u = 0.25 it sits 0.75 × apex above the straight line.
            transform.position = Vector3.Lerp(a, b, u) + Vector3.up * apex * 4f * u * (1f - u);
            Vector3 d = transform.position - prev;
            // Points the shell along its motion. Near-zero steps are skipped because LookRotation
            // has no direction to use for them.
            if (d.sqrMagnitude > 1e-5f) transform.rotation = Quaternion.LookRotation(d);
            // Landing happens once. The object destroys itself in the same frame, so the blast
            // cannot repeat.
            if (t >= 1f)
            {
                FX.Explosion(b, 1.2f);
                FX.Nova(b, radius, new Color(1f, 0.6f, 0.25f, 0.8f), 0.35f);
                FX.Dust(b, 12);
                FX.Shake = Mathf.Max(FX.Shake, 0.2f);
                AudioManager.Play("explosion_big", b, 0.75f, 0.15f, 0.05f);
                // Iterates a snapshot so the loop keeps working if damage changes
                // Registry.Enemies.
                foreach (EnemyBase e in Registry.Enemies.ToArray())
                {
                    // Only living ground enemies are hit; air units pass through the blast.
                    if (e == null || !e.IsAlive || e.IsAir) continue;
                    float dd = Util.FlatDistance(e.transform.position, b);
                    if (dd > radius) continue;
                    // Damage falls off linearly from full at the centre to 35% at the edge. An
                    // enemy at half the radius takes Lerp(1, 0.35, 0.5) = 0.675 × damage.
                    e.TakeDamage(damage * Mathf.Lerp(1f, 0.35f, dd / radius), DamageType.Explosivo, owner);
                }
                Destroy(gameObject);
            }
        }
    }

    /// <summary>Torre lumínica: rastrea enemigos con vigas y los marca para que todas las torres les apunten.</summary>
    public class SpotlightTower : Tower
    {
        /// <summary>
        /// One emitter list per level, three slots. Combat only ever uses the list for the current
        /// level.
        /// </summary>
        private readonly List<Transform>[] beams = { new List<Transform>(), new List<Transform>(), new List<Transform>() };
        private readonly List<Light>[] lights = { new List<Light>(), new List<Light>(), new List<Light>() };
        /// <summary>
        /// `tracked[j]` is the enemy held by beam j. It can be shorter than the beam list when
        /// there are too few targets.
        /// </summary>
        private readonly List<EnemyBase> tracked = new List<EnemyBase>();
        /// <summary>
        /// `sweep` accumulates seconds for the idle sweep angle. `pick` counts down to the next
        /// retarget.
        /// </summary>
        private float sweep, pick;

        protected override void BuildLevel(int lvl, Transform parent)
        {
            Material steel = MatLib.Lit(new Color(0.22f, 0.23f, 0.22f), 0.5f, 0.8f);
            Material accent = MatLib.Lit(new Color(0.85f, 0.65f, 0.12f), 0.35f, 0.4f);
            float h = 4.2f + lvl * 0.9f;
            // Four tilted legs sit on the diagonals, at 45°, 135°, 225° and 315°.
            for (int l = 0; l < 4; l++)
            {
                Vector3 dir = LevelBuilder.Dir(45 + l * 90);
                Shapes.Part(PrimitiveType.Cube, parent, dir * 0.85f + Vector3.up * (h * 0.5f + 0.3f),
                    new Vector3(0.14f, h, 0.14f), steel, false, new Vector3(-dir.z * 5f, 0f, dir.x * 5f));
            }
            for (int band = 1; band <= 3; band++)
                Shapes.Part(PrimitiveType.Cube, parent, Vector3.up * (0.3f + h * band / 3.6f),
                    new Vector3(1.6f - band * 0.18f, 0.08f, 1.6f - band * 0.18f), accent);
            Transform head = Shapes.Empty("Head", parent, new Vector3(0f, h + 0.5f, 0f)).transform;
            heads[lvl] = head;
            Shapes.Part(PrimitiveType.Cylinder, head, Vector3.zero, new Vector3(1.4f, 0.12f, 1.4f), steel);
            Shapes.Part(PrimitiveType.Cube, head, new Vector3(0f, 0.9f, -0.2f), new Vector3(1.4f + lvl * 0.2f, 0.45f, 0.06f),
                MatLib.Lit(new Color(0.5f, 0.52f, 0.5f), 0.5f, 0.8f)).name = "Radar";
            // One beam per level, fanned 70° apart. At level 2 the three beams sit at −70°, 0° and
            // 70° yaw.
            int n = lvl + 1;
            for (int j = 0; j < n; j++)
            {
                float yaw = n == 1 ? 0f : (j - (n - 1) * 0.5f) * 70f;
                Transform emitter = Shapes.Empty("Beam" + j, head, Quaternion.Euler(0f, yaw, 0f) * new Vector3(0f, 0.35f, 0.45f)).transform;
                Shapes.Part(PrimitiveType.Cylinder, emitter, new Vector3(0f, 0f, 0.1f), new Vector3(0.6f, 0.35f, 0.6f), steel, false, new Vector3(90, 0, 0));
                Shapes.Part(PrimitiveType.Cylinder, emitter, new Vector3(0f, 0f, 0.46f), new Vector3(0.55f, 0.02f, 0.55f),
                    MatLib.Emissive(new Color(1f, 0.95f, 0.8f), new Color(1f, 0.93f, 0.75f), 6f), false, new Vector3(90, 0, 0));
                beams[lvl].Add(emitter);
            }
        }

        /// <summary>
        /// A prefab supplies its beams as children whose names start with "Beam". The fallback
        /// emitter hangs from heads[lvl], so that slot must already be set.
        /// </summary>
        protected override void OnPrefabLevel(int lvl, GameObject visual)
        {
            foreach (Transform t in visual.GetComponentsInChildren<Transform>(true))
                if (t.name.StartsWith("Beam")) beams[lvl].Add(t);
            if (beams[lvl].Count == 0)
                // prefab sin vigas: se crea una sobre la cabeza visual
                beams[lvl].Add(Shapes.Empty("Beam0", heads[lvl], new Vector3(0f, 0.3f, 0.4f)).transform);
        }

        private void EnsureLights()
        {
            // Lights are created lazily for the current level, one per beam, and only when the
            // counts differ.
            if (lights[level].Count == beams[level].Count) return;
            foreach (Transform b in beams[level])
            {
                Light l = Shapes.SpotLight(b, new Vector3(0f, 0f, 0.5f), Vector3.zero, new Color(1f, 0.95f, 0.82f), 0f, Cur.range * 1.5f, 26f, lights[level].Count == 0);
                l.innerSpotAngle = 12f;
                lights[level].Add(l);
            }
        }

        protected override void Combat()
        {
            EnsureLights();
            // Night brightens the beams: Night 0 gives 0.35 × and Night 1 gives full intensity.
            float mul = Atmosphere.I != null ? Mathf.Lerp(0.35f, 1f, Atmosphere.I.Night) : 1f;
            foreach (Light l in lights[level]) { l.intensity = 260f * Power * mul; l.range = Cur.range * 1.5f; }

            // selección de objetivos: uno distinto por viga
            pick -= Time.deltaTime;
            // Retargets every 0.3 s rather than every frame. The `used` set makes each beam pick a
            // different enemy, and the loop stops at the first beam with nothing left to find.
            if (pick <= 0f)
            {
                pick = 0.3f;
                tracked.Clear();
                HashSet<EnemyBase> used = new HashSet<EnemyBase>();
                for (int j = 0; j < beams[level].Count; j++)
                {
                    EnemyBase e = FindTarget(transform.position, Cur.range, used);
                    if (e == null) break;
                    used.Add(e);
                    tracked.Add(e);
                }
            }
            // Looks the radar up by name each frame. A prefab without a "Radar" child simply gets
            // no spin.
            Transform radar = Head.Find("Radar");
            if (radar != null) radar.Rotate(0f, 90f * Time.deltaTime, 0f, Space.World);
            sweep += Time.deltaTime;

            for (int j = 0; j < beams[level].Count; j++)
            {
                Transform em = beams[level][j];
                Vector3 aim;
                // An enemy that died since the last pick falls through to the idle sweep until the
                // next retarget.
                EnemyBase e = j < tracked.Count ? tracked[j] : null;
                if (e != null && e.IsAlive)
                {
                    aim = e.Position;
                    // Re-marks the held enemy every frame, with the tower's damage and 0.6.
                    e.Mark(Cur.damage, 0.6f);
                }
                else
                {
                    // barrido lento por el sector mientras no hay objetivo
                    float ang = sweep * 22f + j * 120f + transform.position.x * 3f;
                    aim = transform.position + Quaternion.Euler(0f, ang, 0f) * Vector3.forward * Cur.range * 0.8f;
                }
                Vector3 dir = aim - em.position;
                if (dir.sqrMagnitude > 0.01f)
                    em.rotation = Quaternion.Slerp(em.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 6f);
            }
        }

        protected override void Fire() { } // el efecto es pasivo (marcado); los disparos los hacen las torres
    }

    /// <summary>Torre mortero: tubo con arco balístico y área de efecto.</summary>
    public class MortarTower : Tower
    {
        private const float MinRange = 8f;
        /// <summary>
        /// Blast radius per level, passed to each shell.
        /// </summary>
        private static readonly float[] Radius = { 4f, 4.8f, 5.6f };
        /// <summary>
        /// Ever-increasing shot counter; its modulo picks the next barrel.
        /// </summary>
        private int barrel;

        protected override void BuildLevel(int lvl, Transform parent)
        {
            Transform head = StandardHead(lvl, parent, 0.9f, out _);
            Material steel = MatLib.Lit(new Color(0.24f, 0.27f, 0.2f), 0.35f, 0.6f);
            Material bore = MatLib.Lit(new Color(0.05f, 0.05f, 0.05f), 0.1f, 0f);
            int n = lvl + 1;
            for (int i = 0; i < n; i++)
            {
                // Tubes are spaced 0.6 apart and centred: at level 2 they sit at x = −0.6, 0 and
                // 0.6.
                float x = (i - (n - 1) * 0.5f) * 0.6f;
                Transform tube = Shapes.Empty("Tubo" + i, head, new Vector3(x, 0.55f, 0.1f)).transform;
                tube.localEulerAngles = new Vector3(-55f, 0f, 0f);
                Shapes.Part(PrimitiveType.Cylinder, tube, new Vector3(0f, 0f, 0.75f), new Vector3(0.42f, 0.8f, 0.42f), steel, false, new Vector3(90, 0, 0));
                Shapes.Part(PrimitiveType.Cylinder, tube, new Vector3(0f, 0f, 1.56f), new Vector3(0.3f, 0.02f, 0.3f), bore, false, new Vector3(90, 0, 0));
                muzzles[lvl].Add(Shapes.Empty("Muzzle", tube, new Vector3(0f, 0f, 1.6f)).transform);
            }
            Shapes.Part(PrimitiveType.Cube, head, new Vector3(-0.85f, 0.3f, -0.5f), new Vector3(0.5f, 0.4f, 0.7f),
                MatLib.Lit(new Color(0.3f, 0.32f, 0.18f), 0.2f, 0f));
        }

        protected override void Combat()
        {
            cooldown -= Time.deltaTime;
            // Drops the current target when it is lost, dead, out of range, or closer than 8 flat
            // units. The shells' high arc would land behind such a target.
            if (target == null || !target.IsAlive || !InRange(target) || Util.FlatDistance(transform.position, target.transform.position) < MinRange)
                target = FarthestAlong();
            if (target == null) { IdleScan(); return; }
            Aim(target.Position);
            // Fires only when the cooldown has run out and the head faces the target; the cooldown
            // then restarts at the full interval.
            if (cooldown <= 0f && Aimed(target.Position))
            {
                cooldown = Cur.interval;
                Fire();
            }
        }

        /// <summary>
        /// Among enemies between 8 units and Cur.range, picks the one closest to its own nearest
        /// generator, searching up to 999 units. With no generator the distance to the tower is
        /// used instead, so the nearest valid enemy wins.
        /// </summary>
        private EnemyBase FarthestAlong()
        {
            EnemyBase best = null; float br = float.MaxValue;
            foreach (EnemyBase e in Registry.Enemies)
            {
                if (!CanHit(e)) continue;
                float d = Util.FlatDistance(transform.position, e.transform.position);
                if (d > Cur.range || d < MinRange) continue;
                Generator g = Registry.Nearest(Registry.Generators, e.transform.position, 999f, null);
                float tg = g != null ? Util.FlatDistance(g.transform.position, e.transform.position) : d;
                if (tg < br) { br = tg; best = e; }
            }
            return best;
        }

        protected override void Fire()
        {
            // Always at least one shell, even when Cur.multi is 0.
            int shots = Mathf.Max(1, Cur.multi);
            for (int s = 0; s < shots; s++)
            {
                // Rotates through the barrels. With two muzzles, shots go 0, 1, 0, 1 across and
                // within volleys.
                Transform muz = Muzzles.Count > 0 ? Muzzles[barrel++ % Muzzles.Count] : Head;
                Vector3 aim = target.transform.position;
                var agent = target.GetComponent<UnityEngine.AI.NavMeshAgent>();
                // Leads by 1.4 s of agent velocity, which matches the first shell's flight time.
                if (agent != null) aim += agent.velocity * 1.4f; // lead shot
                // The first shell gets a small random offset of up to 0.6. Extra shells spread up
                // to 2.6 and saturate the area.
                aim += Util.Flat(Random.insideUnitSphere) * (s == 0 ? 0.6f : 2.6f);
                // Each extra shell flies 0.12 s longer, so a volley lands as a short ripple.
                MortarShell.Launch(muz.position, Util.Flat(aim), 1.4f + s * 0.12f, Damage, Radius[level], this);
                FX.Muzzle(muz.position, muz.forward);
                FX.Smoke(muz.position, 2);
            }
            FX.Shake = Mathf.Max(FX.Shake, 0.08f);
            AudioManager.Play("explosion_air", Head.position, 0.45f, 0.1f, 0.1f);
        }
    }

    /// <summary>Torre crio: anillo pulsante de hielo que ralentiza y daña.</summary>
    public class CryoTower : Tower
    {
        /// <summary>
        /// Slow factor passed to Slow for each level.
        /// </summary>
        private static readonly float[] SlowMul = { 0.55f, 0.45f, 0.35f };
        /// <summary>
        /// Spinning rotor for each level. It stays null when a prefab lacks a "Rotor" child, and
        /// Combat checks for that.
        /// </summary>
        private readonly Transform[] rotors = new Transform[3];

        protected override void BuildLevel(int lvl, Transform parent)
        {
            Material glass = MatLib.Lit(new Color(0.82f, 0.86f, 0.88f), 0.6f, 0.3f);
            Material steel = MatLib.Lit(new Color(0.25f, 0.27f, 0.3f), 0.55f, 0.85f);
            Material coil = MatLib.Emissive(new Color(0.3f, 0.6f, 0.8f), new Color(0.45f, 0.85f, 1f), 2.5f + lvl * 1.5f);
            Shapes.Part(PrimitiveType.Cylinder, parent, new Vector3(0f, 0.9f, 0f), new Vector3(1.9f, 0.5f, 1.9f), steel);
            // 2 + lvl tanks spaced evenly, starting at 20°: level 0 places them at 20° and 200°.
            int n = 2 + lvl;
            for (int i = 0; i < n; i++)
            {
                Vector3 d = LevelBuilder.Dir(i * 360f / n + 20f);
                Shapes.Part(PrimitiveType.Capsule, parent, d * 0.62f + Vector3.up * 2.1f, new Vector3(0.55f, 0.85f, 0.55f), glass);
                Shapes.Part(PrimitiveType.Cylinder, parent, d * 0.62f + Vector3.up * 2.1f, new Vector3(0.58f, 0.05f, 0.58f), coil);
            }
            Transform head = Shapes.Empty("Head", parent, new Vector3(0f, 3.2f + lvl * 0.25f, 0f)).transform;
            heads[lvl] = head;
            Shapes.Part(PrimitiveType.Cylinder, head, Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f), steel);
            Transform rotor = Shapes.Empty("Rotor", head, new Vector3(0f, 0.55f, 0f)).transform;
            rotors[lvl] = rotor;
            for (int i = 0; i < 3; i++)
                Shapes.Part(PrimitiveType.Cube, rotor, Quaternion.Euler(0f, i * 120f, 0f) * new Vector3(0f, 0f, 0.55f), new Vector3(0.18f, 0.1f, 1.1f), glass, false, new Vector3(0f, i * 120f, 0f));
            Shapes.Part(PrimitiveType.Sphere, head, new Vector3(0f, 0.95f, 0f), Vector3.one * (0.55f + lvl * 0.1f), coil);
            Shapes.PointLight(head, new Vector3(0f, 1f, 0f), new Color(0.45f, 0.85f, 1f), 1.2f + lvl * 0.5f, 7f, false);
            muzzles[lvl].Add(head);
        }

        protected override void OnPrefabLevel(int lvl, GameObject visual) => rotors[lvl] = Tower.Find(visual, "Rotor");

        // El frío irradia en toda la esfera: no hay que apuntar.
        protected override void Aim(Vector3 p) { /* sin cabeza direccional */ }
        protected override void IdleScan() { }

        protected override void Combat()
        {
            base.Combat();
            // The rotor spins at 360°/s while a target exists and at 40°/s otherwise.
            if (rotors[level] != null) rotors[level].Rotate(0f, (target != null ? 360f : 40f) * Time.deltaTime, 0f, Space.Self);
            // Roughly 15% of frames emit one ambient frost particle.
            if (Random.value < 0.15f) FX.Frost(Head.position + Vector3.up * 0.8f, 1);
        }

        protected override void Fire()
        {
            // Hits every hittable enemy within flat range, not just the current target.
            float r = Cur.range;
            int hits = 0;
            foreach (EnemyBase e in Registry.Enemies.ToArray())
            {
                if (!CanHit(e)) continue;
                if (Util.FlatDistance(transform.position, e.transform.position) > r) continue;
                // The slow lasts 1.2 s longer than the tower's interval.
                e.Slow(SlowMul[level], Cur.interval + 1.2f);
                e.TakeDamage(Damage, DamageType.Frio, this);
                FX.Frost(e.Position, 6);
                hits++;
            }
            FX.Nova(transform.position, r, new Color(0.5f, 0.9f, 1f, 0.9f), 0.5f);
            FX.Frost(Head.position, 20);
            FX.Flash(Head.position + Vector3.up, new Color(0.5f, 0.85f, 1f), 6f, r, 0.3f);
            // The sound plays only when the pulse touched at least one enemy.
            if (hits > 0) AudioManager.Play("shield_break", Head.position, 0.35f, 0.2f, 0.1f);
        }
    }

    /// <summary>Cañón railgún: enciende las bobinas al cargar y dispara un rayo perforante que atraviesa la fila.</summary>
    public class RailgunTower : Tower
    {
        /// <summary>
        /// Coil renderers for each level, driven together through one material.
        /// </summary>
        private readonly List<Renderer>[] coils = { new List<Renderer>(), new List<Renderer>(), new List<Renderer>() };
        /// <summary>
        /// One emissive material per level. Combat recolours it each frame to show charge.
        /// </summary>
        private readonly Material[] coilMats = new Material[3];

        protected override void BuildLevel(int lvl, Transform parent)
        {
            Transform head = StandardHead(lvl, parent, 1.5f, out _);
            Material dark = MatLib.Lit(new Color(0.08f, 0.09f, 0.1f), 0.75f, 0.9f);
            coilMats[lvl] = MatLib.EmissiveInstance(new Color(0.1f, 0.3f, 0.3f), new Color(0.35f, 1f, 0.9f), 1f);
            // Barrel length grows with level: 2.6, 3.1, then 3.6.
            float len = 2.6f + lvl * 0.5f;
            foreach (float sx in new[] { -0.22f, 0.22f })
                Shapes.Part(PrimitiveType.Cube, head, new Vector3(sx, 0.55f, 0.4f + len * 0.5f), new Vector3(0.12f, 0.3f, len), dark);
            int n = 3 + lvl;
            for (int i = 0; i < n; i++)
            {
                // Coils are spaced (len − 0.6)/n apart from z = 0.7. At level 0 that puts them at
                // 0.7, about 1.37 and about 2.03.
                var go = Shapes.Part(PrimitiveType.Cylinder, head, new Vector3(0f, 0.55f, 0.7f + i * (len - 0.6f) / n), new Vector3(0.75f, 0.06f, 0.75f), coilMats[lvl], false, new Vector3(90, 0, 0));
                coils[lvl].Add(go.GetComponent<Renderer>());
            }
            muzzles[lvl].Add(Shapes.Empty("Muzzle", head, new Vector3(0f, 0.55f, 0.5f + len)).transform);
            // Capacitor x positions span −0.5 to 0.5. Level 1 gives −0.5, 0 and 0.5; level 2 gives
            // four cells at steps of 1/3.
            for (int i = 0; i < 2 + lvl; i++)
                Shapes.Part(PrimitiveType.Cylinder, head, new Vector3(-0.5f + i * 0.5f / Mathf.Max(1, lvl + 1) * 2f, 0.85f, -0.6f),
                    new Vector3(0.3f, 0.35f, 0.3f), coilMats[lvl]);
        }

        protected override void OnPrefabLevel(int lvl, GameObject visual)
        {
            foreach (Transform t in visual.GetComponentsInChildren<Transform>(true))
            {
                if (!t.name.StartsWith("Coil")) continue;
                if (t.TryGetComponent<Renderer>(out var r)) coils[lvl].Add(r);
            }
            if (coils[lvl].Count > 0)
            {
                // Renderer.material returns a per-renderer copy of the first coil's material.
                // Assigning it as shared to every coil lets one SetColor light them all.
                coilMats[lvl] = coils[lvl][0].material;
                foreach (Renderer r in coils[lvl]) r.sharedMaterial = coilMats[lvl];
            }
        }

        protected override void Combat()
        {
            base.Combat();
            // las bobinas se cargan hacia el disparo
            if (coilMats[level] != null)
            {
                // Charge is 0 right after firing and 1 when the cooldown reaches 0. Squaring it
                // makes the glow jump late: at half charge, 0.25 gives an intensity of about 1.98
                // on the 0.3–7 scale.
                float charge = 1f - Mathf.Clamp01(cooldown / Cur.interval);
                // On shaders that use the _EMISSION keyword, _EmissionColor has no effect unless
                // the keyword is on.
                coilMats[level].EnableKeyword("_EMISSION");
                coilMats[level].SetColor("_EmissionColor", new Color(0.35f, 1f, 0.9f) * Mathf.Lerp(0.3f, 7f, charge * charge));
            }
        }

        // cañón rígido, encara lentamente
        protected override void Aim(Vector3 p)
        {
            // Flattened so the barrel only yaws, turning at 140°/s at most.
            Vector3 dir = Util.Flat(p - Head.position);
            if (dir.sqrMagnitude < 0.01f) return;
            Head.rotation = Quaternion.RotateTowards(Head.rotation, Quaternion.LookRotation(dir), 140f * Time.deltaTime);
        }

        protected override void Fire()
        {
            Vector3 origin = (Muzzles.Count > 0 ? Muzzles[0] : Head).position;
            Vector3 dir = (target.Position - origin).normalized;
            // The beam reaches 15% past the tower's range.
            float len = Cur.range * 1.15f;
            Vector3 end = origin + dir * len;

            // perfora en línea recta: daño con caída por enemigo golpeado
            var hits = new List<(float d, EnemyBase e)>();
            foreach (EnemyBase e in Registry.Enemies)
            {
                if (!CanHit(e)) continue;
                Vector3 rel = e.Position - origin;
                // Projects each enemy onto the beam. Enemies behind the muzzle or past the end are
                // excluded.
                float along = Vector3.Dot(rel, dir);
                if (along < 0f || along > len) continue;
                float off = (rel - dir * along).magnitude;
                // Air units count as hit within 2.2 units of the beam line, ground units within
                // 1.2.
                float radius = e.IsAir ? 2.2f : 1.2f;
                if (off > radius) continue;
                hits.Add((along, e));
            }
            // Nearest first, at most Cur.multi enemies (minimum 1). Each later hit loses 6%, so
            // the fourth (i = 3) takes 82%.
            hits.Sort((a, b) => a.d.CompareTo(b.d));
            int max = Mathf.Max(1, Cur.multi);
            for (int i = 0; i < hits.Count && i < max; i++)
            {
                hits[i].e.TakeDamage(Damage * (1f - i * 0.06f), DamageType.Energia, this);
                FX.Sparks(hits[i].e.Position, 10);
            }
            // Two tracers are overlaid: a wide tinted one and a thin white core.
            FX.Tracer(origin, end, new Color(0.55f, 1f, 0.95f, 1f), 0.32f, 0.22f);
            FX.Tracer(origin, end, new Color(1f, 1f, 1f, 1f), 0.09f, 0.12f);
            FX.Flash(origin, new Color(0.4f, 1f, 0.9f), 14f, 12f, 0.2f);
            FX.Shake = Mathf.Max(FX.Shake, 0.12f);
            AudioManager.Play("bfg_fire", origin, 0.35f, 0.15f, 0.05f);
        }
    }
}
