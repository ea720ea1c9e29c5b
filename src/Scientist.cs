/*
 * Controls one scientist unit from spawn to death. Init builds its body, collider, NavMeshAgent,
 * selection ring and spotlight, then adds it to Registry.Scientists; Update dereferences the agent
 * and light, so Init must run first. Orders arrive through MoveTo and AssignJob, and both drop any
 * current job first. Update walks the unit to its tower, joins it as a worker once in range, and
 * plays sparks and a looping weld sound while building. Die and Infect remove the unit from the
 * registry and notify the player controller and level session, after which every public action
 * returns early.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace RALMELIO
{
    /// <summary>
    /// Takes hits through IDamageable.TakeDamage and keeps its own state machine, where Morto is
    /// terminal.
    /// </summary>
    public class Scientist : MonoBehaviour, IDamageable
    {
        public enum State { Ocioso, Movendo, Construindo, Morto }

        public string displayName;
        public State state = State.Ocioso;
        public Tower job;
        public bool selected;

        public bool IsAlive => state != State.Morto;
        /// <summary>
        /// Raised one unit to the middle of the capsule collider, which is centred at Vector3.up;
        /// blood effects spawn here.
        /// </summary>
        public Vector3 Position => transform.position + Vector3.up;
        /// <summary>
        /// A building unit always has a job, so this is true only for a living unit that has no job
        /// and is not walking.
        /// </summary>
        public bool IsIdle => IsAlive && job == null && state != State.Movendo;
        public bool IsWorking => state == State.Construindo;

        NavMeshAgent agent;
        Transform[] limbs;
        LineRenderer ring;
        Light flashlight;
        AudioSource weld;
        VisualAnimator anim;
        float walkPhase;
        /// <summary>
        /// Lowered by TakeDamage; reaching zero or less kills the unit with a corpse.
        /// </summary>
        public float hp = 100;

        static readonly string[] Names = { "Dr. Karl Weber", "Dra. Helena Prado", "Dr. Otávio Nunes", "Dra. Yumi Tanaka",
            "Dr. Rhon (Rark)", "Dr. Caio Bertolini", "Dra. Ana Lacerda", "Dr. Igor Petrov" };

        public void Init(int index, GameObject prefab)
        {
            // The modulo wraps around the eight names, so index 9 gets Names[1].
            displayName = Names[index % Names.Length];
            name = "Cientista_" + displayName;
            var body = Shapes.Empty("Corpo", transform).transform;
            if (prefab != null)
            {
                var model = Shapes.Visual(prefab, body, 1.78f);
                // 3.5 is the speed above which the run clip plays. Because the agent's top speed
                // is 4.8, a unit moving at full speed runs. Without a LevelSession the controller
                // is null, and the model keeps the controller it came with.
                anim = VisualAnimator.Attach(model, VisualAnimator.Role.Humano, LevelSession.I != null ? LevelSession.I.content.humanController : null, 3.5f);
            }
            else limbs = HumanModel.Build(body, new Color(0.88f, 0.88f, 0.86f), new Color(0.12f, 0.13f, 0.16f));
            // With height 2 centred one unit up, the capsule spans from the feet to two units
            // above them.
            var col = gameObject.AddComponent<CapsuleCollider>(); col.center = Vector3.up; col.height = 2; col.radius = 0.45f;
            agent = gameObject.AddComponent<NavMeshAgent>();
            agent.speed = 4.8f; agent.acceleration = 14f; agent.angularSpeed = 540; agent.radius = 0.4f; agent.height = 1.9f;
            // Each scientist gets a different priority. In Unity a lower number outranks a higher
            // one, so scientist 0 (30) gives way less than scientist 5 (35).
            agent.stoppingDistance = 0.4f; agent.avoidancePriority = 30 + index;
            // Snaps the agent onto the NavMesh within 6 units. If no point is found, the agent
            // stays off the mesh, and the isOnNavMesh checks elsewhere skip every path call.
            if (NavMesh.SamplePosition(transform.position, out var hit, 6, NavMesh.AllAreas)) agent.Warp(hit.position);

            ring = Shapes.Ring(transform, 0.75f, new Color(0.3f, 1f, 0.5f, 0.9f), 0.06f);
            // Hidden until SetSelected(true) turns it on.
            ring.enabled = false;

            // Only the first three scientists (index 0–2) cast shadows from their light. Update
            // drives the intensity every frame.
            flashlight = Shapes.SpotLight(transform, new Vector3(0.2f, 1.4f, 0.3f), new Vector3(18, 0, 0),
                new Color(1f, 0.95f, 0.85f), 0, 22, 42f, shadows: index < 3);

            // Only the body hierarchy is moved to the Aliados layer. The root object keeps its own
            // layer.
            Util.SetLayerRecursive(body.gameObject, Util.AllyLayer);
            Registry.Scientists.Add(this);
        }

        static readonly string[] Barks = { "Pela segunda lei da termodinâmica!", "Correlação não implica causalidade.",
            "Recalculando vetores...", "Isso é ciência, não magia.", "Hipótese: vamos sobreviver.",
            "Margem de erro aceitável.", "Eu revisei esse projeto três vezes!", "Alguém viu meu paquímetro?",
            "E = mc². Literalmente.", "Fascinante... e aterrorizante.", "Precisamos de mais dados. E de mais balas.",
            "Calibrando, calibrando..." };

        /// <summary>
        /// Deselecting never makes a sound. A selection plays the sound 60% of the time, and half
        /// of those also show a bark, which works out to 30% of selections.
        /// </summary>
        public void SetSelected(bool s) { selected = s; if (ring != null) ring.enabled = s;
            if (s && Random.value < 0.6f) { AudioManager.Play("scientist_select", transform.position, 0.6f, 0.05f, 0.4f);
                if (Random.value < 0.5f) HUD.I?.Bark(transform, Barks[Random.Range(0, Barks.Length)]); } }

        /// <summary>
        /// ReleaseJob runs before the state is set. It only changes Construindo to Ocioso, so
        /// Movendo here always wins.
        /// </summary>
        public void MoveTo(Vector3 p)
        {
            if (!IsAlive) return;
            ReleaseJob();
            if (agent.isOnNavMesh) agent.SetDestination(p);
            state = State.Movendo;
        }

        /// <summary>
        /// The target point lies 2.6 units from the tower, on the side facing the scientist. That
        /// is inside the 3.4 radius at which Update starts building.
        /// </summary>
        public void AssignJob(Tower t)
        {
            if (!IsAlive || t == null) return;
            ReleaseJob();
            job = t;
            var fromTower = Util.Flat(transform.position - t.transform.position);
            // If the scientist stands almost on the tower's centre, there is no usable direction,
            // so a random horizontal one is used.
            if (fromTower.sqrMagnitude < 0.01f) fromTower = Util.Flat(Random.insideUnitSphere);
            var dest = t.transform.position + fromTower.normalized * 2.6f;
            if (agent.isOnNavMesh) agent.SetDestination(dest);
            state = State.Movendo;
        }

        /// <summary>
        /// Can be called with no job. It then only resets a building state and mutes the weld loop,
        /// which is kept for reuse.
        /// </summary>
        public void ReleaseJob()
        {
            if (job != null) job.RemoveWorker(this);
            job = null;
            if (state == State.Construindo) state = State.Ocioso;
            if (weld != null) weld.volume = 0;
        }

        void Update()
        {
            if (!IsAlive) return;
            float night = Atmosphere.I != null ? Atmosphere.I.Night : 0;
            // The light fades from 0 by day to the atmosphere's value at full night, with 30 when
            // there is no Atmosphere. At Night 0.5 with the default, the intensity is 15.
            flashlight.intensity = Mathf.Lerp(0, Atmosphere.I != null ? Atmosphere.I.flashlightIntensity : 30f, night);

            // By reference, so a destroyed tower still reaches the release below.
            if (!ReferenceEquals(job, null))
            {
                // Drops the job once the tower no longer needs work.
                if (job == null || !job.NeedsWork) { ReleaseJob(); state = State.Ocioso; }
                else if (Util.FlatDistance(transform.position, job.transform.position) < 3.4f)
                {
                    // Only the first frame in range calls AddWorker. Checking the state keeps the
                    // tower from adding the same worker every frame.
                    if (state != State.Construindo)
                    {
                        // If the tower refuses the worker, the unit goes idle on the spot. The
                        // return also skips Animate for this frame.
                        if (!job.AddWorker(this)) { HUD.I?.Toast(displayName + ": recursos insuficientes para ajudar.", new Color(1, .6f, .3f)); job = null; state = State.Ocioso; return; }
                        state = State.Construindo;
                        // Clears the remaining path so the agent stands still while building.
                        if (agent.isOnNavMesh) agent.ResetPath();
                    }
                    var dir = Util.Flat(job.transform.position - transform.position);
                    // Turns toward the tower at a slerp rate of 6 per second instead of snapping.
                    if (dir.sqrMagnitude > 0.01f) transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 6f);
                    // Faíscas de solda
                    sparkCd -= Time.deltaTime;
                    // Each burst resets the cooldown to a random 0.15–0.4 s, so the sparks come at
                    // irregular intervals.
                    if (sparkCd <= 0)
                    {
                        sparkCd = Random.Range(0.15f, 0.4f);
                        FX.Sparks(transform.position + transform.forward * 0.9f + Vector3.up * 1.1f, 5);
                        FX.Flash(transform.position + transform.forward + Vector3.up * 1.2f, new Color(.6f, .8f, 1f), 3f, 5f, 0.08f);
                    }
                    // The loop is created the first time the unit builds, then only its volume
                    // changes.
                    if (weld == null) weld = AudioManager.Loop("build_loop", transform, 0.25f);
                    // The volume is rescaled by the global sfx setting every frame, so a settings
                    // change applies at once.
                    if (weld != null) weld.volume = 0.25f * (AudioManager.I != null ? AudioManager.I.sfx : 1);
                }
            }
            else if (state == State.Movendo && agent.isOnNavMesh && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance + 0.1f)
                state = State.Ocioso;

            // Mutes the weld loop in every non-building state, including after a job ends or the
            // unit moves off.
            if (state != State.Construindo && weld != null) weld.volume = 0;

            Animate();
        }

        /// <summary>
        /// Starts at zero, so the first frame of building fires sparks at once.
        /// </summary>
        float sparkCd;

        void Animate()
        {
            // Agent velocity drives both the imported-model path and the procedural one.
            float sp = agent.velocity.magnitude;
            // The building flag is passed as the attacking argument, so the attack clip plays
            // while welding.
            if (anim != null) { anim.Tick(sp, state == State.Construindo); return; }
            if (limbs == null) return;
            // The swing phase advances in proportion to speed, so a unit standing still does not
            // swing.
            walkPhase += sp * Time.deltaTime * 3.2f;
            // The amplitude grows to 35° at 2 units/s and above. At 1 unit/s it is 17.5°.
            var swing = Mathf.Sin(walkPhase) * Mathf.Clamp01(sp / 2f) * 35f;
            limbs[0].localRotation = Quaternion.Euler(swing, 0, 0);
            limbs[1].localRotation = Quaternion.Euler(-swing, 0, 0);
            if (state == State.Construindo)
            {
                // While building, limbs 2 and 3 stay near −70° and −80° and wobble ±12° in
                // opposite directions.
                var w = Mathf.Sin(Time.time * 14) * 12f;
                limbs[2].localRotation = Quaternion.Euler(-70 + w, 0, 0);
                limbs[3].localRotation = Quaternion.Euler(-80 - w, 0, 0);
            }
            else { limbs[2].localRotation = Quaternion.Euler(-swing, 0, 0); limbs[3].localRotation = Quaternion.Euler(swing, 0, 0); }
        }

        /// <summary>
        /// The position is saved before Die(false), which leaves no corpse. A "zumbi" spawns at
        /// that spot, and the object is deactivated rather than destroyed.
        /// </summary>
        public void Infect()
        {
            if (!IsAlive) return;
            AudioManager.Play("scientist_infected", transform.position, 1f, 0.08f, 0.04f);
            HUD.I?.Toast(displayName + " foi transformado!", new Color(1, 0.35f, 0.3f));
            var pos = transform.position;
            Die(false);
            LevelSession.I?.Spawner.SpawnExtra("zumbi", pos);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Damage type and source are ignored. Every hit sprays blood, whatever the amount.
        /// </summary>
        public void TakeDamage(float amount, DamageType type, Object source)
        {
            if (!IsAlive) return;
            hp -= amount;
            FX.Blood(Position, 8);
            if (hp <= 0) Die(true);
        }

        /// <summary>
        /// The IsAlive guard means later calls do nothing, so each listener hears of the death
        /// once. ReleaseJob runs before the state becomes Morto so the tower loses its worker.
        /// SetSelected(false) hides the ring without playing a sound.
        /// </summary>
        public void Die(bool corpse)
        {
            if (!IsAlive) return;
            ReleaseJob();
            state = State.Morto;
            SetSelected(false);
            // Disabling the agent keeps the corpse from moving or taking part in avoidance.
            if (agent != null) agent.enabled = false;
            flashlight.enabled = false;
            Registry.Scientists.Remove(this);
            PlayerController.I?.OnScientistGone(this);
            LevelSession.I?.OnScientistDied(this);
            if (corpse)
            {
                AudioManager.Play("scientist_death", transform.position, 1f, 0.08f, 0.04f);
                FX.Blood(Position, 25);
                // Without a death animation, the whole object tips back 88° and rises 0.3 units so
                // it lies above the ground. The corpse is destroyed after 20 seconds.
                if (anim != null && anim.HasDeathAnimation) anim.Die();
                else { transform.rotation = Quaternion.Euler(-88, transform.eulerAngles.y, 0); transform.position += Vector3.up * 0.3f; }
                Destroy(gameObject, 20);
            }
        }

        /// <summary>
        /// Also covers units destroyed without passing through Die.
        /// </summary>
        void OnDestroy() { Registry.Scientists.Remove(this); }
    }
}
