/*
 * Builds and runs a tower that doesn't fire on its own. Combat fills charge from 0 to 1 over
 * Cur.interval seconds, plays a one-time cue when it is full, and makes the core's glow and pulse
 * rate follow the charge. An outside caller then calls FireAt with a world point. That shot only
 * goes off when Ready is true; it spends one per-level use from LevelSession, resets the charge
 * and launches a void orb from the core. BuildLevel or OnPrefabLevel sets up the core, which
 * serves as both head and only muzzle.
 */
using UnityEngine;

namespace RALMELIO {
    public class Experimental9000Tower : Tower {
        public float charge;
        /// <summary>
        /// These arrays are indexed by level, so levels must be 0 to 2.
        /// </summary>
        private readonly Transform[] cores = new Transform[3];
        private readonly Material[] coreMats = new Material[3];
        /// <summary>
        /// Makes the charged sound and toast play once per charge cycle; FireAt clears it.
        /// </summary>
        private bool chargedSoundPlayed;

        /// <summary>Pronta para atirar: carregou e tem uso de BFG restante na fase.</summary>
        public bool Ready => built && charge >= 1f && LevelSession.I != null && LevelSession.I.BfgUsesLeft > 0;
        /// <summary>
        /// Example: with charge 0.25 and interval 8, this gives 0.75 × 8 = 6 seconds. It is clamped
        /// to 0 once charge goes past 1.
        /// </summary>
        public float SecondsToReady => Mathf.Max(0f, (1f - charge) * Cur.interval);

        protected override void BuildLevel(int lvl, Transform parent) {
            // Esqueleto metálico escuro + núcleo violeta luminoso.
            var dark = MatLib.Lit(new Color(0.06f, 0.05f, 0.08f), 0.85f, 0.6f);
            Shapes.Part(PrimitiveType.Cube, parent, new Vector3(0, 2.2f, 0), new Vector3(1.4f, 3.6f, 1.4f), dark, rot: new Vector3(0, 45, 0));
            for (int i = 0; i < 4; i++) {
                var d = LevelBuilder.Dir(i * 90f);
                Shapes.Part(PrimitiveType.Cube, parent, d * 0.95f + Vector3.up * 2.6f, new Vector3(0.25f, 4.4f + lvl * 0.4f, 0.25f), dark, rot: new Vector3(0, 0, 0));
            }
            var coreMat = MatLib.EmissiveInstance(new Color(0.05f, 0, 0.1f), new Color(0.7f, 0.3f, 1f), 0.5f);
            // Kept per level so that Combat can change this core's emission colour.
            coreMats[lvl] = coreMat;
            var core = Shapes.Part(PrimitiveType.Sphere, parent, new Vector3(0, 5f + lvl * 0.4f, 0), Vector3.one * (0.9f + lvl * 0.2f), coreMat).transform;
            cores[lvl] = core;
            heads[lvl] = core;
            var ring = Shapes.Ring(core, 0.9f, new Color(0.7f, 0.3f, 1f, 0.8f), 0.05f, 48);
            ring.transform.localPosition = Vector3.zero;
            muzzles[lvl].Add(core);
        }
        protected override void OnPrefabLevel(int lvl, GameObject visual) {
            // This is the prefab path. If there is no "Core" child, it adds a sphere on the
            // level's head and uses that instead.
            var core = Tower.Find(visual, "Core");
            if (core == null) {
                var coreMat = MatLib.EmissiveInstance(new Color(0.05f, 0, 0.1f), new Color(0.7f, 0.3f, 1f), 0.5f);
                coreMats[lvl] = coreMat;
                core = Shapes.Part(PrimitiveType.Sphere, heads[lvl], Vector3.up * 0.6f, Vector3.one, coreMat).transform;
            } else {
                // Usa o material do Renderer encontrado na hierarquia do visual.
                var r = core.GetComponentInChildren<Renderer>();
                // Unity's Renderer.material gives this renderer its own material. The _EMISSION
                // keyword lets the _EmissionColor writes in Combat take effect.
                if (r != null) { coreMats[lvl] = r.material; coreMats[lvl].EnableKeyword("_EMISSION"); }
                else coreMats[lvl] = MatLib.EmissiveInstance(new Color(0.05f, 0, 0.1f), new Color(0.7f, 0.3f, 1f), 0.5f);
            }
            cores[lvl] = core;
            heads[lvl] = core;
            // Drops any muzzles already collected, so the core is the only firing point.
            muzzles[lvl].Clear();
            muzzles[lvl].Add(core);
        }

        protected override void Combat() {
            if (charge < 1f) {
                // Charge can pass 1 slightly on the last frame; every check uses >= 1.
                charge += Time.deltaTime / Cur.interval;
            } else if (!chargedSoundPlayed) {
                chargedSoundPlayed = true;
                AudioManager.Play("bfg_charge", transform.position, 0.8f, 0.08f, 0.04f);
                HUD.I?.Toast("Torre Experimental 9000 carregada.", new Color(0.8f, 0.5f, 1f));
            }
            var core = cores[level];
            if (core != null) {
                core.Rotate(30f * Time.deltaTime, 80f * Time.deltaTime, 0, Space.Self);
                // The pulse goes from 0 to 1 and is four times faster once charged.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * (charge >= 1f ? 6f : 1.5f));
                  // Brightness goes from 0.3 when empty to 8 when full, scaled by 0.6 to 1.0 by
                  // the pulse; at charge 0.5 the base is 4.15.
                  coreMats[level].SetColor("_EmissionColor", new Color(0.7f, 0.3f, 1f) * Mathf.Lerp(0.3f, 8f, charge) * (0.6f + 0.4f * pulse));
                // When full, about one frame in five spawns a void effect at the core.
                if (charge >= 1f && Random.value < 0.2f) FX.Void(core.position, 1);
            }
        }

        /// <summary>
        /// Left empty so that normal tower firing does nothing; shots come only through FireAt.
        /// </summary>
        protected override void Fire() { }

        public void FireAt(Vector3 point) {
            // Ready also checks that LevelSession.I exists, so the decrement below can't hit a
            // null.
            if (!Ready) return;
            charge = 0f; chargedSoundPlayed = false;
            // Gasta um uso de BFG da fase.
            LevelSession.I.BfgUsesLeft--;
            AudioManager.Play("bfg_fire", transform.position, 1f, 0.08f, 0.04f);
            VoidOrb.Launch(cores[level].position, point, Damage, this);
        }
    }
}
