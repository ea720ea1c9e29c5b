/*
 * Supplies static helpers that create primitives, empties, point and spot lights, flat glow rings
 * and prefab copies under a parent, fitting prefabs to a height or footprint by measuring their
 * combined renderer bounds. It also holds a scene component that drives lighting, fog, sky and
 * post-processing from one night value: the inspector preview in edit mode, or an eased runtime
 * value in play. Started in play, that component builds any missing sun, sky material copies,
 * three global volumes and a rain system, then reapplies everything every frame. Hits raise an
 * alert volume weight that fades, rainy nights trigger lightning flashes with delayed thunder, and
 * a small component flickers a light around its starting intensity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    public static class Shapes
    {
        /// <summary>
        /// Parented with worldPositionStays false, so localPos, scale and euler are relative to
        /// parent, and rot (Euler angles) is applied only when given. The material is assigned as
        /// sharedMaterial, so editing it changes every part that uses it. Unless collider is true,
        /// the built-in collider is destroyed at once, so the part blocks nothing in the same
        /// frame.
        /// </summary>
        public static GameObject Part(PrimitiveType type, Transform parent, Vector3 localPos, Vector3 scale, Material mat, bool collider = false,
            Vector3? rot = null, string name = null)
        {
            var go = GameObject.CreatePrimitive(type);
            if (name != null) go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;
            if (rot.HasValue) go.transform.localEulerAngles = rot.Value;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            if (!collider) Object.DestroyImmediate(go.GetComponent<Collider>());
            return go;
        }

        /// <summary>
        /// Parented without keeping world position, so localPos is measured from parent; a null
        /// parent leaves the object at scene root with localPos as its world position.
        /// </summary>
        public static GameObject Empty(string name, Transform parent, Vector3 localPos = default)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            return go;
        }

        public static Light PointLight(Transform parent, Vector3 localPos, Color c, float intensity, float range, bool shadows = false)
        {
            var l = Empty("Luz", parent, localPos).AddComponent<Light>();
            l.type = LightType.Point; l.color = c; l.intensity = intensity; l.range = range;
            l.shadows = shadows ? LightShadows.Soft : LightShadows.None;
            return l;
        }

        public static Light SpotLight(Transform parent, Vector3 localPos, Vector3 euler, Color c, float intensity, float range,
            float angle, bool shadows)
        {
            var go = Empty("Spot", parent, localPos);
            go.transform.localEulerAngles = euler;
            var l = go.AddComponent<Light>();
            l.type = LightType.Spot; l.color = c; l.intensity = intensity; l.range = range;
            // Inner cone is 55% of the outer angle, so angle 60 gives a 33 degree full-strength
            // core with falloff between the two cones.
            l.spotAngle = angle; l.innerSpotAngle = angle * 0.55f;
            l.shadows = shadows ? LightShadows.Soft : LightShadows.None;
            return l;
        }

        // Anel de brilho unlit no chão
        public static LineRenderer Ring(Transform parent, float radius, Color c, float width = 0.08f, int segments = 64)
        {
            // Raised 0.06 above the parent's origin so the ring sits just over a surface at that
            // height instead of fighting it for depth.
            var go = Empty("Anel", parent, new Vector3(0, 0.06f, 0));
            var lr = go.AddComponent<LineRenderer>();
            // Local space makes the ring move and rotate with its parent, and loop draws the
            // closing segment from the last point back to the first; positionCount fixes how many
            // points SetRing fills.
            lr.useWorldSpace = false; lr.loop = true; lr.positionCount = segments; lr.widthMultiplier = width;
            // Same additive particle material the rain renderer uses.
            lr.sharedMaterial = MatLib.ParticleAdd();
            lr.startColor = lr.endColor = c;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            SetRing(lr, radius);
            return lr;
        }

        /// <summary>
        /// Spreads positionCount points evenly around a circle in the local XZ plane, so it can
        /// resize an existing ring without rebuilding it. The step divides by n rather than n-1
        /// because the looped renderer closes the circle itself. With 64 points each step is about
        /// 5.6 degrees and the last point sits at 354.4. A count of zero sets nothing.
        /// </summary>
        public static void SetRing(LineRenderer lr, float radius)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float a = i / (float)n * Mathf.PI * 2f;
                lr.SetPosition(i, new Vector3(Mathf.Cos(a) * radius, 0, Mathf.Sin(a) * radius));
            }
        }

        // instancia prefab como visual: sem colisores/rigidbody/scripts, escala para altura alvo (p e s reais)
        public static GameObject Visual(GameObject prefab, Transform parent, float targetHeight = 0f)
        {
            // The copy starts at the parent's origin with identity rotation. Physics, navigation
            // and character controllers are destroyed at frame end and colliders are disabled.
            // Every MonoBehaviour except VisualAnimator is switched off, so the copy only renders
            // and animates.
            var go = Object.Instantiate(prefab, parent);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            foreach (var rb in go.GetComponentsInChildren<Rigidbody>()) Object.Destroy(rb);
            foreach (var nav in go.GetComponentsInChildren<UnityEngine.AI.NavMeshAgent>()) Object.Destroy(nav);
            foreach (var cc in go.GetComponentsInChildren<CharacterController>()) Object.Destroy(cc);
            foreach (var c in go.GetComponentsInChildren<Collider>()) c.enabled = false;
            foreach (var m in go.GetComponentsInChildren<MonoBehaviour>())
                if (!(m is VisualAnimator)) m.enabled = false;
            // Runs only for a positive target and measurable bounds taller than 0.01, which avoids
            // dividing by a near-zero height. Bounds 2 tall with target 1.8 give k 0.9. Bounds are
            // then measured again, and the copy is shifted so its lowest renderer point meets the
            // parent's world height.
            if (targetHeight > 0f && Bounds(go, out var b) && b.size.y > 0.01f)
            {
                float k = targetHeight / b.size.y;
                go.transform.localScale *= k;
                Bounds(go, out b);
                go.transform.position += Vector3.up * (parent.position.y - b.min.y);
            }
            return go;
        }

        // prefab de cenário (árvore/mato/barril/cerca...): mantém materiais próprios; ganha colisor de caixa se não tiver
        public static GameObject Prop(GameObject prefab, Transform parent, Vector3 pos, float yaw, float maxSize)
        {
            // Parented with local values, so pos is relative to parent. Rotation stays identity
            // until the end, so the bounds used for scaling, grounding and the box collider are
            // measured unrotated; yaw is applied last.
            var go = Object.Instantiate(prefab);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.identity;
            // Rigidbodies are removed immediately. Directional lights, cameras and audio listeners
            // inside the prefab are disabled so a prop cannot replace the scene's sun, rendering
            // camera or listener.
            foreach (var rb in go.GetComponentsInChildren<Rigidbody>()) Object.DestroyImmediate(rb);
            foreach (var l in go.GetComponentsInChildren<Light>())
                if (l.type == LightType.Directional) l.enabled = false;
            foreach (var c in go.GetComponentsInChildren<Camera>()) c.enabled = false;
            foreach (var a in go.GetComponentsInChildren<AudioListener>()) a.enabled = false;
            if (Bounds(go, out var b))
            {
                // Footprint is the larger horizontal extent, and only props wider than a positive
                // maxSize shrink, uniformly. A 10 by 4 footprint with maxSize 5 scales by 0.5, and
                // bounds are re-measured before grounding.
                float s = Mathf.Max(b.size.x, b.size.z);
                if (maxSize > 0f && s > maxSize) { go.transform.localScale *= maxSize / s; Bounds(go, out b); }
                // Moves the prop so its lowest renderer point lands at the parent's world height.
                go.transform.position += Vector3.up * (parent.position.y - b.min.y);
                // colisor manual (mais rápido que MeshCollider, que trava ao fundir centenas de props)
                if (go.GetComponentInChildren<Collider>() == null)
                {
                    // Measured again after grounding so the box matches the final placement. The
                    // world-space center goes through worldToLocalMatrix into the collider's
                    // frame. Each size axis is divided by the absolute lossy scale, floored at
                    // 0.0001 against division by zero, because BoxCollider size is in local units:
                    // world height 3 at lossy y scale 0.5 gives local size 6.
                    Bounds(go, out b);
                    var bc = go.AddComponent<BoxCollider>();
                    var inv = go.transform.worldToLocalMatrix;
                    bc.center = inv.MultiplyPoint(b.center);
                    var sc = go.transform.lossyScale;
                    bc.size = new Vector3(b.size.x / Mathf.Max(0.0001f, Mathf.Abs(sc.x)),
                                          b.size.y / Mathf.Max(0.0001f, Mathf.Abs(sc.y)),
                                          b.size.z / Mathf.Max(0.0001f, Mathf.Abs(sc.z)));
                }
            }
            go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            // Empty marker component attached to every prop placed here.
            go.AddComponent<BlockBuild>();
            return go;
        }

        /// <summary>
        /// Merges the world-space bounds of the active renderers under go, skipping particle, trail
        /// and line renderers so effects do not inflate the measured size. Returns false with a
        /// default box when no renderer is left, and callers then skip scaling and grounding.
        /// </summary>
        public static bool Bounds(GameObject go, out Bounds b)
        {
            b = default;
            bool any = false;
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                if (r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer) continue;
                if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
            }
            return any;
        }
    }

    // "céu" e iluminação: global no estilo Dune (névoa, chuva)
    [ExecuteAlways]
    public class Atmosphere : MonoBehaviour
    {
        /// <summary>
        /// Set by OnEnable and Awake, so it holds the last instance that ran either one.
        /// </summary>
        public static Atmosphere I;

        /// <summary>
        /// Cleared at subsystem registration so no stale instance survives entering play mode when
        /// domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { I = null; }

        /// <summary>
        /// In play, Awake creates sun and each volume left empty; in edit mode nothing is created
        /// and only assigned references are driven.
        /// </summary>
        [Header("Referências (criadas sozinhas se vazias)")]
        public Light sun;
        public UnityEngine.Rendering.Volume dayVolume, nightVolume, alertVolume;
        public Material skyMaterial;                 // opcional: skybox de estúdio
        /// <summary>
        /// When set, Apply uses these and skips the procedural sky entirely: copies at runtime,
        /// originals in edit mode. If only one is set, the other half of the cycle falls back to
        /// the procedural path.
        /// </summary>
        [Tooltip("Opcional (AllSky): céu do dia e da noite. Se vazios, usa o céu procedural.")]
        public Material daySky, nightSky;

        [Header("Editor")]
        [Range(0, 1)] public float previewNight = 1f; // (edição) 0 = dia, 1 = noite — ambiente é configurável aqui
        [Header("Dia")]
        public Color sunColor = new Color(1f, .88f, .74f);
        public float sunIntensity = 2.6f;
        /// <summary>
        /// Passed to Quaternion.Euler as x and y after Apply lerps them toward moonAngles component
        /// by component.
        /// </summary>
        public Vector2 sunAngles = new Vector2(42f, -35f); // pitch, yaw (entardecer)
        public Color dayAmbientSky = new Color(0.66f, 0.70f, 0.78f);
        public Color dayAmbientEquator = new Color(0.52f, 0.50f, 0.47f);
        public Color dayAmbientGround = new Color(0.30f, 0.27f, 0.24f);
        public Color dayFog = new Color(0.66f, 0.66f, 0.64f);
        /// <summary>
        /// Used as exponential-squared fog density; rain multiplies the blended value by 1.4.
        /// </summary>
        public float dayFogDensity = 0.003f;
        public float daySkyExposure = 1f;

        [Header("Noite")]
        public Color moonColor = new Color(0.62f, 0.74f, 1f);
        public float moonIntensity = 1.45f;
        public Vector2 moonAngles = new Vector2(55f, 25f);
        public Color nightAmbientSky = new Color(0.24f, 0.30f, 0.46f);
        public Color nightAmbientEquator = new Color(0.15f, 0.17f, 0.25f);
        public Color nightAmbientGround = new Color(0.08f, 0.08f, 0.10f);
        public Color nightFog = new Color(0.10f, 0.12f, 0.19f);
        public float nightFogDensity = 0.004f;
        /// <summary>
        /// Read only on the procedural sky path.
        /// </summary>
        public float nightSkyExposure = 0.18f;

        [Header("Luzes do cenário")]
        public float lampIntensityDay;
        public float lampIntensityNight = 60f;
        public float flashlightIntensity = 30f;

        [Header("Clima")]
        public bool rain;
        public bool alienSky;

        ParticleSystem rainPs;
        Material dayInst, nightInst;
        bool lastNightSky;
        Transform follow;
        Material skyInstance;
        float night;          // 0 dia, 1 noite (transição)
        /// <summary>
        /// Goal that night moves toward at 0.25 per second; set by SetNight and by Awake.
        /// </summary>
        float nightTarget;
        /// <summary>
        /// Lightning strength: 1 at a strike, falling 3.5 per second, so a flash lasts about 0.29
        /// seconds.
        /// </summary>
        float flash;
        /// <summary>
        /// Seconds to the next strike; it counts down only while raining with night above 0.7, so
        /// the first strike needs at least 10 seconds of those conditions.
        /// </summary>
        float lightningTimer = 10f;

        /// <summary>
        /// Both Apply and IsNight read this, so edit mode and play mode share one code path.
        /// </summary>
        public float Night => Application.isPlaying ? night : previewNight;
        public bool IsNight => Night > 0.5f;

        /// <summary>
        /// Runs in edit mode too, through ExecuteAlways.
        /// </summary>
        void OnEnable() { I = this; }

        void Awake()
        {
            I = this;
            // Edit mode stops here: no sun, volumes, rain or material copies, which is why Apply
            // checks each for null.
            if (!Application.isPlaying) return; // em modo de edição não cria nada
            if (sun == null)
            {
                var go = new GameObject("Lua");
                go.transform.SetParent(transform);
                sun = go.AddComponent<Light>();
                sun.type = LightType.Directional;
                sun.shadows = LightShadows.Soft;
                sun.shadowStrength = 0.9f;
            }
            RenderSettings.sun = sun;
            if (skyMaterial == null) skyMaterial = Resources.Load<Material>("R645Mat/Sky");
            // Works on a copy so runtime exposure and tint writes never touch the asset. Falls
            // back to the built-in procedural skybox shader when no sky material is found.
            skyInstance = skyMaterial != null ? new Material(skyMaterial) : new Material(Shader.Find("Skybox/Procedural"));
            RenderSettings.skybox = skyInstance;
            if (daySky != null) dayInst = new Material(daySky);
            if (nightSky != null) nightInst = new Material(nightSky);

            // Priorities 0, 1 and 2 stack day, then night, then alert.
            if (dayVolume == null) dayVolume = MakeVolume("Volume Dia", 0, BuildDayProfile());
            if (nightVolume == null) nightVolume = MakeVolume("Volume Noite", 1, BuildNightProfile());
            if (alertVolume == null) alertVolume = MakeVolume("Volume Alerta", 2, BuildAlertProfile());
            // Alert starts invisible; Hurt raises it and Update fades it.
            alertVolume.weight = 0f;
            BuildRain();
            // Follows the main camera until Configure supplies another transform.
            follow = Camera.main != null ? Camera.main.transform : null;
            if (rain) rainPs.Play();
            // Starts in full day with no transition running.
            night = nightTarget = 0f;
            Apply();
        }

        /// <summary>
        /// Global volume using the profile as sharedProfile. Higher priority applies over lower, so
        /// weight alone controls how much each layer shows.
        /// </summary>
        UnityEngine.Rendering.Volume MakeVolume(string n, int priority, UnityEngine.Rendering.VolumeProfile p)
        {
            var go = new GameObject(n);
            go.transform.SetParent(transform);
            var v = go.AddComponent<UnityEngine.Rendering.Volume>();
            v.isGlobal = true; v.priority = priority; v.sharedProfile = p;
            return v;
        }

        /// <summary>
        /// Add with false leaves every parameter not overridden except those set with Override, so
        /// only the listed settings come from this volume.
        /// </summary>
        public static UnityEngine.Rendering.VolumeProfile BuildDayProfile()
        {
            // Dune/Gladiator: dourado, áspero, contraste médio-alto, granulado de filme, sem neon
            var p = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            p.Add<UnityEngine.Rendering.Universal.Tonemapping>(false).mode.Override(UnityEngine.Rendering.Universal.TonemappingMode.ACES);
            var b = p.Add<UnityEngine.Rendering.Universal.Bloom>(false);
            b.threshold.Override(1.1f); b.intensity.Override(0.4f); b.scatter.Override(0.65f);
            var ca = p.Add<UnityEngine.Rendering.Universal.ColorAdjustments>(false);
            ca.postExposure.Override(0.15f); ca.contrast.Override(10f); ca.saturation.Override(-6f);
            ca.colorFilter.Override(new Color(1f, .96f, .9f));            // meio-dia quente
            var vg = p.Add<UnityEngine.Rendering.Universal.Vignette>(false);
            vg.intensity.Override(0.25f); vg.smoothness.Override(0.45f);  // penumbra suave nas bordas
            var fg = p.Add<UnityEngine.Rendering.Universal.FilmGrain>(false);
            fg.type.Override(UnityEngine.Rendering.Universal.FilmGrainLookup.Thin1); fg.intensity.Override(0.10f);
            return p;
        }

        /// <summary>
        /// Compared with day: a lower bloom threshold with stronger, warm-tinted bloom, so bright
        /// lamps glow more, plus a cool filter and negative white balance temperature.
        /// </summary>
        public static UnityEngine.Rendering.VolumeProfile BuildNightProfile()
        {
            // luar: noite fria azulada, granulada, lua; as luzes quentes do acampamento (scripted) vendem o contraste
            var p = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            p.Add<UnityEngine.Rendering.Universal.Tonemapping>(false).mode.Override(UnityEngine.Rendering.Universal.TonemappingMode.ACES);
            var b = p.Add<UnityEngine.Rendering.Universal.Bloom>(false);
            b.threshold.Override(0.9f); b.intensity.Override(1.1f); b.scatter.Override(0.72f);
            b.tint.Override(new Color(1f, .86f, .72f));                   // luzes quentes ganham halo alaranjado
            var ca = p.Add<UnityEngine.Rendering.Universal.ColorAdjustments>(false);
            ca.postExposure.Override(0.45f); ca.contrast.Override(10f); ca.saturation.Override(-8f);
            ca.colorFilter.Override(new Color(0.86f, 0.92f, 1f));
            var wb = p.Add<UnityEngine.Rendering.Universal.WhiteBalance>(false);
            wb.temperature.Override(-10f);
            var vg = p.Add<UnityEngine.Rendering.Universal.Vignette>(false);
            vg.intensity.Override(0.28f); vg.smoothness.Override(0.45f); vg.color.Override(new Color(.01f, .01f, .03f));
            var fg = p.Add<UnityEngine.Rendering.Universal.FilmGrain>(false);
            fg.type.Override(UnityEngine.Rendering.Universal.FilmGrainLookup.Thin2); fg.intensity.Override(0.15f);
            return p;
        }

        /// <summary>
        /// Only vignette and chromatic aberration, so at weight 0 this volume changes nothing.
        /// </summary>
        public static UnityEngine.Rendering.VolumeProfile BuildAlertProfile()
        {
            // ao tomar hit: vinheta vermelha + aberração pesada passando
            var p = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            var vg = p.Add<UnityEngine.Rendering.Universal.Vignette>(false);
            vg.intensity.Override(0.55f); vg.color.Override(new Color(.45f, .00f, .00f)); vg.smoothness.Override(0.6f);
            var ca = p.Add<UnityEngine.Rendering.Universal.ChromaticAberration>(false);
            ca.intensity.Override(0.5f);
            return p;
        }

        void BuildRain()
        {
            var go = new GameObject("Chuva");
            go.transform.SetParent(transform);
            rainPs = go.AddComponent<ParticleSystem>();
            // Stopped and cleared right after creation; Awake or Configure starts it only when
            // rain is on.
            rainPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var m = rainPs.main;
            // Lifetime 1.1 at speed 28 gives about 31 units of fall, enough to pass the 22-unit
            // emitter height set in Update.
            m.loop = true; m.startLifetime = 1.1f; m.startSpeed = 28f;
            m.startSize = 0.06f; m.maxParticles = 6000;
            // World space keeps falling drops in place when the emitter follows the camera.
            m.simulationSpace = ParticleSystemSimulationSpace.World;
            m.startColor = new Color(0.7f, 0.75f, 0.85f, 0.35f);
            // 4500 per second for 1.1 seconds means about 4950 live drops, under the 6000 cap.
            var em = rainPs.emission; em.rateOverTime = 4500f;
            var sh = rainPs.shape;
            sh.shapeType = ParticleSystemShapeType.Box; sh.scale = new Vector3(70, 1, 70);
            // Box rotated 90 degrees about X so drops travel downward.
            sh.rotation = new Vector3(90, 0, 0);
            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.renderMode = ParticleSystemRenderMode.Stretch;
            // Stretch mode draws streaks along velocity; at speed 28 the 0.05 velocity scale adds
            // 1.4 to the length.
            rend.velocityScale = 0.05f; rend.lengthScale = 1f;
            rend.sharedMaterial = MatLib.ParticleAdd();
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        /// <summary>
        /// Only the Capital environment gets the alien tint. Rain ambience overrides day or night
        /// ambience, and that choice reads the current blended night, not its target.
        /// </summary>
        public void Configure(EnvironmentKind e, float fogDensityScale, bool rainy, Transform cameraFollow)
        {
            alienSky = e == EnvironmentKind.Capital;
            rain = rainy;
            follow = cameraFollow;
            // rainPs is null before play-mode Awake and in edit mode.
            if (rainPs != null)
            {
                if (rain) rainPs.Play(); else rainPs.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            AudioManager.Ambience(rain ? "amb_rain" : (night > 0.5f ? "amb_night" : "amb_day"));
        }

        /// <summary>
        /// Without instant, Update takes four seconds for a full swap. Ambience changes at once
        /// unless raining, where rain ambience stays. Apply runs immediately so an instant switch
        /// shows in the same frame.
        /// </summary>
        public void SetNight(bool on, bool instant = false)
        {
            nightTarget = on ? 1f : 0f;
            if (instant) night = nightTarget;
            if (!rain) AudioManager.Ambience(on ? "amb_night" : "amb_day");
            Apply();
        }

        public void Hurt(float amount)
        {
            // Raises alert weight to the clamped amount but never lowers it, so a weaker hit
            // cannot cut a stronger flash short. Update fades it at 0.8 per second, so weight 1
            // clears in 1.25 seconds.
            if (alertVolume != null) alertVolume.weight = Mathf.Max(alertVolume.weight, Mathf.Clamp01(amount));
        }

        void Update()
        {
            // In the editor this keeps the scene matching the inspector while values are edited.
            if (!Application.isPlaying) { Apply(); return; } // ambiente/edição
            night = Mathf.MoveTowards(night, nightTarget, Time.deltaTime / 4f); // transição lenta
            if (alertVolume != null) alertVolume.weight = Mathf.MoveTowards(alertVolume.weight, 0f, Time.deltaTime * 0.8f);
            // Keeps the emitter 22 units above the followed transform.
            if (rain && follow != null && rainPs != null) rainPs.transform.position = follow.position + Vector3.up * 22f;
            if (rain && night > 0.7f)
            {
                lightningTimer -= Time.deltaTime;
                if (lightningTimer <= 0f)
                {
                    // Next strike in 9 to 26 seconds; thunder follows the flash after 0.4 to 2.2
                    // seconds.
                    lightningTimer = Random.Range(9f, 26f);
                    flash = 1f;
                    StartCoroutine(Thunder(Random.Range(0.4f, 2.2f)));
                }
            }
            flash = Mathf.MoveTowards(flash, 0f, Time.deltaTime * 3.5f);
            Apply();
        }

        /// <summary>
        /// Coroutine that delays the thunder sound so it trails the flash.
        /// </summary>
        System.Collections.IEnumerator Thunder(float delay)
        {
            yield return new WaitForSeconds(delay);
            AudioManager.Play2D("thunder", 0.8f);
        }

        // ambiente e luz derivam 100% da configuração do inspector (em runtime só interpola dia→noite)
        void Apply()
        {
            // SmoothStep eases the blend at both ends: Night 0.25 gives t of about 0.156.
            float t = Mathf.SmoothStep(0, 1, Night);
            // White leaves colors unchanged; the alien tint boosts red and blue and cuts green.
            Color alien = alienSky ? new Color(1.05f, 0.85f, 1.2f) : Color.white;
            // Noise sampled fast switches between full flash and 0.3 of it, so a strike pulses;
            // always 0 in edit mode. With flash 1 and noise above 0.4, sun intensity gains 2.5.
            float f = Application.isPlaying ? (Mathf.PerlinNoise(Time.time * 18f, 0) > 0.4f ? 1f : .3f) * flash : 0f;
            if (sun != null)
            {
                sun.color = Color.Lerp(sunColor, moonColor, t) * alien;
                sun.intensity = Mathf.Lerp(sunIntensity, moonIntensity, t) + f * 2.5f;
                var a = Vector2.Lerp(sunAngles, moonAngles, t);
                sun.transform.rotation = Quaternion.Euler(a.x, a.y, 0);
            }
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            // Only the sky ambient color brightens with lightning.
            RenderSettings.ambientSkyColor = Color.Lerp(dayAmbientSky, nightAmbientSky, t) * alien + Color.white * 0.25f * f;
            RenderSettings.ambientEquatorColor = Color.Lerp(dayAmbientEquator, nightAmbientEquator, t) * alien;
            RenderSettings.ambientGroundColor = Color.Lerp(dayAmbientGround, nightAmbientGround, t) * alien;
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.ExponentialSquared;   // névoa atmosférica do Dune
            RenderSettings.fogColor = Color.Lerp(dayFog, nightFog, t) * alien;
            RenderSettings.fogDensity = Mathf.Lerp(dayFogDensity, nightFogDensity, t) * (rain ? 1.4f : 1f);

            // AllSky: troca entre o céu do dia e o da noite
            bool useNightSky = t > 0.5f;
            // Play mode swaps between runtime copies; edit mode assigns the original materials.
            Material sky = Application.isPlaying ? (useNightSky ? nightInst : dayInst)
                                                 : (useNightSky ? nightSky : daySky);
            if (sky != null)
            {
                // Swaps the skybox and recomputes environment lighting only when the sky changes,
                // not every frame.
                if (RenderSettings.skybox != sky || useNightSky != lastNightSky)
                {
                    RenderSettings.skybox = sky; lastNightSky = useNightSky;
                    DynamicGI.UpdateEnvironment();
                }
                if (Application.isPlaying)
                {
                    // ambiente zenital dos skyboxes é muito claro/escuro → exposição relativa por lado
                    float dayK = useNightSky ? Mathf.Lerp(.6f, 1f, (t - .5f) * 2f) : Mathf.Lerp(1f, .6f, t * 2f);
                    // dayK dips to 0.6 at the midpoint and returns to 1 at each end: t 0.25 gives
                    // 0.8 on the day side and t 0.75 gives 0.8 on the night side. Base exposure is
                    // 1.1 for day and 0.8 for night, plus 0.8 times the flicker.
                    if (sky.HasProperty("_Exposure")) sky.SetFloat("_Exposure", ((useNightSky ? .8f : 1.1f)) * dayK + f * .8f);
                    // Neutral grey tint, or a slightly purple one when alienSky is set.
                    if (sky.HasProperty("_Tint")) sky.SetColor("_Tint", Color.Lerp(new Color(.5f, .5f, .5f), new Color(.5f, .47f, .52f), alienSky ? 1f : 0f));
                }
                if (dayVolume != null) dayVolume.weight = 1f - t;
                if (nightVolume != null) nightVolume.weight = t;
                // Returns early so the procedural sky below is left untouched while a day or night
                // sky is in use.
                return;
            }

            // Procedural path runs only in play, where the skyInstance copy exists.
            var mat = Application.isPlaying ? skyInstance : null;
            if (mat != null)
            {
                // Puts the procedural copy back when the half of the cycle in use has no sky set.
                if (RenderSettings.skybox != mat) { RenderSettings.skybox = mat; DynamicGI.UpdateEnvironment(); }
                mat.SetFloat("_Exposure", Mathf.Lerp(daySkyExposure, nightSkyExposure, t) + f * 0.5f);
                mat.SetFloat("_AtmosphereThickness", Mathf.Lerp(1.4f, 0.7f, t));
                mat.SetColor("_SkyTint", Color.Lerp(new Color(0.55f, 0.52f, 0.5f), moonColor * 0.45f, t) * alien);
                // Ground color follows the fog color so the horizon blends into the fog.
                mat.SetColor("_GroundColor", RenderSettings.fogColor);
            }
            // Day and night weights always sum to 1, so one profile fades out as the other fades
            // in.
            if (dayVolume != null) dayVolume.weight = 1f - t;
            if (nightVolume != null) nightVolume.weight = t;
        }
    }

    /// <summary>
    /// Empty marker component; Prop adds one to every prop it places.
    /// </summary>
    public class BlockBuild : MonoBehaviour
    {
    }

    // piscar do fogo/lampião
    public class FireFlicker : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before Start, which reads its intensity.
        /// </summary>
        public Light l;
        float baseI, seed;
        /// <summary>
        /// Random seed picks a separate noise row per instance so flames do not pulse in step.
        /// </summary>
        void Start() { baseI = l.intensity; seed = Random.value * 10f; }
        /// <summary>
        /// Noise near 0 to 1 scales the base between about 0.7 and 1.2 times its starting
        /// intensity.
        /// </summary>
        void Update() { l.intensity = baseI * (0.7f + 0.5f * Mathf.PerlinNoise(Time.time * 7f, seed)); }
    }
}
