/*
 * Base class for the tower types. Create picks a subclass from the definition's kind, and Setup
 * builds the platform, all three level visuals (from a prefab or built by the subclass), the
 * scaffold, the range ring, the collider and the carving obstacle, then registers the tower.
 * Assigned workers drive Update's progress toward Complete, which either finishes the first build
 * or switches to the next level's visual. Once the tower is built, Combat picks the nearest
 * hittable enemy each frame, turns the head toward it and calls the subclass's Fire when the
 * cooldown allows. Selling or losing all hp goes through Remove.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace RALMELIO
{
    public abstract class Tower : MonoBehaviour, IDamageable
    {
        public TowerDefinition def;
        /// <summary>
        /// Used to index def.levels and every three-element per-level array; BeginUpgrade refuses
        /// to raise it past 2.
        /// </summary>
        public int level;          // 0..2
        public bool built;
        /// <summary>
        /// Stays true from BeginUpgrade until Complete; built remains true meanwhile, so the tower
        /// keeps fighting during an upgrade.
        /// </summary>
        public bool upgrading;
        public float progress;     // 0..1
        public int kills;
        /// <summary>
        /// Running total of the base cost, the extra-helper fees and the upgrade prices; SellValue
        /// refunds half of it.
        /// </summary>
        public int spent;
        public float hp;

        /// <summary>
        /// One entry per level, all filled during Setup; only the current level's entry is used,
        /// through Head and Muzzles.
        /// </summary>
        protected readonly Transform[] heads = new Transform[3];
        protected readonly List<Transform>[] muzzles =
            { new List<Transform>(), new List<Transform>(), new List<Transform>() };
        protected readonly GameObject[] levelRoots = new GameObject[3];
        /// <summary>
        /// Scientists currently assigned; the first is free and each additional one is charged in
        /// AddWorker.
        /// </summary>
        private readonly HashSet<Scientist> workers = new HashSet<Scientist>();
        protected EnemyBase target;
        protected float cooldown;
        private GameObject scaffold;
        private GameObject visualRoot;
        private LineRenderer rangeRing;
        private Light topLight;
        /// <summary>
        /// Countdown until Combat searches again even if the current target is still valid.
        /// </summary>
        private float retarget;
        /// <summary>
        /// Set by Remove; stops Update, Sell and TakeDamage from acting on the tower.
        /// </summary>
        private bool destroyed;

        public TowerLevel Cur => def.levels[level];
        public bool NeedsWork => !destroyed && (!built || upgrading);
        public int WorkerCount => workers.Count;
        public bool IsAlive => !destroyed;
        public Vector3 Position => transform.position + Vector3.up * 1.5f;

        /// <summary>
        /// Falls back to 1 when there is no level session, so damage and light are unscaled.
        /// </summary>
        public float Power => LevelSession.I != null ? LevelSession.I.PowerEfficiency : 1f;
        public float Damage => Cur.damage * Power;

        protected Transform Head => heads[level] != null ? heads[level] : transform;
        protected List<Transform> Muzzles => muzzles[level];

        public Transform fpAnchor; // olho do operador (visão em 1ª pessoa)

        /// <summary>
        /// Price of moving from the current level to the next, read from the current level's entry;
        /// 0 at the top level.
        /// </summary>
        public int UpgradeCost => level < 2 ? Cur.upgradeCost : 0;
        /// <summary>
        /// Integer division: spent 151 refunds 75.
        /// </summary>
        public int SellValue => spent / 2;
        /// <summary>
        /// Upgrades take 75% of the base time, e.g. 20 s becomes 15 s for a single worker.
        /// </summary>
        public float BuildTime => def.buildTime * (upgrading ? 0.75f : 1f);

        public static Tower Create(TowerDefinition d, Vector3 pos, Transform parent)
        {
            var go = new GameObject("Torre_" + d.displayName);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            // Any kind not listed here gets Experimental9000Tower.
            Tower t = d.kind switch
            {
                TowerKind.Metralhadora => go.AddComponent<MachineGunTower>(),
                TowerKind.Incendiaria => go.AddComponent<IncendiaryTower>(),
                TowerKind.Tesla => go.AddComponent<TeslaTower>(),
                TowerKind.AntiAerea => go.AddComponent<AntiAirTower>(),
                TowerKind.Holofote => go.AddComponent<SpotlightTower>(),
                TowerKind.Morteiro => go.AddComponent<MortarTower>(),
                TowerKind.Criogenica => go.AddComponent<CryoTower>(),
                TowerKind.Railgun => go.AddComponent<RailgunTower>(),
                _ => go.AddComponent<Experimental9000Tower>(),
            };
            t.Setup(d);
            return t;
        }

        private void Setup(TowerDefinition d)
        {
            def = d;
            hp = d.maxHP;
            spent = d.cost;

            // Plataforma de construção embutida (visual).
            Shapes.Part(PrimitiveType.Cylinder, transform, new Vector3(0, 0.2f, 0), new Vector3(3f, 0.2f, 3f),
                MatLib.Lit(new Color(0.32f, 0.31f, 0.30f), 0.1f), false);
            Shapes.Part(PrimitiveType.Cylinder, transform, new Vector3(0, 0.42f, 0), new Vector3(3.05f, 0.03f, 3.05f),
                MatLib.Lit(new Color(0.8f, 0.6f, 0.1f), 0.3f), false);

            visualRoot = Shapes.Empty("Visual", transform);
            // Every level is built now and later only toggled, so Complete swaps visuals without
            // instantiating anything.
            for (int i = 0; i < 3; i++)
            {
                levelRoots[i] = Shapes.Empty("Nivel" + (i + 1), visualRoot.transform);
                // A missing or shorter prefab array falls back to the code-built visual for that
                // level.
                var lvlPrefab = d.levelPrefabs != null && d.levelPrefabs.Length > i ? d.levelPrefabs[i] : null;
                if (lvlPrefab != null)
                {
                    var visual = Shapes.Visual(lvlPrefab, levelRoots[i].transform);
                    // The search covers inactive children; with no node named Head the prefab root
                    // serves as the head.
                    heads[i] = FindDeep(visual.transform, "Head") ?? visual.transform;
                    foreach (var tr in visual.GetComponentsInChildren<Transform>())
                        if (tr.name.StartsWith("Muzzle")) muzzles[i].Add(tr);
                    // A prefab without Muzzle nodes gets one default muzzle in front of its head.
                    if (muzzles[i].Count == 0)
                        muzzles[i].Add(Shapes.Empty("Muzzle", heads[i], new Vector3(0, 0.3f, 1.2f)).transform);
                    OnPrefabLevel(i, visual);
                }
                else BuildLevel(i, levelRoots[i].transform);
                levelRoots[i].SetActive(i == 0);
            }

            // The first-person anchor rides on the level-0 head; Complete reparents it after each
            // upgrade.
            fpAnchor = Shapes.Empty("VisaoInterna", Head, new Vector3(0, 0.9f, -0.6f)).transform;
            topLight = Shapes.PointLight(transform, new Vector3(0, 4.2f, 0), d.color, 0.8f, 6f);

            // Andaime de construção/upgrade
            scaffold = Shapes.Empty("Andaime", transform);
            var scMat = MatLib.Lit(new Color(0.55f, 0.45f, 0.2f), 0.3f, 0.5f);
            for (int i = 0; i < 4; i++)
            {
                // Four posts 1.7 units from the centre, at angle arguments 45, 135, 225 and 315,
                // each 4 units tall and centred at height 2.
                Vector3 p = LevelBuilder.Dir(45 + i * 90) * 1.7f;
                Shapes.Part(PrimitiveType.Cube, scaffold.transform, p + Vector3.up * 2, new Vector3(0.08f, 4f, 0.08f), scMat, false);
            }
            Shapes.Part(PrimitiveType.Cube, scaffold.transform, Vector3.up * 4, new Vector3(2.5f, 0.06f, 2.5f), scMat, false);
            Shapes.Part(PrimitiveType.Cube, scaffold.transform, Vector3.up * 2, new Vector3(2.5f, 0.06f, 2.5f), scMat, false);

            // Shows the current level's range; it stays hidden until SetSelected turns it on.
            rangeRing = Shapes.Ring(transform, Cur.range, new Color(d.color.r, d.color.g, d.color.b, 0.6f));
            rangeRing.enabled = false;

            // Colisão das peças visuais (jogador não pode andar sobre a torre)
            var col = gameObject.AddComponent<BoxCollider>();
            col.center = new Vector3(0, 1.8f, 0);
            col.size = new Vector3(3f, 3.6f, 3f);
            // Carving cuts the obstacle out of the NavMesh so agents path around the tower; its
            // footprint is slightly smaller than the 3 x 3 collider.
            var obs = gameObject.AddComponent<NavMeshObstacle>();
            obs.shape = NavMeshObstacleShape.Box;
            obs.center = col.center;
            obs.size = new Vector3(2.8f, 3.6f, 2.8f);
            obs.carving = true;

            // The tower starts registered, unbuilt and at zero progress, so the visual starts at
            // 5% height with the scaffold showing.
            Registry.Towers.Add(this);
            built = false;
            progress = 0f;
            UpdateConstructionVisual();
        }

        /// <summary>
        /// Searches the whole hierarchy, including inactive objects and the root, and returns the
        /// first transform with exactly that name, or null.
        /// </summary>
        private static Transform FindDeep(Transform t, string n)
        {
            foreach (var ch in t.GetComponentsInChildren<Transform>(true))
                if (ch.name == n) return ch;
            return null;
        }

        protected virtual void OnPrefabLevel(int lvl, GameObject visual) { }

        /// <summary>
        /// Same search as FindDeep, starting from a GameObject, for subclasses to use.
        /// </summary>
        protected static Transform Find(GameObject root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        protected abstract void BuildLevel(int lvl, Transform parent);

        // Visual genérico simples
        protected Transform StandardHead(int lvl, Transform parent, float height, out Material accent)
        {
            var baseMat = MatLib.Lit(new Color(0.26f, 0.27f, 0.25f), 0.45f, 0.75f);
            accent = MatLib.Emissive(new Color(0.1f, 0.1f, 0.1f), def.color, 1.5f + lvl);
            // The cylinder primitive is 2 units tall, so a y scale of height*0.5 spans 0.4 to
            // height+0.4; the head pivot sits just above it at height+0.5.
            Shapes.Part(PrimitiveType.Cylinder, parent, new Vector3(0, height * 0.5f + 0.4f, 0),
                new Vector3(1.3f - lvl * 0.05f, height * 0.5f, 1.3f - lvl * 0.05f), baseMat, false);
            var head = Shapes.Empty("Head", parent, new Vector3(0, height + 0.5f, 0)).transform;
            heads[lvl] = head;
            Shapes.Part(PrimitiveType.Cube, head, new Vector3(0, 0.35f, 0), new Vector3(1.4f + lvl * 0.15f, 0.7f, 1.6f), baseMat, false);
            Shapes.Part(PrimitiveType.Cube, head, new Vector3(0, 0.72f, -0.2f), new Vector3(0.9f, 0.06f, 0.6f), accent, false);
            return head;
        }

        /// <summary>
        /// Returns true if the scientist was already assigned or is now added, and false if the
        /// extra fee can't be paid; a refused worker is not added.
        /// </summary>
        public bool AddWorker(Scientist s)
        {
            if (workers.Contains(s)) return true;
            if (workers.Count >= 1)
            {
                // The fee is rounded up: cost 125 gives 12.5, charged as 13, and it is added to
                // spent so a sale refunds half of it.
                int extra = Mathf.CeilToInt(def.cost * 0.1f); // cada ajudante adicional custa 10%
                if (LevelSession.I == null || !LevelSession.I.Spend(extra)) return false;
                spent += extra;
            }
            workers.Add(s);
            return true;
        }

        public void RemoveWorker(Scientist s) => workers.Remove(s);

        /// <summary>
        /// Only a built, idle, living tower below level 2 can start an upgrade, and payment comes
        /// before any state change, so a failed payment leaves the tower unchanged.
        /// </summary>
        public bool BeginUpgrade()
        {
            if (!built || upgrading || level >= 2 || destroyed) return false;
            if (LevelSession.I == null || !LevelSession.I.Spend(UpgradeCost, true)) return false;
            spent += UpgradeCost;
            upgrading = true;
            progress = 0f;
            scaffold.SetActive(true);
            return true;
        }

        protected virtual void Update()
        {
            if (destroyed) return;

            if (NeedsWork)
            {
                // Null or dead workers are dropped before counting, so they stop contributing.
                workers.RemoveWhere(w => w == null || !w.IsAlive);
                if (workers.Count > 0)
                    progress += Time.deltaTime * Mathf.Pow(workers.Count, 0.8f) / BuildTime;
                UpdateConstructionVisual();
                if (progress >= 1f) Complete();
            }

            // Also runs during upgrades, because built stays true.
            if (built) Combat();

            if (topLight != null)
                topLight.intensity = Mathf.Lerp(0.2f, 1.2f, Power) * (built ? 1f : 0.3f);
        }

        private void UpdateConstructionVisual()
        {
            // Only the first build grows the visual; progress 0.5 gives a height scale of 0.525,
            // and an upgrade leaves it at full size.
            scaffold.SetActive(NeedsWork);
            if (!built)
            {
                float s = Mathf.Lerp(0.05f, 1f, progress);
                visualRoot.transform.localScale = new Vector3(1f, s, 1f);
            }
        }

        private void Complete()
        {
            if (upgrading)
            {
                // Level is at most 1 here because BeginUpgrade rejects level 2, so level+1 is a
                // valid index.
                levelRoots[level].SetActive(false);
                level++;
                levelRoots[level].SetActive(true);
                // The old head is now inactive, so the anchor moves to the new head at the same
                // offset.
                fpAnchor.SetParent(Head, false);
                fpAnchor.localPosition = new Vector3(0, 0.9f, -0.6f);
                upgrading = false;
                AudioManager.Play("upgrade", transform.position);
                HUD.I?.Toast($"{def.displayName} evoluiu para o nível {level + 1}.", new Color(0.6f, 1f, 0.6f));
            }
            else
            {
                built = true;
                AudioManager.Play("build_done", transform.position);
            }
            visualRoot.transform.localScale = Vector3.one;
            progress = 0f;
            Shapes.SetRing(rangeRing, Cur.range);
            // Loops over a copy so it isn't affected if ReleaseJob changes the worker set; the set
            // is emptied afterwards regardless.
            foreach (var w in new List<Scientist>(workers)) w.ReleaseJob();
            workers.Clear();
            scaffold.SetActive(false);
            FX.Dust(transform.position, 10);
        }

        // ---------- Combate (default: torre de arma) ----------
        protected virtual void Combat()
        {
            // Cooldown keeps running while idle, so a new target can be shot as soon as the head
            // is aimed.
            cooldown -= Time.deltaTime;
            retarget -= Time.deltaTime;
            // Searches every 0.25 s, or at once when the target is gone, dead or out of range; the
            // search may pick the same enemy again.
            if (retarget <= 0f || target == null || !target.IsAlive || !InRange(target))
            {
                retarget = 0.25f;
                target = FindTarget(transform.position, Cur.range, null);
            }
            if (target == null) { IdleScan(); return; }

            Aim(target.Position);
            if (cooldown <= 0f && Aimed(target.Position))
            {
                cooldown = Cur.interval;
                Fire();
            }
        }

        /// <summary>
        /// Air enemies need def.hitsAir and ground enemies need def.hitsGround; null or dead
        /// enemies never qualify.
        /// </summary>
        protected bool CanHit(EnemyBase e) => e != null && e.IsAlive && (e.IsAir ? def.hitsAir : def.hitsGround);
        protected bool InRange(EnemyBase e) => Util.FlatDistance(transform.position, e.transform.position) <= Cur.range;

        /// <summary>
        /// Nearest hittable enemy not in exclude, by flat squared distance; bestD starts at range
        /// squared, so anything at or beyond range is skipped. With range 10, enemies at 8 and 6
        /// give 64 then 36, and the one at 6 wins. Returns null if none qualify.
        /// </summary>
        protected EnemyBase FindTarget(Vector3 from, float range, HashSet<EnemyBase> exclude)
        {
            EnemyBase best = null;
            float bestD = range * range;
            foreach (var e in Registry.Enemies)
            {
                if (!CanHit(e)) continue;
                if (exclude != null && exclude.Contains(e)) continue;
                float d = Util.Flat(e.transform.position - from).sqrMagnitude;
                if (d < bestD) { bestD = d; best = e; }
            }
            return best;
        }

        protected virtual void Aim(Vector3 p)
        {
            // Turns in yaw only; a target less than 0.1 units away horizontally gives no usable
            // heading and is skipped.
            var dir = Util.Flat(p - Head.position);
            if (dir.sqrMagnitude < 0.01f) return;
            var look = Quaternion.LookRotation(dir);
            // Turns at most 300 degrees per second.
            Head.rotation = Quaternion.RotateTowards(Head.rotation, look, 300f * Time.deltaTime);
        }

        protected bool Aimed(Vector3 p)
        {
            var dir = Util.Flat(p - Head.position);
            // Within 14 degrees counts as aimed, and so does a target directly over the head.
            return dir.sqrMagnitude < 0.01f || Vector3.Angle(Util.Flat(Head.forward), dir) < 14f;
        }

        protected virtual void IdleScan()
        {
            // Slow sine sweep of at most 15 degrees per second; the x position shifts the phase,
            // so towers at different x sweep out of step.
            Head.Rotate(0f, Mathf.Sin(Time.time * 0.4f + transform.position.x) * 15f * Time.deltaTime, 0f, Space.World);
        }

        /// <summary>
        /// Base Combat calls this only with target set, right after resetting cooldown.
        /// </summary>
        protected abstract void Fire();

        // ---------- Seleção / IDamageable ----------
        public void SetSelected(bool s)
        {
            if (rangeRing != null) rangeRing.enabled = s;
        }

        public void Sell()
        {
            if (destroyed) return;
            // Refunds half of spent; with no session nothing is refunded, but the tower is still
            // removed.
            LevelSession.I?.AddResources(SellValue);
            AudioManager.Play("sell", transform.position);
            Remove();
        }

        public void TakeDamage(float amount, DamageType type, Object source)
        {
            if (destroyed) return;
            hp -= amount;
            if (Random.value < 0.2f) FX.Sparks(Position, 6);
            if (hp <= 0f)
            {
                FX.Explosion(Position, 1.5f);
                AudioManager.Play("explosion_big", transform.position);
                HUD.I?.Toast(def.displayName + " foi destruída!", new Color(1f, 0.4f, 0.3f));
                Remove();
            }
        }

        private void Remove()
        {
            // Destroy takes effect at the end of the frame, so destroyed is set first to block
            // Update, Sell and TakeDamage in the meantime.
            destroyed = true;
            foreach (var w in new List<Scientist>(workers)) w.ReleaseJob();
            Registry.Towers.Remove(this);
            PlayerController.I?.OnTowerGone(this);
            FX.Dust(transform.position, 12);
            Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            // Also unregisters when the object is destroyed without going through Remove.
            Registry.Towers.Remove(this);
        }

        public string OperatorLine()
        {
            // Returns an empty string when there are no lines; the integer Random.Range excludes
            // its upper bound, so the index is valid.
            if (def.operatorLines == null || def.operatorLines.Length == 0) return "";
            return def.operatorLines[Random.Range(0, def.operatorLines.Length)];
        }
    }
}
