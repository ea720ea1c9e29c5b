/*
 * Plays whole levels through the Game helper: each test starts a level from the menu with
 * StartLevel, then drives it with scripted presses, frame counts and direct calls on LevelSession,
 * Registry and the spawner, and checks phase, resources, save data and the printed HUD.
 * DefendNight is shared by the night tests and removes every enemy each frame, so a night can only
 * end by the session moving on from Noite. The tests read static state such as LevelSession.I,
 * Registry and Time.timeScale, and the assembly turns off test parallelization, so they run one at
 * a time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RALMELIO.Tests
{
    public class LevelTests
    {
        /// <summary>Runs frames, killing every enemy on the map, until the phase leaves Noite.</summary>
        static void DefendNight(Game g, LevelSession s)
        {
            // The 40000-frame cap keeps a night that never ends from hanging the run; the caller's
            // phase assertion then fails instead.
            for (int i = 0; i < 40000 && s.phase == LevelSession.Phase.Noite; i++)
            {
                // ToArray walks a copy, so the loop stays valid if TakeDamage takes an enemy out
                // of Registry.Enemies; 1e6 Vazio damage is far beyond the damage the other tests
                // deal.
                foreach (var e in Registry.Enemies.ToArray()) e.TakeDamage(1e6f, DamageType.Vazio, null);
                g.Player.Frames(1);
            }
        }

        [Fact]
        public void LevelStartsWithItsGeneratorsCagesScientistsAndHud()
        {
            using var g = new Game();
            var s = g.StartLevel();
            Assert.Equal(LevelSession.Phase.Dia, s.phase);
            // Generators and cages on the map must match the layout lists one for one, and
            // scientists the level definition's count.
            Assert.Equal(s.layout.generators.Count, Registry.Generators.Count);
            Assert.NotEmpty(Registry.Generators);
            Assert.Equal(s.layout.cages.Count, Registry.Cages.Count);
            Assert.Equal(s.def.scientists, Registry.Scientists.Count);
            // The "ui" command prints the interface as text; the resource label carries the
            // level's starting amount.
            string hud = g.Run("ui");
            Assert.Contains("label res: " + s.def.initialResources, hud);
            Assert.Contains("DIA 1", hud);
            // Zero recorded exceptions means boot, menu and level start raised none.
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void NightButtonStartsTheNightAndTheSpawnerSendsItsWaves()
        {
            using var g = new Game();
            var s = g.StartLevel();
            // Twenty-five seconds after the night button is long enough for the spawner's first
            // enemies to exist.
            g.Run("press INICIAR NOITE", "seconds 25");
            Assert.Equal(LevelSession.Phase.Noite, s.phase);
            Assert.NotEmpty(Registry.Enemies);
            // The night counter prints as "NOITE 1/" followed by a total that is not checked.
            Assert.Contains("NOITE 1/", g.Run("ui"));
        }

        [Fact]
        public void WithOnlyADaySkyTheNightFallsBackToTheProceduralSky()
        {
            using var g = new Game();
            g.StartLevel();
            // The level's own Atmosphere is turned off and a second one is added with only a
            // daySky; its object stays inactive until the field is set, because Unity runs a
            // component's Awake and OnEnable only once its object is active.
            Atmosphere.I.enabled = false;
            var go = new GameObject("Atmosfera"); go.SetActive(false);
            go.AddComponent<Atmosphere>().daySky = new Material(Shader.Find("Skybox/6 Sided"));
            go.SetActive(true);
            g.Run("frames 2");
            Assert.Equal("Skybox/6 Sided", RenderSettings.skybox.shader.name);
            g.Run("press INICIAR NOITE", "seconds 6");
            // With no night material, starting the night switches the skybox to the Procedural
            // shader.
            Assert.Equal("Skybox/Procedural", RenderSettings.skybox.shader.name);
        }

        [Fact]
        public void ABuiltTowerKillsAnEnemyInRangeAndTheKillPays()
        {
            using var g = new Game();
            var s = g.StartLevel();
            var sci = Registry.Scientists[0];
            var pos = sci.transform.position + new Vector3(4f, 0, 0);
            // Tower.Create places the tower 4 units beside the first scientist without the build
            // card, and AssignJob sends that scientist to build it.
            var tower = Tower.Create(s.content.Tower(TowerKind.Metralhadora), pos, s.transform);
            sci.AssignJob(tower);
            g.FramesUntil(() => tower.built, 6000);
            Assert.True(tower.built);
            var zumbi = s.content.Enemy("zumbi");
            int before = s.Resources;
            s.Spawner.SpawnExtra("zumbi", pos + new Vector3(0, 0, 6f));
            // Single throws unless exactly one enemy exists, so this also checks that nothing else
            // spawned during the day.
            var enemy = Registry.Enemies.Single();
            g.FramesUntil(() => !enemy.IsAlive, 3000);
            Assert.False(enemy.IsAlive);
            // The kill must pay exactly the zumbi reward: 100 before with a reward of 5 gives 105.
            Assert.Equal(before + zumbi.reward, s.Resources);
            Assert.Equal(1, tower.kills);
        }

        [Fact]
        public void AnEnemyThatReachesAGeneratorDamagesIt()
        {
            using var g = new Game();
            var s = g.StartLevel();
            var gen = Registry.Generators[0];
            s.Spawner.SpawnExtra("soldado", gen.transform.position + new Vector3(12f, 0, 0));
            g.Run("seconds 10");
            // Health01 below 1 shows that the soldado, spawned 12 units away, hit the generator
            // within 10 seconds.
            Assert.True(gen.Health01 < 1f);
        }

        [Fact]
        public void ASurvivedNightEndsWithTheDayReward()
        {
            using var g = new Game();
            var s = g.StartLevel();
            int before = s.Resources;
            g.Run("press INICIAR NOITE");
            DefendNight(g, s);
            Assert.Equal(LevelSession.Phase.Dia, s.phase);
            Assert.Equal(1, s.NightIndex);
            // Expected total is the starting amount, the fixed 40 day reward and one zumbi reward
            // per kill, e.g. 100 + 40 + 3 × 5 = 155; every enemy killed here is counted at the
            // zumbi reward.
            Assert.Equal(before + 40 + s.EnemiesKilled * s.content.Enemy("zumbi").reward, s.Resources);
            Assert.Contains("+40 recursos", g.Run("ui"));
        }

        [Fact]
        public void WinningTheLastNightGivesVictoryAScoreAndTheNextLevel()
        {
            using var g = new Game();
            var s = g.StartLevel();
            // Nights are started until the phase leaves Dia; winning the last one ends in Vitoria
            // and stops the loop.
            while (s.phase == LevelSession.Phase.Dia)
            {
                g.Run("press INICIAR NOITE");
                DefendNight(g, s);
            }
            Assert.Equal(LevelSession.Phase.Vitoria, s.phase);
            Assert.True(s.LastScore.total > 0);
            // The first bestScores slot holds level 1's score, and level 2 becomes unlocked.
            Assert.Equal(s.LastScore.total, SaveSystem.Data.bestScores[0]);
            Assert.Equal(2, SaveSystem.Data.highestUnlocked);
            Assert.Equal(0f, Time.timeScale);
            g.Run("press PRÓXIMA FASE", "frames 5");
            // The next level begins in Intro, not Dia, since StartLevel's COMEÇAR press is not
            // used here.
            Assert.Equal(2, LevelSession.I.def.number);
            Assert.Equal(LevelSession.Phase.Intro, LevelSession.I.phase);
        }

        [Fact]
        public void LosingEveryScientistGivesDefeat()
        {
            using var g = new Game();
            var s = g.StartLevel();
            // With no towers built, 180 seconds of night are expected to cost every scientist.
            g.Run("press INICIAR NOITE", "seconds 180");
            Assert.Equal(LevelSession.Phase.Derrota, s.phase);
            Assert.Contains("DERROTA", g.Run("ui"));
            g.Run("press TENTAR DE NOVO", "frames 5");
            Assert.Equal(LevelSession.Phase.Intro, LevelSession.I.phase);
            // Retrying rebuilds the level in Intro with the full scientist count again.
            Assert.Equal(s.def.scientists, Registry.Scientists.Count);
        }

        [Fact]
        public void SpendRefusesWhatCannotBePaid()
        {
            using var g = new Game();
            var s = g.StartLevel();
            int have = s.Resources;
            // A cost one above the balance is refused and nothing is taken; with the second
            // argument true, the refusal message shows in the UI after a frame.
            Assert.False(s.Spend(have + 1, true));
            Assert.Equal(have, s.Resources);
            Assert.Contains("Recursos insuficientes.", g.Run("frames 1", "ui"));
            // Spending exactly the balance succeeds and leaves 0, so the check allows equality.
            Assert.True(s.Spend(have));
            Assert.Equal(0, s.Resources);
        }

        [Fact]
        public void SpeedCyclesThroughItsStepsAndPauseStopsTime()
        {
            using var g = new Game();
            var s = g.StartLevel();
            // Each VELOCIDADE press steps timeScale: one press gives 2, two more return to 1, so
            // the cycle has three steps; the frame after the presses lets the change apply.
            g.Run("press VELOCIDADE", "frames 1");
            Assert.Equal(2f, Time.timeScale);
            g.Run("press VELOCIDADE", "press VELOCIDADE", "frames 1");
            Assert.Equal(1f, Time.timeScale);
            // Pause sets timeScale to 0 and Paused, and CONTINUAR restores 1.
            g.Run("press PAUSA", "frames 1");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(s.Paused);
            g.Run("press CONTINUAR", "frames 1");
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
