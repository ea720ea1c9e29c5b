/*
 * Small shared helpers for distance on the ground plane, minutes:seconds text, per-difficulty
 * health and damage multipliers with display names, an animator lookup by float parameter, and
 * recursive layer assignment.
 */
using UnityEngine;

namespace RALMELIO
{
    public static class Util
    {
        public const string EnemyLayer = "Inimigos";
        public const string AllyLayer = "Aliados";

        public static Vector3 Flat(this Vector3 v) => new Vector3(v.x, 0, v.z);
        public static float FlatDistance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>
        /// Minutes and seconds are both floored, so 125.7 gives 2 and 5 and prints 02:05.
        /// </summary>
        public static string Time(float s)
        {
            int m = Mathf.FloorToInt(s / 60f);
            int sec = Mathf.FloorToInt(s % 60f);
            return $"{m:00}:{sec:00}";
        }

        /// <summary>
        /// Difficil scales enemy health by 1.35 and Facil by 0.75. Any other value, Normal
        /// included, keeps 1.
        /// </summary>
        public static float DiffHp(Dificuldade d) =>
            d == Dificuldade.Dificil ? 1.35f : d == Dificuldade.Facil ? 0.75f : 1f;
        public static float DiffDmg(Dificuldade d) =>
            d == Dificuldade.Dificil ? 1.30f : d == Dificuldade.Facil ? 0.75f : 1f;
        public static string DiffName(Dificuldade d) =>
            d == Dificuldade.Dificil ? "Difícil" : d == Dificuldade.Facil ? "Fácil" : "Normal";

        static readonly Plane ground = new Plane(Vector3.up, Vector3.zero);

        /// <summary>Where the ray through the screen point meets the ground plane y = 0.</summary>
        public static bool ScreenToGround(Camera cam, Vector2 screen, out Vector3 world)
        {
            world = Vector3.zero;
            if (cam == null) return false;
            var ray = cam.ScreenPointToRay(screen);
            if (!ground.Raycast(ray, out float d)) return false;
            world = ray.GetPoint(d); return true;
        }

        /// <summary>
        /// Returns the first animator under root only when its controller has a float parameter
        /// with exactly that name. Otherwise it returns null, including when no controller is
        /// assigned.
        /// </summary>
        public static Animator AnimatorWithFloat(Component root, string param)
        {
            var a = root.GetComponentInChildren<Animator>();
            if (a == null || a.runtimeAnimatorController == null) return null;
            foreach (var p in a.parameters)
                if (p.type == AnimatorControllerParameterType.Float && p.name == param) return a;
            return null;
        }

        public static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform t in go.transform) SetLayerRecursive(t.gameObject, layer);
        }
        public static void SetLayerRecursive(GameObject go, string layerName)
        {
            // NameToLayer gives -1 for an unknown name, and then no layer changes.
            int l = LayerMask.NameToLayer(layerName);
            if (l >= 0) SetLayerRecursive(go, l);
        }
    }
}
