/*
 * Animates a street lamp: its pivot sways in a slow pseudo-random pattern, and its light and bulb
 * emission follow the Atmosphere day/night value. Init randomises the per-lamp settings so that
 * neighbouring lamps differ.
 */
using UnityEngine;

namespace RALMELIO
{
    public class StreetLamp : MonoBehaviour
    {
        public Transform pivot;
        public Light spot;
        public MeshRenderer bulb;
        [SerializeField] float phase, amp = 8f;
        [SerializeField] float flickerRate = 10f;
        [SerializeField] bool broken;
        MaterialPropertyBlock mpb;
        static readonly int EmissionId = Shader.PropertyToID("_EmissionColor");

        /// <summary>
        /// Ranges: phase in [0,10), sway amplitude in [4,14) degrees, a 30% chance to be broken,
        /// and flicker rate in [6,18).
        /// </summary>
        public void Init(System.Random rng)
        {
            phase = (float)rng.NextDouble() * 10f;
            amp = 4f + (float)rng.NextDouble() * 10f;
            broken = rng.NextDouble() < 0.3;
            flickerRate = 6f + (float)rng.NextDouble() * 12f;
        }

        void Update()
        {
            // The X tilt uses the full amplitude at 1.3 rad/s, while the Z tilt uses half of it at
            // 0.9 rad/s, so the sway never settles into a simple loop.
            if (pivot != null)
                pivot.localRotation = Quaternion.Euler(
                    Mathf.Sin(Time.time * 1.3f + phase) * amp, 0f,
                    Mathf.Cos(Time.time * 0.9f + phase) * amp * 0.5f);

            var atm = Atmosphere.I;
            // With no Atmosphere, night is 1 and the spot intensity is 45, which behaves like full
            // night.
            float night = atm ? atm.Night : 1f;
            // Poste quebrado oscila entre apagado e intenso (curto-circuito).
            float br = broken ? (Mathf.PerlinNoise(Time.time * flickerRate, phase) < 0.42f ? 0.04f : 1f) : 1f;
            float intensity = atm ? Mathf.Lerp(atm.lampIntensityDay, atm.lampIntensityNight, night) : 45f;
            if (spot != null) spot.intensity = intensity * br;
            if (bulb != null)
            {
                // A property block sets emission per renderer without changing the shared
                // material. Reading the block first keeps any other properties already set on it.
                mpb ??= new MaterialPropertyBlock();
                bulb.GetPropertyBlock(mpb);
                mpb.SetColor(EmissionId, new Color(1f, 0.72f, 0.42f) * Mathf.Lerp(0.3f, 8f, night) * br);
                bulb.SetPropertyBlock(mpb);
            }
        }
    }
}
