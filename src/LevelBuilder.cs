/*
 * Builds one level from a LevelDefinition, placing every part under a parent transform and
 * returning a LevelLayout that records entrances, generators, cages, spawn point and air routes.
 * Build stores the seeded random generator, root, content set and kit in static fields that all
 * helper methods read, so Build must run before any helper. Placement runs in a fixed order
 * (roads, generators, cages, then props that stay clear of them), and every random draw comes from
 * the one seeded generator, so the same seed gives the same map only while the order and number of
 * draws stay unchanged. In play mode it ends by baking a navigation mesh over the result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;

namespace RALMELIO
{
    /// <summary>Levels are assembled procedurally with primitives, so each map is generated
    /// deterministically from its seed.</summary>
    public static class LevelBuilder
    {
        /// <summary>
        /// Seeded generator shared by all helpers; adding or removing any draw shifts every later
        /// placement for a given seed.
        /// </summary>
        static System.Random rng;
        /// <summary>
        /// Parent for everything created; Obstacle and Beacon set local positions relative to it.
        /// </summary>
        static Transform root;
        /// <summary>
        /// Environment kit from the content set, or null when no content set was passed; the prop
        /// methods then fall back to primitive shapes.
        /// </summary>
        static EnvironmentKit kit;
        static ContentSet content;

        /// <summary>
        /// Uniform float in [a, b), since NextDouble never returns 1.
        /// </summary>
        static float R(float a, float b) => a + (float)rng.NextDouble() * (b - a);
        /// <summary>
        /// Integer in [a, b) with b excluded, so RI(0, arr.Length) is always a valid index for a
        /// non-empty array.
        /// </summary>
        static int RI(int a, int b) => rng.Next(a, b);

        public static LevelLayout Build(LevelDefinition def, Transform parent, bool menuMode = false,
                                        ContentSet contentSet = null)
        {
            // Reseeding here on every call is what makes repeated builds of the same definition
            // identical.
            rng = new System.Random(def.seed);
            root = parent;
            content = contentSet;
            // Kit lookup by environment; a null content set leaves kit null and forces primitive
            // props.
            kit = content != null ? content.Kit(def.environment) : null;
            var L = new LevelLayout();

            Color ground = def.environment switch
            {
                EnvironmentKind.Fazenda => new Color(0.30f, 0.27f, 0.2f),
                EnvironmentKind.Capital => new Color(0.2f, 0.19f, 0.22f),
                EnvironmentKind.Fabrica => new Color(0.3f, 0.29f, 0.27f),
                _ => new Color(0.26f, 0.26f, 0.27f)
            };
            // A 220 by 220 slab whose top face sits at y = 0 (centre -0.5, height 1), wide enough
            // to cover the rubble ring that reaches radius 69.
            Shapes.Part(PrimitiveType.Cube, root, new Vector3(0, -0.5f, 0), new Vector3(220, 1, 220),
                MatLib.Ground(ground), true, null, "Chao").isStatic = true;

            // entrance roads leading to the centre
            float baseAngle = R(0, 360);
            // Entrance angles are kept separately so the rubble ring can leave gaps at the same
            // angles.
            var entrySpokes = new List<float>();
            for (int i = 0; i < def.entrances; i++)
            {
                // Even spacing plus jitter: with 3 entrances and baseAngle 10, angles are about
                // 10, 130 and 250, each moved by up to 18 degrees.
                float a = baseAngle + i * (360f / def.entrances) + R(-18f, 18f);
                entrySpokes.Add(a);
                // Entrances lie on a circle of radius 64 on the ground plane.
                L.entrances.Add(Dir(a) * 64f);
            }
            var roadMat = MatLib.Lit(new Color(0.12f, 0.12f, 0.13f), 0.35f);
            foreach (var e in L.entrances)
            {
                // The road is centred halfway to the entrance and is 10 longer than the entrance
                // distance, so for radius 64 it spans from 5 behind the centre to 5 past the
                // entrance; Atan2(x, z) turns its length axis toward the entrance.
                Shapes.Part(PrimitiveType.Cube, root, e * 0.5f + Vector3.up * 0.01f,
                    new Vector3(7f, 0.02f, e.magnitude + 10f), roadMat, false,
                    new Vector3(0, Mathf.Atan2(e.x, e.z) * Mathf.Rad2Deg, 0), "Estrada");
                // Barricades and beacons are placed at the road end, the entrance point itself.
                Barricade(e);
                Beacon(e);
            }

            // energy generators ringing the map
            float genBase = R(0, 360);
            for (int i = 0; i < def.generators; i++)
            {
                // Generators sit close to the centre, at radius 7 to 13, spaced evenly with up to
                // 12 degrees of jitter.
                float a = genBase + i * (360f / def.generators) + R(-12f, 12f);
                L.generators.Add(Dir(a) * R(7f, 13f));
                // A yaw is drawn per generator here and stored in the layout rather than used by
                // this method.
                L.generatorYaw.Add(R(0, 360));
            }

            // scientist cages, placed before the props so the props can keep clear of them
            for (int i = 0; i < def.cages; i++)
            {
                // Cages are tried at radius 19 to 30, rejecting points within 6 of any road or 8
                // of any generator.
                Vector3 p;
                int guard = 0;
                do
                {
                    p = Dir(R(0, 360)) * R(19f, 30f);
                    guard++;
                } while (guard < 50 && (NearRoad(p, L, 6f) || Near(p, L.generators, 8f)));
                L.cages.Add(p);
            }

            // scientist spawn in the middle, sheltered
            L.scientistSpawn = Vector3.zero;

            // destroyed rubble belt pierced at the road entrances (hides the map border)
            for (float a = 0; a < 360; a += 4.5f)
            {
                bool onRoad = false;
                // Every 4.5 degrees gives 80 slots; a slot is skipped when within 7.5 degrees of
                // an entrance angle, about 8.4 units of arc at radius 64, which clears the 7-wide
                // road.
                foreach (var s in entrySpokes) if (Mathf.Abs(Mathf.DeltaAngle(a, s)) < 7.5f) onRoad = true;
                if (!onRoad) Rubble(Dir(a) * R(64f, 69f), R(3f, 7f), R(2f, 6f), def.environment);
            }

            // outer wreckage
            int big = menuMode ? 26 : 22;
            for (int i = 0; i < big; i++)
            {
                var p = Dir(R(0, 360)) * R(44f, 61f);
                if (!NearRoad(p, L, 9f)) BigProp(p, def.environment);
            }
            // Each of the 30 attempts is either placed or skipped; rejected points are not
            // redrawn.
            int smallPropCount = 30;
            for (int i = 0; i < smallPropCount; i++)
            {
                var p = Dir(R(0, 360)) * R(16f, 60f);
                // Small props keep clear of roads, generators and cages, and of the central 15
                // radius.
                if (NearRoad(p, L, 5f) || Near(p, L.generators, 7f) || Near(p, L.cages, 6f) || p.magnitude < 15f) continue;
                SmallProp(p, def.environment);
            }

            // main factory complex
            if (def.environment == EnvironmentKind.Fazenda)
                Factory(Dir(R(0, 360)) * 52f, L);

            // boss arenas
            if (def.environment == EnvironmentKind.Capital)
                Mothership(def.number == 8);

            // Up to 24 scatter prefabs; a null entry still uses up an attempt and its index draw.
            if (def.scatterProps != null && def.scatterProps.Length > 0)
                for (int i = 0; i < 24; i++)
                {
                    // RI excludes the upper bound, so the pick is always a valid index.
                    var prefab = def.scatterProps[RI(0, def.scatterProps.Length)];
                    if (prefab == null) continue;
                    var p = Dir(R(0, 360)) * R(20f, 60f);
                    if (NearRoad(p, L, 6f) || Near(p, L.generators, 7f) || Near(p, L.cages, 6f)) continue;
                    // Placed scatter prefabs get BlockBuild like the procedural obstacles.
                    Object.Instantiate(prefab, p, Quaternion.Euler(0, R(0, 360), 0), root).AddComponent<BlockBuild>();
                }
            // An optional whole-environment prefab is added after all procedural parts.
            if (def.environmentPrefab != null) Object.Instantiate(def.environmentPrefab, root);

            // lamps along the roads + few around the centre for fear
            int lamps = def.lamps + 10;
            // Counts lamps actually placed, so lamps skipped for being near a generator or cage do
            // not use up a shadow slot.
            int shadowing = 0;
            for (int i = 0; i < lamps; i++)
            {
                Vector3 p;
                // Even attempts line a random road; odd attempts, or every attempt when there are
                // no entrances, scatter at radius 14 to 36.
                if (i % 2 == 0 && L.entrances.Count > 0)
                {
                    var e = L.entrances[RI(0, L.entrances.Count)];
                    float t = R(.15f, .85f);
                    // The perpendicular offset of 5 puts the lamp just beyond the road edge (half
                    // width 3.5), on a side chosen by a coin flip.
                    var perp = Vector3.Cross(Vector3.up, e.normalized) * (rng.NextDouble() < .5 ? 5f : -5f);
                    // t in 0.15 to 0.85 keeps the lamp away from both the centre and the entrance;
                    // for an entrance at 64 that is 9.6 to 54.4 along the road.
                    p = e * t + perp;
                }
                else p = Dir(R(0, 360)) * R(14f, 36f);
                if (Near(p, L.generators, 4f) || Near(p, L.cages, 4f)) continue;
                // only the first few lamps cast real-time shadows
                Lamp(p, shadowing++ < 3);
            }

            // fire barrels near the centre
            for (int i = 0; i < 7; i++)
            {
                // Barrels are tried at radius 14 to 50; failed candidates are not redrawn, so up
                // to 7 appear.
                var p = Dir(R(0, 360)) * R(14f, 50f);
                if (!NearRoad(p, L, 4.5f) && !Near(p, L.generators, 5f)) FireBarrel(p);
            }

            // aircraft routes: in from the edge, over one or two generators, out the far side
            int routes = Mathf.Max(2, def.entrances - 1);
            // With no generators no routes are made, as every route passes over one.
            for (int i = 0; i < routes && L.generators.Count > 0; i++)
            {
                float a = R(0, 360);
                // Each route starts at radius 85, 18 up, outside the rubble ring.
                var route = new List<Vector3>
                {
                    Dir(a) * 85f + Vector3.up * 18f,
                };
                // The same generator can be picked by several routes.
                var g1 = L.generators[RI(0, L.generators.Count)];
                route.Add(g1 + Vector3.up * 15f);
                // With more than one generator, 60 percent of routes try a second one, skipped
                // when it equals the first.
                if (L.generators.Count > 1 && rng.NextDouble() < .6)
                {
                    var g2 = L.generators[RI(0, L.generators.Count)];
                    if (g2 != g1) route.Add(g2 + Vector3.up * 15f);
                }
                // The exit is roughly opposite the entry, within 40 degrees of straight across.
                route.Add(Dir(a + 180 + R(-40, 40)) * 85f + Vector3.up * 18f);
                L.airRoutes.Add(route);
            }

            // Baking is skipped outside play mode, so edit-time builds get no navigation mesh from
            // this call.
            if (Application.isPlaying) BakeNavMesh(root);
            return L;
        }

        /// <summary>
        /// Reuses a NavMeshSurface on the map root or adds one, then builds from the physics
        /// colliders of the root's children, so only parts with colliders shape where agents can
        /// walk.
        /// </summary>
        public static void BakeNavMesh(Transform mapRoot)
        {
            if (!mapRoot.TryGetComponent<NavMeshSurface>(out var surface))
                surface = mapRoot.gameObject.AddComponent<NavMeshSurface>();
            surface.collectObjects = CollectObjects.Children;
            surface.useGeometry = UnityEngine.AI.NavMeshCollectGeometry.PhysicsColliders;
            surface.BuildNavMesh();
        }

        /// <summary>
        /// Unit vector on the ground plane: 0 degrees points along +X and 90 along +Z, unlike the
        /// Atan2(x, z) yaw used elsewhere, which is measured from +Z.
        /// </summary>
        public static Vector3 Dir(float deg)
        {
            float r = deg * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(r), 0, Mathf.Sin(r));
        }

        /// <summary>
        /// True when any point in the list is closer than d on the ground plane; an empty list
        /// always gives false.
        /// </summary>
        static bool Near(Vector3 p, List<Vector3> list, float d)
        {
            foreach (var o in list) if (Util.FlatDistance(p, o) < d) return true;
            return false;
        }

        /// <summary>
        /// Treats each road as the segment from the centre to its entrance and measures the
        /// distance to its closest point.
        /// </summary>
        static bool NearRoad(Vector3 p, LevelLayout L, float d)
        {
            foreach (var e in L.entrances)
            {
                // t is the clamped projection of p on the road: for e = (64,0,0) and p = (30,0,4),
                // t is 1920/4096 = 0.47, the closest point is (30,0,0) and the distance is 4.
                // Points behind the centre clamp to t = 0 and are measured to the origin.
                float t = Mathf.Clamp01(Vector3.Dot(p, e) / e.sqrMagnitude);
                if (Util.FlatDistance(p, e * t) < d) return true;
            }
            return false;
        }

        // ------------------------------------------------------------ parts

        static GameObject Obstacle(string name, Vector3 pos, float yaw)
        {
            // Empty parent for one obstacle; its children are positioned relative to it, so pos
            // and yaw move the whole group.
            var go = new GameObject(name);
            go.transform.SetParent(root, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            // Every obstacle gets BlockBuild and is marked static, letting callers treat them all
            // alike.
            go.AddComponent<BlockBuild>();
            go.isStatic = true;
            return go;
        }

        static void Rubble(Vector3 p, float w, float h, EnvironmentKind env)
        {
            var go = Obstacle("Escombro", p, R(0, 360));
            // Capital rubble uses one fixed colour; the other environments draw a random colour,
            // so they use three more draws from the shared generator.
            var mat = MatLib.Lit(env == EnvironmentKind.Capital
                ? new Color(0.17f, 0.14f, 0.20f)
                : new Color(R(.22f, .32f), R(.21f, .29f), R(.2f, .26f)), 0.1f);
            // The main block stands on the ground (centre at half height) and is tilted up to 8
            // degrees on X and Z.
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, h * .5f, 0),
                new Vector3(w, h, R(2f, 4f)), mat, true, new Vector3(R(-8, 8), 0, R(-8, 8)));
            // Half the time a smaller slab is stacked on top and tilted more strongly.
            if (rng.NextDouble() < .5f)
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(R(-1, 1), h + .6f, 0),
                    new Vector3(w * .6f, 1.2f, 1.6f), mat, true, new Vector3(R(-25, 25), R(0, 90), R(-25, 25)));
        }

        static void Barricade(Vector3 e)
        {
            // perp is the horizontal sideways direction across the road, used to put one piece on
            // each side.
            var dir = e.normalized;
            var perp = Vector3.Cross(Vector3.up, dir);
            var mat = MatLib.Lit(new Color(0.55f, 0.45f, 0.15f), 0.3f);
            for (int s = -1; s <= 1; s += 2)
            {
                // The two pieces sit 7 to either side of the road centre, outside its 3.5 half
                // width, and are turned 90 degrees from the road direction.
                var go = Obstacle("Barricada", e + perp * s * 7f,
                    Mathf.Atan2(e.x, e.z) * Mathf.Rad2Deg + 90f);
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, .6f, 0),
                    new Vector3(4f, 1.2f, .6f), mat, true);
            }
        }

        static void Beacon(Vector3 e)
        {
            // Unlike Obstacle, the beacon gets neither BlockBuild nor the static flag.
            var go = new GameObject("Entrada");
            go.transform.SetParent(root, false);
            go.transform.localPosition = e;
            var glow = MatLib.Emissive(new Color(.3f, .05f, .05f), new Color(1f, .1f, .05f), 6f);
            var perp = Vector3.Cross(Vector3.up, e.normalized);
            for (int s = -1; s <= 1; s += 2)
            {
                // Two posts 5 to each side of the entrance, each with a glowing sphere on top, and
                // one red point light between them.
                Shapes.Part(PrimitiveType.Cylinder, go.transform, perp * s * 5f + Vector3.up * 1.5f,
                    new Vector3(.2f, 1.5f, .2f), MatLib.Lit(Color.gray * .4f, .3f, .6f));
                Shapes.Part(PrimitiveType.Sphere, go.transform, perp * s * 5f + Vector3.up * 3.1f,
                    Vector3.one * .35f, glow);
            }
            Shapes.PointLight(go.transform, Vector3.up * 3f, new Color(1f, .15f, .1f), 4f, 14f);
        }

        // ------------------------------------------------------------ kit

        static GameObject Pick(GameObject[] arr)
        {
            // Returns null for a null or empty array without drawing a random number.
            return arr == null || arr.Length == 0 ? null : arr[RI(0, arr.Length)];
        }

        /// <summary>Places a kit prop if the kit has a matching entry (false otherwise).</summary>
        static bool KitProp(GameObject[] arr, Vector3 p, float maxSize)
        {
            // An empty or missing kit list returns false, so the caller falls through to its next
            // choice.
            var prefab = Pick(arr);
            if (prefab == null) return false;
            Shapes.Prop(prefab, root, p, R(0, 360), maxSize);
            return true;
        }

        // ------------------------------------------------------------ props

        static void BigProp(Vector3 p, EnvironmentKind env)
        {
            if (kit != null)
            {
                // One roll picks a band: below 0.7 tries a kit big prop, 0.7 to 0.9 a kit tree; a
                // failed try moves on to the next option.
                var roll = rng.NextDouble();
                if (roll < .7 && KitProp(kit.bigProps, p, kit.bigMaxSize)) return;
                if (roll < .9 && KitProp(kit.trees, p, 14f)) return;   // big tree
                switch (env)
                {
                    case EnvironmentKind.Fazenda: break;
                    case EnvironmentKind.Capital: break;
                    // For any environment other than Fazenda and Capital, half the time a ruined
                    // building is placed instead.
                    default:                                           // ruins / factory
                        if (rng.NextDouble() < .5) { Building(p, 8f, 24f, false); return; }
                        break;
                }
                // A second try at a kit big prop; only when that list is empty too does the code
                // reach the primitive shapes below.
                if (KitProp(kit.bigProps, p, kit.bigMaxSize)) return;
            }
            switch (env)
            {
                case EnvironmentKind.Fazenda:
                    // Each nested else draws a fresh number, so Fazenda gives a barn 45 percent of
                    // the time, then a dead tree or silo at about 27.5 percent each.
                    if (rng.NextDouble() < .45) Barn(p);
                    else if (rng.NextDouble() < .5) DeadTree(p, 1.6f);
                    else Silo(p);
                    break;
                case EnvironmentKind.Capital:
                    if (rng.NextDouble() < .5) Building(p, 18f, 40f, true);
                    else Monolith(p);
                    break;
                case EnvironmentKind.Fabrica:
                    if (rng.NextDouble() < .4) Tank(p);
                    else if (rng.NextDouble() < .5) Container(p);
                    else Building(p, 6f, 14f, false);
                    break;
                default:
                    Building(p, 8f, 28f, false);
                    break;
            }
        }

        static void SmallProp(Vector3 p, EnvironmentKind env)
        {
            // The same roll is used for both the kit bands and the primitive choice; for example,
            // with roll 0.2 and no vehicle prefabs, the kit small props are tried next, and if
            // those fail too a Fazenda level gets a hay bale.
            var roll = rng.NextDouble();
            if (kit != null)
            {
                if (roll < .35 && KitProp(kit.vehicles, p, 6.5f)) return;       // vehicle prefabs
                if (roll < .75 && KitProp(kit.smallProps, p, kit.smallMaxSize)) return;
                if (roll < .9 && KitProp(kit.trees, p, 10f)) return;
            }
            switch (env)
            {
                case EnvironmentKind.Fazenda:
                    if (roll < .35) HayBale(p);
                    else if (roll < .65) Fence(p);
                    else if (roll < .85) DeadTree(p, 1);
                    else Car(p);
                    break;
                case EnvironmentKind.Capital:
                    if (roll < .5) Crystal(p);
                    else if (roll < .8) Car(p);
                    else Rubble(p, R(2, 4), R(1, 2.5f), env);
                    break;
                case EnvironmentKind.Fabrica:
                    if (roll < .35) Container(p);
                    else if (roll < .6) Pipes(p);
                    else if (roll < .8) Car(p);
                    else Rubble(p, R(2, 4), R(1, 2.5f), env);
                    break;
                default:
                    if (roll < .45) Car(p);
                    else if (roll < .7) Rubble(p, R(2, 4), R(1, 2.5f), env);
                    else DeadTree(p, 1);
                    break;
            }
        }

        static void Building(Vector3 p, float minH, float maxH, bool alien)
        {
            var go = Obstacle("Predio", p, R(0, 360));
            // Footprint 8 to 14 on each side, height chosen in the given range.
            float w = R(8, 14), d = R(8, 14), h = R(minH, maxH);
            var mat = alien ? MatLib.Lit(new Color(.12f, .1f, .15f), .6f, .4f)
                            : MatLib.Lit(new Color(R(.28f, .4f), R(.26f, .36f), R(.24f, .32f)), .08f);
            var glass = MatLib.Lit(new Color(.03f, .03f, .035f), .05f);
            // One storey per 3.5 of height, at least one: h = 20 gives round(5.7) = 6 storeys.
            int storeys = Mathf.Max(1, Mathf.RoundToInt(h / 3.5f));
            for (int s = 0; s < storeys; s++)
            {
                // Above the middle storey each floor has a 35 percent chance to end the building
                // early, so the built height can fall short of h.
                if (s > storeys / 2 && rng.NextDouble() < .35) break;          // ruined upper part
                float y = s * 3.5f;
                // Only the top storey, if reached, is narrowed to 50 to 100 percent of the width.
                float fw = w * (s == storeys - 1 ? R(.5f, 1f) : 1f);   // setback top floors
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, y + 1.75f, 0), new Vector3(fw, 3.3f, d), mat, true);
                // window band
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, y + 1.9f, d * .5f + .01f),
                    new Vector3(fw * .8f, 1.4f, .05f), glass);
            }
            // Alien buildings get a tall glowing strip on the +Z face; the others have a 50
            // percent chance of a fire effect with a flickering light in front of that face.
            if (alien)
            {
                var em = MatLib.Emissive(Color.black, new Color(.6f, .2f, 1f), 3.0f);
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, h * .6f, d * .5f + .05f),
                    new Vector3(.3f, h * .8f, .05f), em);
            }
            else if (rng.NextDouble() < .5f)
            {
                FX.Looping(go.transform, new Vector3(R(-2, 2), R(2, 6), d * .5f), true, 10f);
                var l = Shapes.PointLight(go.transform, new Vector3(0, 4, d * .5f + 1.5f),
                    new Color(1f, .5f, .15f), 3f, 12f);
                l.gameObject.AddComponent<FireFlicker>().l = l;
            }
        }

        static void Factory(Vector3 p, LevelLayout L)
        {
            // Within 12 of a road, the position is rotated 40 degrees once about the centre; the
            // new spot is not checked again.
            if (NearRoad(p, L, 12)) p = Quaternion.Euler(0, 40, 0) * p;
            // Atan2(x, z) turns the complex to face along the line from the map centre.
            var go = Obstacle("FabricaPrincipal", p, Mathf.Atan2(p.x, p.z) * Mathf.Rad2Deg);
            var mat = MatLib.Lit(new Color(.36f, .33f, .30f), .1f);
            var dark = MatLib.Lit(new Color(.25f, .24f, .23f), .4f, .6f);
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, 5, 0), new Vector3(26, 10, 14), mat, true);
            // sawtooth roof
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(-6, 10.6f, 0), new Vector3(13, 1.2f, 14.4f), dark, true,
                new Vector3(0, 0, 8));
            // Three stacks along the roof, each with a looping effect at its top, 24.5 up.
            for (int i = 0; i < 3; i++)
            {
                Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(-9 + i * 6, 15, -4), new Vector3(1.6f, 9, 1.6f), mat, true);
                FX.Looping(go.transform, new Vector3(-9 + i * 6, 24.5f, -4), false, 4f);
            }
            var warn = MatLib.Emissive(Color.black, new Color(1f, .6f, .2f), 2.5f);
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, 8.5f, -7.05f), new Vector3(9, 1.2f, .1f), warn);
        }

        static void Mothership(bool final)
        {
            var go = new GameObject("NaveMae");
            go.transform.SetParent(root, false);
            // The final level (number 8) puts the ship lower and nearer, at height 55 and 40
            // forward, instead of 90 and 160.
            go.transform.localPosition = new Vector3(R(-30, 30), final ? 55 : 90, final ? 40 : 160);
            if (content != null && content.mothershipPrefab != null)
            {
                var ship = Object.Instantiate(content.mothershipPrefab, go.transform);
                ship.transform.localPosition = Vector3.zero;
                ship.transform.localRotation = Quaternion.Euler(0, R(0, 360), 0);
                // scale so it reads as a mother ship, whatever the asset's native size
                if (Shapes.Bounds(ship, out var b) && b.size.magnitude > .01f)
                    ship.transform.localScale *= 160f / Mathf.Max(b.size.x, b.size.z);
                // Colliders are removed with DestroyImmediate, which also works in edit mode, so
                // the ship stays out of physics and the navigation bake.
                foreach (var col in ship.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(col);
                return;
            }
            var hull = MatLib.Lit(new Color(.08f, .07f, .1f), .7f, .6f);
            var glow = MatLib.Emissive(Color.black, new Color(.7f, .25f, 1f), 8f);
            // Without a prefab the ship is a flattened dark sphere with a glowing core and 16
            // lights, 22.5 degrees apart at radius 66.
            Shapes.Part(PrimitiveType.Sphere, go.transform, Vector3.zero, new Vector3(140, 14, 140), hull);
            Shapes.Part(PrimitiveType.Sphere, go.transform, Vector3.down * 4, new Vector3(40, 8, 40), glow);
            for (int i = 0; i < 16; i++)
            {
                var a = Dir(i * 22.5f);
                Shapes.Part(PrimitiveType.Sphere, go.transform, a * 66 + Vector3.down * 1, Vector3.one * 2.4f, glow);
            }
        }

        static void Monolith(Vector3 p)
        {
            var go = Obstacle("Monolito", p, R(0, 360));
            var mat = MatLib.Lit(new Color(.06f, .05f, .08f), .85f, .3f);
            var glow = MatLib.Emissive(Color.black, new Color(.6f, .2f, 1f), 5);
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, 7, 0), new Vector3(3, 14, 3), mat, true, new Vector3(0, 0, R(-6, 6)));
            // The glowing strip sits just in front of the +Z face of the 3-wide pillar (half depth
            // 1.5).
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, 7, 1.52f), new Vector3(0.25f, 12, 0.05f), glow);
        }

        static void Crystal(Vector3 p)
        {
            var go = Obstacle("Cristal", p, R(0, 360));
            var glow = MatLib.Emissive(new Color(.2f, .05f, .3f), new Color(.7f, .2f, 1f), 3f);
            for (int i = 0; i < 3; i++)
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(R(-.8f, .8f), 1.2f, R(-.8f, .8f)),
                    new Vector3(.6f, R(1.5f, 3.5f), .6f), glow, true,
                    new Vector3(R(-25, 25), R(0, 90), R(-25, 25)));
            Shapes.PointLight(go.transform, Vector3.up * 1.5f, new Color(.6f, .25f, 1f), 2.5f, 8f);
        }

        static void Car(Vector3 p)
        {
            var go = Obstacle("CarroQueimado", p, R(0, 360));
            // Random dark body colour; the body is tilted slightly on X and Z.
            var body = MatLib.Lit(new Color(R(.08f, .2f), R(.06f, .14f), .06f), .25f, .5f);
            var dark = MatLib.Lit(new Color(.03f, .03f, .03f), .1f);
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, .75f, 0), new Vector3(1.9f, .8f, 4.3f),
                body, true, new Vector3(R(-4, 4), 0, R(-6, 6)));
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, 1.4f, -.2f), new Vector3(1.7f, .6f, 2.2f), body, true);
            // Wheels: i below 2 on the -X side, even i at the front (+1.4 on Z), each cylinder
            // rolled 90 degrees to lie on its side.
            for (int i = 0; i < 4; i++)
                Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(i < 2 ? -.95f : .95f, .35f, i % 2 == 0 ? 1.4f : -1.4f),
                    new Vector3(.7f, .12f, .7f), dark, false, new Vector3(0, 0, 90));
            // 30 percent of cars burn, with a flickering light above.
            if (rng.NextDouble() < .3)
            {
                FX.Looping(go.transform, new Vector3(0, 1.6f, .8f), true, 12f);
                var l = Shapes.PointLight(go.transform, new Vector3(0, 2.2f, .8f), new Color(1, .5f, .15f), 3f, 10);
                l.gameObject.AddComponent<FireFlicker>().l = l;
            }
        }

        static void DeadTree(Vector3 p, float s)
        {
            var go = Obstacle("ArvoreMorta", p, R(0, 360));
            var mat = MatLib.Lit(new Color(.14f, .11f, .09f), .1f);
            // s scales height and thickness together; s = 1.6 gives a trunk of 6.4 to 11.2.
            float h = R(4f, 7f) * s;
            Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(0, h * .5f, 0), new Vector3(.4f * s, h * .5f, .4f * s), mat, true);
            // Four branches about 90 degrees apart around the trunk, each tilted 30 to 70 degrees
            // out.
            for (int i = 0; i < 4; i++)
                Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(0, h * R(.55f, .95f), 0),
                    new Vector3(.14f * s, R(1, 2) * s, .14f * s), mat, false, new Vector3(R(30, 70), i * 90 + R(-20, 20), 0));
        }

        static void Barn(Vector3 p)
        {
            var go = Obstacle("Celeiro", p, R(0, 360));
            var mat = MatLib.Lit(new Color(.32f, .12f, .08f), .1f);
            var roof = MatLib.Lit(new Color(.15f, .12f, .1f), .2f, .3f);
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, 3, 0), new Vector3(9, 6, 12), mat, true);
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(-2.4f, 7.2f, 0), new Vector3(6, .3f, 12.4f), roof, true, new Vector3(0, 0, 35));
            // 60 percent of barns get the second roof half; otherwise a looping effect is placed
            // on the open side.
            if (rng.NextDouble() < .6)
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(2.4f, 7.2f, 0), new Vector3(6, .3f, 12.4f), roof, true, new Vector3(0, 0, -35));
            else FX.Looping(go.transform, new Vector3(1.5f, 6, 0), false, 5f);
        }

        static void Silo(Vector3 p)
        {
            // Yaw 0 and no yaw draw, since the shape is round.
            var go = Obstacle("Silo", p, 0);
            var mat = MatLib.Lit(new Color(.4f, .4f, .42f), .5f, .7f);
            Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(0, 6, 0), new Vector3(4.5f, 6, 4.5f), mat, true);
            Shapes.Part(PrimitiveType.Sphere, go.transform, new Vector3(0, 12, 0), new Vector3(4.5f, 2.5f, 4.5f), mat, true);
        }

        static void HayBale(Vector3 p)
        {
            var go = Obstacle("Feno", p, R(0, 360));
            Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(0, .7f, 0), new Vector3(1.4f, .8f, 1.4f),
                MatLib.Lit(new Color(.42f, .35f, .18f), .05f), true, new Vector3(0, 0, 90));
        }

        static void Fence(Vector3 p)
        {
            var go = Obstacle("Cerca", p, R(0, 360));
            var mat = MatLib.Lit(new Color(.25f, .2f, .15f), .05f);
            for (int i = 0; i < 5; i++)
            {
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(i * 1.6f, .6f, 0), new Vector3(.15f, 1.2f, .15f),
                    mat, true, new Vector3(0, 0, R(-10, 10)));
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(i * 1.6f + .8f, .85f, 0), new Vector3(1.6f, .12f, .06f), mat);
            }
        }

        static void Tank(Vector3 p)
        {
            var go = Obstacle("Tanque", p, R(0, 360));
            var mat = MatLib.Lit(new Color(.42f, .4f, .36f), .45f, .6f);
            Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(0, 2.2f, 0), new Vector3(4f, 5f, 4f), mat, true, new Vector3(0, 0, 90));
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, .6f, 0), new Vector3(8, 1.2f, 3), MatLib.Lit(new Color(.3f, .29f, .27f), .1f), true);
        }

        static void Container(Vector3 p)
        {
            var go = Obstacle("Conteiner", p, R(0, 360));
            // One of four container colours is chosen per container.
            Color[] cols = { new Color(.45f, .18f, .1f), new Color(.12f, .25f, .35f), new Color(.2f, .32f, .18f), new Color(.5f, .38f, .12f) };
            var mat = MatLib.Lit(cols[RI(0, cols.Length)], .3f, .6f);
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(0, 1.3f, 0), new Vector3(2.5f, 2.6f, 6.1f), mat, true);
            // The stacked box sits at 3.9, the top of the lower box (1.3 + 1.3) plus half its own
            // height.
            if (rng.NextDouble() < .35)   // sometimes stacked and canted
                Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(.3f, 3.9f, .4f), new Vector3(2.5f, 2.6f, 6.1f), mat, true, new Vector3(0, R(-25, 25), 0));
        }

        static void Pipes(Vector3 p)
        {
            var go = Obstacle("Canos", p, R(0, 360));
            var mat = MatLib.Lit(new Color(.3f, .3f, .3f), .3f, .5f);
            for (int i = 0; i < 3; i++)
                Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(i * 1.3f, .6f, 0), new Vector3(1.1f, 3, 1.1f), mat, true, new Vector3(90, 0, 0));
        }

        static void Lamp(Vector3 p, bool shadows)
        {
            // A yaw is drawn for the pole even though the arm direction then depends on it.
            var go = Obstacle("Poste", p, R(0, 360));
            var pole = MatLib.Lit(new Color(.2f, .2f, .2f), .4f, .7f);
            Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(0, 3.5f, 0), new Vector3(.18f, 3.5f, .18f), pole, true);
            Shapes.Part(PrimitiveType.Cube, go.transform, new Vector3(.9f, 6.9f, 0), new Vector3(1.9f, .1f, .1f), pole);
            // The drop rod, shade, bulb and spot light are children of the pivot at the arm's end,
            // so they all follow the pivot's transform.
            var pivot = Shapes.Empty("Pivo", go.transform, new Vector3(1.8f, 6.85f, 0));
            Shapes.Part(PrimitiveType.Cylinder, pivot.transform, new Vector3(0, -.4f, 0), new Vector3(.03f, .4f, .03f), pole);
            var bulbMat = MatLib.Emissive(new Color(.9f, .85f, .7f), new Color(1, .72f, .42f), 6f);
            Shapes.Part(PrimitiveType.Cylinder, pivot.transform, new Vector3(0, -.85f, 0), new Vector3(.6f, .06f, .6f), pole);
            var bulbGO = Shapes.Part(PrimitiveType.Sphere, pivot.transform, new Vector3(0, -.95f, 0), Vector3.one * .25f, bulbMat);
            var spot = Shapes.SpotLight(pivot.transform, new Vector3(0, -1, 0), new Vector3(90, 0, 0),
                new Color(1, .72f, .42f), 45f, 24f, 115f, shadows);
            var lamp = go.AddComponent<StreetLamp>();
            lamp.pivot = pivot.transform; lamp.spot = spot; lamp.bulb = bulbGO.GetComponent<MeshRenderer>();
            // The shared generator is handed to the lamp, so any draws it makes also shift every
            // later placement.
            lamp.Init(rng);
        }

        static void FireBarrel(Vector3 p)
        {
            // The barrel is round, so yaw 0 is used and no yaw is drawn.
            var go = Obstacle("BarrilFogo", p, 0);
            Shapes.Part(PrimitiveType.Cylinder, go.transform, new Vector3(0, .5f, 0), new Vector3(.7f, .5f, .7f),
                MatLib.Lit(new Color(.25f, .12f, .06f), .3f, .6f), true);
            // Every barrel burns, unlike cars and buildings, where fire is a random chance.
            FX.Looping(go.transform, new Vector3(0, 1.1f, 0), true, 16f);
            var l = Shapes.PointLight(go.transform, new Vector3(0, 1.8f, 0), new Color(1, .5f, .15f), 4f, 11);
            l.gameObject.AddComponent<FireFlicker>().l = l;
        }
    }
}
