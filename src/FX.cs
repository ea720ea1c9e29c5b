/*
 * Plays short-lived visual effects from one scene instance, which the static methods reach through
 * I. When a prefab library is assigned, effects are instantiated from its prefabs, kept in
 * per-prefab queues and returned to them once their lifetime passes. Otherwise they fall back to
 * emitting from ten shared world-space particle systems built in Awake. Tracers, lightning and
 * light flashes draw on fixed round-robin pools of 40 line renderers and 14 lights, which Update
 * fades and disables. Blood marks come from a bounded set of quads or a bounded queue of prefab
 * copies, and ClearAll resets every pool, emitter and the shake value at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    // Efeitos visuais pooled. Leves, sem shader customizado.
    public class FX : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. Every public static method except Looping returns early while it is null,
        /// so calls made before Awake or after the reset below do nothing.
        /// </summary>
        public static FX I;
        /// <summary>
        /// Shake strength that Explosion and Mushroom raise and Update lowers by 2.5 per second. It
        /// is public so other code can read it.
        /// </summary>
        public static float Shake;
        public static FXLibrary Lib; // prefabs do pipeline; null = usa fallback interno

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { I = null; Shake = 0; }

        // ---------- ciclo de vida: spawn seguro + limpeza + limite ----------
        class Pooled { public GameObject go; public float until; }
        /// <summary>
        /// One queue of idle instances per source prefab, created on the first Spawn of that
        /// prefab.
        /// </summary>
        readonly Dictionary<GameObject, Queue<GameObject>> pools = new Dictionary<GameObject, Queue<GameObject>>();
        /// <summary>
        /// Spawned instances with their expiry time. Update recycles and removes each entry once
        /// Time.time reaches its expiry.
        /// </summary>
        readonly List<Pooled> live = new List<Pooled>();
        /// <summary>
        /// Maps each instance back to the prefab it was made from, so Recycle can find the right
        /// queue.
        /// </summary>
        readonly Dictionary<GameObject, GameObject> origin = new Dictionary<GameObject, GameObject>();
        /// <summary>
        /// Prefab blood decals in creation order. PrefabDecal destroys the oldest when more than 70
        /// exist.
        /// </summary>
        readonly Queue<GameObject> decalQueue = new Queue<GameObject>();

        // Instancia um prefab com tempo de vida e, sempre, o devolve ao pool depois de `life`s.
        public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot, float life, float scale = 1f)
        {
            // Both are checked with Unity's null test, so a destroyed instance or prefab also
            // counts as missing.
            if (I == null || prefab == null) return null;
            if (!I.pools.TryGetValue(prefab, out var q)) { q = new Queue<GameObject>(); I.pools[prefab] = q; }
            GameObject go = null;
            while (q.Count > 0 && go == null) go = q.Dequeue(); // ignora instâncias já destruídas
            // A new instance has every MonoBehaviour in its hierarchy disabled, so only its visual
            // components run. Enabled state is not touched when an instance is reused.
            if (go == null) { go = Object.Instantiate(prefab, I.transform); foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>()) mb.enabled = false; I.origin[go] = prefab; }
            go.transform.SetPositionAndRotation(pos, rot);
            // Scale is relative to the prefab's own scale. For example, a prefab at 2 with scale
            // 1.6 gives 3.2 on each axis.
            go.transform.localScale = prefab.transform.localScale * scale;
            go.SetActive(true);
            // Clearing before playing stops particles left over from the instance's previous use
            // from showing at the new position.
            foreach (var ps in go.GetComponentsInChildren<ParticleSystem>()) { ps.Clear(true); ps.Play(true); }
            I.live.Add(new Pooled { go = go, until = Time.time + life });
            return go;
        }
        /// <summary>
        /// Deactivates the object before trying to enqueue it. An object with no origin entry is
        /// only hidden.
        /// </summary>
        void Recycle(GameObject go) { if (go == null) return; go.SetActive(false); if (origin.TryGetValue(go, out var p) && pools.TryGetValue(p, out var q)) q.Enqueue(go); }

        // Sistemas gerais (fogo, fumaça, etc.) — usados por onde só faz sentido como partícula.
        ParticleSystem fire, smoke, sparks, blood, flame, mushroom, voidPs, muzzle, dust, frost;
        /// <summary>
        /// Fixed pool of 40 lines shared by Tracer and Lightning. When all 40 are in use, the
        /// oldest is taken over.
        /// </summary>
        readonly List<LineRenderer> lines = new List<LineRenderer>(); // raio/rastro: pool de linhas
        /// <summary>
        /// Fixed pool of 14 point lights used by Flash. A fifteenth flash within one fade reuses
        /// the oldest light.
        /// </summary>
        readonly List<Light> lights = new List<Light>();              // explosão/clarão: pool de luzes
        /// <summary>
        /// Round-robin cursors into lines, lights and decals respectively.
        /// </summary>
        int lineIdx, lightIdx, decalIdx;
        Material bloodDecalMat;
        readonly List<Transform> decals = new List<Transform>();
        /// <summary>
        /// One fading line or light. t is elapsed time, dur is the fade length, and baseIntensity
        /// is only used for lights.
        /// </summary>
        class Timed { public Component c; public float t, dur, baseIntensity; } // LineRenderer/Light
        readonly List<Timed> active = new List<Timed>();

        /// <summary>
        /// Builds the fallback emitters, the line and light pools and the decal material once. The
        /// static API depends on all of them existing.
        /// </summary>
        void Awake()
        {
            I = this;
            // The MakePS arguments are min/max lifetime, size, speed, the two start colors, shape
            // radius, shape type and gravity. A negative gravity makes particles rise.
            fire = MakePS("Fogo", true, .35f, .7f, 1.2f, 2.6f, 2f, 7f, new Color(1, .55f, .15f), new Color(1, .25f, .05f), .2f, ParticleSystemShapeType.Sphere, -.2f);
            smoke = MakePS("Fumaca", false, 1.6f, 3.2f, 2f, 4.5f, .6f, 2.2f, new Color(.12f, .11f, .1f, .8f), new Color(.25f, .23f, .2f, .6f), .8f, ParticleSystemShapeType.Sphere, -.08f);
            sparks = MakePS("Faiscas", true, .3f, .9f, .05f, .14f, 5f, 16f, new Color(1f, .8f, .4f), new Color(1f, .5f, .2f), .1f, ParticleSystemShapeType.Sphere, 1.4f);
            blood = MakePS("Sangue", false, .4f, .9f, .12f, .35f, 2f, 6f, new Color(.35f, .02f, .02f), new Color(.18f, .01f, .01f), .25f, ParticleSystemShapeType.Hemisphere, 1.6f);
            flame = MakePS("Chama", true, .35f, .6f, .6f, 1.6f, 9f, 16f, new Color(1f, .6f, .2f), new Color(1f, .3f, .05f), .1f, ParticleSystemShapeType.Cone, -.1f);
            mushroom = MakePS("Cogumelo", false, 2.5f, 4.5f, 3f, 7f, 5f, 11f, new Color(.35f, .18f, .08f, .9f), new Color(.2f, .18f, .17f, .8f), .6f, ParticleSystemShapeType.Cone, -.15f);
            voidPs = MakePS("Vazio", true, .8f, 1.6f, .2f, .6f, .5f, 2f, new Color(.6f, .2f, 1f), new Color(.2f, .05f, .5f), .4f, ParticleSystemShapeType.Sphere, 0);
            muzzle = MakePS("Clarão", true, .04f, .07f, .35f, .7f, 0f, .5f, new Color(1f, .85f, .5f), new Color(1f, .6f, .2f), .05f, ParticleSystemShapeType.Sphere, 0);
            dust = MakePS("Poeira", false, 1f, 2f, .6f, 1.4f, .5f, 1.5f, new Color(.3f, .28f, .25f, .5f), new Color(.2f, .19f, .17f, .4f), .5f, ParticleSystemShapeType.Hemisphere, -.05f);
            frost = MakePS("Gelo", true, .5f, 1.1f, .08f, .22f, .4f, 1.6f, new Color(.75f, .95f, 1f), new Color(.35f, .7f, 1f), .6f, ParticleSystemShapeType.Sphere, .15f);
            // Estilização: chama afunilada, cogumelo como coluna, tudo um pouco maior
            var cs = flame.shape; cs.angle = 18f; cs.radius = .15f;
            // Set after MakePS because that method leaves the cone angle at its default.
            var ms = mushroom.shape; ms.angle = 12f; ms.radius = 1.2f;
            // Each of these particles ends its life at the given multiple of its start size. For
            // example, smoke at 2.2 grows from 1x to 2.2x.
            AddSizeGrow(smoke, 2.2f); AddSizeGrow(mushroom, 2.6f); AddSizeGrow(dust, 1.8f); AddSizeGrow(flame, 2.4f);
            // Points the cone's axis straight up, so the mushroom column rises from the blast
            // point.
            mushroom.transform.rotation = Quaternion.LookRotation(Vector3.up);
            // raio/rastro: pool de linhas
            for (int i = 0; i < 40; i++)
            {
                var lrGo = new GameObject("Linha" + i); lrGo.transform.SetParent(transform);
                var lr = lrGo.AddComponent<LineRenderer>();
                // Lines start disabled. They are only shown when Tracer or Lightning claims them.
                lr.sharedMaterial = MatLib.ParticleAdd(); lr.enabled = false;
                lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                lr.numCapVertices = 2; lines.Add(lr);
            }
            // explosão/clarão: pool de luzes (nunca GameObject de luz por evento)
            for (int i = 0; i < 14; i++) { var lt = Shapes.PointLight(transform, Vector3.zero, Color.white, 0, 8, false); lt.enabled = false; lights.Add(lt); }
            // A separate material instance, so the tint applies only to blood quads and not to
            // other users of the shared material.
            bloodDecalMat = new Material(MatLib.ParticleAlpha()); bloodDecalMat.SetColor("_BaseColor", new Color(.2f, .01f, .01f, .85f));
        }

        /// <summary>
        /// Creates a child emitter that never emits by itself. Rate over time is zero and looping
        /// is off, so particles appear only through Emit.
        /// </summary>
        ParticleSystem MakePS(string n, bool additive, float life0, float life1, float size0, float size1, float speed0, float speed1, Color c0, Color c1, float radius, ParticleSystemShapeType shapeType, float gravity)
        {
            var go = new GameObject("PS_" + n); go.transform.SetParent(transform);
            // Stops and clears right away so settings can be changed on a system that is not
            // playing.
            var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main; main.loop = false; main.playOnAwake = false; main.maxParticles = 3000;
            // World simulation keeps emitted particles in place when the shared emitter is later
            // moved, as FlameCone does.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = new ParticleSystem.MinMaxCurve(life0, life1);
            main.startSize = new ParticleSystem.MinMaxCurve(size0, size1);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed0, speed1);
            main.startColor = new ParticleSystem.MinMaxGradient(c0, c1);
            // Random start rotation between 0 and 2π radians, so sprites do not all face the same
            // way.
            main.startRotation = new ParticleSystem.MinMaxCurve(0, Mathf.PI * 2);
            main.gravityModifier = gravity;
            var em = ps.emission; em.rateOverTime = 0;
            var sh = ps.shape; sh.enabled = true; sh.shapeType = shapeType; sh.radius = radius;
            var col = ps.colorOverLifetime; col.enabled = true;
            // Alpha starts at 1, drops to 0.8 at 40% of life and reaches 0 at the end, so every
            // fallback particle fades out instead of popping.
            var g = new Gradient(); g.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(.8f, .4f), new GradientAlphaKey(0, 1) });
            col.color = g;
            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.sharedMaterial = additive ? MatLib.ParticleAdd() : MatLib.ParticleAlpha();
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // Playing is required for the system to simulate particles added later through Emit.
            // With zero rate it emits nothing here.
            ps.Play();
            return ps;
        }

        static void AddSizeGrow(ParticleSystem ps, float grow)
        {
            var s = ps.sizeOverLifetime; s.enabled = true;
            // Linear curve from 1 at birth to grow at death, multiplied by the particle's start
            // size.
            s.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0, 1, 1, grow));
        }

        static void Emit(ParticleSystem ps, Vector3 pos, int count)
        {
            // A missing emitter or a count of zero or less, such as RoundToInt of a tiny explosion
            // size, emits nothing.
            if (ps == null || count <= 0) return;
            // applyShapeToPosition spreads the particles over the system's shape around pos
            // instead of stacking them on one point.
            ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams { position = pos, applyShapeToPosition = true };
            ps.Emit(ep, count);
        }

        void Update()
        {
            // Fades use scaled time, so pausing through timeScale also pauses fading lines and
            // lights.
            float dt = Time.deltaTime;
            // linhas/raios e luzes de explosão definham e são reciclados (sem objetos novos por evento)
            for (int i = active.Count - 1; i >= 0; i--)
            {
                // k goes from 1 down to 0 over dur. For a 0.07 s tracer at t = 0.035, k is 0.5.
                var a = active[i]; a.t += dt; float k = 1f - Mathf.Clamp01(a.t / a.dur);
                if (a.c is LineRenderer lr)
                {
                    var sc = lr.startColor; sc.a = k; lr.startColor = sc;
                    var ec = lr.endColor; ec.a = k; lr.endColor = ec;
                    // Lines and lights are disabled, not destroyed, so they stay in their pools.
                    if (k <= 0) lr.enabled = false;
                }
                else if (a.c is Light lt)
                {
                    lt.intensity = a.baseIntensity * k;
                    if (k <= 0) lt.enabled = false;
                }
                // Iterating backwards keeps indices valid while finished entries are removed.
                if (k <= 0) active.RemoveAt(i);
            }
            // Shake falls linearly. A value of 1.2 from Mushroom reaches 0 after 0.48 s.
            Shake = Mathf.MoveTowards(Shake, 0, dt * 2.5f);
            // Expired spawns go back to their pools. Spawned objects are never destroyed here.
            for (int i = live.Count - 1; i >= 0; i--) if (Time.time >= live[i].until) { Recycle(live[i].go); live.RemoveAt(i); }
        }

        // pega a próxima linha da pool (descarta se ainda estiver visível)
        LineRenderer NextLine()
        {
            // Takes the oldest line, even if it is still fading.
            var l = lines[lineIdx]; lineIdx = (lineIdx + 1) % lines.Count;
            // Drops any fade entry still pointing at this line, so an old fade cannot dim or
            // disable it during its new use.
            active.RemoveAll(a => a.c == l);
            return l;
        }

        // ---------- API pública (chamada pelos sistemas de gameplay) ----------
        public static void Flash(Vector3 pos, Color c, float intensity, float range, float dur)
        {
            if (I == null) return;
            // Round-robin light selection, with the same takeover rule as NextLine.
            var l = I.lights[I.lightIdx]; I.lightIdx = (I.lightIdx + 1) % I.lights.Count;
            I.active.RemoveAll(a => a.c == l);
            l.transform.position = pos; l.color = c; l.range = range; l.intensity = intensity; l.enabled = true;
            // Intensity decays linearly from baseIntensity to 0 over dur. The light is then
            // disabled in Update.
            I.active.Add(new Timed { c = l, dur = dur, baseIntensity = intensity });
        }

        public static void Tracer(Vector3 from, Vector3 to, Color c, float width = .06f, float dur = .07f)
        {
            if (I == null) return;
            // A straight two-point line from the shared pool.
            var lr = I.NextLine();
            lr.positionCount = 2;
            lr.SetPosition(0, from); lr.SetPosition(1, to);
            // The end starts at alpha 0.3, but Update sets both end alphas to the fade value from
            // the next frame on.
            lr.widthMultiplier = width; lr.startColor = c; lr.endColor = new Color(c.r, c.g, c.b, .3f); lr.enabled = true;
            I.active.Add(new Timed { c = lr, dur = dur });
        }

        /// <summary>
        /// Overload for callers without a direction, aiming along world +Z.
        /// </summary>
        public static void Muzzle(Vector3 pos) { Muzzle(pos, Vector3.forward); }
        public static void Muzzle(Vector3 pos, Vector3 dir)
        {
            if (I == null) return;
            // Prefab path with a 0.15 s lifetime at 1.6x scale. Otherwise two particles from the
            // fallback muzzle emitter.
            if (Lib != null && Lib.muzzleFlash != null)
                Spawn(Lib.muzzleFlash, pos, Quaternion.LookRotation(dir), .15f, 1.6f);
            else Emit(I.muzzle, pos, 2);
            // Each shot also lights its surroundings briefly, for 0.06 s, through the light pool.
            Flash(pos, new Color(1f, .75f, .4f), 6f, 9f, .06f);
        }

        // Faísca no ponto de impacto (raio de tiro)
        public static void Impact(Vector3 pos, Vector3 normal)
        {
            // Only runs with a library prefab, and then only when the random roll is at most 0.35,
            // so roughly one call in three shows anything.
            if (I == null || Lib == null || Lib.bulletImpact == null || Random.value > 0.35f) return; // impacto menos frequente
            Spawn(Lib.bulletImpact, pos, Quaternion.LookRotation(normal), 1f);
        }

        // Relâmpago entre pontos
        public static void Lightning(List<Vector3> pts, Color c)
        {
            // Fewer than two points gives no segment to draw.
            if (I == null || pts.Count < 2) return;
            // Each neighbouring pair of points forms one segment. A segment uses two pool lines,
            // so more than 20 segments take over lines drawn earlier in the same bolt.
            for (int s = 0; s < pts.Count - 1; s++)
            {
                // Pass 0 draws a wide line in the given color and pass 1 a thin white core. Each
                // pass has its own random jitter.
                for (int pass = 0; pass < 2; pass++)
                {
                    var lr = I.NextLine();
                    lr.positionCount = 12;
                    Vector3 a = pts[s], b = pts[s + 1];
                    for (int i = 0; i < 12; i++)
                    {
                        // k runs from 0 to 1 across the 12 vertices in steps of 1/11.
                        float k = i / 11f;
                        Vector3 p = Vector3.Lerp(a, b, k);
                        // The endpoints are not moved, so segments join exactly. Interior jitter
                        // radius is 0.6·sin(kπ)+0.15, about 0.75 near the middle and 0.15 plus a
                        // little near the ends.
                        if (i > 0 && i < 11) p += Random.insideUnitSphere * (.6f * Mathf.Sin(k * Mathf.PI) + .15f);
                        lr.SetPosition(i, p);
                    }
                    lr.widthMultiplier = pass == 0 ? .14f : .05f;
                    lr.startColor = lr.endColor = pass == 0 ? c : Color.white;
                    lr.enabled = true;
                    I.active.Add(new Timed { c = lr, dur = .14f });
                }
                // Sparks and a flash mark each joint and the final point, not the first one.
                Emit(I.sparks, pts[s + 1], 10);
                Flash(pts[s + 1], c, 8f, 10f, .15f);
            }
        }

        // Cone de chama para lança-chamas
        public static void FlameCone(Vector3 origin, Vector3 dir, float range)
        {
            // The flame prefab is scaled by range/8, so a range of 8 gives scale 1 and a range of
            // 16 doubles it.
            if (I == null) return;
            if (Lib != null && Lib.flameThrower != null)
            {
                Spawn(Lib.flameThrower, origin, Quaternion.LookRotation(dir), 2f, range / 8f);
                Flash(origin + dir * range * .5f, new Color(1f, .45f, .1f), 10f, range * 1.4f, .5f);
                return;
            }
            I.flame.transform.SetPositionAndRotation(origin, Quaternion.LookRotation(dir));
            // Speed from 1.2 to 1.8 times range: for range 8, that is 9.6 to 14.4. The setting
            // stays on the shared flame emitter until the next call.
            var main = I.flame.main; main.startSpeed = new ParticleSystem.MinMaxCurve(range * 1.2f, range * 1.8f);
            Emit(I.flame, origin, 55);
            Flash(origin + dir * range * .5f, new Color(1f, .45f, .1f), 10f, range * 1.4f, .5f);
        }

        /// <summary>
        /// size scales particle counts, light and shake linearly. For size 2, the fallback emits 60
        /// fire, 28 smoke and 50 spark particles, with a flash at intensity 36 and range 28.
        /// </summary>
        public static void Explosion(Vector3 pos, float size)
        {
            if (I == null) return;
            // Sizes of 1.5 and up prefer the big prefab and smaller ones the small prefab. Each
            // falls back to the other, and a missing library gives null.
            GameObject prefab = Lib == null ? null
                : (size >= 1.5f ? (Lib.explosionBig != null ? Lib.explosionBig : Lib.explosionSmall) : (Lib.explosionSmall != null ? Lib.explosionSmall : Lib.explosionBig));
            // Prefab scale is clamped to the 0.6 to 3 range, while the particle counts below are
            // not clamped.
            if (prefab != null) Spawn(prefab, pos, Quaternion.identity, 4f, Mathf.Clamp(size, .6f, 3f));
            else { Emit(I.fire, pos, Mathf.RoundToInt(30 * size)); Emit(I.smoke, pos, Mathf.RoundToInt(14 * size)); }
            // Sparks and the flash are added on both paths, the flash 1 unit above pos.
            Emit(I.sparks, pos, Mathf.RoundToInt(25 * size));
            Flash(pos + Vector3.up, new Color(1f, .55f, .2f), 18f * size, 14f * size, .45f);
            // Takes the larger value, so a small blast never weakens stronger shake that is
            // already running.
            Shake = Mathf.Max(Shake, .25f * size);
        }

        public static void Mushroom(Vector3 pos)
        {
            if (I == null) return;
            // The nuke prefab plays for 6 s at 0.6 scale, with a ring of dust added.
            if (Lib != null && Lib.nuke != null)
            {
                Spawn(Lib.nuke, pos, Quaternion.identity, 6f, .6f);
                Emit(I.dust, pos, 30);
            }
            else
            {
                // The fallback builds on a size-2.5 Explosion, then adds the rising column and
                // dust.
                Explosion(pos, 2.5f);
                Emit(I.mushroom, pos, 60); Emit(I.dust, pos, 30);
            }
            Flash(pos + Vector3.up * 6f, new Color(1f, .45f, .15f), 40f, 40f, 1.4f);
            // Set directly, overriding the lower value of 0.625 that the fallback's Explosion call
            // just set.
            Shake = 1.2f;
        }

        /// <summary>
        /// amount picks the path. At 15 or more, the spray prefab is used when present; below that,
        /// or without the prefab, this many particles are emitted.
        /// </summary>
        public static void Blood(Vector3 pos, int amount = 18)
        {
            if (I == null) return;
            // The spray is aimed at a random direction biased upward by adding Vector3.up to a
            // unit vector.
            if (Lib != null && Lib.bloodSpray != null && amount >= 15) Spawn(Lib.bloodSpray, pos, Quaternion.LookRotation(Random.onUnitSphere + Vector3.up), 2f, .7f);
            else Emit(I.blood, pos, amount);
            // Light hits leave a decal only when the roll is 0.25 or less, about one time in four.
            // Heavier hits always leave one.
            if (amount < 15 && Random.value > 0.25f) return; // hits leves: só às vezes deixam mancha no chão
            // Prefab decals are used when the library has any. Otherwise a quad sized between 0.8
            // and 1.9 is placed.
            if (Lib != null && Lib.bloodDecals != null && Lib.bloodDecals.Length > 0) I.PrefabDecal(Util.Flat(pos));
            else I.Decal(Util.Flat(pos), Random.Range(.8f, 1.9f));
        }

        // Efeitos leves avulsos por emissão direta.
        public static void Sparks(Vector3 pos, int count = 8) { if (I != null) Emit(I.sparks, pos, count); }
        /// <summary>
        /// Each helper emits straight into a fallback particle system, and none of them uses the
        /// prefab library.
        /// </summary>
        public static void Dust(Vector3 pos, int count = 6) { if (I != null) Emit(I.dust, pos, count); }
        public static void Smoke(Vector3 pos, int count = 2) { if (I != null) Emit(I.smoke, pos, count); }
        public static void Fire(Vector3 pos, int count = 3) { if (I != null) Emit(I.fire, pos, count); }
        public static void Void(Vector3 pos, int count = 6) { if (I != null) Emit(I.voidPs, pos, count); }
        public static void Frost(Vector3 pos, int count = 6) { if (I != null) Emit(I.frost, pos, count); }

        // Onda circular (nova) — anel no chão animado por NovaRing.
        public static void Nova(Vector3 pos, float radius, Color c, float dur = .45f)
        {
            if (I == null) return;
            // Each call creates a new ring object. It is not taken from any pool in this class.
            var ring = Shapes.Ring(I.transform, 1f, c, .25f, 64);
            ring.transform.position = Util.Flat(pos) + Vector3.up * .15f;
            // The ring is created at radius 1, with the target radius, duration and color handed
            // to the attached NovaRing.
            ring.gameObject.AddComponent<NovaRing>().Init(radius, dur, c);
        }

        // ---------- limpeza geral ----------
        public void ClearAll()
        {
            // Quad decals are hidden by zero scale and kept, so Decal can reuse them and the
            // 80-quad limit still holds.
            foreach (var t in decals) t.localScale = Vector3.zero;
            // Prefab decals are destroyed, and missing entries are skipped.
            while (decalQueue.Count > 0) { var o = decalQueue.Dequeue(); if (o != null) Destroy(o); }
            // Spawned objects go back to their pools instead of waiting for expiry.
            foreach (var p in live) Recycle(p.go);
            live.Clear();
            var sys = new[] { fire, smoke, sparks, blood, flame, mushroom, voidPs, muzzle, dust, frost };
            // Removes live particles from all ten fallback emitters. Their settings are left as
            // they are.
            foreach (var p in sys) if (p != null) p.Clear();
            foreach (var l in lines) l.enabled = false;
            foreach (var l in lights) l.enabled = false;
            // Clearing active stops all fades, so the next NextLine or Flash starts from a clean
            // state.
            active.Clear(); Shake = 0;
        }

        void PrefabDecal(Vector3 pos)
        {
            // Picks a random entry, and a null entry simply places nothing.
            var prefab = Lib.bloodDecals[Random.Range(0, Lib.bloodDecals.Length)];
            if (prefab == null) return;
            // Each copy gets a small random lift of 0.015 to 0.035 and a random spin about the
            // vertical axis.
            var go = Object.Instantiate(prefab, pos + Vector3.up * (.015f + Random.value * .02f), Quaternion.Euler(0, Random.Range(0f, 360f), 0), transform);
            go.transform.localScale = prefab.transform.localScale * Random.Range(.9f, 1.7f);
            decalQueue.Enqueue(go);
            // Keeps at most 70 prefab decals by destroying the oldest.
            while (decalQueue.Count > 70) { var o = decalQueue.Dequeue(); if (o != null) Destroy(o); }
        }

        /// <summary>
        /// Quad blood marks: creates new quads until 80 exist, then moves existing ones
        /// round-robin, overwriting the oldest.
        /// </summary>
        void Decal(Vector3 pos, float size)
        {
            Transform d;
            if (decals.Count < 80) { var go = Shapes.Part(PrimitiveType.Quad, transform, Vector3.zero, Vector3.one, bloodDecalMat, name: "Sangue"); go.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; d = go.transform; decals.Add(d); }
            else { d = decals[decalIdx]; decalIdx = (decalIdx + 1) % decals.Count; }
            // A random height of 0.02 to 0.03 above the ground point.
            d.position = pos + Vector3.up * (.02f + Random.value * .01f);
            // A 90° X rotation lays the quad flat, facing up or down, with a random spin.
            d.rotation = Quaternion.Euler(90, Random.Range(0f, 360f), 0);
            d.localScale = Vector3.one * size;
        }

        // Emissor de fogo/fumaça contínuo (partículas simuladas em espaço do mundo)
        public static ParticleSystem Looping(Transform parent, Vector3 localPos, bool isFire, float rate)
        {
            // Builds a new, unpooled, continuously emitting system under parent and returns it. It
            // does not need I, so it works without an FX instance.
            var go = new GameObject(isFire ? "FogoContinuo" : "FumacaContinua");
            // Passing false keeps parent-relative placement, so localPos is an offset from parent.
            go.transform.SetParent(parent, false); go.transform.localPosition = localPos;
            var ps = go.AddComponent<ParticleSystem>(); ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // World simulation leaves a trail behind a moving parent instead of dragging the plume
            // along with it.
            var main = ps.main; main.loop = true; main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = isFire ? new ParticleSystem.MinMaxCurve(.5f, 1f) : new ParticleSystem.MinMaxCurve(2.5f, 4.5f);
            main.startSize = isFire ? new ParticleSystem.MinMaxCurve(.4f, .9f) : new ParticleSystem.MinMaxCurve(.8f, 1.6f);
            main.startSpeed = isFire ? new ParticleSystem.MinMaxCurve(.6f, 1.6f) : new ParticleSystem.MinMaxCurve(.6f, 1.2f);
            main.startColor = isFire ? new ParticleSystem.MinMaxGradient(new Color(1f, .6f, .2f), new Color(1f, .3f, .05f)) : new ParticleSystem.MinMaxGradient(new Color(.1f, .1f, .1f, .6f), new Color(.22f, .2f, .18f, .5f));
            main.gravityModifier = isFire ? -.25f : -.05f;
            var em = ps.emission; em.rateOverTime = rate;
            // The -90° X rotation turns the cone's axis from local +Z to local +Y, so the plume
            // rises in the parent's up direction.
            var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Cone; sh.angle = 12f; sh.radius = .25f; sh.rotation = new Vector3(-90, 0, 0);
            var col = ps.colorOverLifetime; col.enabled = true;
            // Alpha fades in to full by 15% of life, then out to 0 at the end.
            var g = new Gradient(); g.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) },
                new[] { new GradientAlphaKey(0, 0), new GradientAlphaKey(1, .15f), new GradientAlphaKey(0, 1) });
            col.color = g;
            // Fire particles shrink to 0.3 of their start size over their life, while smoke grows
            // to 2.5 times.
            AddSizeGrow(ps, isFire ? .3f : 2.5f);
            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.sharedMaterial = isFire ? MatLib.ParticleAdd() : MatLib.ParticleAlpha();
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // The returned system is owned by the caller. Nothing in this class stops, clears or
            // destroys it, including ClearAll.
            ps.Play(); return ps;
        }
    }
}
