/*
 * HumanModel builds a simple human from capsules, a cube and a sphere under a given root. It
 * returns the limb transforms so that the caller can animate them. EnemyRig groups the transforms,
 * renderer and animator of one creature, so that other code can pass them around as a single
 * value.
 */
using UnityEngine;
using UnityEngine.AI;

namespace RALMELIO
{
    public static class HumanModel
    {
        // Pernas/torso/braços/cabeça procedurais — retornados para a animação.
        public static Transform[] Build(Transform root, Color torso, Color legs, bool labCoat = false)
        {
            var skin = MatLib.Lit(new Color(0.72f, 0.56f, 0.45f), 0.3f);
            var shirt = MatLib.Lit(torso, labCoat ? 0.35f : 0.15f);
            var pants = MatLib.Lit(legs, 0.15f);
            var legL = Shapes.Part(PrimitiveType.Capsule, root, new Vector3(-0.13f, 0.45f, 0f), new Vector3(0.2f, 0.45f, 0.2f), pants).transform;
            var legR = Shapes.Part(PrimitiveType.Capsule, root, new Vector3(0.13f, 0.45f, 0f), new Vector3(0.2f, 0.45f, 0.2f), pants).transform;
            // With labCoat the torso is taller and glossier, and the cube below adds a coat skirt
            // in the same material.
            Shapes.Part(PrimitiveType.Capsule, root, new Vector3(0f, 1.2f, 0f), new Vector3(0.5f, labCoat ? 0.55f : 0.45f, 0.32f), shirt);
            if (labCoat) Shapes.Part(PrimitiveType.Cube, root, new Vector3(0f, 0.82f, 0f), new Vector3(0.5f, 0.35f, 0.3f), shirt);
            var armL = Shapes.Part(PrimitiveType.Capsule, root, new Vector3(-0.33f, 1.2f, 0f), new Vector3(0.14f, 0.38f, 0.14f), shirt).transform;
            var armR = Shapes.Part(PrimitiveType.Capsule, root, new Vector3(0.33f, 1.2f, 0f), new Vector3(0.14f, 0.38f, 0.14f), shirt).transform;
            Shapes.Part(PrimitiveType.Sphere, root, new Vector3(0f, 1.78f, 0f), new Vector3(0.3f, 0.34f, 0.3f), skin);
            return new[] { legL, legR, armL, armR };
        }
    }

    // Rigging das criaturas: corpo, ancora de tiro, peça giratória e os membros
    // que o animador procedural anima.
    public struct EnemyRig
    {
        public Transform body, muzzle, spin;
        public Transform[] limbs;
        public MeshRenderer shieldBubble;
        public VisualAnimator anim;
    }

}
