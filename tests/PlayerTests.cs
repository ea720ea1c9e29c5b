/*
 * Drives a running level through the player's controls: build cards, clicks at world points turned
 * into screen points by Game.At, keys, typed cheat text and selection panel buttons, checked
 * through Registry, PlayerController, LevelSession and the printed ui. FreeSpot searches outward
 * from the build centre for a point PlayerController accepts that keeps clear of existing towers,
 * and Build places a card's tower there and waits for it to finish. Tests that need more cards
 * start at a later level, and several type karlverba first, which CheatsActOnlyWhenTypedWhole
 * shows adds 1000 resources.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RALMELIO.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Produces a "mouse" line that moves the pointer over the given world point.
        /// </summary>
        static string Mouse(Vector3 world) => Game.At("mouse", world);

        /// <summary>A free building spot, as PlayerController judges it, nearest the build centre.</summary>
        static Vector3 FreeSpot(LevelSession s)
        {
            var c = s.layout.buildCenter;
            // Rings run from radius 6 in steps of 1.5 while below buildRadius, with 24 points 15
            // degrees apart on each.
            for (float r = 6f; r < s.layout.buildRadius; r += 1.5f)
                for (int a = 0; a < 24; a++)
                {
                    var p = c + Quaternion.Euler(0, a * 15f, 0) * Vector3.forward * r;
                    // Snaps the point to a 1.5 grid at ground height: x 7.2 gives 7.2 / 1.5 = 4.8,
                    // rounded to 5, so 7.5.
                    p = new Vector3(Mathf.Round(p.x / 1.5f) * 1.5f, 0, Mathf.Round(p.z / 1.5f) * 1.5f);
                    // The spot must pass ValidSpot and lie more than 5 units, by FlatDistance,
                    // from every tower, so repeated builds do not land on each other.
                    if (PlayerController.I.ValidSpot(p, out _) && Registry.Towers.All(t => Util.FlatDistance(t.transform.position, p) > 5f)) return p;
                }
            // Reaching the end of every ring fails the calling test.
            throw new Xunit.Sdk.XunitException("no free spot");
        }

        static Tower Build(Game g, LevelSession s, int card)
        {
            var p = FreeSpot(s);
            // The frame between moving the pointer and clicking lets the controller read the
            // pointer before the click places the tower.
            g.Run("press card-" + card, Mouse(p), "frames 1", "click left");
            // The new tower is taken to be the last entry in Registry.Towers.
            var t = Registry.Towers.Last();
            // Waits at most 20000 frames and returns the tower whether or not it finished.
            g.FramesUntil(() => t.built, 20000);
            return t;
        }

        [Fact]
        public void EachCardPlacesItsTowerWithAClick()
        {
            using var g = new Game();
            var s = g.StartLevel(4);
            g.Run("type karlverba");
            // Cards 1 to 9 each place one tower; nine distinct kinds afterwards show each card
            // builds its own kind.
            for (int card = 1; card <= 9; card++)
                g.Run("press card-" + card, Mouse(FreeSpot(s)), "frames 1", "click left");
            Assert.Equal(9, Registry.Towers.Select(t => t.def.kind).Distinct().Count());
            // After each placement the controller is back in Normal mode.
            Assert.Equal(PlayerController.Mode.Normal, PlayerController.I.mode);
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void PlacementIsRefusedOnABlockedSpotALockedCardAndWithoutMoney()
        {
            using var g = new Game();
            var s = g.StartLevel();
            // Clicking on a generator's position is refused and nothing is built.
            g.Run("press card-1", Mouse(Registry.Generators[0].transform.position), "frames 1", "click left");
            Assert.Empty(Registry.Towers);
            Assert.Contains("Área do gerador.", g.Run("ui"));
            // Escape leaves build mode; on level 1 the digit2 key answers with the unlock message
            // while the card-2 button is not shown at all.
            Assert.Contains("é liberada na fase 2", g.Run("key escape", "key digit2", "ui"));
            Assert.Contains("press: no visible button card-2", g.Run("press card-2"));
            s.Resources = 39;
            // With 39 resources card 1 is refused and the mode stays Normal, so its tower costs
            // more than 39.
            Assert.Contains("Recursos insuficientes.", g.Run("key digit1", "ui"));
            Assert.Equal(PlayerController.Mode.Normal, PlayerController.I.mode);
        }

        [Fact]
        public void MoreScientistsBuildFasterForAShareOfTheCost()
        {
            using var g = new Game();
            var s = g.StartLevel();
            var p = FreeSpot(s);
            g.Run("press card-1", Mouse(p), "frames 1", "click left");
            var t = Registry.Towers.Single();
            int before = s.Resources;
            g.Run("press TODOS", Mouse(p + Vector3.up * 3.3f), "frames 1", "click right");
            g.FramesUntil(() => t.WorkerCount >= 4, 1200);
            Assert.Equal(4, t.WorkerCount);
            // Resources fall by 12 and the tower's spent rises by the same 12 over its cost.
            Assert.Equal(before - 3 * 4, s.Resources);
            Assert.Equal(t.def.cost + 3 * 4, t.spent);
            // With four workers the tower must be built within 40 percent of its buildTime, e.g. 4
            // seconds of a 10-second build.
            g.Run("seconds " + (t.def.buildTime * 0.4f));
            Assert.True(t.built);
            Assert.Contains("sel-title: 4 cientistas", g.Run("ui"));
        }

        [Fact]
        public void ALostGeneratorWeakensEveryTower()
        {
            using var g = new Game();
            var s = g.StartLevel();
            var t = Build(g, s, 1);
            var gen = Registry.Generators[0];
            gen.TakeDamage(gen.maxHP, DamageType.Bala, null);
            int n = Registry.Generators.Count;
            g.Run("frames 1");
            // Losing one of n generators leaves efficiency (n − 1) / n, e.g. 2/3 ≈ 0.667 with
            // three, which scales tower damage and prints as ENERGIA 67%.
            Assert.Equal((n - 1f) / n, s.PowerEfficiency, 3);
            Assert.Equal(t.Cur.damage * (n - 1f) / n, t.Damage, 3);
            Assert.Contains($"ENERGIA {Mathf.RoundToInt((n - 1f) / n * 100)}%", g.Run("frames 1", "ui"));
        }

        [Fact]
        public void ClickingATowerOrAScientistShowsItInTheSelectionPanel()
        {
            using var g = new Game();
            var s = g.StartLevel();
            var t = Build(g, s, 1);
            Assert.Contains("sel-title: Metralhadora", g.Run(Mouse(t.transform.position + Vector3.up * 3.3f), "click left", "frames 1", "ui"));
            // An idle scientist is chosen, so a busy one does not affect the click.
            var sci = Registry.Scientists.First(x => x.IsIdle);
            string ui = g.Run(Mouse(sci.Position), "click left", "frames 1", "ui");
            Assert.Contains("sel-sub: CIENTISTA", ui);
            Assert.Contains("sel-title: " + sci.displayName, ui);
        }

        [Fact]
        public void UpgradeUpToTheCapThenSellForHalfOfWhatWasSpent()
        {
            using var g = new Game();
            var s = g.StartLevel();
            g.Run("type karlverba");
            var t = Build(g, s, 1);
            g.Run(Mouse(t.transform.position + Vector3.up * 3.3f), "click left", "frames 1");
            for (int lvl = 1; lvl <= 2; lvl++)
            {
                // Each upgrade is charged its UpgradeCost at the press; the level then rises to 1
                // and to 2, after which the button is disabled.
                int cost = t.UpgradeCost, before = s.Resources;
                g.Run("frames 1", "press btn-upgrade");
                Assert.Equal(before - cost, s.Resources);
                g.FramesUntil(() => !t.upgrading, 20000);
                Assert.Equal(lvl, t.level);
            }
            Assert.Contains("button btn-upgrade (off): NÍVEL MÁXIMO", g.Run("frames 1", "ui"));
            // The refund is half of spent by integer division: 145 spent gives 72.
            int had = s.Resources, refund = t.spent / 2;
            g.Run("press btn-sell", "frames 1");
            Assert.Equal(had + refund, s.Resources);
            Assert.Empty(Registry.Towers);
        }

        [Fact]
        public void TowerViewIsEnteredFromTheSelectionAndLeftWithEscape()
        {
            using var g = new Game();
            var s = g.StartLevel();
            var t = Build(g, s, 1);
            g.Run(Mouse(t.transform.position + Vector3.up * 3.3f), "click left", "frames 1", "press btn-view", "frames 2");
            Assert.True(RTSCamera.I.InTowerView);
            Assert.Contains("Operador:", g.Run("ui"));
            // Escape in tower view only leaves the view; it must not pause, unlike a second escape
            // in normal mode.
            g.Run("key escape", "frames 2");
            Assert.False(RTSCamera.I.InTowerView);
            Assert.False(s.Paused);
        }

        [Fact]
        public void Experimental9000FiresWhereAimedUntilItsUsesRunOut()
        {
            using var g = new Game();
            var s = g.StartLevel(3);
            g.Run("type karlverba");
            // Level 3 is used so card 5 is available; the cast fails if card 5 builds another
            // tower type.
            var t = (Experimental9000Tower)Build(g, s, 5);
            g.Run(Mouse(t.transform.position + Vector3.up * 3.3f), "click left", "frames 1");
            for (int shot = 1; shot <= 2; shot++)
            {
                g.FramesUntil(() => t.Ready, 20000);
                g.Run("frames 1", "press btn-fire");
                Assert.Equal(PlayerController.Mode.Mirando9000, PlayerController.I.mode);
                g.Run(Mouse(t.transform.position + new Vector3(0, 0, 20f)), "click left");
                // Each aimed shot 20 units ahead uses one charge, so BfgUsesLeft goes 1 then 0.
                Assert.Equal(2 - shot, s.BfgUsesLeft);
            }
            g.Run("seconds 60");
            // With no charges left the tower stays not Ready even after 60 more seconds.
            Assert.False(t.Ready);
            Assert.Contains("EXPERIMENTAL 9000 · 0 DISPARO(S)", g.Run("ui"));
            Assert.Equal(0, Engine.ExceptionCount);
        }

        [Fact]
        public void RightClickSendsTheSelectedScientistToAPoint()
        {
            using var g = new Game();
            var s = g.StartLevel();
            var sci = Registry.Scientists[0];
            var to = sci.transform.position + new Vector3(6f, 0, 6f);
            g.Run(Mouse(sci.Position), "click left", Mouse(to), "click right", "seconds 10");
            // After 10 seconds the scientist must be within 1.5 units of the right-clicked point.
            Assert.True(Util.FlatDistance(sci.transform.position, to) < 1.5f);
        }

        [Fact]
        public void EscapeAndCancelBackOutOneStepAtATime()
        {
            using var g = new Game();
            var s = g.StartLevel();
            g.Run("key digit1");
            Assert.Equal(PlayerController.Mode.Construindo, PlayerController.I.mode);
            g.Run("press CANCELAR");
            Assert.Equal(PlayerController.Mode.Normal, PlayerController.I.mode);
            // One escape clears the selection without pausing; only the next escape pauses.
            g.Run(Mouse(Registry.Scientists[0].Position), "click left", "key escape");
            Assert.Empty(PlayerController.I.selected);
            Assert.False(s.Paused);
            g.Run("key escape");
            Assert.True(s.Paused);
        }

        [Fact]
        public void CheatsActOnlyWhenTypedWhole()
        {
            using var g = new Game();
            var s = g.StartLevel();
            int before = s.Resources;
            // Typed letters build up across type lines: "verba" and "karlverb" change nothing, and
            // the single "a" then completes karlverba and adds 1000.
            g.Run("type verba", "type karlverb");
            Assert.Equal(before, s.Resources);
            g.Run("type a");
            Assert.Equal(before + 1000, s.Resources);
            // karlamanhecer ends the running night back in Dia with NightIndex 1, and karlpular
            // jumps straight to Vitoria.
            g.Run("press INICIAR NOITE", "seconds 20", "type karlamanhecer", "frames 2");
            Assert.Equal(LevelSession.Phase.Dia, s.phase);
            Assert.Equal(1, s.NightIndex);
            g.Run("type karlpular", "frames 2");
            Assert.Equal(LevelSession.Phase.Vitoria, s.phase);
        }

        [Fact]
        public void PrisonersOfCagesLeftStandingJoinTheNextLevel()
        {
            using var g = new Game();
            var s = g.StartLevel();
            int cages = Registry.Cages.Count;
            Assert.True(cages > 0);
            g.Run("type karlpular", "frames 2", "press PRÓXIMA FASE", "frames 5");
            // Each cage still standing adds 60 to bonusResources, which the next level adds to its
            // starting resources, e.g. 2 cages give 120.
            Assert.Equal(cages * 60, SaveSystem.Data.bonusResources);
            Assert.Equal(LevelSession.I.def.initialResources + cages * 60, LevelSession.I.Resources);
        }
    }
}
