/*
 * Draws a LineRenderer ring that eases out from 0.3 to the given radius over the duration while
 * its alpha and width shrink, then destroys its GameObject. Init must run first, since Update
 * destroys the object while the LineRenderer is unset.
 */
using UnityEngine;

namespace RALMELIO
{
    /// <summary>Onda circular que cresce e some (nova de gelo, boom de railgun). Visual puro.</summary>
    public class NovaRing : MonoBehaviour
    {
        LineRenderer lr;
        float radius, dur, t;
        Color c;
        public void Init(float r, float duration, Color color)
        {
            lr = GetComponent<LineRenderer>();
            radius = r;
            // A duration of at least 0.05 keeps t / dur finite.
            dur = Mathf.Max(0.05f, duration);
            c = color;
            Update();
        }

        void Update()
        {
            if (lr == null) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            float a = Mathf.Clamp01(t / dur);
            // The ease-out 1 - (1 - a)² covers three quarters of the growth by a = 0.5.
            Shapes.SetRing(lr, Mathf.Lerp(0.3f, radius, 1f - (1f - a) * (1f - a)));
            var cc = c;
            cc.a = c.a * (1f - a);
            lr.startColor = lr.endColor = cc;
            lr.widthMultiplier = Mathf.Lerp(0.45f, 0.08f, a);
            if (a >= 1f) Destroy(gameObject);
        }
    }
}
