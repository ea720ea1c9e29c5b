/*
 * Builds an enemy's visual hierarchy under a new scaled "Corpo" child of the root and returns an
 * EnemyRig holding the transforms other code drives: body, limbs, muzzle, spin ring, shield
 * renderer and animator. When the definition supplies a prefab it is instanced, fitted and
 * animated. Otherwise a per-kind switch assembles the body from primitives. A shield bubble and
 * shadow settings are applied afterwards to whichever branch ran.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace RALMELIO
{
    public static class EnemyVisuals
    {
        public static EnemyRig Build(EnemyDefinition d, Transform root)
        {
            var rig = new EnemyRig();
            // Every part is parented under body, so the uniform scale set next resizes the whole
            // enemy at once, muzzle offsets included.
            var body = Shapes.Empty("Corpo", root, Vector3.zero).transform;
            body.localScale = Vector3.one * d.scale;
            rig.body = body;

            var prefab = d.PickPrefab();
            if (prefab != null)
            {
                // Air enemies are placed at height 0 because they are recentred on body below;
                // ground enemies get visualHeight.
                var v = Shapes.Visual(prefab, body, d.isAir ? 0f : d.visualHeight);
                // Air prefabs are normalised so their wider horizontal extent becomes 8 units:
                // bounds of 2 by 4 give s = 4 and a scale factor of 2.
                if (d.isAir && Shapes.Bounds(v, out var bb))
                {
                    float s = Mathf.Max(bb.size.x, bb.size.z);
                    // The 0.01 floor skips rescaling degenerate bounds that would blow the scale
                    // up.
                    if (s > 0.01f)
                        v.transform.localScale *= 8f / s;
                    // Bounds are re-read after scaling and the visual is shifted so its bounds
                    // centre sits exactly on body's position.
                    Shapes.Bounds(v, out bb);
                    v.transform.position += body.position - bb.center;
                }
                // Both zombie kinds animate as Zumbi and every other prefab kind as Generico.
                var role = d.kind == EnemyKind.Zumbi || d.kind == EnemyKind.ZumbiMutante
                    ? VisualAnimator.Role.Zumbi : VisualAnimator.Role.Generico;
                rig.anim = VisualAnimator.Attach(v, role, d.controller, d.speed * 1.6f);
                // Takes the first transform whose name contains "muzzle" in any letter case, the
                // visual's own root included.
                foreach (var t in v.GetComponentsInChildren<Transform>())
                    if (t.name.ToLowerInvariant().Contains("muzzle")) { rig.muzzle = t; break; }
                // Ranged ground enemies (attack range above 3) with no named muzzle get one whose
                // height scales with visualHeight: 1.8 gives 1.3 and 3.6 gives 2.6.
                if (rig.muzzle == null && !d.isAir && d.attackRange > 3f)
                    rig.muzzle = Shapes.Empty("Muzzle", body, new Vector3(0.3f, 1.3f * d.visualHeight / 1.8f, 0.7f)).transform;
                if (d.isAir) rig.spin = null;
            }
            else
            {
                // A kind with no case here leaves body empty, so only the shield and shadow steps
                // apply.
                switch (d.kind)
                {
                    case EnemyKind.Zumbi:
                    case EnemyKind.ZumbiMutante:
                    {
                        bool mutant = d.kind == EnemyKind.ZumbiMutante;
                        // Plain zombies roll random cloth colours on each build, so no two look
                        // quite alike.
                        var cloth = mutant
                            ? new Color(0.35f, 0.15f, 0.12f)
                            : new Color(Random.Range(0.18f, 0.35f), Random.Range(0.18f, 0.3f), Random.Range(0.15f, 0.25f));
                        var limbs = HumanModel.Build(body, cloth, new Color(0.12f, 0.12f, 0.12f), false);
                        var flesh = MatLib.Lit(mutant ? new Color(0.45f, 0.22f, 0.2f) : new Color(0.38f, 0.45f, 0.36f), 0.35f, 0f);
                        Shapes.Part(PrimitiveType.Sphere, body, new Vector3(0f, 1.78f, 0f), new Vector3(0.31f, 0.35f, 0.31f), flesh, false);
                        // One eye material is shared by both eyes.
                        var eye = MatLib.Emissive(Color.black, new Color(1f, 0.15f, 0.05f), 5f);
                        Shapes.Part(PrimitiveType.Sphere, body, new Vector3(-0.07f, 1.82f, 0.14f), Vector3.one * 0.05f, eye, false);
                        Shapes.Part(PrimitiveType.Sphere, body, new Vector3(0.07f, 1.82f, 0.14f), Vector3.one * 0.05f, eye, false);
                        // Mutants gain five randomly placed and sized flesh lumps around the
                        // torso.
                        if (mutant)
                            for (int i = 0; i < 5; i++)
                                Shapes.Part(PrimitiveType.Sphere, body,
                                    new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(1f, 1.6f), Random.Range(-0.2f, 0.1f)),
                                    Vector3.one * Random.Range(0.2f, 0.35f), flesh, false);
                        // Limbs come from HumanModel, unlike the other kinds, which collect their
                        // own transforms.
                        rig.limbs = limbs;
                        break;
                    }
                    case EnemyKind.AlienSoldado:
                    {
                        // The soldier's skin follows the definition's colour; armour is fixed.
                        var skin = MatLib.Lit(d.color, 0.55f, 0.1f);
                        var armor = MatLib.Lit(new Color(0.12f, 0.12f, 0.16f), 0.7f, 0.6f);
                        var legL = Shapes.Part(PrimitiveType.Capsule, body, new Vector3(-0.15f, 0.55f, 0f), new Vector3(0.16f, 0.55f, 0.16f), armor, false).transform;
                        var legR = Shapes.Part(PrimitiveType.Capsule, body, new Vector3(0.15f, 0.55f, 0f), new Vector3(0.16f, 0.55f, 0.16f), armor, false).transform;
                        Shapes.Part(PrimitiveType.Capsule, body, new Vector3(0f, 1.45f, 0f), new Vector3(0.42f, 0.5f, 0.3f), armor, false);
                        Shapes.Part(PrimitiveType.Sphere, body, new Vector3(0f, 2.15f, 0.05f), new Vector3(0.38f, 0.55f, 0.45f), skin, false);
                        var eye = MatLib.Emissive(Color.black, new Color(0.2f, 1f, 0.9f), 6f);
                        Shapes.Part(PrimitiveType.Sphere, body, new Vector3(-0.1f, 2.2f, 0.25f), new Vector3(0.1f, 0.05f, 0.05f), eye, false);
                        Shapes.Part(PrimitiveType.Sphere, body, new Vector3(0.1f, 2.2f, 0.25f), new Vector3(0.1f, 0.05f, 0.05f), eye, false);
                        var armL = Shapes.Part(PrimitiveType.Capsule, body, new Vector3(-0.3f, 1.45f, 0f), new Vector3(0.12f, 0.42f, 0.12f), skin, false).transform;
                        var armR = Shapes.Part(PrimitiveType.Capsule, body, new Vector3(0.3f, 1.45f, 0f), new Vector3(0.12f, 0.42f, 0.12f), skin, false).transform;
                        var gun = Shapes.Part(PrimitiveType.Cube, body, new Vector3(0.25f, 1.3f, 0.45f), new Vector3(0.12f, 0.15f, 0.8f),
                            MatLib.Emissive(new Color(0.1f, 0.1f, 0.15f), new Color(0.6f, 0.3f, 1f), 2f), false);
                        // The muzzle sits in the gun's scaled space, so local z 0.55 lands just
                        // past the front face of the unit cube, about 0.44 in body units.
                        rig.muzzle = Shapes.Empty("Muzzle", gun.transform, new Vector3(0f, 0f, 0.55f)).transform;
                        // Limb order is left leg, right leg, left arm, right arm.
                        rig.limbs = new[] { legL, legR, armL, armR };
                        break;
                    }
                    case EnemyKind.AlienRobo:
                    case EnemyKind.Comandante:
                    {
                        bool com = d.kind == EnemyKind.Comandante;
                        var plate = MatLib.Lit(d.color, 0.55f, 0.85f);
                        var dark = MatLib.Lit(new Color(0.08f, 0.08f, 0.1f), 0.4f, 0.7f);
                        // The commander's glow is red-pink and the robot's purple.
                        var glow = MatLib.Emissive(Color.black, com ? new Color(1f, 0.15f, 0.35f) : new Color(0.65f, 0.3f, 1f), 6f);
                        var legL = Shapes.Part(PrimitiveType.Cube, body, new Vector3(-0.4f, 0.6f, 0f), new Vector3(0.35f, 1.2f, 0.45f), dark, false).transform;
                        var legR = Shapes.Part(PrimitiveType.Cube, body, new Vector3(0.4f, 0.6f, 0f), new Vector3(0.35f, 1.2f, 0.45f), dark, false).transform;
                        Shapes.Part(PrimitiveType.Cube, body, new Vector3(0f, 1.65f, 0f), new Vector3(1.3f, 1f, 0.9f), plate, false);
                        Shapes.Part(PrimitiveType.Cube, body, new Vector3(0f, 1.75f, 0.46f), new Vector3(0.6f, 0.3f, 0.05f), glow, false);
                        // The cylinders are turned 90 degrees about X so their long axis points
                        // forward; only the left cannon receives the muzzle.
                        var cannon = Shapes.Part(PrimitiveType.Cylinder, body, new Vector3(-0.85f, 1.8f, 0.3f), new Vector3(0.25f, 0.5f, 0.25f), dark, false, new Vector3(90f, 0f, 0f)).transform;
                        Shapes.Part(PrimitiveType.Cylinder, body, new Vector3(0.85f, 1.8f, 0.3f), new Vector3(0.25f, 0.5f, 0.25f), dark, false, new Vector3(90f, 0f, 0f));
                        // Unity's cylinder spans local y from -1 to 1, so 1.1 places the muzzle
                        // just beyond the barrel tip.
                        rig.muzzle = Shapes.Empty("Muzzle", cannon, new Vector3(0f, 1.1f, 0f)).transform;
                        if (com)
                        {
                            // Five crest spikes run from x = -0.5 to 0.5 in 0.25 steps, tilted
                            // -24, -12, 0, 12 and 24 degrees to fan outward.
                            for (int i = 0; i < 5; i++)
                                Shapes.Part(PrimitiveType.Cube, body, new Vector3(-0.5f + i * 0.25f, 2.35f, 0f), new Vector3(0.08f, 0.45f, 0.08f), glow, false, new Vector3(0f, 0f, (i - 2) * 12f));
                            Shapes.PointLight(body, new Vector3(0f, 2.5f, 0.8f), new Color(1f, 0.2f, 0.4f), 6f, 10f, false);
                        }
                        rig.limbs = new[] { legL, legR };
                        break;
                    }
                    case EnemyKind.NaveAlien:
                    {
                        var hull = MatLib.Lit(d.color, 0.75f, 0.8f);
                        var lamp = MatLib.Emissive(Color.black, new Color(0.7f, 0.35f, 1f), 7f);
                        Shapes.Part(PrimitiveType.Sphere, body, Vector3.zero, new Vector3(4.2f, 0.7f, 4.2f), hull, false);
                        Shapes.Part(PrimitiveType.Sphere, body, new Vector3(0f, 0.3f, 0.3f), new Vector3(1.3f, 0.8f, 1.6f),
                            MatLib.Emissive(new Color(0.1f, 0.2f, 0.25f), new Color(0.2f, 0.9f, 1f), 2f), false);
                        // The lamps hang from this empty ring so that rotating rig.spin turns all
                        // six together.
                        var ring = Shapes.Empty("Anel", body, new Vector3(0f, -0.15f, 0f)).transform;
                        // Six lamps at 60-degree intervals, each 1.8 units from the centre.
                        for (int i = 0; i < 6; i++)
                            Shapes.Part(PrimitiveType.Sphere, ring, LevelBuilder.Dir(i * 60f) * 1.8f, Vector3.one * 0.3f, lamp, false);
                        rig.spin = ring;
                        Shapes.PointLight(body, new Vector3(0f, -1.2f, 0f), new Color(0.7f, 0.4f, 1f), 5f, 14f, false);
                        break;
                    }
                }
            }

            if (d.shield > 0f)
            {
                // A copy of the transparent material is made, so tinting this bubble leaves the
                // shared material and other enemies unaffected.
                var bubble = Shapes.Part(PrimitiveType.Sphere, body, new Vector3(0f, 1.2f, 0f), new Vector3(1.6f, 2.8f, 1.6f), new Material(MatLib.Transparent(new Color(0.35f, 0.75f, 1f, 0.12f))), false);
                rig.shieldBubble = bubble.GetComponent<MeshRenderer>();
                rig.shieldBubble.shadowCastingMode = ShadowCastingMode.Off;
            }
            // This runs last, so for air enemies it reaches every mesh under root but the shield
            // bubble, including anything outside body; ground enemies' shadow settings are left as
            // they were.
            foreach (var r in root.GetComponentsInChildren<MeshRenderer>())
                if (d.isAir && r != rig.shieldBubble) r.shadowCastingMode = ShadowCastingMode.On;
            return rig;
        }
    }
}
