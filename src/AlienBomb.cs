/*
 * Drops a glowing bomb that falls with 18 units/s² of gravity while steering sideways toward a
 * generator, and bursts at a height of 0.5. The burst damages the generator only within 5 flat
 * units and kills each scientist within that same distance.
 */
using UnityEngine;

namespace RALMELIO
{
    public class AlienBomb : MonoBehaviour
    {
        private Generator target;
        private float damage;
        private Vector3 vel;

        public static void Drop(Vector3 pos, Generator g, float dmg)
        {
            var go = new GameObject("BombaAlien");
            go.transform.position = pos;
            if (LevelSession.I != null) go.transform.SetParent(LevelSession.I.transform);
            var a = go.AddComponent<AlienBomb>();
            a.target = g; a.damage = dmg;
            Shapes.Part(PrimitiveType.Sphere, go.transform, Vector3.zero, Vector3.one * 0.5f, MatLib.Emissive(Color.black, new Color(0.8f, 0.3f, 1f), 6));
            Shapes.PointLight(go.transform, Vector3.zero, new Color(0.8f, 0.3f, 1f), 3f, 6f);
        }

        private void Update()
        {
            vel += Vector3.down * 18f * Time.deltaTime;
            // The sideways pull grows with the horizontal offset and accumulates in vel, so a
            // distant generator bends the fall more.
            if (target != null) vel += Util.Flat(target.transform.position - transform.position) * Time.deltaTime * 2f;
            transform.position += vel * Time.deltaTime;
            if (transform.position.y <= 0.5f)
            {
                var p = Util.Flat(transform.position);
                FX.Mushroom(p);
                AudioManager.Play("explosion_big", p, 1f, 0.05f, 0f);
                // The bomb itself is passed as the source of the damage.
                if (target != null && target.IsAlive && Util.FlatDistance(p, target.transform.position) < 5f) target.TakeDamage(damage, DamageType.Explosivo, this);
                foreach (var s in Registry.Scientists.ToArray()) if (Util.FlatDistance(s.transform.position, p) < 5f) s.Die(true);
                Destroy(gameObject);
            }
        }
    }
}
