/*
 * Runs one level from setup to result. Begin places generators, cages and scientists from the
 * layout, adds the wave spawner and the player controller, and waits in the intro phase until
 * StartPlaying opens the first day. During play, Update advances the day timer and ends a night
 * once the spawner reports AllSpawned and no enemies remain. It also recomputes tower power from
 * generator health and calls a loss when no living generator or no scientist is left. After the
 * last night, Win scores the run and writes the best score, unlocks and a resource bonus to the
 * save data. Speed, pause and results all act through Time.timeScale, which OnDestroy resets to 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALMELIO
{
    /// <summary>Estado dia/noite e regras da fase: economia, velocidade, pontuação,
    /// vitória e derrota.</summary>
    public class LevelSession : MonoBehaviour
    {
        /// <summary>
        /// Set in Begin and cleared in OnDestroy, but only if it still points here.
        /// </summary>
        public static LevelSession I;
        /// <summary>
        /// Flow: Intro, then Dia and Noite alternating for each night, ending in Vitoria or
        /// Derrota. Only Dia and Noite count as play.
        /// </summary>
        public enum Phase { Intro, Dia, Noite, Vitoria, Derrota }
        public Phase phase;
        public LevelDefinition def;
        public ContentSet content;
        public LevelLayout layout;
        public WaveSpawner Spawner;
        public PlayerController Player;
        public Dificuldade difficulty;
        public int Resources;
        /// <summary>
        /// Scaled play time spent in Dia and Noite; Win uses it for the time score.
        /// </summary>
        public float Elapsed;
        public float DayTimer;
        /// <summary>
        /// Index of the coming or current night in def.nights. After EndNight it also equals the
        /// number of nights survived.
        /// </summary>
        public int NightIndex;
        public int SpeedIndex;
        public bool Paused;
        public int EnemiesKilled;
        public int ScientistsTotal;
        public int BfgUsesLeft = 2;
        /// <summary>
        /// Average generator health from 0 to 1, recomputed each frame of play.
        /// </summary>
        public float PowerEfficiency = 1f;
        public struct ScoreInfo { public int time, resources, generators, cages, total, prisonerBonus; }
        public ScoreInfo LastScore;

        /// <summary>
        /// Counts down during play. While it is above zero, further generator-hit alerts are
        /// skipped.
        /// </summary>
        float genAlertCd;
        public static readonly float[] Speeds = { 1f, 2f, 3f };

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { I = null; }

        public int NightsTotal => def.nights.Count;
        public bool InPlay { get { return phase == Phase.Dia || phase == Phase.Noite; } }
        /// <summary>
        /// Level numbers are 1-based, so the last level's number equals the level count.
        /// </summary>
        public bool IsLastLevel => def.number >= content.levels.Count;

        // ---------------- Início da fase ----------------
        public void Begin(LevelDefinition d, ContentSet c, Transform world, Dificuldade diff,
            LevelLayout sceneLayout = null)
        {
            I = this;
            def = d;
            content = c;
            difficulty = diff;

            // A layout read from an authored scene takes priority. Otherwise the level is
            // generated under world, which bakes its navmesh.
            layout = sceneLayout ?? LevelBuilder.Build(d, world, menuMode: false, contentSet: c);

            var data = SaveSystem.Data;
            // Adds the bonus from prisoners saved on the previous win.
            Resources = d.initialResources + data.bonusResources;
            if (data.bonusResources > 0)
                HUD.I?.Toast($"+{data.bonusResources} recursos pelos prisioneiros salvos na fase anterior.", new Color(0.6f, 1f, 0.6f));

            // geradores e prisões
            float genHp = 1000f / Util.DiffDmg(diff);
            for (int i = 0; i < layout.generators.Count; i++)
            {
                var gGo = new GameObject("Gerador");
                gGo.transform.SetParent(world, false);
                gGo.transform.position = layout.generators[i];
                // Generators with no matching yaw entry face yaw 0.
                gGo.transform.rotation = Quaternion.Euler(0, i < layout.generatorYaw.Count ? layout.generatorYaw[i] : 0, 0);
                gGo.AddComponent<Generator>().Init(genHp, c.generatorPrefab);
            }
            foreach (var p in layout.cages)
            {
                var pGo = new GameObject("Jaula");
                pGo.transform.SetParent(world, false);
                pGo.transform.position = p;
                pGo.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
                pGo.AddComponent<PrisonerCage>().Init(700f, c.prisonerPrefab);
            }
            // cientistas em círculo em volta do ponto de spawn do mapa
            for (int i = 0; i < d.scientists; i++)
            {
                var sGo = new GameObject("Cientista");
                sGo.transform.SetParent(world, false);
                // Scientists are spread evenly on a 3-unit circle: with 4 scientists the angles
                // are 0, 90, 180 and 270 degrees. With zero scientists the loop doesn't run, so
                // the division never happens.
                sGo.transform.position = layout.scientistSpawn + LevelBuilder.Dir(i * 360f / d.scientists) * 3.0f;
                sGo.AddComponent<Scientist>().Init(i, c.Scientist(i));
            }
            ScientistsTotal = d.scientists;

            // spawner
            Spawner = gameObject.AddComponent<WaveSpawner>();
            // The spawner receives the difficulty's health and damage multipliers.
            Spawner.Setup(layout, c, Util.DiffHp(diff), Util.DiffDmg(diff), world);

            // player
            Player = gameObject.AddComponent<PlayerController>();

            // atmosfera e música
            Atmosphere.I.Configure(d.environment, d.fogDensity, d.rain, RTSCamera.I.transform);
            Atmosphere.I.SetNight(false, true);
            RTSCamera.I.SetupForLevel(layout.mapHalf, Vector3.zero);
            AudioManager.Music("day");

            phase = Phase.Intro;
            // In Intro the session isn't in play, so SetSpeed(0) sets the time scale to 1.
            SetSpeed(0);
            HUD.I.ShowIntro(this);
        }

        public void StartPlaying()
        {
            phase = Phase.Dia;
            NightIndex = 0;
            // A dayDuration of zero or less means no countdown, so night starts only when
            // StartNight is called directly.
            DayTimer = def.dayDuration;
            ShowRoutes(true);
            AudioManager.Play2D("day_start", 0.7f);
            HUD.I.Toast(def.dayDuration > 0 ? "Dia: posicione suas torres antes do anoitecer." : "Selecione um cientista e construa uma torre (teclas 1-5). Clique em \"Iniciar noite\" quando estiver pronto.", new Color(1f, 0.85f, 0.5f));
        }

        // ---------------- Loop ----------------
        void Update()
        {
            if (!InPlay) return;
            // Uses scaled delta time, so pausing stops the clocks and speed 3 runs them three
            // times as fast.
            Elapsed += Time.deltaTime;
            genAlertCd -= Time.deltaTime;

            // eficiência global baseada nos geradores
            float sum = 0, alive = 0;
            foreach (var g in Registry.Generators) { sum += g.Health01; if (g.IsAlive) alive++; }
            // Example: generators at 1, 0.2 and 0 health give 1.2 / 3 = 0.4. One generator at 0.3
            // alongside three at 0 gives 0.075, which is raised to the 0.15 floor while any
            // generator is alive. No generators at all gives 0.
            PowerEfficiency = Registry.Generators.Count == 0 ? 0 : Mathf.Max(alive > 0 ? 0.15f : 0, sum / Registry.Generators.Count);

            if (phase == Phase.Dia && def.dayDuration > 0)
            {
                DayTimer -= Time.deltaTime;
                if (DayTimer <= 0f) StartNight();
            }
            else if (phase == Phase.Noite && Spawner.AllSpawned && Registry.Enemies.Count == 0)
            {
                EndNight();
            }

            // The loss checks run after the phase step. If EndNight has just called Win, phase is
            // Vitoria and Lose returns without effect.
            if (alive == 0) { Lose("Todos os geradores foram destruídos. As torres se apagaram."); return; }
            if (Registry.Scientists.Count == 0) { Lose("Não restou nenhum cientista para manter a resistência."); return; }
        }

        public void StartNight()
        {
            // This guard keeps the timer and a direct call from starting the same night twice.
            if (phase != Phase.Dia) return;
            phase = Phase.Noite;
            ShowRoutes(false);
            Atmosphere.I.SetNight(true, false);
            Spawner.StartNight(def.nights[NightIndex]);
            AudioManager.Play2D("night_start", 0.6f);
            // A night counts as a boss night when any group has enemyId "comandante"; this picks
            // the boss track and the boss banner.
            bool boss = def.nights[NightIndex].groups.Exists(g => g.enemyId == "comandante");
            AudioManager.Music(boss ? "boss" : "night");
            HUD.I.Banner($"NOITE {NightIndex + 1}", boss ? "O Primeiro Comandante lidera a ofensiva!" : "Eles estão vindo.");
        }

        void EndNight()
        {
            // Level 3 gives 30 + 30 = 60.
            int reward = 30 + def.number * 10;
            AddResources(reward);
            NightIndex++;
            if (NightIndex >= NightsTotal)
            {
                Win();
                return;
            }
            phase = Phase.Dia;
            // Update counts this down only when dayDuration is positive, so levels with manual
            // days still wait for StartNight.
            DayTimer = def.dayDuration > 0 ? def.dayDuration : 60f;
            Atmosphere.I.SetNight(false, false);
            AudioManager.Music("day");
            AudioManager.Play2D("day_start", 0.7f);
            ShowRoutes(true);
            HUD.I.Banner("AMANHECEU", $"Você sobreviveu à noite {NightIndex}. +{reward} recursos.");
        }

        // ---------------- Fim ----------------
        void Win()
        {
            phase = Phase.Vitoria;
            Player?.ClearSelection();
            int savedPrisoners = Registry.Cages.FindAll(c => c.IsAlive).Count;
            var si = new ScoreInfo();
            // Par is 150 s per night, and each second under par is worth 5 points. With 3 nights
            // par is 450, so finishing at 400 s scores 250; slower runs score 0.
            float par = NightsTotal * 150f;
            si.time = Mathf.Max(0, Mathf.RoundToInt((par - Elapsed) * 5f));
            // For example, 250 resources left score 300.
            si.resources = Mathf.RoundToInt(Resources * 1.2f);
            float gen01 = 0; foreach (var g in Registry.Generators) gen01 += g.Health01;
            // Average generator health times 1500. Max(1, …) avoids dividing by zero when there
            // are no generators.
            si.generators = Mathf.RoundToInt((gen01 / Mathf.Max(1, Registry.Generators.Count)) * 1500f);
            // Two living cages give 1000 points and a bonus of 120 resources for the next level.
            si.cages = savedPrisoners * 500;
            si.prisonerBonus = savedPrisoners * 3 * 20;
            // prisonerBonus isn't part of the total; it is saved as bonusResources instead.
            si.total = si.time + si.resources + si.generators + si.cages;
            LastScore = si;
            var data = SaveSystem.Data;
            int idx = def.number - 1;
            // The best score only goes up, and is stored only for levels that fit in the array.
            if (idx >= 0 && idx < data.bestScores.Length) data.bestScores[idx] = Mathf.Max(data.bestScores[idx], si.total);
            data.bonusResources = si.prisonerBonus;
            // Unlocks and selects the next level, capped at the last one.
            data.highestUnlocked = Mathf.Max(data.highestUnlocked, Mathf.Min(def.number + 1, content.levels.Count));
            data.currentLevel = Mathf.Min(def.number + 1, content.levels.Count);
            SaveSystem.Save();
            AudioManager.Play2D("win", 1f);
            // Time stops for the result screen, while audio fades keep going on unscaled time.
            Time.timeScale = 0f;
            HUD.I.ShowWin(this);
        }

        public void Lose(string reason)
        {
            // Only the first loss during play counts.
            if (!InPlay) return;
            phase = Phase.Derrota;
            Player?.ClearSelection();
            AudioManager.Play2D("lose", 1f);
            Time.timeScale = 0f;
            HUD.I.ShowLose(reason);
        }

        // ---------------- Economia ----------------
        public bool Spend(int amount, bool showError = false)
        {
            // All or nothing: when the balance is too low, Resources stays unchanged.
            if (Resources >= amount) { Resources -= amount; return true; }
            if (showError)
            {
                HUD.I?.Toast("Recursos insuficientes.", new Color(1f, 0.4f, 0.3f));
                AudioManager.Play2D("ui_error", 0.7f);
            }
            return false;
        }

        public void AddResources(int n)
        {
            Resources += n;
            HUD.I?.PulseResources(n);
        }

        public void OnEnemyKilled(EnemyBase e)
        {
            EnemiesKilled++;
            AddResources(e.def.reward);
        }

        public void OnScientistDied(Scientist s)
        {
            HUD.I?.Toast("Perdemos " + s.displayName + ".", new Color(1f, 0.4f, 0.3f));
            Atmosphere.I?.Hurt(0.6f);
        }

        public void OnGeneratorHit(Generator g)
        {
            // At most one alert per 6 seconds of play time, however many generators are hit.
            if (genAlertCd > 0f) return;
            genAlertCd = 6f;
            HUD.I?.Toast("Gerador sob ataque!", new Color(1f, 0.55f, 0.2f));
            HUD.I?.Ping(g.transform.position);
        }

        public void OnGeneratorDestroyed(Generator g)
        {
            HUD.I?.Banner("GERADOR PERDIDO", "A eficiência das torres caiu.");
            Atmosphere.I?.Hurt(1f);
        }

        // ---------------- velocidade / pausa / trapaça ----------------
        public void SetSpeed(int idx)
        {
            // Out-of-range indices are clamped. While paused, the time scale is left as it is.
            SpeedIndex = Mathf.Clamp(idx, 0, Speeds.Length - 1);
            if (!Paused && InPlay) Time.timeScale = Speeds[SpeedIndex];
            else if (!Paused) Time.timeScale = 1f; // fora do jogo, menu etc.: tempo normal
        }

        public void CycleSpeed()
        {
            // Cycles through 0, 1, 2 and back to 0.
            SetSpeed((SpeedIndex + 1) % Speeds.Length);
            AudioManager.Play2D("ui_click", 0.5f);
        }

        public void SetPaused(bool p)
        {
            if (!InPlay) return;
            Paused = p;
            // Resuming returns to the chosen speed rather than to 1.
            Time.timeScale = p ? 0f : Speeds[SpeedIndex];
            HUD.I.ShowPause(p);
        }

        public void Cheat(string code)
        {
            switch (code)
            {
                case "verba":
                    AddResources(1000);
                    HUD.I.Toast("Trapaça: +1000 recursos.", Color.cyan);
                    break;
                case "pular":
                    ClearEnemies();
                    // Jumps to the last night, so that when this night ends, EndNight's increment
                    // reaches NightsTotal and Win runs.
                    NightIndex = NightsTotal - 1;
                    phase = Phase.Noite;
                    HUD.I.Toast("Trapaça: fase concluída.", Color.cyan);
                    break;
                case "amanhecer":
                    // remove os inimigos e encerra a noite corrente
                    if (phase == Phase.Noite)
                    {
                        ClearEnemies();
                        HUD.I.Toast("Trapaça: noite encerrada.", Color.cyan);
                    }
                    break;
            }
        }

        void ClearEnemies()
        {
            // Iterates a copy, then clears the registry outright because Object.Destroy takes
            // effect only at the end of the frame. The night-end check therefore sees no enemies
            // right away.
            foreach (var e in Registry.Enemies.ToArray())
                if (e != null) Object.Destroy(e.gameObject);
            Registry.Enemies.Clear();
            // Drops pending spawn events and stops the spawner.
            Spawner.events.Clear();
            Spawner.running = false;
        }

        // ---------------- rotas aéreas exibidas de dia antes de uma noite com naves ----------------
        readonly List<LineRenderer> routeLines = new List<LineRenderer>();

        void ShowRoutes(bool show)
        {
            // limpa linhas antigas
            foreach (var l in routeLines) if (l != null) Destroy(l.gameObject);
            routeLines.Clear();
            if (!show || NightIndex >= NightsTotal) return;
            // Lines are shown only when the coming night includes an enemy whose definition is
            // airborne.
            bool hasAir = def.nights[NightIndex].groups.Exists(g =>
            {
                var ed = content.Enemy(g.enemyId);
                return ed != null && ed.isAir;
            });
            if (!hasAir) return;
            foreach (var path in layout.airRoutes)
            {
                var go = new GameObject("RotaAerea");
                // Parented to the session, so the lines go away with it.
                go.transform.SetParent(transform);
                var lr = go.AddComponent<LineRenderer>();
                lr.positionCount = path.Count;
                for (int i = 0; i < path.Count; i++) lr.SetPosition(i, path[i]);
                lr.widthMultiplier = 0.35f;
                lr.sharedMaterial = MatLib.ParticleAdd();
                lr.textureMode = LineTextureMode.Tile;
                lr.startColor = lr.endColor = new Color(1f, 0.25f, 0.6f, 0.55f);
                routeLines.Add(lr);
            }
            HUD.I?.Toast("Naves esta noite! As rotas aéreas estão marcadas em rosa — use torres antiaéreas.", new Color(1f, 0.5f, 0.8f));
        }

        void OnDestroy()
        {
            if (I == this) I = null;
            // Restores normal time, so a win or loss freeze doesn't carry over into the next
            // scene.
            Time.timeScale = 1f;
        }
    }
}
