/*
 * Connects an imported character model to whichever animation system it carries. Attach prefers an
 * Animator that has a controller and records which of the Speed, Attack and Dead parameters exist
 * with the expected types. Without a controller it falls back to a legacy Animation component and
 * picks idle, walk, run, attack, die and cower clips by role. Each frame Tick receives a speed and
 * an attacking flag, and Die plays the death; both act only on the system Attach kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    /// <summary>
    /// Conecta os modelos importados às animações deles: um Animator com parâmetros conhecidos
    /// ou, na falta dele, os clipes do Animation Legacy escolhidos conforme o papel do personagem.
    /// </summary>
    public class VisualAnimator : MonoBehaviour
    {
        /// <summary>
        /// Role only affects legacy clip choice. Humano and Generico use the same lists, and
        /// Prisioneiro differs only in its idle candidates.
        /// </summary>
        public enum Role { Zumbi, Humano, Prisioneiro, Generico }

        /// <summary>
        /// Callers use this to decide whether to pose the body themselves on death.
        /// </summary>
        public bool HasDeathAnimation
            => (animator != null && pDead) || (legacy != null && die != null);
        Animator animator;
        Animation legacy;
        /// <summary>
        /// Speed above which the run clip is chosen over walk.
        /// </summary>
        float runAbove = 3f;

        // Parâmetros do Animator que existem no controlador
        bool pSpeed, pAttack, pDead;

        // Clipes do Legacy
        string idle, walk, run, attack, die, cower, current;

        public static VisualAnimator Attach(GameObject visual, Role role, RuntimeAnimatorController controller = null,
            float runAboveSpeed = 3f)
        {
            if (visual == null) return null;
            var a = visual.AddComponent<VisualAnimator>();
            a.runAbove = runAboveSpeed;

            a.animator = visual.GetComponentInChildren<Animator>();
            if (a.animator != null)
            {
                // A supplied controller replaces the model's own, while null keeps it.
                if (controller != null) a.animator.runtimeAnimatorController = controller;
                // With root motion off, clips never move the transform, so movement stays with
                // whatever moves the object.
                a.animator.applyRootMotion = false;
                a.animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
                if (a.animator.runtimeAnimatorController != null)
                    foreach (var pr in a.animator.parameters)
                    {
                        // Both name and type must match. A Speed parameter of type Int, for
                        // example, leaves pSpeed false, and Tick then never sets it.
                        if (pr.name == "Speed" && pr.type == AnimatorControllerParameterType.Float) a.pSpeed = true;
                        if (pr.name == "Attack" && pr.type == AnimatorControllerParameterType.Bool) a.pAttack = true;
                        if (pr.name == "Dead" && pr.type == AnimatorControllerParameterType.Trigger) a.pDead = true;
                    }
                // Sem controlador: usa o Legacy no lugar.
                if (a.animator.runtimeAnimatorController == null) a.animator = null;
            }

            // Looked up even when an Animator exists, but only configured and used when the
            // Animator was dropped.
            a.legacy = visual.GetComponentInChildren<Animation>();
            if (a.legacy != null && a.animator == null)
            {
                a.legacy.cullingType = AnimationCullingType.BasedOnRenderers;
                // Escolha aleatória entre os clipes que o personagem tem.
                bool z = role == Role.Zumbi;
                // A prisoner's idle may be the cower clip. Human roles share the Char_ lists.
                a.idle = a.Find(z ? new[] { "Zomb_Idle1", "Zomb_Idle2" } : role == Role.Prisioneiro ? new[] { "Char_Cower", "Char_Idle" } : new[] { "Char_Idle", "Char_Idle2" }, "idle");
                a.walk = a.Find(z ? new[] { "Zomb_Walk" } : new[] { "Char_Walk", "Char_Walk_Female" }, "walk");
                a.run = a.Find(z ? new[] { "Zomb_Run" } : new[] { "Char_Run", "Char_Run_Female" }, "run");
                a.attack = a.Find(z ? new[] { "Zomb_Attack1A", "Zomb_Attack1B", "Zomb_Attack2" }
                    : new[] { "Char_Melee1", "Char_Push" }, "attack");
                // A human model with no Char_hurtback can still die with Zomb_Die1 if it has one.
                a.die = a.Find(z ? new[] { "Zomb_Die1", "Zomb_Die2", "Zomb_Die3" } : new[] { "Char_hurtback", "Zomb_Die1" }, "die");
                a.cower = a.Find(new[] { "Char_Cower" }, "cower");

                // Every clip loops except die, which clamps on its last frame so the body stays
                // down.
                foreach (AnimationState s in a.legacy) s.wrapMode = WrapMode.Loop;
                if (a.die != null) a.legacy[a.die].wrapMode = WrapMode.ClampForever;
                if (a.idle != null)
                {
                    a.legacy.Play(a.idle);
                    // Starting idle at a random point keeps many copies of one model out of step.
                    a.legacy[a.idle].normalizedTime = Random.value; // nem todos em sincronia
                    a.current = a.idle;
                }
            }
            return a;
        }

        // Escolha entre os nomes que o modelo REALMENTE tem; se nenhum bater, procura por palavra-chave.
        string Find(string[] preferred, string contains)
        {
            // If any preferred name exists, it picks at random among only those that exist. A
            // model with just Char_Walk always gets Char_Walk. Otherwise it takes the first clip
            // whose lower-cased name contains the keyword, or returns null.
            foreach (var c in preferred)
                if (legacy[c] != null)
                {
                    // aleatório só entre os que existem neste modelo
                    var have = new List<string>();
                    foreach (var p in preferred) if (legacy[p] != null) have.Add(p);
                    return have[Random.Range(0, have.Count)];
                }
            foreach (AnimationState s in legacy)
                if (s.name.ToLowerInvariant().Contains(contains)) return s.name;
            return null;
        }

        /// <summary>
        /// On the Animator path, Speed is damped over 0.12 s, and only parameters found by Attach
        /// are set.
        /// </summary>
        public void Tick(float speed, bool attacking, bool panic = false)
        {
            if (animator != null)
            {
                if (pSpeed) animator.SetFloat("Speed", speed, 0.12f, Time.deltaTime);
                if (pAttack) animator.SetBool("Attack", attacking);
                return;
            }
            if (legacy == null) return;
            // Priority runs attack, run, walk, cower, idle. Walking needs more than 0.25 speed,
            // and cower only plays when standing still in panic.
            string want = attacking && attack != null ? attack
                : speed > runAbove && run != null ? run
                : speed > 0.25f && walk != null ? walk
                : panic && cower != null ? cower
                : idle;
            if (want == null) return;
            // A crossfade happens only on change, so the current clip is not restarted every
            // frame.
            if (want != current) { legacy.CrossFade(want, 0.2f); current = want; }

            // Velocidade do clipe acompanha a do deslocamento, dentro de limites.
            if (want == walk || want == run) legacy[want].speed = Mathf.Clamp(speed / (want == run ? 4f : 1.4f), 0.5f, 2f);
        }

        /// <summary>
        /// If an Animator lacks the Dead trigger, it is disabled, which freezes the current pose. A
        /// legacy model without a die clip stops all clips.
        /// </summary>
        public void Die()
        {
            if (animator != null) { if (pDead) animator.SetTrigger("Dead"); else animator.enabled = false; return; }
            if (legacy != null && die != null) { legacy.CrossFade(die, 0.1f); current = die; return; }
            if (legacy != null) legacy.Stop();
        }
    }
}
