/*
 * Builds and runs an anti-air launcher tower. For each level it places a tilted rack of tubes on a
 * standard head, with one muzzle per tube, plus a flat radar plate named "Radar". On each shot it
 * launches a salvo of homing missiles at the current target. Every frame it spins that plate,
 * which it finds again by name.
 */
using UnityEngine;

namespace RALMELIO {
    public class AntiAirTower : Tower {
        protected override void BuildLevel(int lvl, Transform parent) {
            var head = StandardHead(lvl, parent, 1.4f, out _);
            var metal = MatLib.Lit(new Color(0.30f, 0.36f, 0.26f), 0.35f, 0.5f);
            var rubber = MatLib.Lit(new Color(0.02f, 0.02f, 0.02f), 0.1f, 0f);
            var launcher = Shapes.Empty("Lancador", head, new Vector3(0, 0.9f, 0.2f)).transform;
            launcher.localEulerAngles = new Vector3(-35f, 0, 0);
            int tubes = lvl + 1;
            for (int i = 0; i < tubes; i++) {
                // Centres the tubes on the launcher, 0.55 apart; at level 2 there are 3 tubes, so
                // x is -0.55, 0 and 0.55.
                float x = (i - (tubes - 1) * 0.5f) * 0.55f;
                Shapes.Part(PrimitiveType.Cube, launcher, new Vector3(x, 0, 0), new Vector3(0.48f, 0.48f, 1.6f), metal);
                Shapes.Part(PrimitiveType.Cylinder, launcher, new Vector3(x, 0, 0.81f), new Vector3(0.3f, 0.02f, 0.3f), rubber, rot: new Vector3(90, 0, 0));
                muzzles[lvl].Add(Shapes.Empty("Muzzle", launcher, new Vector3(x, 0, 1.0f)).transform);
            }
            var dish = Shapes.Part(PrimitiveType.Cube, head, new Vector3(0, 1.1f, -0.6f), new Vector3(1.0f, 0.5f, 0.05f), MatLib.Lit(Color.gray * 0.6f, 0.5f, 0.8f));
            dish.name = "Radar";
        }
        protected override void Fire() {
            // A salvo is at least one missile, and the modulo reuses muzzles when there are more
            // missiles than tubes: 5 missiles over 3 muzzles fire from 0, 1, 2, 0, 1.
            int salvo = Mathf.Max(1, Cur.multi);
            for (int i = 0; i < salvo; i++) {
                var mz = Muzzles[i % Muzzles.Count];
                HomingMissile.Launch(mz.position, mz.forward, target, Damage, this);
            }
            AudioManager.Play("missile_launch", Head.position, 0.8f, 0.08f, 0.04f);
        }
        protected override void Update() {
            base.Update();
            // Looks the plate up by the name set in BuildLevel; if nothing is found, it simply
            // doesn't spin.
            var radar = Head.Find("Radar");
            if (radar != null) radar.Rotate(0, 120f * Time.deltaTime, 0, Space.World);
        }
    }
}
