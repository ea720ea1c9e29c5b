/*
 * Runs enemy behaviour: health, shield, slow and damage-mark timers, and death, for a ground
 * NavMesh walker and a route-following airship. EnemyBase.Init must run before Update, because
 * Update reads `def` and `rig`; Init also adds the enemy to Registry.Enemies, and Die, Escape and
 * OnDestroy remove it. GroundEnemy picks a target every 0.35 s (a scientist, a cage, a generator,
 * or a tower blocking its path), walks there, and attacks each frame while in reach. AirShip flies
 * the waypoints given by SetRoute, bombs each nearby generator once, and leaves at the end of the
 * route. Deaths play out in coroutines that destroy the object afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace RALMELIO
{
    /// Comportamentos de inimigo. Visual e animação vivem em EnemyVisuals/EnemyRig.
    public abstract class EnemyBase : MonoBehaviour, IDamageable
    {
        public EnemyDefinition def;
        protected float hp, maxHp, shield, maxShield;
        protected bool dead;
        /// <summary>
        /// Multiplier on all damage this enemy deals, set per instance by Init.
        /// </summary>
        protected float dmgMul = 1f;
        protected EnemyRig rig;
        /// <summary>
        /// hurtCd throttles hit sounds to one per 0.25 s on the shield or 0.6 s on the body. idleCd
        /// spaces idle sounds 4–11 s apart.
        /// </summary>
        float hurtCd, idleCd;
        /// <summary>
        /// slowMul applies only while Time.time &lt; slowUntil, so an expired slow needs no reset.
        /// </summary>
        float slowMul = 1f, slowUntil;       // frost
        /// <summary>
        /// markBonus is a fraction added to incoming damage: 0.5 turns a 40-point hit into 60 while
        /// Time.time &lt; markUntil.
        /// </summary>
        float markUntil, markBonus;          // tesla
        float frostFx;
        public bool IsAir => def != null && def.isAir;
        public bool IsAlive => !dead;
        /// <summary>
        /// Aim point: air units use their transform, and ground units a point 1×scale above the
        /// feet, so 2 m up at scale 2.
        /// </summary>
        public virtual Vector3 Position => transform.position + Vector3.up * (IsAir ? 0f : 1f * def.scale);
        /// <summary>
        /// Both ratios return 0 when the maximum is 0, avoiding a division by zero for shieldless
        /// enemies.
        /// </summary>
        public float Health01 => maxHp <= 0 ? 0 : hp / maxHp;
        public float Shield01 => maxShield <= 0 ? 0 : shield / maxShield;
        public bool Damaged => hp < maxHp || (maxShield > 0 && shield < maxShield);
        public float SpeedMul => Time.time < slowUntil ? slowMul : 1f;
        public bool Frozen => Time.time < slowUntil;
        public bool Marked => Time.time < markUntil;

        /// <summary>
        /// While a slow is active, only a stronger (lower) multiplier replaces it, and the end time
        /// only ever moves later. Slow(0.5, 3) followed by Slow(0.7, 5) keeps 0.5 until the
        /// 5-second end.
        /// </summary>
        public void Slow(float mul, float duration)
        {
            if (dead) return;
            if (!Frozen || mul < slowMul) slowMul = mul;
            slowUntil = Mathf.Max(slowUntil, Time.time + duration);
        }

        /// <summary>
        /// Same merge rule as Slow: an active mark keeps the larger bonus, an expired one is
        /// overwritten, and the end time only ever extends.
        /// </summary>
        public void Mark(float bonus, float duration)
        {
            if (dead) return;
            markBonus = Marked ? Mathf.Max(markBonus, bonus) : bonus;
            markUntil = Mathf.Max(markUntil, Time.time + duration);
        }

        /// <summary>
        /// Scales hp and shield by hpMul, builds the visual rig, sets the layer and registers the
        /// enemy, so subclasses must call this before using rig.
        /// </summary>
        public virtual void Init(EnemyDefinition d, float hpMul, float dmgMultiplier)
        {
            def = d;
            maxHp = hp = d.hp * hpMul;
            maxShield = shield = d.shield * hpMul;
            dmgMul = dmgMultiplier;
            name = d.displayName;
            // The first idle sound comes 1–6 s after spawn, staggering enemies spawned together.
            idleCd = Random.Range(1f, 6f);
            rig = EnemyVisuals.Build(d, transform);
            Util.SetLayerRecursive(gameObject, Util.EnemyLayer);
            Registry.Enemies.Add(this);
        }

        protected virtual void Update()
        {
            // Once dead, timers and effects stop, but death coroutines in subclasses keep running.
            if (dead) return;
            hurtCd -= Time.deltaTime;
            idleCd -= Time.deltaTime;
            if (idleCd <= 0f && !string.IsNullOrEmpty(def.idleSound))
            {
                idleCd = Random.Range(4f, 11f);
                AudioManager.Play(def.idleSound, transform.position, 0.7f, 0.12f, 0.15f);
            }
            if (Frozen)
            {
                frostFx -= Time.deltaTime;
                // While frozen, emits frost particles every 0.25 s.
                if (frostFx <= 0f) { frostFx = 0.25f; FX.Frost(Position, 2); }
            }
            // atualiza bolha de escudo
            if (rig.shieldBubble != null)
            {
                // The bubble alpha drifts at 0.6 per second toward 0.12 while shielded and toward
                // 0 once broken. A hit sets it to 0.45, so it flares and settles in about 0.55 s,
                // and the renderer is disabled below 0.01.
                var c = rig.shieldBubble.material.GetColor("_BaseColor");
                c.a = Mathf.MoveTowards(c.a, shield > 0 ? 0.12f : 0, Time.deltaTime * 0.6f);
                rig.shieldBubble.material.SetColor("_BaseColor", c);
                rig.shieldBubble.enabled = c.a > 0.01f;
            }
        }

        /// <summary>
        /// Applies the mark bonus first, then lets the shield absorb the whole hit, leaving hp
        /// untouched that call. With shield 5 and an absorbed 40, shield goes to -35, is clamped to
        /// 0, and nothing carries over to hp. Hits reach hp only once the shield is at 0.
        /// </summary>
        public void TakeDamage(float amount, DamageType type, Object source)
        {
            if (dead || amount <= 0f) return;
            if (Marked) amount *= 1f + markBonus;
            if (shield > 0f)
            {
                float absorbed = amount * DamageTable.Get(type, ArmorType.Escudo);
                shield -= absorbed;
                if (rig.shieldBubble != null)
                {
                    var c = rig.shieldBubble.material.GetColor("_BaseColor");
                    c.a = 0.45f;
                    rig.shieldBubble.material.SetColor("_BaseColor", c);
                }
                if (hurtCd <= 0f) { AudioManager.Play("shield_hit", transform.position, 0.6f, 0.08f, 0.04f); hurtCd = 0.25f; }
                if (shield <= 0f)
                {
                    shield = 0;
                    AudioManager.Play("shield_break", transform.position, 0.9f, 0.08f, 0.04f);
                    FX.Flash(Position, new Color(0.4f, 0.8f, 1f), 8, 8f, 0.25f);
                    FX.Sparks(Position, 20);
                }
                return;
            }
            // Body damage is scaled by the damage-type versus armor table.
            hp -= amount * DamageTable.Get(type, def.armor);
            if (def.armor == ArmorType.Carne) { if (Random.value < 0.35f) FX.Blood(Position, 6); }
            else if (Random.value < 0.4f) FX.Sparks(Position, 5);
            if (hurtCd <= 0f && !string.IsNullOrEmpty(def.hurtSound))
            {
                AudioManager.Play(def.hurtSound, transform.position, 0.7f, 0.08f, 0.04f);
                hurtCd = 0.6f;
            }
            // Passes the source on so a killing Tower is credited.
            if (hp <= 0f) Die(source);
        }

        /// <summary>
        /// The `dead` flag makes this run once. It unregisters the enemy, credits Tower kills and
        /// reports to LevelSession when one exists, but does not destroy the object; the
        /// subclasses' Fall and Crash coroutines do that.
        /// </summary>
        protected virtual void Die(Object source)
        {
            if (dead) return;
            dead = true;
            Registry.Enemies.Remove(this);
            if (source is Tower tw) tw.kills++;
            LevelSession.I?.OnEnemyKilled(this);
            if (!string.IsNullOrEmpty(def.deathSound))
                AudioManager.Play(def.deathSound, transform.position, 1f, 0.08f, 0.04f);
        }

        /// <summary>
        /// Leaves the map without Die, so no kill credit or OnEnemyKilled call, and destroys the
        /// object at once.
        /// </summary>
        protected void Escape()
        {
            dead = true;
            Registry.Enemies.Remove(this);
            Destroy(gameObject);
        }

        /// <summary>
        /// Also unregisters on destruction, covering objects destroyed without Die or Escape.
        /// </summary>
        protected virtual void OnDestroy() => Registry.Enemies.Remove(this);
        public virtual void SetPulled(bool pulled) { }
    }

    /// Inimigo terrestre: NavMesh, prioridades de ataque, animação procedural (ou Animator do prefab).
    public class GroundEnemy : EnemyBase
    {
        /// <summary>
        /// Added in Init, not expected on the prefab.
        /// </summary>
        NavMeshAgent agent;
        IDamageable target;
        /// <summary>
        /// Set for half of the human hunters; they head for cages when no scientist is in range.
        /// </summary>
        bool preferCage;
        bool pulled;
        /// <summary>
        /// `think` counts down to the next retarget. `loiter` is the total time spent beside a
        /// generator with no generatorDps; above 3 s it widens the hunt to 45 m and to cages.
        /// </summary>
        float baseSpeed, think, attackCd, stepCd, walkPhase, loiter;
        bool attacking;

        /// <summary>
        /// Example: speed 2 gives 1.7–2.3. Radius is capped at scale 1.6, giving at most 0.72, and
        /// attackRange 1.6 gives a stopping distance of 1.12, never below 0.3.
        /// </summary>
        public override void Init(EnemyDefinition d, float hpMul, float dmgMultiplier)
        {
            base.Init(d, hpMul, dmgMultiplier);
            agent = gameObject.AddComponent<NavMeshAgent>();
            baseSpeed = d.speed * Random.Range(0.85f, 1.15f);
            agent.speed = baseSpeed;
            agent.acceleration = 10;
            agent.angularSpeed = 300;
            agent.radius = 0.45f * Mathf.Min(d.scale, 1.6f);
            agent.height = 2f * d.scale;
            agent.stoppingDistance = Mathf.Max(0.3f, d.attackRange * 0.7f);
            agent.avoidancePriority = Random.Range(40, 90);
            agent.obstacleAvoidanceType = ObstacleAvoidanceType.MedQualityObstacleAvoidance;
            // Snaps to the nearest NavMesh point within 8 m. If there is none, the agent stays off
            // the mesh and Update returns early every frame.
            if (NavMesh.SamplePosition(transform.position, out var hit, 8f, NavMesh.AllAreas))
                agent.Warp(hit.position);
            // The capsule is scaled with the model, centered at scale height.
            var col = gameObject.AddComponent<CapsuleCollider>();
            col.center = Vector3.up * d.scale; col.height = 2f * d.scale; col.radius = 0.5f * d.scale;
            col.isTrigger = true;

            preferCage = d.huntsHumans && Random.value < 0.5f;
            // A random first delay keeps enemies spawned together from thinking in the same frame.
            think = Random.Range(0f, 0.3f);
        }

        protected override void Update()
        {
            base.Update();
            if (dead) return;
            // While pulled, the agent is disabled, so only the idle animation runs.
            if (pulled) { Animate(0f); return; }
            if (!agent.isOnNavMesh) return;
            // Reapplied every frame so the base speed returns as soon as a slow expires.
            agent.speed = baseSpeed * SpeedMul;

            think -= Time.deltaTime;
            // While frozen, the cooldown ticks at 60%, so a 1 s cooldown lasts about 1.67 s.
            attackCd -= Time.deltaTime * (Frozen ? 0.6f : 1f);
            if (think <= 0f) { think = 0.35f; Think(); }

            // ataque
            attacking = false;
            if (target != null && target.IsAlive)
            {
                // Reach is measured to the structure's edge: a generator at attackRange 1.6 is hit
                // from 2.3 + 1.6 = 3.9 m, using horizontal distance only.
                float reach = TargetRadius(target) + def.attackRange;
                float d = Util.FlatDistance(transform.position, target.Position);
                if (d <= reach)
                {
                    // Drives the attack animation; it stays off at a generator the enemy cannot
                    // damage.
                    attacking = !(target is Generator) || def.generatorDps > 0f;
                    Attack(d);
                }
            }
            Animate(agent.velocity.magnitude);

            if (def.kind == EnemyKind.AlienRobo || def.kind == EnemyKind.Comandante)
            {
                // Footsteps are tied to distance travelled, one every 1.6×scale m, so they stop
                // when standing still.
                stepCd -= Time.deltaTime * agent.velocity.magnitude;
                if (stepCd <= 0f) { stepCd = 1.6f * def.scale; AudioManager.Play("robot_step", transform.position, 0.6f, 0.1f, 0.05f); FX.Dust(transform.position, 3); }
            }
        }

        /// <summary>
        /// Rough footprint radius per target type, added to attack reach.
        /// </summary>
        static float TargetRadius(IDamageable t)
        {
            if (t is Generator) return 2.3f;
            if (t is PrisonerCage) return 2f;
            if (t is Tower) return 1.8f;
            return 0.3f;
        }

        /// <summary>
        /// Priority for hunters: a scientist within 16×scale m (45 m after loitering), then a cage
        /// within 200 m if preferCage or loitering, then the nearest generator within 500 m.
        /// Non-hunters go straight for generators, and with no target the path is cleared.
        /// </summary>
        void Think()
        {
            IDamageable chosen = null;
            if (def.huntsHumans)
            {
                chosen = Registry.Nearest(Registry.Scientists, transform.position, loiter > 3f ? 45f : 16f * def.scale);
                if (chosen == null && (preferCage || loiter > 3f))
                    chosen = Registry.Nearest(Registry.Cages, transform.position, 200f);
            }
            if (chosen == null)
                chosen = Registry.Nearest(Registry.Generators, transform.position, 500f);

            target = chosen;
            if (target == null)
            {
                agent.ResetPath();
                return;
            }
            // alvo bloqueado → derruba torre no caminho
            if (!agent.pathPending && agent.hasPath && agent.pathStatus == NavMeshPathStatus.PathPartial
                && agent.remainingDistance < 2f)
            {
                // A partial path that ends within 2 m means the way is cut off; the nearest tower
                // within 30 m becomes the target instead. The check reads the path from the
                // previous Think.
                var blocker = Registry.Nearest<Tower>(Registry.Towers, transform.position, 30f);
                if (blocker != null) target = blocker;
            }
            agent.SetDestination(target.Position);
        }

        /// <summary>
        /// Clears the path within attackRange + 0.5 so the agent stops instead of pushing into the
        /// target.
        /// </summary>
        void Attack(float dist)
        {
            if (agent.hasPath && dist < def.attackRange + 0.5f) agent.ResetPath();
            // olha p/ o alvo
            Vector3 look = Util.Flat(target.Position - transform.position);
            if (look.sqrMagnitude > 0.01f)
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look), Time.deltaTime * 5f);

            if (target is Scientist sci)
            {
                // Infecting enemies act on every frame in reach, with no cooldown. Others deal one
                // structureDps hit per second to scientists.
                if (def.infectsHumans)
                {
                    AudioManager.Play("zombie_attack", transform.position, 0.9f, 0.08f, 0.04f);
                    FX.Blood(sci.Position, 20);
                    sci.Infect();
                }
                else
                {
                    if (attackCd <= 0f)
                    {
                        attackCd = 1f;
                        sci.TakeDamage(def.structureDps * dmgMul, DamageType.Bala, this);
                    }
                }
                return;
            }
            // Generators use generatorDps and everything else structureDps. At a generator with no
            // generatorDps, only loiter time grows.
            bool ranged = def.attackRange > 3f;
            float dps = target is Generator ? def.generatorDps : def.structureDps;
            if (target is Generator && dps <= 0f)
            {
                loiter += Time.deltaTime;
                return;
            }
            if (ranged)
            {
                if (attackCd > 0f) return;
                // Each shot deals dps × cooldown, keeping the average rate at dps. structureDps 20
                // gives 22 per 1.1 s shot, or 12 per 0.6 s shot for a Comandante.
                attackCd = def.kind == EnemyKind.Comandante ? 0.6f : 1.1f;
                Vector3 from = rig.muzzle != null ? rig.muzzle.position : Position + transform.forward * 0.6f;
                Vector3 to = target.Position + Random.insideUnitSphere * 0.4f;
                FX.Tracer(from, to, new Color(0.7f, 0.3f, 1f), 0.12f, 0.15f);
                FX.Flash(from, new Color(0.6f, 0.3f, 1f), 4, 6, 0.08f);
                AudioManager.Play("alien_shot", from, 0.6f, 0.1f, 0.08f);
                target.TakeDamage(dps * attackCd * dmgMul, DamageType.Explosivo, this);
            }
            else
            {
                // Melee damage is continuous, scaled by frame time; attackCd here only gates the
                // sound.
                if (attackCd <= 0f) { attackCd = 0.8f; AudioManager.Play("zombie_attack", transform.position, 0.6f, 0.1f, 0.2f); }
                target.TakeDamage(dps * Time.deltaTime * dmgMul, DamageType.Bala, this);
            }
        }

        /// <summary>
        /// Uses the Animator when the rig has one. Otherwise it swings limbs[0] and limbs[1] as
        /// legs, and limbs[2] and limbs[3] as arms only when more than three exist. The swing
        /// reaches its full 30° at 1.5 m/s, and the phase advances at 1.5 + 2.2v radians per
        /// second.
        /// </summary>
        void Animate(float v)
        {
            if (rig.anim != null) { rig.anim.Tick(v, attacking && !dead, false); return; }   // modelo Animator (Speed)
            if (rig.limbs == null) return;
            // balanço procedural de pernas e braços
            walkPhase += Time.deltaTime * (1.5f + v * 2.2f);
            float s = (Mathf.Sin(walkPhase)) * Mathf.Clamp01(v / 1.5f) * 30f;
            bool hunch = def.kind == EnemyKind.Zumbi || def.kind == EnemyKind.ZumbiMutante;
            rig.limbs[0].localRotation = Quaternion.Euler(s, 0, 0);            // perna L
            rig.limbs[1].localRotation = Quaternion.Euler(-s, 0, 0);           // perna R
            if (rig.limbs.Length > 3)
            {
                // Hunched kinds hold their arms forward at -80° and rock the body.
                float arm = hunch ? -80 : -10;
                rig.limbs[2].localRotation = Quaternion.Euler(arm - s * 0.4f, 0, hunch ? 8 : 0);
                rig.limbs[3].localRotation = Quaternion.Euler(arm + s * 0.4f, 0, hunch ? -8 : 0);
            }
            if (rig.body != null && hunch)
                rig.body.localRotation = Quaternion.Euler(12 + Mathf.Sin(walkPhase * 0.5f) * 6, 0, Mathf.Sin(walkPhase * 0.5f) * 8);
        }

        /// <summary>
        /// The flag is stored even after death. On release, the agent is re-enabled and warped onto
        /// the NavMesh within 10 m of wherever it was moved.
        /// </summary>
        public override void SetPulled(bool p)
        {
            pulled = p;
            if (dead) return;
            if (p) { if (agent.isOnNavMesh) agent.ResetPath(); agent.enabled = false; }
            else
            {
                agent.enabled = true;
                if (NavMesh.SamplePosition(transform.position, out var hit, 10f, NavMesh.AllAreas))
                    agent.Warp(hit.position);
            }
        }

        protected override void Die(Object source)
        {
            base.Die(source);
            // Disabling the agent and colliders keeps the corpse from moving or blocking hits
            // while it falls.
            if (agent != null) agent.enabled = false;
            foreach (var c in GetComponents<Collider>()) c.enabled = false;
            if (rig.shieldBubble != null) rig.shieldBubble.enabled = false;

            // morte: organismos sangram e caem, robôs soltam faíscas e tombam
            if (def.armor == ArmorType.Carne)
            {
                FX.Blood(Position, 30);
                AudioManager.Play("splat", transform.position, 0.7f, 0.08f, 0.04f);
            }
            else
            {
                FX.Explosion(Position, def.kind == EnemyKind.Comandante ? 3f : 1.2f);
                AudioManager.Play("explosion_big", transform.position, 0.8f, 0.08f, 0.04f);
            }
            StartCoroutine(Fall());
        }

        /// <summary>
        /// With a death animation: wait 1.2 s, play the body-fall sound, wait 4 s, sink 1.5 m over
        /// 2 s, then destroy. Otherwise the body tips to -85° pitch in about 0.45 s, then waits and
        /// sinks the same way.
        /// </summary>
        IEnumerator Fall()
        {
            float t = 0f;
            Quaternion start = transform.rotation;
            if (rig.anim != null && rig.anim.HasDeathAnimation)
            {
                rig.anim.Die();
                yield return new WaitForSeconds(1.2f);
                AudioManager.Play("bodyfall", transform.position, 0.6f, 0.08f, 0.04f);
                yield return new WaitForSeconds(4f);
                Vector3 p1 = transform.position;
                t = 0f;
                while (t < 1f)
                {
                    t += Time.deltaTime * 0.5f;
                    transform.position = p1 + Vector3.down * 1.5f * t;
                    yield return null;
                }
                Destroy(gameObject);
                yield break;
            }
            if (rig.anim != null) rig.anim.Die();
            Quaternion end = Quaternion.Euler(-85f, transform.eulerAngles.y, Random.Range(-20f, 20f));
            while (t < 1f)
            {
                t += Time.deltaTime * 2.2f;
                transform.rotation = Quaternion.Slerp(start, end, t);
                yield return null;
            }
            AudioManager.Play("bodyfall", transform.position, 0.6f, 0.08f, 0.04f);
            FX.Dust(transform.position, 4);
            yield return new WaitForSeconds(4f);
            // afunda no chão
            t = 0f;
            Vector3 p0 = transform.position;
            while (t < 1f)
            {
                t += Time.deltaTime * 0.5f;
                transform.position = p0 + Vector3.down * 1.5f * t;
                yield return null;
            }
            Destroy(gameObject);
        }
    }

    /// Nave que entra e só explode perto dos geradores (Boss).
    public class AirShip : EnemyBase
    {
        /// <summary>
        /// Waypoints, with idx the one currently flown toward.
        /// </summary>
        List<Vector3> route;
        int idx;
        float bombCd;
        /// <summary>
        /// Each generator is bombed at most once per ship.
        /// </summary>
        readonly HashSet<Generator> bombed = new HashSet<Generator>();
        AudioSource loop;
        /// <summary>
        /// Smoothed velocity, also the starting speed of the crash.
        /// </summary>
        Vector3 vel;

        /// <summary>
        /// Must be called for the ship to move. It starts at r[0] heading to r[1], so a
        /// single-point route escapes on the first update.
        /// </summary>
        public void SetRoute(List<Vector3> r) { route = r; idx = 1; transform.position = r[0]; }

        public override void Init(EnemyDefinition d, float hpMul, float dmgMultiplier)
        {
            base.Init(d, hpMul, dmgMultiplier);
            var col = gameObject.AddComponent<SphereCollider>();
            col.radius = 2.2f; col.isTrigger = true;
            loop = AudioManager.Loop("ship_loop", transform, 0.45f);
        }

        protected override void Update()
        {
            base.Update();
            if (dead || route == null) return;
            // After the last waypoint the ship escapes without a reward.
            if (idx >= route.Count) { Escape(); return; }
            Vector3 to = route[idx] - transform.position;
            float spd = def.speed * SpeedMul;
            // A waypoint counts as reached within 1.5 m, and that frame skips movement.
            if (to.magnitude < 1.5f) { idx++; return; }
            Vector3 des = to.normalized * spd;
            // Easing the velocity toward the target gives wide turns. The ship banks by 60% of the
            // yaw gap between its heading and its motion.
            vel = Vector3.Lerp(vel, des, Time.deltaTime * 1.5f);
            transform.position += vel * Time.deltaTime;
            Vector3 flat = Util.Flat(vel);
            if (flat.sqrMagnitude > 0.01f)
            {
                float bank = Vector3.SignedAngle(Util.Flat(transform.forward), flat, Vector3.up);
                transform.rotation = Quaternion.Slerp(transform.rotation,
                    Quaternion.LookRotation(flat) * Quaternion.Euler(0, 0, -bank * 0.6f), Time.deltaTime * 2f);
            }
            if (rig.spin != null) rig.spin.Rotate(0, 220f * Time.deltaTime, 0, Space.Self);

            bombCd -= Time.deltaTime;
            if (bombCd <= 0f)
            {
                // Only one generator within 4 m horizontally is bombed per check, followed by a
                // 1.5 s cooldown.
                foreach (var g in Registry.Generators)
                {
                    if (!g.IsAlive || bombed.Contains(g)) continue;
                    if (Util.FlatDistance(transform.position, g.transform.position) < 4f)
                    {
                        bombed.Add(g); bombCd = 1.5f;
                        AlienBomb.Drop(transform.position - Vector3.up * 1f, g, def.generatorDps * dmgMul);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the engine loop, then hands off to Crash, which destroys the object.
        /// </summary>
        protected override void Die(Object source)
        {
            base.Die(source);
            if (loop != null) loop.Stop();
            FX.Explosion(transform.position, 1.6f);
            StartCoroutine(Crash());
        }

        /// <summary>
        /// Falls from its current velocity plus 2 m/s downward under 14 m/s² until below 0.5 m
        /// height, then explodes and kills scientists within 3 m. The loop works on an array copy
        /// of the scientist list.
        /// </summary>
        IEnumerator Crash()
        {
            Vector3 v = vel + Vector3.down * 2f;
            float spin = Random.Range(-200f, 200f);
            while (transform.position.y > 0.5f)
            {
                v += Vector3.down * 14f * Time.deltaTime;
                transform.position += v * Time.deltaTime;
                transform.Rotate(spin * Time.deltaTime, 0, spin * 0.5f * Time.deltaTime);
                if (Random.value < 0.5f) FX.Smoke(transform.position, 1);
                FX.Fire(transform.position, 1);
                yield return null;
            }
            FX.Explosion(transform.position, 2.2f);
            AudioManager.Play("explosion_big", transform.position, 1f, 0.08f, 0.04f);
            foreach (var sc in Registry.Scientists.ToArray())
                if (Util.FlatDistance(sc.transform.position, transform.position) < 3f) sc.Die(true);
            Destroy(gameObject);
        }
    }
}
